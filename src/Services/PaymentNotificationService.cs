/*
 * Manages overdue-payment notifications. Profile definitions and a global filter record are stored
 * in a SQL table. Settlements are read through filtered queries, and the code decides per document
 * and profile which notifications are due. It fills HTML templates with contractor and company
 * data, attaches the result to the repository document with a history entry, and sends it by SMTP.
 * Sent state is never stored separately: it is found again by matching the "Wysłano <profile
 * name>" history text and the "<profile_name>.html" attachment name written in UpdateNotification.
 * Renaming a profile therefore rewrites both in UpdateNotificationHistory. InitializeDataObjects
 * must run first to create the table, the dimension and the default profiles.
 */
using Newtonsoft.Json;
using Sage.PL.Common.SQL.DAL;
using Sage.PL.Documents;
using Sage.PL.Documents.Services;
using Sage.PL.DocumentsSystem.DocumentsHierarchy;
using Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Foreign;
using Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Others;
using Sage.PL.DocumentsSystem.DocumentsHierarchy.Types.Own;
using Sage.PL.FK.Api.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Common;
using Sage.PL.FK.Api.PaymentNotificationSender.Interfaces;
using Sage.PL.FK.Api.PaymentNotificationSender.Model;
using Sage.PL.FK.Api.PaymentNotificationSender.Resources.Db;
using Sage.PL.FK.Api.PaymentNotificationSender.Resources.Templates;
using Sage.PL.Users.Interfaces;
using Sage.PL.Users.Interfaces.DTO;
using Sage.PL.Users.Interfaces.Services;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;
using Symfonia.Common.Users;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using ICompany = Symfonia.Common.Subjects.Company.ICompany;
using FCompany = Symfonia.Common.Subjects.Company.FCompany;
using Sage.PL.Tools;

namespace Sage.PL.FK.Api.PaymentNotificationSender.Services
{
	public class PaymentNotificationService : IPaymentNotificationService
	{
		private ILoginService loginService;
		private IFkEvidenceNumbers fkEvidenceNumbers;
		private IPermissionsManager permissionsManager;
		private IInterestCalculationService interestCalculationService;
		/// <summary>
		/// Applied as SqlCommand.CommandTimeout on every command here, so the value is in seconds.
		/// </summary>
		private int _executeCommandTimeout;

		/// <summary>
		/// Starts false and is set only by InitializeDataObjects, to that method's combined result.
		/// </summary>
		public bool IsInitialized { get; set; }

		public PaymentNotificationService(ILoginService loginService,
										  IPermissionsManager permissionsManager,
										  IFkEvidenceNumbers fkEvidenceNumbers,
										  IInterestCalculationService interestCalculationService)
		{
			IsInitialized = false;
			this.loginService = loginService;
			this.fkEvidenceNumbers = fkEvidenceNumbers;
			this.permissionsManager = permissionsManager;
			this.interestCalculationService = interestCalculationService;

			// odczyt timeout'u SQL'a z app.config'a
			if (ConfigurationManager.AppSettings.AllKeys.Contains("ExecuteCommandTimeout"))
			{
				var key = ConfigurationManager.AppSettings["ExecuteCommandTimeout"];
				this._executeCommandTimeout = int.Parse(key);
			}
			else
			{
				this._executeCommandTimeout = 6000; // 6000 =default czas dla operacji na bazie
			}
		}

		/// <summary>
		/// Loads the profile list and the global filters in two separate queries.
		/// </summary>
		public NotificationConfig GetNotificationConfig()
		{
			var config = new NotificationConfig()
			{
				NotificationProfiles = GetProfiles(),
				Globals = GetGlobals()
			};

			return config;
		}

		/// <summary>
		/// The globals live in the profile table as the row with Id 1, and its Template column
		/// holds JSON rather than HTML. When that row is absent, default-constructed globals are
		/// returned.
		/// </summary>
		public NotificationGlobals GetGlobals()
		{
			var data = new DataTable();
			using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();
				var cmd = new SqlCommand(Db.NotificationProfile_SelectById, conn)
				{
					CommandTimeout = _executeCommandTimeout
				};
				cmd.Parameters.AddWithValue("@Id", 1);

				var adapter = new SqlDataAdapter(cmd);
				adapter.Fill(data);
				conn.Close();
			}

			var profile = new NotificationGlobals();
			if (data.Rows.Count > 0)
			{
				profile = JsonConvert.DeserializeObject<NotificationGlobals>(data.Rows[0]["Template"].ToString());
			}
			return profile;
		}

		/// <summary>
		/// Lists the repository document types the current user may work with. A type from the
		/// query is kept only if an operation with the same name exists for the "DDF" element kind
		/// and the permission check passes for that operation's Id. Types with no matching
		/// operation are dropped silently.
		/// </summary>
		public List<DocumentType> GetRepositoryDocumentTypes()
		{
			var data = new DataTable();
			using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();
				var cmd = new SqlCommand(Db.RepositoryDocumentTypes_Select, conn)
				{
					CommandTimeout = _executeCommandTimeout
				};
				var adapter = new SqlDataAdapter(cmd);
				adapter.Fill(data);
				conn.Close();
			}

			var operations = GetOperationsForDocuments();

			var documents = new List<DocumentType>();
			if (data.Rows.Count > 0)
			{
				foreach (DataRow row in data.Rows)
				{
					string shortcut = row["skrot"].ToString();
					var operation = operations.FirstOrDefault(x => x.Name == shortcut);
					if (operation != null)
					{
						if (permissionsManager.SafeVerifyAccess(new OperationId(((_CDataTargetFasade)operation).Id.IntId)))
						{
							documents.Add(new DocumentType()
							{
								Shortcut = shortcut,
								Name = row["nazwa"].ToString()
							});
						}
					}
				}
			}
			return documents;
		}

		/// <summary>
		/// Collects the operations registered for the element kind with shortcut "DDF". Their Name
		/// is compared with document shortcuts elsewhere to find the operation whose permission
		/// applies. The list is empty if the element kind, the identifier list or the operations
		/// come back null.
		/// </summary>
		private List<COperation> GetOperationsForDocuments()
		{
			var list = new List<COperation>();

			IElementKind elementKind;
			FElementKind.GetElementKindByShortcut("DDF", out elementKind);
			if (elementKind != null)
			{
				List<IIdentifier> listIdentifiers;
				FEKOperations.GetAllOperationsForElementKind(((IIdentifiable)elementKind).Id, out listIdentifiers);
				if (listIdentifiers != null)
				{
					DREnumerable<COperation> operations;
					FEKOperations.GetOperationsByIdentifiers(listIdentifiers, out operations);
					if (operations != null)
					{
						foreach (COperation op in operations)
						{
							list.Add(op);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// InitializeDimensions runs only when InitializeTables returns true, which it always does
		/// here. Globals and default profiles are seeded only on the call that actually created the
		/// table, so later calls do not insert duplicate profiles. Because of the &amp;=, both
		/// seeding steps run even if one fails.
		/// </summary>
		public bool InitializeDataObjects()
		{
			bool result;

			result = (InitializeTables(out var tableCreated) && InitializeDimensions());
			if (tableCreated)
			{
				result &= InitializeGlobalOptions();
				result &= InitializeDefaultProfiles();
			}

			IsInitialized = result;

			return result;
		}

		/// <summary>
		/// Makes sure the boolean dimension named by DISABLE_NOTIFICATION_DIM exists and is part of
		/// the contractor classification definition matched by name and application. It returns
		/// false when the dimensions cannot be read, the dimension cannot be added, the definition
		/// is missing or saving it fails. If the definition already holds the dimension, nothing is
		/// saved.
		/// </summary>
		private bool InitializeDimensions()
		{
			bool result = false;
			List<IDimension> listDimensions;
			if (FDimensions.GetAllDimensions(out listDimensions).Success)
			{

				var dim = listDimensions.FirstOrDefault(x => x.Name == Consts.DISABLE_NOTIFICATION_DIM);
				if (dim == null)
				{
					IIdentifier dimId;
					if (!FDimensions.AddDimension(Consts.DISABLE_NOTIFICATION_DIM, Consts.DISABLE_NOTIFICATION_DIM, typeof(bool), out dimId).Success)
						return result;
					// The new dimension must be read back by its id, because its Name is compared
					// against the definition's dimensions below.
					FDimensions.GetDimension(dimId, out dim);
				}

				List<IClasificationDef> listDefs;
				if (FClasifications.GetAllClasificationDefs(out listDefs).Success)
				{
					var contractorClassificationDef = listDefs.FirstOrDefault(x => x.Name == "Definicja klasyfikacji kontrahentów - HMF" && x.Application == "HMF");
					if (contractorClassificationDef == null)
						return result;

					if (!contractorClassificationDef.ClasificationDimensions.Any(x => ((IDimension)x).Name == dim.Name))
					{
						CClasificationDimension classificationDimension = new CClasificationDimension(dim);
						// Appends the dimension after the existing ones. With three dimensions
						// present, it gets DimOrder 3.
						classificationDimension.DimOrder = contractorClassificationDef.ClasificationDimensions.Count;
						contractorClassificationDef.ClasificationDimensions.Add(classificationDimension);
						if (!FClasifications.SaveClasificationDef(contractorClassificationDef).Success)
							return result;
					}
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Inserts the three default profiles. Each has Id 0, so UpdateProfile inserts it. DueDays
		/// -1 makes the first notice eligible from one day before the due date. The reminders wait
		/// 5 and 14 days after it.
		/// </summary>
		private bool InitializeDefaultProfiles()
		{
			bool res = true;

			#region Powiadomienie
			var notificationName = "Powiadomienie";

			var profile = new NotificationProfile()
			{
				Name = notificationName,
				IsActive = true,
				DueDays = -1,
				TemplateHtml = Templates.Powiadomienie // resources/Templates folder
			};
			res &= UpdateProfile(profile);
			#endregion

			#region Pierwsze wezwanie
			var reminder1Name = "Pierwsze wezwanie";

			profile = new NotificationProfile()
			{
				Name = reminder1Name,
				IsActive = true,
				DueDays = 5,
				TemplateHtml = Templates.Pierwsze_wezwanie // resources/Templates folder
			};
			res &= UpdateProfile(profile);
			#endregion

			#region Ostateczne wezwanie
			var reminder2Name = "Ostateczne wezwanie";

			profile = new NotificationProfile()
			{
				Name = reminder2Name,
				IsActive = true,
				DueDays = 14,
				TemplateHtml = Templates.Ostateczne_wezwanie, // resources/Templates folder
				Dependant = reminder1Name
			};
			res &= UpdateProfile(profile);
			#endregion

			return res;
		}

		/// <summary>
		/// Stores the empty account and document-type filters as JSON in an inactive, nameless
		/// profile row. GetGlobals and UpdateGlobals later find this record by Id 1, not by name.
		/// </summary>
		private bool InitializeGlobalOptions()
		{
			bool res = true;

			var globals = new NotificationGlobals()
			{
				AccountsFilter = "",
				DocumentTypesFilter = ""
			};

			var profile = new NotificationProfile()
			{
				Name = "",
				IsActive = false,
				DueDays = 0,
				TemplateHtml = JsonConvert.SerializeObject(globals)
			};
			res &= UpdateProfile(profile);

			return res;
		}

		/// <summary>
		/// Runs the table-creation script and reports through tableCreated whether the table was
		/// created on this call. The return value is always true. A script failure surfaces as an
		/// exception, not as false.
		/// </summary>
		private bool InitializeTables(out bool tableCreated)
		{
			int cmdResult = 0;
			tableCreated = false;

			using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();
				var cmd = new SqlCommand(Db.PaymentNotificationConfiguration_table, conn)
				{
					CommandTimeout = _executeCommandTimeout
				};

				cmdResult = (int)cmd.ExecuteScalar(); //ze względu na użycie output zwraca 1 
				conn.Close();
			}

			// Any scalar other than 1 counts as "already existed", and the default data is not
			// seeded.
			tableCreated = cmdResult == 1;

			return true;
		}

		public void UpdateTemplateToFile(string fileName, string content)
		{
			File.WriteAllText(fileName, content, Encoding.UTF8);
		}

		/// <summary>
		/// Id 0 selects the insert statement, and any other Id selects the update. On insert, the
		/// scalar result becomes both the profile's new Id and the success value, so an Id of 0 or
		/// less reports failure. On update, success means at least one row changed. Only then does
		/// a rename get carried into the history. The history result does not affect the returned
		/// value.
		/// </summary>
		public bool UpdateProfile(NotificationProfile newProfile, NotificationProfile oldProfile = null)
		{
			bool isNew = newProfile.Id == 0;
			string cmdText = "";
			if (isNew)
			{
				cmdText = Db.NotificationProfile_Insert;
			}
			else
			{
				cmdText = Db.NotificationProfile_Update;
			}

			int cmdResult = 0;
			using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();
				var cmd = new SqlCommand(cmdText, conn)
				{
					CommandTimeout = _executeCommandTimeout
				};
				cmd.Parameters.AddWithValue("@Name", newProfile.Name);
				cmd.Parameters.AddWithValue("@Active", newProfile.IsActive);
				cmd.Parameters.AddWithValue("@DaysAfterDue", newProfile.DueDays);
				cmd.Parameters.AddWithValue("@Dependant", newProfile.Dependant);
				cmd.Parameters.AddWithValue("@SendInvoice", newProfile.SendInvoice);
				cmd.Parameters.AddWithValue("@EmailCC", newProfile.EmailCC);
				cmd.Parameters.AddWithValue("@EmailBCC", newProfile.EmailBCC);
				cmd.Parameters.AddWithValue("@Template", newProfile.TemplateHtml);

				if (!isNew)
				{
					//update
					cmd.Parameters.AddWithValue("@Id", newProfile.Id);
					cmdResult = cmd.ExecuteNonQuery();
				}
				else
				{
					//insert
					cmdResult = newProfile.Id = (int)cmd.ExecuteScalar();
				}

				conn.Close();
			}

			//update existing history
			if (cmdResult > 0 && !isNew)
			{
				UpdateNotificationHistory(newProfile, oldProfile);
			}

			return cmdResult > 0;
		}

		/// <summary>
		/// Runs only when the old profile is given and its name differs. Both statements run in one
		/// transaction, so the log texts and attachment names change together or not at all. A
		/// SqlException rolls back and returns false. Other exception types propagate.
		/// </summary>
		private bool UpdateNotificationHistory(NotificationProfile newProfile, NotificationProfile oldProfile)
		{
			bool res = true;

			if (oldProfile != null && newProfile.Name != oldProfile.Name)
			{
				//zmiana nazwy profilu wymaga uaktualnienia informacji dot. wysyłki w historii

				using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
				{
					conn.Open();

					using (var trans = conn.BeginTransaction())
					{
						try
						{
							//1 operacja log
							var cmd = new SqlCommand(Db.NotificationHistory_UpdateName, conn, trans)
							{
								CommandTimeout = _executeCommandTimeout
							};
							cmd.Parameters.AddWithValue("@oldName", oldProfile.Name);
							cmd.Parameters.AddWithValue("@newName", newProfile.Name);
							// Matches the log line written by UpdateNotification, "Wysłano <name>
							// na adres <email> …", with a LIKE wildcard after "na adres".
							cmd.Parameters.AddWithValue("@oldOperationInfo", "Wysłano " + oldProfile.Name + " na adres%");
							cmd.ExecuteNonQuery();

							//2 operacja zalacznik
							cmd = new SqlCommand(Db.NotificationHistory_UpdateAttachment, conn, trans)
							{
								CommandTimeout = _executeCommandTimeout
							};
							// Attachment names use the same spaces-to-underscores rule as
							// UpdateNotification. "Pierwsze wezwanie" becomes
							// "Pierwsze_wezwanie.html".
							cmd.Parameters.AddWithValue("@oldName", oldProfile.Name.Replace(" ", "_") + ".html");
							cmd.Parameters.AddWithValue("@newName", newProfile.Name.Replace(" ", "_") + ".html");
							cmd.Parameters.AddWithValue("@newDescription", Consts.ATTACHMENT_PREFIX + " " + newProfile.Name);
							cmd.Parameters.AddWithValue("@operationInfo", "Wysłano " + newProfile.Name + " na adres%");
							cmd.ExecuteNonQuery();

							trans.Commit();
						}
						catch (SqlException)
						{
							trans.Rollback();
							res = false;
						}
					}

					conn.Close();
				}
			}

			return res;
		}

		/// <summary>
		/// Overwrites the globals row (Id 1) with the serialized filters. The other columns are
		/// written as fixed blank or false values, because that row is not a real profile.
		/// </summary>
		public bool UpdateGlobals(NotificationGlobals globals)
		{
			var json = JsonConvert.SerializeObject(globals);

			int cmdResult = 0;
			using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();
				var cmd = new SqlCommand(Db.NotificationProfile_Update, conn)
				{
					CommandTimeout = _executeCommandTimeout
				};

				cmd.Parameters.AddWithValue("@Id", 1);
				cmd.Parameters.AddWithValue("@Name", "");
				cmd.Parameters.AddWithValue("@Active", false);
				cmd.Parameters.AddWithValue("@DaysAfterDue", 0);
				cmd.Parameters.AddWithValue("@Dependant", "");
				cmd.Parameters.AddWithValue("@SendInvoice", false);
				cmd.Parameters.AddWithValue("@EmailCC", "");
				cmd.Parameters.AddWithValue("@EmailBCC", "");
				cmd.Parameters.AddWithValue("@Template", json);

				cmdResult = cmd.ExecuteNonQuery();

				conn.Close();
			}

			return cmdResult > 0;
		}

		/// <summary>
		/// Maps every row of the profile table to a NotificationProfile, converting the Active,
		/// DaysAfterDue and SendInvoice columns. An empty table gives an empty list.
		/// </summary>
		public List<NotificationProfile> GetProfiles()
		{
			var data = new DataTable();
			using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();
				var cmd = new SqlCommand(Db.NotificationProfile_SelectAll, conn)
				{
					CommandTimeout = _executeCommandTimeout
				};

				var adapter = new SqlDataAdapter(cmd);
				adapter.Fill(data);
				conn.Close();
			}

			var profiles = new List<NotificationProfile>();
			if (data.Rows.Count > 0)
			{
				foreach (DataRow row in data.Rows)
				{
					profiles.Add(new NotificationProfile()
					{
						Id = Convert.ToInt32(row["Id"]),
						Name = row["Name"].ToString(),
						IsActive = Convert.ToBoolean(row["Active"]),
						DueDays = Convert.ToInt32(row["DaysAfterDue"]),
						Dependant = row["Dependant"].ToString(),
						SendInvoice = Convert.ToBoolean(row["SendInvoice"]),
						EmailBCC = row["EmailBCC"].ToString(),
						EmailCC = row["EmailCC"].ToString(),
						TemplateHtml = row["Template"].ToString()
					});
				}
			}
			return profiles;
		}

		/// <summary>
		/// A profile with Id 0 has never been stored, so the method reports success without
		/// touching the database. Otherwise, success means at least one row was deleted.
		/// </summary>
		public bool DeleteProfile(NotificationProfile profile)
		{
			if (profile.Id == 0) //globals profile
				return true;

			int cmdResult = 0;
			using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();

				var cmd = new SqlCommand(Db.NotificationProfile_Delete, conn)
				{
					CommandTimeout = _executeCommandTimeout
				};
				cmd.Parameters.AddWithValue("@Id", profile.Id);
				cmdResult = cmd.ExecuteNonQuery();

				conn.Close();
			}

			return cmdResult > 0;
		}

		/// <summary>
		/// Builds the settlement query by text substitution before running it. The dimension name
		/// goes in with spaces replaced by '#'. Each filter replaces its "--@…" marker, and a
		/// marker left in place stays a T-SQL line comment. The columns read later in
		/// GetNotifications and GetSentNotificationsInfo must come from this query.
		/// </summary>
		public DataTable GetSettlements(NotificationConfig config)
		{
			DataTable data = new DataTable();

			string cmdText = Db.Settlements_SelectAll;

			cmdText = cmdText.Replace("@dim_name@", Consts.DISABLE_NOTIFICATION_DIM.Replace(" ", "#") ?? "");

			var accountsFilterCmd = GetAccountsFilterSql(config.Globals.AccountsFilter);
			if (!string.IsNullOrEmpty(accountsFilterCmd))
				cmdText = cmdText.Replace("--@accountsFilter", accountsFilterCmd);

			var documentTypesFilterCmd = GetDocumentTypesFilterSql(config.Globals.DocumentTypesFilter);
			if (!string.IsNullOrEmpty(documentTypesFilterCmd))
				cmdText = cmdText.Replace("--@documentTypesFilter", documentTypesFilterCmd);

			using (SqlConnection conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();
				var cmd = new SqlCommand(cmdText, conn)
				{
					CommandTimeout = _executeCommandTimeout
				};
				SqlDataAdapter adapter = new SqlDataAdapter(cmd);
				adapter.Fill(data);
				conn.Close();
			}

			return data;
		}

		/// <summary>
		/// Turns a comma list into an IN clause and doubles single quotes. "FV,KP" becomes AND
		/// d.skrot IN('FV','KP'). An empty filter still yields a clause, AND d.skrot IN(''), so the
		/// document-type marker is always replaced.
		/// </summary>
		private string GetDocumentTypesFilterSql(string documentTypesFilter)
		{
			string documentTypesFilterCmd = "AND d.skrot IN('@items')";
			var items = documentTypesFilter.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)
				.Select(x => x.Replace("'", "''"));
			documentTypesFilterCmd = documentTypesFilterCmd.Replace("@items", string.Join("','", items));

			return documentTypesFilterCmd;
		}

		/// <summary>
		/// Builds one prefix match per comma-separated account mask, ORed inside parentheses.
		/// "20,21" gives AND (… like '20%' OR … like '21%'). A null or empty filter returns "", so
		/// the accounts marker stays untouched.
		/// </summary>
		private string GetAccountsFilterSql(string accountsFilter)
		{
			string accountsFilterCmd = "";
			if (!String.IsNullOrEmpty(accountsFilter))
			{
				accountsFilterCmd = "AND (@items)";
				var items = accountsFilter.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
				for (int i = 0; i < items.Count; i++)
				{
					items[i] = "fk.fn_KontoToStr(r.synt,r.poz1,r.poz2,r.poz3,r.poz4,r.poz5) like '" + items[i].Replace("'", "''") + "%'";
				}
				accountsFilterCmd = accountsFilterCmd.Replace("@items", string.Join(" OR ", items));
			}

			return accountsFilterCmd;
		}

		/// <summary>
		/// Returns the company's main bank account number, or "" when no main account is set.
		/// </summary>
		public string GetDefaultBankAccount()
		{
			string defaultAccount = "";

			FCompany.GetCompany(out ICompany companyInfo);

			var account = companyInfo.BankingInfo.MainAccount;
			if (account != null)
			{
				defaultAccount = account.AccountNo;
			}

			return defaultAccount;
		}

		/// <summary>
		/// Produces one Notification per settlement row that passes every check in order. The user
		/// must have access to the document type. The row must be due long enough: with DueDays 5,
		/// a payment due 3 days ago gives Days 3, which is below 5, so the row is skipped. This
		/// profile must not already have been sent for the document. When the profile has an active
		/// Dependant, that profile must already have been sent. sentNotifications is the map from
		/// GetSentNotificationsInfo, keyed by document guid.
		/// </summary>
		public List<Notification> GetNotifications(NotificationProfile profile,
													DataTable settlements,
													Dictionary<string, List<NotificationProfile>> sentNotifications,
													// sprawdzenie czy trzeba dodać wezwanie same od siebie
													// ew. wcześniej ktos wysłał
													NotificationConfig config)
		{
			var notifications = new List<Notification>();

			if (settlements.Rows.Count == 0)
			{
				return notifications;
			}

			var operations = GetOperationsForDocuments();

			// Caches the permission result per document shortcut, so each type is checked only
			// once per call. A shortcut with no matching operation is never added, so its rows are
			// always skipped.
			var userHasDocAccess = new Dictionary<string, bool>();

			foreach (DataRow row in settlements.Rows)
			{
				var docShortcut = row["typDk"].ToString();
				if (!userHasDocAccess.ContainsKey(docShortcut))
				{
					var operation = operations.FirstOrDefault(x => x.Name == docShortcut);
					if (operation != null)
					{
						userHasDocAccess.Add(docShortcut, permissionsManager.SafeVerifyAccess(new OperationId(((_CDataTargetFasade)operation).Id.IntId)));
					}
				}

				if (userHasDocAccess.ContainsKey(docShortcut) && userHasDocAccess[docShortcut])
				{
					//wybierz zobowiązania wymagalne > ilość dni
					DateTime date = DateTime.Parse(row["termin_platnosci"].ToString());
					if ((DateTime.Today - date).Days < profile.DueDays)
						continue;

					//wybierz zobowiązania które nie mają wysłanego powiadomienia/wezwania
					var documentGuid = Convert.ToString(row["guidDok"]);
					if (sentNotifications.ContainsKey(documentGuid))
					{
						if (sentNotifications[documentGuid].Any(x => x.Name == profile.Name))
							continue;
					}

					//sprawdzenie czy to wezwanie ma zależności i czy wysłano dla danego dokumentu to powiadomienie zależne
					if (!string.IsNullOrEmpty(profile.Dependant))
					{
						var dependant = config.NotificationProfiles.FirstOrDefault(x => x.Name == profile.Dependant && x.IsActive);
						// If the Dependant profile is missing or inactive, the dependency is
						// ignored and the reminder may go out on its own.
						if (dependant != null) //można pominąć jeżeli wyłączone
						{
							if (!sentNotifications.ContainsKey(documentGuid))
								continue; //nie wysłaono żadnego powiadomienia

							if (!sentNotifications[documentGuid].Any(x => x.Name == profile.Dependant))
								continue;
						}
					}

					var currency = row["waluta"].ToString();
					if (string.IsNullOrEmpty(currency))
						currency = "zł";

					var notification = new Notification();
					notification.Definition = profile; //definicja wiadomości szablon ...
					notification.Name = profile.Name; //nazwa powiadomienia pierwsze wezwanie/powiadomienie

					notification.ContractorCode = row["kodKontrahenta"].ToString();
					notification.Email = row["email"].ToString(); //email kontrahenta pobrany z dok
					notification.ContractorNIP = row["nip"].ToString(); //NIP
					notification.ContractorAddress = row["ulica"].ToString();  //adres
					notification.ContractorName = row["nazwaKontrahenta"].ToString();
					notification.ContractorCity = row["miasto"].ToString();  //adres
					notification.ContractorPostCode = row["kodPocztowy"].ToString();  //kod pocztowy
					notification.ContractorHouseNo = row["nrDomu"].ToString();
					notification.ContractorAppNo = row["nrLokalu"].ToString();
					// The contractor flag column holds a code. Only the value 2 marks a natural
					// person.
					notification.ContractorIsNaturalPerson = Convert.ToInt32(row["osFiz"]) == 2;
					notification.DueDate = date;
					notification.Amount = decimal.Parse(row["doRozliczenia"].ToString());
					notification.OriginalAmount = decimal.Parse(row["wartosc"].ToString());
					notification.SettlementCurrency = currency;
					notification.PosNumber = Convert.ToInt32(row["pozNum"]);

					notification.DocumentId = Convert.ToInt32(row["idDok"]);
					notification.DocumentNumber = Convert.ToInt32(row["numerDok"].ToString());
					notification.DocumentOwnNumber = row["numerWlasnyDok"].ToString();
					notification.DocumentGuid = row["guidDok"].ToString();
					notification.DocumentMarker = row["znacznik"].ToString();
					notification.DocumentTypDk = docShortcut; // typ dokumentu
					notification.DocumentIssueDate = DateTime.Parse(row["dataWprow"].ToString());
					notification.DocumentDate = DateTime.Parse(row["dataDokumentu"].ToString());
					notification.DocumentOperationDate = DateTime.Parse(row["dataOper"].ToString());
					notification.Account = new AccountModel()
					{
						Synt = Convert.ToInt32(row["synt"]),
						Pos1 = Convert.ToInt32(row["poz1"]),
						Pos2 = Convert.ToInt32(row["poz2"]),
						Pos3 = Convert.ToInt32(row["poz3"]),
						Pos4 = Convert.ToInt32(row["poz4"]),
						Pos5 = Convert.ToInt32(row["poz5"])
					};

					notification.PeriodDate = DateTime.Parse(row["okres"].ToString());
					notification.YearId = Convert.ToInt32(row["rokId"]);
					notification.DocumentSource = Convert.ToInt32(row["zrodlo"]);

					notification.DocumentEvidenceNumber = fkEvidenceNumbers.GetNumerEwidencyjny(notification.DocumentTypDk, notification.DocumentNumber, notification.PeriodDate);

					notification.InterestType = Convert.ToInt32(row["typOdsetek"]);
					notification.InterestPercent = decimal.Parse(row["procent"].ToString());

					// When the column is NULL, IsSaleDocument stays unset. GetDocument then files
					// a newly created document under the unknown-documents node.
					if (row["charakerDokumentu"] != DBNull.Value)
						notification.IsSaleDocument = Convert.ToBoolean(row["charakerDokumentu"]);

					// Interest is calculated as of today from the settlement row's own id, not
					// from the document id.
					notification.InterestAmount = interestCalculationService.GetInterestAmount(Convert.ToInt32(row["id"]), DateTime.Today);

					if (profile.SendInvoice)
					{
						// Attaches the invoice PDF only when exactly one stored PDF matches the
						// document guid. Otherwise the notification goes out without it.
						GetInvoicePdf(notification);
					}

					//dodaj referencję do wezwania
					notifications.Add(notification);
				}
			}

			return notifications;
		}

		/// <summary>
		/// Finds which profiles were already sent for the given settlements. All (rokId, idDok)
		/// pairs are passed once as a table-valued parameter of type FK.tUniqueDokumentSet. One
		/// query runs per profile over the same open connection. Each returned uid maps to the
		/// profiles that matched it. GetNotifications uses this to skip repeats and check
		/// dependencies.
		/// </summary>
		public Dictionary<string, List<NotificationProfile>> GetSentNotificationsInfo(IEnumerable<NotificationProfile> profiles, DataTable settlements)
		{
			// klucz: guid dokumentu 
			// profil: definicja wiadomości szablon ...
			var result = new Dictionary<string, List<NotificationProfile>>();
			if (settlements.Rows.Count == 0)
			{
				return result;
			}

			//DataTable z informacją z którego roku i dokumentu wykonać zapytanie
			var idsTable = new DataTable();

			idsTable.Columns.Add("rokId", typeof(int));
			idsTable.Columns.Add("id", typeof(int));
			foreach (DataRow row in settlements.Rows)
			{
				var tableRow = idsTable.NewRow();
				tableRow["rokId"] = row["rokId"];
				tableRow["id"] = row["idDok"];
				idsTable.Rows.Add(tableRow);
			}

			var sql = Db.SentNotificationsInfo;

			using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();

				foreach (var profile in profiles)
				{
					var data = new DataTable();
					var cmd = new SqlCommand(sql, conn)
					{
						CommandTimeout = _executeCommandTimeout
					};
					// The LIKE pattern matches history text beginning "Wysłano <profile name>",
					// the form written by UpdateNotification.
					cmd.Parameters.AddWithValue("@operation_info", "Wysłano " + profile.Name + "%");
					cmd.Parameters.AddWithValue("@profileName", profile.Name);
					var param = cmd.Parameters.AddWithValue("@ids", idsTable);
					param.SqlDbType = SqlDbType.Structured;
					param.TypeName = "FK.tUniqueDokumentSet";
					var adapter = new SqlDataAdapter(cmd);
					adapter.Fill(data);

					foreach (DataRow row in data.Rows)
					{
						var uid = Convert.ToString(row["uid"]);
						if (!result.ContainsKey(uid))
						{
							result.Add(uid, new List<NotificationProfile>());
						}
					
						result[uid].Add(profile);
					}
				}

				conn.Close();
			}
           
			return result;
		}

		/// <summary>
		/// Reads sent notifications of one profile in a date range, using the same log-text and
		/// attachment-name matching as elsewhere. The end date is moved to the following midnight,
		/// so a range from day D to day D covers all of D. The stored HTML body is returned
		/// Base64-encoded in ContentEnc. PosNumber is fixed at 0 because history rows carry no
		/// position.
		/// </summary>
		public List<Notification> GetNotificationHistory(NotificationProfile profile, DateTime start, DateTime end)
		{
			var notifications = new List<Notification>();

			var result = new DataTable();
			using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();

				var cmd = new SqlCommand(Db.NotificationHistory_Select, conn)
				{
					CommandTimeout = _executeCommandTimeout
				};
				cmd.Parameters.AddWithValue("@attachmentPrefix", Consts.ATTACHMENT_PREFIX);
				cmd.Parameters.AddWithValue("@operationInfo", "Wysłano " + profile.Name + "%");
				cmd.Parameters.AddWithValue("@attachmentName", profile.Name.Replace(" ", "_") + ".html");
				cmd.Parameters.AddWithValue("@startDate", start.Date);
				cmd.Parameters.AddWithValue("@endDate", end.Date.AddDays(1));

				var adapter = new SqlDataAdapter(cmd);
				adapter.Fill(result);
				conn.Close();
			}

			foreach (DataRow row in result.Rows)
			{
				var notification = new Notification();
				notification.SentDate = Convert.ToDateTime(row["dataWyslania"].ToString());
				notification.ContentEnc = Convert.ToBase64String((byte[])row["tresc"]);

				notification.Title = row["opis"].ToString();

				//document data
				notification.DocumentId = Convert.ToInt32(row["idDok"].ToString());
				notification.YearId = Convert.ToInt32(row["rokId"].ToString());
				notification.DocumentSource = Convert.ToInt32(row["zrodlo"].ToString());
				notification.PosNumber = 0;
				notification.DocumentNumber = Convert.ToInt32(row["numerDok"].ToString());
				notification.DocumentOwnNumber = row["numerWlasnyDok"].ToString();
				notification.DocumentIssueDate = Convert.ToDateTime(row["dataWprow"].ToString());
				notification.DocumentDate = Convert.ToDateTime(row["dataDokumentu"].ToString());
				notification.DocumentOperationDate = Convert.ToDateTime(row["dataOper"].ToString());
				notification.PeriodDate = Convert.ToDateTime(row["dataOkr"].ToString());
				notification.DocumentMarker = row["znacznik"].ToString();
				notification.DocumentTypDk = row["typDk"].ToString();
				notification.Name = row["typ"].ToString();

				//contractor data
				notification.ContractorCode = row["kontrahentKod"].ToString();
				notification.ContractorNIP = row["nip"].ToString();
				notification.ContractorAddress = row["ulica"].ToString();
				notification.ContractorName = row["nazwaKontrahenta"].ToString();
				notification.ContractorCity = row["miasto"].ToString();
				notification.ContractorPostCode = row["kodPocztowy"].ToString();
				notification.ContractorHouseNo = row["nrDomu"].ToString();
				notification.ContractorAppNo = row["nrLokalu"].ToString();

				notification.DocumentEvidenceNumber = fkEvidenceNumbers.GetNumerEwidencyjny(notification.DocumentTypDk, notification.DocumentNumber, notification.PeriodDate);

				notifications.Add(notification);
			}

			return notifications;
		}

		/// <summary>
		/// Replaces the @…@ placeholders in a template with notification, company and user values.
		/// The contractor block is an HTML fragment with one line per part. The "/apartment" suffix
		/// and the NIP line appear only when those values are non-empty. Dates use yyyy-MM-dd and
		/// the amount uses N2, while the interest is inserted in default decimal formatting.
		/// </summary>
		private string parseTemplate(string template, Notification notification, ICompany companyInfo)
		{
			StringBuilder contractorInfo = new StringBuilder();
			contractorInfo.Append(notification.ContractorName + "<br>");

			string apartmentNo = notification.ContractorAppNo != string.Empty ? "/" + notification.ContractorAppNo : "";
			contractorInfo.Append(notification.ContractorAddress + " " + notification.ContractorHouseNo + apartmentNo + "<br>");

			contractorInfo.Append(notification.ContractorPostCode + " " + notification.ContractorCity + "<br>");

			if (notification.ContractorNIP != string.Empty)
			{
				contractorInfo.Append("NIP: " + notification.ContractorNIP + "<br>");
			}

			//info iformacji o kontrahencie
			var result = template
				.Replace("@data_wystawienia@", DateTime.Today.ToString("yyyy-MM-dd"))
				.Replace("@kontrahent@", contractorInfo.ToString());

			result = result
				.Replace("@dokument_numer@", notification.DocumentOwnNumber)
				.Replace("@dokument_termin@", notification.DueDate.ToString("yyyy-MM-dd"))
				.Replace("@dokument_waluta@", notification.SettlementCurrency)
				.Replace("@dokument_do_zapłaty@", notification.Amount.ToString("N2"));

			result = result.Replace("@kwota_odsetek@", $"{notification.InterestAmount}");
			
			// Gives "Street 5/2". When the apartment number is empty, the trailing '/' is trimmed,
			// giving "Street 5".
			var companyAddress = (companyInfo.Contact.MainPostOfficeAddress.Street + " " + companyInfo.Contact.MainPostOfficeAddress.HouseNo + "/" + companyInfo.Contact.MainPostOfficeAddress.ApartmentNo).Trim().TrimEnd('/');
			result = result
				.Replace("@firma_nazwa@", companyInfo.Name)
				.Replace("@firma_adres@", companyAddress)
				.Replace("@firma_kod_pocztowy@", companyInfo.Contact.MainPostOfficeAddress.PostCode)
				.Replace("@firma_miejscowosc@", companyInfo.Contact.MainPostOfficeAddress.Place);

			string user = "";
			// With no logged-in user, the @użytkownik@ placeholder becomes an empty string.
			if (loginService.CurrentUser != null)
			{
				user = loginService.CurrentUser.FirstName + " " + loginService.CurrentUser.Surname;
			}

			result = result.Replace("@użytkownik@", user);

			string defaultAccount = "";
			if (companyInfo.BankingInfo != null)
			{
				var ac = companyInfo.BankingInfo.MainAccount;
				if (ac != null)
				{
					defaultAccount = ac.AccountNo;
				}
			}

			result = result.Replace("@konto_bankowe@", defaultAccount);

			return result;
		}

		/// <summary>
		/// Generuje Title i Treść wiadomości
		/// </summary>
		/// <param name="notification"></param>
		public void GenerateMessage(Notification notification, ICompany companyInfo)
		{
			// Expects the template to contain <title> before </title>. For "<title>Hello</title>",
			// start is 0 and end is 12. The substring "<title>Hello" then loses its tag, leaving
			// "Hello". The title and the body are substituted separately, and the body keeps the
			// whole template including its title element.
			int start = notification.Definition.TemplateHtml.IndexOf("<title>"); //title szablonu z sekcji <title> </title>
			int end = notification.Definition.TemplateHtml.IndexOf("</title>");
			string title = notification.Definition.TemplateHtml.Substring(start, end - start).Replace("<title>", "");

			//zastospowne znaczniki @signs@ -> wartości
			notification.Title = parseTemplate(title, notification, companyInfo);

			//zastospowne znaczniki @signs@ -> wartości
			notification.Content = parseTemplate(notification.Definition.TemplateHtml, notification, companyInfo);
		}

		/// <summary>
		/// Returns the repository document for the notification's guid, creating it first if it
		/// does not exist. The parent node comes from IsSaleDocument: null means unknown, true
		/// means sale and false means purchase. The document row's eStatus is updated only when the
		/// insert succeeds. The final lookup may still yield null, which UpdateNotification treats
		/// as nothing to record.
		/// </summary>
		private IDocument GetDocument(Notification notification)
		{
			var docIdentifier = new CIdentifier(notification.DocumentGuid);

			bool documentExists;
			FDocuments.DocumentExists(docIdentifier, out documentExists);

			if (!documentExists)
			{
				Guid nodeId;

				if (notification.IsSaleDocument == null)
				{
					nodeId = UnknownDocuments.Guid;
				}
				else if (notification.IsSaleDocument.Value)
				{
					nodeId = SaleDocuments.Guid;
				}
				else
				{
					nodeId = PurchaseDocuments.Guid;
				}

				//add default document and set repository statues to "downloaded"
				if (Sage.PL.CommonDocuments.Client.ClientFacade.InsertDocument(nodeId, docIdentifier.GuidId, Guid.Empty, notification.DocumentOwnNumber, null).Success)
				{
					using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
					{
						conn.Open();
						SqlCommand cmd = new SqlCommand("UPDATE fk.dokumenty SET eStatus=3 WHERE id=@id AND rokId=@rokId AND uid=@uid", conn)
						{
							CommandTimeout = _executeCommandTimeout
						};
						cmd.Parameters.AddWithValue("@id", notification.DocumentId);
						cmd.Parameters.AddWithValue("@rokId", notification.YearId);
						cmd.Parameters.AddWithValue("@uid", notification.DocumentGuid);
						cmd.ExecuteNonQuery();
					}
				}
			}

			//get document
			FDocuments.GetDocument(docIdentifier, out IDocument document);

			return document;
		}

		/// <summary>
		/// Records a sent notification on its document as an HTML attachment named from the
		/// profile, then adds a history entry. The attachment name and the "Wysłano &lt;name&gt; na
		/// adres &lt;email&gt; na kwotę &lt;amount&gt;" text are what GetSentNotificationsInfo,
		/// GetNotificationHistory and UpdateNotificationHistory later match. A failed save or log
		/// throws with the result text. A null document returns without any record.
		/// </summary>
		public void UpdateNotification(Notification notification)
		{
			var document = GetDocument(notification);

			if (document != null)
			{
				//add attachment to document
				document.AddAttachment(new Sage.PL.Documents.Attachment(
					AttachmentType.HtmlContent,
					notification.Name.Replace(" ", "_") + ".html",
					null,
					GenerateStreamFromString(notification.Content),
					Consts.ATTACHMENT_PREFIX + " " + notification.Name
					));

				var result = FDocuments.SaveDocument(document);

				//save audit history
				if (result.Success)
				{
					//add message to history
					result = FDocumentsHistory.LogOnDocumentOperation(((IIdentifiable)document).Id, "Wysłano " + notification.Name + " na adres " + notification.Email + " na kwotę " + notification.Amount.ToString("n2"), OperationTypes.NotificationSent.Id);
					if (!result.Success)
					{
						throw new Exception(result.ToString());
					}
				}
				else
				{
					throw new Exception(result.ToString());
				}
			}
		}

		private Stream GenerateStreamFromString(string value)
		{
			// A null value becomes an empty stream instead of failing in GetBytes.
			return new MemoryStream(Encoding.UTF8.GetBytes(value ?? ""));
		}

		/// <summary>
		/// Copies the stored PDF into the notification as Base64 together with its file name.
		/// SendMessage decodes it again into a mail attachment.
		/// </summary>
		private void GetInvoicePdf(Notification notification)
		{
			var data = GetInvoicePdfData(notification.DocumentGuid);
			if (data.Rows.Count == 1)
			{
				// załącznik base64
				notification.InvoiceEnc = Convert.ToBase64String((byte[])data.Rows[0]["pdfTresc"]);

				// nazwa pdf
				notification.InvoiceName = data.Rows[0]["pdfNazwa"].ToString();
			}
		}

		private DataTable GetInvoicePdfData(string docGuid)
		{
			var data = new DataTable();
			using (var conn = new SqlConnection(ConnectionStringSupplier.SAConnectionString))
			{
				conn.Open();
				var cmd = new SqlCommand(Db.InvoicePdfData_Select, conn)
				{
					CommandTimeout = _executeCommandTimeout
				};
				cmd.Parameters.AddWithValue("@docGuid", docGuid);
				var adapter = new SqlDataAdapter(cmd);
				adapter.Fill(data);
				conn.Close();
			}
			return data;
		}

		/// <summary>
		/// Returns true only when mail settings say to use SMTP and the configured client has a
		/// non-empty host and a positive port.
		/// </summary>
		public bool CheckSMTPEmailConfiguration()
		{
			var configEntryScope = CommonDataService.MailSettingsConfigEntryScope;
			var correct = CommonDataService.GetMailSettingsUseSmtp(configEntryScope);
			if (correct)
			{
				string errorReason;
				var smtpClient = CommonDataService.GetMailSettingsSmtpClient(configEntryScope, out errorReason);
				
				// sprawdzenie SMTP
				correct &= !String.IsNullOrEmpty(smtpClient.Host) && smtpClient.Port > 0;
			}
			return correct;
		}

		/// <summary>
		/// Sends one notification through the configured SMTP client and returns false without
		/// sending when title or content is empty. Setting ServicePointManager.SecurityProtocol
		/// changes the protocol for the whole process, not just this send. Exceptions from address
		/// parsing or from Send propagate to the caller. GenerateMessage must have filled Title and
		/// Content first.
		/// </summary>
		public bool SendMessage(Notification notification)
		{
			var configEntryScope = CommonDataService.MailSettingsConfigEntryScope;

			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			
			//dane z walidacja
			if (String.IsNullOrEmpty(notification.Content) || String.IsNullOrEmpty(notification.Title))
			{
				return false;
			}

			using var internetEmail = CommonDataService.GetMailSettingsSmtpMailMessage(configEntryScope);

			string errorReason;
			using var smtpClient = CommonDataService.GetMailSettingsSmtpClient(configEntryScope, out errorReason);

			string recipient = notification.Email; //email z dokumentu 
			internetEmail.To.Add(recipient);

			//from ccEmails/bccEmails configuracji
			if (!string.IsNullOrEmpty(notification.Definition.EmailCC))
			{
				// CC and BCC come from the profile as comma-separated lists. Each entry is
				// trimmed, and empty entries from ",," are dropped.
				var ccSettings = notification.Definition.EmailCC.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var item in ccSettings)
				{
					internetEmail.CC.Add(item.Trim());
				}
			}

			if (!string.IsNullOrEmpty(notification.Definition.EmailBCC))
			{
				var bccSettings = notification.Definition.EmailBCC.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var item in bccSettings)
				{
					internetEmail.Bcc.Add(item.Trim());
				}
			}

			internetEmail.IsBodyHtml = true;
			internetEmail.Subject = notification.Title;

			internetEmail.Body = notification.Content;

			// załączniki
			if (!string.IsNullOrEmpty(notification.InvoiceEnc))
			{
				// Reverses the Base64 encoding done in GetInvoicePdf. The stream is handed to the
				// attachment, which the disposed message releases.
				var bytes = Convert.FromBase64String(notification.InvoiceEnc);
				MemoryStream ms = new MemoryStream(bytes);
				var attachment = new System.Net.Mail.Attachment(ms, notification.InvoiceName);
				internetEmail.Attachments.Add(attachment);
			}
			
			smtpClient.Send(internetEmail);
			return true;
		}
	}
}
