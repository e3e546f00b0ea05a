/*
 * Collects mailbox records from Exchange Online over remote PowerShell, stores each run as a
 * numbered session in a local database table, and shows the shared mailboxes from the latest
 * session in a WPF grid. FillSharedFolderGrid is the reading side: it creates the table if needed,
 * finds the highest session number and loads that session's rows. If there is no session yet, or
 * the newest one is older than the retention setting, it calls EnumerateSharedFolder instead. That
 * method runs Get-Mailbox, inserts one row per mailbox under the next session number and, when
 * rows were written, calls FillSharedFolderGrid(false) to display them. Both methods choose the
 * ADO.NET provider from the dbType read from the settings file (0 OLE DB, 1 SQL Server, 2 SQLite)
 * and push UI changes through Dispatcher.BeginInvoke.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MailSuite.Support;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using PSObject = System.Management.Automation.PSObject;
using System.Data.SQLite;
using System.Data;
using SPOnlineReporter;

namespace IxneVio
{
    public partial class ChartingReportFour : UserControl
    {
        /// <summary>
        /// Fetches every mailbox from the tenant and appends them to GetMailbox_tbl as a new
        /// session. doCheck controls the loading panel. doHide suppresses user-facing messages:
        /// with it set, an empty or failed run only sets MainUI.chkEmptyStatus5. The table is
        /// created only by FillSharedFolderGrid, so the MAX query and the inserts here depend on it
        /// already existing.
        /// </summary>
        private void EnumerateSharedFolder(string UserName, string Password, bool doCheck, bool doHide)
        {
            if (doCheck == true)
            {
                LoadingPanelStart();
            }

            try
            {
                // The status text is posted asynchronously through the dispatcher, so this method
                // does not wait for the UI thread before it starts the database and PowerShell
                // work.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    objStatusUpdater.OnProcessStatusUpdate((String)("Collecting report data..."));
                }));
            }
            catch (Exception e1)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateSharedFolder - Collecting Data ", e1.Message);
            }

            int sessionID;

            // Starts as an empty string so that, if the MAX query below throws and is swallowed,
            // the ToString check still sees "" and numbering restarts at 1.
            object dbMaxSession = "";
            string Tableinsert = "GetMailbox_tbl";
            DatabaseSettings DbO5 = new DatabaseSettings();

            string logFolder = Common.getLogFOlder();
            // The settings XML sits under the log folder, for example <logFolder>\Pelvera Office
            // 365 Management Suite Settings\ServerSettings.XML.
            string logfile = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");


            string server = string.Empty;
            string dbname = string.Empty;
            string authen = string.Empty;

            Int16 authenticationType1 = 0;
            Int16 dbType = 0;

            // Returns an open connection typed as object and fills dbType through the ref
            // argument; every later cast to OleDbConnection, SqlConnection or SQLiteConnection is
            // chosen by that dbType.
            object dbCon11 = DbO5.GetSqlServerSettingsFromXML(logfile, ref authenticationType1, ref server, ref dbname, ref authen, ref dbType, Valuestore.TenantName);

            // One timestamp, cut to whole seconds, is shared by every row of this run and is
            // written to the Refreshed On column.
            Object txtDateTimeSession = ToWholeSeconds(System.DateTime.Now);

            try
            {
                // Each provider branch runs the same MAX query, using the command type that
                // matches the cast connection.
                if (dbType == 0)
                {
                    OleDbConnection cone = ((OleDbConnection)dbCon11);
                    SqlConnection myConn1 = new SqlConnection();

                    using (OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + Tableinsert, cone))
                    {
                        dbMaxSession = cmd.ExecuteScalar();
                    }

                }
                else if (dbType == 1)
                {
                    SqlConnection cone = ((SqlConnection)dbCon11);
                    OleDbConnection myConn1 = new OleDbConnection();
                    using (SqlCommand cmd = new SqlCommand("select MAX([MSession IndexID]) from " + Tableinsert, cone))
                    {
                        dbMaxSession = cmd.ExecuteScalar();
                    }

                }
                else if (dbType == 2)
                {
                    SQLiteConnection cone = ((SQLiteConnection)dbCon11);
                    OleDbConnection myConn1 = new OleDbConnection(); 
                    using (SQLiteCommand cmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + Tableinsert, cone))
                    {
                        dbMaxSession = cmd.ExecuteScalar();
                    }
                }
            }
            catch
            {

            }

            // On an empty table, MAX returns DBNull, whose ToString is "", so the session becomes
            // 1. If the current maximum is 7, this run's rows are stored under 8.
            if (!string.IsNullOrEmpty(dbMaxSession.ToString()))
            {
                sessionID = int.Parse(dbMaxSession.ToString());
                sessionID++;
            }
            else
            {
                sessionID = 1;
            }

            try
            {
                System.Security.SecureString ssOfficePassword = new System.Security.SecureString();
                PSCredential Credential = null;
                Runspace remoteRunspace = null;
                // Without MFA, a fresh runspace is opened with the stored user name and password
                // on every call and is closed again in the finally block below.
                if (!Valuestore.UseMFA)
                {
                    // PSCredential requires a SecureString, so the plain password is copied into
                    // one character by character.
                    foreach (var ch1 in Password)
                    {
                        ssOfficePassword.AppendChar(ch1);
                    }

                    Credential = new PSCredential(UserName, ssOfficePassword);

                    // Uses WSMan Basic authentication against the Exchange Online remote
                    // PowerShell endpoint, with the Exchange configuration name as the shell URI.
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", Credential)

                    {
                        AuthenticationMechanism = AuthenticationMechanism.Basic,
                    };
                    // When getproxy reports a proxy, the connection takes its proxy settings from
                    // the Internet Explorer configuration.
                    if (getproxy())
                    {
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    }

                    // Allows up to four redirections; the open and operation timeouts are in
                    // milliseconds, so 50000 is 50 seconds.
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    connectionInfo.OpenTimeout = 50000;
                    connectionInfo.OperationTimeout = 50000;

                    remoteRunspace = RunspaceFactory.CreateRunspace(connectionInfo);

                    remoteRunspace.Open();
                }
                else
                {
                    // errorString receives ConnectToMFA's error text, which is not read
                    // afterwards.
                    string errorString = string.Empty;

                    // The first MFA call connects and caches the runspace. Later calls replace the
                    // cached runspace with a new connection only if it is in the Closed state.
                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref errorString, out remoteRunspace, "");
                        Valuestore.RegularRunspace = remoteRunspace;
                    }
                    else
                    {
                        remoteRunspace = Valuestore.RegularRunspace;

                        if (remoteRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref errorString, out remoteRunspace, "");
                            Valuestore.RegularRunspace = remoteRunspace;
                        }
                    }

                }

                {
                    // The block only scopes the PowerShell pipeline so that its finally clause can
                    // release the pipeline and, without MFA, the runspace.
                    PowerShell powershell = null;

                    try
                    {
                        powershell = PowerShell.Create();
                        PSCommand psCommand = new PSCommand();

                        psCommand.AddCommand("Get-Mailbox");
                        // ResultSize Unlimited makes Get-Mailbox return every mailbox in the
                        // tenant rather than its default page size.
                        psCommand.AddParameter("ResultSize", "Unlimited");
                       

                        powershell.Commands = psCommand;
                        powershell.Runspace = remoteRunspace;
                        // Invoke runs synchronously and collects the full output before any row is
                        // written, so a large tenant is held in memory at once.
                        Collection<PSObject> psOutput = powershell.Invoke();
                        // Export and email are enabled as soon as output exists, before any row
                        // has been inserted.
                        if (psOutput.Count > 0)
                        {

                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                            {
                                btnExport.IsEnabled = true;
                                btnEmail.IsEnabled = true;
                            }));


                            // A single list is reused for every mailbox and cleared at the start
                            // of each iteration.
                            List<object> csvRow = new List<object>();

                            foreach (var psobj in psOutput)
                            {
                                try
                                {

                                    // A cancel request is handed to the status updater; once
                                    // isProcessEnded is true, the remaining mailboxes are still
                                    // iterated but none is written.
                                    if (objStatusUpdater.IsCancelRequested)
                                    {
                                        objStatusUpdater.CancelProcess();
                                    }

                                    if (!isProcessEnded)
                                    {
                                        csvRow.Clear();
                                        // Slot order matters because later code reads the row by
                                        // index: 0 Name, 1 DisplayName, 2 Identity, 3 Alias, 4
                                        // UsageLocation, 5 PrimarySmtpAddress, 6 AccountDisabled,
                                        // 7 WhenMailboxCreated, 8 WhenCreated, 9 WhenChanged, 10
                                        // IsShared.
                                        csvRow.Add(GetPropertyText(psobj, "Name"));
                                        csvRow.Add(GetPropertyText(psobj, "DisplayName"));
                                        csvRow.Add(GetPropertyText(psobj, "Identity"));
                                        csvRow.Add(GetPropertyText(psobj, "Alias"));
                                        csvRow.Add(GetPropertyText(psobj, "UsageLocation"));
                                        csvRow.Add(GetPropertyText(psobj, "PrimarySmtpAddress"));
                                        csvRow.Add(GetPropertyText(psobj, "AccountDisabled"));
                                        // The three date properties are stored as raw values
                                        // rather than text, so the conversions below can read them
                                        // directly.
                                        csvRow.Add(psobj.Properties["WhenMailboxCreated"].Value);
                                        csvRow.Add(psobj.Properties["WhenCreated"].Value);
                                        csvRow.Add(psobj.Properties["WhenChanged"].Value);
                                        csvRow.Add(GetPropertyText(psobj, "IsShared"));

                                        // Convert.ToDateTime on a null value yields
                                        // DateTime.MinValue, so a missing date becomes that value
                                        // rather than an error. Each date is then cut to whole
                                        // seconds.
                                        Object createdate = ToWholeSeconds(Convert.ToDateTime(csvRow[7], CultureInfo.InvariantCulture));
                                        Object mailboxcreatedate = ToWholeSeconds(Convert.ToDateTime(csvRow[8], CultureInfo.InvariantCulture));
                                        Object modifieddate = ToWholeSeconds(Convert.ToDateTime(csvRow[9], CultureInfo.InvariantCulture));

                                        // A true value in any letter case becomes "Yes" and any
                                        // other non-null value becomes "No"; a null keeps the
                                        // DBNull placed by GetPropertyText.
                                        if (psobj.Properties["AccountDisabled"].Value != null)
                                        {
                                            if (psobj.Properties["AccountDisabled"].Value.ToString().ToLower() == "true")
                                            {
                                                csvRow[6] = "Yes";
                                            }
                                            else
                                            {
                                                csvRow[6] = "No";
                                            }
                                        }

                                        // IsShared is normalised the same way, and
                                        // FillSharedFolderGrid later keeps only the rows whose
                                        // value is exactly "Yes".
                                        if (psobj.Properties["IsShared"].Value != null)
                                        {
                                            if (psobj.Properties["IsShared"].Value.ToString().ToLower() == "true")
                                            {
                                                csvRow[10] = "Yes";
                                            }
                                            else
                                            {
                                                csvRow[10] = "No";
                                            }
                                        }

                                        // The INSERT names no columns, so these 13 values must
                                        // follow the table's column order from the CREATE TABLE
                                        // statements, ending with the session number and the run
                                        // timestamp.
                                        object[] insertValues = { csvRow[0], csvRow[1], csvRow[2], csvRow[3], csvRow[4], csvRow[5], csvRow[6], createdate, mailboxcreatedate, modifieddate, csvRow[10], sessionID, txtDateTimeSession };


                                        if (dbType == 0)
                                        {
                                            OleDbConnection cone = ((OleDbConnection)dbCon11);
                                            // OLE DB takes "?" placeholders bound by position, so
                                            // the "@p" names given to its parameters only need to
                                            // be added in the same order.
                                            using (OleDbCommand cmd = new OleDbCommand(BuildInsertQuery(Tableinsert, insertValues.Length, true), cone))
                                            {
                                                for (int i = 0; i < insertValues.Length; i++)
                                                {
                                                    // A null slot is sent as DBNull.Value, because a
                                                    // parameter whose value is null would not be sent as
                                                    // SQL NULL.
                                                    cmd.Parameters.AddWithValue("@p" + i, insertValues[i] ?? DBNull.Value);
                                                }
                                                cmd.ExecuteNonQuery();
                                            }

                                        }
                                        else if (dbType == 1)
                                        {
                                            SqlConnection cone = ((SqlConnection)dbCon11);
                                            using (SqlCommand cmd = new SqlCommand(BuildInsertQuery(Tableinsert, insertValues.Length, false), cone))
                                            {
                                                for (int i = 0; i < insertValues.Length; i++)
                                                {
                                                    cmd.Parameters.AddWithValue("@p" + i, insertValues[i] ?? DBNull.Value);
                                                }
                                                cmd.ExecuteNonQuery();
                                            }

                                        }
                                        else if (dbType == 2)
                                        {
                                            SQLiteConnection cone = ((SQLiteConnection)dbCon11);
                                            using (SQLiteCommand cmd = new SQLiteCommand(BuildInsertQuery(Tableinsert, insertValues.Length, false), cone))
                                            {
                                                for (int i = 0; i < insertValues.Length; i++)
                                                {
                                                    cmd.Parameters.AddWithValue("@p" + i, insertValues[i] ?? DBNull.Value);
                                                }
                                                cmd.ExecuteNonQuery();
                                            }
                                        }

                                        // iCount is a shared field; it counts successful inserts
                                        // and decides below whether the grid is refreshed.
                                        iCount = iCount + 1;

                                    }
                                }
                                catch (Exception firstex)
                                {
                                    // A failure on one mailbox, whether in conversion or in its
                                    // insert, is logged and the loop moves on to the next mailbox.
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateSharedFolder - foreach", firstex.Message);
                                }
                            }
                            // Reloading the grid happens only for a visible run that wrote at
                            // least one row; with doHide set, the data is stored but nothing is
                            // shown.
                            if ((doHide == false) && (iCount != 0))
                            {
                                FillSharedFolderGrid(false);
                            }
                        }
                        else
                        {
                            // No mailboxes at all: a visible run shows the no-data state, and a
                            // hidden run only raises the empty flag.
                            if (doHide == false)
                            {
                                DataNotAvailable();
                            }
                            else
                            {
                                MainUI.chkEmptyStatus5 = true;
                            }
                        }
                    }
                    catch (System.Management.Automation.Remoting.PSRemotingTransportException e_Exception)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateSharedFolder - PSRemotingTransportException ", e_Exception.Message);

                        if (doHide == false)
                        {
                            ConnectionNotAvailable("Unable to connect with your Office365 tenant. Please check your network connection and try again");
                        }
                        else
                        {
                            MainUI.chkEmptyStatus5 = true;
                        }
                    }
                    catch (Exception e_Exception)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateSharedFolder - RunSpaceOpen", e_Exception.Message);

                        if (doHide == true)
                        {
                            MainUI.chkEmptyStatus5 = true;
                        }
                    }
                    finally
                    {
                        try
                        {
                            // Only the per-call Basic-auth runspace is closed; the MFA runspace
                            // stays cached in Valuestore for later calls.
                            if (Valuestore.UseMFA == false)
                            {
                                remoteRunspace.Close();
                                remoteRunspace.Dispose();
                                remoteRunspace = null;
                            }
                            // Any exception here, including from a pipeline that was never
                            // created, is caught and logged by the handler below.
                            powershell.Dispose();
                            powershell = null;
                            Credential = null;
                        }
                        catch (Exception e_Exception)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateSharedFolder - RunSpaceClose", e_Exception.Message);
                        }
                    }
                }
            }
            catch (Exception e_Exception)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateSharedFolder - PsCredentials", e_Exception.Message);

                if (doHide == false)
                {
                    ConnectionNotAvailable("Unable to connect with your Office365 tenant. Please check your network connection and try again");
                }
                else
                {
                    MainUI.chkEmptyStatus5 = true;
                }
                if (doCheck == true)
                {
                    LoadingPanelStop(false);
                }
            }

            // The panel is stopped whatever was written; an empty or failed run's message stays
            // in place of the grid.
            if (doCheck == true)
            {
                LoadingPanelStop(false);
            }

        }

        /// <summary>
        /// Returns the property as text, or DBNull.Value when its value is null, so the value can
        /// go straight into a command parameter.
        /// </summary>
        private static object GetPropertyText(PSObject psobj, string propertyName)
        {
            object value = psobj.Properties[propertyName].Value;
            return value == null ? (object)DBNull.Value : value.ToString();
        }

        /// <summary>
        /// Formats the time to seconds and parses it back, which drops fractions of a second; for
        /// example, 10:15:30.750 becomes 10:15:30. Both steps use the invariant culture, so the
        /// round trip does not depend on machine settings.
        /// </summary>
        private static DateTime ToWholeSeconds(DateTime value)
        {
            return DateTime.ParseExact(value.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static string BuildInsertQuery(string tableName, int valueCount, bool positional)
        {
            string[] names = new string[valueCount];
            for (int i = 0; i < valueCount; i++)
            {
                names[i] = positional ? "?" : "@p" + i;
            }
            return "Insert into [" + tableName + "] Values(" + string.Join(",", names) + ")";
        }

        /// <summary>
        /// Shows the latest stored session, collecting a new one first when there is none or it has
        /// expired. doStart selects the "last run" status message and stops the loading panel at
        /// the end. This method and EnumerateSharedFolder call each other: the first asks for fresh
        /// data and the second asks for a redisplay only after writing rows.
        /// </summary>
        public void FillSharedFolderGrid(bool doStart)
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    // The message shown depends on the call: doStart means an initial check,
                    // isProcessEnded means a cancelled collection, and anything else is a reload
                    // after new data.
                    if (doStart == true)
                    {
                        objStatusUpdater.OnProcessStatusUpdate((String)("Checking report data from last run..."));
                    }
                    else if (isProcessEnded)
                    {
                        objStatusUpdater.OnProcessStatusUpdate((String)("Cancellation in process..."));
                    }
                    else
                    {
                        objStatusUpdater.OnProcessStatusUpdate((String)("Loading report data..."));
                    }
                }));
            }
            catch (Exception e1)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillSharedFolderGrid - Loading Report ", e1.Message);
            }

            try
            {
                DataTable grdGroupTable = new DataTable();

                string Tableinsert = "GetMailbox_tbl";
                object dbMaxSession = "";
                DatabaseSettings DbO5 = new DatabaseSettings();

                string logFolder = Common.getLogFOlder();
                string logfile = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string server = string.Empty;
                string dbname = string.Empty;
                string authen = string.Empty;

                Int16 authenticationType1 = 0;
                Int16 dbType = 0;


                object dbCon11;

                dbCon11 = DbO5.GetSqlServerSettingsFromXML(logfile, ref authenticationType1, ref server, ref dbname, ref authen, ref dbType, Valuestore.TenantName);


                // DoesTableExistInDatabase receives one slot per provider type; only the slot
                // matching dbType holds the real connection, and the others are new unopened
                // objects.
                if (dbType == 0)
                {
                    OleDbConnection cone = ((OleDbConnection)dbCon11);
                    SqlConnection myConn1 = new SqlConnection(); SQLiteConnection myConn2 = new SQLiteConnection();
                    bool doesTableExist = DoesTableExistInDatabase(Tableinsert, myConn1, cone, myConn2, dbType);
                    if (!doesTableExist)
                    {
                        // The column types follow each provider's dialect: LONGTEXT for OLE DB,
                        // nvarchar(max) for SQL Server and plain nvarchar for SQLite. The column
                        // order is the order the positional inserts rely on.
                        using (OleDbCommand cmd = new OleDbCommand("CREATE TABLE [" + Tableinsert + "] ([User Name] LONGTEXT, [Display Name] LONGTEXT, [Identity] LONGTEXT, [Alias] LONGTEXT, [Location] LONGTEXT, [Mail Address] LONGTEXT, [Account Disabled] LONGTEXT, [Created Date] datetime, [Mailbox When Created] datetime, [Modified Date] datetime, [IsShared] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)", cone))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }

                    using (OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + Tableinsert, cone))
                    {
                        dbMaxSession = cmd.ExecuteScalar();
                    }

                }
                else if (dbType == 1)
                {
                    SqlConnection cone = ((SqlConnection)dbCon11);
                    OleDbConnection myConn1 = new OleDbConnection(); SQLiteConnection myConn2 = new SQLiteConnection();
                    bool doesTableExist = DoesTableExistInDatabase(Tableinsert, cone, myConn1, myConn2, dbType);
                    if (!doesTableExist)
                    {
                        using (SqlCommand cmd = new SqlCommand("CREATE TABLE " + Tableinsert + " ([User Name] [nvarchar](max) NULL, [Display Name][nvarchar](max) NULL, [Identity][nvarchar](max) NULL, [Alias] [nvarchar](max)  NULL, [Location] [nvarchar](max) NULL, [Mail Address] [nvarchar](max) NULL, [Account Disabled] [nvarchar](max) NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", cone))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    using (SqlCommand cmd = new SqlCommand("select MAX([MSession IndexID]) from " + Tableinsert, cone))
                    {
                        dbMaxSession = cmd.ExecuteScalar();
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection cone = new SqlConnection(); OleDbConnection myConn1 = new OleDbConnection();
                    SQLiteConnection myConn2 = (SQLiteConnection)dbCon11;

                    bool doesTableExist = DoesTableExistInDatabase(Tableinsert, cone, myConn1, myConn2, dbType);
                    if (!doesTableExist)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE " + Tableinsert + " ([User Name] [nvarchar] NULL, [Display Name][nvarchar] NULL, [Identity][nvarchar] NULL, [Alias] [nvarchar]  NULL, [Location] [nvarchar] NULL, [Mail Address] [nvarchar] NULL, [Account Disabled] [nvarchar] NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", myConn2))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + Tableinsert, myConn2))
                    {
                        dbMaxSession = cmd.ExecuteScalar();
                    }
                }

                // An empty result means the table has no sessions yet, so the else branch at the
                // end collects data instead of reading.
                if (!string.IsNullOrEmpty(dbMaxSession.ToString()))
                {
                    if (dbType == 0)
                    {
                        OleDbConnection cone = ((OleDbConnection)dbCon11);
                        // The session number comes from the database's own MAX result, so it is
                        // concatenated into the query text rather than passed as a parameter.
                        string getGroupInfoQuery = "select * from " + Tableinsert + " where [MSession IndexID] = " + (int)dbMaxSession + "";

                        using (OleDbCommand cmd = new OleDbCommand(getGroupInfoQuery, cone))
                        {
                            using (OleDbDataAdapter oleDA = new OleDbDataAdapter(cmd))
                            {
                                oleDA.Fill(grdGroupTable);
                            }
                        }

                    }
                    else if (dbType == 1)
                    {
                        SqlConnection cone = ((SqlConnection)dbCon11);
                        string getGroupInfoQuery = "select * from " + Tableinsert + " where [MSession IndexID] = " + (int)dbMaxSession + "";

                        using (SqlCommand cmd = new SqlCommand(getGroupInfoQuery, cone))
                        {
                            using (SqlDataAdapter oleDA = new SqlDataAdapter(cmd))
                            {
                                oleDA.Fill(grdGroupTable);
                            }
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection cone = ((SQLiteConnection)dbCon11);

                        // SQLite returns integer aggregates as a 64-bit value, and unboxing that
                        // with (int) would throw, so the number is parsed from its text instead.
                        int sessionid = int.Parse(dbMaxSession.ToString());

                        string getGroupInfoQuery = "select * from " + Tableinsert + " where [MSession IndexID] = " + sessionid + "";

                        using (SQLiteCommand cmd = new SQLiteCommand(getGroupInfoQuery, cone))
                        {
                            using (SQLiteDataAdapter oleDA = new SQLiteDataAdapter(cmd))
                            {
                                oleDA.Fill(grdGroupTable);
                            }
                        }
                    }
                    if (grdGroupTable.Rows.Count != 0)
                    {

                        // All rows of a session share the same Refreshed On value, so the last row
                        // gives the time of the run.
                        txtDateTime = grdGroupTable.Rows[grdGroupTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();

                        // isAdded is a one-shot flag: the first load that finds data rearranges
                        // the controls and clears it.
                        if (isAdded == true)
                        {
                            ControlRearrange();
                            isAdded = false;
                        }

                        var columnNames = grdGroupTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "MSession IndexID" && x.ColumnName != "Refreshed On" && x.ColumnName != "Display Name" && x.ColumnName != "Identity" && x.ColumnName != "Mailbox When Created" && x.ColumnName != "IsShared").Select(x => x.ColumnName).ToArray<string>();

                        // TimeSpan.Days counts whole days only. For example, data refreshed 3 days
                        // and 5 hours ago gives 3, so with a retention of 3 the check fails and a
                        // new collection is started.
                        if ((DateTime.Now - Convert.ToDateTime(txtDateTime)).Days < Valuestore.DataRetentionSettings)
                        {
                            // Only shared mailboxes are shown; rows with "No" or a null IsShared
                            // are left out of the grid.
                            var results = grdGroupTable.AsEnumerable()
                          .Where(myRow => myRow.Field<string>("IsShared") == "Yes")
                          .OrderBy(myRow => myRow.Field<string>("IsShared"));


                            if (results.Count() != 0)
                            {

                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate () { btnExport.IsEnabled = true; btnEmail.IsEnabled = true; }));

                                // Everything inside this delegate touches controls, so it runs on
                                // the UI thread; the query is enumerated again there by
                                // CopyToDataTable.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                                {
                                    grdUser.Columns.Clear();
                                    grdUser.ItemsSource = null;
                                    grdUserTable = results.CopyToDataTable();

                                    if (grdUserTable.Rows.Count > 0)
                                    {
                                        // One text column is created per data column and bound by
                                        // name. Width fits the cell contents, kept between 150 and
                                        // 300 pixels, and text wraps in both display and edit
                                        // mode.
                                        foreach (DataColumn column in grdUserTable.Columns)
                                        {
                                            DataGridTextColumn col = new DataGridTextColumn();
                                            col.Header = column.ColumnName;
                                            col.Binding = new Binding(column.ColumnName);
                                            col.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            col.MaxWidth = 300;
                                            col.MinWidth = 150;

                                            Style style = new Style(typeof(TextBlock));
                                            style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            col.ElementStyle = style;

                                            Style style1 = new Style(typeof(System.Windows.Controls.TextBox));
                                            style1.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            col.EditingElementStyle = style1;

                                            grdUser.Columns.Add(col);

                                        }
                                    }

                                    lblNumDays1.Content = "List of Shared Mailboxes";

                                    // The sorted view becomes the grid source. dtDialogBox1 is a
                                    // copy of it in the same User Name order, and RemoveColumns is
                                    // given the six helper and hidden columns.
                                    DataView view = grdUserTable.DefaultView;
                                    view.Sort = "User Name asc";
                                    grdUser.ItemsSource = view;
                                    view = grdUser.ItemsSource as DataView;
                                    dtDialogBox1 = view.ToTable();

                                    dtDialogBox1.Columns.RemoveColumns(new string[] { "IsShared", "Identity", "Display Name", "Mailbox When Created", "Refreshed On","MSession IndexID" });

                                    grdUser.HorizontalAlignment = HorizontalAlignment.Left;

                                    lblChartRefreshText.Text = grdGroupTable.Rows[grdGroupTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                                }));

                            }
                            else
                            {
                                // Rows exist for the session, but none of them is shared, so the
                                // no-data state is shown rather than a new collection.
                                DataNotAvailable();
                            }
                        }
                        else
                        {

                            // The data has expired, so a visible collection runs now; when it
                            // writes rows, it calls back here with doStart false to display them.
                            EnumerateSharedFolder(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false, false);
                        }
                    }
                    else
                    {
                        DataNotAvailable();
                    }
                }
                else
                {
                    // No session stored yet, so the first collection is started with the saved
                    // credentials.
                    EnumerateSharedFolder(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false, false);
                }
                if (doStart == true)
                {
                    LoadingPanelStop(false);
                }

            }
            catch (Exception e_Exception)
            {
                // Any failure in reading, table creation or the nested collection is logged here
                // only; the grid keeps whatever it showed before.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillSharedFolderGrid - End", e_Exception.Message);
            }

        }
    }
}
