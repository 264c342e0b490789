/*
 * Test infrastructure shared by the other test files. Host wires the real payment notification
 * service to in-memory doubles for login, permissions, evidence numbers and interest, which a test
 * fills before it calls the service. Static helpers build a sender view model, a company and a
 * notification from fixed sample data. FakeService stands in for the service in view-model tests:
 * it returns its public fields and records every update, deletion and send in lists that tests
 * inspect. SmtpListener opens a loopback port, serves a single SMTP session on a background task,
 * and keeps the RCPT addresses and the DATA body for assertions.
 */
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.FK.Api.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.Services;
using Sage.PL.FK.Api.PaymentNotificationSender.ViewModel;
using Sage.PL.FK.Api.ViewLayer.Interfaces.Services;
using Sage.PL.Users.Interfaces;
using Sage.PL.Users.Interfaces.DTO;
using Sage.PL.Users.Interfaces.Services;
using Symfonia.Common.Subjects.Company;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

// The host's static facades are shared state, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PaymentNotificationSender.Tests
{
    /// <summary>The real service over the host's stand-ins, which a test fills.</summary>
    public class Host
    {
        public LoginService Login { get; } = new LoginService();
        public PermissionsManager Permissions { get; } = new PermissionsManager();
        public FkEvidenceNumbers EvidenceNumbers { get; } = new FkEvidenceNumbers();
        public InterestCalculationService Interest { get; } = new InterestCalculationService();
        public PaymentNotificationService Service { get; }

        /// <summary>
        /// The service gets the same instances the properties expose, so a test can log on, grant
        /// permissions or set amounts after construction.
        /// </summary>
        public Host()
        {
            Service = new PaymentNotificationService(Login, Permissions, EvidenceNumbers, Interest);
        }

        /// <summary>The sending list's view model over a service double; views are never resolved.</summary>
        public static SenderVM Sender(FakeService service, ConsoleMessages messages = null, FkNavigator navigator = null)
            => new SenderVM(null, new ShellNavigator(), messages ?? new ConsoleMessages(), new CommonLayoutSettingsService(null), new LoginService(), navigator ?? new FkNavigator(), service);

        /// <summary>
        /// apartmentNo is the only variable part, so tests can compare a company address with and
        /// without an apartment number.
        /// </summary>
        public static Company Company(string apartmentNo) => new Company
        {
            Name = "Firma Sp. z o.o.",
            Contact = new CompanyContact { MainPostOfficeAddress = new PostOfficeAddress { Street = "Polna", HouseNo = "5", ApartmentNo = apartmentNo, PostCode = "00-950", Place = "Warszawa" } },
            BankingInfo = new CompanyBankingInfo { MainAccount = new BankAccount { AccountNo = "12 3456 7890" } }
        };

        /// <summary>
        /// appNo and nip default to empty, which gives the plain case: no apartment number and no
        /// tax number for the contractor.
        /// </summary>
        public static Notification Notification(string template, string appNo = "", string nip = "") => new Notification
        {
            Definition = new NotificationProfile { Name = "Pierwsze wezwanie", TemplateHtml = template },
            Name = "Pierwsze wezwanie",
            ContractorName = "Jan Nowak",
            ContractorAddress = "Lipowa",
            ContractorHouseNo = "3",
            ContractorAppNo = appNo,
            ContractorPostCode = "30-001",
            ContractorCity = "Kraków",
            ContractorNIP = nip,
            DocumentOwnNumber = "FV 1/2026",
            DueDate = new DateTime(2026, 11, 30),
            SettlementCurrency = "zł",
            Amount = 1234.5m,
            InterestAmount = 12.34m,
            Email = "jan.nowak@example.com"
        };
    }

    /// <summary>A test double of the service, for the view models: what the database would give.</summary>
    public class FakeService : IPaymentNotificationService
    {
        /// <summary>
        /// GetNotificationConfig returns this same object, so profiles a test adds to
        /// Config.NotificationProfiles are the ones the view models load.
        /// </summary>
        public NotificationConfig Config = new NotificationConfig { Globals = new NotificationGlobals { AccountsFilter = "", DocumentTypesFilter = "FV" } };
        public List<NotificationProfile> Profiles = new List<NotificationProfile>();
        public NotificationGlobals Globals = new NotificationGlobals();
        public List<DocumentType> DocumentTypes = new List<DocumentType>();
        public List<Notification> ToSend = new List<Notification>();
        /// <summary>
        /// Has no default, so a test that loads history must assign it, because
        /// GetNotificationHistory invokes it directly.
        /// </summary>
        public Func<NotificationProfile, DateTime, DateTime, List<Notification>> History;
        /// <summary>
        /// Runs after the notification is appended to Sent, so a send that returns false or throws
        /// is still listed in Sent.
        /// </summary>
        public Func<Notification, bool> Send = x => true;
        /// <summary>
        /// SmtpValid is what CheckSMTPEmailConfiguration returns; Saves is the result of both
        /// UpdateProfile and UpdateGlobals.
        /// </summary>
        public bool SmtpValid = true, Saves = true;
        /// <summary>
        /// Keeps each saved profile with the name of the profile it replaces, or null when no old
        /// profile was passed.
        /// </summary>
        public List<(NotificationProfile New, string OldName)> Updated = new List<(NotificationProfile, string)>();
        public List<NotificationProfile> Deleted = new List<NotificationProfile>();
        public List<Notification> Sent = new List<Notification>(), Recorded = new List<Notification>();
        public NotificationGlobals SavedGlobals;

        public bool IsInitialized { get; set; }
        /// <summary>
        /// A view-model path that reaches this member, UpdateTemplateToFile or
        /// GetDefaultBankAccount fails the test with NotImplementedException.
        /// </summary>
        public bool InitializeDataObjects() => throw new NotImplementedException();
        public NotificationConfig GetNotificationConfig() => Config;
        public List<NotificationProfile> GetProfiles() => Profiles;
        public NotificationGlobals GetGlobals() => Globals;
        public bool DeleteProfile(NotificationProfile profile) { Deleted.Add(profile); return true; }
        public bool UpdateProfile(NotificationProfile newProfile, NotificationProfile oldProfile = null) { Updated.Add((newProfile, oldProfile?.Name)); return Saves; }
        public bool UpdateGlobals(NotificationGlobals globals) { SavedGlobals = globals; return Saves; }
        public void UpdateTemplateToFile(string fileName, string content) => throw new NotImplementedException();
        public List<DocumentType> GetRepositoryDocumentTypes() => DocumentTypes;
        public DataTable GetSettlements(NotificationConfig config) => new DataTable();
        public Dictionary<string, List<NotificationProfile>> GetSentNotificationsInfo(IEnumerable<NotificationProfile> profiles, DataTable settlements) => new Dictionary<string, List<NotificationProfile>>();
        /// <summary>
        /// Ignores the settlements, sent info and config, and returns the queued notifications
        /// whose Definition equals the profile. Tests queue them with the same profile object they
        /// add to Config.
        /// </summary>
        public List<Notification> GetNotifications(NotificationProfile profile, DataTable settlements, Dictionary<string, List<NotificationProfile>> sentNotifications, NotificationConfig notificationConfig)
            => ToSend.Where(x => x.Definition == profile).ToList();
        public List<Notification> GetNotificationHistory(NotificationProfile profile, DateTime startDate, DateTime endDate) => History(profile, startDate, endDate);
        public string GetDefaultBankAccount() => throw new NotImplementedException();
        /// <summary>
        /// Leaves the notification as it is, so rows keep the Title and Content that a test gave
        /// them.
        /// </summary>
        public void GenerateMessage(Notification notification, ICompany companyInfo) { }
        /// <summary>
        /// Only notifications passed here land in Recorded, which tests compare with Sent to see
        /// which sends were recorded afterwards.
        /// </summary>
        public void UpdateNotification(Notification notification) => Recorded.Add(notification);
        public bool CheckSMTPEmailConfiguration() => SmtpValid;
        public bool SendMessage(Notification notification) { Sent.Add(notification); return Send(notification); }
    }

    /// <summary>An SMTP server on loopback that takes one message and keeps its recipients and data.</summary>
    public class SmtpListener
    {
        /// <summary>
        /// Port 0 lets the system choose a free port; Port reads the chosen one from LocalEndpoint,
        /// after Start in the constructor.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
        public List<string> Recipients { get; } = new List<string>();
        public string Data { get; private set; } = "";
        public Task Session { get; }

        public SmtpListener()
        {
            listener.Start();
            // Serving starts at construction, so a client can connect at once; awaiting Session
            // tells a test that the exchange has been read up to QUIT or disconnect.
            Session = Task.Run(Serve);
        }

        void Serve()
        {
            // Accepts a single client; when that session ends the listener is stopped.
            using (var client = listener.AcceptTcpClient())
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                // The 220 greeting comes first because an SMTP client waits for it before its
                // first command.
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The verb is the text before the first space, upper-cased, so commands match
                    // in any case. Any verb other than DATA and QUIT, including RCPT, gets 250.
                    var verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "RCPT")
                        Recipients.Add(line.Substring(line.IndexOf('<') + 1).TrimEnd('>'));
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        var data = new StringBuilder();
                        // Collects body lines until the lone "." that ends DATA; the terminator
                        // itself is not kept in Data.
                        while ((line = reader.ReadLine()) != ".")
                            data.AppendLine(line);
                        Data = data.ToString();
                    }
                    // After DATA, this 250 acknowledges the whole message; the DATA command itself
                    // was answered with 354 above.
                    writer.WriteLine(verb == "QUIT" ? "221 bye" : "250 OK");
                    if (verb == "QUIT")
                        break;
                }
            }
            // Stopping frees the loopback port once the single session is over.
            listener.Stop();
        }
    }
}
