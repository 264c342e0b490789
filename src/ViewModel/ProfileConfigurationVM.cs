/*
 * Drives a tab for listing, editing, creating and deleting notification profiles. Profiles are
 * loaded through the service. Selecting CurrentProfile clones it into EditedProfile, which
 * receives all edits until SaveEditedProfile validates and stores them and copies them back.
 * ProfilesAsDependant offers the names a profile may follow: a blank entry plus every profile name
 * except the current one. Profiles refer to their predecessor by name in Dependant, which shapes
 * deletion, validation and renaming.
 */
using DevExpress.Mvvm;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Styles.Generic.Behaviors;
using Sage.PL.FK.Api.PaymentNotificationSender.Common;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Sage.PL.FK.Api.PaymentNotificationSender.ViewModel
{
    public class ProfileConfigurationVM : BasePropertyChanged, ITab
    {
        public string Name => "Profile powiadomień";

        private bool editMode;
        /// <summary>
        /// ViewMode is derived from EditMode, so both changes are announced together.
        /// </summary>
        public bool EditMode
        {
            get { return editMode; }
            set
            {
                editMode = value;
                OnPropertyChanged("EditMode");
                OnPropertyChanged("ViewMode");
            }
        }

        public bool ViewMode
        {
            get { return !EditMode; }
        }

        private bool showLoadingPanel;
        public bool ShowLoadingPanel
        {
            get { return showLoadingPanel; }
            set
            {
                showLoadingPanel = value;
                OnPropertyChanged("ShowLoadingPanel");
            }
        }

        private NotificationProfile currentProfile;
        public NotificationProfile CurrentProfile
        {
            get { return currentProfile; }
            set
            {
                currentProfile = value;
                OnPropertyChanged("CurrentProfile");
                // Any assignment, even of the same profile, re-clones it and discards unsaved
                // edits.
                ResetEditedProfile();
            }
        }

        private NotificationProfile editedProfile;
        public NotificationProfile EditedProfile
        {
            get { return editedProfile; }
            set
            {
                editedProfile = value;
                OnPropertyChanged("EditedProfile");

            }
        }

        public ObservableCollection<NotificationProfile> Profiles { get; set; }
        public ObservableCollection<string> ProfilesAsDependant { get; set; }
        /// <summary>
        /// Built anew from the IsSelected flags on every read, with no change notification, so it
        /// is a snapshot and not a live collection.
        /// </summary>
        public ObservableCollection<NotificationProfile> SelectedProfiles
        {
            get { return new ObservableCollection<NotificationProfile>(Profiles.Where(x => x.IsSelected)); }
        }
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand CancelCommand { get; set; }
        public DelegateCommand EditCommand { get; set; }
        public DelegateCommand PreviewTemplateCommand { get; set; }

        public IShowMessage showMessage;

        private IServiceFactory serviceFactory;
        private IShellNavigator shellNavigator;
        public IPaymentNotificationService paymentNotificationService;

        public ProfileConfigurationVM(IServiceFactory serviceFactory, IShellNavigator shellNavigator, IShowMessage showMessage, IPaymentNotificationService paymentNotificationService)
        {
            this.serviceFactory = serviceFactory;
            this.shellNavigator = shellNavigator;
            this.showMessage = showMessage;
            this.paymentNotificationService = paymentNotificationService;

            EditMode = false;
            Profiles = new ObservableCollection<NotificationProfile>();
            ProfilesAsDependant = new ObservableCollection<string>();

            EditedProfile = null;
            SaveCommand = new DelegateCommand(SaveEditedProfile, () => EditMode);
            EditCommand = new DelegateCommand(() => EditMode = true);
            // Cancel discards edits by re-cloning CurrentProfile; an unsaved new profile is
            // dropped in favour of that clone.
            CancelCommand = new DelegateCommand(() =>
            {
                EditMode = false;
                ResetEditedProfile();
            });
            PreviewTemplateCommand = new DelegateCommand(PreviewTemplate);
        }

        /// <summary>
        /// Replaces the template with the whole file's text. A file that does not exist is silently
        /// ignored, and read errors are shown as an error.
        /// </summary>
        public void ChangeTemplate(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    EditedProfile.TemplateHtml = File.ReadAllText(file);
                }
            }
            catch (Exception ex)
            {
                showMessage.ShowError(ex.ToString());
            }
        }

        /// <summary>
        /// The blank first entry means "no predecessor"; names follow alphabetically, so profiles
        /// "B" and "A" give "", "A", "B".
        /// </summary>
        private void ResetProfilesAsDependant()
        {
            ProfilesAsDependant.Clear();
            ProfilesAsDependant.Add("");
            foreach (var p in Profiles.OrderBy(x => x.Name))
            {
                ProfilesAsDependant.Add(p.Name);
            }
        }

        public async Task LoadProfilesAsync()
        {
            ShowLoadingPanel = true;
            // Cleared before the fetch, so after a failure the list stays empty, and the name list
            // and selection below are rebuilt from whatever did load.
            Profiles.Clear();
            try
            {
                var profiles = await Task.Run(() => paymentNotificationService.GetProfiles());
                foreach (var p in profiles)
                {
                    Profiles.Add(p);
                }
            }
            catch (Exception ex)
            {
                showMessage.ShowError($"Błąd przy pobieraniu profili powiadomień.\n\n{ex}");
            }
            ResetProfilesAsDependant();
            if (Profiles.Count > 0)
            {
                // Selecting the first profile also fills EditedProfile with its clone. When
                // nothing loads, CurrentProfile is left unchanged.
                CurrentProfile = Profiles[0];
            }
            ShowLoadingPanel = false;
        }

        public void NewProfile()
        {
            // Id 0 marks an unsaved profile, so while one is being edited, repeated calls keep it
            // rather than replacing it.
            if (EditedProfile != null && EditedProfile.Id == 0)
            {
                return;
            }

            NotificationProfile p = new NotificationProfile();
            p.Name = "Nowy profil";
            p.IsActive = true;
            p.DueDays = 1;
            // The new profile is not in Profiles yet, so the list is rebuilt with every existing
            // name. CurrentProfile is left as it is and still goes to the save call.
            ResetProfilesAsDependant();

            EditedProfile = p;
            EditMode = true;
        }

        public void DeleteProfiles()
        {
            // One confirmation covers the whole selection.
            var result = showMessage.ShowQuestion("Czy usunąć zaznaczne profile powiadomień?", this);
            if (result == MessageResult.Yes)
            {
                // Iterates over a copy, so removing items from Profiles inside the loop does not
                // disturb it.
                foreach (var profile in SelectedProfiles.ToList())
                {

                    // A blocked profile is skipped with a warning and the rest continue. The check
                    // uses the current list, so if A follows B and both are selected, B is blocked
                    // when it comes before A.
                    if (!CanRemoveProfile(profile, out string message))
                    {
                        showMessage.ShowWarning($"Profil {profile.Name} nie może być usunięty.\n\n{message}");
                        continue;
                    }

                    try
                    {
                        // Removed from the list only when the service reports success; a false
                        // result leaves the profile in place without a message.
                        if (paymentNotificationService.DeleteProfile(profile))
                        {
                            Profiles.Remove(profile);
                        }
                    }
                    catch (Exception ex)
                    {
                        showMessage.ShowError($"Błąd przy usuwaniu profilu {profile.Name}.\n\n{ex}", this);
                    }
                }
                // Moves the selection to the first remaining profile; when none remain,
                // CurrentProfile is left unchanged.
                if (Profiles.Count > 0)
                {
                    CurrentProfile = Profiles[0];
                }
            }
        }

        private bool CanRemoveProfile(NotificationProfile profile, out string message)
        {
            List<string> messages = new List<string>();
            // Matching is by name, and the profile's own Id is excluded so it does not block
            // itself.
            if (Profiles.Any(x => (x.Id != profile.Id) && x.Dependant == profile.Name))
            {
                messages.Add("Profil występuje w polu Następuje po w innych profilach");
            }

            message = string.Join("\n", messages);
            return messages.Count == 0;
        }

        private void ResetEditedProfile()
        {
            ResetProfilesAsDependant();
            // With no profile selected, nothing is left to edit.
            if (CurrentProfile == null)
            {
                EditedProfile = null;
                return;
            }
            // A profile must not be offered itself as its own predecessor.
            ProfilesAsDependant.Remove(ProfilesAsDependant.First(x => x == CurrentProfile.Name));
            // Edits go to a clone, so the displayed profile stays as it was until a save copies
            // the fields back.
            EditedProfile = (NotificationProfile)CurrentProfile.Clone();
        }

        private void PreviewTemplate()
        {
            try
            {
                TemplatePreviewView control = serviceFactory.Resolve<TemplatePreviewView>();
                // Previews EditedProfile, so unsaved template changes appear in the preview.
                control.VM.NotificationProfile = EditedProfile;

                shellNavigator.ShowView(() => control);
                // The "@profile@" placeholder in the title is replaced with the profile's name.
                ViewHelper.SetTitle(control, Consts.TEMPLATE_PREVIEW_TITLE.Replace("@profile@", EditedProfile.Name));
            }
            catch (Exception ex)
            {
                showMessage.ShowError(ex.Message);
            }
        }

        private void SaveEditedProfile()
        {
            try
            {
                if (ValidateProfile(EditedProfile))
                {
                    // Captured before the save call, which receives EditedProfile and whose Id is
                    // copied back afterwards.
                    bool isNewProfile = EditedProfile.Id == 0;
                    if (paymentNotificationService.UpdateProfile(EditedProfile, CurrentProfile))
                    {
                        // Profiles refer to their predecessor by name, so after an edit any that
                        // point at CurrentProfile's name are repointed to the saved name and stored.
                        // A new profile renames nothing.
                        foreach (var p in Profiles)
                        {
                            // Compares against CurrentProfile.Name before the copy below
                            // overwrites it, so the order matters. Renaming "A" to "C" resaves
                            // each profile whose Dependant is "A" with "C" and a null second
                            // argument.
                            if (!isNewProfile && !string.IsNullOrEmpty(p.Dependant) && p.Dependant == CurrentProfile.Name)
                            {
                                p.Dependant = EditedProfile.Name;
                                paymentNotificationService.UpdateProfile(p, null);
                            }
                        }

                        // Reached only on a successful save; after an exception, edit mode stays
                        // on so the user can retry.
                        EditMode = false;

                        if (!isNewProfile)
                        {
                            // Fields are copied into the existing instance, so the object in
                            // Profiles stays the same and the setter does not run. EditedProfile
                            // therefore stays a separate clone.
                            CurrentProfile.Id = EditedProfile.Id;
                            CurrentProfile.Name = EditedProfile.Name;
                            CurrentProfile.IsActive = EditedProfile.IsActive;
                            CurrentProfile.DueDays = EditedProfile.DueDays;
                            CurrentProfile.Dependant = EditedProfile.Dependant;
                            CurrentProfile.TemplateHtml = EditedProfile.TemplateHtml;
                            CurrentProfile.EmailBCC = EditedProfile.EmailBCC;
                            CurrentProfile.EmailCC = EditedProfile.EmailCC;
                            CurrentProfile.SendInvoice = EditedProfile.SendInvoice;
                        }
                        else
                        {
                            Profiles.Add(EditedProfile);
                            // Going through the setter re-clones the new profile into
                            // EditedProfile and drops its own name from ProfilesAsDependant.
                            CurrentProfile = EditedProfile;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                showMessage.ShowError($"Błąd przy zapisywaniu profilu {EditedProfile.Name}.\n\n{ex}");
            }

        }

        /// <summary>
        /// Combines the profile's own error text with checks that need the other profiles. It
        /// returns false after showing a summary and the per-field details.
        /// </summary>
        private bool ValidateProfile(NotificationProfile p)
        {
            List<string> messages = new List<string>();
            string errorMessage = p.Error;
            // Excludes the profile's own Id, so keeping an unchanged name is allowed; a new
            // profile with Id 0 is compared against every saved profile.
            if (Profiles.Any(x => x.Name == p.Name && x.Id != p.Id))
            {
                messages.Add("Nazwa musi byc unikalna. Istnieje już profil o nazwie " + p.Name + ".");
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = NotificationProfile.ERROR_TEXT;
                }
            }

            // The trimmed value is written back onto the profile even when validation then fails;
            // null becomes "".
            p.Dependant = (string.IsNullOrEmpty(p.Dependant) ? "" : p.Dependant.Trim());
            // The predecessor must name a different existing profile; a profile "A" whose
            // Dependant is "A" fails, because its own Id is excluded.
            if (!string.IsNullOrEmpty(p.Dependant) && !Profiles.Any(x => x.Name == p.Dependant && x.Id != p.Id))
            {
                messages.Add("Nie istnieje zdefiniowany profil o nazwie " + p.Dependant + ".");
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = NotificationProfile.ERROR_TEXT;
                }
            }

            // Valid only when the profile reports no error and neither check above supplied the
            // generic text.
            if (string.IsNullOrEmpty(errorMessage))
            {
                return true;
            }

            // The indexer gives the error for each field, and empty results are dropped by the
            // filter below.
            messages.Add(p["Name"]);
            messages.Add(p["TemplateHtml"]);
            messages.Add(p["EmailCC"]);
            messages.Add(p["EmailBCC"]);
            var message = string.Join("\n", messages.Where(x => !string.IsNullOrEmpty(x)));

            showMessage.ShowError(errorMessage + "\n\n" + message);
            return false;
        }
    }
}
