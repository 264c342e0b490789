/*
 * Decides whether a ledger account string is usable by loading its info for the current year
 * through the ITG connection and then checking each dictionary-bound segment of the account
 * against the matching dictionary. AccountExistsInPK picks one private lookup per segment by
 * dictionary type; the lookups go through FDicts and FElements, except the tax office check, which
 * queries SQL directly. The year has to be set on the connection before the info object is opened
 * and queried.
 */
using Sage.PL.FK.Api.DAL.ITG;
using Sage.PL.FK.Api.Interfaces;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;
using System.Data.SqlClient;
using System.Linq;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Services
{
    public class FKFAccountValidatorService : Interfaces.IAccountValidatorService
    {
        private ITGInitializer itg;
        private IDateProvider dateProvider;

        public FKFAccountValidatorService(ITGInitializer itg, IDateProvider dateProvider)
        {
            this.itg = itg;
            this.dateProvider = dateProvider;
        }

        /// <summary>
        /// Validate existence of account
        /// Check positions according to accounting position dictionaries
        /// </summary>
        /// <param name="account">FK account</param>
        /// <returns>Exists?</returns>
        public bool AccountExistsInPK(string account)
        {
            if (string.IsNullOrEmpty(account))
                return false;

            MXDokFKForte.InfoKonta ik = new MXDokFKForte.InfoKonta();
            // The year from the date provider is set before Open and Info, so the account is
            // resolved in that year.
            itg.ITG.FirmaInfo.SetRok(dateProvider.GetCurrentYearId());
            ik.Open(itg.ITG);
            ik.Info(account);

            // A zero from IdPK is treated as an unknown account and rejects it before any segment
            // is checked.
            if (ik.IdPK() == 0)
                return false;

            //account validation
            var pos = account.Split('-');
            var slowniki = ik.Slownik().ToList();
            for (int i = 0; i < slowniki.Count; i++)
            {
                // Entries of zero or less are skipped, and the first segment that fails ends the
                // check with false; with no positive entries the account passes.
                if (slowniki[i] > 0)
                {
                    switch (slowniki[i]) //Salary(1), Contractor(2) or dictionary item according to type
                    {
                        case 1: //Salary (employees)
                            if (!EmployeeExistsByPos(pos[i + 1])) //we omit first item
                                return false;
                            break;
                        case 2: //Contractor
                            if (!ContractorExistsByPos(pos[i + 1]))
                                return false;
                            break;
                        case 3: //Our bank accounts
                            if (!BankAccountExistsByPos(pos[i + 1]))
                                return false;
                            break;
                        case 4: //Tax offices
                            if (!OfficeExistsByPos(pos[i + 1]))
                                return false;
                            break;
                        // Any other positive value is used as the numeric id of a generic
                        // dictionary.
                        default://other dictionary items
                            if (!DictElementExistsByPos(slowniki[i], pos[i + 1]))
                                return false;
                            break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks existence of employee
        /// </summary>
        /// <param name="position">Position number</param>
        /// <returns>Exists?</returns>
        private bool EmployeeExistsByPos(string position)
        {
            bool result = false;

            // Unlike the other dictionary checks, the found element must also have a positive
            // integer id, not just be non-null.
            if (FDicts.GetDictByShortcut("Pracownicy", out var dictSalary).Success &&
            FElements.GetElementByKindAndAccount(dictSalary.Id.GuidId, position, false, out var elemSalary).Success &&
            elemSalary.Id.IntId > 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Checks existence of contractor
        /// </summary>
        /// <param name="position">Position number</param>
        /// <returns>Exists?</returns>
        private bool ContractorExistsByPos(string position)
        {
            bool result = false;

            // The dictionary is found by its shortcut name and its GUID id is the kind used to
            // search by position; because of &&, the element search runs only if the dictionary
            // was found.
            if (FDicts.GetDictByShortcut("Kontrahenci", out var dictContractor).Success &&
            FElements.GetElementByKindAndAccount(dictContractor.Id.GuidId, position, false, out var elemContractor).Success &&
            elemContractor != null)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Checks existence of our bank account
        /// </summary>
        /// <param name="position">Position number</param>
        /// <returns>Exists?</returns>
        private bool BankAccountExistsByPos(string position)
        {
            bool result = false;

            if (FDicts.GetDictByShortcut("Rachunki bankowe firmy", out var dictBankAccount).Success &&
            FElements.GetElementByKindAndAccount(dictBankAccount.Id.GuidId, position, false, out var elemBankAccount).Success &&
            elemBankAccount != null)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Checks existence of tax office
        /// </summary>
        /// <param name="position">Position number</param>
        /// <returns>Exists?</returns>
        private bool OfficeExistsByPos(string position)
        {
            bool result = false;

            // The position is bound as an integer parameter, so a non-numeric segment makes
            // int.Parse throw FormatException instead of returning false.
            var q = @"
                select count(*) from fk.urzad_sk
                where pozycja=@pozycja
            ";

            using (SqlConnection sqlConnection = new SqlConnection(Sage.PL.Common.SQL.DAL.ConnectionStringSupplier.SAConnectionString))
            {
                using (SqlCommand sqlCommand = new SqlCommand(q, sqlConnection))
                {
                    sqlConnection.Open();
                    sqlCommand.Parameters.AddWithValue("@pozycja", int.Parse(position));
                    int value = (int)sqlCommand.ExecuteScalar();

                    // Any count above zero means at least one matching row.
                    if (value > 0)
                        result = true;

                    sqlConnection.Close();
                }
            }

            return result;
        }

        /// <summary>      
        ///Checks existence of dictionary item
        /// </summary>
        /// <param name="dictId">Dictionary id</param>
        /// <param name="position">Position number</param>
        /// <returns>Exists?</returns>
        private bool DictElementExistsByPos(int dictId, string position)
        {
            bool result = false;

            // Here the dictionary is fetched by the numeric id taken from the account's dictionary
            // list, wrapped in a CIdentifier.
            if (FDicts.GetDict(new CIdentifier(dictId), out var dictGeneric).Success &&
            FElements.GetElementByKindAndAccount(dictGeneric.Id.GuidId, position, false, out var elemGeneric).Success &&
            elemGeneric != null)
            {
                result = true;
            }

            return result;
        }
    }
}
