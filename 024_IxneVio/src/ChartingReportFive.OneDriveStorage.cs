/*
 * Collects OneDrive storage figures for selected Office 365 users, stores them as a numbered run
 * in the configured Access, SQL Server or SQLite database, and shows the latest run in the report
 * grid. EnumerateOneDriveStorage creates the table when it is missing and takes the next run
 * number. It then lists users through the MSOnline PowerShell module, reads each chosen user's
 * personal site usage through SharePoint client contexts, granting site admin rights for the read
 * when needed, and inserts one row per user. FillOneDriveStorage loads the highest run into the
 * grid; a normal enumeration that wrote rows calls it itself.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SPOnlineReporter;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Data.Common;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.UI;
using Microsoft.SharePoint.Client.UserProfiles;
using MailSuite.Support;
using System.Collections.ObjectModel;

namespace IxneVio
{
    public partial class ChartingReportFive
    {
        #region Get data from server
        /// <summary>
        /// Method to connect with the server and get data
        /// </summary>
        private void EnumerateOneDriveStorage(string AdminAccountname, string AdminAccountpassword, bool fillData, bool doRefresh)
        {
            // The loading panel is shown only when fillData is set, and the matching
            // LoadingPanelStop at the end checks the same flag.
            if (fillData)
            {
                LoadingPanelStart();
            }

            try
            {
                // Status text is queued on the UI dispatcher asynchronously, so this method can
                // run off the UI thread; if queuing fails, the error is only logged and collection
                // goes on.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    thread.OnProcessStatusUpdate("Collecting report data...");
                }));
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateOneDriveStorage - Collecting Data ", ex.Message);// Write log
            }

            Int32 indexid;
            // Starts as an empty string so that the run number falls back to 1 below when the
            // table is newly created or the database type matches none of the three branches.
            object frsindexid = "";
            string sqltbl = "GetOneDriveStorage_tbl";
            // One timestamp is taken before any user is read, so every row of this run carries the
            // same Refreshed On value, which FillOneDriveStorage later shows as the run's refresh
            // time.
            object datetime = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");

            //Connect and Read offline database
            DatabaseSettings _databaseSettings = new DatabaseSettings();
            var rootOfPath = getLogFOlder();

            // The settings file sits in a fixed subfolder of the log folder; for example, a root
            // of C:\Logs gives C:\Logs\Pelvera Office 365 Management Suite
            // Settings\ServerSettings.XML.
            var xmlfilepath = $"{rootOfPath}\\{"Pelvera Office 365 Management Suite Settings"}\\{"ServerSettings"}.XML";

            string adress = string.Empty;
            string connectionUsername = string.Empty;
            string ConnectionPassword = string.Empty;
            short authMode = 0;
            short databaseType = 0;
            // The ref arguments are filled from the file for the current tenant, but only
            // databaseType is read afterwards, to decide which concrete connection type conn is
            // cast to in each branch.
            var conn = _databaseSettings.GetSqlServerSettingsFromXML(xmlfilepath, ref authMode, ref adress, ref connectionUsername, ref ConnectionPassword, ref databaseType, Valuestore.TenantName);

            if (databaseType == (int)SPOnlineReporter.DatabaseType.MSAccess)
            {
                OleDbConnection connAccess = (OleDbConnection)conn;

                // DoesTableExistInDatabase takes one connection per provider, so the providers not
                // in use get new, empty instances and only the cast connection carries the stored
                // settings.
                SqlConnection connSql = new SqlConnection();
                SQLiteConnection connSQLite = new SQLiteConnection();

                if (!DoesTableExistInDatabase(sqltbl, connSql, connAccess, connSQLite, (int)SPOnlineReporter.DatabaseType.MSAccess))
                {
                    // Access has no nvarchar, so the text columns are LONGTEXT and the numbers
                    // double; the seven columns match the SQL Server and SQLite layouts one for
                    // one.
                    string sql = "CREATE TABLE [" + sqltbl + "] ([User Name] LONGTEXT, [URL] LONGTEXT, [Allocated(MB)] double, [Used(MB)] double, [Usage %] double, [MSession IndexID] integer, [Refreshed On] datetime)";
                    using (OleDbCommand command = new OleDbCommand(sql, connAccess))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                else
                {
                    // MAX over the run column gives the last run number; on an existing but empty
                    // table it returns DBNull, whose string form is empty, so the run number still
                    // starts at 1.
                    using (OleDbCommand cmdMax = new OleDbCommand("select MAX([MSession IndexID]) from " + sqltbl, connAccess))
                    {
                        frsindexid = cmdMax.ExecuteScalar();
                    }

                }
            }
            else if (databaseType == (int)SPOnlineReporter.DatabaseType.MSSqlServer)
            {
                // Same steps for SQL Server, with nvarchar(max) text columns and nullable float
                // columns.
                SqlConnection connSql = (SqlConnection)conn;
                OleDbConnection connAccess = new OleDbConnection();
                SQLiteConnection connSQLite = new SQLiteConnection();

                if (!DoesTableExistInDatabase(sqltbl, connSql, connAccess, connSQLite, (int)SPOnlineReporter.DatabaseType.MSSqlServer))
                {
                    string sql = "CREATE TABLE " + sqltbl + " ([User Name] [nvarchar](max) NULL, [URL] [nvarchar](max) NULL, [Allocated(MB)] [float] NULL, [Used(MB)] [float] NULL, [Usage %] [float] Null, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                    using (SqlCommand command = new SqlCommand(sql, connSql))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqlCommand cmdMax = new SqlCommand("select MAX([MSession IndexID]) from " + sqltbl, connSql))
                    {
                        frsindexid = cmdMax.ExecuteScalar();
                    }
                }
            }
            else if (databaseType == (int)DatabaseType.SQLite)
            {

                SqlConnection connSql = new SqlConnection();
                OleDbConnection connAccess = new OleDbConnection();

                SQLiteConnection connSQLite = (SQLiteConnection)conn;

                if (!DoesTableExistInDatabase(sqltbl, connSql, connAccess, connSQLite, (int)SPOnlineReporter.DatabaseType.SQLite))
                {
                    // SQLite accepts the bracketed SQL Server type names and maps them through its
                    // type-affinity rules, so the same layout works without a length on nvarchar.
                    string sql = "CREATE TABLE " + sqltbl + " ([User Name] [nvarchar] NULL, [URL] [nvarchar] NULL, [Allocated(MB)] [float] NULL, [Used(MB)] [float] NULL, [Usage %] [float] Null, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                    using (SQLiteCommand command = new SQLiteCommand(sql, connSQLite))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand cmdMax = new SQLiteCommand("select MAX([MSession IndexID]) from " + sqltbl, connSQLite))
                    {
                        frsindexid = cmdMax.ExecuteScalar();
                    }
                }
            }
            // For example, a MAX of 7 gives "7", which is parsed and raised to 8 for this run; an
            // empty string (new table, empty table or unmatched database type) gives 1.
            if (!string.IsNullOrEmpty(frsindexid.ToString()))
            {
                indexid = Int32.Parse(frsindexid.ToString());
                indexid = indexid + 1;
            }
            else
            {
                indexid = 1;
            }

            ///Connecting to the server and getting details
            try
            {
                //Getting Admin account
                SecureString passWord1 = new SecureString();
                // The plain password is copied char by char into a SecureString because
                // PSCredential accepts its password only in that form.
                char[] password = AdminAccountpassword.ToCharArray();
                foreach (char c in password)
                    passWord1.AppendChar(c);
                // The URL of the report's existing context is kept for the client context that
                // resolves each user and profile.
                var replaceUrl = ManagerUsersReport.context.Url;
                PSCredential Credentials = new PSCredential(AdminAccountname, passWord1);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", Credentials);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;

                if (getproxy())
                {
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;
                Runspace runSpace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powershell = null;
                try
                {
                    //Creating Runspace connection
                    InitialSessionState initialSession = InitialSessionState.CreateDefault();
                    //WE CAN USE MSONLINE MODULE
                    initialSession.ImportPSModule(new[] { "MSOnline" });

                    // The runspace that is opened and used for the cmdlets below is built from the
                    // default session state with the MSOnline module imported.
                    runSpace = RunspaceFactory.CreateRunspace(initialSession);
                    runSpace.Open();

                    powershell = PowerShell.Create();
                    //CONNECT WITH MSONLINE MODULE
                    PSCommand onlcmd = new PSCommand();
                    // Connect-MsolService runs first in the same runspace and signs in with the
                    // admin credential, which the Get-MsolUser call below depends on.
                    onlcmd.AddCommand("Connect-MsolService");
                    onlcmd.AddParameter("Credential", Credentials);
                    powershell.Commands = onlcmd;
                    powershell.Runspace = runSpace;
                    powershell.Invoke();
                    //GET ALL USERS FROM MSONLINE MODULE
                    PSCommand ActivateUserCmds = new PSCommand();
                    ActivateUserCmds.AddCommand("Get-MsolUser");
                    // All is added as a switch with no value, so every user is requested rather
                    // than only the cmdlet's default page of results.
                    ActivateUserCmds.AddParameter("All");
                    powershell.Commands = ActivateUserCmds;
                    powershell.Runspace = runSpace;
                    //INVOKE THE COMMANDS IN RUNSPACE
                    Collection<PSObject> psCollection = null;
                    try
                    {
                        // An error here is only logged; psCollection then stays null, and the
                        // method takes the no-data or empty-status branch below instead of
                        // throwing.
                        psCollection = powershell.Invoke();
                    }
                    catch (Exception ps)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateOneDriveStorage", "Powershell.Invoke - " + ps.Message);// Write log
                    }

                    //GETTING SPCONTEXT
                    ClientContext cont = null;

                    // cont is bound to the kept root URL and is used to resolve each user and read
                    // their profile; each personal site gets its own context, cont2, further down.
                    cont = GetClientContext(ManagerUsersReport.ODAuthenticationComboBox, replaceUrl, AdminAccountname, AdminAccountpassword);
                    ///Looping user
                    if (psCollection != null)
                    {
                        // Only users whose UserPrincipalName is a key of
                        // Valuestore.RecipientCollection are processed; the key list is rebuilt
                        // for every user tested.
                        foreach (PSObject odsearch in psCollection.Where(x => Valuestore.RecipientCollection.Keys.ToList().Contains(x.Properties["UserPrincipalName"].Value.ToString())).Select(y => y))
                        {
                            if (Valuestore.RecipientCollection.Keys.Contains(odsearch.Properties["UserPrincipalName"].Value.ToString()))
                            {
                                try
                                {
                                    // Cancellation does not leave the loop: while cancelRequested
                                    // is true, the remaining users are still iterated but each one
                                    // is skipped.
                                    if (thread.IsCancelRequested)
                                    {
                                        thread.CancelProcess();
                                    }

                                    if (!this.cancelRequested)
                                    {
                                        string UrlSite = "";
                                        string loginname = odsearch.Properties["UserPrincipalName"].Value.ToString();
                                        string strUName = odsearch.Properties["DisplayName"].Value.ToString();

                                        try
                                        {
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                                            {
                                                thread.OnProcessStatusUpdate("Collecting report data for  " + strUName);
                                            }));
                                        }
                                        catch (Exception progressEx)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateOneDriveStorage - Progress Bar Name ", progressEx.Message);// Write log
                                        }
                                        string IsLicensed = odsearch.Properties["IsLicensed"].Value.ToString();
                                        string PastwordExpire = string.Empty;

                                        // A missing PasswordNeverExpires value counts as "false",
                                        // so such users fail the check below and get no row.
                                        if (odsearch.Properties["PasswordNeverExpires"].Value != null)
                                        {
                                            PastwordExpire = odsearch.Properties["PasswordNeverExpires"].Value.ToString();
                                        }
                                        else
                                        {
                                            PastwordExpire = "false";
                                        }

                                        // Both values are compared as lower-case text, so a
                                        // Boolean's "True" matches; only licensed users whose
                                        // passwords never expire are measured.
                                        if (IsLicensed.ToLower() == "true" && PastwordExpire.ToLower() == "true")
                                        {
                                            // EnsureUser resolves the UPN to a site user, and its
                                            // LoginName, not the UPN, is what PeopleManager is
                                            // queried with.
                                            var userUPN = cont.Web.EnsureUser(loginname);
                                            cont.Load(userUPN);
                                            cont.ExecuteQuery();
                                            var upmloader = new PeopleManager(cont);
                                            var personPropertiesCC = upmloader.GetPropertiesFor(userUPN.LoginName);
                                            // Only Email, DisplayName and PersonalUrl are loaded;
                                            // PersonalUrl becomes the site whose usage is read.
                                            cont.Load(personPropertiesCC, user1 => user1.Email, user1 => user1.DisplayName, user1 => user1.PersonalUrl);
                                            cont.ExecuteQuery();
                                            UrlSite = personPropertiesCC.PersonalUrl;
                                            string textOfStatusBlock = odsearch.Properties["DisplayName"].Value.ToString();
                                            currentUserDisplayName = personPropertiesCC.DisplayName.ToString();
                                            // Profiles whose PersonalUrl contains person.aspx are
                                            // skipped, so no row is written for them.
                                            if (!UrlSite.ToLower().Contains("person.aspx"))
                                            {
                                                ClientContext cont2 = null;
                                                // Stays false when the admin check throws, which
                                                // makes the code grant access below and revoke it
                                                // again in the finally block.
                                                bool isdministrator = false;
                                                try
                                                {
                                                    cont2 = GetClientContext(ManagerUsersReport.ODAuthenticationComboBox, UrlSite, AdminAccountname, AdminAccountpassword);
                                                    var context = cont2;
                                                    var user = context.Web.EnsureUser(AdminAccountname);
                                                    context.Load(user);
                                                    context.ExecuteQuery();
                                                    if (user.IsSiteAdmin)
                                                    {
                                                        isdministrator = true;
                                                    }
                                                    else
                                                    {
                                                        isdministrator = false;
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    ActiveErrorLogWriter.WriteToLog(logSource, "GetAllRecipientsInfo() - OneDrive", ex.Message);// Write log
                                                }

                                                // The admin account is granted site admin rights
                                                // through the root context only when it was not
                                                // already one, before Site.Usage is read.
                                                if (!isdministrator)
                                                {
                                                    GrantSiteAdminAccess(UrlSite, true, AdminAccountname, cont);
                                                }
                                                try
                                                {
                                                // Only the Usage property of the site is requested
                                                // from the server.
                                                cont2.Load(cont2.Site, conSite => conSite.Usage);
                                                cont2.ExecuteQuery();
                                                UsageInfo usage = cont2.Site.Usage;
                                                long varStorage = usage.Storage;
                                                // Storage is divided by 1,000,000, giving decimal
                                                // megabytes; for example, 500,000,000 gives 500.
                                                double storageAllocated = (double.Parse(varStorage.ToString())) / (1000000);
                                                // StoragePercentageUsed is scaled by 100; for
                                                // example, 0.0005 gives 0.05.
                                                double varPercent = usage.StoragePercentageUsed * 100;
                                                // Storage is divided by the percentage to reach the
                                                // total that the percentage refers to: 500 * 100 /
                                                // 0.05 = 1,000,000. A percentage of 0 gives Infinity
                                                // in double arithmetic (NaN when storage is also 0)
                                                // rather than an exception.
                                                double varUsed = Math.Round((storageAllocated * (100)) / (varPercent), 4);
                                                // Divided by 1024 and rounded to two places:
                                                // 1,000,000 / 1024 = 976.56.
                                                double varUsedGB = Math.Round(varUsed / 1024, 2);

                                                // The insert names no columns, so the values must
                                                // follow the column order of the CREATE TABLE
                                                // statements above. All values except the run number
                                                // are bound as parameters, in placeholder order.
                                                string strinprt1 = "Insert into " + sqltbl + " Values(@UserName, @Url, @Used, @Allocated, @Percent," + indexid + ", @RefreshedOn)";
                                                // The same six values are bound for each provider;
                                                // only the connection and command types differ
                                                // between the branches.
                                                if (databaseType == (int)SPOnlineReporter.DatabaseType.MSAccess)
                                                {
                                                    OleDbConnection connAccess = (OleDbConnection)conn;
                                                    using (OleDbCommand cmdAccess = new OleDbCommand(strinprt1, connAccess))
                                                    {
                                                        cmdAccess.Parameters.AddWithValue("@UserName", textOfStatusBlock);
                                                        cmdAccess.Parameters.AddWithValue("@Url", UrlSite);
                                                        cmdAccess.Parameters.AddWithValue("@Used", varUsedGB);
                                                        cmdAccess.Parameters.AddWithValue("@Allocated", Math.Round(storageAllocated, 2));
                                                        cmdAccess.Parameters.AddWithValue("@Percent", Math.Round(varPercent, 4));
                                                        cmdAccess.Parameters.AddWithValue("@RefreshedOn", datetime);
                                                        cmdAccess.ExecuteNonQuery();
                                                    }
                                                }
                                                else if (databaseType == (int)SPOnlineReporter.DatabaseType.MSSqlServer)
                                                {
                                                    SqlConnection connSql = (SqlConnection)conn;
                                                    using (SqlCommand cmdSql = new SqlCommand(strinprt1, connSql))
                                                    {
                                                        cmdSql.Parameters.AddWithValue("@UserName", textOfStatusBlock);
                                                        cmdSql.Parameters.AddWithValue("@Url", UrlSite);
                                                        cmdSql.Parameters.AddWithValue("@Used", varUsedGB);
                                                        cmdSql.Parameters.AddWithValue("@Allocated", Math.Round(storageAllocated, 2));
                                                        cmdSql.Parameters.AddWithValue("@Percent", Math.Round(varPercent, 4));
                                                        cmdSql.Parameters.AddWithValue("@RefreshedOn", datetime);
                                                        cmdSql.ExecuteNonQuery();
                                                    }
                                                }
                                                else if (databaseType == (int)DatabaseType.SQLite)
                                                {
                                                    SQLiteConnection connSQLite = (SQLiteConnection)conn;
                                                    using (SQLiteCommand cmdSQLite = new SQLiteCommand(strinprt1, connSQLite))
                                                    {
                                                        cmdSQLite.Parameters.AddWithValue("@UserName", textOfStatusBlock);
                                                        cmdSQLite.Parameters.AddWithValue("@Url", UrlSite);
                                                        cmdSQLite.Parameters.AddWithValue("@Used", varUsedGB);
                                                        cmdSQLite.Parameters.AddWithValue("@Allocated", Math.Round(storageAllocated, 2));
                                                        cmdSQLite.Parameters.AddWithValue("@Percent", Math.Round(varPercent, 4));
                                                        cmdSQLite.Parameters.AddWithValue("@RefreshedOn", datetime);
                                                        cmdSQLite.ExecuteNonQuery();
                                                    }
                                                }

                                                // processedCount grows only after a successful
                                                // insert and is not reset in this method; after the
                                                // loop it decides whether the grid is reloaded.
                                                processedCount++;
                                                }
                                                finally
                                                {
                                                // The finally block revokes the access granted above
                                                // even when reading usage or inserting fails; rights
                                                // stay when the account was already admin or the
                                                // user's login contains the admin account name.
                                                if (!userUPN.LoginName.ToLower().Contains(AdminAccountname.ToLower()) && !isdministrator)
                                                {
                                                    GrantSiteAdminAccess(UrlSite, false, AdminAccountname, cont);
                                                }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure for one user is logged here, and the loop moves
                                    // on to the next user.
                                    ActiveErrorLogWriter.WriteToLog(logSource, "Foreach", ex.Message);// Write log
                                }
                            }
                        }

                        //END OF EACH LOOP
                        if (doRefresh == false && processedCount != 0)
                        {
                            // The grid is reloaded only after a normal run that wrote at least one
                            // row, that is, when processedCount is non-zero.
                            FillOneDriveStorage(false);
                        }
                    }
                    else if (doRefresh == false)
                    {
                        // psCollection is null only when Get-MsolUser failed; a normal run then
                        // shows the no-data panel, while a refresh run only sets
                        // MainUI.chkEmptyStatus5.
                        NodataPanel();
                    }
                    else
                    {
                        MainUI.chkEmptyStatus5 = true;
                    }
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException psremoting)
                {
                    ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateOneDriveStorage - PSRemotingTransportException ", psremoting.Message);
                    // Transport failures show the connection error in a normal run; a refresh run
                    // sets the empty-status flag instead.
                    if (!doRefresh)
                        ShowConnectionError();
                    else
                        MainUI.chkEmptyStatus5 = true;
                }

                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateOneDriveStorage - RunSpaceOpen", ex.Message);
                    // Other failures are logged, and only a refresh run records them through the
                    // flag.
                    if (doRefresh)
                        MainUI.chkEmptyStatus5 = true;
                }
                finally
                {
                    //DISPOSE RUNSPACE OBJECT
                    try
                    {
                        // Cleanup runs whatever happened above; if one step throws, the steps
                        // after it are skipped and the error is only logged.
                        runSpace.Close();
                        runSpace.Dispose();
                        runSpace = null;
                        powershell.Dispose();
                        powershell = null;
                        Credentials = null;
                    }
                    catch (Exception ps2)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateOneDriveStorage - RunSpaceClose", ps2.Message);// Write log
                    }
                }



            }
            catch (Exception ex)
            {
                // Errors from building the credential, or from any catch or cleanup step above,
                // end here and are only logged.
                ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateOneDriveStorage - PsCredentials", ex.Message);
            }

            // The loading panel started for requested data is stopped, whatever was written.
            if (fillData)
            {
                LoadingPanelStop(false);
            }
        }
        #endregion
        #region Filldata to table
        /// <summary>
        /// Method to load the data of the latest run into the grid
        /// </summary>
        public void FillOneDriveStorage(bool doStart)
        {
            try
            {
                // The status text depends on the call: doStart gets the last-run message,
                // otherwise cancelRequested selects the cancellation message over the plain
                // loading one.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
               {

                   if (doStart)
                       thread.OnProcessStatusUpdate("Checking report data from last run...");
                   else if (this.cancelRequested)
                       thread.OnProcessStatusUpdate("Cancellation in process...");
                   else
                     thread.OnProcessStatusUpdate("Loading report data...");



               }));
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "FillOneDriveStorage - Loading Report ", ex.Message);// Write log
            }
            try
            {
                //Loading data

                string connectionstr = "GetOneDriveStorage_tbl";
                string[] columnNames = new string[] { };
                // Only the rows are cleared; the columns of reportData remain, and Fill below
                // appends the new rows to them.
                reportData.Rows.Clear();
                DatabaseSettings _databaseSettings = new DatabaseSettings();
                var rootOfPath = getLogFOlder();

                var xmlfilepath = $"{rootOfPath}\\{"Pelvera Office 365 Management Suite Settings"}\\{"ServerSettings"}.XML";

                string adress = string.Empty;
                string connectionUsername = string.Empty;
                string ConnectionPassword = string.Empty;
                short authMode = 0;
                short databaseType = 0;
                // Same settings lookup as in EnumerateOneDriveStorage, so this method also works
                // when it is called on its own with doStart.
                var conn = _databaseSettings.GetSqlServerSettingsFromXML(xmlfilepath, ref authMode, ref adress, ref connectionUsername, ref ConnectionPassword, ref databaseType, Valuestore.TenantName);

                if (databaseType == (int)SPOnlineReporter.DatabaseType.MSAccess)
                {
                    OleDbConnection connAccess = (OleDbConnection)conn;
                    // The subquery keeps only rows of the highest MSession IndexID, the latest
                    // run; for example, with runs 1 to 3 stored, only run 3's rows are loaded, and
                    // an empty table yields none.
                    using (OleDbCommand cmd = new OleDbCommand("select * from " + connectionstr + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + connectionstr + ")", connAccess))
                    {
                        using (OleDbDataAdapter adpt = new OleDbDataAdapter(cmd))
                        {
                            adpt.Fill(reportData);
                        }
                    }
                }
                else if (databaseType == (int)SPOnlineReporter.DatabaseType.MSSqlServer)
                {
                    SqlConnection connSql = (SqlConnection)conn;
                    using (SqlCommand cmd = new SqlCommand("select * from " + connectionstr + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + connectionstr + ")", connSql))
                    {
                        using (SqlDataAdapter adpt = new SqlDataAdapter(cmd))
                        {
                            adpt.Fill(reportData);
                        }
                    }
                }
                else if (databaseType == (int)DatabaseType.SQLite)
                {
                    SQLiteConnection connSQLite = (SQLiteConnection)conn;
                    using (SQLiteCommand cmd = new SQLiteCommand("select * from " + connectionstr + " where [MSession IndexID] IN (select MAX([MSession IndexID]) from " + connectionstr + ")", connSQLite))
                    {
                        using (SQLiteDataAdapter adpt = new SQLiteDataAdapter(cmd))
                        {
                            adpt.Fill(reportData);
                        }
                    }
                }

                if (reportData.Rows.Count != 0)
                {
                    // All rows of a run share one Refreshed On value, so the last row's stamp
                    // stands for the whole run.
                    txtDateTime = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                    // ControlRearrange runs only once, on the first load that finds data.
                    if (this.NeedsInitialization)
                    {
                        ControlRearrange();
                        this.NeedsInitialization = false;
                    }
                    // The run number, the refresh time and Allocated(MB) are left out of the
                    // column selector and the first-time grid layout.
                    columnNames = reportData.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "MSession IndexID" && x.ColumnName != "Refreshed On" && x.ColumnName != "Allocated(MB)").Select(x => x.ColumnName).ToArray();

                    // The block touches WPF controls, so it is queued on the dispatcher; it runs
                    // asynchronously, and the steps after it in this method do not wait for it.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        this.reportGrid.Visibility = Visibility.Visible;
                        reportGrid.Columns.Clear();
                        reportGrid.ItemsSource = null;

                        //If Columns name are empty then design the table
                        if (selectedColumns.Count == 0)
                        {
                            columnSelector.Items.Clear();
                            foreach (var column in columnNames)
                            {
                                var comboBoxItem = new ComboBoxItem();
                                var checkBox = new CheckBox();
                                // Handlers are attached before IsChecked is set, so setting it to
                                // true raises Checked once for each column as the selector is
                                // filled.
                                checkBox.Checked += ColumnCheckBox_Checked;
                                checkBox.Unchecked += ColumnCheckBox_Unchecked;
                                checkBox.Content = column;
                                checkBox.IsChecked = true;
                                comboBoxItem.Content = checkBox;
                                this.columnSelector.Items.Add(comboBoxItem);
                                //
                                //Table Design
                                var NewColumn = new DataGridTextColumn();
                                NewColumn.Header = column;
                                NewColumn.Binding = new Binding(column);
                                NewColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                // MinWidth and MaxWidth are both 300, so each column is 300 wide
                                // whatever its content; the wrapping styles below let long text
                                // grow in height instead.
                                NewColumn.MaxWidth = 300;
                                NewColumn.MinWidth = 300;
                                Style style = new Style(typeof(TextBlock));
                                style.Setters.Add(new Setter(TextBlock.TextWrappingProperty,
                                TextWrapping.Wrap));
                                NewColumn.ElementStyle = style;

                                Style stye = new Style(typeof(TextBox));
                                stye.Setters.Add(new Setter(TextBox.TextWrappingProperty,
                                    TextWrapping.Wrap));

                                NewColumn.EditingElementStyle = stye;

                                reportGrid.Columns.Add(NewColumn);
                            }
                        }
                        else
                        {
                            // When a column selection already exists, RebuildColumns builds the
                            // grid columns from it instead.
                            RebuildColumns();
                        }
                        titleLabel.Content = "OneDrive Storage";
                        DataView dv = reportData.DefaultView;
                        // The sort is set on reportData's default view, so the grid and the table
                        // copied from it both list users alphabetically.
                        dv.Sort = "User Name asc";
                        reportGrid.ItemsSource = dv;
                        DataView dataView = reportGrid.ItemsSource as DataView;

                        // ToTable copies the rows in the view's sorted order; the run columns are
                        // then dropped from the copy, while Allocated(MB) stays, and cachedTable
                        // is set to null whenever a new displayTable is built.
                        displayTable = dataView.ToTable();
                        var columnsToRemove = new[] { "Refreshed On", "MSession IndexID" };
                        displayTable.Columns.RemoveColumns(columnsToRemove);
                        cachedTable = null;

                        reportGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        this.lastRefreshedText.Text = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                    }));
                }
                else
                {
                    // Reached when the latest run has no rows, which happens only when the table
                    // is empty.
                    NodataPanel();
                }

                // On start-up the last stored run is shown first, and then
                // LoadingPanelStop(false) is called.
                if (doStart)
                {
                    // Only the start-up call stops the panel here; EnumerateOneDriveStorage passes
                    // false and stops its own panel when fillData was set.
                    LoadingPanelStop(false);
                }

            }
            catch (Exception ex)
            {
                // Any failure while reading the rows or building the grid, such as a table that
                // does not exist yet, is logged here.
                ActiveErrorLogWriter.WriteToLog(logSource, "FillOneDriveStorage - End", ex.Message);// Write log
            }
        }
        #endregion
    }
}
