/*
 * Displays one notification: the view takes its MessageVM as DataContext and, each time the VM
 * reports that Notification changed to a non-null value, loads that notification's Content into
 * the WebBrowser control as an HTML string.
 */
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace Sage.PL.FK.Api.PaymentNotificationSender.View
{
    /// <summary>
    /// Shows a notification's title and its HTML content. The caller sets VM.Notification.
    /// </summary>
    public partial class MessageView : UserControl
    {
        public MessageVM VM;
        public MessageView(MessageVM VM)
        {
            InitializeComponent();
            this.VM = VM;
            DataContext = VM;

            VM.PropertyChanged += VM_PropertyChanged;
        }

        private void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null Notification leaves the page already shown, and a null Content is turned into
            // an empty string, so the browser shows a blank page.
            if (e.PropertyName == nameof(MessageVM.Notification) && VM.Notification != null)
                WebBrowser.NavigateToString(VM.Notification.Content ?? "");
        }
    }
}
