using MailSuite.Support;
using SPOnlineReporter;
using SPOnlineReporter.RecipientPickers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Sql;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Net.Mail; 
using System.Net.Http;
using static Pelvera.Office.Application.Logging.ErrorLog;
using PelveraTaskScheduler;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Windows.Threading;
using System.IO;
using System.Globalization;
using System.Xml.Serialization;
using System.Xml.Linq;
using MailboxPermission;
using MailExport;
using ProfileManager = MailExport.ProfileManager;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for GetAllReports.xaml
    /// </summary>
    public partial class GetAllReports : Window
    {
        private string _selectedMonths = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";

        //Variable declarations
        public bool isEditMode; private bool scheduleExists;
        public DateTime? selectedStartTime = DateTime.Now; public DateTime? selectedEndDateTime = DateTime.Now;
        /// <summary>
        /// Static, so one list is shared by every instance of this window and keeps its entries
        /// after a dialog closes; btnListOfUsers_Click empties and refills it from the user picker.
        /// </summary>
        public static List<SelectedUser> MailboxUsers = new List<SelectedUser>();
        /// <summary>
        /// Written by btnok_Click and normalised there to midnight and 23:59:59; both become null
        /// when a custom range is entered backwards, which stops the rest of the click.
        /// </summary>
        public DateTime? startDate = DateTime.Now; public DateTime? endDate = DateTime.Now;
        /// <summary>
        /// Set by the constructor; the values "AuditQuery2" and "AuditQuery2SP" are the only ones
        /// that make btnok_Click pass a list of audit list-box names to the collection runner.
        /// </summary>
        public string Reportname = string.Empty;
        /// <summary>
        /// Receives the audit list names on each immediate run of an AuditQuery2 report; AddRange
        /// appends, so the entries accumulate across repeated clicks on the same window.
        /// </summary>
        public List<string> getAllEvents = new List<string>();
        /// <summary>
        /// These three connection fields are filled as out parameters by Common.OpenSQLConnection
        /// on the SQL Server path, and they are also passed to Common.GetAllTableNamesinDB
        /// alongside locally opened connections.
        /// </summary>
        public SqlConnection connection;
        public OleDbConnection oledbconn;
        public SQLiteConnection liteConn;
        /// <summary>
        /// Used as a holder of two text boxes: txtExportPath supplies the ExportPath written to the
        /// task XML, and txtTaskName names the folder that receives Recipients.xml.
        /// </summary>
        public ScheduleSettings scheduleSettUI = new ScheduleSettings();
        string ModuleName = "GetAllReports";
        /// <summary>
        /// EditTaskLoadProperties reads ExportChecked, ExportPath and SpecificReportsUserType from
        /// this object and writes the date range option into it.
        /// </summary>
        public XmlDetails xmlDetails = new XmlDetails();
        /// <summary>
        /// When the stored user type is not "all", the SMTP address of each entry here is copied
        /// into RecipientPickerDialog.UsersFromUI during load.
        /// </summary>
        public List<RecipientDetails> editReceientDetails = new List<RecipientDetails>();
        public string EditTaskName = string.Empty;
        string guidtaskname = Guid.NewGuid().ToString();
        /// <summary>
        /// Written as SpecificReportsDateRangeOption in the task XML and copied into xmlDetails
        /// during load.
        /// </summary>
        public string specficreportdaterangeoption = "Between";
        /// <summary>
        /// Maps each audit table name to the text of its newest Creation Date, filled by
        /// btnok_Click and handed to the runner; it is not cleared between clicks, so
        /// Dictionary.Add throws for a table already present.
        /// </summary>
        Dictionary<string, string> collectedDates = new Dictionary<string, string>();

        /// <summary>
        /// The report name given here decides, in btnok_Click, which audit list names the runner
        /// receives; InitializeComponent must run first so the XAML controls exist before any
        /// handler uses them.
        /// </summary>
        public GetAllReports(string reportName)
        {
            InitializeComponent();
            this.Reportname = reportName;
        }
        /// <summary>
        /// Set to "Users" each time the user picker closes; btnListOfUsers_Click compares against
        /// that value when deciding which current entries to remove.
        /// </summary>
        public string AccountType { get; set; }
        /// <summary>
        /// Keyed by display name with the SMTP address at index 0 of the value, as the picker
        /// returns it; SaveRecipients reads a different collection, Valuestore.RecipientCollection,
        /// keyed by SMTP address.
        /// </summary>
        public Dictionary<string, string[]> RecipientCollection { get; set; }

        /// <summary>
        /// Holds the first address of the last user added from the picker, so with several picked
        /// users only the final one remains here.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Opens the user picker modally with the stored credentials and then rebuilds MailboxUsers
        /// from its result: a non-empty collection replaces the list, an empty one clears it, and a
        /// null one leaves it unchanged.
        /// </summary>
        private void btnListOfUsers_Click(object sender, RoutedEventArgs e)
        {
            string strMethodName = "btnRefine_Click";
            try
            {
                UserPickerMain userpicker = new UserPickerMain(false);
                userpicker.blnExternal = true;
                userpicker.Reports = 5;
                System.Windows.Forms.Application.EnableVisualStyles();
                userpicker.Owner = System.Windows.Application.Current.MainWindow;
                userpicker.UserName = Valuestore.UserName;
                userpicker.Password = Valuestore.Password;
                userpicker.ShowDialog();
                // Because AccountType is set to "Users" just before the loop, the check inside the
                // loop always passes and every current entry's SMTP address is queued for removal.
                AccountType = "Users";
                if (userpicker.Recipientcollection != null)
                {
                    if (userpicker.Recipientcollection.Count > 0)
                    {
                        RecipientCollection = userpicker.Recipientcollection;
                        List<string> userstodel = new List<string>();
                        if (MailboxUsers.Count > 0)
                        {
                            foreach (SelectedUser userSelected in MailboxUsers)
                            {
                                if (AccountType == "Users")
                                {
                                    userstodel.Add(userSelected.SMTP);
                                }
                            }
                        }
                        // Each queued address removes one entry, the first whose Name or SMTP
                        // equals it, so the old selection is dropped before the new picks are
                        // added.
                        foreach (string userselect in userstodel)
                        {
                            var searchSelect = from userSelected
                                               in MailboxUsers.Cast<SelectedUser>()
                                               where userSelected.Name == userselect ||
                                               userSelected.SMTP == userselect
                                               select userSelected;
                            if (searchSelect.ToList().Count > 0)
                            {
                                MailboxUsers.Remove(searchSelect.ToList()[0]);
                            }
                        }
                        // Each picked entry with at least one value becomes a SelectedUser named
                        // by the key with the first value as its SMTP; entries with an empty array
                        // are skipped.
                        foreach (KeyValuePair<string, string[]> kvSP in userpicker.Recipientcollection)
                        {
                            try
                            {
                                string[] data = kvSP.Value;
                                if (data.Length > 0)
                                {
                                    SelectedUser itemsCollect = new SelectedUser()
                                    {
                                        Name = kvSP.Key,
                                        SMTP = data[0]
                                    };
                                    MailboxUsers.Add(itemsCollect);
                                    EmailAddress = data[0];
                                    Name = kvSP.Key;
                                }
                            }
                            catch (Exception exe)
                            {
                                // A failure on one entry is logged and the loop continues with the
                                // remaining picks.
                                ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, exe.Message);
                            }
                        }

                    }
                    else
                    {
                        // An empty picker result means the user deselected everyone, so the shared
                        // list is cleared; a null result skips both branches and keeps the old
                        // selection.
                        MailboxUsers.Clear();
                    }
                }
                userpicker = null;
            }
            catch (Exception exe)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, exe.Message);
            }
        }

        /// <summary>
        /// OK - Button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnok_Click(object sender, RoutedEventArgs e)
        {
            // Builds a DataCollectorTaskRunner from the checked workloads, resolves the date
            // range, optionally advances the start past data already stored, and then either shows
            // the runner at once or creates a schedule and closes. Any exception is logged by the
            // outer catch and the window stays open.
            try
            {
                DataCollectorTaskRunner workcls = new DataCollectorTaskRunner();
                workcls.Generate = false;
                workcls.workloadCollection.Clear();
                if (chkSPOnline.IsChecked == true)
                {
                    // The workload strings added here are the same names that ScheduleTaskCreation
                    // joins with '|' and EditTaskLoadProperties maps back to the checkboxes.
                    workcls.workloadCollection.Add("Audit.SharePoint");
                }
                if (chkAzureAD.IsChecked == true)
                {
                    workcls.workloadCollection.Add("Audit.AzureActiveDirectory");
                }
                if (chkExchgOnline.IsChecked == true)
                {
                    workcls.workloadCollection.Add("Audit.Exchange");
                }
                if (chkGeneralEvents.IsChecked == true)
                {
                    workcls.workloadCollection.Add("Audit.General");
                }
                if (chkDLP.IsChecked == true)
                {
                    workcls.workloadCollection.Add("DLP.All");
                }
                // With no workload checked, only the warning at the end is shown and no dates are
                // read.
                if(workcls.workloadCollection.Count > 0)
                {
                    SqlDataReader mdr = null;
                    SQLiteDataReader mdr_2 = default(SQLiteDataReader);
                    // A backwards custom range clears both pickers and nulls both dates, so the
                    // check further down fails and the dialog stays open for a new entry; an
                    // unselected picker likewise leaves its date null.
                    if (cmbdaterange.Text == "Custom Date")
                    {
                        startDate = dtStartPicker.SelectedDate;
                        endDate = dtEndPicker.SelectedDate;

                        if (startDate > endDate)
                        {
                            dtStartPicker.Text = string.Empty;
                            dtEndPicker.Text = string.Empty;
                            startDate = null;
                            endDate = null;
                            System.Windows.MessageBox.Show("From date must be lesser than To date", "DatePicker", MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        }
                    }
                    else
                    {
                        // Scheduling ignores the combo box and uses now minus one day through
                        // today at midnight. For example, at 14:30 on day D the start is D-1 14:30
                        // and the end is D 00:00; the schedule branch later turns these into D-1
                        // 00:00 and D 23:59:59.
                        if (rdbschedule.IsChecked == true)
                        {
                            startDate = DateTime.Now.AddDays(Convert.ToInt32(-1));
                            endDate = DateTime.Now.Date;
                        }

                        else
                        {
                            //Date Range Conditions
                            GetDateRange(cmbdaterange.Text, out startDate, out endDate);
                        }

                    }
                    // Only one date has to be present to continue; GetDateRange always assigns
                    // both, so in practice this stops only a cleared or incomplete custom range.
                    if (startDate != null || endDate != null)
                    {
                        List<string> arrleng = new List<string>();

                        DatabaseSettings dbsettings_int = new DatabaseSettings();

                        string logfolderpath = Common.getLogFOlder();

                        string serversettingpath_int = string.Format("{0}\\{1}\\{2}.XML", logfolderpath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                        string DbserverName_int = string.Empty; string DbuserName_int = string.Empty; string Dbpassword_int = string.Empty;

                        short DbauthenticationMode_int = 0; short dbTypeSetting_int = 0;

                        // Reads the authentication mode, server, user, password and database type
                        // for the tenant from the server settings XML; only the database type is
                        // used afterwards, while the connections themselves take their values from
                        // Valuestore.
                        dbsettings_int.GetSqlServerSettingsFromXML(serversettingpath_int, ref DbauthenticationMode_int, ref DbserverName_int, ref DbuserName_int, ref Dbpassword_int, ref dbTypeSetting_int, Valuestore.TenantName);

                        // Type 1 means SQL Server for this stored-date check; every other type
                        // reads the tenant's SQLite audit file instead.
                        if (dbTypeSetting_int == 1)
                        {
                            List<string> tableNames = new List<string>();
                            string strdatabaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");

                            bool isConnectionSuccess = Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, strdatabaseName, out connection, out oledbconn, out liteConn, Valuestore.DBType, "", Valuestore.accessdblocation);
                            if (isConnectionSuccess && connection != null && connection.State == ConnectionState.Open)
                            {
                                // Lists every table having a Workload column, in name order, as
                                // the set of audit tables whose newest stored date is checked.
                                SqlCommand cmd = new SqlCommand("select TABLE_NAME from INFORMATION_SCHEMA.COLUMNS where COLUMN_NAME = 'Workload' order by TABLE_NAME", connection);
                                mdr = cmd.ExecuteReader();
                                cmd.Dispose();
                                while (mdr.Read())
                                {
                                    tableNames.Add(mdr[0].ToString());

                                }
                                // Stored dates only adjust the start when previous collection is
                                // checked or a schedule is being created; otherwise the chosen
                                // range is used unchanged.
                                if (previouscollectcheck.IsChecked == true || rdbschedule.IsChecked == true)
                                {
                                    if (mdr.HasRows && tableNames.Count >= 1)
                                    {
                                        mdr.Close();
                                        foreach (string table in tableNames)
                                        {
                                            try
                                            {
                                                string strquery = table;
                                                // The table name is wrapped in square brackets with
                                                // any closing bracket doubled, so a name such as a]b
                                                // becomes [a]]b].
                                                SqlCommand cmd_Tables = new SqlCommand("select max([Creation Date]) from [" + strquery.Replace("]", "]]") + "]", connection);
                                                mdr = cmd_Tables.ExecuteReader();
                                                cmd_Tables.Dispose();
                                                while (mdr.Read())
                                                {
                                                    // An empty table returns DBNull, whose ToString is
                                                    // an empty string; that blank entry later stops the
                                                    // start date from being adjusted.
                                                    arrleng.Add(mdr[0].ToString());
                                                    // If this table is already a key in collectedDates,
                                                    // Add throws and the empty catch moves on to the
                                                    // next table.
                                                    collectedDates.Add(strquery,mdr[0].ToString());
                                                }
                                                mdr.Close();
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        // The start is advanced only when every stored date is
                                        // present. If every table query failed, the list is empty,
                                        // this test still passes, and Max throws; the outer catch
                                        // logs that and the click ends without opening the runner.
                                        if ((Enumerable.Where(arrleng, item => item == null || item.Trim() == string.Empty)).Count().ToString() == "0")
                                        {
                                            // The latest stored creation date across all tables is
                                            // taken as the point already collected up to.
                                            // Each value is parsed as a date before the newest is picked.
                                            DateTime enddate = arrleng.Max(item => DateTime.Parse(item));
                                            // The start is moved only when it is not earlier than
                                            // the newest stored date. For example, with newest
                                            // stored D 09:00 and start D 10:00, the start becomes
                                            // D+1 09:00 and is later normalised to D+1 00:00; a
                                            // start before D 09:00 is left alone.
                                            if (startDate >= enddate)
                                            {
                                                startDate = enddate.AddDays(1);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            SqlConnection sqlConn = null; OleDbConnection oledbConnection = null;
                            SQLiteConnection sqliteConn = null;
                            string directoryName = Path.GetDirectoryName(Valuestore.accessdblocation);
                            // The SQLite file sits in an AuditDB folder beside the configured
                            // Access database location and is named GetAllValues2_ followed by the
                            // tenant name.
                            string sqllitePath = string.Format(@"{0}\{1}\{2}_{3}.sqlite", directoryName, "AuditDB", "GetAllValues2", Valuestore.TenantName);
                            bool isConnectionSuccess = Common.OpenSQLConnection("", "", "", 0, "", out sqlConn, out oledbConnection, out sqliteConn, (short)2, "CreateAuditReportTables", sqllitePath);
                            if (isConnectionSuccess && (sqliteConn != null && sqliteConn.State == ConnectionState.Open))
                            {
                                // The type argument 2 selects SQLite, so the table list comes from
                                // the connection opened just above.
                                List<string> tableNames = Common.GetAllTableNamesinDB(connection, oledbconn, sqliteConn, 2);
                                if (previouscollectcheck.IsChecked == true || rdbschedule.IsChecked == true)
                                {
                                    if (tableNames.Count >= 1)
                                    {
                                        foreach (string table in tableNames)
                                        {
                                            try
                                            {
                                                string strquery = table;
                                                // The table name is written as a double-quoted
                                                // identifier with embedded double quotes doubled.
                                                SQLiteCommand cmd_Tables = new SQLiteCommand("select max([Creation Date]) from \"" + strquery.Replace("\"", "\"\"") + "\"", sqliteConn);
                                                mdr_2 = cmd_Tables.ExecuteReader();
                                                cmd_Tables.Dispose();
                                                while (mdr_2.Read())
                                                {
                                                    arrleng.Add(mdr_2[0].ToString());
                                                    collectedDates.Add(strquery, mdr_2[0].ToString());
                                                }
                                            }
                                            catch { }
                                        }
                                        if ((Enumerable.Where(arrleng, item => item == null || item.Trim() == string.Empty)).Count().ToString() == "0")
                                        {
                                            DateTime enddate = arrleng.Max(item => DateTime.Parse(item));
                                            if (startDate >= enddate)
                                            {
                                                startDate = enddate.AddDays(1);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Unchecked schedule radio means collect now through the runner; checked
                        // means register a daily task and close.
                        if (rdbschedule.IsChecked == false)
                        {
                            var arrAudit = new string[] { };
                            // Any other report name leaves arrAudit empty, so the runner receives
                            // an empty list of list-box names.
                            if (Reportname == "AuditQuery2" || Reportname == "AuditQuery2SP")
                            {
                                arrAudit = new string[] { "lstAuditFile", "lstAuditSharing", "lstAuditSync",
                            "lstAuditSPAdmin", "lstAuditMailbox", "lstAuditUser", "lstAuditGroup",
                            "lstAuditApplication", "lstAuditRole", "lstAuditDirectory", "lstAuditMicrosoftTeam", "lstAuditeDiscovery", "lstAuditFolder","lstAuditSitePermission" };
                                getAllEvents.AddRange(arrAudit);
                            }
                            if (startDate != null)
                            {
                                // The chained calls reduce the start to midnight of its day; the
                                // end below becomes 23:59:59 of its day, so a one-day range such
                                // as D to D covers D 00:00:00 to D 23:59:59.
                                this.startDate = startDate.Value.Date.AddHours(00).AddMinutes(00).AddSeconds(00).Date.AddHours(00).AddMinutes(00).AddSeconds(00);
                                workcls.fromDate = startDate;
                            }
                            if (endDate != null)
                            {
                                this.endDate = endDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                                workcls.endDate = endDate;
                            }

                            this.DialogResult = true;
                            // The runner gets the list names, the per-table newest dates and the
                            // report name before it is shown modally while this window is hidden.
                            workcls.allListBoxNames = arrAudit.ToList<string>();
                            workcls.collectedDates = collectedDates;
                            workcls.reportName = Reportname;
                            this.Hide();
                            workcls.ShowDialog();
                        }
                        else
                        {
                            if (startDate != null)
                            {
                                // For a schedule the start keeps only its date part, giving
                                // midnight of yesterday when combined with the fixed window above.
                                this.startDate = startDate.Value.Date;
                                workcls.fromDate = startDate;
                            }
                            if (endDate != null)
                            {
                                this.endDate = endDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                                workcls.endDate = endDate;
                            }
                            // Picks the store for the audit tables: type 0 opens the tenant's
                            // Access .mdb under the log folder's DB\AuditDB folder, type 1 opens
                            // SQL Server, and any other type opens the SQLite file.
                            if (dbTypeSetting_int == 0)
                            {
                                // creates mdb connection for audit report tables - [AuditDB] [GetAllValues2.mdb]
                                SqlConnection sqlConn = null; OleDbConnection oledbConnection = null;
                                SQLiteConnection sqliteConn = null;
                                string mdbPath = string.Format(@"{0}\{1}\{2}\{3}_{4}.mdb", logfolderpath, "DB", "AuditDB", "GetAllValues2", Valuestore.TenantName);
                                bool isConnectionSuccess = Common.OpenSQLConnection("", "", "", 0, "", out sqlConn, out oledbConnection, out sqliteConn, 0, "CreateAuditReportTables", mdbPath);
                                if (isConnectionSuccess && (oledbConnection != null && oledbConnection.State == ConnectionState.Open))
                                {
                                    List<string> tableNames = Common.GetAllTableNamesinDB(connection, oledbConnection, sqliteConn, 0);
                                    // Both dates are always set in schedule mode from the
                                    // yesterday-to-today window, so Value does not meet a null
                                    // here.
                                    this.ScheduleTaskCreation(startDate.Value, endDate.Value, tableNames);
                                }
                            }
                            else if (dbTypeSetting_int == 1)
                            {
                                string strdatabaseName = Common.GetReportDataBaseName(Valuestore.TenantName, "");
                                bool isConnectionSuccess = Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, strdatabaseName, out connection, out oledbconn, out liteConn,Valuestore.DBType, "", Valuestore.accessdblocation);
                                if (isConnectionSuccess && connection != null && connection.State == ConnectionState.Open)
                                {
                                    List<string> tableNames = Common.GetAllTableNamesinDB(connection, oledbconn, liteConn, 1);
                                    this.ScheduleTaskCreation(startDate.Value, endDate.Value, tableNames);
                                }
                            }
                            else
                            {
                                SqlConnection sqlConn = null; OleDbConnection oledbConnection = null;
                                SQLiteConnection sqliteConn = null;
                                string directoryName = Path.GetDirectoryName(Valuestore.accessdblocation);
                                string sqllitePath = string.Format(@"{0}\{1}\{2}_{3}.sqlite", directoryName, "AuditDB", "GetAllValues2", Valuestore.TenantName);
                                bool isConnectionSuccess = Common.OpenSQLConnection("", "", "", 0, "", out sqlConn, out oledbConnection, out sqliteConn, (short)2, "CreateAuditReportTables", sqllitePath);
                                if (isConnectionSuccess && (sqliteConn != null && sqliteConn.State == ConnectionState.Open))
                                {
                                    List<string> tableNames = Common.GetAllTableNamesinDB(connection, oledbconn, sqliteConn, 2);
                                    this.ScheduleTaskCreation(startDate.Value, endDate.Value, tableNames);
                                }
                            }
                            // The window closes after the schedule attempt even when no connection
                            // opened and ScheduleTaskCreation was never called.
                            Close();
                        }
                    }
                }
                else
                    System.Windows.MessageBox.Show("Select atleast one content type to perform data collection", "Workload", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception ex)
            {

                // Failures anywhere in the click, including date parsing and connection errors,
                // are only logged under btnOk_Click.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOk_Click", ex.Message);
            }
        }
        /// <summary>
        /// To Create a new task
        /// </summary>
        private void ScheduleTaskCreation(DateTime startDate, DateTime endDate, List<string> getcollectedtblname)
        {
            // After the user confirms credentials, resolves the task folder, decides whether an
            // existing task must be replaced, writes the TaskProperties XML and registers the task
            // through CreateSchedule. Cancelling the credentials form leaves everything untouched.
            try
            {
                scheduleExists = false;
                ScheduleTaskCredentials schedulecredentials = new ScheduleTaskCredentials();
                schedulecredentials.DialogResult = System.Windows.Forms.DialogResult.None;
                schedulecredentials.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                schedulecredentials.ShowDialog();
                // Only an OK from the credentials form continues; any other result ends the method
                // without writing files or creating a task.
                if (schedulecredentials.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    string taskFolderPath = string.Empty;
                    string folder_path = string.Format(@"{0}\{1}\{2}\{3}\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                    if (!System.IO.Directory.Exists(folder_path))
                    {
                        System.IO.Directory.CreateDirectory(folder_path);
                    }
                    string appDataRead = string.Format(@"{0}\settings.xml", folder_path);
                    // Without settings.xml the default folder under common documents is used;
                    // otherwise each AppdataFolder element overwrites the path, so the last one
                    // wins. With no such element the path stays empty and CreateDirectory throws,
                    // which the outer catch logs.
                    if (!System.IO.File.Exists(appDataRead))
                    {
                        taskFolderPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports");
                    }
                    else
                    {

                        foreach (var element in XDocument.Load(appDataRead).Descendants("AppdataFolder"))
                        {
                            try
                            {
                                taskFolderPath = string.Format(@"{0}\{1}\{2}", element.Element("Location").Value, "Task Settings", "AuditReports");
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog("frmSPDetails", "AppDataFolderRead", ex.Message);
                            }
                        }
                    }
                    if (!System.IO.Directory.Exists(taskFolderPath))
                    {
                        System.IO.Directory.CreateDirectory(taskFolderPath);
                    }

                    // When the task's folder already exists and the window is not in edit mode,
                    // the folder is resolved again and, if it is still there, isEditMode is turned
                    // on; that makes CreateSchedule delete the old task and lets the files below
                    // be rewritten.
                    if (taskExists(string.Format(@"{0}\{1}", taskFolderPath, "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName)) && !isEditMode)
                    {
                        taskFolderPath = string.Empty;
                        folder_path = string.Empty;
                        appDataRead = string.Empty;
                        if (System.IO.Directory.Exists(folder_path))
                        {
                            System.IO.Directory.Delete(folder_path);
                        }
                        folder_path = string.Format(@"{0}\{1}\{2}\{3}\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                        if (!System.IO.Directory.Exists(folder_path))
                        {
                            System.IO.Directory.CreateDirectory(folder_path);
                        }
                        appDataRead = string.Format(@"{0}\settings.xml", folder_path);
                        if (!System.IO.File.Exists(appDataRead))
                        {
                            taskFolderPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports");
                        }
                        else
                        {

                            foreach (var element in XDocument.Load(appDataRead).Descendants("AppdataFolder"))
                            {
                                try
                                {
                                    taskFolderPath = string.Format(@"{0}\{1}\{2}", element.Element("Location").Value, "Task Settings", "AuditReports");
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog("frmSPDetails", "AppDataFolderRead", ex.Message);
                                }
                            }
                        }
                        if (!System.IO.Directory.Exists(taskFolderPath))
                        {
                            System.IO.Directory.CreateDirectory(taskFolderPath);
                        }

                        if (taskExists(string.Format(@"{0}\{1}", taskFolderPath, "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName)))
                        {
                            isEditMode = true;
                        }
                    }
                    //To Create a new Task
                    //XML creation 
                    DataTable dtCon = new DataTable("TaskProperties");
                    // Creates the TaskProperties table whose rows become the TaskProperties
                    // elements that EditTaskLoadProperties later reads for the Workloads value.
                    dtCon.Columns.Add("ReportName");
                    dtCon.Columns.Add("ReportHeader");
                    dtCon.Columns.Add("ReportCategory");
                    dtCon.Columns.Add("ReportCategoryHeader");
                    dtCon.Columns.Add("ScheduleReportType");
                    dtCon.Columns.Add("OtherReportsDateRangeOption");
                    dtCon.Columns.Add("OtherReportsStartDate");
                    dtCon.Columns.Add("OtherReportsEndDate");
                    dtCon.Columns.Add("OtherReportsUserType");
                    dtCon.Columns.Add("OtherReportsRecentDays");
                    dtCon.Columns.Add("SpecificReportsDateRangeOption");
                    dtCon.Columns.Add("SpecificReportsStartDate");
                    dtCon.Columns.Add("SpecificReportsEndDate");
                    dtCon.Columns.Add("SpecificReportsUserType");
                    dtCon.Columns.Add("TopReportsDateRangeOption");
                    dtCon.Columns.Add("TopReportsStartDate");
                    dtCon.Columns.Add("TopReportsEndDate");
                    dtCon.Columns.Add("TopReportsTopUsers");
                    dtCon.Columns.Add("ExportChecked");
                    dtCon.Columns.Add("ExportPath");
                    dtCon.Columns.Add("OverwriteConditions");
                    dtCon.Columns.Add("UserName");
                    dtCon.Columns.Add("EmailChecked");
                    dtCon.Columns.Add("SmtpServer");
                    dtCon.Columns.Add("EmailFrom");
                    dtCon.Columns.Add("EmailTo");
                    dtCon.Columns.Add("EmailSubject");
                    dtCon.Columns.Add("EmailAttachmentFormat");
                    dtCon.Columns.Add("EmailCompressChecked");
                    dtCon.Columns.Add("EmailBodyText");
                    dtCon.Columns.Add("Description");
                    dtCon.Columns.Add("TenantName");
                    dtCon.Columns.Add("Workloads");
                    DataRow drCon1 = dtCon.NewRow();
                    // The report name stored for the task is fixed to AuditQuery2 regardless of
                    // the name this window was opened with.
                    drCon1["ReportName"] = "AuditQuery2";
                    drCon1["ReportCategory"] = "";
                    drCon1["ReportHeader"] = "";
                    drCon1["ReportCategoryHeader"] = "Event query report";
                    drCon1["UserName"] = Valuestore.UserName;
                    ProfileManager profile = new ProfileManager();
                    // The signed-in account is saved as a profile the first time it schedules a
                    // task, so later runs can find its credentials.
                    if (!profile.IsProfileExists(Valuestore.UserName))
                    {
                        profile.AddProfile(Valuestore.UserName, Valuestore.Password);
                    }
                    drCon1["ScheduleReportType"] = "specific";
                    // Dates are written in invariant MM/dd/yyyy HH:mm:ss form, so a start at
                    // midnight ends in 00:00:00 and the normalised end ends in 23:59:59 whatever
                    // the machine culture.
                    drCon1["SpecificReportsStartDate"] = startDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    //Enddate has 59 secs add
                    drCon1["SpecificReportsEndDate"] = endDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    // The columns were added without a type, so they hold strings and the boolean
                    // values are stored as their text form.
                    drCon1["ExportChecked"] = true;
                    drCon1["ExportPath"] = scheduleSettUI.txtExportPath.Text;
                    drCon1["OverwriteConditions"] = "overwrite";
                    drCon1["EmailChecked"] = false;
                    drCon1["SmtpServer"] = "";
                    drCon1["EmailFrom"] = "";
                    drCon1["EmailTo"] = "";
                    drCon1["EmailSubject"] = "";
                    drCon1["EmailAttachmentFormat"] = "";
                    drCon1["EmailCompressChecked"] = false;
                    drCon1["EmailBodyText"] = "";
                    drCon1["TenantName"] = Valuestore.TenantName;
                    drCon1["Description"] = "";
                    drCon1["SpecificReportsDateRangeOption"] = specficreportdaterangeoption;
                    drCon1["SpecificReportsUserType"] = "all";

                    //Workloads
                    string wloads = string.Empty;
                        // Builds the pipe-joined workload list; with SharePoint and Exchange
                        // checked it grows to "Audit.SharePoint|Audit.Exchange|" and TrimEnd
                        // removes the last pipe. Split on '|' during load reverses this.
                        if (chkSPOnline.IsChecked == true)
                    {
                        wloads = wloads + "Audit.SharePoint|";
                    }
                    if (chkAzureAD.IsChecked == true)
                    {
                        wloads = wloads + "Audit.AzureActiveDirectory|";
                    }
                    if (chkExchgOnline.IsChecked == true)
                    {
                        wloads = wloads + "Audit.Exchange|";
                    }
                    if (chkGeneralEvents.IsChecked == true)
                    {
                        wloads = wloads + "Audit.General|";
                    }
                    if (chkDLP.IsChecked == true)
                    {
                        wloads = wloads + "DLP.All|";
                    }
                    wloads = wloads.TrimEnd('|');

                    drCon1["Workloads"] = wloads;

                    // The task is registered before any file is written; a failure while saving
                    // the task sets scheduleExists, which decides the branch below.
                    ScheduleTaskSettings scheduleSettings = CreateSchedule("PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName, schedulecredentials.taskUser, schedulecredentials.taskPass);
                    // Files are written when saving the task did not fail, or in edit mode where
                    // an existing task was replaced; otherwise only the warning is shown.
                    if (!scheduleExists || isEditMode)
                    {
                        dtCon.Rows.Add(drCon1);
                        if (!Directory.Exists(taskFolderPath + "\\" + "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName))
                        {
                            Directory.CreateDirectory(taskFolderPath + "\\" + "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName);
                        }
                        // The XML lands at <task folder>\<task name>\<task name>.xml, the same
                        // file EditTaskLoadProperties opens to restore the workload checkboxes.
                        dtCon.WriteXml(taskFolderPath + "\\" + "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName + "\\" + "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName + ".xml");
                        ScheduleSettingsXml(scheduleSettings);
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "TaskScheduler()", "Task GetAllReports is scheduled");

                    }

                    else
                    {
                        System.Windows.MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                }
            }
            catch (Exception exe)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "TaskScheduler()", exe.Message);
            }
        }
        /// <summary>
        /// Reports whether a directory exists at the path; callers pass the task's folder, and any
        /// existing folder counts as an existing task.
        /// </summary>
        public bool taskExists(string filePath)
        {
            if (Directory.Exists(filePath))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// To create a Schedule Settings settings and writes schedule task settings to a xml file
        /// </summary>
        /// <param name="scheduleSettings"></param>
        private void ScheduleSettingsXml(ScheduleTaskSettings scheduleSettings)
        {
            // Resolves the task folder the same way as ScheduleTaskCreation and saves the schedule
            // to ScheduleDetails.xml inside the task's folder, then writes the recipients; any
            // failure is logged and the recipients step is skipped.
            try
            {
                string taskFolderPath = string.Empty;
                string folder_path = string.Format(@"{0}\{1}\{2}\{3}\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(folder_path))
                {
                    System.IO.Directory.CreateDirectory(folder_path);
                }
                string appDataRead = string.Format(@"{0}\settings.xml", folder_path);
                if (!System.IO.File.Exists(appDataRead))
                {
                    taskFolderPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports");
                }
                else
                {
                    foreach (var element in XDocument.Load(appDataRead).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            taskFolderPath = string.Format(@"{0}\{1}\{2}", element.Element("Location").Value, "Task Settings", "AuditReports");
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                scheduleSettings.SaveTaskSettingsToXMLFile(taskFolderPath + "\\" + "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName + "\\" + "ScheduleDetails.xml");
                // SaveRecipients receives the AuditReports folder, not the task's folder, and adds
                // its own subfolder named from scheduleSettUI.txtTaskName.
                SaveRecipients(taskFolderPath);
            }
            catch (Exception exe)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ScheduleSettingsXml", exe.Message);
            }
        }
        /// <summary>
        /// To save recipients to an xml file
        /// </summary>
        /// <param name="dataPath"></param>
        private void SaveRecipients(string dataPath)
        {
            // Converts Valuestore.RecipientCollection, keyed by SMTP address with display name,
            // distinguished name, alias and identity at indexes 0 to 3, into a
            // RecipientMappingList and serialises it to Recipients.xml.
            try
            {
                RecipientMappingList recipientMappingList = new RecipientMappingList();
                if (Valuestore.RecipientCollection.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> rec in Valuestore.RecipientCollection)
                    {
                        try
                        {
                            RecipientDetails _recipientDetails = new RecipientDetails();
                            string smtp = rec.Key;
                            string displayname = rec.Value[0];
                            // An entry whose array has fewer than four values throws before the
                            // Add, so that recipient is logged and left out while the rest are
                            // kept.
                            if (smtp != null && displayname != null)
                            {
                                {
                                    _recipientDetails.smtpAddress = smtp;
                                    _recipientDetails.displayName = displayname;
                                    _recipientDetails.distinguishedname = rec.Value[1];
                                    _recipientDetails.alias = rec.Value[2];
                                    _recipientDetails.identity = rec.Value[3];
                                    recipientMappingList.mappingDetails.Add(_recipientDetails);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients", ex.Message);
                        }
                    }
                }

                // The list was created above and is never null, so this block always runs and an
                // empty list still produces a Recipients.xml.
                if (recipientMappingList != null)
                {
                    // With an empty task name text box the folder path reduces to dataPath itself,
                    // and Recipients.xml is written directly into the AuditReports folder.
                    if (!Directory.Exists(string.Format(@"{0}\{1}", dataPath, scheduleSettUI.txtTaskName.Text)))
                    {
                        Directory.CreateDirectory(string.Format(@"{0}\{1}", dataPath, scheduleSettUI.txtTaskName.Text));
                    }
                    XmlSerializer writer = new XmlSerializer(typeof(RecipientMappingList));
                    // StreamWriter creates the file or overwrites an existing one; Close flushes
                    // the serialised XML to disk.
                    StreamWriter streamWriter = new StreamWriter(dataPath + "\\" + scheduleSettUI.txtTaskName.Text + "\\Recipients.xml");
                    writer.Serialize(streamWriter, recipientMappingList);
                    streamWriter.Close();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients", ex.Message);
            }
            // This message is logged after the try block, so it appears even when writing the
            // recipients failed.
            ActiveErrorLogWriter.WriteToLog(ModuleName, "SaveRecipients()", "Task " + scheduleSettUI.txtTaskName.Text + " is scheduled");
        }
        /// <summary>
        /// To create the schedule task with start time, credentials and triggers
        /// </summary>
        /// <param name="taskName"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        private ScheduleTaskSettings CreateSchedule(string taskName, string userName, string password)
        {
            // Builds the task definition: the action runs AuditTaskRunner.exe from the
            // application's startup folder with the quoted task name as its argument, and a single
            // trigger fires every day at the time chosen in dttime. The settings object is
            // returned even when saving failed, so the caller still writes ScheduleDetails.xml
            // from it in edit mode.
            ScheduleTaskSettings scheduleSettings = new ScheduleTaskSettings();

            try
            {
                scheduleSettings.ScheduleTaskName = taskName;
                scheduleSettings.UserName = userName;
                scheduleSettings.Password = password;
                scheduleSettings.EnableSchedule = true;

                //Action
                ScheduleTaskAction scheduleAction = new ScheduleTaskAction();

                string dblquoteStr = Common.DoubleQuoted(taskName);
                scheduleAction.ScheduleTaskRunnerArguments = dblquoteStr;
                scheduleAction.ScheduleTaskRunnerAbsolutePath = System.Windows.Forms.Application.StartupPath + "\\" + "AuditTaskRunner.exe";
                scheduleSettings.Actions = new List<ScheduleTaskAction>();
                scheduleSettings.Actions.Add(scheduleAction);

                ScheduleTrigger scheduleTrigger = new ScheduleTrigger();
                scheduleTrigger.EnableSchedule = true;
                scheduleTrigger.ScheduleRunType = ScheduleTaskRunType.EveryDay;
                // An interval of one with the EveryDay run type makes the task fire once a day,
                // starting at the time picked in the dialog.
                scheduleTrigger.DaysInterval = 1;
                //Code for auditlog                
                scheduleTrigger.StartDateTime = dttime.Value;
                // In edit mode the registered task is deleted first so saving registers the new
                // definition under the same name.
                if (isEditMode)
                {
                    // To delete existing task schedule
                    scheduleSettings.DeleteTask(taskName);
                }
                try
                {
                    string exception = string.Empty;

                    scheduleSettings.Triggers = new List<ScheduleTrigger>();
                    scheduleSettings.Triggers.Add(scheduleTrigger);

                    // Any exception from saving marks scheduleExists, which ScheduleTaskCreation
                    // reads to show the duplicate-name warning instead of writing files; the
                    // returned exception text is not inspected.
                    scheduleSettings.SaveSettings(ref exception);
                }
                catch (Exception ex)
                {
                    scheduleExists = true;
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSchedule", ex.Message);
                }
            }
            catch (Exception exe)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "CreateSchedule", exe.Message);
            }
            return scheduleSettings;
        }

        /// <summary>
        /// Cancel - Button Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btncancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Windows Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Restores saved task settings when the window opens; errors are logged and the window
            // still shows with its default state.
            try
            {
                string strMethodName = "Window_Loaded";
                try
                {

                    EditTaskLoadProperties();
                }
                catch (Exception exe)
                {
                    ActiveErrorLogWriter.WriteToLog(ModuleName, strMethodName, exe.Message);
                }
            }
            catch (Exception exe)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "WindowsLoad", exe.Message);
            }
        }

        /// <summary>
        /// Function to load/refresh task details
        /// </summary>
        private void EditTaskLoadProperties()
        {
            // Restores a saved schedule for the tenant's fixed task name: the export path when
            // marked, picked users when the type is not "all", the trigger time and mode from
            // ScheduleDetails.xml, and the workload checkboxes from the TaskProperties XML.
            try
            {
                EditTaskName = "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName;
                if (xmlDetails.ExportChecked)
                {
                    scheduleSettUI.txtExportPath.Text = xmlDetails.ExportPath;
                }
                ScheduleTaskSettings scheduleSettings = new ScheduleTaskSettings();
                xmlDetails.SpecificReportsDateRangeOption = specficreportdaterangeoption;
                if (xmlDetails.SpecificReportsUserType != "all")
                {
                    RecipientPickerDialog.UsersFromUI.Clear();
                    foreach (RecipientDetails userbox in editReceientDetails)
                    {
                        RecipientPickerDialog.UsersFromUI.Add(userbox.smtpAddress);
                    }
                }

                string taskXmlFilePath = string.Empty;
                string folder_path = string.Empty;
                string taskFolderPath = string.Empty;
                folder_path = string.Format(@"{0}\{1}\{2}\{3}\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(folder_path))
                {
                    System.IO.Directory.CreateDirectory(folder_path);
                }
                string appDataRead = string.Format(@"{0}\settings.xml", folder_path);
                if (!System.IO.File.Exists(appDataRead))
                {
                    // Both paths point at files inside the task's folder: ScheduleDetails.xml for
                    // the trigger and <task name>.xml for the saved workloads; despite its name,
                    // taskFolderPath holds a file path here.
                    taskXmlFilePath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName, "ScheduleDetails");
                    taskFolderPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "AuditReports", "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName, "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName);
                }
                else
                {
                    foreach (var element in XDocument.Load(appDataRead).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            taskXmlFilePath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml",
                                element.Element("Location").Value,
                                    "Task Settings", "AuditReports", "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName, "ScheduleDetails");
                            taskFolderPath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml",
                                element.Element("Location").Value,
                                    "Task Settings", "AuditReports", "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName, "PelveraOffice365ManagentSuite_AuditLogs_Schedule_" + Valuestore.TenantName);
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // A saved schedule is loaded by task name; without one the time picker is preset
                // to four minutes from now, for example 09:58 gives 10:02.
                if (System.IO.File.Exists(taskXmlFilePath))
                {
                    scheduleSettings = scheduleSettings.LoadScheduleSettings(EditTaskName);
                    LoadScheduleProperties(scheduleSettings);
                }
                else
                {
                    DateTime now = DateTime.Now;
                    double Addmins = 4;
                    DateTime addminits = now.AddMinutes(Addmins);
                    dttime.Text = addminits.ToString("HH:mm");
                }
                // Every TaskProperties element in the saved XML is read; a missing Workloads
                // element throws and is logged for that element only.
                if (System.IO.File.Exists(taskFolderPath))
                {
                    foreach (var element in XDocument.Load(taskFolderPath).Descendants("TaskProperties"))
                    {
                        try
                        {
                            string getwrkload = element.Element("Workloads").Value;
                            if(!string.IsNullOrEmpty(getwrkload))
                            {
                                List<string> wrkloadList = getwrkload.Split(new Char[] { '|' }).ToList();
                                // Split returns at least one part for a non-empty string, so the
                                // checkboxes are always reset before the stored names re-check
                                // them. For example "Audit.Exchange|DLP.All" leaves only Exchange
                                // and DLP checked; unknown names are ignored.
                                if(wrkloadList.Count > 0)
                                {
                                    chkSPOnline.IsChecked = false; chkAzureAD.IsChecked = false; 
                                    chkExchgOnline.IsChecked = false; chkGeneralEvents.IsChecked = false;
                                    chkDLP.IsChecked = false;
                                }
                                foreach (string wrload in wrkloadList)
                                {
                                    switch (wrload)
                                    {
                                        case "Audit.SharePoint":
                                            chkSPOnline.IsChecked = true;
                                            break;
                                        case "Audit.AzureActiveDirectory":
                                            chkAzureAD.IsChecked = true;
                                            break;
                                        case "Audit.Exchange":
                                            chkExchgOnline.IsChecked = true;
                                            break;
                                        case "Audit.General":
                                            chkGeneralEvents.IsChecked = true;
                                            break;
                                        case "DLP.All":
                                            chkDLP.IsChecked = true;
                                            break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("edittaskloadproperties", "loadselectedcontents", ex.Message);
                        }
                    }
                }
            }
            catch (Exception exe)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "edittaskloadproperties", exe.Message);
            }
        }

        /// <summary>
        /// To Load task properties
        /// </summary>
        /// <param name="scheduleDetails"></param>
        private void LoadScheduleProperties(ScheduleTaskSettings scheduleDetails)
        {
            // Shows the first trigger's time and sets the mode from EnableSchedule: enabled
            // selects the schedule radio and locks the date range and previous collection
            // controls; disabled selects search now. A schedule with no triggers throws here and
            // only the log records it.
            try
            {
                ScheduleTrigger getTrigger = scheduleDetails.Triggers[0];
                dttime.Text = getTrigger.StartDateTime.ToString("HH:mm");
                Schedulestack.IsEnabled = true;
                dttime.IsAccessible = true;
                rdbschedule.IsChecked = false;
                rdbsearchnow.IsChecked = false;
                if (scheduleDetails.EnableSchedule == true)
                {
                    cmbdaterange.IsEnabled = false;
                    previouscollectcheck.IsEnabled = false;
                    Schedulestack.IsEnabled = true;
                    rdbschedule.IsChecked = true;
                }
                else
                {
                    cmbdaterange.IsEnabled = true;
                    previouscollectcheck.IsEnabled = true;
                    Schedulestack.IsEnabled = false;
                    rdbsearchnow.IsChecked = true;
                }
            }
            catch (Exception exe)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadScheduleProperties", exe.Message);

            }
        }

        /// <summary>
        /// Maps a named range, compared in lower case, to start and end dates; both out values are
        /// assigned on every path. Several cases keep the current time of day, which btnok_Click
        /// later trims. Unknown names give now for both, and a null name throws in ToLower and the
        /// catch also returns now for both.
        /// </summary>
        public void GetDateRange(string condition, out DateTime? startDate, out DateTime? endDate)
        {
            DateTime start_date = DateTime.Now;
            DateTime end_date = DateTime.Now;

            try
            {
                switch (condition.ToLower())
                {
                    case "yesterday":
                        start_date = DateTime.Now.AddDays(-1);
                        startDate = start_date;
                        endDate = DateTime.Now;
                        break;
                    case "today":
                        startDate = DateTime.Now;
                        endDate = DateTime.Now;
                        break;
                    case "last 7 days":
                        start_date = DateTime.Now.AddDays(-7);
                        startDate = start_date;
                        endDate = DateTime.Now.Date;
                        break;
                    case "last 3 days":
                        DateTime last3days = DateTime.Now.AddDays(-3);
                        startDate = last3days;
                        endDate = DateTime.Now;
                        break;
                    case "last week":
                        // Steps back to the most recent Sunday, today included; the range is the
                        // seven days before it. If today is Wednesday, end_date moves back three
                        // days, the start is the Sunday before that and the end is the Saturday
                        // just past.
                        const DayOfWeek lw = DayOfWeek.Sunday;

                        end_date = DateTime.Today;
                        while (end_date.DayOfWeek != lw)
                            end_date = end_date.AddDays(-1);
                        startDate = end_date.AddDays(-7);
                        endDate = end_date.AddDays(-1);
                        break;
                    case "this week":
                        // Starts at the most recent Sunday and ends six days later, so the range
                        // runs Sunday through Saturday of the current week even when the end is in
                        // the future.
                        const DayOfWeek tw = DayOfWeek.Sunday;
                        start_date = DateTime.Today;
                        while (start_date.DayOfWeek != tw)
                            start_date = start_date.AddDays(-1);
                        DateTime end = start_date.AddDays(6);
                        startDate = start_date;
                        endDate = end;
                        break;
                    case "last month":
                        // AddMonths(-1) also crosses year ends, so in January this gives December
                        // of the previous year; only its year and month are used, so day clamping
                        // does not matter.
                        DateTime lastMonth = DateTime.Now.AddMonths(-1);
                        DateTime firstDayOfLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, 1);
                        DateTime lastDayOfLastMonth = new DateTime(lastMonth.Year, lastMonth.Month, DateTime.DaysInMonth(lastMonth.Year, lastMonth.Month));
                        startDate = firstDayOfLastMonth;
                        endDate = lastDayOfLastMonth;
                        break;
                    case "this month":
                        DateTime firstDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        DateTime lastDayOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month));
                        startDate = firstDayOfMonth;
                        endDate = lastDayOfMonth;
                        break;
                    case "last 2 months":
                        // Spans the first day of the month two months back to the last day of the
                        // previous month; in March that is January 1 through the last day of
                        // February.
                        DateTime secondLastMonth = DateTime.Now.AddMonths(-2);
                        DateTime previousMonth = DateTime.Now.AddMonths(-1);
                        DateTime firstDayOfLastsecondMonth = new DateTime(secondLastMonth.Year, secondLastMonth.Month, 1);
                        DateTime lastDayOfLastsecondMonth = new DateTime(previousMonth.Year, previousMonth.Month, DateTime.DaysInMonth(previousMonth.Year, previousMonth.Month));
                        startDate = firstDayOfLastsecondMonth;
                        endDate = lastDayOfLastsecondMonth;
                        break;
                    case "all data":
                        // All data is limited to the last 90 days up to now.
                        DateTime alldatafirstDay = DateTime.Now.AddDays(-90);
                        DateTime alldatalastDay = DateTime.Now;
                        startDate = alldatafirstDay;
                        endDate = alldatalastDay;
                        break;
                    default:
                        startDate = start_date;
                        endDate = end_date;
                        break;
                }
            }
            catch (Exception)
            {
                startDate = start_date;
                endDate = end_date;
            }
        }
        /// <summary>
        /// Schedule mode disables the date range, custom pickers and previous collection box and
        /// enables the schedule panel; unchecking reverses each of these settings.
        /// </summary>
        private void rdbschedule_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rdbschedule.IsChecked == true)
                {
                    cmbdaterange.IsEnabled = false;
                    dtStartlbl.IsEnabled = false;
                    dtEndlbl.IsEnabled = false;
                    dtStartPicker.IsEnabled = false;
                    dtEndPicker.IsEnabled = false;
                    Schedulestack.IsEnabled = true;
                    previouscollectcheck.IsEnabled = false;
                }
                else
                {
                    cmbdaterange.IsEnabled = true;
                    cmbdaterange.IsEnabled = true;
                    dtStartlbl.IsEnabled = true;
                    dtEndlbl.IsEnabled = true;
                    dtStartPicker.IsEnabled = true;
                    dtEndPicker.IsEnabled = true;
                    Schedulestack.IsEnabled = false;
                    previouscollectcheck.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "selectreport", ex.Message);
            }
        }

        /// <summary>
        /// Shows the custom start and end pickers only when Custom Date is selected. The first
        /// selection, with nothing removed, leaves visibility as the XAML set it, and an event with
        /// no added item throws on the index and is logged.
        /// </summary>
        private void cmbdaterange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var selectedVal = ((ComboBoxItem)e.AddedItems[0]).Content;
                if (e.RemovedItems.Count != 0)
                {
                    if (((ComboBoxItem)cmbdaterange.SelectedItem).Content.ToString() == "Custom Date")
                    {
                        dtStartlbl.Visibility = Visibility.Visible;
                        dtEndlbl.Visibility = Visibility.Visible;
                        dtStartPicker.Visibility = Visibility.Visible;
                        dtEndPicker.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        dtStartlbl.Visibility = Visibility.Collapsed;
                        dtEndlbl.Visibility = Visibility.Collapsed;
                        dtStartPicker.Visibility = Visibility.Collapsed;
                        dtEndPicker.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog("GetAllReports", "DateRangeSelection", exp.Message);
            }
        }
        /// <summary>
        /// Limits both calendars to the last six days through now, seven calendar days including
        /// today; the end picker's limits are set only when the start picker's calendar is opened.
        /// </summary>
        private void dtStartPicker_CalendarOpened(object sender, RoutedEventArgs e)
        {
            DateTime rangeStart = DateTime.Now.AddDays(-6);
            dtStartPicker.DisplayDateStart = rangeStart;
            dtStartPicker.DisplayDateEnd = DateTime.Now;
            dtEndPicker.DisplayDateStart = rangeStart;
            dtEndPicker.DisplayDateEnd = DateTime.Now;
        }
    }
}
