/*
 * Checks an account number against the accounting database in two stages. First, an MXDokSage50
 * account info object, opened on the ITG connection for the current year, must return a non-zero
 * id. Then, for each dictionary attached to the account's positions, the matching segment must
 * exist in that dictionary. The checks use FDicts and FElements lookups, or a direct SQL count for
 * kind 4. The first failing check returns false.
 */
using Sage.PL.FK.Api.DAL.Sage50.ITG;
using Sage.PL.FK.Api.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.Common.SQL.DAL;
using System;
using System.Data.SqlClient;
using System.Linq;
using Symfonia.Common.Dictionaries;
using Symfonia.Common.StructTree.Struct;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Services.Sage50c
{
    public class S50AccountValidatorService : IAccountValidatorService
    {
        private ITGInitializer itg;
        private IDateProvider dateProvider;

        public S50AccountValidatorService(ITGInitializer itg, IDateProvider dateProvider)
        {
            this.itg = itg;
            this.dateProvider = dateProvider;
        }

        public bool AccountExistsInPK(string account)
        {
            // Null or empty input returns false before any database access.
            if (string.IsNullOrEmpty(account))
            {
                return false;
            }

            var ikonto = new MXDokSage50.InfoKonta();            
            ((MXDokSage50.IFirmaInfo)((MXDokSage50.IBtDatabase)itg.ITG).FirmaInfo).SetRok(dateProvider.GetCurrentYearId());
            ikonto.Open(itg.ITG);
            ikonto.Info(account);

            // A zero id from IdPK means the account was not found in this year.
            if (ikonto.IdPK() == 0)
            {
                
                return false;
            }

            // Split without RemoveEmptyEntries, so segment 0 is the first part and dictionary i
            // maps to segment i + 1. For example, "201-5-12" with dictionaries {2, 0} checks "5"
            // as a contractor and skips the second entry. A non-empty dictionary with no matching
            // segment throws IndexOutOfRangeException.
            var accountPositions = account.Split('-');
            var slowniki = ikonto.Slownik();
            for (int i = 0; i < slowniki.Length; i++)
            {
                if (slowniki[i] <= 0)
                { // slownik pusty
                    continue;
                }

                // Kinds 1 to 4 use fixed lookups. Any other positive value is treated as a
                // dictionary id and passed to DictElementExistsByPos.
                switch (slowniki[i])
                {
                    case 1://slownik pracownicy
                        if (!EmployeeExistsByPos(accountPositions[i + 1]))
                        {
                            return false;
                        }
                        break;
                    case 2:// kontrahenci
                        if (!ContractorExistsByPos(accountPositions[i + 1]))
                        {
                            return false;
                        }
                        break;
                    case 3://rachunki bankowe

                        if (!BankAccountExistsByPos(accountPositions[i + 1]))
                        {
                            return false;
                        }
                        break;
                    case 4://US - to slownik systemowy jest sprawdzam w inny sposób                       

                        if (!OfficeExistsByPos(accountPositions[i + 1]))
                        {
                            return false;
                        }

                        break;
                    default://własne w kont                       

                        if (!DictElementExistsByPos(slowniki[i], accountPositions[i + 1]))
                        {
                            return false;
                        }

                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the dictionary by its shortcut, then the element by that dictionary's guid and the
        /// segment text. Unlike the other lookups, a match here also needs a positive integer id on
        /// the element.
        /// </summary>
        private bool EmployeeExistsByPos(string position)
        {
            var isFind = false;
            if (FDicts.GetDictByShortcut("Pracownicy", out var dict).Success)
            {
                if (FElements.GetElementByKindAndAccount(dict.Id.GuidId, position, false, out var element).Success)
                {
                    if (element.Id.IntId > 0)
                    {
                        isFind = true;
                    }
                }
            }

            return isFind;
        }

        /// <summary>
        /// Same two-step shortcut and element lookup as for employees, but any non-null element
        /// counts as found.
        /// </summary>
        private bool ContractorExistsByPos(string position)
        {
            var isFind = false;
            if (FDicts.GetDictByShortcut("Kontrahenci", out var dict).Success)
            {
                if (FElements.GetElementByKindAndAccount(dict.Id.GuidId, position, false, out var element).Success)
                {
                    if (element != null)
                    {
                        isFind = true;
                    }
                }
            }

            return isFind;
        }

        /// <summary>
        /// Same two-step lookup against the company bank account dictionary; any non-null element
        /// counts as found.
        /// </summary>
        private bool BankAccountExistsByPos(string position)
        {
            var isFind = false;
            if (FDicts.GetDictByShortcut("Rachunki bankowe firmy", out var dict).Success)
            {
                if (FElements.GetElementByKindAndAccount(dict.Id.GuidId, position, false, out var element).Success)
                {
                    if (element != null)
                    {
                        isFind = true;
                    }
                }
            }

            return isFind;
        }

        /// <summary>
        /// Counts matching rows in fk.urzad_sk over a new connection opened for each call. The
        /// segment is parsed with int.Parse, so non-numeric text throws FormatException. The cast
        /// is valid because count(*) returns an int.
        /// </summary>
        private bool OfficeExistsByPos(string position)
        {
            var isFind = false;
            var qry = @"
                select count(*) from fk.urzad_sk
                where pozycja=@pozycja
            ";
            
            using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
            {
                using (var cmd = new SqlCommand(qry, conn))
                {
                    conn.Open();
                    cmd.Parameters.AddWithValue("@pozycja", int.Parse(position));
                    var countVal = (int)cmd.ExecuteScalar();
                    if (countVal > 0)
                    {
                        isFind = true;
                    }

                    conn.Close();
                }
            }

            return isFind;
        }

        /// <summary>
        /// Resolves the dictionary by its numeric id wrapped in CIdentifier, then looks up the
        /// element by guid and segment. Any non-null element counts as found.
        /// </summary>
        private bool DictElementExistsByPos(int dictId, string position)
        {
            var isFind = false;
            if (FDicts.GetDict(new Symfonia.Common.Defs.CIdentifier(dictId), out var dict).Success)
            {
                if (FElements.GetElementByKindAndAccount(dict.Id.GuidId, position, false, out var element).Success)
                {
                    if (element != null)
                    {
                        isFind = true;
                    }
                }
            }

            return isFind;
        }
    }
}
