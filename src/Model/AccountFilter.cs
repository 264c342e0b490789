/*
 * Bindable entry holding an account text and an error flag. Each setter stores its value and
 * raises PropertyChanged on every assignment, even when the value does not change.
 */
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Model
{
    public class AccountFilter : BasePropertyChanged
    {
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

        string account;
        public string Account
        {
            get => account;
            set
            {
                account = value;
                OnPropertyChanged(nameof(Account));
            }
        }
    }
}
