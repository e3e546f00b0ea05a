/*
 * Caches Exchange Online recipients in a local database and builds the mobile-device user list
 * from that cache. WriteGroupUserstoDB and WriteMobileDeviceUserstoDB query remote PowerShell into
 * an in-memory DataTable. They write it to whichever database the shared _connectionstring object
 * is: SQL Server by bulk copy, or OLE DB and SQLite by per-row INSERT text. They then reload the
 * shared MDevices table from the destination and stamp ServerTime. UpdateMobileDeviceUsers, run
 * from background-worker handlers, refills MDevices when it is empty and binds its rows to
 * lvwSelectedUsers through the Dispatcher. WriteMobileDeviceUserstoDB resets the shared
 * DestinationTableName field, and WriteGroupUserstoDB writes to whatever that field holds when it
 * is called.
 */
using ListviewCol = IxneVio.ListviewCol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;
using System.Data;

using System.IO;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Win32;
using System.Windows.Controls;

using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography;
using MailSuite.Support;
using System.Globalization;
namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        //Cache functions
        private void WriteGroupUserstoDB(string DistributionGroup, string O365Username, WSManConnectionInfo WSManConnInfo, Runspace Runspace)
        {
            // Copies one group's members into DestinationTableName and reloads MDevices from it.
            // Every exception is logged rather than thrown, so callers get no failure signal. If
            // the query fails before any member is read, nothing is written, and MDevices and
            // ServerTime keep their old values.
            try
            {
                // Any value GenerateSessionIndex leaves in SessionIndex is discarded by restoring
                // the saved one, so only its other effects remain. Rows below are stamped with the
                // entry value plus one.
                int SIndex = SessionIndex;
                GenerateSessionIndex(); SessionIndex = SIndex;
                // One timestamp serves the whole run: every row's Current Date and, after a write,
                // ServerTime share it, so a batch can be recognised by that value.
                DateTime InvokedTime = DateTime.Now;
                // Columns are added by name only, so each one is a string column; that is why the
                // inserts below pass System.String to ConvertValueToDbtype. The order matters for
                // SqlBulkCopy, which matches destination columns by position when no column
                // mappings are set.
                DataTable NToUpdate = new DataTable();
                NToUpdate.Columns.Add("Display Name");
                NToUpdate.Columns.Add("E-mail Address");
                NToUpdate.Columns.Add("Distinguished Name");
                NToUpdate.Columns.Add("Alias");
                NToUpdate.Columns.Add("Identity");
                NToUpdate.Columns.Add("ObjectType");
                NToUpdate.Columns.Add("Recipient Type");
                NToUpdate.Columns.Add("Created Date");
                NToUpdate.Columns.Add("Modified Date");
                NToUpdate.Columns.Add("Session Index");
                NToUpdate.Columns.Add("Current Date");
                NToUpdate.Columns.Add("Context Login");
                try
                {
                    // Runs on the runspace supplied by the caller, which must already be open;
                    // nothing here opens or disposes it. -ResultSize unlimited keeps large groups
                    // from being cut off at the cmdlet's default limit.
                    PowerShell Powershell = PowerShell.Create().AddCommand("Get-DistributionGroupMember");
                    Powershell.AddParameter("-Identity", DistributionGroup);
                    Powershell.AddParameter("-ResultSize", "unlimited");
                    Powershell.Runspace = Runspace;
                    Collection<PSObject> Psobject = Powershell.Invoke();
                    if (Psobject != null && Psobject.Count > 0)
                    {
                        // A member that lacks one of the properties read below, or holds a null
                        // value in one, throws here. The catch sits outside the loop, so the
                        // remaining members are skipped, while rows already added are still
                        // written.
                        foreach (PSObject p in Psobject)
                        {
                            DataRow drow = NToUpdate.NewRow();
                            drow["Display Name"] = p.Properties["DisplayName"].Value.ToString();
                            // PowerShell matches property names without regard to case, so
                            // primarysmtpaddress finds PrimarySmtpAddress. An empty primary
                            // address falls back to WindowsLiveId.
                            string PEmailID = p.Properties["primarysmtpaddress"].Value.ToString();
                            if (!string.IsNullOrEmpty(PEmailID))
                            { drow["E-mail Address"] = PEmailID; }
                            else
                            { drow["E-mail Address"] = p.Properties["WindowsLiveId"].Value.ToString(); }

                            drow["Distinguished Name"] = p.Properties["DistinguishedName"].Value.ToString();
                            drow["Alias"] = p.Properties["Alias"].Value.ToString();
                            drow["Identity"] = p.Properties["Identity"].Value.ToString();
                            // ObjectType carries the group name, so each cached row is tagged with
                            // the group it came from. GetUsersFromGroups later passes a group name
                            // to the same record readers.
                            drow["ObjectType"] = DistributionGroup;
                            // These three columns stay empty; the row inserts below turn empty
                            // strings into null before conversion.
                            drow["Recipient Type"] = "";
                            drow["Created Date"] = "";
                            drow["Modified Date"] = "";
                            drow["Session Index"] = SessionIndex + 1;
                            // The time is formatted as MM/dd/yyyy HH:mm:ss with the invariant
                            // culture, so the text does not depend on regional settings. The
                            // converted result lands in a string column as text.
                            drow["Current Date"] = AnalyticsDataCollection.ConvertValueToDbtype(InvokedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            drow["Context Login"] = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                            NToUpdate.Rows.Add(drow);
                            NToUpdate.AcceptChanges();
                        }
                    }
                }
                catch (Exception ex) { Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message); }
                // Only a non-empty result touches the database, so an empty group leaves the
                // table, MDevices and the last-updated label as they were.
                if (NToUpdate.Rows.Count > 0)
                {
                    // The backend is picked from the connection object's type name.
                    // SqlConnection's text contains System.Data.SqlClient.SqlConnection, which
                    // lowered contains sqlconnection. System.Data.SQLite.SQLiteConnection lowered
                    // reads sqliteconnection and does not match, so SQLite falls through to the
                    // last branch.
                    if (_connectionstring.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection sqlCon = (SqlConnection)_connectionstring;

                        try
                        {
                            // Open throws when the connection is already open, and the empty catch
                            // lets an open shared connection be reused. Any other open failure
                            // shows up at the write below and is logged by the outer catch.
                            sqlCon.Open();
                        }
                        catch (Exception)
                        { }
                        using (SqlBulkCopy sqlcopy = new SqlBulkCopy(sqlCon))
                        {
                            // Rows go to the server in batches of 100, and a timeout of 0 lets the
                            // copy run with no time limit.
                            sqlcopy.BatchSize = 100;
                            sqlcopy.BulkCopyTimeout = 0;
                            // Writes to whatever table the shared field names at call time;
                            // WriteMobileDeviceUserstoDB sets it to Cache_MobileDevices.
                            sqlcopy.DestinationTableName = DestinationTableName;
                            sqlcopy.WriteToServer(NToUpdate);                            
                        }
                        // MDevices is replaced by what GetRecordsFromSQL reads back from the
                        // destination table. An empty string is passed where GetUsersFromGroups
                        // passes a group name.
                        MDevices = GetRecordsFromSQL(string.Format("[dbo].[{0}]", DestinationTableName), sqlCon, "");
                    }
                    else if (_connectionstring.ToString().ToLower().Contains("oledbconnection"))
                    {
                        // OLE DB gets no bulk copy here; each row becomes its own INSERT statement
                        // built as text.
                        OleDbConnection oleDbCon = (OleDbConnection)_connectionstring;
                        try
                        {
                            oleDbCon.Open();
                        }
                        catch { }
                        // A failing row is logged and the loop moves on, so one bad row does not
                        // stop the others.
                        foreach (DataRow dr in NToUpdate.Rows)
                        {
                            try
                            {
                                StringBuilder strSQL = new StringBuilder();
                                strSQL.Append(string.Format("INSERT INTO [{0}] ", DestinationTableName));
                                strSQL.Append("(");
                                foreach (DataColumn dc in NToUpdate.Columns)
                                {
                                    try
                                    {
                                        strSQL.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                // Removes the comma of the final ", " and keeps the space. For
                                // example, "[Display Name], ..., [Context Login], " becomes
                                // "[Display Name], ..., [Context Login] " before ")" closes the
                                // list.
                                strSQL.Remove(strSQL.Length - 2, 1);
                                strSQL.Append(")");
                                strSQL.Append(" VALUES (");

                                foreach (DataColumn dc in NToUpdate.Columns)
                                {
                                    // Values are taken in the same column order as the names
                                    // above, so the Nth value lines up with the Nth column. An
                                    // empty string becomes null before conversion.
                                    string Values = dr[dc.ColumnName].ToString();
                                    if (Values == "")
                                    { Values = null; }
                                    // The type name passed is always System.String, since every
                                    // column was added without a type. If the conversion returns
                                    // null, string.Format writes nothing for that slot.
                                    object ConvertedValue = AnalyticsDataCollection.ConvertValueToDbtype(Values, dc.DataType.FullName);
                                    strSQL.Append(string.Format("{0}, ", ConvertedValue));
                                }
                                strSQL.Remove(strSQL.Length - 2, 1);
                                strSQL.Append(")");

                                string CommandString = strSQL.ToString();
                                // Collapses doubled brackets, so a table name that already carries
                                // brackets, such as [Cache_MobileDevices], yields "INSERT INTO
                                // [Cache_MobileDevices]" rather than "[[Cache_MobileDevices]]".
                                if (CommandString.ToLower().Contains("[["))
                                {
                                    CommandString = CommandString.Replace("[[", "[");
                                }
                                if (CommandString.ToLower().Contains("]]"))
                                {
                                    CommandString = CommandString.Replace("]]", "]");
                                }

                                OleDbCommand cmd = new OleDbCommand(CommandString, oleDbCon);

                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                        // Reloads MDevices from the OLE DB table after all rows, including when
                        // some inserts failed.
                        MDevices = GetRecordsFromMDB(DestinationTableName, oleDbCon, "");
                    }
                    else
                    {
                        // Any connection that is neither SqlConnection nor OleDbConnection is cast
                        // to SQLiteConnection. Another type would throw InvalidCastException here,
                        // which the outer catch logs.
                        SQLiteConnection sqlCon = (SQLiteConnection)_connectionstring;
                        try
                        {
                            sqlCon.Open();
                        }
                        catch
                        { }
                        // Builds the same per-row INSERT text as the OLE DB branch, run through
                        // SQLiteCommand; the trimmed-comma example there applies.
                        foreach (DataRow dr in NToUpdate.Rows)
                        {
                            try
                            {
                                StringBuilder strSQL = new StringBuilder();
                                strSQL.Append(string.Format("INSERT INTO [{0}] ", DestinationTableName));
                                strSQL.Append("(");
                                foreach (DataColumn dc in NToUpdate.Columns)
                                {
                                    try
                                    {
                                        strSQL.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                                    }
                                }
                                strSQL.Remove(strSQL.Length - 2, 1);
                                strSQL.Append(")");
                                strSQL.Append(" VALUES (");
                                foreach (DataColumn dc in NToUpdate.Columns)
                                {
                                    string Values = dr[dc.ColumnName].ToString();
                                    if (Values == "")
                                    { Values = null; }
                                    object ConvertedValue = AnalyticsDataCollection.ConvertValueToDbtype(Values, dc.DataType.FullName);
                                    strSQL.Append(string.Format("{0}, ", ConvertedValue));
                                }
                                strSQL.Remove(strSQL.Length - 2, 1);
                                strSQL.Append(")");

                                string CommandString = strSQL.ToString();
                                if(CommandString.ToLower().Contains("[["))
                                {
                                    CommandString = CommandString.Replace("[[", "[");
                                }
                                if(CommandString.ToLower().Contains("]]"))
                                {
                                    CommandString = CommandString.Replace("]]", "]");
                                }

                                SQLiteCommand cmd = new SQLiteCommand(CommandString, sqlCon);

                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
                            }
                        }
                        // Reloads MDevices from SQLite after all inserts, whether or not each
                        // succeeded.
                        MDevices = GetRecordsFromSQLite(DestinationTableName, sqlCon, "");
                    }
                    // ServerTime moves only when rows were fetched, and it takes the time the
                    // fetch started, not the time the write finished.
                    ServerTime = InvokedTime;
                    // The label is updated through the Dispatcher so this also works from a worker
                    // thread; Invoke waits until the UI thread has done it.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblLastUpdatedTime.Content = ServerTime.ToString();
                    }));
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
            }
        }

        /// <summary>
        /// Loads cached members of one group into the caller's table. It gets its own connection
        /// object from the settings XML instead of using _connectionstring. On any failure the
        /// error is logged, and UserTable keeps whatever it held on entry.
        /// </summary>
        private void GetUsersFromGroups(string GroupName, ref DataTable UserTable)
        {
            try
            {
                // Settings are read from ServerSettings.XML in a fixed subfolder of the log
                // folder; a log folder C:\Logs gives C:\Logs\<subfolder>\ServerSettings.XML.
                string d = SPOnlineReporter.GetInventory.getLogFOlder();
                string f = String.Format("{0}\\{1}\\{2}.XML", d, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                SPOnlineReporter.DatabaseSettings db = new SPOnlineReporter.DatabaseSettings();
                string DataSource = string.Empty;
                string UserName = string.Empty;
                string Password = string.Empty;
                short UseIntegratedSecurity = 0;
                short EnableEncryption = 0;
                // The ref locals are filled by the call but not read again here. Only the returned
                // connection object is used, dispatched by type name as in WriteGroupUserstoDB.
                object ActiveDatabaseConnection = db.GetSqlServerSettingsFromXML(f, ref UseIntegratedSecurity, ref DataSource, ref UserName, ref Password, ref EnableEncryption, MailSuite.Support.Valuestore.TenantName);
                if (ActiveDatabaseConnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlCon = (SqlConnection)ActiveDatabaseConnection;
                    // Every backend reads Cache_GroupUsers, and only SQL Server adds the dbo
                    // schema. The group name goes in as the third argument, where the write paths
                    // pass an empty string.
                    UserTable = GetRecordsFromSQL("[dbo].[Cache_GroupUsers]", sqlCon, GroupName);
                }
                else if (ActiveDatabaseConnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleDbCon = (OleDbConnection)ActiveDatabaseConnection;
                    UserTable = GetRecordsFromMDB("[Cache_GroupUsers]", oleDbCon, GroupName);
                }
                else
                {
                    SQLiteConnection sqlCon = (SQLiteConnection)ActiveDatabaseConnection;
                    UserTable = GetRecordsFromSQLite("[Cache_GroupUsers]", sqlCon, GroupName);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersFromGroups", ex.Message);
            }
        }

        // Update status section
        private void UpdateStatusSection(object sender, DoWorkEventArgs e)
        {
            // Has the shape of a BackgroundWorker DoWork handler, so the whole load runs off the
            // UI thread. That is why every control change in UpdateMobileDeviceUsers goes through
            // the Dispatcher.
            UpdateMobileDeviceUsers();
        }

        /// <summary>
        /// Left empty; the load shows an indeterminate progress bar instead of reporting steps.
        /// </summary>
        private void UpdateStatusSectionProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }

        private void UpdateStatusSectionWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs whenever the worker finishes. UpdateMobileDeviceUsers logs its own exceptions,
            // so this also follows a failed load.
            DisableFeatures();
        }

        private void UpdateMobileDeviceUsers()
        {
            // Fills lvwSelectedUsers from MDevices. An empty MDevices triggers a fresh pull from
            // Exchange. Otherwise, until RefreshMobileDeviceUsers is set, the user is asked
            // whether to use the cached rows. Rows are shown once per e-mail address.
            try
            {
                // An empty cache is the first-run case: progress UI is shown, and
                // WriteMobileDeviceUserstoDB refills MDevices from the service using the window's
                // UserName and Password fields.
                if (MDevices.Rows.Count == 0)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblRowCount.Visibility = Visibility.Collapsed;
                        pbStatus.Visibility = Visibility.Visible;
                        pbStatus.IsIndeterminate = true;
                        lblStatus.Visibility = Visibility.Visible;
                        lblStatus.Content = "Loading mobile device access...";
                    }));

                    //Insert into table when the service is run for first time                
                    System.Security.SecureString securestr = new System.Security.SecureString();
                    foreach (char c in Password) securestr.AppendChar(c);
                    PSCredential cred = new PSCredential(UserName, securestr);
                    WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);
                    DateTime InvokedTime = DateTime.Now;
                    string UriString = "https://outlook.office365.com/powershell-liveid/";                    

                    WriteMobileDeviceUserstoDB(UserName, Password, UriString, connInfo);
                    // Setting the flag after the fetch keeps the question below from being asked
                    // about data just loaded.
                    RefreshMobileDeviceUsers = true;           
                }
                // A false flag means cached rows exist but no choice has been made yet. No clears
                // MDevices and calls this method again, which takes the empty-cache path and
                // refetches. Yes accepts the cache, and the question is not repeated while the
                // flag stays set.
                if (RefreshMobileDeviceUsers == false)
                {
                    if (MessageBox.Show("Do you want to load users from local database?", "Mobile Device Access", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        MDevices.Clear();
                        UpdateMobileDeviceUsers();
                    }
                    else
                        RefreshMobileDeviceUsers = true;
                }

                if (MDevices.Rows.Count > 0)
                {
                    // Entries are added on the UI thread because the collection is bound as
                    // ItemsSource, and WPF requires a bound ObservableCollection to be changed on
                    // the thread that owns the control.
                    ObservableCollection<ListviewCol> Listviewcollection = new ObservableCollection<ListviewCol>();
                    List<string> NistboxEmail = new List<string>();
                    foreach (DataRow dr in MDevices.Rows)
                    {
                        try
                        {
                            // Only name (column 0) and e-mail (column 1) come from the cache. The
                            // other fields get fixed defaults: unchecked, empty strings, and
                            // MBColor "No".
                            bool lstItem = false;
                            string lstName = dr[0].ToString();
                            string lstEmailAddr = dr[1].ToString();
                            string lstDistName = "";
                            string lstAlias = "";
                            string lstIdentity = "";
                            string lstAccountType = "";
                            string lstColor = "No";
                            // WriteMobileDeviceUserstoDB adds a row per device, so a user with two
                            // devices has two cached rows but gets one list entry.
                            if (!NistboxEmail.Contains(lstEmailAddr))
                            {
                                NistboxEmail.Add(lstEmailAddr);
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    Listviewcollection.Add(new ListviewCol() { Tag = lstEmailAddr, MBItem = lstItem, MBName = lstName, MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor });
                                    lvwSelectedUsers.ItemsSource = Listviewcollection;
                                }));                               

                            }                        
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
                        }
                    }

                    // Binds once more after the loop, so the list is bound even if no row reached
                    // the add step.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lvwSelectedUsers.ItemsSource = Listviewcollection;
                    }));
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        generatebutton.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        lblRowCount.Visibility = Visibility.Visible;
                        pbStatus.Visibility = Visibility.Hidden;
                        // With UserCollection holding 2 items and 25 list entries, the label reads
                        // "2 selected of 25.".
                        lblRowCount.Content =string.Format("{0} selected of {1}.", UserCollection.Count, lvwSelectedUsers.Items.Count);
                    }));
                }
                else
                {
                    // With no rows even after a fetch, only the no-data label is shown.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoDataFound.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUsersForMobileDevices()", ex.Message);
            }
        }

        private void WriteMobileDeviceUserstoDB(string O365Username, string O365Password, string UriString, WSManConnectionInfo WSManConnInfo)
        {
            // Builds its own remote session from the given credentials, lists every mobile device,
            // looks up each device's user and writes one row per returned user, then reloads
            // MDevices. Exceptions never reach the caller. ServerTime is set after the write, or
            // directly when no rows were collected.
            try
            {            
                DateTime InvokedTime = DateTime.Now;
                // Overwrites the shared DestinationTableName, so this write and any later one that
                // relies on the field go to Cache_MobileDevices.
                DestinationTableName = "Cache_MobileDevices";
                // Nine string columns, without the Recipient Type and date columns of the group
                // cache. SqlBulkCopy maps them by position, so this order must match
                // Cache_MobileDevices.
                DataTable NToUpdate = new DataTable();
                NToUpdate.Columns.Add("Display Name");
                NToUpdate.Columns.Add("E-mail Address");
                NToUpdate.Columns.Add("Distinguished Name");
                NToUpdate.Columns.Add("Alias");
                NToUpdate.Columns.Add("Identity");
                NToUpdate.Columns.Add("ObjectType");
                NToUpdate.Columns.Add("Session Index");
                NToUpdate.Columns.Add("Current Date");
                NToUpdate.Columns.Add("Context Login");
                try
                {                    
                    System.Security.SecureString securestr = new System.Security.SecureString();
                    foreach (char c in O365Password) securestr.AppendChar(c);
                    PSCredential cred = new PSCredential(O365Username, securestr);

                    WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", cred);
                    // Uses Basic authentication, plus the IE proxy settings when getproxy returns
                    // true. Revocation checks are skipped, up to 4 redirects are followed, and
                    // opening and each operation may take up to 50000 ms.
                    connInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    if(AnalyticsDataCollection.getproxy())
                    { connInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig; }
                    connInfo.SkipRevocationCheck = true;
                    connInfo.MaximumConnectionRedirectionCount = 4;
                    connInfo.OpenTimeout = 50000;
                    connInfo.OperationTimeout = 50000;
                    Runspace Runspace = RunspaceFactory.CreateRunspace(connInfo);
                    PowerShell Powershell = null;
                    try
                    {
                        // The runspace belongs to this call alone and is released in the finally
                        // block, whatever happens in between.
                        Runspace.Open();

                        Powershell = PowerShell.Create();
                        PSCommand cmd1 = new PSCommand();
                        cmd1.AddCommand("Get-MobileDevice");
                        
                        cmd1.AddParameter("-ResultSize", "unlimited");
                        
                        Powershell.Commands = cmd1;
                        Powershell.Runspace = Runspace;
                        // -ResultSize unlimited keeps the device list from being cut off at the
                        // cmdlet's default limit.
                        Collection<PSObject> Psobject = Powershell.Invoke();
                        if (Psobject.Count > 0)
                        {
                            foreach (PSObject p in Psobject)
                            {
                                // A user with several devices is looked up and written once per
                                // device; UpdateMobileDeviceUsers later shows each address once.
                                string UserName = p.Properties["UserDisplayName"].Value.ToString();

                                Command command = new Command("Get-User");
                                command.Parameters.Add("Identity", UserName);
                                // The per-device Get-User runs in a new pipeline on the same open
                                // runspace, so no new remote session is opened per device.
                                Pipeline pipeline = Runspace.CreatePipeline();
                                pipeline.Commands.Add(command);
                                Collection<PSObject> Psobjectt = pipeline.Invoke();
                                if (Psobjectt.Count > 0)
                                {                                   
                                    foreach (PSObject pp in Psobjectt)
                                    {
                                        DataRow drow = NToUpdate.NewRow();
                                        drow["Display Name"] = pp.Properties["DisplayName"].Value.ToString();                                                                            
                                        // The user principal name serves as the e-mail address
                                        // here, unlike the group cache, which prefers the primary
                                        // SMTP address.
                                        drow["E-mail Address"] = pp.Properties["UserPrincipalName"].Value.ToString();                                        
                                        drow["Distinguished Name"] = pp.Properties["DistinguishedName"].Value.ToString();
                                        drow["Alias"] = "";
                                        drow["Identity"] = pp.Properties["Identity"].Value.ToString();
                                        drow["ObjectType"] = "";
                                        drow["Session Index"] = SessionIndex + 1;
                                        // Uses the same invariant-culture timestamp format as the
                                        // group cache, shared by every row of this run.
                                        drow["Current Date"] = AnalyticsDataCollection.ConvertValueToDbtype(InvokedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                        drow["Context Login"] = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                                        NToUpdate.Rows.Add(drow);
                                        NToUpdate.AcceptChanges();
                                    }                                    
                                }                                                              
                            }
                        }
                    }
                    catch (System.Management.Automation.Remoting.PSRemotingTransportException pe)
                    {
                        // Transport failures, such as connection or authentication errors from the
                        // remote session, are logged under their own label. In either catch, rows
                        // read before the failure are still written below.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - PSRemotingTransportException ", pe.Message);
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - RunSpaceOpen", ex.Message);                        
                    }
                    finally
                    {
                        if(Runspace != null)
                        {                           
                            Runspace.Dispose();
                            Runspace.Close();
                            Runspace = null;
                        }                        
                        
                        if (Powershell != null)
                            Powershell.Dispose();
                        Powershell=null;
                    }

                    // Same three-way write as WriteGroupUserstoDB: bulk copy for SQL Server,
                    // per-row INSERT text for OLE DB and SQLite, then MDevices reloaded from
                    // Cache_MobileDevices.
                    if (NToUpdate.Rows.Count > 0)
                    {
                        if (_connectionstring.ToString().ToLower().Contains("sqlconnection"))
                        {
                            SqlConnection sqlCon = (SqlConnection)_connectionstring;

                            try
                            {
                                sqlCon.Open();
                            }
                            catch (Exception)
                            { }
                            using (SqlBulkCopy sqlcopy = new SqlBulkCopy(sqlCon))
                            {
                                sqlcopy.BatchSize = 100;
                                sqlcopy.BulkCopyTimeout = 0;
                                sqlcopy.DestinationTableName = DestinationTableName;
                                sqlcopy.WriteToServer(NToUpdate);
                            }
                            MDevices = GetRecordsFromSQL(string.Format("[dbo].[{0}]", DestinationTableName), sqlCon, "");
                        }
                        else if (_connectionstring.ToString().ToLower().Contains("oledbconnection"))
                        {
                            OleDbConnection oleDbCon = (OleDbConnection)_connectionstring;
                            try
                            {
                                oleDbCon.Open();
                            }
                            catch { }
                            // Each row is inserted on its own; a failing row is logged and the
                            // rest continue.
                            foreach (DataRow dr in NToUpdate.Rows)
                            {
                                try
                                {
                                    StringBuilder strSQL = new StringBuilder();
                                    strSQL.Append(string.Format("INSERT INTO [{0}] ", DestinationTableName));
                                    strSQL.Append("(");
                                    foreach (DataColumn dc in NToUpdate.Columns)
                                    {
                                        try
                                        {
                                            strSQL.Append(string.Format("[{0}], ", dc.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }
                                    // Trims the final ", " to a space before the closing
                                    // parenthesis, as in the group write.
                                    strSQL.Remove(strSQL.Length - 2, 1);
                                    strSQL.Append(")");
                                    strSQL.Append(" VALUES (");

                                    foreach (DataColumn dc in NToUpdate.Columns)
                                    {
                                        string Values = dr[dc.ColumnName].ToString();
                                        if (Values == "")
                                        { Values = null; }
                                        object ConvertedValue = AnalyticsDataCollection.ConvertValueToDbtype(Values, dc.DataType.FullName);
                                        strSQL.Append(string.Format("{0}, ", ConvertedValue));
                                    }
                                    strSQL.Remove(strSQL.Length - 2, 1);
                                    strSQL.Append(")");
                                    string CommandString = strSQL.ToString();
                                    if (CommandString.ToLower().Contains("[["))
                                    {
                                        CommandString = CommandString.Replace("[[", "[");
                                    }
                                    if (CommandString.ToLower().Contains("]]"))
                                    {
                                        CommandString = CommandString.Replace("]]", "]");
                                    }

                                    OleDbCommand cmd = new OleDbCommand(CommandString, oleDbCon);

                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }
                            MDevices = GetRecordsFromMDB(DestinationTableName, oleDbCon, "");
                        }
                        else
                        {
                            // Any connection type other than SqlConnection or OleDbConnection is
                            // treated as SQLite.
                            SQLiteConnection sqlCon = (SQLiteConnection)_connectionstring;
                            try
                            {
                                sqlCon.Open();
                            }
                            catch
                            { }
                            // Same per-row INSERT text as the OLE DB branch above, run through
                            // SQLiteCommand.
                            foreach (DataRow dr in NToUpdate.Rows)
                            {
                                try
                                {
                                    StringBuilder strSQL = new StringBuilder();
                                    strSQL.Append(string.Format("INSERT INTO [{0}] ", DestinationTableName));
                                    strSQL.Append("(");
                                    foreach (DataColumn dc in NToUpdate.Columns)
                                    {
                                        try
                                        {
                                            strSQL.Append(string.Format("[{0}], ", dc.ColumnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                        }
                                    }
                                    strSQL.Remove(strSQL.Length - 2, 1);
                                    strSQL.Append(")");
                                    strSQL.Append(" VALUES (");
                                    foreach (DataColumn dc in NToUpdate.Columns)
                                    {
                                        string Values = dr[dc.ColumnName].ToString();
                                        if (Values == "")
                                        { Values = null; }
                                        object ConvertedValue = AnalyticsDataCollection.ConvertValueToDbtype(Values, dc.DataType.FullName);
                                        strSQL.Append(string.Format("{0}, ", ConvertedValue));
                                    }
                                    strSQL.Remove(strSQL.Length - 2, 1);
                                    strSQL.Append(")");
                                    string CommandString = strSQL.ToString();
                                    if (CommandString.ToLower().Contains("[["))
                                    {
                                        CommandString = CommandString.Replace("[[", "[");
                                    }
                                    if (CommandString.ToLower().Contains("]]"))
                                    {
                                        CommandString = CommandString.Replace("]]", "]");
                                    }

                                    SQLiteCommand cmd = new SQLiteCommand(CommandString, sqlCon);

                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);
                                }
                            }
                            MDevices = GetRecordsFromSQLite(DestinationTableName, sqlCon, "");
                        }
                        ServerTime = InvokedTime;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            lblLastUpdatedTime.Content = ServerTime.ToString();
                        }));
                        
                    }
                    else
                    {
                        // With no rows the database is left alone, but the last-updated time still
                        // moves to this run, unlike in WriteGroupUserstoDB.
                        ServerTime = InvokedTime;
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            lblLastUpdatedTime.Content = ServerTime.ToString();
                        }));
                        
                    }
                }
                catch (Exception) { }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", ex.Message);                
            }
        }

        // Extracta Data Section
        private void ExtractDataSection(object sender, DoWorkEventArgs e)
        {
            // Has the shape of a DoWork handler. DB_Connect runs first, and devices are fetched
            // only when MDevices holds rows after it.
            DB_Connect();
            if (MDevices.Rows.Count > 0)
            {
                FetchMobileDevices(MDevices);
            }
        }

        /// <summary>
        /// Left empty; nothing reports progress for this section.
        /// </summary>
        private void ExtractDataSectionProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }

        private void ExtractDataSectionWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Same completion step as the status section, run whether or not the extraction found
            // rows.
            DisableFeatures();
        }
    }
}
