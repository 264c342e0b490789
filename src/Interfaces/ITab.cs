/*
 * Contract for tabs, exposing only a read-only Name.
 */
namespace Sage.PL.FK.Api.PaymentNotificationSender.Interfaces
{
    public interface ITab
    {
        string Name { get; }
    }
}
