/*
 * Display wrapper that adds selection and error state to a Notification. IsSelected, IsError and
 * ErrorMsg raise PropertyChanged on every set.
 */
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Model
{
    public class NotificationData : BasePropertyChanged
    {
        bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        bool isError;
        public bool IsError
        {
            get => isError;
            set
            {
                isError = value;
                OnPropertyChanged(nameof(IsError));
            }
        }

        string errorMsg;
        public string ErrorMsg
        {
            get => errorMsg;
            set
            {
                errorMsg = value;
                OnPropertyChanged(nameof(ErrorMsg));
            }
        }


        /// <summary>
        /// Plain auto-property: replacing the wrapped Notification raises no change event, so
        /// bindings to it do not refresh.
        /// </summary>
        public Notification Notification { get; set; }
    }
}
