/*
 * Holds the notification displayed by the message view and a close command. Closing sets
 * DialogResult to true, which the view observes through change notification.
 */
using DevExpress.Mvvm;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;

namespace Sage.PL.FK.Api.PaymentNotificationSender.ViewModel
{
    public class MessageVM : BasePropertyChanged
    {
        private bool? dialogResult;
        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                // Notifies only on a real change, so a second close after DialogResult is already
                // true raises nothing.
                if (value != dialogResult)
                {
                    dialogResult = value;
                    OnPropertyChanged("DialogResult");
                }
            }
        }

        private Notification notification;
        public Notification Notification
        {
            get { return notification; }
            set
            {
                notification = value;
                OnPropertyChanged("Notification");
            }
        }

        public DelegateCommand CloseCommand { get; set; }

        public MessageVM()
        {
            CloseCommand = new DelegateCommand(() =>
            {
                DialogResult = true;
            });
        }
    }
}
