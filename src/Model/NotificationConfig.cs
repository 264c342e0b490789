/*
 * Groups the profile list and the global settings. The profile list starts as an empty list rather
 * than null, while Globals starts null.
 */
using System.Collections.Generic;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Model
{
    public class NotificationConfig
    {
        public List<NotificationProfile> NotificationProfiles { get; set; }
        public NotificationGlobals Globals { get; set; }
        public NotificationConfig()
        {
            NotificationProfiles = new List<NotificationProfile>();
        }
    }
}
