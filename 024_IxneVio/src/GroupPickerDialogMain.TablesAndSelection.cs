/*
 * Sets up a local cache table in one of three databases, reads back the latest collection session
 * from it, opens a PowerShell runspace, and runs the group picker's search and selection controls.
 * The database is chosen from the type name of the shared Connection: OLE DB, SQL Server or
 * SQLite. TableCreate creates the table if needed, then stores the highest session index in
 * sessionIndex and the latest collection time in dateCollectionTime. The getRecords methods return
 * only rows from that newest session. The check boxes keep GroupSelectionCollection and
 * Valuestore.Type_of_Group in step, and the OK button applies the group limit, builds
 * GroupCollection from them and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ZalvaVik;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for GroupPickerDialogMain.xaml
    /// </summary>
    public partial class GroupPickerDialogMain : Window
    {
        #region Table Creation

        /// <summary>
        /// Picks the provider by testing the lowercased ToString of Connection, which includes the
        /// connection's type name. "oledbconnection" is tested first, then "sqlconnection";
        /// anything else is cast to SQLiteConnection. The mailbox cache table gets extra user
        /// columns such as names, licences, location and logon dates, and every other table gets
        /// the shorter group layout. Any exception not caught by an inner handler is logged, and
        /// the label update is then skipped.
        /// </summary>
        private void TableCreate(string tableName)
        {
            try
            {
                if (Connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection sqlConnection = (System.Data.OleDb.OleDbConnection)Connection;
                    // Open throws if the connection is already open, so ignoring the error lets an
                    // open connection be reused.
                    try
                    { sqlConnection.Open(); }
                    catch { }

                    // The fourth schema restriction is the table type, so only user tables are
                    // listed. Column 2 of each schema row holds the table name.
                    string[] restrictions = { null, null, null, "TABLE" };
                    List<string> Tables = new List<string>();
                    foreach (System.Data.DataRow schemaRow in sqlConnection.GetSchema("Tables", restrictions).Rows)
                    {
                        try { Tables.Add(schemaRow.ItemArray[2].ToString()); }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message); }
                    }

                    // The comparison is case-sensitive, so a table name that differs only in case
                    // would not be found and CREATE TABLE would run.
                    if (Tables.Contains(tableName) == false)
                    {
                        if (tableName == "Cache_UserAttributeMailbox")
                        {
                            using (OleDbCommand command = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Department] LONGTEXT, [Title] LONGTEXT, [Is Licensed] LONGTEXT, [Licenses] LONGTEXT, [Service Name] LONGTEXT, [Service Type] LONGTEXT, [Service Status] LONGTEXT, [City] LONGTEXT, [State] LONGTEXT, [Country] LONGTEXT, [Usage Location] LONGTEXT, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName), sqlConnection))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (OleDbCommand command = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName), sqlConnection))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                    }

                    // On an empty table MAX returns DBNull, the cast throws, and the error is
                    // logged. sessionIndex and dateCollectionTime then keep whatever values they
                    // had before.
                    using (OleDbCommand command1 = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), sqlConnection))
                    {
                        try
                        {
                            sessionIndex = (int)command1.ExecuteScalar();
                        }
                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message); }

                        using (OleDbCommand command2 = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), sqlConnection))
                        {
                            try
                            {
                                dateCollectionTime = (DateTime)command2.ExecuteScalar();
                            }
                            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message); }
                        }
                    }
                }
                else if (Connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (System.Data.SqlClient.SqlConnection)Connection;
                    try
                    { sqlConnection.Open(); }
                    catch { }

                    string query = string.Empty;
                    if (tableName == "Cache_UserAttributeMailbox")
                    {
                        // Both format arguments are the table name. The existence check reads it
                        // through the @tableName parameter added below, while the CREATE statement
                        // has it written in as {1}.
                        query = string.Format("If not exists (select name from sysobjects where name = @tableName) CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }
                    else
                    {
                        query = string.Format("If not exists (select name from sysobjects where name = @tableName) CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }

                    using (SqlCommand command = new SqlCommand(query, sqlConnection))
                    {
                        command.Parameters.AddWithValue("@tableName", tableName);
                        command.ExecuteNonQuery();
                    }

                    // The same MAX queries as the OLE DB branch, but with the table qualified by
                    // the dbo schema. On failure the error is silently ignored.
                    using (SqlCommand command1 = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), sqlConnection))
                    {
                        try
                        {
                            sessionIndex = (int)command1.ExecuteScalar();
                        }
                        catch { }

                        using (SqlCommand command2 = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), sqlConnection))
                        {
                            try
                            {
                                dateCollectionTime = (DateTime)command2.ExecuteScalar();
                            }
                            catch { }
                        }
                    }
                }
                else
                {
                    SQLiteConnection sqlConnection = (System.Data.SQLite.SQLiteConnection)Connection;
                    try
                    { sqlConnection.Open(); }
                    catch { }

                    string query = string.Empty;
                    if (tableName == "Cache_UserAttributeMailbox")
                    {
                        // SQLite's own IF NOT EXISTS makes the create a no-op when the table
                        // already exists, so no schema lookup is needed.
                        query = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar,  [First Name] nvarchar, [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar, [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }
                    else
                    {
                        query = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }

                    using (SQLiteCommand command = new SQLiteCommand(query, sqlConnection))
                    {
                        command.ExecuteNonQuery();
                    }

                    using (SQLiteCommand command1 = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), sqlConnection))
                    {
                        try
                        {
                            // The scalar is read through ToString and parsed. For an empty table
                            // DBNull gives an empty string, int.Parse throws, and the catch leaves
                            // sessionIndex unchanged.
                            sessionIndex = int.Parse(command1.ExecuteScalar().ToString());
                        }
                        catch { }
                    }

                    using (SQLiteCommand command2 = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), sqlConnection))
                    {
                        try
                        {
                            dateCollectionTime = DateTime.Parse(command2.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                }

                // The label is a UI element, so the update is sent to the window's Dispatcher.
                // This lets TableCreate run on a background thread.
                this.Dispatcher.Invoke(() =>
                {
                    lblDataCollectionTime.Content = dateCollectionTime.ToString();
                });
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TableCreate", ex.Message);
            }
        }
        #endregion

        #region OpenSession

        /// <summary>
        /// Returns true only when runspace.Open completed without throwing. On failure the error is
        /// logged by exception type and false is returned. The out runspace may then be null, or
        /// created but not open, because it is assigned before Open in the remote branch.
        /// </summary>
        public bool OpenRunspace(string UserName, string Password, string Url, out Runspace runspace, WSManConnectionInfo connectionInfo, string ReportID = "")
        {
            bool isOpen = false;
            runspace = null;

            try
            {
                // Copies the plain password into a SecureString one character at a time, because
                // PSCredential takes a SecureString.
                SecureString securePassword = new SecureString();
                string sPassword = Password;
                for (int s = 0; s < sPassword.Length; s++)
                { securePassword.AppendChar(sPassword[s]); }

                PSCredential creds = new PSCredential(UserName, securePassword);

                // These report IDs get a local runspace with the MSOnline module imported. Url and
                // the credentials are not used on this path.
                if (ReportID == "L1" || ReportID == "L2" || ReportID == "BU1" || ReportID == "L3" || ReportID == "L4")
                {
                    InitialSessionState initialSessionState = InitialSessionState.CreateDefault();
                    initialSessionState.ImportPSModule(new string[] { "MSOnline" });
                    runspace = RunspaceFactory.CreateRunspace(initialSessionState);
                    runspace.Open();
                    isOpen = true;
                }
                else
                {
                    // All other reports connect to Url over WS-Management with Basic
                    // authentication, using the shell URI given here. The connectionInfo argument
                    // is replaced by this new object.
                    connectionInfo = new WSManConnectionInfo(
                                                    new Uri(Url),
                                                    "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                                                    creds);
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                    // The IE proxy settings are used only when the system reports a default proxy
                    // address.
                    if (getproxy())
                    {
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    }

                    // Keeps the CA, revocation and certificate-name checks on. Up to 4 redirects
                    // are followed, and OpenTimeout and OperationTimeout are in milliseconds, so
                    // 50000 means 50 seconds.
                    connectionInfo.SkipCACheck = false;
                    connectionInfo.SkipRevocationCheck = false;
                    connectionInfo.SkipCNCheck = false;
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    connectionInfo.OpenTimeout = 50000;
                    connectionInfo.OperationTimeout = 50000;

                    runspace = RunspaceFactory.CreateRunspace(connectionInfo);

                    runspace.Open();
                    isOpen = true;
                }
            }
            catch (System.Management.Automation.Runspaces.PSSnapInException psEx)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OpenRunspace-PSSnapInException", psEx.Message);
            }
            catch (System.Management.Automation.Remoting.PSRemotingTransportException psEx1)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OpenRunspace-PSRemotingTransportException", psEx1.Message);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OpenRunspace", ex.Message);
            }

            return isOpen;
        }
        #endregion

        #region GetRecords
        /// <summary>
        /// Fills a DataTable with the rows whose Session Index equals the table's maximum, so only
        /// the most recent collection run is returned. A non-empty filterText is added after AND as
        /// raw SQL. For example, a filter of "[Alias] = 'x'" gives "... FROM t) AND [Alias] = 'x'".
        /// CommandTimeout 0 removes the time limit. The connection is closed after a successful
        /// fill, and on error an empty table is returned.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, SqlConnection sqlConnection, string filterText)
        {
            DataTable _returnValue = new DataTable();
            string filterTextSQL = string.Empty;
            try
            {
                if (filterText != "")
                { filterTextSQL = string.Format(" AND {0}", filterText); }

                SqlDataAdapter sqlAdaptar = new SqlDataAdapter(new SqlCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterTextSQL), sqlConnection) { CommandTimeout = 0 });
                sqlAdaptar.Fill(_returnValue);

                sqlConnection.Close();
                sqlAdaptar.Dispose();

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }

            return _returnValue;
        }

        /// <summary>
        /// Same latest-session query as getRecordsFromSql, run through the SQLite adapter. Errors
        /// are logged under the getRecordsFromSql label.
        /// </summary>
        private DataTable getRecordsFromSqlite(string tableName, SQLiteConnection sqlConnection, string filterText)
        {
            DataTable _returnValue = new DataTable();
            string filterTextSQL = string.Empty;
            try
            {
                if (filterText != "")
                { filterTextSQL = string.Format(" AND {0}", filterText); }

                SQLiteDataAdapter sqlAdaptar = new SQLiteDataAdapter(new SQLiteCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterTextSQL), sqlConnection) { CommandTimeout = 0 });
                sqlAdaptar.Fill(_returnValue);

                sqlConnection.Close();
                sqlAdaptar.Dispose();

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromSql", ex.Message);
            }

            return _returnValue;
        }

        /// <summary>
        /// OLE DB version of the latest-session query. Unlike the other two methods, the adapter is
        /// not disposed here.
        /// </summary>
        private DataTable getRecordsFromMdb(string tableName, OleDbConnection sqlConnection, string filterText)
        {
            DataTable _returnValue = new DataTable();
            string filterTextSQL = string.Empty;

            try
            {
                if (filterText != "")
                { filterTextSQL = string.Format(" AND {0}", filterText); }

                OleDbDataAdapter sqlAdaptar = new OleDbDataAdapter(new OleDbCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, filterTextSQL), sqlConnection) { CommandTimeout = 0 });
                sqlAdaptar.Fill(_returnValue);

                sqlConnection.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getRecordsFromMdb", ex.Message);
            }

            return _returnValue;
        }
        #endregion

        /// <summary>
        /// Returns true when the default proxy has a non-empty address. If reading the address
        /// throws, for example because no proxy address is set, the result is false.
        /// </summary>
        private bool getproxy()
        {
            bool isResult = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    isResult = true;
                }
            }
            catch (Exception)
            {
                isResult = false;
            }
            return isResult;
        }

        /// <summary>
        /// Setting DialogResult to false reports cancellation to the code that opened the dialog
        /// with ShowDialog.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Confirms the selection. It resets Valuestore.Type_of_Group, records the use-same-groups
        /// choice, applies the group limit when featurename is true, then copies the selected
        /// groups into GroupCollection. The dialog closes with DialogResult true only if the limit
        /// is not exceeded and at least one group ends up in GroupCollection. Any other exception
        /// is swallowed and the dialog stays open.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Valuestore.Type_of_Group = new Dictionary<string, string[]>();
            try
				{
				GroupCollection = new System.Collections.Generic.Dictionary<string, string[]>();
					if (chkUseUsers.IsChecked == true)
					{
						MailSuite.Support.Valuestore.UseSameGroups = true;

					}
					else
					{
						MailSuite.Support.Valuestore.UseSameGroups = false;
					}

					bool eligibleForSelection = true;
					if (featurename == true)
					{
						bool isTrial = false;
						// CheckEval updates Valuestore.gVssEvalType. An expired evaluation is
						// treated as a trial.
						CheckEval(false, "Office 365 Manager", "6.2");
						if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_EXPIRED)
						{
							isTrial = true;
						}
						else
						{
							isTrial = false;
						}

						int atConteCounter = 0;
						Dictionary<string, string[]> tempDic = new Dictionary<string, string[]>();
						foreach (KeyValuePair<string, string[]> Values in GroupSelectionCollection)
						{
							// The limit applies when running as a trial or when MgrGroupLimit is
							// non-zero. For example, with a limit of 5 and 7 selected groups, the
							// first 5 are copied and the sixth shows the message and stops the
							// loop, so nothing is replaced and the dialog stays open. A trial with
							// a limit of 0 skips every entry, which leaves tempDic empty.
							if (isTrial == true || (Valuestore.MgrGroupLimit != 0))
							{
								if (atConteCounter < Valuestore.MgrGroupLimit)
								{
									// Only the first four array elements are copied, so the group
									// type stored at index 4 by CheckBox_Checked is dropped here.
									tempDic.Add(Values.Key, new string[] { Values.Value[0], Values.Value[1], Values.Value[2], Values.Value[3] });
									atConteCounter = atConteCounter + 1;
								}
								else
								{
									if (Valuestore.MgrGroupLimit == 0)
									{
										continue;
									}
									else
									{
										eligibleForSelection = false;
										MessageBox.Show(string.Format("This {0} version allows you to manage {1} groups.", MailSuite.Support.Valuestore.gstrLicenseType, Valuestore.MgrGroupLimit), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
										break;
									}
								}
							}
							else
							{
								tempDic.Add(Values.Key, new string[] { Values.Value[0], Values.Value[1], Values.Value[2], Values.Value[3] });
							}
						}
						// GroupSelectionCollection is replaced by the limited copy only when the
						// limit was not exceeded.
						if (eligibleForSelection == true)
						{
							GroupSelectionCollection = new System.Collections.Generic.Dictionary<string, string[]>();
							GroupSelectionCollection = tempDic;
						}
					}

					if (eligibleForSelection == true)
					{
						foreach (KeyValuePair<string, string[]> groups in GroupSelectionCollection)
						{
							try
							{
								// Each entry becomes the key followed by elements 1 to 3 of its
								// array. A failure on one entry is logged and the loop moves on to
								// the next.
								GroupCollection.Add(groups.Key, new string[] { groups.Key, groups.Value[1], groups.Value[2], groups.Value[3] });
							}
							catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", ex.Message); }
						}
						// Walks the list items whose MBItem flag is set. Because of the reset at
						// the top of this method, Type_of_Group is rebuilt from these items, keyed
						// by email address.
						foreach (var itemchecked in lvwSelectedGroups.Items.Cast<ListviewCol>().Where(listcol => listcol.MBItem == true).ToList())
						{
							var alreadySelected = GroupSelectionCollection.Cast<KeyValuePair<string, string[]>>().Where(pairVal => pairVal.Key == itemchecked.MBEmailAddress);
							MailSuite.Support.Valuestore.Type_of_Group.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.GroupType, itemchecked.MBIdentity });

							// Items not already in GroupSelectionCollection are added to
							// GroupCollection as a five-element array that includes the group
							// type. They are also recorded in Type_of_Group under their display
							// name.
							if (alreadySelected.ToList().Count == 0)
							{
								GroupCollection.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBEmailAddress, itemchecked.MBIdentity, itemchecked.GroupType });

								MailSuite.Support.Valuestore.Type_of_Group.Add(itemchecked.MBName, new string[] { itemchecked.GroupType, itemchecked.MBIdentity });
							}

						}

						// With nothing collected, a message is shown and the dialog stays open for
						// another attempt.
						if (GroupCollection.Count == 0)
						{
							MessageBox.Show("Select atleast one user to proceed", "User Picker", MessageBoxButton.OK, MessageBoxImage.Exclamation);
						}

						else
						{
							DialogResult = true;
							this.Close();
						}
					}
				}

			catch (Exception)
			{

			}

		}

		/// <summary>
		/// Sets a hand cursor for the whole application while the pointer is over the item. For
		/// items with a Tag, it also shows the Image that is the grid's second child.
		/// </summary>
		private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {

            try
            {
                Mouse.OverrideCursor = Cursors.Hand;
                ListBoxItem tempItem = sender as ListBoxItem;
                if (tempItem.Tag != null)
                {
                    Grid gridControl = tempItem.Content as Grid;
                    if (gridControl.Children.Count > 1)
                    {
                        (gridControl.Children[1] as Image).Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex) { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GroupPickerDialogMain", "ListBoxItem_MouseEnter", ex.Message); }
        }

        /// <summary>
        /// Undoes the hover effect: clears the cursor override and hides the image. Hidden keeps
        /// the image's layout space, so the row does not shift.
        /// </summary>
        private void ListBoxItem_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = null;
                ListBoxItem tempItem = sender as ListBoxItem;
                if (tempItem.Tag != null)
                {
                    Grid gridControl = tempItem.Content as Grid;
                    if (gridControl.Children.Count > 1)
                    {
                        (gridControl.Children[1] as Image).Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GroupPickerDialogMain", "ListBoxItem_MouseLeave", ex.Message);
            }
        }

        /// <summary>
        /// Highlights matches instead of removing non-matches. Every item is copied into a new
        /// ListviewCol with MBColor "Yes" when its name or email address contains the search text
        /// (ignoring case), and "No" otherwise. The list is then re-sorted by name and set as
        /// ItemsSource. For example, "fin" marks "Finance Team" as "Yes". An empty search clears
        /// all highlights and still shows "No object found".
        /// </summary>
        private void btnSearchGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool anyRecordFound = false;
                List<ListviewCol> filterdList = new List<ListviewCol>();
                string strfilterText = txtFindGroup.Text.Trim();
                foreach (ListviewCol item in lvwSelectedGroups.Items)
                {
                    try
                    {
                        if (strfilterText != "")
                        {

                            if (item.MBName.ToLower().Contains(strfilterText.ToLower()))
                            {
                                // The copy sets Tag to the email address. CheckBox_Checked and
                                // CheckBox_Unchecked find rows by this value.
                                ListviewCol newitem = new ListviewCol() { Tag = item.MBEmailAddress, MBItem = item.MBItem, MBName = item.MBName, MBEmailAddress = item.MBEmailAddress, MBDistingName = item.MBDistingName, MBAlias = item.MBAlias, MBIdentity = item.MBIdentity, MBType = item.MBType, MBColor = "Yes", GroupType = item.GroupType };
                                filterdList.Add(newitem);
                                anyRecordFound = true;
                            }
                            else if (item.MBEmailAddress.ToLower().Contains(strfilterText.ToLower()))
                            {
                                ListviewCol newitem = new ListviewCol() { Tag = item.MBEmailAddress, MBItem = item.MBItem, MBName = item.MBName, MBEmailAddress = item.MBEmailAddress, MBDistingName = item.MBDistingName, MBAlias = item.MBAlias, MBIdentity = item.MBIdentity, MBType = item.MBType, MBColor = "Yes", GroupType = item.GroupType };
                                filterdList.Add(newitem);
                                anyRecordFound = true;
                            }
                            else
                            {
                                ListviewCol newitem = new ListviewCol() { Tag = item.MBEmailAddress, MBItem = item.MBItem, MBName = item.MBName, MBEmailAddress = item.MBEmailAddress, MBDistingName = item.MBDistingName, MBAlias = item.MBAlias, MBIdentity = item.MBIdentity, MBType = item.MBType, MBColor = "No", GroupType = item.GroupType };
                                filterdList.Add(newitem);
                            }


                        }
                        else
                        {
                            ListviewCol newitem = new ListviewCol() { Tag = item.MBEmailAddress, MBItem = item.MBItem, MBName = item.MBName, MBEmailAddress = item.MBEmailAddress, MBDistingName = item.MBDistingName, MBAlias = item.MBAlias, MBIdentity = item.MBIdentity, MBType = item.MBType, MBColor = "No", GroupType = item.GroupType };
                            filterdList.Add(newitem);
                        }
                    }
                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchGroups_Click", ex.Message); }

                }
                lvwSelectedGroups.ItemsSource = filterdList.OrderBy(Name => Name.MBName);


                if (!anyRecordFound)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchGroups_Click", ex.Message); }
        }

        /// <summary>
        /// Finds the rows whose Tag matches the check box's Tag and adds each one to
        /// GroupSelectionCollection. The key is the email address, and the array holds name,
        /// distinguished name, alias, identity and group type. Dictionary.Add throws if that
        /// address is already a key. Type_of_Group is added to only when the address is missing.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            lblProgress.Visibility = Visibility.Visible;
            CheckBox cb = sender as CheckBox;
            string Tagval = cb.Tag.ToString();
            var itemschecked = lvwSelectedGroups.Items.Cast<ListviewCol>().Where(listcol => listcol.Tag.ToString() == Tagval);
            if (itemschecked.ToList().Count > 0)
            {
                foreach (ListviewCol itemchecked in itemschecked.ToList())
                {

                    GroupSelectionCollection.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity, itemchecked.GroupType });
                    if (!Valuestore.Type_of_Group.ContainsKey(itemchecked.MBEmailAddress))
                    {
                        Valuestore.Type_of_Group.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.GroupType, itemchecked.MBIdentity });
                    }
                }
            }

            // When every row is selected, Select All is ticked with its Checked handler detached.
            // This stops the tick from starting the select-all logic again.
            if (lvwSelectedGroups.Items.Count == GroupSelectionCollection.ToList().Count)
            {
                ChkSelectAll.Checked -= new RoutedEventHandler(ChkSelectAll_Checked);
                ChkSelectAll.IsChecked = true;
                ChkSelectAll.Checked += new RoutedEventHandler(ChkSelectAll_Checked);
            }
            lblProgress.Content = string.Format("{0} group(s) selected.", GroupSelectionCollection.Count);
        }

        /// <summary>
        /// Removes the matching rows from both dictionaries. Remove on a missing key simply returns
        /// false.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            lblProgress.Visibility = Visibility.Visible;
            CheckBox cb = sender as CheckBox;
            string Tagval = cb.Tag.ToString();
            var itemschecked = lvwSelectedGroups.Items.Cast<ListviewCol>().Where(listcol => listcol.Tag.ToString() == Tagval);
            if (itemschecked.ToList().Count > 0)
            {
                foreach (ListviewCol itemchecked in itemschecked.ToList())
                {
                    GroupSelectionCollection.Remove(itemchecked.MBEmailAddress);
                    Valuestore.Type_of_Group.Remove(itemchecked.MBEmailAddress);
                }
            }

            // Once the selection count no longer equals the row count, Select All is unticked with
            // its Unchecked handler detached, so the other rows stay selected.
            if (lvwSelectedGroups.Items.Count != GroupSelectionCollection.ToList().Count)
            {
                ChkSelectAll.Unchecked -= new RoutedEventHandler(ChkSelectAll_Unchecked);
                ChkSelectAll.IsChecked = false;
                ChkSelectAll.Unchecked += new RoutedEventHandler(ChkSelectAll_Unchecked);
            }
            lblProgress.Content = string.Format("{0} group(s) selected.", GroupSelectionCollection.Count);
        }

    }
}
