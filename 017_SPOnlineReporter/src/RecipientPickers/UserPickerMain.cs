/*
 * Loads Exchange Online recipients into a picker window and caches them in a database table
 * through whichever provider the shared connection object aur turns out to be: SQL Server bulk
 * copy, or row-by-row parameterized inserts for OLE DB and SQLite. GetGroupUsers fetches
 * distribution group members and GetMobileDevicesUsers fetches the owners of mobile devices. After
 * writing, each reloads aus from the table named by owp0eZ and records the refresh time in kqIef
 * and the MYQIOZ label. LoadOutlookUsers and DtToCollection then build the visible list from aus.
 * The loaders run in BackgroundWorker DoWork handlers and touch controls only through
 * Dispatcher.Invoke. Both completion handlers call Cancel_BTN_Click. GetUsersFromGroups reads one
 * user's cached group rows through a connection built from an XML settings file.
 */
using Microsoft.Online.SharePoint.TenantAdministration;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.WindowsManagement;
using ListviewCol = IxneVio.ListviewCol;
namespace SPOnlineReporter.RecipientPickers
{
    public partial class UserPickerMain : Window
    {
        /// <summary>
        /// Runs Get-DistributionGroupMember for one group on an already opened remote runspace and
        /// turns each member into a row. It appends the rows to the table named by owp0eZ, then
        /// replaces aus with that table's full contents. Any exception is logged under the label
        /// WriteGroupUserstoDB and is not rethrown, so callers cannot tell a failed run from an
        /// empty group.
        /// </summary>
        private void GetGroupUsers(string IdentityName, string ObjectType, WSManConnectionInfo connectionInfo, Runspace powerShellRunSpace)
        {
            try
            {
                // MHpLPZ is saved before GetSessionIndex runs and written back afterwards, so
                // whatever GetSessionIndex leaves in MHpLPZ is discarded. Every row below is
                // stamped with the saved value plus one; a saved 4, for example, gives Session
                // Index 5.
                int sessionIndex = MHpLPZ;
                GetSessionIndex();
                MHpLPZ = sessionIndex;

                // One timestamp is taken for the whole batch, so every row from this call gets the
                // same Current Date, and kqIef is later set to that same instant.
                DateTime currentDate = DateTime.Now;

                // Columns added by name alone are string columns, so dates and the session index
                // are stored here as text. The column order matters: the SQL Server bulk copy
                // below maps columns by position, so the destination table must list its columns
                // in this same order.
                DataTable dt = new DataTable();
                dt.Columns.Add("Display Name");
                dt.Columns.Add("E-mail Address");
                dt.Columns.Add("Distinguished Name");
                dt.Columns.Add("Alias");
                dt.Columns.Add("Identity");
                dt.Columns.Add("ObjectType");
                dt.Columns.Add("Recipient Type");
                dt.Columns.Add("Created Date");
                dt.Columns.Add("Modified Date");
                dt.Columns.Add("Session Index");
                dt.Columns.Add("Current Date");
                dt.Columns.Add("Context Login");

                try
                {
                    // The command is bound to the caller's runspace, so it runs in the remote
                    // Exchange session rather than locally. The caller owns that runspace and must
                    // have opened it.
                    PowerShell psCommand = PowerShell.Create().AddCommand("Get-DistributionGroupMember");
                    _ = psCommand.AddParameter("-Identity", IdentityName);
                    // Without an unlimited result size the cmdlet returns only its default page of
                    // members, and large groups would be cut short in the cache.
                    _ = psCommand.AddParameter("-ResultSize", "unlimited");
                    psCommand.Runspace = powerShellRunSpace;

                    System.Collections.ObjectModel.Collection<PSObject> outPut = psCommand.Invoke();

                    // An empty group leaves dt with no rows, so nothing is written, aus is left as
                    // it was, and the refresh time is not updated.
                    if (outPut != null && outPut.Count > 0)
                    {
                        foreach (PSObject item in outPut)
                        {
                            DataRow dr = dt.NewRow();

                            // A missing or null property throws a NullReferenceException here. The
                            // catch below then ends the whole member loop, but rows added before
                            // the failure stay in dt and are still written.
                            dr["Display Name"] = item.Properties["DisplayName"].Value.ToString();

                            // When the primary SMTP address comes back as an empty string,
                            // WindowsLiveId is used for the E-mail Address column instead. A null
                            // value throws before the check and is handled by the catch.
                            string primaryEmailAddress = item.Properties["primarysmtpaddress"].Value.ToString();
                            if (!string.IsNullOrEmpty(primaryEmailAddress))
                                dr["E-mail Address"] = primaryEmailAddress;
                            else
                                dr["E-mail Address"] = item.Properties["WindowsLiveId"].Value.ToString();

                            dr["Distinguished Name"] = item.Properties["DistinguishedName"].Value.ToString();
                            dr["Alias"] = item.Properties["Alias"].Value.ToString();
                            dr["Identity"] = item.Properties["Identity"].Value.ToString();
                            // The group identity passed in, not the member's own type, goes into
                            // the ObjectType column. Each cached row therefore records which group
                            // it was read from.
                            dr["ObjectType"] = IdentityName;
                            dr["Recipient Type"] = "";
                            // The WhenCreated and WhenChanged values are converted using the
                            // current culture, so a string value is parsed in the machine's date
                            // format.
                            dr["Created Date"] = Convert.ToDateTime(item.Properties["WhenCreated"].Value, System.Globalization.CultureInfo.CurrentCulture);
                            dr["Modified Date"] = Convert.ToDateTime(item.Properties["WhenChanged"].Value, System.Globalization.CultureInfo.CurrentCulture);
                            dr["Session Index"] = MHpLPZ + 1;
                            // The batch time is formatted with the invariant culture as
                            // month/day/year and 24-hour time, so the text handed to GetDbValue
                            // does not change with the machine's regional settings.
                            dr["Current Date"] = GetDbValue(currentDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                            dr["Context Login"] = Environment.UserDomainName + @"\" + Environment.UserName;
                            dt.Rows.Add(dr);
                            dt.AcceptChanges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "WriteGroupUserstoDB", ex.Message);
                }

                // Only a non-empty batch touches the database. This keeps an empty result from
                // reloading aus or moving the refresh time.
                if (dt.Rows.Count > 0)
                {
                    // The provider is chosen from the connection's type name as returned by
                    // ToString. For example, System.Data.SqlClient.SqlConnection lowercased
                    // contains sqlconnection, while System.Data.SQLite.SQLiteConnection does not,
                    // because of the i between l and t. Any other type falls through to the SQLite
                    // cast. A null aur throws right here, and the outer catch logs it.
                    if (aur.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection objSqlConnection = (SqlConnection)aur;
                        try
                        {
                            // Open throws if the connection is already open. The empty catch lets
                            // an open connection be reused, and a connection that truly cannot
                            // open fails at the bulk copy instead.
                            objSqlConnection.Open();
                        }
                        catch { }
                        // Because no column mappings are set, SqlBulkCopy maps source columns to
                        // destination columns by position. Reordering the dt columns above would
                        // therefore put values in the wrong destination columns.
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(objSqlConnection))
                        {
                            // Rows go to the server in batches of 100. A timeout of 0 removes the
                            // time limit, so a large group is not cut off partway through the
                            // copy.
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;
                            // The destination is whatever owp0eZ holds when this runs.
                            // GetMobileDevicesUsers sets it to Cache_MobileDevices, so the value
                            // depends on which loader ran last.
                            bulkCopy.DestinationTableName = owp0eZ;
                            bulkCopy.WriteToServer(dt);
                        }

                        // Reloads aus from the whole cache table, not just this batch, passing an
                        // empty filter. GetUsersFromGroups uses the same reader with a user
                        // identity as the filter.
                        aus = GetUsers(string.Format("[dbo].[{0}]", owp0eZ), objSqlConnection, "");
                    }
                    else if (aur.ToString().ToLower().Contains("oledbconnection"))
                    {
                        // The OLE DB path builds one INSERT per row. A failure on one row is
                        // logged and the loop moves on to the next, so a bad row does not stop the
                        // rest.
                        OleDbConnection objOleDbConnection = (OleDbConnection)aur;
                        try
                        {
                            objOleDbConnection.Open();
                        }
                        catch { }

                        foreach (DataRow dataRow in dt.Rows)
                        {
                            try
                            {
                                // The column list is rebuilt for every row, with each name wrapped
                                // in brackets so names containing spaces, such as Display Name,
                                // are valid identifiers.
                                StringBuilder insertCmdParams = new StringBuilder();
                                insertCmdParams.Append(string.Format("INSERT INTO [{0}] ", owp0eZ));
                                insertCmdParams.Append("(");

                                foreach (DataColumn dataColumn in dt.Columns)
                                {
                                    try
                                    {
                                        insertCmdParams.Append(string.Format("[{0}], ", dataColumn.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                // Removing one character at Length-2 drops the comma of the
                                // trailing comma-and-space and keeps the space. For example, [A],
                                // [B], becomes [A], [B] and then [A], [B] ) once the parenthesis
                                // is appended.
                                insertCmdParams.Remove(insertCmdParams.Length - 2, 1);
                                insertCmdParams.Append(")");
                                insertCmdParams.Append(" VALUES (");
                                // The command borrows the shared connection and does not close it.
                                // The connection stays open for the reload that follows.
                                OleDbCommand olecmd = new OleDbCommand();
                                olecmd.Connection = objOleDbConnection;
                                foreach (DataColumn dataColumn in dt.Columns)
                                {
                                    string dataValue = dataRow[dataColumn.ColumnName].ToString();
                                    // OLE DB placeholders are positional question marks. The
                                    // parameter names are ignored, so values must be added in
                                    // exactly the same column order as the list above.
                                    insertCmdParams.Append("?, ");
                                    // Empty strings are written as database NULL rather than as
                                    // empty text. For example, the Recipient Type column, always
                                    // set to an empty string, is stored as NULL.
                                    olecmd.Parameters.AddWithValue("?", dataValue == "" ? (object)DBNull.Value : dataValue);
                                }
                                // Trims the trailing separator from the placeholder list the same
                                // way as for the column list, leaving ?, ? ) for two columns.
                                insertCmdParams.Remove(insertCmdParams.Length - 2, 1);
                                string insertCommand = insertCmdParams.Append(")").ToString();
                                // If owp0eZ or a column name already carries its own brackets,
                                // wrapping it again yields doubled brackets. These replacements
                                // collapse them, so a table value of [T] becomes [T] rather than
                                // [[T]]. A name that really contains [[ or ]] would be altered
                                // too.
                                if (insertCommand.ToLower().Contains("[["))
                                    insertCommand = insertCommand.Replace("[[", "[");
                                if (insertCommand.ToLower().Contains("]]"))
                                    insertCommand = insertCommand.Replace("]]", "]");

                                // Only the SQL text and parameters change per row. The row is sent
                                // with ExecuteNonQuery, and the row count it returns is not
                                // checked.
                                olecmd.CommandText = insertCommand;
                                olecmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                        aus = GetUsersInOLE(owp0eZ, objOleDbConnection, "");
                    }
                    else
                    {
                        // An unrecognised connection type also lands here, and the cast then
                        // throws InvalidCastException, which the outer catch logs. The SQLite
                        // inserts mirror the OLE DB ones but use named parameters.
                        SQLiteConnection objSQLiteConnection = (SQLiteConnection)aur;
                        try
                        {
                            objSQLiteConnection.Open();
                        }
                        catch { }
                        foreach (DataRow dataRow in dt.Rows)
                        {
                            try
                            {
                                StringBuilder insertCmdParams = new StringBuilder();
                                insertCmdParams.Append(string.Format("INSERT INTO [{0}] ", owp0eZ));
                                insertCmdParams.Append("(");

                                foreach (DataColumn dataColumn in dt.Columns)
                                {
                                    try
                                    {
                                        insertCmdParams.Append(string.Format("[{0}], ", dataColumn.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                insertCmdParams.Remove(insertCmdParams.Length - 2, 1);
                                insertCmdParams.Append(")");
                                insertCmdParams.Append(" VALUES (");
                                SQLiteCommand olecmd = new SQLiteCommand();
                                olecmd.Connection = objSQLiteConnection;
                                foreach (DataColumn dataColumn in dt.Columns)
                                {
                                    string dataValue = dataRow[dataColumn.ColumnName].ToString();
                                    // Parameter names come from the column ordinal, giving @p0
                                    // through @p11 for the twelve columns. Each placeholder in the
                                    // VALUES list therefore matches its parameter by name rather
                                    // than by position.
                                    string paramName = "@p" + dataColumn.Ordinal;
                                    insertCmdParams.Append(paramName + ", ");
                                    // As in the OLE DB branch, an empty string is stored as NULL.
                                    olecmd.Parameters.AddWithValue(paramName, dataValue == "" ? (object)DBNull.Value : dataValue);
                                }
                                insertCmdParams.Remove(insertCmdParams.Length - 2, 1);
                                string insertCommand = insertCmdParams.Append(")").ToString();
                                if (insertCommand.ToLower().Contains("[["))
                                    insertCommand = insertCommand.Replace("[[", "[");
                                if (insertCommand.ToLower().Contains("]]"))
                                    insertCommand = insertCommand.Replace("]]", "]");

                                olecmd.CommandText = insertCommand;
                                olecmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }

                        // The SQLite and OLE DB readers take the table name without a schema,
                        // while the SQL Server reader gets a [dbo]-qualified name.
                        aus = GetUsersInSQLite(owp0eZ, objSQLiteConnection, "");
                    }

                    // kqIef is set on the worker thread before the UI update reads it, so the
                    // label shows this batch's start time.
                    kqIef = currentDate;
                    // WPF controls may only be changed on the window's thread. Dispatcher.Invoke
                    // runs the update there and blocks the worker until it finishes.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        MYQIOZ.Content = kqIef.ToString();
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "WriteGroupUserstoDB", ex.Message);
            }
        }

        /// <summary>
        /// Reads cached group-member rows for one user identity from the Cache_GroupUsers table
        /// into DtResult. On any failure the error is logged and DtResult keeps whatever the caller
        /// passed in.
        /// </summary>
        private void GetUsersFromGroups(string UserIdentity, ref DataTable DtResult)
        {
            try
            {
                // The settings file path is built from the log folder returned by
                // GetInventory.getLogFOlder, a settings subfolder and ServerSettings.XML.
                string LogFolder = GetInventory.getLogFOlder();
                string File = string.Format(@"{0}\{1}\{2}.XML", LogFolder, "Fabrikam Office 365 Management Suite Settings", "ServerSettings");
                string SQLServerName = string.Empty;

                DatabaseSettings db_settings = new DatabaseSettings();

                string SqlUserName = string.Empty;
                string SqlPassword = string.Empty;
                short DatabaseMode = 0;
                short encrypto_decrypto_mode = 0;

                // The settings reader returns the connection object itself and fills the ref
                // arguments, which are not used afterwards. The tenant name from the shared value
                // store selects the settings, and only the returned object's type decides which
                // reader runs.
                object objconn = db_settings.GetSqlServerSettingsFromXML(File, ref DatabaseMode, ref SQLServerName, ref SqlUserName, ref SqlPassword, ref encrypto_decrypto_mode, MailSuite.Support.Valuestore.TenantName);
                // Uses the same type-name test as the writers: a SQL Server connection contains
                // sqlconnection, and a SQLite connection does not.
                if (objconn.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection objSqlConnection = (SqlConnection)objconn;
                    // The third argument narrows the rows to the given user identity, unlike the
                    // empty filter the loaders pass when they reload everything.
                    DtResult = GetUsers("[dbo].[Cache_GroupUsers]", objSqlConnection, UserIdentity);
                }
                else if (objconn.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection objOleDbConnection = (OleDbConnection)objconn;
                    DtResult = GetUsersInOLE("[Cache_GroupUsers]", objOleDbConnection, UserIdentity);
                }
                else
                {
                    SQLiteConnection objSQLiteConnection = (SQLiteConnection)objconn;
                    DtResult = GetUsersInSQLite("[Cache_GroupUsers]", objSQLiteConnection, UserIdentity);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "GetUsersFromGroups", ex.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, which is why LoadOutlookUsers makes every control change
        /// through the Dispatcher.
        /// </summary>
        private void bwUserLoader_DoWork(object sender, DoWorkEventArgs e)
        {
            LoadOutlookUsers();
        }

        private void bwUserLoader_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// BackgroundWorker raises this on the thread that started the worker, so Cancel_BTN_Click
        /// can touch the window directly.
        /// </summary>
        private void bwUserLoader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Cancel_BTN_Click();
        }

        /// <summary>
        /// Fills the picker from aus and fetches mobile-device owners from Exchange first when aus
        /// is empty. If aus already has rows and no refresh has happened yet, it asks whether to
        /// use the local copy. Errors are logged under GenerateUsersForMobileDevices() and are not
        /// rethrown.
        /// </summary>
        private void LoadOutlookUsers()
        {
            try
            {
                // Only an empty aus triggers a live fetch. Once aus is filled, later calls reuse
                // it unless the user declines the local copy.
                if (aus.Rows.Count == 0)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ZGlIo.Visibility = Visibility.Collapsed;
                        avo.Visibility = Visibility.Visible;
                        avo.IsIndeterminate = true;
                        avp.Visibility = Visibility.Visible;
                        avp.Content = "Loading mobile device access...";
                    }));

                    // The password is copied one character at a time into a SecureString because
                    // PSCredential takes its password in that form.
                    SecureString secstr = new SecureString();
                    foreach (char c in Password)  //convert to secure string  
                        secstr.AppendChar(c);

                    PSCredential cred = new PSCredential(UserName, secstr);
                    // This connection info is passed along, but GetMobileDevicesUsers builds and
                    // configures its own, so changes made here have no effect on the session it
                    // opens.
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);

                    string objuri = "https://outlook.office365.com/powershell-liveid/";

                    // On success this reloads aus from the Cache_MobileDevices table. On failure
                    // it leaves aus unchanged, so the checks below may find it still empty.
                    GetMobileDevicesUsers(UserName, Password, objuri, connectionInfo);

                    // Setting the flag after a fetch stops the prompt below, since freshly fetched
                    // data needs no confirmation.
                    RefreshMobileDeviceUsers = true;
                }

                // The question is asked at most once: answering Yes sets the flag, and answering
                // No leads to a fetch that sets it.
                if (!RefreshMobileDeviceUsers)
                {
                    MessageBoxResult refreshuserpick = MessageBox.Show("Do you want to load users from local database?", "Mobile Device Access", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (refreshuserpick == MessageBoxResult.No)
                    {
                        // Clearing aus makes the recursive call take the fetch branch above. That
                        // inner call then sets the flag, so it does not ask again, and builds the
                        // list from the new data.
                        aus.Clear();
                        LoadOutlookUsers();
                    }
                    else
                    {
                        RefreshMobileDeviceUsers = true;
                    }
                }

                if (aus.Rows.Count > 0)
                {
                    EachListItem eachItem = new EachListItem();
                    eachItem.Backup = this;
                    eachItem.Listviewcollection = new List<ListviewCol>();
                    List<string> tempitemid = new List<string>();
                    // The first three columns are read by position as display name, e-mail address
                    // and distinguished name. The reader that fills aus must return them in that
                    // order.
                    foreach (DataRow dr in aus.Rows)
                    {
                        try
                        {

                            AssignListItem assignitem = new AssignListItem();
                            assignitem.item = eachItem;

                            assignitem.lstItem = false;
                            // Alias, identity and account type are left blank for this list, and
                            // lstColor is fixed to No, whatever the cache holds.
                            assignitem.lstName = dr[0].ToString();
                            assignitem.lstEmailAddr = dr[1].ToString();
                            assignitem.lstDistName = dr[2].ToString();
                            assignitem.lstAlias = "";
                            assignitem.lstIdentity = "";
                            assignitem.lstAccountType = "";
                            assignitem.lstColor = "No";
                            // Rows are de-duplicated by e-mail address, and the first one wins. A
                            // user with two mobile devices gets two cache rows with the same
                            // principal name but only one list entry.
                            if (!tempitemid.Contains(assignitem.lstEmailAddr))
                            {
                                tempitemid.Add(assignitem.lstEmailAddr);
                                // Each item is assigned on the UI thread, one synchronous
                                // Dispatcher call per unique address, before the collected list is
                                // handed over below.
                                this.Dispatcher.Invoke(new Action(assignitem.AssignAction));
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
                        }
                    }

                    // Publishes the collection gathered in eachItem to the window once all rows
                    // have been processed.
                    this.Dispatcher.Invoke(new Action(eachItem.AssignListviewcollection));

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        ff2ZC.IsEnabled = true;
                        NmbxF.IsEnabled = true;
                        k3hrq.Visibility = Visibility.Visible;
                        ZGlIo.Visibility = Visibility.Visible;
                        avo.Visibility = Visibility.Hidden;
                        // The selected count comes from UserCollection and the found count from
                        // FptNH.Items.Count, so both reflect the window's state after the list has
                        // been assigned.
                        ZGlIo.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        k3hrq.Content = FptNH.Items.Count + " user(s) found.";
                    }));
                }
                else
                {
                    // When no rows are available, only avm is shown. The progress controls made
                    // visible earlier are left as they are.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        avm.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
            }
        }

        /// <summary>
        /// Opens its own remote Exchange session, lists every mobile device, and looks up each
        /// device's user with Get-User. It writes one row per returned user to the
        /// Cache_MobileDevices table and reloads aus from it. Unlike GetGroupUsers, it updates the
        /// refresh time even when no rows come back.
        /// </summary>
        private void GetMobileDevicesUsers(string userName, string userPwd, string uri, WSManConnectionInfo connectionInfo)
        {
            try
            {
                DateTime currentDate = DateTime.Now;

                // Setting the shared owp0eZ here redirects every later write that reads it,
                // including GetGroupUsers, to Cache_MobileDevices until something else changes it.
                owp0eZ = "Cache_MobileDevices";

                // This table has nine columns, fewer than the group cache, so the bulk copy below
                // needs a destination whose first nine columns match this order.
                DataTable dt = new DataTable();
                dt.Columns.Add("Display Name");
                dt.Columns.Add("E-mail Address");
                dt.Columns.Add("Distinguished Name");
                dt.Columns.Add("Alias");
                dt.Columns.Add("Identity");
                dt.Columns.Add("ObjectType");
                dt.Columns.Add("Session Index");
                dt.Columns.Add("Current Date");
                dt.Columns.Add("Context Login");

                try
                {
                    // The credential is rebuilt from the plain user name and password, so the
                    // caller's connectionInfo argument is never used.
                    SecureString secstr = new SecureString();

                    foreach (char c in userPwd)  //convert to secure string  
                        secstr.AppendChar(c);

                    PSCredential cred = new PSCredential(userName, secstr);
                    // Replaces the argument with a fresh connection to the Exchange Online
                    // PowerShell endpoint, then sets Basic authentication and the options below on
                    // it.
                    connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    // Only on the platform check in IsWindows10 are proxy settings taken from the
                    // Internet Explorer configuration; elsewhere the default proxy handling
                    // applies.
                    if (IsWindows10())
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    connectionInfo.SkipRevocationCheck = true;
                    // Up to four server redirections are followed while the session is set up.
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    // Both timeouts are in milliseconds, so 50000 gives 50 seconds to open the
                    // session and 50 seconds for each operation.
                    connectionInfo.OpenTimeout = 50000;
                    connectionInfo.OperationTimeout = 50000;

                    //Create a new PowerShell session...
                    Runspace powerShellRunSpace = RunspaceFactory.CreateRunspace(connectionInfo);
                    // Declared outside the try so the finally block can dispose it even when
                    // opening the runspace fails before it is created.
                    PowerShell invokePowerShell = null;

                    try
                    {
                        powerShellRunSpace.Open();
                        invokePowerShell = PowerShell.Create();
                        invokePowerShell.Commands =
                            new PSCommand()
                            .AddCommand("Get-MobileDevice")
                            .AddParameter("-ResultSize", "unlimited");

                        invokePowerShell.Runspace = powerShellRunSpace;
                        // The unlimited result size returns every device in the tenant, and each
                        // one costs a Get-User round trip below, so the run time grows with the
                        // device count.
                        System.Collections.ObjectModel.Collection<PSObject> pSObjectCollection = invokePowerShell.Invoke();

                        if (pSObjectCollection.Count > 0)
                        {
                            foreach (PSObject item in pSObjectCollection)
                            {
                                // The device's display name is used as the Get-User identity, so
                                // the lookup matches by name rather than by a unique key.
                                string dispName = item.Properties["UserDisplayName"].Value.ToString();
                                // A separate pipeline on the same open runspace is used for each
                                // lookup, so no second session is opened per device.
                                Command command = new Command("Get-User");
                                command.Parameters.Add("Identity", dispName);

                                Pipeline pipeline = powerShellRunSpace.CreatePipeline();
                                pipeline.Commands.Add(command);

                                // A display name that matches several users returns several
                                // objects, and each becomes its own row. A failed lookup throws to
                                // the catches below, which end the device loop, though rows
                                // already added are kept.
                                var result = pipeline.Invoke();
                                if (result.Count > 0)
                                {
                                    foreach (var userObj in result)
                                    {
                                        DataRow dr = dt.NewRow();
                                        dr["Display Name"] = userObj.Properties["DisplayName"].Value.ToString();
                                        // The user principal name, not a primary SMTP address,
                                        // fills the E-mail Address column. LoadOutlookUsers
                                        // de-duplicates on this value.
                                        dr["E-mail Address"] = userObj.Properties["UserPrincipalName"].Value.ToString();
                                        dr["Distinguished Name"] = userObj.Properties["DistinguishedName"].Value.ToString();
                                        dr["Alias"] = "";
                                        dr["Identity"] = userObj.Properties["Identity"].Value.ToString();
                                        dr["ObjectType"] = "";
                                        // Uses MHpLPZ plus one without refreshing it first, unlike
                                        // GetGroupUsers.
                                        dr["Session Index"] = MHpLPZ + 1;
                                        dr["Current Date"] = GetDbValue(currentDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                        dr["Context Login"] = Environment.UserDomainName + @"\" + Environment.UserName;
                                        dt.Rows.Add(dr);
                                        dt.AcceptChanges();
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                    {
                        // Failures to reach or authenticate to the remote endpoint arrive as this
                        // exception type and are logged under their own label, separate from other
                        // errors.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "GetMobileDevicesUsers - PSRemotingTransportException ", ex.Message);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "GetMobileDevicesUsers - RunSpaceOpen", ex.Message);
                    }
                    finally
                    {
                        // The runspace is local to this call, so it is always closed and disposed.
                        if (powerShellRunSpace != null)
                        {
                            powerShellRunSpace.Close();
                            powerShellRunSpace.Dispose();
                            powerShellRunSpace = null;
                        }
                        if (invokePowerShell != null)
                            invokePowerShell.Dispose();
                        invokePowerShell = null;
                    }
                    // Runs after the finally block, so the remote session is already closed by the
                    // time anything is written to the database.
                    if (dt.Rows.Count > 0)
                    {
                        // Same provider test and the same write-then-reload sequence as in
                        // GetGroupUsers, but against Cache_MobileDevices.
                        if (aur.ToString().ToLower().Contains("sqlconnection"))
                        {
                            SqlConnection objSqlConnection = (SqlConnection)aur;
                            try
                            {
                                objSqlConnection.Open();
                            }
                            catch { }
                            // As in the group path, columns are mapped by position, and batches of
                            // 100 are sent with no time limit.
                            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(objSqlConnection))
                            {
                                bulkCopy.BatchSize = 100;
                                bulkCopy.BulkCopyTimeout = 0;
                                bulkCopy.DestinationTableName = owp0eZ;
                                bulkCopy.WriteToServer(dt);
                            }

                            // aus ends up holding every row in Cache_MobileDevices, including rows
                            // from earlier runs, not just this batch.
                            aus = GetUsers(string.Format("[dbo].[{0}]", owp0eZ), objSqlConnection, "");
                        }
                        else if (aur.ToString().ToLower().Contains("oledbconnection"))
                        {
                            OleDbConnection objOleDbConnection = (OleDbConnection)aur;
                            try
                            {
                                objOleDbConnection.Open();
                            }
                            catch { }

                            // One INSERT per row with positional placeholders. A failing row is
                            // logged and the remaining rows are still attempted.
                            foreach (DataRow dataRow in dt.Rows)
                            {
                                try
                                {
                                    StringBuilder insertCmdParams = new StringBuilder();
                                    insertCmdParams.Append(string.Format("INSERT INTO [{0}] ", owp0eZ));
                                    insertCmdParams.Append("(");

                                    foreach (DataColumn dataColumn in dt.Columns)
                                    {
                                        try
                                        {
                                            insertCmdParams.Append(string.Format("[{0}], ", dataColumn.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }
                                    // Drops the last comma while keeping the space, exactly as in
                                    // the group path, before the list is closed.
                                    insertCmdParams.Remove(insertCmdParams.Length - 2, 1);
                                    insertCmdParams.Append(")");
                                    insertCmdParams.Append(" VALUES (");
                                    OleDbCommand olecmd = new OleDbCommand();
                                    olecmd.Connection = objOleDbConnection;
                                    foreach (DataColumn dataColumn in dt.Columns)
                                    {
                                        string dataValue = dataRow[dataColumn.ColumnName].ToString();
                                        insertCmdParams.Append("?, ");
                                        // The question-mark parameters bind by order, so they must
                                        // follow the column order used in the column list above.
                                        olecmd.Parameters.AddWithValue("?", dataValue == "" ? (object)DBNull.Value : dataValue);
                                    }
                                    insertCmdParams.Remove(insertCmdParams.Length - 2, 1);
                                    string insertCommand = insertCmdParams.Append(")").ToString();
                                    if (insertCommand.ToLower().Contains("[["))
                                        insertCommand = insertCommand.Replace("[[", "[");
                                    if (insertCommand.ToLower().Contains("]]"))
                                        insertCommand = insertCommand.Replace("]]", "]");

                                    olecmd.CommandText = insertCommand;
                                    olecmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }
                            // Reloads aus through the OLE DB reader without a schema prefix.
                            aus = GetUsersInOLE(owp0eZ, objOleDbConnection, "");
                        }
                        else
                        {
                            // A connection of any other type also reaches this cast and throws.
                            // That exception is absorbed silently by the empty catch further down
                            // and is not logged.
                            SQLiteConnection objSQLiteConnection = (SQLiteConnection)aur;
                            try
                            {
                                objSQLiteConnection.Open();
                            }
                            catch { }
                            foreach (DataRow dataRow in dt.Rows)
                            {
                                try
                                {
                                    StringBuilder insertCmdParams = new StringBuilder();
                                    insertCmdParams.Append(string.Format("INSERT INTO [{0}] ", owp0eZ));
                                    insertCmdParams.Append("(");

                                    foreach (DataColumn dataColumn in dt.Columns)
                                    {
                                        try
                                        {
                                            insertCmdParams.Append(string.Format("[{0}], ", dataColumn.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }
                                    insertCmdParams.Remove(insertCmdParams.Length - 2, 1);
                                    insertCmdParams.Append(")");
                                    insertCmdParams.Append(" VALUES (");
                                    SQLiteCommand olecmd = new SQLiteCommand();
                                    olecmd.Connection = objSQLiteConnection;
                                    foreach (DataColumn dataColumn in dt.Columns)
                                    {
                                        string dataValue = dataRow[dataColumn.ColumnName].ToString();
                                        // The ordinals here run @p0 to @p8 for the nine columns of
                                        // this table.
                                        string paramName = "@p" + dataColumn.Ordinal;
                                        insertCmdParams.Append(paramName + ", ");
                                        olecmd.Parameters.AddWithValue(paramName, dataValue == "" ? (object)DBNull.Value : dataValue);
                                    }
                                    insertCmdParams.Remove(insertCmdParams.Length - 2, 1);
                                    string insertCommand = insertCmdParams.Append(")").ToString();
                                    if (insertCommand.ToLower().Contains("[["))
                                        insertCommand = insertCommand.Replace("[[", "[");
                                    if (insertCommand.ToLower().Contains("]]"))
                                        insertCommand = insertCommand.Replace("]]", "]");

                                    olecmd.CommandText = insertCommand;
                                    olecmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }

                            // Reloads aus from the SQLite copy of Cache_MobileDevices.
                            aus = GetUsersInSQLite(owp0eZ, objSQLiteConnection, "");
                        }
                        // Marks the refresh time after the write and reload have finished.
                        kqIef = currentDate;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            MYQIOZ.Content = kqIef.ToString();
                        }));
                    }
                    else
                    {
                        // The time is recorded even when no device produced a row, so the label
                        // still moves forward after an empty or failed fetch.
                        kqIef = currentDate;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            MYQIOZ.Content = kqIef.ToString();
                        }));
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(UserPickerMain.ModuleName, "GetMobileDevicesUsers", ex.Message);
            }
        }

        /// <summary>
        /// Runs on a worker thread. DtToCollection is called only when the group load leaves rows
        /// in aus, so an empty result leaves the collection untouched.
        /// </summary>
        private void _bgWorkerUserLogger_DoWork(object sender, DoWorkEventArgs e)
        {
            // This call takes no arguments. The rows it leaves in aus are what the check below
            // tests.
            GetGroupUsers();
            if (aus.Rows.Count > 0)
                DtToCollection(aus);
        }

        private void _bgWorkerUserLogger_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Raised back on the starting thread once the load and any conversion have finished,
        /// whether or not rows were found.
        /// </summary>
        private void _bgWorkerUserLogger_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Cancel_BTN_Click();
        }
    }
}
