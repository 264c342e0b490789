/*
 * Drives the general-options and profile view models against an in-memory service and a message
 * recorder, and asserts what they save, show and restore. GeneralTab and ProfilesTab load a view
 * model from the fake service and bring it into a known state. Each test then runs one command and
 * checks both the service's recorded calls and the view model's own lists and edit mode. Each test
 * gets a fresh class instance, so its service and messages start empty.
 */
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.DAL.ITG;
using Sage.PL.FK.Api.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.Services;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PaymentNotificationSender.Tests
{
    public class ConfigurationTests
    {
        readonly FakeService service = new FakeService();
        readonly ConsoleMessages messages = new ConsoleMessages();

        async Task<GlobalOptionsConfigurationVM> GeneralTab()
        {
            // The accounts are stored as 202,201, and Cancel_restores_the_stored_filters expects
            // them back as 201 then 202, so the view model lists them sorted.
            service.Globals = new NotificationGlobals { AccountsFilter = "202,201", DocumentTypesFilter = "FV" };
            service.DocumentTypes.Add(new DocumentType { Shortcut = "FV", Name = "Faktura" });
            service.DocumentTypes.Add(new DocumentType { Shortcut = "FK", Name = "Korekta" });
            // The validator gets an empty chart and year id 0, yet the save test expects 300 to be
            // stored.
            var vm = new GlobalOptionsConfigurationVM(messages, new FkNavigator(), new FKFAccountValidatorService(new ITGInitializer(), new DateProvider()), service);
            await vm.LoadConfigAsync();
            vm.EditCommand.Execute(null);
            // The edited list becomes 201, 202, an empty entry, 201 and 300, and then 202 is
            // removed. The save test expects the empty entry and the repeated 201 to be dropped,
            // giving 201,300.
            vm.EditedAccountsFilter.Add(new AccountFilter { Account = "" });
            vm.EditedAccountsFilter.Add(new AccountFilter { Account = "201" });
            vm.EditedAccountsFilter.Add(new AccountFilter { Account = "300" });
            vm.SelectedEditedDocumentTypesFilter.Add(vm.EditedDocumentTypesFilter.Single(x => x.DocumentType.Shortcut == "FK"));
            vm.RemoveAccountFilterItemCommand.Execute(vm.EditedAccountsFilter.First(x => x.Account == "202"));
            return vm;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Saving_the_general_tab_stores_distinct_accounts_and_the_selected_types(bool accepted)
        {
            var vm = await GeneralTab();
            // Saves sets whether the fake service accepts the save. When it refuses, the view
            // model stays in edit mode, and the edited list shows the stored 201, 202 again.
            service.Saves = accepted;

            vm.SaveCommand.Execute(null);

            Assert.Equal(("201,300", "FV,FK"), (service.SavedGlobals.AccountsFilter, service.SavedGlobals.DocumentTypesFilter));
            Assert.Equal(!accepted, vm.EditMode);
            vm.EditCommand.Execute(null);
            Assert.Equal(accepted ? new[] { "201", "300" } : new[] { "201", "202" }, vm.EditedAccountsFilter.Select(x => x.Account));
        }

        [Fact]
        public async Task Cancel_restores_the_stored_filters()
        {
            var vm = await GeneralTab();

            // Cancel discards the removed 202, the added accounts and the extra FK selection. The
            // asserts below check each list against what was loaded.
            vm.CancelCommand.Execute(null);

            Assert.False(vm.EditMode);
            Assert.Equal(new[] { "201", "202" }, vm.EditedAccountsFilter.Select(x => x.Account));
            Assert.Equal(new[] { "FV" }, vm.SelectedEditedDocumentTypesFilter.Select(x => x.DocumentType.Shortcut));
            Assert.Equal(new[] { true, false }, vm.EditedDocumentTypesFilter.Select(x => x.IsSelected));
        }

        [Theory]
        [InlineData("Name", "", "Nazwa jest wymagana.")]
        [InlineData("Name", "x101", "Nazwa może mieć maks. 100 znaków.")]
        [InlineData("Name", "x100", null)]
        [InlineData("TemplateHtml", "", "Brak ustawionego szablonu.")]
        [InlineData("EmailCC", "a@example.com, b@example.pl", null)]
        [InlineData("EmailCC", "a@example.com, b@example.", "Adresy DW zawiera nieprawidłowe adresy email.")]
        [InlineData("EmailBCC", "nie-adres", "Adresy UDW zawiera nieprawidłowe adresy email.")]
        public void A_profile_checks_its_name_template_and_copy_addresses(string field, string value, string error)
        {
            var profile = new NotificationProfile { Name = "Profil", TemplateHtml = "<title>t</title>" };
            // x101 and x100 become strings of 101 and 100 letters, one over the name limit and
            // exactly at it.
            if (value.StartsWith("x1"))
                value = new string('n', int.Parse(value.Substring(1)));
            // The field is set by name through reflection. The base profile has a valid name and
            // template, so only this field can fail. Error then gives ERROR_TEXT, or null when the
            // field is valid.
            typeof(NotificationProfile).GetProperty(field).SetValue(profile, value);

            Assert.Equal(error, profile[field]);
            Assert.Equal(error == null ? null : NotificationProfile.ERROR_TEXT, profile.Error);
        }

        async Task<ProfileConfigurationVM> ProfilesTab()
        {
            service.Profiles.Add(new NotificationProfile { Id = 2, Name = "Pierwsze wezwanie", IsActive = true, DueDays = 5, TemplateHtml = "<title>1</title>" });
            // The second profile follows the first by naming it in Dependant. After loading, the
            // first is the current profile, which the rename test relies on.
            service.Profiles.Add(new NotificationProfile { Id = 3, Name = "Ostateczne wezwanie", IsActive = true, DueDays = 14, Dependant = "Pierwsze wezwanie", TemplateHtml = "<title>2</title>" });
            var vm = new ProfileConfigurationVM(null, new ShellNavigator(), messages, service);
            await vm.LoadProfilesAsync();
            return vm;
        }

        /// <summary>
        /// Edit opens the first profile. The last row names that profile's own old name as the one
        /// to follow, and the save reports it as unknown, because after the rename no profile
        /// carries that name.
        /// </summary>
        [Theory]
        [InlineData("Ostateczne wezwanie", "", "Nazwa musi byc unikalna. Istnieje już profil o nazwie Ostateczne wezwanie.")]
        [InlineData("Nowa nazwa", "Brak takiego", "Nie istnieje zdefiniowany profil o nazwie Brak takiego.")]
        [InlineData("Nowa nazwa", "Pierwsze wezwanie", "Nie istnieje zdefiniowany profil o nazwie Pierwsze wezwanie.")]
        public async Task Save_refuses_a_duplicate_name_and_an_unknown_profile_to_follow(string name, string dependant, string message)
        {
            var vm = await ProfilesTab();
            vm.EditCommand.Execute(null);
            vm.EditedProfile.Name = name;
            vm.EditedProfile.Dependant = dependant;

            vm.SaveCommand.Execute(null);

            Assert.Empty(service.Updated);
            Assert.True(vm.EditMode);
            // A refused save shows a single error: the general error text, a blank line, then the
            // reason.
            Assert.Equal((MessageType.Error, NotificationProfile.ERROR_TEXT + "\n\n" + message), messages.Shown.Single());
        }

        [Fact]
        public async Task A_rename_is_carried_to_the_profiles_that_follow_it()
        {
            var vm = await ProfilesTab();
            var first = vm.CurrentProfile;
            vm.EditCommand.Execute(null);
            vm.EditedProfile.Name = "Wezwanie";

            vm.SaveCommand.Execute(null);

            Assert.Equal("Wezwanie", first.Name);
            Assert.Equal("Wezwanie", vm.Profiles[1].Dependant);
            // The renamed profile is saved with its old name. Its follower is then saved with the
            // new Dependant and no old name.
            Assert.Equal(new[] { ("Wezwanie", "Pierwsze wezwanie"), ("Ostateczne wezwanie", null) },
                         service.Updated.Select(x => (x.New.Name, x.OldName)));
            Assert.False(vm.EditMode);
        }

        [Fact]
        public async Task Saving_a_new_profile_leaves_the_profiles_that_follow_the_selected_one()
        {
            var vm = await ProfilesTab();
            vm.NewProfile();
            vm.EditedProfile.Name = "Przypomnienie";
            vm.EditedProfile.TemplateHtml = "<title>3</title>";

            vm.SaveCommand.Execute(null);

            // A new profile has no old name to carry over, so the follower of the selected profile
            // keeps Pierwsze wezwanie. The new profile is appended and made current.
            Assert.Equal("Pierwsze wezwanie", vm.Profiles[1].Dependant);
            Assert.Equal(new[] { "Przypomnienie" }, service.Updated.Select(x => x.New.Name));
            Assert.Same(vm.Profiles[2], vm.CurrentProfile);
        }

        [Fact]
        public void Cancelling_a_new_profile_when_none_is_loaded_leaves_nothing_edited()
        {
            var vm = new ProfileConfigurationVM(null, new ShellNavigator(), messages, service);
            vm.NewProfile();

            // With no profile loaded there is nothing to return to, so cancelling leaves
            // EditedProfile null.
            vm.CancelCommand.Execute(null);

            Assert.False(vm.EditMode);
            Assert.Null(vm.EditedProfile);
        }

        [Fact]
        public async Task Delete_is_refused_for_a_profile_that_another_follows()
        {
            var vm = await ProfilesTab();
            messages.Answer = MessageResult.Yes;
            foreach (var profile in vm.Profiles)
                profile.IsSelected = true;

            // Both profiles are selected and the prompt is answered Yes. Only the follower is
            // deleted; the first is refused with a warning, even though its only follower goes in
            // the same call.
            vm.DeleteProfiles();

            Assert.Equal(new[] { "Ostateczne wezwanie" }, service.Deleted.Select(x => x.Name));
            Assert.Equal(new[] { "Pierwsze wezwanie" }, vm.Profiles.Select(x => x.Name));
            Assert.Contains(messages.Shown, x => x.Type == MessageType.Warning && x.Text.StartsWith("Profil Pierwsze wezwanie nie może być usunięty."));
        }

        [Fact]
        public async Task A_template_is_read_from_a_file_and_written_back_to_one()
        {
            var vm = await ProfilesTab();
            var file = Path.GetTempFileName();
            // The template is written through the host's own service and includes two non-ASCII
            // letters, which the read must keep.
            new Host().Service.UpdateTemplateToFile(file, "<title>Wezwanie</title>ąę");

            // A path that does not exist leaves the current profile's template unchanged.
            vm.ChangeTemplate(file + ".brak");
            Assert.Equal("<title>1</title>", vm.EditedProfile.TemplateHtml);
            vm.ChangeTemplate(file);
            Assert.Equal("<title>Wezwanie</title>ąę", vm.EditedProfile.TemplateHtml);
            File.Delete(file);
        }
    }
}
