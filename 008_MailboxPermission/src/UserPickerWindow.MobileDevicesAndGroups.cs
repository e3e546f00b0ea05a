/*
 * Fills the user picker's list from cached data: mobile-device users fetched from Exchange Online
 * over remote PowerShell, and group-user rows read from a cache table. The mobile-device worker
 * calls GenerateUsersForMobileDevices. That method fetches through GetMobileDevicesUsers only when
 * sourceRows is empty, then builds list items on the UI thread, de-duplicated by e-mail and sorted
 * by name. GetMobileDevicesUsers stores the fetched rows through whichever connection type the
 * shared connection field holds (SQL Server, OLE DB or SQLite) and reloads sourceRows from that
 * table. The methods share state through sourceRows, cacheTableName, connection and lastFetchTime,
 * and they log failures instead of rethrowing them.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Media.Animation;
using MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    public partial class UserPickerWindow : Window
    {
        /// <summary>
        /// Reads database settings from a ServerSettings.XML file in a settings folder under the
        /// log folder, then reads the group-user cache rows for the given task id. The reader is
        /// chosen by whether the lowercased ToString text of the returned connection contains the
        /// connection type's name. Any connection that matches neither SQL Server nor OLE DB is
        /// cast to SQLiteConnection, so an unexpected type fails that cast and is only logged.
        /// Because dt is passed by ref, the caller's table is replaced only when a reader returns,
        /// and it is left as it was on any exception.
        /// </summary>
        private void GetUsersFromGroups(string SyctoolBoxTaskId, ref DataTable dt)
        {
            try
            {
                string cuUserDirectory = SPOnlineReporter.GetInventory.getLogFOlder();
                string cuUserName = "Pelvera Office 365 Management Suite Settings";
                string symbol = string.Format("{0}\\{1}\\{2}.XML", cuUserDirectory, cuUserName, "ServerSettings");
                string serverName = string.Empty;
                SPOnlineReporter.DatabaseSettings item = new SPOnlineReporter.DatabaseSettings();
                string database = string.Empty;
                string password = string.Empty;
                short authenticationMode = 0;
                short dbType = 0;
                // The settings reader fills the ref locals and returns the connection object. Only
                // the returned connection is used after this point.
                var conn = item.GetSqlServerSettingsFromXML(symbol, ref authenticationMode, ref serverName, ref database, ref password, ref dbType, Valuestore.TenantName);

                if (conn.ToString().ToLower().Contains("sqlconnection"))
                {
                    var sqlconn = (System.Data.SqlClient.SqlConnection)conn;
                    // SQL Server gets a schema-qualified table name. The OLE DB and SQLite
                    // branches below use the bare bracketed name.
                    dt = getRecordsFromSql("[dbo].[Cache_GroupUsers]", sqlconn, SyctoolBoxTaskId);
                }
                else if (conn.ToString().ToLower().Contains("oledbconnection"))
                {
                    var oleconn = (System.Data.OleDb.OleDbConnection)conn;
                    dt = getRecordsFromMdb("[Cache_GroupUsers]", oleconn, SyctoolBoxTaskId);
                }
                else
                {
                    var sqliteconn = (System.Data.SQLite.SQLiteConnection)conn;
                    dt = getRecordsFromSqlite("[Cache_GroupUsers]", sqliteconn, SyctoolBoxTaskId);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
            }
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread and sets no result. The completed handler then calls
        /// Finishworking on the UI thread.
        /// </summary>
        private void workerUserPicker_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateUsersForMobileDevices();
        }
        /// <summary>
        /// No progress is reported, so this handler does nothing.
        /// </summary>
        private void workerMobileDevices_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        private void workerMobileDevices_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Finishworking();
        }
        /// <summary>
        /// This runs on the BackgroundWorker thread, so every control access goes through
        /// Dispatcher.Invoke. Devices are fetched only when sourceRows has no rows; otherwise the existing
        /// rows are shown without contacting Exchange.
        /// </summary>
        private void GenerateUsersForMobileDevices()
        {
            try
            {
                // An empty cache triggers one fetch from Exchange. The count is checked again
                // below because the fetch replaces sourceRows when it stores rows.
                if (sourceRows.Rows.Count == 0)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lblSelectedCount.Visibility = Visibility.Collapsed;
                        pbLoading.Visibility = Visibility.Visible;
                        pbLoading.IsIndeterminate = true;
                        lblLoadingStatus.Visibility = Visibility.Visible;
                        lblLoadingStatus.Content = "Loading mobile device access...";
                    });
                    SecureString ss = new SecureString();
                    foreach (char c in Password)
                    {
                        ss.AppendChar(c);
                    }
                    PSCredential credential = new PSCredential(UserName, ss);
                    WSManConnectionInfo myWsUri = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                    DateTime dt2Time = DateTime.Now;
                    string strUrl = "https://outlook.office365.com/powershell-liveid/";
                    GetMobileDevicesUsers(UserName, Password, strUrl, myWsUri);
                    // Set after every fetch attempt, even when nothing was stored, because
                    // GetMobileDevicesUsers logs its own errors and does not report failure to the
                    // caller.
                    RefreshMobileDeviceUsers = true;
                }

                // If the fetch stored nothing or failed, sourceRows is still empty here and only
                // the no-users text is shown.
                if (sourceRows.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    List<string> items = new List<string>();
                    foreach (DataRow dr in sourceRows.Rows)
                    {
                        try
                        {
                            // Only the first two columns (display name and e-mail) of the cache
                            // rows are used. The other fields are left blank for the mobile-device
                            // view.
                            ListviewCol itm = new ListviewCol();
                            itm.lstItem = false;
                            itm.lstName = dr[0].ToString();
                            itm.lstEmailAddr = dr[1].ToString();
                            itm.lstDistName = "";
                            itm.lstAlias = "";
                            itm.lstIdentity = "";
                            itm.lstAccountType = "";
                            itm.lstColor = "No";
                            // De-duplicates by e-mail address, and the first row in table order
                            // wins. For example, a user with two devices has two cache rows with
                            // the same address, and only one list item results.
                            if (items.Contains(itm.lstEmailAddr) == false)
                            {
                                items.Add(itm.lstEmailAddr); this.Dispatcher.Invoke(() =>
                                {
                                    Listviewcollection.Add(itm);
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
                        }
                    }
                    this.Dispatcher.Invoke(() =>
                    {
                        // Items are added sorted by display name, each as the row the list's
                        // columns and check box bind to.
                        foreach (ListviewCol strX in Listviewcollection.OrderBy(x => x.lstName))
                        {
                            lvUsers.Items.Add(strX);
                        }

                    });
                    this.Dispatcher.Invoke(() =>
                    {
                        btnExport.IsEnabled = true;
                        chkSelectAll.IsEnabled = true;
                        lblFoundCount.Visibility = Visibility.Visible;
                        lblSelectedCount.Visibility = Visibility.Visible;
                        pbLoading.Visibility = Visibility.Hidden;
                        // UserCollection is not changed here, so the selected count shows the
                        // selection as it stood before. The found count is taken after the items
                        // above are added, because the dispatcher calls run in order.
                        lblSelectedCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                        lblFoundCount.Content = lvUsers.Items.Count + " user(s) found.";
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        txtNoUsersFound.Visibility = Visibility.Visible;
                    });
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
            }
        }
        /// <summary>
        /// Fetches Exchange Online mobile devices, resolves each device's user with Get-User,
        /// writes the rows into the cache table named by cacheTableName, and reloads sourceRows from that table.
        /// The username, password and strUrl parameters and the connect parameter are not used for
        /// the connection; a new one is built from username and pasword.
        /// </summary>
        private void GetMobileDevicesUsers(string username, string pasword, string strUrl, WSManConnectionInfo connect)
        {
            try
            {
                // Taken once, so every row written in this call and lastFetchTime share the same
                // timestamp.
                DateTime strCurDate = DateTime.Now;
                // Stored in the field, which the bulk copy, the inserts and the reload below all
                // read. Other code that reads cacheTableName also sees this value afterwards.
                cacheTableName = "Cache_MobileDevices";
                DataTable dt1 = new DataTable();
                // Column order matters for SQL Server: SqlBulkCopy with no column mappings maps
                // columns by position, so these nine columns must follow the destination table's
                // column order. The OLE DB and SQLite inserts name each column instead.
                dt1.Columns.Add("Display Name");
                dt1.Columns.Add("E-mail Address");
                dt1.Columns.Add("Distinguished Name");
                dt1.Columns.Add("Alias");
                dt1.Columns.Add("Identity");
                dt1.Columns.Add("ObjectType");
                dt1.Columns.Add("Session Index");
                dt1.Columns.Add("Current Date");
                dt1.Columns.Add("Context Login");
                try
                {
                    SecureString ss = new SecureString();
                    foreach (char c in pasword)
                    {
                        ss.AppendChar(c);
                    }
                    PSCredential credential1 = new PSCredential(username, ss);
                    WSManConnectionInfo myWsUri = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential1);
                    // Basic authentication is used. The proxy is taken from the Internet Explorer
                    // settings only when CheckProxy returns true.
                    myWsUri.AuthenticationMechanism = AuthenticationMechanism.Basic;

                    if (CheckProxy())
                        myWsUri.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    myWsUri.SkipRevocationCheck = true;
                    // Allows up to 4 redirections. The open and operation timeouts are in
                    // milliseconds, so 50000 is 50 seconds each.
                    myWsUri.MaximumConnectionRedirectionCount = 4;
                    myWsUri.OpenTimeout = 50000;
                    myWsUri.OperationTimeout = 50000;

                    Runspace get_runspace = RunspaceFactory.CreateRunspace(myWsUri);
                    PowerShell ps = null;
                    try
                    {
                        // A failure to open or run a command leaves dt1 empty or partly filled, is
                        // logged by the catches below, and execution continues to the storing step
                        // with whatever rows exist.
                        get_runspace.Open();
                        ps = PowerShell.Create();
                        PSCommand command1 = new PSCommand();
                        command1.AddCommand(@"Get-MobileDevice");
                        // Without "unlimited", the cmdlet would return only its default number of
                        // results.
                        command1.AddParameter("-ResultSize", "unlimited");
                        ps.Commands = command1;
                        ps.Runspace = get_runspace;
                        Collection<PSObject> psResult1 = ps.Invoke();
                        if (psResult1.Count > 0)
                        {
                            foreach (PSObject oResultItem1 in psResult1)
                            {
                                // Each device's UserDisplayName is passed as the Identity for
                                // Get-User. If that property is null, ToString throws, the catch
                                // below logs it, and the remaining devices are skipped, while the
                                // rows already added stay in dt1.
                                string userDisplayName = oResultItem1.Properties["UserDisplayName"].Value.ToString();
                                Command cmd = new Command("Get-User");
                                cmd.Parameters.Add("Identity", userDisplayName);
                                // One Get-User call, with a fresh pipeline on the same runspace,
                                // is made per device. A user with several devices therefore
                                // produces several identical rows.
                                Pipeline pipeline = get_runspace.CreatePipeline();
                                pipeline.Commands.Add(cmd);
                                Collection<PSObject> psResult = pipeline.Invoke();
                                if (psResult.Count > 0)
                                {
                                    foreach (PSObject oResultItem in psResult)
                                    {
                                        DataRow dr = dt1.NewRow();
                                        dr["Display Name"] = oResultItem.Properties["DisplayName"].Value.ToString();
                                        // The E-mail Address column holds the user principal name,
                                        // not a mailbox address.
                                        dr["E-mail Address"] = oResultItem.Properties["UserPrincipalName"].Value.ToString();
                                        dr["Distinguished Name"] = oResultItem.Properties["DistinguishedName"].Value.ToString();
                                        dr["Alias"] = "";
                                        dr["Identity"] = oResultItem.Properties["Identity"].Value.ToString();
                                        dr["ObjectType"] = "";
                                        // Each row records SessionID + 1 as its session index. SessionID
                                        // itself is not changed here.
                                        dr["Session Index"] = SessionID + 1;
                                        // The timestamp is formatted with the invariant culture as
                                        // month/day/year and 24-hour time, then passed to
                                        // convertvaluetodbtype with the DateTime type name.
                                        dr["Current Date"] = convertvaluetodbtype(strCurDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                        dt1.Rows.Add(dr);
                                        // Called after each row, so every row in dt1 is in the
                                        // Unchanged state.
                                        dt1.AcceptChanges();
                                    }
                                }
                            }

                        }
                    }
                    catch (System.Management.Automation.Remoting.PSRemotingTransportException psex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - PSRemotingTransportException ", psex.Message);
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - RunSpaceOpen", ex.Message);
                    }
                    finally
                    {
                        // The runspace is local to this call, so it is always closed and disposed
                        // here. The PowerShell object is disposed in either case.
                        if (get_runspace != null)
                        {
                            get_runspace.Close();
                            get_runspace.Dispose();
                            get_runspace = null;
                        }
                        if (ps != null)
                        {
                            ps.Dispose();
                            ps = null;
                        }
                    }

                    // Rows are stored and sourceRows reloaded only when at least one user row was
                    // built. Otherwise sourceRows keeps its current contents, and lastFetchTime is
                    // still updated below.
                    if (dt1.Rows.Count > 0)
                    {


                        // Uses the shared connection field with the same type test as
                        // GetUsersFromGroups. A connection that matches neither test is cast to
                        // SQLiteConnection.
                        if (connection.ToString().ToLower().Contains("sqlconnection"))
                        {
                            var sqlconn = (System.Data.SqlClient.SqlConnection)connection;
                            try
                            {
                                // Open throws if the connection is already open, so its failure is
                                // ignored. If the connection is in fact closed, the write below
                                // throws and the outer catch logs it.
                                sqlconn.Open();
                            }
                            catch
                            {
                            }
                            using (var bulkCopy = new System.Data.SqlClient.SqlBulkCopy(sqlconn))
                            {
                                bulkCopy.BatchSize = 100;
                                // Rows are sent in batches of 100, and a timeout of 0 lets the
                                // copy run with no time limit.
                                bulkCopy.BulkCopyTimeout = 0;
                                bulkCopy.DestinationTableName = cacheTableName; bulkCopy.WriteToServer(dt1);
                            }
                            // Reloads the whole cache table with an empty task id, so sourceRows
                            // holds whatever the table now contains, not just the rows written
                            // here.
                            sourceRows = getRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), sqlconn, "");
                        }
                        else if (connection.ToString().ToLower().Contains("oledbconnection"))
                        {
                            var oleconn = (System.Data.OleDb.OleDbConnection)connection;
                            try
                            {
                                oleconn.Open();
                            }
                            catch
                            {
                            }
                            // One INSERT per row. A row that fails is logged and skipped, and the
                            // loop continues with the next row.
                            foreach (DataRow dtrow in dt1.Rows)
                            {
                                try
                                {

                                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                                    // Builds INSERT INTO [Cache_MobileDevices] ([Display Name],
                                    // ..., [Context Login]) VALUES (?, ..., ?) from dt1's columns.
                                    builder.Append(string.Format("INSERT INTO [{0}] ",
                                    cacheTableName));
                                    builder.Append("(");
                                    foreach (DataColumn dc in dt1.Columns)
                                    {
                                        try
                                        {
                                            builder.Append(string.Format("[{0}], ", dc.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }

                                    // Removes only the last comma and keeps the trailing space.
                                    // For example, "...[Context Login], " becomes "...[Context
                                    // Login] " and then "...[Context Login] )" after the bracket
                                    // is appended.
                                    builder.Remove(builder.Length - 2, 1);
                                    builder.Append(")");
                                    builder.Append(" VALUES (");

                                    List<object> values = new List<object>();
                                    foreach (DataColumn col in dt1.Columns)
                                    {
                                        string strValue = dtrow[col.ColumnName].ToString();
                                        // Empty strings are stored as DBNull. For example, Alias
                                        // and ObjectType are always "" here, so they are written
                                        // as NULL.
                                        if (strValue == "")
                                            strValue = null;
                                        values.Add(strValue ?? (object)DBNull.Value);
                                        builder.Append("?, ");
                                    }
                                    builder.Remove(builder.Length - 2, 1);
                                    builder.Append(")");
                                    string rep = builder.ToString();
                                    // Collapses doubled brackets, which appear if a table name
                                    // already carries its own brackets. With cacheTableName as set
                                    // above, the text is unchanged.
                                    if (rep.ToLower().Contains("[["))
                                    {
                                        rep = rep.Replace("[[", "[");
                                    }
                                    if (rep.ToLower().Contains("]]"))
                                    {
                                        rep = rep.Replace("]]", "]");
                                    }
                                    var cmd = new System.Data.OleDb.OleDbCommand(rep, oleconn);
                                    foreach (object value in values)
                                    {
                                        // OLE DB binds ? placeholders by position and ignores
                                        // parameter names, so the values must be added in the same
                                        // column order as the placeholders.
                                        cmd.Parameters.AddWithValue("?", value);
                                    }
                                    cmd.ExecuteNonQuery();

                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }
                            sourceRows = getRecordsFromMdb(cacheTableName, oleconn, "");
                        }
                        else
                        {
                            var sqliteconn = (System.Data.SQLite.SQLiteConnection)connection;
                            try
                            {
                                sqliteconn.Open();
                            }
                            catch
                            {
                            }
                            foreach (DataRow dtrow in dt1.Rows)
                            {
                                try
                                {

                                    System.Text.StringBuilder builder = new System.Text.StringBuilder();
                                    builder.Append(string.Format("INSERT INTO [{0}] ",
                                    cacheTableName));
                                    builder.Append("(");
                                    foreach (DataColumn dc in dt1.Columns)
                                    {
                                        // Same statement as the OLE DB branch, but with named
                                        // placeholders.
                                        try
                                        {
                                            builder.Append(string.Format("[{0}], ", dc.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }

                                    builder.Remove(builder.Length - 2, 1);
                                    builder.Append(")");
                                    builder.Append(" VALUES (");
                                    List<object> values = new List<object>();
                                    foreach (DataColumn col in dt1.Columns)
                                    {
                                        string strValue = dtrow[col.ColumnName].ToString();
                                        if (strValue == "")
                                            strValue = null;
                                        // Names are numbered from the list's size before the add,
                                        // so the nine columns get @p0 through @p8, matching the
                                        // names bound below.
                                        builder.Append(string.Format("@p{0}, ", values.Count));
                                        values.Add(strValue ?? (object)DBNull.Value);
                                    }
                                    builder.Remove(builder.Length - 2, 1);
                                    builder.Append(")");
                                    string rep = builder.ToString();
                                    if (rep.ToLower().Contains("[["))
                                    {
                                        rep = rep.Replace("[[", "[");
                                    }
                                    if (rep.ToLower().Contains("]]"))
                                    {
                                        rep = rep.Replace("]]", "]");
                                    }
                                    var cmd = new System.Data.SQLite.SQLiteCommand(rep, sqliteconn);
                                    for (int i = 0; i < values.Count; i++)
                                    {
                                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                                    }
                                    cmd.ExecuteNonQuery();

                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }
                            sourceRows = getRecordsFromSqlite(cacheTableName, sqliteconn, "");
                        }

                        // Updated whether or not rows were stored. The label shows the time in the
                        // current culture's format.
                        lastFetchTime = strCurDate;
                        this.Dispatcher.Invoke(() =>
                        {
                            lblLastSync.Content = lastFetchTime.ToString();
                        });
                    }
                    else
                    {
                        lastFetchTime = strCurDate;
                        this.Dispatcher.Invoke(() =>
                        {
                            lblLastSync.Content = lastFetchTime.ToString();
                        });
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
            }
        }
        /// <summary>
        /// Device rows are turned into groups only when GetGroups leaves rows in sourceRows.
        /// </summary>
        private void workerBuildNamespaceTree_DoWork(object sender, DoWorkEventArgs e)
        {
            GetGroups();
            if (sourceRows.Rows.Count > 0)
            {
                // GenerateDataGroups receives the table GetGroups left in sourceRows.
                GenerateDataGroups(sourceRows);
            }
        }
        /// <summary>
        /// Builds the list from sourceRows, keeping only rows whose sixth column is USER (compared without
        /// regard to case). As with the mobile-device path, users are de-duplicated by e-mail
        /// address and sorted by display name.
        /// </summary>
        private void PopulateWithGroups()
        {
            List<ListviewCol> Listviewcollection = new List<ListviewCol>();
            List<string> items = new List<string>();
            // WPF does not allow adding to Items while ItemsSource is set, so it is cleared first
            // so that the items can be added directly below.
            this.Dispatcher.Invoke(() =>
            {
                lvUsers.ItemsSource = null;
            });
            InitFilterSettings();
            if (sourceRows.Rows.Count > 0)
            {
                foreach (DataRow dr in sourceRows.Rows)
                {
                    try
                    {
                        // Column 5 is the object type. A row with fewer columns throws on this
                        // index, and the catch below logs it and moves on to the next row.
                        if (dr[5].ToString().ToUpper() == "USER")
                        {
                            ListviewCol itm = new ListviewCol();
                            itm.lstItem = false;
                            itm.lstName = dr[0].ToString();
                            itm.lstEmailAddr = dr[1].ToString();
                            // Unlike the mobile-device view, the distinguished name, alias,
                            // identity and account type are copied from the cache row.
                            itm.lstDistName = dr[2].ToString();
                            itm.lstAlias = dr[3].ToString();
                            itm.lstIdentity = dr[4].ToString();
                            itm.lstAccountType = dr[5].ToString();
                            itm.lstColor = "No";

                            // De-duplicates by e-mail address, and the first row with a given
                            // address is kept.
                            if (items.Contains(itm.lstEmailAddr) == false)
                            {
                                items.Add(itm.lstEmailAddr);
                                this.Dispatcher.Invoke(() =>
                                {
                                    Listviewcollection.Add(itm);
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                    }
                }
                this.Dispatcher.Invoke(() =>
                {
                    foreach (ListviewCol strX in Listviewcollection.OrderBy(x => x.lstName))
                    {
                        lvUsers.Items.Add(strX);
                    }
                });
                this.Dispatcher.Invoke(() =>
                {
                    btnExport.IsEnabled = true;
                    chkSelectAll.IsEnabled = true;
                    // The Apply button is enabled in this view but not by the mobile-device
                    // method.
                    btnApply.IsEnabled = true;
                    lblFoundCount.Visibility = Visibility.Visible;
                    lblSelectedCount.Visibility = Visibility.Visible;
                    pbLoading.Visibility = Visibility.Hidden;
                    lblSelectedCount.Content = string.Format("{0} user(s) selected.", UserCollection.Count);
                    lblFoundCount.Content = lvUsers.Items.Count + " user(s) found.";
                });

            }
            else
            {
                // Shown only when sourceRows is empty. If there are rows but none is of type USER,
                // the list stays empty and the counts show zero found.
                this.Dispatcher.Invoke(() =>
                {
                    txtNoUsersFound.Visibility = Visibility.Visible;
                });
            }
        }

        /// <summary>
        /// No progress is reported, so this handler does nothing.
        /// </summary>
        private void workerBuildNamespaceTree_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// DoWork has already listed the group users (PopulateWithGroups); on completion the view is
        /// finished the same way as after the mobile-device worker.
        /// </summary>
        private void workerBuildNamespaceTree_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Finishworking();
        }
    }
}
