/*
 * Exercises the real service's message building, SMTP sending and document recording through Host,
 * and the sender view model's send flow through FakeService. Template holds one marker per field,
 * separated by '|', so one string comparison shows every substitution. Mail settings are static
 * state that each test sets. The SMTP test points them at an SmtpListener on loopback and inspects
 * the recipients and the raw DATA it received.
 */
using Sage.PL.Common.Interfaces;
using Sage.PL.Documents;
using Sage.PL.Documents.Services;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using Sage.PL.Tools;
using Sage.PL.Users.Interfaces.DTO;
using Sage.PL.Users.Interfaces.Services;
using Symfonia.Common.Defs;
using Sage.PL.App.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PaymentNotificationSender.Tests
{
    public class SendTests
    {
        const string Template = "<title>@dokument_numer@</title>@kontrahent@|@dokument_termin@|@dokument_waluta@|@dokument_do_zapłaty@|@kwota_odsetek@|"
                              + "@firma_nazwa@|@firma_adres@|@firma_kod_pocztowy@|@firma_miejscowosc@|@użytkownik@|@konto_bankowe@";
        /// <summary>
        /// Each test gets a new Host, but the mail settings and the document stores set below are
        /// static and outlive it.
        /// </summary>
        readonly Host host = new Host();

        /// <summary>
        /// The first case has no apartment, no tax number and no logged user: no "/", no NIP line
        /// and an empty user field. The second case adds all three and shows how each is appended.
        /// </summary>
        [Theory]
        [InlineData("", "", "", "Jan Nowak<br>Lipowa 3<br>30-001 Kraków<br>", "Polna 5", "")]
        [InlineData("7", "123-456-78-90", "2", "Jan Nowak<br>Lipowa 3/7<br>30-001 Kraków<br>NIP: 123-456-78-90<br>", "Polna 5/2", "Anna Kowalska")]
        public void The_message_fills_the_template_from_the_notification_company_and_user(string appNo, string nip, string companyApartment,
                                                                                          string contractor, string companyAddress, string user)
        {
            // The user is logged on only when a name is expected; otherwise the user field must
            // come out empty.
            if (user != "")
                host.Login.LogOn(new UserDTO { FirstName = "Anna", Surname = "Kowalska" });
            var notification = Host.Notification(Template, appNo, nip);

            host.Service.GenerateMessage(notification, Host.Company(companyApartment));

            Assert.Equal("FV 1/2026", notification.Title);
            // The amount is expected in N2 form and the interest in default decimal formatting,
            // both under the current culture. Each contractor line ends in <br>.
            Assert.Equal($"<title>FV 1/2026</title>{contractor}|2026-11-30|zł|{1234.5m:N2}|{12.34m}|Firma Sp. z o.o.|{companyAddress}|00-950|Warszawa|{user}|12 3456 7890",
                         notification.Content);
        }

        [Fact]
        public async Task A_message_goes_by_smtp_to_the_contractor_with_the_profiles_copies_and_the_invoice()
        {
            // The listener is created first so that its port is known when the mail settings are
            // written.
            var smtp = new SmtpListener();
            // Settings are looked up through the scope key, so the scope and the dictionary entry
            // are set together.
            CommonDataService.MailSettingsConfigEntryScope = "test";
            CommonDataService.MailSettings["test"] = new MailSettings { UseSmtp = true, Host = "127.0.0.1", Port = smtp.Port, From = "firma@example.com" };
            var notification = Host.Notification("<title>t</title>");
            notification.Definition.EmailCC = "cc1@example.com, cc2@example.com";
            notification.Definition.EmailBCC = "bcc@example.com";
            notification.Title = "Wezwanie FV 1";
            notification.Content = "<p>Prosimy o zaplate.</p>";
            notification.InvoiceEnc = Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4"));
            notification.InvoiceName = "FV_1.pdf";

            Assert.True(host.Service.CheckSMTPEmailConfiguration());
            Assert.True(host.Service.SendMessage(notification));
            // Waits up to ten seconds for the session to end; getting the delay task back fails
            // the test.
            Assert.Same(smtp.Session, await Task.WhenAny(smtp.Session, Task.Delay(10000)));

            // Recipients are expected in order: the contractor's address, each CC address split at
            // the comma, then the BCC address.
            Assert.Equal(new[] { "jan.nowak@example.com", "cc1@example.com", "cc2@example.com", "bcc@example.com" }, smtp.Recipients);
            Assert.Contains("Subject: Wezwanie FV 1", smtp.Data);
            Assert.Matches("(?m)^Cc: .*cc1@example.com.*cc2@example.com", smtp.Data);
            // The BCC address must reach the server only as a RCPT, not as a header in the message
            // data.
            Assert.DoesNotContain("Bcc:", smtp.Data);
            Assert.Contains("text/html", smtp.Data);
            Assert.Contains("<p>Prosimy o zaplate.</p>", smtp.Data);
            Assert.Contains("FV_1.pdf", smtp.Data);
            // The attachment is expected as the same base64 text that the notification carried.
            Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("%PDF-1.4")), smtp.Data);
        }

        [Fact]
        public void Nothing_is_sent_without_content_nor_with_smtp_switched_off()
        {
            // With UseSmtp false the configuration check must fail. The notification from
            // Host.Notification has no Content, so SendMessage must return false as well.
            CommonDataService.MailSettingsConfigEntryScope = "test";
            CommonDataService.MailSettings["test"] = new MailSettings { UseSmtp = false, Host = "127.0.0.1", Port = 25, From = "firma@example.com" };

            Assert.False(host.Service.SendMessage(Host.Notification("<title>t</title>")));
            Assert.False(host.Service.CheckSMTPEmailConfiguration());
        }

        [Fact]
        public void A_sent_message_is_recorded_on_the_document_as_attachment_and_history()
        {
            // The document is put in the static FDocuments store under a new GUID so that
            // UpdateNotification can find it through DocumentGuid.
            var guid = Guid.NewGuid().ToString();
            var document = new Document { Id = new CIdentifier(guid) };
            FDocuments.Documents.Add(document);
            var notification = Host.Notification("<title>t</title>");
            notification.DocumentGuid = guid;
            notification.Content = "<p>treść</p>";

            host.Service.UpdateNotification(notification);

            var attachment = Assert.Single(document.Attachments);
            // The attachment name is the profile name with underscores for spaces plus ".html", so
            // "Pierwsze wezwanie" gives "Pierwsze_wezwanie.html"; the description prefixes the
            // profile name.
            Assert.Equal(("Pierwsze_wezwanie.html", "Wezwanie do zapłaty: Pierwsze wezwanie"), (attachment.Name, attachment.Description));
            Assert.Equal("<p>treść</p>", new StreamReader(attachment.Content, Encoding.UTF8).ReadToEnd());
            // The attachment must be saved exactly once.
            Assert.Equal(1, document.SavedAttachments);
            // The history text carries the profile name, the recipient and the amount formatted n2
            // in the current culture.
            Assert.Contains(FDocumentsHistory.Entries, x => x.DocumentId.GuidId == document.Id.GuidId
                            && x.Text == $"Wysłano Pierwsze wezwanie na adres jan.nowak@example.com na kwotę {1234.5m:n2}");
        }

        [Fact]
        public async Task With_an_invalid_smtp_configuration_nothing_is_sent()
        {
            // The fake's configuration check fails, so the view model must stop before any
            // SendMessage call reaches Sent.
            var service = new FakeService { SmtpValid = false };
            var messages = new ConsoleMessages();
            var vm = Host.Sender(service, messages);

            await vm.SendNotificationsAsync();

            Assert.Contains(messages.Shown, x => x.Type == MessageType.Error && x.Text.StartsWith("Konfiguracja skrzynki email jest nieprawidłowa."));
            Assert.Empty(service.Sent);
        }

        [Fact]
        public async Task Sent_rows_leave_the_list_and_a_row_whose_send_fails_is_flagged_and_kept()
        {
            var service = new FakeService();
            var profile = new NotificationProfile { Name = "Pierwsze wezwanie", IsActive = true, TemplateHtml = "<title>t</title>" };
            service.Config.NotificationProfiles.Add(profile);
            service.ToSend.Add(new Notification { Definition = profile, Email = "a@example.com", DocumentOwnNumber = "FV 1" });
            service.ToSend.Add(new Notification { Definition = profile, Email = "b@example.com", DocumentOwnNumber = "FV 2" });
            // The first row sends; the second row's send throws, which the view model must turn
            // into a row error and not let propagate.
            service.Send = x => x.DocumentOwnNumber == "FV 1" ? true : throw new InvalidOperationException("Serwer odrzucił adres");
            var vm = Host.Sender(service);
            await vm.LoadNotificationRecordsAsync();
            // Every loaded row is selected by hand; ToList takes a copy so the loop does not
            // enumerate the live collection.
            foreach (var row in vm.Notifications.ToList())
                vm.NotificationsToSend.Add(row);

            await vm.SendNotificationsAsync();

            var kept = Assert.Single(vm.Notifications);
            Assert.Equal(("FV 2", true, "Serwer odrzucił adres"), (kept.Notification.DocumentOwnNumber, kept.IsError, kept.ErrorMsg));
            // Only the successful send is passed to UpdateNotification, so only FV 1 is recorded.
            Assert.Equal(new[] { "FV 1" }, service.Recorded.Select(x => x.DocumentOwnNumber));
            Assert.False(vm.SendMode);
            Assert.False(vm.ShowLoadingPanel);
        }
    }
}
