/*
 * One interest rate entry: its kind, a Type text, a starting date, and yearly and daily
 * percentages.
 */
using System;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Model
{
    public class InterestStake
    {
        public enum InterestKind
        {
            /// <summary>
            /// Explicit values 0 and 1, so stored or cast integers map to these kinds.
            /// </summary>
            Commercial = 0, NaturalPerson = 1
        }
        public InterestKind Kind { get; set; }
        public string Type { get; set; }
        public DateTime FromDate { get; set; }
        public decimal PerYearPercent { get; set; }
        public decimal PerDayPercent { get; set; }
    }
}
