/*
 * Contract for the notification workflow. It covers setup state, loading and saving the
 * configuration, profiles, globals and templates, building notifications from settlements, and
 * generating, updating and sending messages. The data passes through parameters in order:
 * GetSettlements gives a table, GetSentNotificationsInfo combines it with profiles, and
 * GetNotifications takes both per profile.
 */
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Symfonia.Common.Subjects.Company;
using System;
using System.Collections.Generic;
using System.Data;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Interfaces
{
    public interface IPaymentNotificationService
    {
        bool IsInitialized { get; set; }
        bool InitializeDataObjects();
        NotificationConfig GetNotificationConfig();
        List<NotificationProfile> GetProfiles();
        NotificationGlobals GetGlobals();

        bool DeleteProfile(NotificationProfile profile);
        bool UpdateProfile(NotificationProfile newProfile, NotificationProfile oldProfile = null);
        bool UpdateGlobals(NotificationGlobals globals);
        void UpdateTemplateToFile(string fileName, string content);
        List<DocumentType> GetRepositoryDocumentTypes();

        DataTable GetSettlements(NotificationConfig config);
        /// <summary>
        /// Takes the settlements table returned by GetSettlements, so that call comes first.
        /// </summary>
        Dictionary<string, List<NotificationProfile>> GetSentNotificationsInfo(IEnumerable<NotificationProfile> profiles, DataTable settlements);
        /// <summary>
        /// Needs the table and dictionary built by the two calls above, plus the configuration that
        /// produced the table.
        /// </summary>
        List<Notification> GetNotifications(NotificationProfile profile, DataTable settlements, Dictionary<string, List<NotificationProfile>> sentNotifications, NotificationConfig notificationConfig);

        List<Notification> GetNotificationHistory(NotificationProfile profile, DateTime startDate, DateTime endDate);
        string GetDefaultBankAccount();
        /// <summary>
        /// Takes company information alongside the notification, so the message can draw on data
        /// beyond the notification itself.
        /// </summary>
        void GenerateMessage(Notification notification, ICompany companyInfo);
        void UpdateNotification(Notification notification);
        bool CheckSMTPEmailConfiguration();
        bool SendMessage(Notification notification);
    }
}
