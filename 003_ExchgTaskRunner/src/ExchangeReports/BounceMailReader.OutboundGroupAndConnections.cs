/*
 * Builds a report of mail sent from the Sent Items folders of people who hold send permissions on
 * selected Exchange Online distribution groups. EnumerateDistributionOutboundGroup drives the
 * flow. It prepares the report table in the configured database and picks the next session number.
 * It then asks GetNonOwnerPermissions for each group's permission holders, opens each holder's
 * Sent Items through ConnectExchService and collects messages whose sender is the group.
 * GetNonOwnerPermissions runs its PowerShell queries through ConnecttoServerPS in one remote
 * runspace; under MFA that runspace is shared through Valuestore.RegularRunspace and left open for
 * later calls. Collected rows are written to the database, cut down to the configured columns, and
 * then exported to a file, mailed, or both.
 */
namespace ExchangeReports
{
	using ExchgTaskRunner;
	using MailSuite.Support;
	using Microsoft.Exchange.WebServices.Data;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Data.OleDb;
	using System.Data.SqlClient;
	using System.Data.SQLite;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Management.Automation;
	using System.Management.Automation.Runspaces;
	using System.Net;
	using Pelvera.Office.Application.Logging;
	using IxneVio;

	internal partial class BounceMailReader
	{
		/// <summary>
		/// Collects the messages sent as the selected distribution groups by the users who hold
		/// permissions on them, stores them in the report database and exports or mails the report.
		/// </summary>
		/// <param name="UserName"></param>
		/// <param name="Password"></param>
		/// <param name="dicSelection"></param>
		/// <param name="xmlData"></param>
		public void EnumerateDistributionOutboundGroup(string UserName, string Password, Dictionary<string, string> dicSelection, XmlDetails xmlData)
		{
			// GetDatabaseSettings fills reportType, which picks the provider: 0 for OleDb, 1 for
			// SQL Server and 2 for SQLite. Each branch below casts objConn to that provider's
			// connection type.
			short reportType = 0;
			string tableName = "GetDistributionOutbound_tbl";
			// Starts as an empty string, so a table created in this run, where no MAX query runs,
			// yields SessionNo 1 below.
			object SessionId = "";
			int SessionNo = 0;

			Dictionary<string, string> dictDatedConditions = new Dictionary<string, string>();

			// Without "or" in DateSeries the key holds both bounds, as "start & end"; otherwise it
			// holds only the start date. IsWithinDateRange reads this single entry for every
			// message.
			if (!xmlData.DateSeries.Contains("or"))
				dictDatedConditions.Add(xmlData.StartDate + " & " + xmlData.EndDate, xmlData.DateSeries);
			else
				dictDatedConditions.Add(xmlData.StartDate.ToString(), xmlData.DateSeries);

			var objConn = GetDatabaseSettings(ref reportType);
			DateTime refreshedon = DateTime.Now;
			// One timestamp, formatted with the invariant culture, is shared by every row, so all
			// rows of a session carry the same Refreshed On value.
			var refreshedOnValue = ConvertValueToDbType(refreshedon.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
			if (reportType == 0)
			{
				OleDbConnection objOleConn = (OleDbConnection)objConn;
				// The connections of the other two providers are new, unconnected objects that
				// only fill DoesTableExistInDatabase's parameter list; reportType tells it which
				// one to use.
				SqlConnection objSqConn = new SqlConnection();
				SQLiteConnection objLiteConn = new SQLiteConnection();
				if (!(DoesTableExistInDatabase(tableName, objSqConn, objOleConn, objLiteConn, reportType)))
				{
					// The column names match those of dtEmail built below, which WriteToDatabase
					// writes into this table.
					using (OleDbCommand MyOleDbCommand = new OleDbCommand("CREATE TABLE [" + tableName + "] ([Group Name] LONGTEXT, [Folder Name] LONGTEXT, [Subject] LONGTEXT, [From] LONGTEXT, [To] LONGTEXT, [Received Date] datetime, [Sent Date] datetime, [Folder Path] LONGTEXT, [Size(KB)] LONGTEXT, [HasAttachments] LONGTEXT, [Last Modified Date] datetime, [Last Modified By] LONGTEXT, [SessionID] integer, [Refreshed On] datetime)", objOleConn))
						MyOleDbCommand.ExecuteNonQuery();
				}
				else
				{
					// On an existing table the highest stored session number is read, so this run
					// can take the next one.
					using (OleDbCommand MyOleDbCommand = new OleDbCommand("select MAX([SessionID]) from " + tableName, objOleConn))
						SessionId = MyOleDbCommand.ExecuteScalar();
				}
			}
			else if (reportType == 1)
			{
				SqlConnection objSqlConn = (SqlConnection)objConn;
				OleDbConnection objOleConn = new OleDbConnection();
				SQLiteConnection objLiteConn = new SQLiteConnection();

				if (!(DoesTableExistInDatabase(tableName, objSqlConn, objOleConn, objLiteConn, reportType)))
				{
					using (SqlCommand mySQLCommand = new SqlCommand("CREATE TABLE " + tableName + " ([Group Name] [nvarchar](max) NULL, [Subject] [nvarchar](max) NULL, [From] [nvarchar](max) NULL, [To] [nvarchar](max) NULL, [Received Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Folder Name][nvarchar](max) NULL, [Folder Path] [nvarchar](max) NULL, [Size(KB)] [nvarchar](max) NULL, [HasAttachments] [nvarchar](max) NULL, [Last Modified Date] [datetime] NULL, [Last Modified By] [nvarchar](max) NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", objSqlConn))
						mySQLCommand.ExecuteNonQuery();
				}
				else
				{
					using (SqlCommand cmd = new SqlCommand("select MAX([SessionID]) from " + tableName, objSqlConn))
						SessionId = cmd.ExecuteScalar();
				}
			}
			else if (reportType == 2)
			{
				SQLiteConnection objLiteConn = (SQLiteConnection)objConn;
				OleDbConnection objOleConn = new OleDbConnection();
				SqlConnection objSqlConn = new SqlConnection();
				if (!(DoesTableExistInDatabase(tableName, objSqlConn, objOleConn, objLiteConn, reportType)))
				{
					using (SQLiteCommand mySQLCommand = new SQLiteCommand("CREATE TABLE " + tableName + " ([Group Name] [nvarchar] NULL, [Subject] [nvarchar] NULL, [From] [nvarchar] NULL, [To] [nvarchar] NULL, [Received Date] [datetime] NULL, [Sent Date] [datetime] NULL, [Folder Name][nvarchar] NULL, [Folder Path] [nvarchar] NULL, [Size(KB)] [nvarchar] NULL, [HasAttachments] [nvarchar] NULL, [Last Modified Date] [datetime] NULL, [Last Modified By] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", objLiteConn))
						mySQLCommand.ExecuteNonQuery();
				}
				else
				{
					using (SQLiteCommand cmd = new SQLiteCommand("select MAX([SessionID]) from " + tableName, objLiteConn))
						SessionId = cmd.ExecuteScalar();
				}
			}
			// MAX over an empty table gives a database null whose string form is empty, so
			// numbering starts at 1. Otherwise the stored maximum is incremented; for example, 7
			// gives session 8.
			if (!string.IsNullOrEmpty(SessionId.ToString()))
			{
				SessionNo = int.Parse(SessionId.ToString());
				SessionNo++;
			}
			else
			{
				SessionNo = 1;
			}

			// All columns hold untyped values except SessionID, which is made Int32 so the session
			// number is kept as a number.
			DataTable dtEmail = new DataTable();
			dtEmail.Columns.Add("Group Name");
			dtEmail.Columns.Add("Subject");
			dtEmail.Columns.Add("From");
			dtEmail.Columns.Add("To");
			dtEmail.Columns.Add("Received Date");
			dtEmail.Columns.Add("Sent Date");
			dtEmail.Columns.Add("Folder Name");
			dtEmail.Columns.Add("Folder Path");
			dtEmail.Columns.Add("Size(KB)");
			dtEmail.Columns.Add("HasAttachments");
			dtEmail.Columns.Add("Last Modified Date");
			dtEmail.Columns.Add("Last Modified By");
			dtEmail.Columns.Add("SessionID");
			dtEmail.Columns["SessionID"].DataType = typeof(System.Int32);
			dtEmail.Columns.Add("Refreshed On");
			// Each selection entry is one group. Its key and value are both matched against the
			// sender, and its value also names the group in the report.
			foreach (KeyValuePair<string, string> row in dicSelection)
			{
				string SMTPAddress = row.Value;

				string PrimarySMTPAddress = row.Key;
				// Arguments are passed by position, so GetNonOwnerPermissions receives the entry's
				// value as its PrimarySMTPAddress, which is the identity it looks up, and the key
				// as its SMTPAddress.
				var isAliasExists = GetNonOwnerPermissions(SMTPAddress, PrimarySMTPAddress, UserName, Password);

				List<SearchFilter> searchFilterCollection = new List<SearchFilter>();

				SearchFilter filter = new SearchFilter.IsEqualTo(EmailMessageSchema.From, PrimarySMTPAddress);
				SearchFilter filter1 = new SearchFilter.IsEqualTo(EmailMessageSchema.From, SMTPAddress);

				searchFilterCollection.Add(filter);
				searchFilterCollection.Add(filter1);
				// Matches a message whose From equals either the entry's key or its value, so mail
				// sent as the group under either form is found.
				SearchFilter searchFilterNew = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, searchFilterCollection);
				// The same extended property is requested both for the found items and for the
				// bound folder in ConnectExchService.
				ExtendedPropertyDefinition AttachpropDef = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);
				PropertySet props = new PropertySet(BasePropertySet.FirstClassProperties);
				props.Add(AttachpropDef);

				int iOffet = 0;
				int maxToReturn = 1000;
				int groupCount = 0;
				// Each FindItems call with this view returns at most 1000 items, starting at
				// offset 0.
				ItemView View = new ItemView(maxToReturn, iOffet);
				PropertySet viewPropertySet = new PropertySet(BasePropertySet.FirstClassProperties);
				viewPropertySet.Add(AttachpropDef);
				View.PropertySet = viewPropertySet;

				// Each permission holder's own Sent Items are searched. A failure for one holder
				// is logged, and the loop moves on to the next holder.
				foreach (NonOwnerPermissionsCollection nonOwnerCollection in isAliasExists)
				{
					groupCount++;
					try
					{
						// Returns the holder's bound Sent Items folder, or null when the mailbox
						// cannot be impersonated or the bind fails.
						Folder inboxFolder = ConnectExchService(UserName, Password, nonOwnerCollection.SmtpAddress, 4);
						if (inboxFolder != null)
						{
							int subFolderInboxCount = 0;

							inboxFolder.FindItems(searchFilterNew, View);
							FindItemsResults<Item> findResults = inboxFolder.FindItems(searchFilterNew, View);

							foreach (Item item in findResults)
							{
								subFolderInboxCount++;
								DataRow dr = dtEmail.NewRow();
								EmailMessage message = item as EmailMessage;

								// Group Name takes the selection entry's value. From is the
								// permission holder's display name, because the message's own
								// sender is the group being filtered on.
								dr["Group Name"] = row.Value;
								dr["Folder Name"] = inboxFolder.DisplayName;
								dr["Folder Path"] = "\\" + inboxFolder.DisplayName;
								dr["From"] = nonOwnerCollection.DisplayName;
								dr["To"] = message.DisplayTo;
								try
								{
									// Single quotes are doubled before storing. A message without
									// a subject throws here, and the row keeps Subject unset.
									dr["Subject"] = message.Subject.Replace("'", "''");
								}
								catch (Exception)
								{
								}
								// Size comes in bytes and is converted to kilobytes with two
								// decimals; for example, 2560 bytes gives 2.5.
								dr["Size(KB)"] = Math.Round(message.Size / 1024.0, 2);
								dr["HasAttachments"] = message.HasAttachments.ToString();
								// Dates are converted to local time and stored as strings in the
								// current culture's format.
								dr["Received Date"] = message.DateTimeReceived.ToLocalTime().ToString();
								dr["Sent Date"] = message.DateTimeSent.ToLocalTime().ToString();
								dr["Last Modified Date"] = message.LastModifiedTime.ToLocalTime().ToString();
								dr["Last Modified By"] = message.LastModifiedName;
								dr["SessionID"] = SessionNo;
								dr["Refreshed On"] = refreshedOnValue;
								// The row is fully built first and is added only when its received
								// date passes the date conditions; otherwise it is discarded.
								if (IsWithinDateRange(message.DateTimeReceived, dictDatedConditions))
								{
									dtEmail.Rows.Add(dr);

								}
							}
						}
						if (inboxFolder.ChildFolderCount > 0)
						{
							// FillItemsFromFolders searches the subfolders of Sent Items with the
							// same filter, names and session values, adding rows to the same
							// dtEmail.
							FillItemsFromFolders(inboxFolder, ref dtEmail, searchFilterNew, nonOwnerCollection.DisplayName, row.Value, SessionNo, refreshedOnValue, dictDatedConditions);
						}

					}
					catch (Exception ex)
					{
						Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateDistributionOutboundGroup", ex.Message);
					}
				}

			}
			// When no message matched, nothing is written or exported.
			if (dtEmail.Rows.Count != 0)
			{
				try
				{
					// The full table, including SessionID and Refreshed On, is stored before those
					// two columns are dropped for the report.
					WriteToDatabase(objConn, dtEmail, tableName);

					DataTable newTable = new DataTable();
					// In both branches below, newTable is built from dtEmail after this removal,
					// so it lacks these two columns too.
					dtEmail.Columns.RemoveColumns("Refreshed On", "SessionID");

					//Top 10 Records.
					if (xmlData.ReportName == "DIG3")
					{
						newTable = GetTop10Records(dtEmail);
					}
					else
					{
						newTable = dtEmail.Copy();
					}

					// Starts from every column name and removes the trimmed custom field names,
					// leaving the columns to drop. For example, custom fields "Subject, From" drop
					// every column except Subject and From.
					var headers = newTable.Columns.Cast<System.Data.DataColumn>().Select(x => x.ColumnName).ToList();
					foreach (var customFiled in xmlData.strCustomFields1.Split(','))
					{
						headers.Remove(customFiled.Trim());
					}
					var removedColumns = headers.ToArray();
					dtEmail.Columns.RemoveColumns(removedColumns);
					newTable.Columns.RemoveColumns(removedColumns);

					// Export and email are separate flags, so a report can be saved locally,
					// mailed, or both.
					if (xmlData.ExportChecked)
						ExportToLocal(xmlData, newTable, xmlData.ReportHeader, "");
					if (xmlData.EmailChecked)
						ExportByEmail(xmlData, newTable, xmlData.ReportHeader, "");
				}
				catch (Exception)
				{

				}
			}
		}

		/// <summary>
		/// GetNonOwnerPermissions
		/// </summary>
		/// <param name="PrimarySMTPAddress">displayname</param>
		/// <param name="SMTPAddress">Email</param>
		/// <param name="UserName"></param>
		/// <param name="Password"></param>
		/// <returns>Listof NonOwnerPermissions Collection</returns>
		private List<NonOwnerPermissionsCollection> GetNonOwnerPermissions(string PrimarySMTPAddress, string SMTPAddress, string UserName, string Password)
		{

			// Declared outside the try so the finally block can reach it.
			Runspace runspace = null;
			var nonOwnerPermissions = new List<NonOwnerPermissionsCollection>();
			try
			{
				WSManConnectionInfo connectionInfo = null;

				// Without MFA, a new runspace is opened with the credentials stored in Valuestore,
				// not the UserName and Password parameters, and the finally block closes it again.
				if (!MailSuite.Support.Valuestore.UseMFA)
				{
					MailSuite.Support.Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, "https://outlook.office365.com/powershell-liveid/", out runspace, connectionInfo, "");
					if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
						runspace.Open();
				}
				else
				{
					var dupAddress = string.Empty;
					// Under MFA one runspace is created once and kept in Valuestore for reuse; a
					// closed one is replaced by a new connection.
					if (MailSuite.Support.Valuestore.RegularRunspace == null)
					{
						MailSuite.Support.Common.ConnectToMFA(ref dupAddress, out runspace, "");
						MailSuite.Support.Valuestore.RegularRunspace = runspace;
					}
					else
					{
						runspace = MailSuite.Support.Valuestore.RegularRunspace;
						if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
						{
							MailSuite.Support.Common.ConnectToMFA(ref dupAddress, out runspace, "");
							MailSuite.Support.Valuestore.RegularRunspace = runspace;
						}
					}
				}

				// Query 1 returns the distribution groups matching the identity. For each group,
				// query 2 lists its recipient permissions, using the group object's string form as
				// identity.
				foreach (PSObject row in ConnecttoServerPS(UserName, Password, 1, PrimarySMTPAddress, runspace))
				{
					// ForAllRecipients only changes query 1, so passing true here has no effect on
					// the command.
					Collection<PSObject> psOutput = ConnecttoServerPS(UserName, Password, 2, row.ToString(), runspace, true, 0, "", null, null);
					#region FullAccess - DistributionGroup

					if (psOutput != null)
					{
						if (psOutput.Count > 0)
						{
							foreach (PSObject row1 in psOutput)
							{
								var isInherited = row1.Properties["IsInherited"].Value.ToString();
								var strTrustee = row1.Properties["Trustee"].Value.ToString();
								// Only explicitly granted entries count: inherited permissions and
								// the NT AUTHORITY\SELF trustee are skipped.
								if (string.Equals(isInherited, "False", StringComparison.InvariantCultureIgnoreCase) && !string.Equals("NT AUTHORITY\\SELF", strTrustee, StringComparison.InvariantCultureIgnoreCase))
								{
									Collection<PSObject> _FullAccessObject = new Collection<PSObject>();
									string ObjectType = "USER";
									Pipeline _getFullAccessObject = null;
									// The trustee is first resolved as a user. If Get-User returns
									// nothing, the trustee is treated as a group and expanded into
									// its members, each becoming a separate entry.
									Command _getFullAccess = new Command("Get-User");
									_getFullAccess.Parameters.Add("Identity", strTrustee);
									_getFullAccessObject = runspace.CreatePipeline();
									_getFullAccessObject.Commands.Add(_getFullAccess);
									try
									{
										_FullAccessObject = _getFullAccessObject.Invoke();
										if (_FullAccessObject.Count == 0)
										{
											ObjectType = "GROUP";
											Command _getDistributionGroupMember = new Command("Get-DistributionGroupMember");
											_getDistributionGroupMember.Parameters.Add("Identity", strTrustee);
											Pipeline iObjDL1 = runspace.CreatePipeline();
											iObjDL1.Commands.Add(_getDistributionGroupMember);
											_FullAccessObject = iObjDL1.Invoke();
										}
									}
									catch (Exception ex)
									{
										Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "NonOwnerMailboxAccessReport - SendAs", ex.Message);
									}
									// Entries whose display name equals the group identity are
									// skipped. A user takes the trustee value as its address,
									// while a group member takes its PrimarySmtpAddress.
									if (_FullAccessObject.Count > 0)
									{
										foreach (PSObject row2 in _FullAccessObject)
										{
											var displayName = row2.Properties["DisplayName"].Value.ToString();
											if (!string.Equals(PrimarySMTPAddress, displayName, StringComparison.InvariantCultureIgnoreCase))
											{
												var nonColl = new NonOwnerPermissionsCollection();
												nonColl.DisplayName = row2.Properties["DisplayName"].Value.ToString();
												if (ObjectType.ToLower() == "user")
													nonColl.SmtpAddress = row1.Properties["Trustee"].Value.ToString();
												else
													nonColl.SmtpAddress = row2.Properties["PrimarySmtpAddress"].Value.ToString();

												// Entries are de-duplicated by display name, so the
												// first holder found with a given name is kept even
												// if a later one has a different address.
												if (nonOwnerPermissions.Cast<NonOwnerPermissionsCollection>().Where(n => n.DisplayName == nonColl.DisplayName).ToList().Count == 0)
													nonOwnerPermissions.Add(nonColl);
											}
										}
									}
								}
							}
						}

					}
					#endregion

					#region SendOnBehalfOf
					// GrantSendOnBehalfTo is read from the group object as one string and split on
					// spaces and tabs; each part is used as an identity.
					string str = row.Properties["GrantSendOnBehalfTo"].Value.ToString();
					if (!String.IsNullOrEmpty(str))
					{
						char[] cShared = { ' ', '\t' };
						String[] split1 = str.Split(cShared);
						foreach (string value in split1)
						{
							Collection<PSObject> _SendOnBehalfObject = new Collection<PSObject>();
							string ObjectType = "USER";
							Pipeline _getSendOnBehalfObject = null;
							// As above, a user is tried first. A group is looked up with
							// Get-DistributionGroup instead of being expanded, so the group itself
							// becomes the entry.
							Command _getSendOnBehalf = new Command("Get-User");
							_getSendOnBehalf.Parameters.Add("Identity", value);
							_getSendOnBehalfObject = runspace.CreatePipeline();
							_getSendOnBehalfObject.Commands.Add(_getSendOnBehalf);

							try
							{
								_SendOnBehalfObject = _getSendOnBehalfObject.Invoke();

								if (_SendOnBehalfObject.Count == 0)
								{
									ObjectType = "GROUP";
									Command _getDistributionGroup = new Command("Get-DistributionGroup");
									_getDistributionGroup.Parameters.Add("Identity", value);
									Pipeline _getDistributionGroupObject = runspace.CreatePipeline();
									_getDistributionGroupObject.Commands.Add(_getDistributionGroup);
									_SendOnBehalfObject = _getDistributionGroupObject.Invoke();
								}
							}
							catch (Exception ex)
							{
								Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "NonOwnerMailboxAccessReport - SendOnBehalf", ex.Message);
							}
							if (_SendOnBehalfObject.Count > 0)
							{
								foreach (PSObject row3 in _SendOnBehalfObject)
								{
									var displayName = row3.Properties["DisplayName"].Value.ToString();
									if (!string.Equals(PrimarySMTPAddress, displayName, StringComparison.InvariantCultureIgnoreCase))
									{
										var nonColl = new NonOwnerPermissionsCollection();
										nonColl.DisplayName = row3.Properties["DisplayName"].Value.ToString();
										// Users are addressed here by UserPrincipalName and groups
										// by PrimarySmtpAddress.
										if (ObjectType.ToLower() == "user")
											nonColl.SmtpAddress = row3.Properties["UserPrincipalName"].Value.ToString();
										else
											nonColl.SmtpAddress = row3.Properties["PrimarySmtpAddress"].Value.ToString();
										if (nonOwnerPermissions.Cast<NonOwnerPermissionsCollection>().Where(n => n.DisplayName == nonColl.DisplayName).ToList().Count == 0)
											nonOwnerPermissions.Add(nonColl);
									}
								}
							}
						}
					}
					#endregion
				}

			}
			catch (Exception ex)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetNonOwnerPermissions", ex.Message);
			}
			finally
			{
				// Only the non-MFA runspace is closed and disposed; the MFA runspace stays open in
				// Valuestore.RegularRunspace for reuse.
				try
				{
					if (!MailSuite.Support.Valuestore.UseMFA)
					{
						runspace.Close();
						runspace.Dispose();
					}
				}
				catch (Exception ex)
				{
					Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetNonOwnerPermissions", ex.Message);
				}
			}

			// A failure in the queries is logged, and whatever was collected so far is returned,
			// which may be an empty list.
			return nonOwnerPermissions;
		}

		/// <summary>
		/// Runs Get-DistributionGroup or Get-RecipientPermission in the given runspace, reopening it when needed.
		/// </summary>
		/// <param name="CmdNo">1 for the distribution groups, 2 for the recipient permissions</param>
		/// <param name="ObjectName"></param>
		/// <returns>the command output, or null on failure</returns>
		public Collection<PSObject> ConnecttoServerPS(string UserName, string Password, int CmdNo, string ObjectName, System.Management.Automation.Runspaces.Runspace runspace, bool ForAllRecipients = false, Int16 Report = 0, string ReportTypeValue = "", DateTime? Startdate = null, DateTime? Enddate = null)
		{

			// Stays null when the command fails or never runs, so a null result marks a failure.
			Collection<PSObject> psOutput = null;

			Pipeline _pipeline = null;
			Command cmd = null;
			try
			{
				// For query 1, ForAllRecipients drops the Identity parameter so every distribution
				// group is returned. A CmdNo other than 1 or 2 leaves cmd null; the parameter call
				// below then throws, the error is logged and null is returned.
				if (CmdNo == 1)
				{                                               // FirstCmd ---- Getting DistributionGroup Info.
					if (!(ForAllRecipients))
					{
						cmd = new Command("Get-DistributionGroup");
						cmd.Parameters.Add("-Identity", ObjectName);
						cmd.Parameters.Add("-ResultSize", "unlimited");
					}
					else
					{
						cmd = new Command("Get-DistributionGroup");
						cmd.Parameters.Add("-ResultSize", "unlimited");
					}
				}
				else if (CmdNo == 2)
				{
					// Secoand CMD ---- Getting RecipientPermission.
					cmd = new Command("Get-RecipientPermission");
					cmd.Parameters.Add("-Identity", ObjectName);
				}

				//SET ERROR ACTION STOP IS MUST
				//WHEN COMMAND IN CHECK STAUS NOT ABLE CATCH THE ERROR
				cmd.Parameters.Add("-ErrorAction", "Stop");

				// A runspace that is not open is replaced. The replacement is assigned to the
				// parameter, so it serves this call only, though under MFA it is also stored in
				// Valuestore.RegularRunspace.
				if (runspace.RunspaceStateInfo.State != RunspaceState.Opened)
				{
					WSManConnectionInfo connectionInfo = null;
					if (!MailSuite.Support.Valuestore.UseMFA)
					{
						MailSuite.Support.Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, "https://outlook.office365.com/powershell-liveid/", out runspace, connectionInfo, "");
						if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
							runspace.Open();
					}
					else
					{
						string dupUrl = string.Empty;
						if (MailSuite.Support.Valuestore.RegularRunspace == null)
						{
							MailSuite.Support.Common.ConnectToMFA(ref dupUrl, out runspace, "");
							MailSuite.Support.Valuestore.RegularRunspace = runspace;
						}
						else
						{
							runspace = MailSuite.Support.Valuestore.RegularRunspace;
							if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
							{
								MailSuite.Support.Common.ConnectToMFA(ref dupUrl, out runspace, "");
								MailSuite.Support.Valuestore.RegularRunspace = runspace;
							}
						}
					}
				}

				_pipeline = runspace.CreatePipeline();
				_pipeline.Commands.Add(cmd);

				try
				{
					// A RemoteException from the server and any other failure are logged under
					// different names, and both leave psOutput null.
					psOutput = _pipeline.Invoke();
				}
				catch (System.Management.Automation.RemoteException Rex)
				{
					Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ConnecttoServerPS-RemoteException", Rex.Message);

				}
				catch (Exception Ex)
				{
					Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ConnecttoServerPS", Ex.Message);
				}
			}
			catch (Exception ex)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ConnecttoServerPS", ex.Message);
			}

			return psOutput;
		}

		/// <summary>
		/// To Connect AppInformation.EWS
		/// </summary>
		/// <param name="UserName">Application Information UserName</param>
		/// <param name="Password">Application Information Password</param>
		/// <param name="ObjectMail">To Give SharedMailbox Name</param>
		/// <returns></returns>
		public Folder ConnectExchService(string UserName, string Password, string ObjectMail, short foldertype)
		{
			// Despite the variable name, the folder bound below is Sent Items.
			Folder inbox = null;
			try
			{
				ExchangeService _ExchangeService = new ExchangeService();

				// The callback is set on ServicePointManager, so it applies to later HTTPS
				// connections in the whole process, not only to this service.
				ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);

				//For Setting Credentails
				_ExchangeService.Credentials = new WebCredentials(UserName, Password);

				//For Setting System Proxy
				_ExchangeService.WebProxy = GetDefaultWebProxy();

				// Full tracing is turned on for every EWS request this service makes.
				_ExchangeService.TraceEnabled = true;
				_ExchangeService.TraceFlags = TraceFlags.All;

				// Autodiscover is not used: SCP lookup is off and the Exchange Online EWS endpoint
				// is set directly.
				_ExchangeService.EnableScpLookup = false;
				_ExchangeService.Url = new Uri(@"https://outlook.office365.com/EWS/Exchange.asmx");
				// Impersonation and the anchor mailbox header are set only when impersonating the
				// mailbox succeeds; otherwise no folder is returned, unless the mailbox is the
				// signed-in account's own.
				if (TryImpersonateUser(_ExchangeService, ObjectMail))
				{
					_ExchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, ObjectMail);
					try
					{
						_ExchangeService.HttpHeaders.Remove("X-AnchorMailbox");
						_ExchangeService.HttpHeaders.Add("X-AnchorMailbox", ObjectMail);
					}
					catch { }
				}
				else
				{
					_ExchangeService.ImpersonatedUserId = null;
					if (!string.Equals(ObjectMail, UserName, StringComparison.OrdinalIgnoreCase))
						return null;
				}

				ExtendedPropertyDefinition AttachpropDef = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);
				PropertySet psetFolder = new PropertySet(BasePropertySet.FirstClassProperties);
				psetFolder.Add(AttachpropDef);

				// The folder is bound with its first-class properties plus the extended property;
				// any failure above is logged and null is returned.
				inbox = Folder.Bind(_ExchangeService, WellKnownFolderName.SentItems, psetFolder);
			}
			catch (Exception ex)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ConnectExchService", ex.Message);
			}
			return inbox;
		}

	}

}
