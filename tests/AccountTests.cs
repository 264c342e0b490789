/*
 * Checks that both account validators, the Forte one and the Sage 50 one, expect an account to
 * exist only when the current year's chart holds it and each position tied to a dictionary names
 * an element there. The constructor fills the static dictionary and element lists. Validator
 * builds the chosen validator over a chart of four accounts. The theory then runs the same six
 * accounts against each validator.
 */
using Sage.PL.FK.Api.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Services;
using Sage.PL.FK.Api.PaymentNotificationSender.Services.Sage50c;
using Symfonia.Common.Defs;
using Symfonia.Common.Dictionaries;
using Symfonia.Common.StructTree.Struct;
using System;
using Xunit;

namespace PaymentNotificationSender.Tests
{
    public class AccountTests
    {
        static readonly Guid Contractors = Guid.NewGuid(), Employees = Guid.NewGuid();

        /// <summary>
        /// xUnit builds a new instance for each test and these lists are static, so clearing them
        /// first keeps earlier tests' dictionaries and elements out of the lookups.
        /// </summary>
        public AccountTests()
        {
            FDicts.Dicts.Clear();
            FElements.Elements.Clear();
            FDicts.Dicts.Add(new CDict { Id = new CIdentifier(2) { GuidId = Contractors }, Shortcut = "Kontrahenci" });
            FDicts.Dicts.Add(new CDict { Id = new CIdentifier(1) { GuidId = Employees }, Shortcut = "Pracownicy" });
            FElements.Elements.Add(new CElement { Id = new CIdentifier(5), KindId = Contractors, Account = "2" });
            FElements.Elements.Add(new CElement { Id = new CIdentifier(6), KindId = Employees, Account = "15" });
            // This element exists but has id 0. Account 201-2-17-9 reaches it and is expected to
            // fail, so an element with id 0 does not count as found.
            FElements.Elements.Add(new CElement { Id = new CIdentifier(0), KindId = Employees, Account = "17" });
        }

        static IAccountValidatorService Validator(bool sage50)
        {
            // Slot 0 of each account is a contractor, slot 1 an employee, slot 2 has no dictionary.
            var accounts = new[] { "201-2-15-9", "201-3-15-9", "201-2-16-9", "201-2-17-9" };
            var dates = new DateProvider { CurrentYearId = 2026 };
            if (sage50)
            {
                var book = new MXDokSage50.BtDatabase();
                for (int i = 0; i < accounts.Length; i++)
                    book.Accounts[(dates.CurrentYearId, accounts[i])] = (10 + i, new[] { 2, 1, 0 });
                return new S50AccountValidatorService(new Sage.PL.FK.Api.DAL.Sage50.ITG.ITGInitializer { ITG = book }, dates);
            }
            var forte = new Sage.PL.FK.Api.DAL.ITG.ITGInitializer();
            for (int i = 0; i < accounts.Length; i++)
                forte.ITG.Accounts[(dates.CurrentYearId, accounts[i])] = (10 + i, new[] { 2, 1, 0 });
            return new FKFAccountValidatorService(forte, dates);
        }

        /// <summary>
        /// The rows are: empty text; an account not in the chart; contractor position 3 with no
        /// element; employee position 16 with no element; the employee element with id 0; and the
        /// one account whose positions 2 and 15 both have elements. The same six rows repeat for
        /// Sage 50.
        /// </summary>
        [Theory]
        [InlineData(false, "", false)]
        [InlineData(false, "999-1", false)]
        [InlineData(false, "201-3-15-9", false)]
        [InlineData(false, "201-2-16-9", false)]
        [InlineData(false, "201-2-17-9", false)]
        [InlineData(false, "201-2-15-9", true)]
        [InlineData(true, "", false)]
        [InlineData(true, "999-1", false)]
        [InlineData(true, "201-3-15-9", false)]
        [InlineData(true, "201-2-16-9", false)]
        [InlineData(true, "201-2-17-9", false)]
        [InlineData(true, "201-2-15-9", true)]
        public void An_account_exists_when_the_chart_and_each_dictionary_position_have_it(bool sage50, string account, bool exists)
        {
            Assert.Equal(exists, Validator(sage50).AccountExistsInPK(account));
        }
    }
}
