/*
 * Covers how settlements become notifications to send. Most tests call the real service's
 * GetNotifications through Host with a DataTable in the settlement column layout, rows built by
 * Settlement relative to today, and a sent-notifications map keyed by document GUID. The
 * constructor registers one document element kind with two operations and lets the user run only
 * one of them. The cases check field mapping, the days-after-due window, permission filtering,
 * already-sent documents and profiles that follow another. The last two tests use FakeService to
 * check how the sender view model flags incomplete rows and how both view models open a row's
 * document.
 */
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using Sage.PL.Users.Interfaces.Services;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PaymentNotificationSender.Tests
{
    public class ToSendTests
    {
        const string Guid1 = "6f9619ff-8b86-d011-b42d-00c04fc964ff";
        readonly Host host = new Host();
        readonly DataTable settlements = new DataTable();
        readonly NotificationConfig config = new NotificationConfig();
        readonly Dictionary<string, List<NotificationProfile>> sent = new Dictionary<string, List<NotificationProfile>>();

        public ToSendTests()
        {
            // Document types are operations of the "DDF" element kind; the user may run FV only.
            FElementKind.ElementKinds.Clear();
            // The static stores are cleared first because they outlive a test instance. Only
            // operation 70 is allowed, so FK (71) is a known type that the user may not run.
            FEKOperations.Operations.Clear();
            FElementKind.ElementKinds.Add(new ElementKind { Id = new CIdentifier(7), Shortcut = "DDF" });
            FEKOperations.Operations.Add(new COperation { Id = new CIdentifier(70), Name = "FV", ElementKindId = new CIdentifier(7) });
            FEKOperations.Operations.Add(new COperation { Id = new CIdentifier(71), Name = "FK", ElementKindId = new CIdentifier(7) });
            host.Permissions.Allowed.Add(70);
            // Column order must match the value order in Settlement, because Rows.Add fills
            // columns by position.
            foreach (var column in new[] { "id", "rokId", "idDok", "guidDok", "zrodlo", "numerDok", "numerWlasnyDok", "znacznik", "typDk", "charakerDokumentu",
                                           "dataWprow", "dataDokumentu", "dataOper", "okres", "synt", "poz1", "poz2", "poz3", "poz4", "poz5", "pozNum",
                                           "termin_platnosci", "waluta", "wartosc", "doRozliczenia", "typOdsetek", "procent", "kodKontrahenta",
                                           "nazwaKontrahenta", "nip", "ulica", "nrDomu", "nrLokalu", "kodPocztowy", "miasto", "email", "osFiz" })
                settlements.Columns.Add(column, typeof(object));
        }

        /// <summary>
        /// Each call adds one row for document Guid1 with settlement id 15 and numerDok 12.
        /// dueInDays sets the due date relative to today, so -5 makes the row five days overdue.
        /// </summary>
        DataRow Settlement(int dueInDays, string typDk = "FV", string currency = "EUR", int osFiz = 1)
        {
            var today = DateTime.Today;
            // Amounts are strings: wartosc is 150.00 and doRozliczenia 100.50, and the mapping
            // test expects 100.50 as Amount. synt 201 and poz1 2 give account 201-2, and pozNum 3
            // gives PosNumber.
            var row = settlements.Rows.Add(15, 2026, 300, Guid1, 1, 12, "FV 12/2026", "", typDk, true,
                                           today, today, today, today, 201, 2, 0, 0, 0, 0, 3,
                                           today.AddDays(dueInDays), currency, "150.00", "100.50", 1, "11.25", "K1",
                                           "Jan Nowak", "", "Lipowa", "3", "", "30-001", "Kraków", "jan@example.com", osFiz);
            return row;
        }

        /// <summary>
        /// Adds the profile to the shared config before each query, so calling twice with one
        /// profile adds it twice; entries already in the sent map stay in effect.
        /// </summary>
        List<Notification> Notifications(NotificationProfile profile)
        {
            config.NotificationProfiles.Add(profile);
            return host.Service.GetNotifications(profile, settlements, sent, config);
        }

        /// <summary>
        /// An empty currency is expected to come out as zł; osFiz 1 marks a natural person and 2
        /// does not.
        /// </summary>
        [Theory]
        [InlineData("", 2, "zł", true)]
        [InlineData("EUR", 1, "EUR", false)]
        public void A_settlement_becomes_a_notification_of_the_profile(string currency, int osFiz, string expectedCurrency, bool naturalPerson)
        {
            Settlement(-5, currency: currency, osFiz: osFiz);
            // The evidence number is keyed by document type and numerDok 12, and the interest by
            // settlement id 15, both as Settlement writes them.
            host.EvidenceNumbers.Numbers[("FV", 12)] = "FV/12";
            host.Interest.Amounts[15] = 3.2m;
            var profile = new NotificationProfile { Name = "Pierwsze wezwanie", DueDays = 5 };

            var notification = Assert.Single(Notifications(profile));

            Assert.Same(profile, notification.Definition);
            Assert.Equal("Pierwsze wezwanie", notification.Name);
            Assert.Equal(expectedCurrency, notification.SettlementCurrency);
            Assert.Equal(naturalPerson, notification.ContractorIsNaturalPerson);
            Assert.Equal("FV/12", notification.DocumentEvidenceNumber);
            Assert.Equal(3.2m, notification.InterestAmount);
            Assert.Equal(100.50m, notification.Amount);
            Assert.Equal("201-2", notification.Account.FullAccount);
            Assert.Equal((2026, 1, 300, 3), (notification.YearId, notification.DocumentSource, notification.DocumentId, notification.PosNumber));
            Assert.Equal(true, notification.IsSaleDocument);
        }

        /// <summary>
        /// DueDays 5 offers a row five days overdue (-5) but not four (-4). DueDays -1 offers a row
        /// due in one day but not in two, so a negative value notifies before the due date.
        /// </summary>
        [Theory]
        [InlineData(5, -5, true)]
        [InlineData(5, -4, false)]
        [InlineData(-1, 1, true)]
        [InlineData(-1, 2, false)]
        public void A_settlement_is_offered_from_the_profiles_days_after_due(int dueDays, int dueInDays, bool offered)
        {
            Settlement(dueInDays);

            Assert.Equal(offered, Notifications(new NotificationProfile { Name = "Powiadomienie", DueDays = dueDays }).Any());
        }

        [Theory]
        [InlineData("FK")]
        [InlineData("KP")]
        public void A_document_type_the_user_may_not_run_is_left_out(string typDk)
        {
            Settlement(-5, typDk);

            Assert.Empty(Notifications(new NotificationProfile { Name = "Powiadomienie" }));
        }

        [Fact]
        public void A_document_already_sent_by_the_profile_is_left_out_but_not_one_sent_by_another()
        {
            Settlement(-5);
            var profile = new NotificationProfile { Name = "Pierwsze wezwanie" };
            // The sent map is keyed by document GUID. An entry for another profile does not block;
            // a separate object with this profile's name does.
            sent[Guid1] = new List<NotificationProfile> { new NotificationProfile { Name = "Powiadomienie" } };
            Assert.Single(Notifications(profile));

            sent[Guid1].Add(new NotificationProfile { Name = "Pierwsze wezwanie" });
            Assert.Empty(Notifications(profile));
        }

        [Theory]
        [InlineData(true, false, false)]
        [InlineData(true, true, true)]
        [InlineData(false, false, true)]
        public void A_profile_that_follows_an_active_one_waits_for_it_to_be_sent(bool followedActive, bool followedSent, bool offered)
        {
            // Twenty days overdue passes the dependant profile's 14-day threshold, so only the
            // dependency decides the outcome.
            Settlement(-20);
            config.NotificationProfiles.Add(new NotificationProfile { Name = "Pierwsze wezwanie", IsActive = followedActive });
            if (followedSent)
                sent[Guid1] = new List<NotificationProfile> { new NotificationProfile { Name = "Pierwsze wezwanie" } };

            // The dependant profile is held back only when the profile it follows is active and
            // not yet sent for this document.
            var notifications = Notifications(new NotificationProfile { Name = "Ostateczne wezwanie", DueDays = 14, Dependant = "Pierwsze wezwanie", IsActive = true });

            Assert.Equal(offered, notifications.Any());
        }

        [Fact]
        public async Task Rows_without_email_or_invoice_pdf_are_flagged_and_not_preselected()
        {
            var service = new FakeService();
            var profile = new NotificationProfile { Name = "Pierwsze wezwanie", IsActive = true, SendInvoice = true, TemplateHtml = "<title>t</title>" };
            service.Config.NotificationProfiles.Add(profile);
            // An inactive profile with no queued rows must add nothing, so the list holds just the
            // three rows below.
            service.Config.NotificationProfiles.Add(new NotificationProfile { Name = "Nieaktywny", IsActive = false });
            // The three rows are complete, missing an email, and missing both an email and an
            // invoice PDF, in that order.
            service.ToSend.Add(new Notification { Definition = profile, Email = "a@example.com", InvoiceName = "FV.pdf" });
            service.ToSend.Add(new Notification { Definition = profile, Email = "", InvoiceName = "FV.pdf" });
            service.ToSend.Add(new Notification { Definition = profile, Email = "", InvoiceName = "" });
            var vm = Host.Sender(service);

            await vm.LoadNotificationRecordsAsync();

            // Several gaps are joined with ", " with the email gap first; a complete row has a
            // null message.
            Assert.Equal(new[] { null, "Brak adresu email", "Brak adresu email, brak wygenerowanego PDF dokumentu" }, vm.Notifications.Select(x => x.ErrorMsg));
            Assert.Equal(new[] { false, true, true }, vm.Notifications.Select(x => x.IsError));
            // Loading selects no row, not even the complete one.
            Assert.Empty(vm.NotificationsToSend);
            Assert.All(vm.Notifications, x => Assert.False(x.IsSelected));
            Assert.False(vm.ShowLoadingPanel);
        }

        [Fact]
        public void The_document_commands_open_the_rows_document()
        {
            var navigator = new FkNavigator();
            var service = new FakeService();
            // Only the four location fields are set, since they are what the navigator records and
            // the test compares.
            var row = new Notification { YearId = 2026, DocumentSource = 1, DocumentId = 300, PosNumber = 3 };

            Host.Sender(service, navigator: navigator).ShowDocumentCommand.Execute(row);
            new HistoryVM(null, new ShellNavigator(), new ConsoleMessages(), new CommonLayoutSettingsService(null), new LoginService(), navigator, service).ShowDocumentCommand.Execute(row);
            // A null row must open nothing, which is why only two entries are expected.
            Host.Sender(service, navigator: navigator).ShowDocumentCommand.Execute(null);

            Assert.Equal(new[] { (2026, 1, 300, 3), (2026, 1, 300, 3) }, navigator.Opened);
        }
    }
}
