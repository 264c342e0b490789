/*
 * Renders a notification profile's HTML template in a WebBrowser and lets the user save that HTML
 * to a file. The view listens for PropertyChanged on TemplatePreviewVM and navigates to the
 * template each time NotificationProfile is assigned a non-null value.
 */
using Microsoft.Win32;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Sage.PL.FK.Api.PaymentNotificationSender.View
{
    /// <summary>
    /// Interaction logic for TemplatePreviewView.xaml
    /// </summary>
    public partial class TemplatePreviewView : UserControl
    {
        public TemplatePreviewVM VM;
        /// <summary>
        /// One dialog instance is kept for the lifetime of the view. FileName, Title and Filter are
        /// overwritten on every click.
        /// </summary>
        private SaveFileDialog sfd;
        public TemplatePreviewView(TemplatePreviewVM VM)
        {
            InitializeComponent();
            this.VM = VM;
            DataContext = VM;
            sfd = new SaveFileDialog();

            VM.PropertyChanged += VM_PropertyChanged;
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NotificationProfile")
            {
                // Assigning null leaves the previously rendered template on screen.
                if (VM.NotificationProfile != null)
                    WebBrowser.NavigateToString(VM.NotificationProfile.TemplateHtml);
            }
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            sfd.FileName = VM.NotificationProfile.Name;
            sfd.Title = "Zapisz plik szablonu";
            sfd.Filter = "Pliki html|*.html;*.htm|Wszystkie pliki|*.*";
            var dialogResult = sfd.ShowDialog();
            // ShowDialog returns bool?, so a cancel or a null result both skip the save.
            if(dialogResult == true)
            {
                try
                {
                    VM.paymentNotificationService.UpdateTemplateToFile(sfd.FileName, VM.NotificationProfile.TemplateHtml);
                }
                catch (Exception)
                {
                    VM.showMessage.ShowError("Błąd przy zapisywaniu pliku.");
                }

            }
        }

    }
}
