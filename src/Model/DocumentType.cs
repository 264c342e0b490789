/*
 * Pairs a document type's Shortcut with its Name.
 */
namespace Sage.PL.FK.Api.PaymentNotificationSender.Model
{
    public class DocumentType
    {
        public string Shortcut { get; set; }
        public string Name { get; set; }
    }
}
