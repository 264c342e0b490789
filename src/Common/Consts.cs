/*
 * Holds the module's names and Polish display texts. The three const values for the module name
 * and its license code and name are fixed at compile time. The titles, attachment prefix and other
 * texts are static fields rather than constants, so they are read at run time and can be
 * reassigned.
 */
namespace Sage.PL.FK.Api.PaymentNotificationSender.Common
{
    class Consts
    {
        public const string MODULE_NAME = "PaymentNotificationsModule";
        public const string MODULE_LIC_CODE = "Powiadomienia";
        public const string MODULE_LIC_NAME = "Powiadomienia o płatnościach";

        public static string SENDER_TITLE = "Powiadomienia - do wysłania";

        public static string HISTORY_TITLE = "Powiadomienia - historia wysłanych";
        public static string PROFILE_CONFIG_TITLE = "Powiadomienia - konfiguracja";
        public static string TEMPLATE_PREVIEW_TITLE = "Podgląd szablonu profilu @profile@";
        public static string ATTACHMENT_PREFIX = "Wezwanie do zapłaty:";

        public static string DISABLE_NOTIFICATION_DIM = "Blokuj wysyłanie powiadomień o płatnościach";
        
    }
}
