// Stand-in for the host program's mail settings (Sage.PL.Tools.CommonDataService): settings per
// scope that the caller fills, handed out as a real SmtpClient and MailMessage.
using System.Collections.Generic;
using System.Net.Mail;

namespace Sage.PL.Tools
{
    public class MailSettings
    {
        public bool UseSmtp { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string From { get; set; }
    }

    public static class CommonDataService
    {
        public static string MailSettingsConfigEntryScope { get; set; }
        public static Dictionary<string, MailSettings> MailSettings { get; } = new Dictionary<string, MailSettings>();

        public static bool GetMailSettingsUseSmtp(string scope)
            => MailSettings.TryGetValue(scope ?? "", out var settings) && settings.UseSmtp;

        public static SmtpClient GetMailSettingsSmtpClient(string scope, out string errorReason)
        {
            errorReason = null;
            if (!MailSettings.TryGetValue(scope ?? "", out var settings))
            {
                errorReason = "Brak ustawień poczty";
                return new SmtpClient();
            }
            return new SmtpClient(settings.Host, settings.Port);
        }

        public static MailMessage GetMailSettingsSmtpMailMessage(string scope)
        {
            var message = new MailMessage();
            if (MailSettings.TryGetValue(scope ?? "", out var settings))
                message.From = new MailAddress(settings.From);
            return message;
        }
    }
}
