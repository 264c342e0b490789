using Sage.PL.FK.Api.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.Services;
using Sage.PL.Users.Interfaces;
using Sage.PL.Users.Interfaces.DTO;
using Sage.PL.Users.Interfaces.Services;
using Symfonia.Common.Subjects.Company;
using System;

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

        public Host()
        {
            Service = new PaymentNotificationService(Login, Permissions, EvidenceNumbers, Interest);
        }

        public static Company Company(string apartmentNo) => new Company
        {
            Name = "Firma Sp. z o.o.",
            Contact = new CompanyContact { MainPostOfficeAddress = new PostOfficeAddress { Street = "Polna", HouseNo = "5", ApartmentNo = apartmentNo, PostCode = "00-950", Place = "Warszawa" } },
            BankingInfo = new CompanyBankingInfo { MainAccount = new BankAccount { AccountNo = "12 3456 7890" } }
        };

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
}
