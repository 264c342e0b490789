/*
 * One payment notification: the profile that produced it, contractor and document details, amounts
 * and interest, generated content and attachment data, and sent state. Only SentDate raises change
 * notifications. The other properties are plain auto-properties, so a view bound to them does not
 * refresh when they are reassigned.
 */
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using System;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Model
{
    public class Notification : BasePropertyChanged
    {
        public NotificationProfile Definition { get; set; }
        public string Name { get; set; }

        public string ContractorCode { get; set; }
        public string ContractorNIP { get; set; }
        public string ContractorAddress { get; set; }
        public string ContractorName { get; set; }
        public string ContractorCity { get; set; }
        public string ContractorPostCode { get; set; }
        public string ContractorHouseNo { get; set; }
        public string ContractorAppNo { get; set; }

        public bool ContractorIsNaturalPerson { get; set; }

        public int DocumentNumber { get; set; }
        public string DocumentEvidenceNumber { get; set; }
        public string DocumentOwnNumber { get; set; }
        public int DocumentId { get; set; }
        public string DocumentGuid { get; set; }
        public string DocumentRegister { get; set; }


        public string Email { get; set; }
        public decimal Amount { get; set; }
        public decimal InterestAmount { get; set; }
        public int InterestType { get; set; }
        public decimal InterestPercent { get; set; }
        public DateTime DueDate { get; set; }
        public string DocumentMarker { get; set; }
        public string DocumentTypDk { get; set; }
        public DateTime DocumentIssueDate { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime DocumentOperationDate { get; set; }
        public decimal OriginalAmount { get; set; }
        public string SettlementCurrency { get; set; }
        public string Content { get; set; }
        public string ContentEnc { get; set; }
        public string InvoiceEnc { get; set; }
        public string InvoiceName { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Derived from SentDate: a null date means the notification has not been sent.
        /// </summary>
        public bool IsSent => sentDate.HasValue;

        DateTime? sentDate;
        public DateTime? SentDate
        {
            get => sentDate;
            set
            {
                sentDate = value;
                OnPropertyChanged(nameof(SentDate));
                // IsSent has no setter of its own, so the SentDate setter also announces it.
                // Without this line, bound views would keep showing the old sent state.
                OnPropertyChanged(nameof(IsSent));

            }
        }

        public int DocumentSource { get; set; }

        #region Sage300DB
        /// <summary>
        /// These positional properties are grouped under the Sage300DB label. Account holds a
        /// parsed AccountModel, not a string.
        /// </summary>
        public int YearId { get; set; }
        public AccountModel Account { get; set; }
        public DateTime PeriodDate { get; set; }
        public int PosNumber { get; set; }
        /// <summary>
        /// Nullable, so null is a third state besides true and false.
        /// </summary>
        public bool? IsSaleDocument { get; set; }
        #endregion Sage300DB
    }
}
