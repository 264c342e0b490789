/*
 * Holds the two global filter strings.
 */
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using System;
using System.Data.SqlClient;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Model
{
    public class NotificationGlobals : ICloneable
    {
        public string AccountsFilter { get;set; }
        public string DocumentTypesFilter { get; set; }

        /// <summary>
        /// Shallow copy; because both members are strings, which cannot be modified in place, the
        /// copy can be edited without affecting the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
