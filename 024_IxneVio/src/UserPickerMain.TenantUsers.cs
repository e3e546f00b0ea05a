/*
 * Loads tenant recipients into a cached table and fills the user picker list from it.
 * GenerateData, when recordsTable is empty, gets recipients from Exchange Online PowerShell or
 * Microsoft Graph, chosen by Reports, and builds a ten-column DataTable. It writes that table to
 * SQL Server, OLE DB or SQLite, depending on Connection, and reads the stored rows back into
 * recordsTable. It then turns recordsTable into list items, one per distinct e-mail address sorted
 * by name, and updates the window through Dispatcher.Invoke. EnumerateUsersfromDB sets up
 * Connection and the table and loads recordsTable, so GenerateData can show cached rows without
 * fetching. The two date helpers query one recipient over a runspace the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Graph;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using Newtonsoft.Json;
using SPOnlineReporter;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.WindowsManagement;
using Group = Microsoft.Graph.Group;
using User = Microsoft.Graph.User;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Markup;
namespace IxneVio
{
	/// <summary>
	/// Interaction logic for UserPickerMain.xaml
	/// </summary>
	public partial class UserPickerMain : Window, IComponentConnector, IStyleConnector
	{
		/// <summary>
		/// Fetches, stores and displays recipients. Every control update goes through
		/// Dispatcher.Invoke, so the method can run on a worker thread. Exceptions are logged
		/// rather than thrown.
		/// </summary>
		private void GenerateData()
		{
			
		
			try
			{
				// The fetch-and-store branch runs only when no rows are cached; otherwise the rows
				// already in recordsTable are listed as they are.
				if (recordsTable.Rows.Count == 0)
				{
					Dispatcher.Invoke(delegate
					{
						Userprogrssbar.Visibility = Visibility.Visible;
						Userprogrssbar.IsIndeterminate = true;
						lblLoadingText.Visibility = Visibility.Visible;
						lblLoadingText.Content = string.Format("Loading users...");
					});
					RootObject rootObject = new RootObject();
					DataTable dataTable = new DataTable();
					PSCredential pSCredential = null;
					Runspace rsExchangeSession = null;
					DateTime collectionTime = DateTime.Now;
					List<Group> groups = new List<Group>();
					string groupType = string.Empty;
					List<PropertyBag> graphUsers = new List<PropertyBag>();
					// Without MFA, a new runspace is opened from UserName and Password for this
					// call only and is closed in the finally block. With MFA, the runspace kept in
					// Valuestore.RegularRunspace is reused and left open.
					if (!Valuestore.UseMFA)
					{
						// PSCredential takes a SecureString, so the plain password is copied into
						// one character by character.
						SecureString secureString = new SecureString();
						string password = Password;
						foreach (char passwordChar in password)
						{
							secureString.AppendChar(passwordChar);
						}
						pSCredential = new PSCredential(UserName, secureString);
						WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", (PSCredential)pSCredential);
						string uri = "https://outlook.office365.com/powershell-liveid/";
						Common.OpenRunspace(UserName, Password, uri, out rsExchangeSession, connectionInfo);
					}
					else
					{
						string authErrorMessage = string.Empty;
						// The first MFA call connects and stores the runspace so later calls can
						// reuse it.
						if (Valuestore.RegularRunspace == null)
						{
							Common.ConnectToMFA(ref authErrorMessage, out rsExchangeSession);
							Valuestore.RegularRunspace = rsExchangeSession;
						}
						else
						{
							rsExchangeSession = Valuestore.RegularRunspace;
							// A shared runspace that is no longer open is replaced with a new MFA
							// session, which is stored in Valuestore for later calls.
							if (rsExchangeSession.RunspaceStateInfo.State != RunspaceState.Opened)
							{
								try
								{
									// Disposal errors are ignored so that reconnecting still goes
									// ahead.
									rsExchangeSession.Dispose();
								}
								catch
								{
								}
								Common.ConnectToMFA(ref authErrorMessage, out rsExchangeSession);
								Valuestore.RegularRunspace = rsExchangeSession;
							}
						}
					}
					// powerShell stays null for Reports 2 and 5, which use Graph instead; the
					// finally block disposes it with ?. for that reason.
					PowerShell powerShell = null;
					try
					{
						// Reports picks the source: 0 Get-Mailbox, 1 Get-MailUser, 2 Graph groups,
						// 3 Get-MailContact, 4 Get-MailPublicFolder, 5 the Graph beta users
						// endpoint. The cmdlets are only prepared here and are invoked after the
						// table columns exist.
						if (Reports == 0)
						{
							powerShell = PowerShell.Create().AddCommand("Get-Mailbox");
							// An unlimited ResultSize lifts the cmdlet's default cap on how many
							// objects it returns.
							powerShell.AddParameter("-ResultSize", "unlimited");
							powerShell.Runspace = rsExchangeSession;
						}
						else if (Reports == 1)
						{
							powerShell = PowerShell.Create().AddCommand("Get-MailUser");
							powerShell.AddParameter("-ResultSize", "unlimited");
							powerShell.Runspace = rsExchangeSession;
						}
						else if (Reports == 2)
						{
							// .Result blocks this thread until Graph returns the first page.
							IGraphServiceGroupsCollectionPage graphServiceGroupsCollectionPage = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
							bool morePages = false;
							// Graph returns groups one page at a time. The loop follows
							// NextPageRequest until it is null, so every page ends up in groups.
							do
							{
								morePages = false;
								foreach (Group group in graphServiceGroupsCollectionPage.CurrentPage.ToList())
								{
									groups.Add(group);
								}
								if (graphServiceGroupsCollectionPage.NextPageRequest != null)
								{
									graphServiceGroupsCollectionPage = graphServiceGroupsCollectionPage.NextPageRequest.GetAsync().Result;
									morePages = true;
								}
							}
							while (morePages);
						}
						else if (Reports == 3)
						{
							powerShell = PowerShell.Create().AddCommand("Get-MailContact");
							powerShell.AddParameter("-ResultSize", "unlimited");
							powerShell.Runspace = rsExchangeSession;
						}
						else if (Reports == 4)
						{
							powerShell = PowerShell.Create().AddCommand("Get-MailPublicFolder");
							powerShell.AddParameter("-ResultSize", "unlimited");
							powerShell.Runspace = rsExchangeSession;
						}
						else if (Reports == 5)
						{
							// Users are read over raw REST with a bearer token. The first request
							// goes to /beta/users, and each later request uses the nextPage link
							// from the previous response until that link is empty.
							string authResult = Common.GetAuthResult();
							HttpClient httpClient = new HttpClient();
							httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
							string requestUri = Valuestore.AzureResourceUrl + "/beta/users";
							do
							{
								if (!string.IsNullOrEmpty(rootObject.nextPage))
								{
									requestUri = rootObject.nextPage;
								}
								HttpResponseMessage httpResponseMessage = httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead).Result;
								string responseBody = httpResponseMessage.Content.ReadAsStringAsync().Result;
								try
								{
									// A failed status is logged, but the body is still
									// deserialized below.
									if (!httpResponseMessage.IsSuccessStatusCode)
									{
										ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enemerategetuser", httpResponseMessage.ReasonPhrase);
										ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enemerategetuser", responseBody);
									}
								}
								catch
								{
								}
								// The body is parsed as JSON as it is, backslashes included.
								rootObject = JsonConvert.DeserializeObject<RootObject>(responseBody);
								foreach (PropertyBag graphUser in rootObject.value)
								{
									// Each user is added inside its own try, so a failure is
									// logged and the loop moves on.
									try
									{
										graphUsers.Add(graphUser);
									}
									catch (Exception ex)
									{
										ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerategetuser", ex.Message);
									}
								}
							}
							while (!string.IsNullOrEmpty(rootObject.nextPage));
						}
						// Columns are added in a fixed order. SqlBulkCopy without column mappings
						// matches destination columns by position, and the list building below
						// reads cached rows by index 0 to 5.
						dataTable.Columns.Add("Display Name");
						dataTable.Columns.Add("E-mail Address");
						dataTable.Columns.Add("Distinguished Name");
						dataTable.Columns.Add("Alias");
						dataTable.Columns.Add("Identity");
						dataTable.Columns.Add("ObjectType");
						dataTable.Columns.Add("Recipient Type");
						dataTable.Columns.Add("Session Index");
						dataTable.Columns.Add("Current Date");
						dataTable.Columns.Add("Context Login");
						// The prepared Exchange cmdlet runs here, synchronously, on the chosen
						// runspace.
						if (Reports == 0 || Reports == 3 || Reports == 4 || Reports == 1)
						{
							Collection<PSObject> collection = powerShell.Invoke();
							foreach (PSObject mailbox in collection)
							{
								// The discovery search mailbox is left out by display name. A null
								// property makes ToString throw, and the outer catch then ends the
								// fetch before anything is stored.
								if (((PSMemberInfo)mailbox.Properties["DisplayName"]).Value.ToString() != "Discovery Search Mailbox")
								{
									DataRow mailboxRow = dataTable.NewRow();
									mailboxRow["Display Name"] = ((PSMemberInfo)mailbox.Properties["DisplayName"]).Value.ToString();

									mailboxRow["E-mail Address"] = ((PSMemberInfo)mailbox.Properties["primarysmtpaddress"]).Value.ToString();
									mailboxRow["Distinguished Name"] = ((PSMemberInfo)mailbox.Properties["DistinguishedName"]).Value.ToString();
									mailboxRow["Alias"] = ((PSMemberInfo)mailbox.Properties["Alias"]).Value.ToString();
									mailboxRow["Identity"] = ((PSMemberInfo)mailbox.Properties["Identity"]).Value.ToString();
									mailboxRow["ObjectType"] = "user";
									mailboxRow["Recipient Type"] = "";
									// Every row of one run gets the same value, sessionIndex + 1;
									// sessionIndex itself is not changed here.
									mailboxRow["Session Index"] = sessionIndex + 1;
									// collectionTime is formatted with the invariant culture
									// before conversion, so all rows of one run share one
									// timestamp whatever the local date format is.
									mailboxRow["Current Date"] = ConvertValueToDbtype(collectionTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
									mailboxRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
									dataTable.Rows.Add(mailboxRow);
									dataTable.AcceptChanges();
								}
							}
						}
						else if (Reports == 5)
						{
							// Graph users put givenName in the Distinguished Name column and
							// userPrincipalName in E-mail Address. Alias, ObjectType, Recipient
							// Type and Context Login are left unset and stay DBNull.
							foreach (PropertyBag graphUser in graphUsers)
							{
								try
								{
									DataRow userRow = dataTable.NewRow();
									userRow["Display Name"] = graphUser.displayName;
									userRow["E-mail Address"] = graphUser.userPrincipalName;
									userRow["Distinguished Name"] = graphUser.givenName;
									userRow["Identity"] = graphUser.id;
									userRow["Session Index"] = sessionIndex + 1;
									userRow["Current Date"] = ConvertValueToDbtype(collectionTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
									userRow["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
									dataTable.Rows.Add(userRow);
									dataTable.AcceptChanges();
								}
								catch (Exception ex)
								{
									ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
								}
							}
						}
						else
						{
							// Only mail-enabled groups are kept. Unified is checked first, so a
							// group with GroupTypes ["Unified"] and SecurityEnabled true becomes
							// office365groups, not securitygroup.
							foreach (Group group in groups)
							{
								// Groups whose Mail is null or an empty string are skipped.
								if (!string.IsNullOrEmpty(group.Mail))
								{
									string groupId = group.Id;
									string displayName = group.DisplayName;
									string mailAddress = group.Mail;
									groupType = string.Empty;
									if (group.GroupTypes.ToList().Count > 0 && group.GroupTypes.Contains("Unified"))
									{
										groupType = "office365groups";
									}
									else if (group.SecurityEnabled == true)
									{
										groupType = "securitygroup";
									}
									else
									{
										groupType = "distributiongroups";
									}
									bool? mailEnabled = group.MailEnabled;
									bool? securityEnabled = group.SecurityEnabled;
									DateTime createdDateTime = group.CreatedDateTime.GetValueOrDefault().UtcDateTime.ToLocalTime();
									DateTime renewedDateTime = group.RenewedDateTime.GetValueOrDefault().UtcDateTime.ToLocalTime();
									string visibility = group.Visibility;
									DataRow groupRow = dataTable.NewRow();
									groupRow["Display Name"] = displayName;
									groupRow["E-mail Address"] = mailAddress;
									groupRow["ObjectType"] = groupType;
									groupRow["Session Index"] = sessionIndex + 1;
									groupRow["Current Date"] = ConvertValueToDbtype(collectionTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
									dataTable.Rows.Add(groupRow);
									dataTable.AcceptChanges();
								}
							}
						}
						// Setting this after a fetch stops the local-database prompt below from
						// appearing in this call.
						RefreshAllUsers = true;
						if (dataTable.Rows.Count > 0)
						{
							string insertQuery;
							// The provider is chosen from the lowercased ToString text of
							// Connection. Text containing sqlconnection means SQL Server,
							// oledbconnection means OLE DB, and anything else is cast to
							// SQLiteConnection.
							if (Connection.ToString().ToLower().Contains("sqlconnection"))
							{
								SqlConnection sqlConnection = (SqlConnection)Connection;
								try
								{
									// Open throws when the connection is already open, so the
									// error is ignored and the open connection is used.
									sqlConnection.Open();
								}
								catch
								{
								}
								using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(sqlConnection))
								{
									// Rows are sent in batches of 100, and a timeout of 0 means
									// the copy never times out.
									sqlBulkCopy.BatchSize = 100;
									sqlBulkCopy.BulkCopyTimeout = 0;
									if (Reports != 5)
									{
										sqlBulkCopy.DestinationTableName = tableName;
									}
									else
									{
										// For Reports 5 the field tableName is overwritten, so
										// this read-back and later calls use Cache_User_Mailbox.
										tableName = "Cache_User_Mailbox";
										sqlBulkCopy.DestinationTableName = tableName;
									}
									sqlBulkCopy.WriteToServer(dataTable);
								}
								// The whole destination table is read back, not just the rows
								// written in this run.
								recordsTable = getRecordsFromSql($"[dbo].[{tableName}]", sqlConnection);
							}
							else if (Connection.ToString().ToLower().Contains("oledbconnection"))
							{
								OleDbConnection oleDbConnection = (OleDbConnection)Connection;
								try
								{
									oleDbConnection.Open();
								}
								catch
								{
								}
								// Each row becomes its own INSERT. OLE DB binds ? placeholders by
								// position, so the @p names only keep the parameter names unique.
								foreach (DataRow row in dataTable.Rows)
								{
									try
									{
										StringBuilder stringBuilder = new StringBuilder();
										OleDbCommand oleDbCommand = new OleDbCommand();
										if (Reports == 5)
										{
											tableName = "Cache_User_Mailbox";
										}
										stringBuilder.Append($"INSERT INTO [{tableName}] ");
										stringBuilder.Append("(");
										foreach (DataColumn column in dataTable.Columns)
										{
											try
											{
												stringBuilder.Append($"[{column.ColumnName}], ");
											}
											catch (Exception ex)
											{
												ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
											}
										}
										// Removing one character at Length - 2 drops the trailing
										// comma and keeps the space. For example, "[Alias],
										// [Identity], " becomes "[Alias], [Identity] " before the
										// ")" is added.
										stringBuilder.Remove(stringBuilder.Length - 2, 1);
										stringBuilder.Append(")");
										stringBuilder.Append(" VALUES (");
										foreach (DataColumn column in dataTable.Columns)
										{
											string cellValue = row[column.ColumnName].ToString();
											// Empty strings are stored as NULL. DBNull.ToString
											// gives "", so unset cells also end up NULL.
											if (cellValue == "")
											{
												cellValue = null;
											}
											stringBuilder.Append("?, ");
											oleDbCommand.Parameters.AddWithValue($"@p{oleDbCommand.Parameters.Count}", (object)cellValue ?? DBNull.Value);
										}
										stringBuilder.Remove(stringBuilder.Length - 2, 1);
										insertQuery = stringBuilder.Append(")").ToString();
										// Doubled brackets are collapsed. A tableName that already
										// has brackets, such as "[T]", would otherwise produce
										// "[[T]]".
										if (insertQuery.ToLower().Contains("[["))
										{
											insertQuery = insertQuery.Replace("[[", "[");
										}
										if (insertQuery.ToLower().Contains("]]"))
										{
											insertQuery = insertQuery.Replace("]]", "]");
										}
										oleDbCommand.CommandText = insertQuery;
										oleDbCommand.Connection = oleDbConnection;
										oleDbCommand.ExecuteNonQuery();
									}
									catch (Exception ex)
									{
										// A failed row is logged and the next row is still
										// inserted.
										ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
									}
								}
								recordsTable = getRecordsFromMdb(tableName, oleDbConnection);
							}
							else
							{
								SQLiteConnection sqliteConnection = (SQLiteConnection)Connection;
								try
								{
									sqliteConnection.Open();
								}
								catch
								{
								}
								// All inserts share one transaction, which is committed after the
								// loop. One command is reused, and its parameters are cleared for
								// each row.
								SQLiteTransaction sQLiteTransaction = sqliteConnection.BeginTransaction();
								SQLiteCommand sQLiteCommand = sqliteConnection.CreateCommand();
								foreach (DataRow row in dataTable.Rows)
								{
									try
									{
										StringBuilder stringBuilder = new StringBuilder();
										sQLiteCommand.Parameters.Clear();
										if (Reports == 5)
										{
											tableName = "Cache_User_Mailbox";
										}
										stringBuilder.Append($"INSERT INTO [{tableName}] ");
										stringBuilder.Append("(");
										foreach (DataColumn column in dataTable.Columns)
										{
											try
											{
												stringBuilder.Append($"[{column.ColumnName}], ");
											}
											catch (Exception ex)
											{
												ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
											}
										}
										stringBuilder.Remove(stringBuilder.Length - 2, 1);
										stringBuilder.Append(")");
										stringBuilder.Append(" VALUES (");
										foreach (DataColumn column in dataTable.Columns)
										{
											string cellValue = row[column.ColumnName].ToString();
											if (cellValue == "")
											{
												cellValue = null;
											}
											// Named parameters @p0 to @p9 are written into the SQL
											// text so each value binds to its own placeholder.
											string parameterName = $"@p{sQLiteCommand.Parameters.Count}";
											stringBuilder.Append($"{parameterName}, ");
											sQLiteCommand.Parameters.AddWithValue(parameterName, (object)cellValue ?? DBNull.Value);
										}
										stringBuilder.Remove(stringBuilder.Length - 2, 1);
										insertQuery = stringBuilder.Append(")").ToString();
										if (insertQuery.ToLower().Contains("[["))
										{
											insertQuery = insertQuery.Replace("[[", "[");
										}
										if (insertQuery.ToLower().Contains("]]"))
										{
											insertQuery = insertQuery.Replace("]]", "]");
										}
										sQLiteCommand.CommandText = insertQuery;
										sQLiteCommand.ExecuteNonQuery();
									}
									catch (Exception ex)
									{
										ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
									}
								}
								sQLiteTransaction.Commit();
								sQLiteCommand.Dispose();
								recordsTable = getRecordsFromSqlite(tableName, sqliteConnection);
							}
							// The collection time is recorded and shown whether or not any rows
							// were stored.
							dateCollectionTime = collectionTime;
							Dispatcher.Invoke(delegate
							{
								lblDataCollectionTime.Content = dateCollectionTime.ToString();
							});
						}
						else
						{
							dateCollectionTime = collectionTime;
							Dispatcher.Invoke(delegate
							{
								lblDataCollectionTime.Content = dateCollectionTime.ToString();
							});
						}
					}
					catch (Exception ex)
					{
						ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
					}
					finally
					{
						try
						{
							dateCollectionTime = collectionTime;
							powerShell?.Dispose();
							powerShell = null;
							pSCredential = null;
							// Only the password-based runspace is closed here; the MFA runspace
							// stays open in Valuestore for reuse.
							if (!Valuestore.UseMFA)
							{
								rsExchangeSession.Close();
								rsExchangeSession.Dispose();
								rsExchangeSession = null;
							}
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
						}
					}
				}
				int listedCount = 1;
				List<ListviewCol> Listviewcollection = new List<ListviewCol>();
				// Addresses already listed are tracked so that the first row with a given e-mail
				// address wins and later duplicates are skipped.
				List<string> listedAddresses = new List<string>();
				Dispatcher.Invoke(delegate
				{
					lvwSelectedUsers.ItemsSource = null;
				});
				// Without a fetch in this call, the user chooses between the cache and a reload.
				// No clears recordsTable and calls GenerateData again, which then fetches because
				// the table is empty. Yes marks the cache as accepted so the question is not asked
				// again.
				if (!RefreshAllUsers)
				{
					if (MessageBox.Show("Do you want to load users from local database?", "All Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
					{
						recordsTable.Clear();
						GenerateData();
					}
					else
					{
						RefreshAllUsers = true;
					}
				}
				if (recordsTable.Rows.Count > 0)
				{
					// Columns are read by position, in the order the DataTable was built: name,
					// address, distinguished name, alias, identity, type.
					foreach (DataRow row in recordsTable.Rows)
					{
						try
						{
							bool lstItem = false;
							string lstName = row[0].ToString();
							string lstEmailAddr = row[1].ToString();
							string lstDistName = row[2].ToString();
							string lstAlias = row[3].ToString();
							string lstIdentity = row[4].ToString();
							string lstAccountType = row[5].ToString();
							string lstColor = "No";
							if (!listedAddresses.Contains(lstEmailAddr))
							{
								listedAddresses.Add(lstEmailAddr);
								// The item is built on the UI thread; every item starts unchecked
								// with MBColor "No".
								Dispatcher.Invoke(delegate
								{
									ListviewCol listItem = new ListviewCol
									{
										Tag = lstEmailAddr,
										MBItem = lstItem,
										MBName = lstName,
										MBEmailAddress = lstEmailAddr,
										MBDistingName = lstDistName,
										MBAlias = lstAlias,
										MBIdentity = lstIdentity,
										MBType = lstAccountType,
										MBColor = lstColor
									};
									Listviewcollection.Add(listItem);
								});
								listedCount++;
							}
						}
						catch (Exception ex)
						{
							ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
						}
					}
					Dispatcher.Invoke(delegate
					{
						// OrderBy gives a lazy sequence sorted by MBName, which the list view
						// enumerates when it binds.
						lvwSelectedUsers.ItemsSource = Listviewcollection.OrderBy((ListviewCol User) => User.MBName);
					});
					Dispatcher.Invoke(delegate
					{
						btnOk.IsEnabled = true;
						ChkSelectAll.IsEnabled = true;
						lblstatus.Visibility = Visibility.Visible;
						lblProgress.Visibility = Visibility.Visible;
						Userprogrssbar.Visibility = Visibility.Hidden;
						// The selected count comes from UserCollection, and the found count comes
						// from the items now bound to the list.
						lblProgress.Content = $"{UserCollection.Count} user(s) selected.";
						lblstatus.Content = lvwSelectedUsers.Items.Count + " user(s) found.";
					});
				}
				else
				{
					Dispatcher.Invoke(delegate
					{
						lblNoobject.Visibility = Visibility.Visible;
					});
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
			}
		}

		/// <summary>
		/// Runs Get-User for one identity on the given runspace and returns WhenCreated, parsed
		/// with the current culture. If several objects come back the last one wins. With no result
		/// or an error it returns DateTime.Now, so callers cannot tell a real date from a fallback.
		/// </summary>
		private DateTime GetUserCreationDate(object userName, Runspace runspace)
		{
			DateTime result = DateTime.Now;
			try
			{
				Command command = new Command("Get-User");
				command.Parameters.Add("Identity", userName);
				command.Parameters.Add("-ResultSize", "unlimited");
				Pipeline pipeline = runspace.CreatePipeline();
				pipeline.Commands.Add(command);
				Collection<PSObject> collection = pipeline.Invoke();
				foreach (PSObject item in collection)
				{
					result = Convert.ToDateTime(((PSMemberInfo)item.Properties["WhenCreated"]).Value, CultureInfo.CurrentCulture);
				}
				return result;
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
				return result;
			}
		}

		/// <summary>
		/// Runs Get-MailboxStatistics for one identity and returns LastLogOnTime, or DateTime.Now
		/// when nothing comes back or the call fails. A null LastLogOnTime gives DateTime.MinValue,
		/// because that is what Convert.ToDateTime returns for null.
		/// </summary>
		private DateTime GetUserLastLogonDate(object userName, Runspace runspace)
		{
			DateTime result = DateTime.Now;
			try
			{
				Command command = new Command("Get-MailboxStatistics");
				command.Parameters.Add("Identity", userName);
				Pipeline pipeline = runspace.CreatePipeline();
				pipeline.Commands.Add(command);
				Collection<PSObject> collection = pipeline.Invoke();
				foreach (PSObject item in collection)
				{
					result = Convert.ToDateTime(((PSMemberInfo)item.Properties["LastLogOnTime"]).Value, CultureInfo.CurrentCulture);
				}
				return result;
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserCreationDate", ex.Message);
				return result;
			}
		}

		/// <summary>
		/// As a BackgroundWorker DoWork handler, this runs GenerateAdminRoleData off the UI thread.
		/// </summary>
		private void backgroundworkerAdmin_DoWork(object sender, DoWorkEventArgs e)
		{
			GenerateAdminRoleData();
		}

		private void backgroundworkerAdmin_ProcessChanged(object sender, ProgressChangedEventArgs e)
		{
		}

		/// <summary>
		/// Hides the progress display once the admin work has ended, whether it finished normally
		/// or threw.
		/// </summary>
		private void backgroundworkerAdmin_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			HideProgressEx();
		}

	
		/// <summary>
		/// When Connection is null, it is built from the ServerSettings XML under the log folder
		/// for the current tenant. TableCreate then runs before the read, and the read result
		/// replaces recordsTable. SQL Server reads use [dbo].[name], and the other providers use
		/// [name]. Errors are logged, and recordsTable keeps its earlier contents.
		/// </summary>
		private void EnumerateUsersfromDB()
		{
			try
			{
				if (Connection == null)
				{
					DatabaseSettings databaseSettings = new DatabaseSettings();
					string logFOlder = getLogFOlder();
					string sETTINGS_FILEPATH = $"{logFOlder}\\{"Pelvera Office 365 Management Suite Settings"}\\{"ServerSettings"}.XML";
					string iPaddress = string.Empty;
					string databaseName = string.Empty;
					string username = string.Empty;
					short authentication = 0;
					short dataBaseType = 0;
					Connection = databaseSettings.GetSqlServerSettingsFromXML(sETTINGS_FILEPATH, ref dataBaseType, ref iPaddress, ref databaseName, ref username, ref authentication, Valuestore.TenantName);
				}
				TableCreate(tableName);

				if (Connection.ToString().ToLower().Contains("sqlconnection"))
				{
					SqlConnection sqlConnection = (SqlConnection)Connection;
					recordsTable = getRecordsFromSql($"[dbo].[{tableName}]", sqlConnection);
				}
				else if (Connection.ToString().ToLower().Contains("oledbconnection"))
				{
					OleDbConnection oleDbConnection = (OleDbConnection)Connection;
					recordsTable = getRecordsFromMdb($"[{tableName}]", oleDbConnection);
				}
				else
				{
					SQLiteConnection sQLiteConnection = (SQLiteConnection)Connection;
					recordsTable = getRecordsFromSqlite($"[{tableName}]", sQLiteConnection);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex.Message);
			}
		}


	}
}
