/*
 * Backs a dialog that previews a notification profile: the caller sets NotificationProfile, and
 * CloseCommand sets DialogResult to true, raising the change event that bindings can use to close
 * the view. The message and notification services are only stored here and are not called by the
 * code shown.
 */
using DevExpress.Mvvm;
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Common;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.Services;
using Sage.PL.Users.Interfaces.Services;

namespace Sage.PL.FK.Api.PaymentNotificationSender.ViewModel
{
    public class TemplatePreviewVM:BasePropertyChanged
    {
        private bool? dialogResult;
        public bool? DialogResult
        {
            get => dialogResult;
            set
            {
                // PropertyChanged is raised only when the value actually differs, so assigning the
                // same value again, such as a second close, notifies nobody.
                if (value != dialogResult)
                {
                    dialogResult = value;
                    OnPropertyChanged(nameof(DialogResult));
                }
            }
        }

        private NotificationProfile notificationProfile;
        public NotificationProfile NotificationProfile
        {
            get => notificationProfile;
            set
            {
                if (value != notificationProfile)
                {
                    notificationProfile = value;
                    OnPropertyChanged(nameof(NotificationProfile));
                }
            }
        }

        public DelegateCommand CloseCommand { get; set; }

        public IShowMessage showMessage;
        public IPaymentNotificationService paymentNotificationService;

        public TemplatePreviewVM(IShowMessage showMessage,IPaymentNotificationService paymentNotificationService)
        {
            this.showMessage = showMessage;
            this.paymentNotificationService = paymentNotificationService;

            CloseCommand = new DelegateCommand(()=> DialogResult=true);
        }
    }
}
