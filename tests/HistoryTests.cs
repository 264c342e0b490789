/*
 * Tests the history view model against a FakeService whose History delegate each test sets before
 * loading. History() adds two profiles to the fake's config, the second of them inactive, and
 * builds the view model over test doubles. The first test checks that loading asks the service for
 * each profile with the view model's start and end dates and lists the results in profile order.
 * The second checks that a thrown error becomes one shortened error message and an empty list.
 * Both tests check that the loading panel is off at the end.
 */
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using Sage.PL.Users.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PaymentNotificationSender.Tests
{
    public class HistoryTests
    {
        readonly FakeService service = new FakeService();
        readonly ConsoleMessages messages = new ConsoleMessages();

        /// <summary>
        /// Each call adds the two profiles again, so a test calls it only once.
        /// </summary>
        HistoryVM History()
        {
            service.Config.NotificationProfiles.Add(new NotificationProfile { Name = "Powiadomienie" });
            service.Config.NotificationProfiles.Add(new NotificationProfile { Name = "Pierwsze wezwanie", IsActive = false });
            return new HistoryVM(null, new ShellNavigator(), messages, new CommonLayoutSettingsService(null), new LoginService(), new FkNavigator(), service);
        }

        [Fact]
        public async Task History_gathers_every_profiles_messages_of_the_range()
        {
            var asked = new List<(string, DateTime, DateTime)>();
            // Records every request so the test can check the dates passed for each profile,
            // including the inactive one.
            service.History = (profile, start, end) =>
            {
                asked.Add((profile.Name, start, end));
                return new List<Notification> { new Notification { Title = "Wezwanie do zapłaty: " + profile.Name } };
            };
            var vm = History();
            vm.StartDate = new DateTime(2026, 11, 1);
            vm.EndDate = new DateTime(2026, 11, 30);

            await vm.LoadHistoryRecordsAsync();

            Assert.Equal(new[] { "Wezwanie do zapłaty: Powiadomienie", "Wezwanie do zapłaty: Pierwsze wezwanie" }, vm.Notifications.Select(x => x.Title));
            Assert.All(asked, x => Assert.Equal((new DateTime(2026, 11, 1), new DateTime(2026, 11, 30)), (x.Item2, x.Item3)));
            Assert.False(vm.ShowLoadingPanel);
        }

        [Fact]
        public async Task A_service_error_shows_its_shortened_text_and_ends_loading()
        {
            // Six hundred characters make the exception text longer than 500, so the cut at 500
            // below is exercised.
            var error = new InvalidOperationException(new string('x', 600));
            service.History = (profile, start, end) => throw error;
            var vm = History();

            await vm.LoadHistoryRecordsAsync();

            var shown = Assert.Single(messages.Shown);
            // The expected text is the fixed prefix and a newline, then the first 500 characters
            // of the exception's ToString.
            Assert.Equal((MessageType.Error, "Błąd przy pobieraniu danych:\n" + error.ToString().Substring(0, 500)), shown);
            Assert.Empty(vm.Notifications);
            Assert.False(vm.ShowLoadingPanel);
        }
    }
}
