/*
 * Code-behind of the profile configuration screen: it takes its ProfileConfigurationVM from the
 * DataContext set by the caller, starts loading the profiles when the control is loaded, and hands
 * the new, delete and template-file buttons on to the VM. The Loaded and button handlers rely on
 * the DataContext having been set to a ProfileConfigurationVM first, because they use the field
 * that this fills.
 */
using Microsoft.Win32;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Sage.PL.FK.Api.PaymentNotificationSender.View
{
    /// <summary>
    /// Logika interakcji dla klasy ProfileConfigurationView.xaml
    /// </summary>
    public partial class ProfileConfigurationView : UserControl
    {
        /// <summary>
        /// Set in MainCtrl_DataContextChanged, as in GlobalOptionsConfigurationView.
        /// </summary>
        ProfileConfigurationVM VM;
        public ProfileConfigurationView()
        {
            InitializeComponent();
        }

        private void MainCtrl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of any other type, or null, leaves VM as it was.
            if (DataContext is ProfileConfigurationVM vm)
            {
                VM = vm;
            }
        }

        private void MainCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            // The returned task is discarded, so Loaded returns at once while the profiles load.
            _ = VM.LoadProfilesAsync();
        }

        private void NewProfileBtn_Click(object sender, RoutedEventArgs e)
        {
            VM.NewProfile();
        }

        private void DeleteProfilesBtn_Click(object sender, RoutedEventArgs e)
        {
            VM.DeleteProfiles();
        }

        private void TemplateFromFileBtn_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Title = "Wybierz plik szablonu",
                Filter = "Pliki html|*.html;*.htm|Wszystkie pliki|*.*"
            };
            // ShowDialog returns a nullable bool, and only true passes the chosen path to the VM,
            // so cancelling or closing the dialog leaves the template unchanged.
            if (ofd.ShowDialog() == true)
            {
                VM.ChangeTemplate(ofd.FileName);
            }
        }

        /// <summary>
        /// The selected profile stays while it is being edited.
        /// </summary>
        private void ProfilesView_FocusedRowChanging(object sender, CanceledEventArgs e)
        {
            e.Cancel = VM.EditMode;
        }
    }
}
