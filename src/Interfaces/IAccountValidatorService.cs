/*
 * Contract for checking whether an account string exists, reported by AccountExistsInPK.
 */
namespace Sage.PL.FK.Api.PaymentNotificationSender.Interfaces
{
    public interface IAccountValidatorService
    {
        bool AccountExistsInPK(string account);
    }
}
