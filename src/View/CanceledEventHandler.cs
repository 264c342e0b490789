/*
 * Delegate signature taking a sender and CanceledEventArgs.
 */
namespace Sage.PL.FK.Api.PaymentNotificationSender.View
{
    public delegate void CanceledEventHandler(object sender, CanceledEventArgs e);
}
