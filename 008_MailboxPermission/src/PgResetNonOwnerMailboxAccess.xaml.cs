/*
 * Loads a cached list of mailboxes from a SQL Server, OLE DB or SQLite table into a checkable WPF
 * list view, and fetches fresh data from Exchange Online through remote PowerShell when the cache
 * read returns no rows. Page load and the refresh button each start a BackgroundWorker that runs
 * generateData or UpdateListViewMailboxes off the UI thread, so list and label changes go through
 * the Dispatcher. Each fetch that returns mailboxes is stored under the next session index, and
 * every read keeps only rows with the highest index, so the view shows the newest snapshot.
 * Ticking a row records its address in MailboxCollection, and the find button re-marks rows that
 * match the search text.
 */
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.UI;
using MailSuite.Support;
using ZalvaVik;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    public partial class PgResetNonOwnerMailboxAccess : Page
    {
        private const String ModuleName = "ResetMailboxAccess";

        #region Variables

        public List<string> lstmailboxes = new List<string>();

        /// <summary>
        /// Reference to the datatable
        /// </summary>
        private DataTable dt_viewload = new DataTable();

        /// <summary>
        /// Name of the cache table. generateData sets it to Cache_Mailbox before any read, insert
        /// or table check uses it. The SQL Server reads wrap it as [dbo].[name], and the other
        /// stores mostly wrap it as [name].
        /// </summary>
        public string TableName = string.Empty;

        public string Type = string.Empty;

        /// <summary>
        /// Connection variable for the Database
        /// </summary>
        object ConnDatabase;

        /// <summary>
        /// Highest Session Index that tablecreate found in the cache table; a fetch writes its rows
        /// with this value plus one. When the table is empty the Max query yields a database null
        /// and the cast or parse fails into a catch, so the field keeps its previous value,
        /// starting at 0. The first fetch into an empty table therefore writes session 1.
        /// </summary>
        int maxsessionindex;
        /// <summary>
        /// Latest Current Date read by tablecreate. For the same reason as maxsessionindex, it
        /// keeps its construction-time value when the table is empty.
        /// </summary>
        DateTime maxcurrentdate = DateTime.Now;

        #endregion

        #region Worker Variables

        /// <summary>
        /// Worker started on page load. The fetch loop also checks this worker's
        /// CancellationPending flag for each mailbox.
        /// </summary>
        BackgroundWorker objBackgroundFetch = new BackgroundWorker();

        /// <summary>
        /// Worker started by the refresh button. btnRefresh_Click replaces it with a new instance
        /// on each run and does not start it while either worker is busy.
        /// </summary>
        BackgroundWorker objBackgroundFetch1 = new BackgroundWorker();

        #endregion

        #region "Constructor"

        public PgResetNonOwnerMailboxAccess()
        {
            InitializeComponent();
        }

        #endregion

        #region "Span background"
        public List<ListviewCol> itemcollection = new List<ListviewCol>();
        /// <summary>
        /// Mailboxes currently ticked in the list, keyed by e-mail address, with the display name
        /// stored twice in the array. The checkbox handlers maintain it, and ribbonBtnFind_Click
        /// leaves it untouched when it rebuilds the list.
        /// </summary>
        public Dictionary<String, string[]> MailboxCollection = new Dictionary<string, string[]>();
        /// <summary>
        /// Progress and loading controls created in code. The fetch shows them through the
        /// Dispatcher, and both worker completion handlers hide them again.
        /// </summary>
        public System.Windows.Controls.ProgressBar lblProgressbar = new System.Windows.Controls.ProgressBar();
        public System.Windows.Controls.Label lblLoadingText = new System.Windows.Controls.Label();
        public string MBName { get; set; }
        public string MBEmailAddress { get; set; }
        public bool MBItem { get; set; }

        /// <summary>
        /// Runs the initial load off the UI thread: a fresh worker calls generateData. Its
        /// completion handler is raised on the thread that called RunWorkerAsync, here the UI
        /// thread, and hides the loading controls.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            objBackgroundFetch = new BackgroundWorker();
            objBackgroundFetch.DoWork += objBackgroundFetch_DoWork;
            objBackgroundFetch.RunWorkerCompleted += objBackgroundFetch_RunWorkerCompleted;
            objBackgroundFetch.RunWorkerAsync();
        }

        private void objBackgroundFetch_DoWork(object sender, DoWorkEventArgs e)
        {
            generateData();
        }

        private void objBackgroundUpdate_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        private void objBackgroundFetch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lblProgressbar.Visibility = System.Windows.Visibility.Hidden;
            lblLoadingText.Visibility = System.Windows.Visibility.Hidden;
        }

        

        #endregion

        #region Others
        /// <summary>
        /// Points the page at the Cache_Mailbox table and builds the server-settings XML path from
        /// the folder that getLogFOlder returns. It then asks DatabaseSettings for the connection
        /// object and keeps it in ConnDatabase for every later read, insert and table check. The
        /// object's type decides which reader fills dt_viewload. UpdateListViewMailboxes then
        /// either shows those rows or, when there are none, fetches from the service first.
        /// </summary>
        private void generateData()
        {
            TableName = "Cache_Mailbox";
            // On the first load this runs before ConnDatabase is assigned. UpdateListViewMailboxes
            // calls tablecreate again before inserting, once the connection exists, and that call
            // is the one that sets maxsessionindex for the fetch.
            tablecreate("Cache_Mailbox");

            DatabaseSettings SqlSettings = new DatabaseSettings();
            var logFolder = getLogFOlder();

            // Settings file path in the form <log folder>\<settings folder>\ServerSettings.XML; if
            // getLogFOlder returned an empty string, the path starts with a backslash.
            var filename = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string password =string.Empty;
            string servername = string.Empty;
            string userName = string.Empty;
            short authenticationMode=0;
            short dbType=0;

            // Fills the ref arguments from the XML for the current tenant and returns the
            // connection. The code below uses only the returned object, casting it to
            // SqlConnection, OleDbConnection or SQLiteConnection.
            ConnDatabase = SqlSettings.GetSqlServerSettingsFromXML(@filename, ref authenticationMode, ref servername, ref userName, ref password, ref dbType, Valuestore.TenantName);

            // Dispatch uses the lowercased ToString text of the connection, which for these
            // Component-derived classes is the type name. The SQLite type name contains
            // sqliteconnection, which does not match sqlconnection, so SQLite connections reach
            // the final branch.
            if (ConnDatabase.ToString().ToLower().Contains("sqlconnection"))
            {
                SqlConnection connsql = (SqlConnection)ConnDatabase;
                dt_viewload = getRecordsFromSql(string.Format("[dbo].[{0}]", TableName), connsql, "");
            }
            else if (ConnDatabase.ToString().ToLower().Contains("oledbconnection"))
            {
                OleDbConnection connmdb = (OleDbConnection)ConnDatabase;
                dt_viewload = getRecordsFromMdb(string.Format("[{0}]", TableName), connmdb, "");
            }
            else
            {
                // Anything that is neither SQL Server nor OLE DB is treated as SQLite. Any other
                // connection type throws InvalidCastException here, and generateData has no catch,
                // so the worker ends with that error.
                SQLiteConnection conln = (SQLiteConnection)ConnDatabase;
                dt_viewload = getRecordsFromLocalSqlite(string.Format("[{0}]", TableName), conln, "");
            }

            // The readers log any error and return an empty table, so dt_viewload is empty both
            // when the table holds no rows and when the read failed. Either case triggers a live
            // fetch.
            UpdateListViewMailboxes();
        }
        /// <summary>
        /// Reacts only to a process named Mailbox by re-running the list update; errors are logged
        /// and not rethrown.
        /// </summary>
        private void StatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            try
            {
                var processName = e.ProcessName;
                if (processName == "Mailbox")
                {
                    UpdateListViewMailboxes();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "objStatusUpdater_ProcessStart", ex.Message);
            }
        }
        /// <summary>
        /// Shows cached mailboxes, fetching them first when dt_viewload has no rows. The fetch
        /// signs in to the Exchange Online remote PowerShell endpoint with the stored user name and
        /// password and runs Get-Mailbox for all mailboxes. It stamps each row with the next
        /// session index, the fetch time and the Windows login, then writes the rows to the store
        /// behind ConnDatabase. Afterwards it rereads the newest session, so dt_viewload holds what
        /// was stored. It runs on a worker thread, so control access goes through
        /// Dispatcher.Invoke.
        /// </summary>
        private void UpdateListViewMailboxes()
        {
            try
            {
                if (dt_viewload.Rows.Count == 0)
                {
                    // Invoke blocks the worker until the UI thread has made the loading controls
                    // visible.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblProgressbar.Visibility = System.Windows.Visibility.Visible;
                        lblLoadingText.Visibility = System.Windows.Visibility.Visible;
                    }));
                    // Creates the table if needed and reloads maxsessionindex from it. The earlier
                    // read closed the connection, and this call reopens it.
                    tablecreate(TableName);
                    DataTable objdtmailbox = new DataTable();
                    SecureString ssPwd = new SecureString();

                    // PSCredential needs a SecureString, so the plain password is copied into one
                    // character by character; an empty password gives an empty SecureString.
                    string password = Valuestore.Password;
                    for (int x = 0; x < password.Length; x++)
                    {
                        char c = Convert.ToChar(password[x]);
                        ssPwd.AppendChar(c);
                    }

                    PSCredential objCred = new PSCredential(Valuestore.UserName, ssPwd);

                    // Remote session to the Exchange Online PowerShell endpoint. It uses Basic
                    // authentication, the Internet Explorer proxy configuration, and allows up to
                    // four connection redirects.
                    WSManConnectionInfo connInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", objCred);
                    connInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    connInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    connInfo.MaximumConnectionRedirectionCount = 4;
                    Runspace myRunspace = RunspaceFactory.CreateRunspace(connInfo);

                    // Taken once, so every row of this fetch carries the same Current Date.
                    DateTime currentDate = DateTime.Now;
                    PowerShell powershell = null;
                    try
                    {
                        myRunspace.Open();
                        powershell = PowerShell.Create().AddCommand("Get-Mailbox");

                        // Requests every mailbox instead of the cmdlet's default result limit.
                        powershell.AddParameter("-ResultSize", "unlimited");

                        powershell.Runspace = myRunspace;

                        var psObjects = powershell.Invoke();
                        // These columns are untyped, so each has DataType System.String, which
                        // decides how convertvaluetodbtype formats them below. Their order must
                        // match the cache table's column order. SqlBulkCopy without column
                        // mappings maps by ordinal, and the list builder below reads the display
                        // name and address from columns 0 and 1.
                        objdtmailbox.Columns.Add("Display Name");
                        objdtmailbox.Columns.Add("E-mail Address");
                        objdtmailbox.Columns.Add("Distinguished Name");
                        objdtmailbox.Columns.Add("Alias");
                        objdtmailbox.Columns.Add("Identity");
                        objdtmailbox.Columns.Add("ObjectType");
                        objdtmailbox.Columns.Add("Recipient Type");
                        objdtmailbox.Columns.Add("Session Index");
                        objdtmailbox.Columns.Add("Current Date");
                        objdtmailbox.Columns.Add("Context Login");

                        foreach (var psObject in psObjects)
                        {
                            // Adds no more rows once the page-load worker has a cancellation
                            // pending. It also leaves out the mailbox whose display name is
                            // Discovery Search Mailbox.
                            if (!objBackgroundFetch.CancellationPending && psObject.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                            {
                                var dr = objdtmailbox.NewRow();
                                dr["Display Name"] = psObject.Properties["DisplayName"].Value.ToString();
                                dr["E-mail Address"] = psObject.Properties["primarysmtpaddress"].Value.ToString();
                                dr["Distinguished Name"] = psObject.Properties["DistinguishedName"].Value.ToString();
                                dr["Alias"] = psObject.Properties["Alias"].Value.ToString();
                                dr["Identity"] = psObject.Properties["Identity"].Value.ToString();
                                dr["ObjectType"] = "";
                                dr["Recipient Type"] = "";
                                // Every row of one fetch shares maxsessionindex + 1. For example,
                                // it is 4 when the table already holds sessions up to 3, so later
                                // reads that keep only the maximum index return just this fetch.
                                dr["Session Index"] = maxsessionindex+1;
                                // The time is first written as MM/dd/yyyy HH:mm:ss text. It is
                                // then parsed back with the invariant culture and reformatted as
                                // yyyy-MM-dd HH:mm:ss, which is the text the row stores.
                                dr["Current Date"] = convertvaluetodbtype(currentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                // Records which Windows account ran the fetch, as domain and user
                                // name joined by a backslash.
                                dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                objdtmailbox.Rows.Add(dr);
                                objdtmailbox.AcceptChanges();
                            }
                        }
                        // Nothing is written when the service returned no usable mailboxes, so
                        // dt_viewload stays empty and the list is built empty.
                        if (objdtmailbox.Rows.Count > 0)
                        {
                            if (ConnDatabase.ToString().ToLower().Contains("sqlconnection"))
                            {

                                SqlConnection sqldb = (SqlConnection)ConnDatabase;
                                try
                                {
                                    // tablecreate normally leaves the connection open. In that
                                    // case Open throws, and the empty catch lets the bulk copy
                                    // continue on the connection that is already open.
                                    sqldb.Open();

                                }
                                catch
                                { }

                                using (SqlBulkCopy objbulk = new SqlBulkCopy(sqldb))
                                {
                                    // Rows go to the server in batches of 100, and a timeout of 0
                                    // removes the time limit on the copy.
                                    objbulk.BatchSize = 100;
                                    objbulk.BulkCopyTimeout = 0;
                                    objbulk.DestinationTableName = TableName;
                                    objbulk.WriteToServer(objdtmailbox);
                                }
                                // The reread closes the connection and leaves dt_viewload holding
                                // only the newest session's rows.
                                dt_viewload = getRecordsFromSql(string.Format("[dbo].[{0}]", TableName), sqldb, "");

                            }
                            else
                            {
                                // OLE DB and SQLite connections share one path through the
                                // DbConnection base class, and each mailbox row becomes its own
                                // INSERT statement built as text.
                                DbConnection oledb = (DbConnection)ConnDatabase;
                                try
                                {
                                    oledb.Open();
                                }
                                catch
                                { }
                                // A row that fails is logged and skipped, and the remaining rows
                                // are still inserted.
                                foreach (DataRow row in objdtmailbox.Rows)
                                {
                                    try
                                    {
                                        // Builds text of the form INSERT INTO [Cache_Mailbox]
                                        // ([Display Name], ..., [Context Login]) VALUES (...).
                                        StringBuilder sb = new StringBuilder();
                                        sb.Append(string.Format("INSERT INTO [{0}] ", TableName));
                                        sb.Append("(");
                                        foreach (DataColumn dc in objdtmailbox.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", dc.ColumnName));
                                            }
                                            catch (Exception E)
                                            {
                                                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "GenerateData", E.Message);
                                            }
                                        }

                                        // Removes only the comma of the trailing comma and space,
                                        // so the list ends with a space before the closing
                                        // parenthesis, as in [Context Login] ).
                                        sb.Remove(sb.Length - 2, 1);
                                        sb.Append(")");
                                        sb.Append(" VALUES (");

                                        foreach (DataColumn dc in objdtmailbox.Columns)
                                        {
                                            // Empty cells become null, so convertvaluetodbtype
                                            // returns SqlString.Null, whose text is Null.
                                            // ObjectType and Recipient Type are set to empty text
                                            // for every fetched row, so they are inserted as SQL
                                            // NULL.
                                            string val = row[dc.ColumnName].ToString();
                                            if (val == "")
                                            {
                                                val = null;
                                            }

                                            // Every column here is a string column, so each value
                                            // takes the default case and comes back single-quoted
                                            // with inner quotes doubled; for example, it's becomes
                                            // 'it''s'. The Session Index and Current Date texts
                                            // are quoted too, and the database converts them.
                                            object dbvalue = convertvaluetodbtype(val, dc.DataType.FullName);
                                            sb.Append(string.Format("{0}, ", dbvalue));
                                        }

                                        sb.Remove(sb.Length - 2, 1);

                                        string stq = sb.Append(")").ToString();
                                        // Collapses doubled brackets anywhere in the statement
                                        // text, value literals included, so a value containing [[
                                        // or ]] is stored with single brackets.
                                        if (stq.ToLower().Contains("[["))
                                        {
                                            stq = stq.Replace("[[", "[");
                                        }
                                        if (stq.ToLower().Contains("]]"))
                                        {
                                            stq = stq.Replace("]]", "]");
                                        }
                                        DbCommand cmd = oledb.CreateCommand();
                                        cmd.CommandText = stq;
                                        cmd.ExecuteNonQuery();
                                    }

                                    catch (Exception G)
                                    {
                                        ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "GenerateData", G.Message);
                                    }
                                }
                                // Rereads only the newest session. The OLE DB read passes the bare
                                // table name, while the SQLite read brackets it.
                                if (oledb is SQLiteConnection)
                                    dt_viewload = getRecordsFromLocalSqlite(string.Format("[{0}]", TableName), (SQLiteConnection)oledb, "");
                                else
                                    dt_viewload = getRecordsFromMdb(TableName, (OleDbConnection)oledb, "");
                            }

                        }

                    }
                    catch (Exception E)
                    {
                        // A failure in the session, the cmdlet or the writes is logged here, and
                        // the method then builds the list from whatever dt_viewload holds.
                        ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "GenerateData", E.Message);
                    }
                    finally
                    {
                        // Close the runspace.
                        try
                        {
                            // The runspace is local to this call, so it is always closed and
                            // disposed here.
                            if (myRunspace != null)
                            {
                                myRunspace.Close();
                                myRunspace.Dispose();
                                myRunspace = null;

                            }
                            powershell.Dispose();
                            powershell = null;
                            objCred = null;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "EnumerateRecipients", ex.Message);
                        }
                    }


                }
                // From here the list is rebuilt from dt_viewload whether or not a fetch ran, and
                // the old item source is detached first.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lstAvailMailbox.ItemsSource = null;
                }));

                var Listviewcollection = new List<ListviewCol>();
                // Refreshes the license values in Valuestore for the Office 365 Manager module
                // before listing; its result does not stop the listing.
                this.CheckEval(false, "Office 365 Manager", "6.2");

                foreach (DataRow dr in dt_viewload.Rows)
                {
                    try
                    {
                        bool lstItem = false;
                        // Relies on the cache table's first two columns being Display Name and
                        // E-mail Address, which SELECT * returns in table order.
                        string lstName = dr[0].ToString();
                        string lstEmailAddr = dr[1].ToString();
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // The address also serves as Tag, which the checkbox handlers match
                            // on. Items start unticked and with MBColor No.
                            ListviewCol lstobj = new ListviewCol() { Tag = lstEmailAddr, MBItem = lstItem, MBName = lstName, MBEmailAddress = lstEmailAddr, MBColor = "No" };
                            Listviewcollection.Add(lstobj);
                        }));
                    }
                    catch (Exception E)
                    {
                        ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "GenerateData", E.Message);
                    }
                }

                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The new source replaces the list in one step once all rows are built, and
                    // the loading controls are hidden.
                    lstAvailMailbox.ItemsSource = Listviewcollection;
                    lblProgressbar.Visibility = System.Windows.Visibility.Hidden;
                    lblLoadingText.Visibility = System.Windows.Visibility.Hidden;
                }));
            }
            catch (Exception E)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "GenerateData", E.Message);
            }

        }
        /// <summary>
        /// Reads the newest session from SQL Server, meaning rows whose Session Index equals the
        /// table's maximum; with sessions 1, 2 and 3 stored, only session 3 comes back. A non-empty
        /// filter is appended after AND as raw SQL text. The command has no timeout and the
        /// connection is closed after the fill. On any error the method logs it and returns an
        /// empty table.
        /// </summary>
        DataTable getRecordsFromSql(string TableName, SqlConnection connection, string filter)
        {

            DataTable dt = new DataTable();
            string condition = string.Empty;
            try
            {
                if (filter != "")
                {
                    condition = string.Format(" AND {0}", filter);
                }
                SqlDataAdapter dataAdapter = new SqlDataAdapter(new SqlCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", TableName, condition), connection) { CommandTimeout = 0 });


                dataAdapter.Fill(dt);
                connection.Close();
                dataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "getRecordsFromSql", ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Runs the same newest-session query against SQLite and closes the connection afterwards.
        /// Errors are logged under the getRecordsFromSql label and give an empty table.
        /// </summary>
        DataTable getRecordsFromLocalSqlite(string TableName, SQLiteConnection connection, string filter)
        {

            DataTable dt = new DataTable();
            string condition = string.Empty;
            try
            {
                if (filter != "")
                {
                    condition = string.Format(" AND {0}", filter);
                }
                SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(new SQLiteCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", TableName, condition), connection) { CommandTimeout = 0 });


                dataAdapter.Fill(dt);
                connection.Close();
                dataAdapter.Dispose();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "getRecordsFromSql", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Runs the same newest-session query through OLE DB and closes the connection after the
        /// fill. An error is logged and gives an empty table.
        /// </summary>
        DataTable getRecordsFromMdb(string TableName, OleDbConnection connection, string filter)
        {
            DataTable dt = new DataTable();
            string condition = string.Empty;
            try
            {
                if (filter != "")
                {
                    condition = string.Format(" AND {0}", filter);
                }
                OleDbDataAdapter dataAdapter = new OleDbDataAdapter(new OleDbCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", TableName, condition), connection) { CommandTimeout = 0 });


                dataAdapter.Fill(dt);
                connection.Close();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "getRecordsFromMdb", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Turns a value into the text or SQL null object that the INSERT builder writes, choosing
        /// by the .NET type name passed in type. Single quotes in string values are doubled first.
        /// Only the default, Byte, Guid, TimeSpan and Byte[] cases wrap the result in quotes;
        /// numbers, booleans, Single values and dates come back unquoted. If parsing throws, the
        /// error is logged and the input, after quote doubling, is returned unchanged.
        /// </summary>
        private object convertvaluetodbtype(object value, string type)
        {


            try
            {
                if ((value != null) && (type == "System.String") && value.ToString().Contains("'"))
                {
                    value = value.ToString().Replace("'", "''");
                }
            }
            catch (Exception e)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "convertvaluetodbtype_singlequote", e.Message);
            }
            object Converted_Value = value;
            try
            {
                switch (type)
                {
                    case "System.Int64":
                        // Both commas and dots are stripped before parsing, so 1,234.5 becomes
                        // 12345.
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlInt64.Null;
                        else
                        {
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            if (value.ToString().Contains("."))
                                value = value.ToString().Replace(".", "");
                            Converted_Value = long.Parse(value.ToString());
                        }
                        break;
                    // Returns the ASCII bytes of the text as quoted hex with no separators; for
                    // example, AB becomes '4142'.
                    case "System.Byte[]":
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlBytes.Null;
                        else
                        {
                            Converted_Value = Encoding.ASCII.GetBytes(value.ToString());
                            Converted_Value = string.Format("'{0}'", BitConverter.ToString((byte[])Converted_Value).Replace("-", ""));
                        }
                        break;
                    // Accepts yes/no and 1/0 in any case, plus the true/false text that
                    // Boolean.Parse takes. Any other text throws, and the input is returned as it
                    // was.
                    case "System.Boolean":
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlBoolean.Null;
                        else
                        {
                            if (value.ToString().ToLower() == "yes")
                            {
                                value = "true";
                            }
                            if (value.ToString().ToLower() == "no")
                            {
                                value = "false";
                            }
                            if (value.ToString().ToLower() == "1")
                            {
                                value = "true";
                            }
                            if (value.ToString().ToLower() == "0")
                            {
                                value = "false";
                            }

                            Converted_Value = Boolean.Parse(value.ToString());
                        }
                        break;
                    // Parsed with the invariant culture and returned as unquoted yyyy-MM-dd
                    // HH:mm:ss text; null becomes SqlDateTime.Null.
                    case "System.DateTime":
                        if (value != null)
                        {
                            Converted_Value = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            Converted_Value = string.Format("{0}", Converted_Value);
                        }
                        else
                        {
                            Converted_Value = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;
                    // Handled the same way as System.DateTime, including the mapping of null to
                    // SqlDateTime.Null.
                    case "System.DateTimeOffset":
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlDateTime.Null;
                        else
                        {
                            Converted_Value = Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            Converted_Value = string.Format("{0}", Converted_Value);
                        }
                        break;
                    // Only commas are removed, so the dot stays the decimal separator under the
                    // invariant culture, and 1,234.5 becomes 1234.5. The Double case below works
                    // the same way.
                    case "System.Decimal":
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlDecimal.Null;
                        else
                        {
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            Converted_Value = Decimal.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlDouble.Null;
                        else
                        {
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            Converted_Value = Double.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    // As with Int64, commas and dots are stripped, then Convert.ToInt32 parses
                    // with the current culture. A value outside the Int32 range throws, and the
                    // input is returned.
                    case "System.Int32":
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlInt32.Null;
                        else
                        {
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            if (value.ToString().Contains("."))
                                value = value.ToString().Replace(".", "");
                            Converted_Value = Convert.ToInt32(value.ToString());
                        }
                        break;
                    // Parsed with the current culture and returned as unquoted text.
                    case "System.Single":
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlSingle.Null;
                        else
                        {
                            Converted_Value = Convert.ToSingle(value.ToString());
                            Converted_Value = string.Format("{0}", Converted_Value);
                        }
                        break;
                    case "System.Int16":
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlInt16.Null;
                        else
                        {
                            if (value.ToString().Contains(","))
                                value = value.ToString().Replace(",", "");
                            if (value.ToString().Contains("."))
                                value = value.ToString().Replace(".", "");
                            Converted_Value = Convert.ToInt16(value.ToString());
                        }
                        break;
                    // A null time span becomes a zero TimeSpan, not an SQL null; other values are
                    // parsed and quoted.
                    case "System.TimeSpan":
                        if (value == null)
                            Converted_Value = new TimeSpan(0);
                        else
                        {
                            Converted_Value = TimeSpan.Parse(value.ToString());
                            Converted_Value = string.Format("'{0}'", Converted_Value);
                        }
                        break;
                    case "System.Byte":
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlByte.Null;
                        else
                        {
                            Converted_Value = Byte.Parse(value.ToString());
                            Converted_Value = string.Format("'{0}'", Converted_Value);
                        }
                        break;
                    case "System.Guid":
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlGuid.Null;
                        else
                        {
                            Converted_Value = Guid.Parse(value.ToString());
                            Converted_Value = string.Format("'{0}'", Converted_Value);
                        }
                        break;
                    // Every other type, System.String included, is wrapped in single quotes, and
                    // null maps to SqlString.Null.
                    default:
                        if (value == null)
                            Converted_Value = System.Data.SqlTypes.SqlString.Null;
                        else
                        {
                            Converted_Value = value;
                            Converted_Value = string.Format("'{0}'", Converted_Value);
                        }
                        break;


                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "ConvertValueToDbType", ex.Message);
            }

            return Converted_Value;
        }
        /// <summary>
        /// Makes sure the mailbox cache table exists in the store behind ConnDatabase, opening the
        /// connection if it is closed and leaving it open. It then reads the highest Session Index
        /// and the latest Current Date into maxsessionindex and maxcurrentdate. Each store has its
        /// own existence check: the OLE DB schema list, sysobjects on SQL Server, and CREATE TABLE
        /// IF NOT EXISTS on SQLite. Errors are logged, and a failed Max read leaves the previous
        /// field value in place.
        /// </summary>
        private void tablecreate(string table)
        {
            try
            {
                if (ConnDatabase.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection connmdb = (OleDbConnection)ConnDatabase;
                    if (connmdb.State == ConnectionState.Closed)
                        connmdb.Open();
                    // Restricting the schema query to TABLE entries keeps views and system tables
                    // out of the list, and column 2 of each schema row is the table name.
                    DataTable schema = connmdb.GetSchema("Tables", new string[] { null, null, null, "TABLE" });
                    List<String> TableNames = new List<string>();
                    foreach (DataRow row in schema.Rows)
                    {
                        try
                        {
                            TableNames.Add(row.ItemArray[2].ToString());

                        }
                        catch (Exception Err)
                        {
                            ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "TableCreate", Err.Message);
                        }
                    }

                    // The name test is an exact, case-sensitive List.Contains.
                    if (!TableNames.Contains(table))
                    {
                        // All three stores use this column layout, and so does the DataTable built
                        // in UpdateListViewMailboxes. A change here must also be made in the other
                        // two CREATE statements and in the fetch columns.
                        using (OleDbCommand cmd = new OleDbCommand(string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", table), connmdb))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    using (OleDbCommand Cmd = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", table), connmdb))
                    {
                        try
                        {
                            // On an empty table Max returns DBNull, the cast throws, and
                            // maxsessionindex keeps its previous value.
                            maxsessionindex = (int)Cmd.ExecuteScalar();
                        }
                        catch (Exception Err)
                        {
                            ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "TableCreate", Err.Message);

                        }
                    }
                    using (OleDbCommand Cmd = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", table), connmdb))
                    {
                        try
                        {
                            maxcurrentdate = (DateTime)Cmd.ExecuteScalar();
                        }
                        catch (Exception Err)
                        {
                            ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "TableCreate", Err.Message);

                        }
                    }
                }
                else if (ConnDatabase.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqldb = (SqlConnection)ConnDatabase;
                    if (sqldb.State == ConnectionState.Closed)
                        sqldb.Open();
                    {
                        // Looks up sysobjects by name, so an existing object of any type with this
                        // name prevents the CREATE; the name fills both placeholders.
                        using (SqlCommand cmdsq = new SqlCommand(string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", table, table), sqldb))
                        {
                            cmdsq.ExecuteNonQuery();
                        }

                    }
                    using (SqlCommand Cmd = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", table), sqldb))
                    {
                        try
                        {
                            maxsessionindex = (int)Cmd.ExecuteScalar();

                        }
                        catch { }
                    }
                    using (SqlCommand Cmd = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", table), sqldb))
                    {
                        try
                        {
                            maxcurrentdate = (DateTime)Cmd.ExecuteScalar();

                        }
                        catch { }
                    }
                }
                else //sqlite
                {
                    SQLiteConnection connslite = (SQLiteConnection)ConnDatabase;
                    if (connslite.State == ConnectionState.Closed)
                        connslite.Open();
                    // IF NOT EXISTS lets SQLite skip the creation without a separate lookup, and
                    // only placeholder {1} appears in the text.
                    using (SQLiteCommand cmdsq = new SQLiteCommand(string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", table, table), connslite))
                    {
                        cmdsq.ExecuteNonQuery();
                    }
                    using (SQLiteCommand Cmd = new SQLiteCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", table), connslite))
                    {
                        try
                        {
                            // The scalar is converted through its text: a database null becomes an
                            // empty string, int.Parse throws, and the empty catch keeps the
                            // previous value.
                            maxsessionindex = int.Parse(Cmd.ExecuteScalar().ToString());

                        }
                        catch { }
                    }
                    using (SQLiteCommand Cmd = new SQLiteCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", table), connslite))
                    {
                        try
                        {
                            maxcurrentdate = DateTime.Parse(Cmd.ExecuteScalar().ToString());

                        }
                        catch { }
                    }
                }

            }
            catch (Exception Err)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "TableCreate", Err.Message);

            }
        }
        /// <summary>
        /// Returns the application's data folder and creates it when it is missing. A settings.xml
        /// file in a fixed folder under the common application data folder, which is created if
        /// absent, can name this folder. Without that file, a fixed subfolder of the common
        /// documents folder is used. Any error is logged, and the path found so far, possibly
        /// empty, is returned.
        /// </summary>
        public static string getLogFOlder()
        {
            string path = string.Empty;

            try
            {
                string CongfigFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");

                if (!Directory.Exists(@CongfigFolder))
                {
                    Directory.CreateDirectory(@CongfigFolder);
                }

                string settingxmlpath = String.Format("{0}\\settings.xml", CongfigFolder);

                if (!File.Exists(@settingxmlpath))
                {
                    path = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    XDocument xmlDocument = XDocument.Load(@settingxmlpath);

                    // Each AppdataFolder element overwrites path, so the last one in the document
                    // wins. An element without a Location child throws, is logged, and leaves path
                    // as it was.
                    foreach (XElement element in xmlDocument.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            path = element.Element("Location").Value;
                        }
                        catch (Exception Err)
                        {
                            ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "getLogFolder()", Err.Message);

                        }

                    }
                }

                // With no usable Location the path is still empty, so creating it throws into the
                // outer catch and an empty string is returned.
                if (!Directory.Exists(@path))
                {
                    Directory.CreateDirectory(@path);
                }
            }
            catch (Exception Err)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "getLogfolder()", Err.Message);

            }

            return path;
        }



        #endregion

        #region Methods

        #region buttonclick events
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Adds to MailboxCollection every list item whose Tag, the mailbox address, equals the
        /// ticked checkbox's Tag. Dictionary.Add throws ArgumentException when that address is
        /// already a key, for example when two listed mailboxes share an address.
        /// </summary>
        private void chkBoxAvailMB_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox objSelectAll = sender as CheckBox;
            string tagval = objSelectAll.Tag.ToString();
            IEnumerable<ListviewCol> _MailboxFilesChild = from c in lstAvailMailbox.Items.Cast<ListviewCol>() where ((c.Tag.ToString() == tagval)) select c;
            if (_MailboxFilesChild.ToList().Count > 0)
            {
                foreach (ListviewCol Children in _MailboxFilesChild.ToList())
                {
                    MailboxCollection.Add(Children.MBEmailAddress, new String[] { Children.MBName, Children.MBName });
                }

            }
        }

        /// <summary>
        /// Removes the matching addresses from MailboxCollection; removing an address that is not
        /// there does nothing.
        /// </summary>
        private void chkBoxAvailMB_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox objSelectAll = sender as CheckBox;
            string tagval = objSelectAll.Tag.ToString();

            IEnumerable<ListviewCol> _MailboxFilesChild = from c in lstAvailMailbox.Items.Cast<ListviewCol>() where ((c.Tag.ToString() == tagval)) select c;
            if (_MailboxFilesChild.ToList().Count > 0)
            {
                foreach (ListviewCol Children in _MailboxFilesChild.ToList())
                {
                    MailboxCollection.Remove(Children.MBEmailAddress);
                }

            }
        }


        /// <summary>
        /// Reloads from the service. Clearing dt_viewload's rows makes UpdateListViewMailboxes take
        /// its fetch branch, which adds a new session and does not replace the old rows. A new
        /// worker is created on each click so its handlers are attached only once, and clicks are
        /// ignored while either worker is busy.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!objBackgroundFetch.IsBusy && !objBackgroundFetch1.IsBusy)
                {
                    UserControlLoading objLoading = new UserControlLoading();
                    // Replaces whatever specialstack holds with a new loading control.
                    specialstack.Children.Clear();
                    specialstack.Children.Insert(0, objLoading);
                    dt_viewload.Rows.Clear();

                    lstAvailMailbox.ItemsSource = null;
                    objBackgroundFetch1 = new BackgroundWorker();
                    objBackgroundFetch1.DoWork += objBackgroundFetch_DoWork1;
                    objBackgroundFetch1.RunWorkerCompleted += objBackgroundFetch_RunWorkerCompleted1;
                    objBackgroundFetch1.RunWorkerAsync();
                }
            }
            catch (Exception Err)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "btnRefresh_Click", Err.Message);
            }
        }
        private void objBackgroundFetch_DoWork1(object sender, DoWorkEventArgs e)
        {
            UpdateListViewMailboxes();
        }

        private void objBackgroundFetch_RunWorkerCompleted1(object sender, RunWorkerCompletedEventArgs e)
        {
            lblProgressbar.Visibility = System.Windows.Visibility.Hidden;
            lblLoadingText.Visibility = System.Windows.Visibility.Hidden;
        }
        private void Gridbuilding()
        {

        }

        #endregion

        #region button events/click events/application start

        /// <summary>
        /// Rebuilds the list from its current items, setting MBColor Yes on each item whose display
        /// name or address contains the trimmed search text, ignoring case; for example, SALES
        /// marks an item named Sales Team. Tick state is carried over through MBItem. With an empty
        /// search every mark is cleared, and because nothing counts as found, the No object found
        /// message still appears.
        /// </summary>
        private void ribbonBtnFind_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool isfind = false;

                var Listviewcollection = new List<ListviewCol>();
                string findstring = txtbx_Search.Text.Trim();

                foreach (ListviewCol dr in lstAvailMailbox.Items)
                {
                    try
                    {
                        if (findstring != "")
                        {
                            if (dr.MBName.ToLower().Contains(findstring.ToLower()))
                            {
                                ListviewCol lstobj = new ListviewCol() { Tag = dr.MBEmailAddress, MBItem = dr.MBItem, MBName = dr.MBName, MBEmailAddress = dr.MBEmailAddress, MBColor = "Yes" };
                                Listviewcollection.Add(lstobj);
                                isfind = true;
                            }
                            else if (dr.MBEmailAddress.ToLower().Contains(findstring.ToLower()))
                            {
                                ListviewCol lstobj = new ListviewCol() { Tag = dr.MBEmailAddress, MBItem = dr.MBItem, MBName = dr.MBName, MBEmailAddress = dr.MBEmailAddress, MBColor = "Yes" };
                                Listviewcollection.Add(lstobj);
                                isfind = true;

                            }
                            else
                            {
                                ListviewCol lstobj = new ListviewCol() { Tag = dr.MBEmailAddress, MBItem = dr.MBItem, MBName = dr.MBName, MBEmailAddress = dr.MBEmailAddress, MBColor = "No" };
                                Listviewcollection.Add(lstobj);
                            }
                        }
                        else
                        {
                            ListviewCol lstobj = new ListviewCol() { Tag = dr.MBEmailAddress, MBItem = dr.MBItem, MBName = dr.MBName, MBEmailAddress = dr.MBEmailAddress, MBColor = "No" };
                            Listviewcollection.Add(lstobj);
                        }

                    }
                    catch (Exception Err)
                    {
                        ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "btnFind_Click", Err.Message);
                    }
                }
                // Assigned directly because this click handler runs on the UI thread.
                lstAvailMailbox.ItemsSource = Listviewcollection;
                if (isfind == false)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception Err)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "btnFind_Click", Err.Message);
            }

        }
        #endregion
        #endregion

        #region License evaluation
        /// <summary>
        /// Sets up the license object with fixed product data and the given module name and
        /// version, then either registers or evaluates the product. It copies the results into
        /// Valuestore: per-module limits, license type and texts, the expiry flag, day counts and
        /// GB_FullVersion. It returns false when the evaluation period has expired, when the
        /// product is not registered, or when any step throws; in the last case a message box is
        /// shown.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, String strModuleName = "", String strModuleVersion = "")
        {
            Vss_LicEvaluation objEval = new Vss_LicEvaluation();
            String strLicAppPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
            short ret;
            bool retvalue = true;
            try
            {
                if (null != objEval)
                {
                    objEval.SetAppPath(strLicAppPath);
                    objEval.ProductLongName = "Pelvera Office 365 Management Suite";
                    objEval.ProductShortName = "Office 365 Suite";
                    objEval.ProductVersion = "6.3";
                    objEval.ModuleName = strModuleName;
                    objEval.ModuleVersion = strModuleVersion;
                    objEval.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool blnVariantPassed = false;
                    objEval.SetProductTitle("Pelvera Office 365 Management Suite", ref blnVariantPassed);
                    short sModules;
                    // When registering, the result is stored only if it differs from Evaluation;
                    // otherwise gVssEvalType keeps whatever it held before.
                    if (blnRegisterProduct)
                    {
                        ret = (short)objEval.RegisterProduct();
                        if (ret != (short)Valuestore.VSSEvalType.Evaluation)
                        {
                            Valuestore.gVssEvalType = (Valuestore.VSSEvalType)ret;
                        }
                    }
                    else
                    {
                        sModules = 1;
                        Valuestore.gVssEvalType = (Valuestore.VSSEvalType)objEval.Evaluation("Office 365 Suite", "6.3", sModules);

                    }
                    try
                    {
                        // Each known module reads its limits from LicenseLimit, and a missing or
                        // non-numeric value sets that limit to 0.
                        if (strModuleName == "Exchange Reports")
                        {
                            try { Valuestore.ExchgEvalLimit = int.Parse(objEval.LicenseLimit["records"]); } catch { Valuestore.ExchgEvalLimit = 0; };
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try { Valuestore.SPEvalLimit = int.Parse(objEval.LicenseLimit["records"]); } catch { Valuestore.SPEvalLimit = 0; };
                        }
                        else if (strModuleName == "Audit and Compliance Reports")
                        {
                            try { Valuestore.AuditEvalLimit = int.Parse(objEval.LicenseLimit["records"]); } catch { Valuestore.AuditEvalLimit = 0; };
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try { Valuestore.TeamsRecordsLimit = int.Parse(objEval.LicenseLimit["records"]); } catch { Valuestore.TeamsRecordsLimit = 0; };
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                Valuestore.ExportMailBoxLimit = int.Parse(objEval.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(objEval.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(objEval.LicenseLimit["subfolders"]);
                            }
                            catch { Valuestore.ExportMailBoxLimit = 0; Valuestore.ExportPublicFolderLimit = 0; Valuestore.ExportSubFolderLimit = 0; };
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            // All five manager limits share one try block. If any key is missing
                            // or not a number, all five become 0, including any already parsed.
                            try
                            {
                                Valuestore.MgrMailboxLimit = int.Parse(objEval.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(objEval.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(objEval.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(objEval.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(objEval.LicenseLimit["user accounts"]);
                            }
                            catch { Valuestore.MgrMailboxLimit = 0; Valuestore.MgrAdminRolesLimit = 0; Valuestore.MgrGroupLimit = 0; Valuestore.MgrRecordsLimit = 0; Valuestore.MgrUserAccountLimit = 0; };
                        }
                    }
                    catch { }
                    Valuestore.gstrLicenseType = objEval.LicenseType;
                    Valuestore.gstrLicenseDisplayName = objEval.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = objEval.LicenseDescription;
                    Valuestore.gstrCustomerName = objEval.CustomerName;
                    Valuestore.gblnEvalExpired = objEval.IsEvalPeriodExpired;
                    // Expiry alone makes the result false, whatever the license type.
                    if (Valuestore.gblnEvalExpired)
                    {
                        retvalue = false;
                    }
                    short dontshowsplash = 0;
                    switch (Valuestore.gVssEvalType)
                    {
                        // An unregistered license is marked as expired in Valuestore and fails the
                        // check.
                        case Valuestore.VSSEvalType.NotRegistered: // Invalid License
                            Valuestore.giMaxEvalDays = objEval.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            retvalue = false;
                            break;
                        case Valuestore.VSSEvalType.Evaluation: // Evaluation Version
                            Valuestore.giMaxEvalDays = objEval.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                Valuestore.giNthEvalDay = objEval.GetNthDay(dontshowsplash);
                            }
                            // The message includes the total period; for example, a GetTotalPeriod
                            // result of 30 gives a 30-day evaluation message.
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;
                        case Valuestore.VSSEvalType.FullLicense: // Registered & Subscription Mode
                            Valuestore.giMaxEvalDays = objEval.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                Valuestore.giNthEvalDay = objEval.GetNthDay(dontshowsplash);
                            }
                            break;
                        case Valuestore.VSSEvalType.RentalLicense:
                            Valuestore.giMaxEvalDays = objEval.GetTotalPeriod();
                            if (!Valuestore.gblnEvalExpired)
                            {
                                Valuestore.giNthEvalDay = objEval.GetNthDay(dontshowsplash);
                            }
                            Valuestore.GB_IsCorporate = true;
                            break;
                        case Valuestore.VSSEvalType.MultiProductLicense:
                            Valuestore.GB_FullVersion = true;
                            break;
                    }
                    objEval = null;
                    // GB_FullVersion is decided again here for every type: true only for rental,
                    // full, member and multi-product licenses, and false for any other.
                    if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.RentalLicense || Valuestore.gVssEvalType == Valuestore.VSSEvalType.FullLicense || Valuestore.gVssEvalType == Valuestore.VSSEvalType.MemberLicense || Valuestore.gVssEvalType == Valuestore.VSSEvalType.MultiProductLicense)
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if (null != objEval)
                    objEval = null;
                retvalue = false;
            }
            return retvalue;
        }
        #endregion
        #region Keyboard events
        /// <summary>
        /// Pressing Space anywhere in a row except on its checkbox toggles that row's checkbox
        /// named chkGridBox; a space on the checkbox itself is left to the checkbox. With no
        /// selection the index is -1, no container is found, and the toggle ends in a logged
        /// exception.
        /// </summary>
        private void lstAvailMailbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Space && !(e.OriginalSource is CheckBox))
                {
                    int index = lstAvailMailbox.SelectedIndex;
                    ListViewItem container = (ListViewItem)lstAvailMailbox.ItemContainerGenerator.ContainerFromIndex(index);
                    CheckBox chkbox = FindVisualChild<CheckBox>(container, "chkGridBox");
                    if (chkbox.IsChecked == true)
                        chkbox.IsChecked = false;
                    else
                        chkbox.IsChecked = true;
                }
            }
            catch (Exception Err)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "lstAvailMailbox_PreviewKeyDown", Err.Message);
            }
        }
        /// <summary>
        /// Searches the visual tree below obj depth-first for the first element of type childItem
        /// whose Name equals name, testing each child before its descendants. Returns null when
        /// nothing matches or when an error, such as a null obj, is caught and logged.
        /// </summary>
        public childItem FindVisualChild<childItem>(DependencyObject obj, string name) where childItem : DependencyObject
        {
            try
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);

                    if (child != null && child is childItem && (((childItem)child) as FrameworkElement).Name.Equals(name))
                        return (childItem)child;

                    else
                    {
                        childItem childOfChild = FindVisualChild<childItem>(child, name);

                        if (childOfChild != null)
                            return childOfChild;
                    }
                }
            }
            catch (Exception Err)
            {
                ActiveErrorLogWriter.WriteToLog("ResetMailboxAccess", "FindVisualChild", Err.Message);
            }
            return null;
        }
        #endregion
    }
}
