/*
 * Builds a report view that turns a report name into a title and label text, then either starts a
 * background collection for OneDrive-type reports or hands the name to a status-dialog process.
 * Both collectors shown follow the same path. They read all tenant users from the Graph beta users
 * endpoint page by page, copy them into a DataTable, and save the rows as a new numbered session
 * in the database named by the settings file (OLE DB, SQL Server or SQLite). Each run's session
 * number is one above the highest Session Index already stored in the target table. Progress text
 * reaches the status updater through the dispatcher, and the grid is filled only after rows have
 * been written. The external-user collector differs from the mailbox one only in its table, its
 * messages and its filter on guest-style principal names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Pelvera.Office.Application;
using System.Windows.Interop;
using System.Net;
using Pelvera.Office.Application.UI;
using WinForms = System.Windows.Forms;
using System.Globalization;
using System.Net.Http;
using System.Web;
using ErrorLogWriter = Pelvera.Office.Application.Logging.ErrorLog;
using System.Threading.Tasks;
using SPOnlineReporter;
using System.Windows.Threading;
using LicenseManager;
using MailSuite.Support;
using GraphProperties = MailSuite.Support.GraphProperties;
using Microsoft.Graph;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Data.SqlClient;
using Newtonsoft.Json;
using MailSuite.Support.GraphProperties;
using Pelvera.Office.Application.Actions;
using Pelvera.Office.Application.UI.OutputView;
using DatabaseSettings = SPOnlineReporter.DatabaseSettings;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportFour.xaml
    /// </summary>
    public partial class ChartingReportFour : UserControl
    {
        bool isAdded = false;
        private String userDateTimeSelection { get; set; }
        int iCount;
        /// <summary>
        /// When set, the collectors skip LoadingPanelStop at the end of a run, so a process already
        /// marked as ended is not stopped again.
        /// </summary>
        bool isProcessEnded;
        bool doShowGrid = false;
        /// <summary>
        /// Short label text picked by the constructor from the report name; it stays null for a
        /// name the constructor does not know.
        /// </summary>
        string refrshText;
        public string txtDateTime { get; set; }
        /// <summary>
        /// Source name passed as the first argument of every log entry written from this control.
        /// </summary>
        string ModuleName = "ChartingReportFour";
        /// <summary>
        /// Display title picked by the constructor; it is shown in lblNumDays1 before the status
        /// process starts.
        /// </summary>
        string ReportFullName;

        Label lblNoData = new Label();
        StackPanel stckPanelGrid = new StackPanel();
        Label lblNoData1 = new Label();
        Label lblNotAvailable = new Label();
        bool isPartOne;

        bool doSkipOver;

        List<string> lstMailboxValues = new List<string>();

        /// <summary>
        /// The constructor and CollectOneDriveValues replace this initial instance with a new one,
        /// so event handlers are attached only to the updater that actually runs.
        /// </summary>
        ProcessStatusUpdater objStatusUpdater = new ProcessStatusUpdater(true);

        DataTable grdMailboxTable = new DataTable();
        DataTable grdUserTable = new DataTable();
        DataTable dtDialogBox1;
        /// <summary>
        /// Set just before a background OneDrive-type collection is launched; nothing shown here
        /// clears it.
        /// </summary>
        bool IsRunning = false;
        /// <summary>
        /// Points to the most recently constructed instance, so building a second control replaces
        /// the first one's reference.
        /// </summary>
        public static ChartingReportFour chartFour;
        /// <summary>
        /// The report name is matched by a mix of separate if tests and else-if chains, but the
        /// tests are exact string comparisons against distinct names, so at most one branch sets
        /// the texts. For example, "RecentAddGroups" fails the first two tests, then reaches the
        /// else-if after "FillMailboxes" and gets "Groups" and "Recently added Groups". An unknown
        /// name leaves both texts null and still goes to the status updater. Any exception,
        /// including one from InitializeComponent, is only logged, so the control can be left half
        /// built.
        /// </summary>
        public ChartingReportFour(string reportName)
        {
            try
            {
                InitializeComponent();
                chartFour = this;
                if (reportName == "FillUsers")
                {
                    refrshText = "Users";
                    ReportFullName = "List of Users";
                }
               
                if (reportName == "FillExternalUsers")
                {
                    refrshText = "External Users";
                    ReportFullName = "List of External Users";
                }
                if (reportName == "FillMailboxes")
                {
                    refrshText = "Mailboxes";
                    ReportFullName = "List of Mailboxes";
                }
                else if (reportName == "RecentAddUsers")
                {
                    refrshText = "Users";
                    ReportFullName = "Recently added Users";
                }
                else if (reportName == "RecentAddGroups")
                {
                    refrshText = "Groups";
                    ReportFullName = "Recently added Groups";
                }
                else if (reportName == "RecentDeleteUsers")
                {
                    refrshText = "RecentDelete";
                    ReportFullName = "Recently Deleted Users";
                }
                if (reportName == "RecentPassChange")
                {
                    refrshText = "RecentPassChange";
                    ReportFullName = "Recent Password Changes";
                }
                if (reportName == "SharedMailbox")
                {
                    refrshText = "Shared";
                    ReportFullName = "List of Shared Mailboxes";
                }
                if (reportName == "MobileDevice")
                {
                    refrshText = "MobileDevice";
                    ReportFullName = "List of Mobile Devices";
                }
                if (reportName == "Groups")
                {
                    refrshText = "Dist/Group";
                    ReportFullName = "List of Groups";
                }
                if (reportName == "AdminRole")
                {
                    refrshText = "AdminRole";
                    ReportFullName = "List of Users with Admin Roles";
                }
                if (reportName == "NonAdminUsers")
                {
                    refrshText = "NonAdminUsers";
                    ReportFullName = "Groups managed by non-Admin Users";
                }
                else if (reportName == "OneDriveStorage")
                {
                    refrshText = "OneDriveStorage";
                    ReportFullName = "OneDrive Storage";
                }
                else if (reportName == "InactiveOneDrive")
                {
                    refrshText = "InactiveOneDrive";
                    ReportFullName = "Inactive OneDrive Users";
                }
                else if (reportName == "SiteCollSettings")
                {
                    refrshText = "SiteCollSettings";
                    ReportFullName = "Sites Configured for External Sharing";
                }
                else if (reportName == "PasswordSettings")
                {
                    refrshText = "PasswordSettings";
                    ReportFullName = "User Password Settings";
                }
                // Only these three names start a collection task from this control, through
                // CollectOneDriveValues. Every other name, known or not, goes straight to the
                // status process with the name passed through.
                if (reportName == "OneDriveStorage" || reportName == "InactiveOneDrive" || reportName == "SiteCollSettings" )
                {
                    CollectOneDriveValues(reportName);
                }
                else
                {
                    lblNumDays1.Content = ReportFullName;
                    // A fresh updater is created and its handlers are subscribed before
                    // StartProcess, so any ProcessStart or ProcessCancel raised during that call
                    // reaches this control.
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, reportName, null);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, under the constructor's name, and the
                // error does not propagate to the caller.
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "ChartingReportFour", ex.Message);
            }
        }

        /// <summary>
        /// Each branch sets IsRunning, launches its collector with Task.Run without awaiting it,
        /// and then sets the title and starts the status process with the same report name. Because
        /// the task is not awaited, an exception thrown inside it never reaches this method's
        /// catch. Credentials are read from Valuestore when the task runs. Any other name does
        /// nothing here.
        /// </summary>
        private void CollectOneDriveValues(string reportName)
        {
            try
            {
                // The report name is logged on every call, not only on failure, so the log records
                // each OneDrive-type request.
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectOneDriveValues", reportName);
                if (reportName == "OneDriveStorage")
                {
                    IsRunning = true;
                    Task.Run(async () =>
                    {
                        await EnumerateOneDriveStorage(Valuestore.UserName, Valuestore.Password, false);
                    });
                    lblNumDays1.Content = ReportFullName;
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, reportName, null);
                }
                else if(reportName == "InactiveOneDrive")
                {
                    IsRunning = true;
                    Task.Run(async () =>
                    {
                        await EnumerateInActiveOneDriveUsers(Valuestore.UserName, Valuestore.Password, false);
                    });
                    lblNumDays1.Content = ReportFullName;
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, reportName, null);
                }
                else if (reportName == "SiteCollSettings")
                {
                    IsRunning = true;
                    Task.Run(async () =>
                    {
                        await AllSitesConfigurationSettings(Valuestore.UserName, Valuestore.Password);
                    });
                    lblNumDays1.Content = ReportFullName;
                    objStatusUpdater = new ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(objStatusUpdater_ProcessStart);
                    objStatusUpdater.ProcessCancel += new ProcessStatusDialog.ProcessCancelEventHandler(objStatusUpdater_ProcessCancel);
                    objStatusUpdater.StartProcess(null, reportName, null);
                }
            }
            catch (Exception ex)
            {
                // The report name is added to the logged method name so that a failure can be
                // traced to the branch that raised it.
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "CollectOneDriveValues "+reportName, ex.Message);
            }
        }


        /// <summary>
        /// Collects every tenant user into one new session of GetUser_tbl_1, then fills the mailbox
        /// grid from that session. The order is fixed: look up the next session number, page
        /// through Graph, build rows, write, and fill the grid. A failure in the lookup only logs
        /// and restarts numbering at 1. A failure while paging or writing logs and saves nothing
        /// further. A failure in a single row drops only that row.
        /// </summary>
        private void EnumerateMailbox(string UserName, string Password, bool doCheck, bool doHide)
        {
            try
            {
                int iSessionIndex = -1;
                object result = "";
                string TableName="GetUser_tbl_1";
                DatabaseSettings objDatabaseSettings = new DatabaseSettings();

                // The settings XML lives in a fixed subfolder of the log folder and is read again
                // on every run, so changes to the settings apply to the next collection.
                string strLogFolderPath = Common.getLogFOlder();
                string Path = string.Format("{0}\\{1}\\{2}.XML", strLogFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string strDBPath = string.Empty;
                string strUserName = string.Empty;
                string strPassword = string.Empty;
                Int16 iPort = 0;
                Int16 dbType = 0;

                // Returns a ready-made connection typed as object and sets dbType by ref; the
                // casts below pick the provider from dbType, and a mismatched type throws
                // InvalidCastException, which the inner catch logs.
                object objsettings = objDatabaseSettings.GetSqlServerSettingsFromXML(Path, ref iPort, ref strDBPath, ref strUserName, ref strPassword, ref dbType, MailSuite.Support.Valuestore.TenantName);
                // One timestamp is taken for the whole run. It is stamped on every row and passed
                // to the grid fill, so all rows from one run share the same Current Date.
                DateTime DbCurrentUpdateTime = DateTime.Now;
                Common.ConvertValueToDbtype(DbCurrentUpdateTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", dbType);


                try
                {
                    // The same MAX query is sent through the provider that matches dbType.
                    // ExecuteScalar needs the returned connection to be open already, and a closed
                    // one throws into the inner catch.
                    if (dbType == 0)
                    {
                        OleDbConnection mConnection = (OleDbConnection)objsettings;
                        SqlConnection mConnectionsql = new SqlConnection();
                        using (OleDbCommand mCommand = new OleDbCommand("select MAX([Session Index]) from "+ TableName, mConnection))
                        {
                           
                            result = mCommand.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection mConnectionsql = (SqlConnection)objsettings;
                        OleDbConnection mConnection = new OleDbConnection();
                        using (SqlCommand mCommand = new SqlCommand("select MAX([Session Index]) from " + TableName, mConnectionsql))
                        {
                            
                            result = mCommand.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection mConnectionsql = (SQLiteConnection)objsettings;
                        OleDbConnection mConnection = new OleDbConnection();
                        using (SQLiteCommand mCommand = new SQLiteCommand("select MAX([Session Index]) from " + TableName, mConnectionsql))
                        {
                            result = mCommand.ExecuteScalar();
                        }
                    }
                }
                catch(Exception ex)
                {
                    // After a failed lookup, result keeps its starting empty string, so the next
                    // step picks session 1.
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailbox-1", ex.Message);
                }

                // MAX on an empty table returns DBNull, whose ToString is empty, so the first run
                // gets session 1. Otherwise the stored maximum is parsed and raised by one, for
                // example a stored 7 gives 8. A value that int.Parse rejects throws to the outer
                // catch and ends the run.
                if (!string.IsNullOrEmpty(result.ToString()))
                {
                    iSessionIndex = int.Parse(result.ToString());
                    iSessionIndex++;
                }
                else
                {
                    iSessionIndex = 1;
                }

                // The loop checks nextPage before its first request, so this empty starting object
                // must carry none for the base users URL to be fetched first.
                GraphProperties.RootObject MailboxCollection = new GraphProperties.RootObject();
                List<GraphProperties.PropertyBag> userCollection = new List<GraphProperties.PropertyBag>();
                DataTable objCollDT = new DataTable();

                // Columns added without a type hold strings, so values such as accountEnabled are
                // stored as text. The date and session columns are typed and accept only matching
                // values or DBNull.
                objCollDT.Columns.Add("Display Name");
                objCollDT.Columns.Add("Mail Address");
                objCollDT.Columns.Add("Mail");
                objCollDT.Columns.Add("First Name");
                objCollDT.Columns.Add("Last Name");
                objCollDT.Columns.Add("User Enabled");
                objCollDT.Columns.Add("User Type");
                objCollDT.Columns.Add("Office");
                objCollDT.Columns.Add("Department");
                objCollDT.Columns.Add("Designation");
                objCollDT.Columns.Add("Is Licensed");
                objCollDT.Columns.Add("Mobile");
                objCollDT.Columns.Add("City");
                objCollDT.Columns.Add("Country");
                objCollDT.Columns.Add("Usage Location");
                objCollDT.Columns.Add("Created Date", typeof(DateTime));
                objCollDT.Columns.Add("Deleted Date", typeof(DateTime));
                objCollDT.Columns.Add("Session Index", typeof(int));
                objCollDT.Columns.Add("Current Date", typeof(DateTime));

                try
                {
                    //get auth token
                    string accessToken = Common.GetAuthResult();

                    //Create HttpClient instance
                    var client = new HttpClient();

                    // The token is fetched once and set as a default header, so it is sent with
                    // the base request and with every nextPage URL that follows.
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);

                    //default url                    
                    string Url = Valuestore.AzureResourceUrl + "/beta/users";

                    // Each pass blocks on .Result until one page has fully arrived, appends that
                    // page's users, and moves to the page's nextPage link. The loop ends on the
                    // first page that has no link. If a body deserializes to null or has no value
                    // list, the foreach throws to the outer catch, and nothing from the run is
                    // saved.
                    do
                    {
                        if (!string.IsNullOrEmpty(MailboxCollection.nextPage))
                        {
                            Url = MailboxCollection.nextPage;
                        }
                        var content = client.GetAsync(Url, HttpCompletionOption.ResponseContentRead).Result;

                        // An error response is still parsed below. Its status and body
                        // are only logged here, not acted on.
                        var strResult = content.Content.ReadAsStringAsync().Result;

                        try
                        {
                            if (!content.IsSuccessStatusCode)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "enemeratemailbox", content.ReasonPhrase);
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumeratemailbox",strResult);
                            }
                        }
                        catch
                        {

                        }
                        var resultstring = strResult;

                        MailboxCollection = JsonConvert.DeserializeObject<GraphProperties.RootObject>(resultstring);

                        foreach (var item in MailboxCollection.value)
                        {
                            try
                            {
                                userCollection.Add(item);
                            }
                            catch(Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailbox-2", ex.Message);
                            }
                        }

                        try
                        {
                            // BeginInvoke only queues the update on the UI thread. The lambda
                            // reads userCollection.Count when it runs, not when it is queued, so
                            // after a 100-user first page the message can already report 200 if
                            // the second page has been added by then.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                objStatusUpdater.OnProcessStatusUpdate(string.Format("Collected information for {0} users for the Mailboxes...", userCollection.Count));


                            }));
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailBox - Loading Report ", ex.Message);
                        }

                    } while (!string.IsNullOrEmpty(MailboxCollection.nextPage));
                    // This second pass turns each collected user into a row. A user whose row
                    // fails is logged as EnumerateMailbox-4 and left out, and the rest still go
                    // into the table.
                    if (userCollection.Count > 0)
                    {
                        foreach (var item in userCollection)
                        {
                            try
                            {
                                DataRow objDtRow = objCollDT.NewRow();
                                    objDtRow["Display Name"] = item.displayName;
                                    objDtRow["Mail Address"] = item.userPrincipalName;
                                    objDtRow["Mail"] = item.mail;
                                    objDtRow["First Name"] = item.givenName;
                                    objDtRow["Last Name"] = item.surname;
                                    objDtRow["User Enabled"] = item.accountEnabled;
                                    objDtRow["User Type"] = item.userType;
                                    objDtRow["Office"] = item.officeLocation;
                                    objDtRow["Department"] = item.department;
                                    objDtRow["Designation"] = item.jobTitle;
                                    // A null license list and an empty one both count as
                                    // unlicensed; one or more assigned licenses gives "Yes".
                                    if (item.assignedLicenses != null && item.assignedLicenses.Count > 0)
                                    {
                                        objDtRow["Is Licensed"] = "Yes";
                                    }
                                    else
                                    {
                                        objDtRow["Is Licensed"] = "No";
                                    }
                                    objDtRow["Mobile"] = item.mobilePhone;
                                    objDtRow["City"] = item.city;
                                    objDtRow["Country"] = item.country;
                                    objDtRow["Usage Location"] = item.usageLocation;
                                    // RoundtripKind keeps the offset information in the text, so a
                                    // value ending in Z becomes a DateTime of kind Utc. A null or
                                    // unparsable created date throws, and the whole row is dropped
                                    // by the enclosing catch.
                                    objDtRow["Created Date"] = DateTime.Parse(item.createdDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                // The deleted date is optional. It is set only when present, and a
                                // parse failure is ignored, leaving DBNull, so this field never
                                // drops the row.
                                try
                                {
                                    if (item.deletedDateTime != null)
                                    {
                                        objDtRow["Deleted Date"] = DateTime.Parse(item.deletedDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                    }
                                }
                                catch
                                {

                                }
                                // Every row of the run gets the same session number, which is how
                                // the grid fill below finds this run's rows.
                                objDtRow["Session Index"] = iSessionIndex;
                                    objDtRow["Current Date"] = DbCurrentUpdateTime;
                                objCollDT.Rows.Add(objDtRow);
                            }
                            catch(Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailbox-4", ex.Message);
                            }
                        }
                    }

                   

                    // The write and the grid fill happen only if at least one row was built. A
                    // tenant with no users, or one where every row failed, leaves both the
                    // database and the grid as they were.
                    if (objCollDT.Rows.Count > 0)
                    {
                        WritetoDatabase(objsettings, objCollDT, TableName);
                        FillMailboxesGrid(false, iSessionIndex, DbCurrentUpdateTime);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailbox - PsCredentials", ex.Message);
                }

                // The loading panel is stopped only when the caller asked for it with doCheck.
                // This check still runs after a failure that the inner catch handled.
                if (doCheck && !isProcessEnded)
                {
                    LoadingPanelStop(true);
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMailbox-5", ex.Message);
            }
        }

        /// <summary>
        /// Follows the same steps as EnumerateMailbox, but writes to GetExternalUser_tbl_1 and
        /// keeps only users whose principal name contains "#ext#" in any letter case. Its session
        /// numbers are counted in its own table, so they run separately from the mailbox sessions.
        /// </summary>
        private void EnumerateExternalUser(string UserName, string Password, bool doCheck, bool doHide)
        {
            try
            {
                int iSessionIndex = -1;
                object result = "";
                string TableName = "GetExternalUser_tbl_1";
                DatabaseSettings objDatabaseSettings = new DatabaseSettings();

                string strLogFolderPath = Common.getLogFOlder();
                string Path = string.Format("{0}\\{1}\\{2}.XML", strLogFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string strDBPath = string.Empty;
                string strUserName = string.Empty;
                string strPassword = string.Empty;
                Int16 iPort = 0;
                Int16 dbType = 0;

                object objsettings = objDatabaseSettings.GetSqlServerSettingsFromXML(Path, ref iPort, ref strDBPath, ref strUserName, ref strPassword, ref dbType, MailSuite.Support.Valuestore.TenantName);
                DateTime DbCurrentUpdateTime = DateTime.Now;
                Common.ConvertValueToDbtype(DbCurrentUpdateTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", dbType);


                try
                {
                    if (dbType == 0)
                    {
                        OleDbConnection mConnection = (OleDbConnection)objsettings;
                        SqlConnection mConnectionsql = new SqlConnection();
                        using (OleDbCommand mCommand = new OleDbCommand("select MAX([Session Index]) from " + TableName, mConnection))
                        {

                            result = mCommand.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection mConnectionsql = (SqlConnection)objsettings;
                        OleDbConnection mConnection = new OleDbConnection();
                        using (SqlCommand mCommand = new SqlCommand("select MAX([Session Index]) from " + TableName, mConnectionsql))
                        {

                            result = mCommand.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection mConnectionsql = (SQLiteConnection)objsettings;
                        OleDbConnection mConnection = new OleDbConnection();
                        using (SQLiteCommand mCommand = new SQLiteCommand("select MAX([Session Index]) from " + TableName, mConnectionsql))
                        {
                            result = mCommand.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerategetuser", ex.Message);
                }

                // The session number comes from the external-user table alone. Example: a stored
                // maximum of 3 gives session 4, and an empty table or a failed lookup gives 1.
                if (!string.IsNullOrEmpty(result.ToString()))
                {
                    iSessionIndex = int.Parse(result.ToString());
                    iSessionIndex++;
                }
                else
                {
                    iSessionIndex = 1;
                }

                GraphProperties.RootObject MailboxCollection = new GraphProperties.RootObject();
                List<GraphProperties.PropertyBag> userCollection = new List<GraphProperties.PropertyBag>();
                DataTable objCollDT = new DataTable();

                objCollDT.Columns.Add("Display Name");
                objCollDT.Columns.Add("Mail Address");
                objCollDT.Columns.Add("Mail");
                objCollDT.Columns.Add("First Name");
                objCollDT.Columns.Add("Last Name");
                objCollDT.Columns.Add("User Enabled");
                objCollDT.Columns.Add("User Type");
                objCollDT.Columns.Add("Office");
                objCollDT.Columns.Add("Department");
                objCollDT.Columns.Add("Designation");
                objCollDT.Columns.Add("Is Licensed");
                objCollDT.Columns.Add("Mobile");
                objCollDT.Columns.Add("City");
                objCollDT.Columns.Add("Country");
                objCollDT.Columns.Add("Usage Location");
                objCollDT.Columns.Add("Created Date", typeof(DateTime));
                // Unlike the mailbox table, Deleted Date has no type here, so it is a string
                // column and a parsed deleted date is stored as text.
                objCollDT.Columns.Add("Deleted Date");
                objCollDT.Columns.Add("Session Index", typeof(int));
                objCollDT.Columns.Add("Current Date", typeof(DateTime));

                try
                {
                    //get auth token
                    string accessToken = Common.GetAuthResult();

                    //Create HttpClient instance
                    var client = new HttpClient();

                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);

                    //default url                    
                    string Url = Valuestore.AzureResourceUrl + "/beta/users";

                    do
                    {
                        if (!string.IsNullOrEmpty(MailboxCollection.nextPage))
                        {
                            Url = MailboxCollection.nextPage;
                        }
                        var content = client.GetAsync(Url, HttpCompletionOption.ResponseContentRead).Result;

                        var strResult = content.Content.ReadAsStringAsync().Result;

                        try
                        {
                            if (!content.IsSuccessStatusCode)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "enemerategetuser", content.ReasonPhrase);
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "enemerategetuser", strResult);
                            }
                        }
                        catch
                        {

                        }

                        // The body is parsed as it is. A body that cannot be parsed ends the run,
                        // without saving anything, through the outer catch.
                        MailboxCollection = JsonConvert.DeserializeObject<GraphProperties.RootObject>(strResult);

                        // All users on every page are collected first. The guest filter is applied
                        // only while building rows, so the progress count includes users who will
                        // not be saved.
                        foreach (var item in MailboxCollection.value)
                        {
                            try
                            {
                                userCollection.Add(item);
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "enumerategetuser", ex.Message);
                            }
                        }

                        try
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                objStatusUpdater.OnProcessStatusUpdate(string.Format("Collected information for {0} users...", userCollection.Count));


                            }));
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateexternaluser - Loading Report ", ex.Message);
                        }

                    } while (!string.IsNullOrEmpty(MailboxCollection.nextPage));
                    // A second status message is queued before the rows are built, so the dialog
                    // shows the writing stage while the filter and the database write run.
                    if (userCollection.Count > 0)
                    {
                        try
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                objStatusUpdater.OnProcessStatusUpdate(string.Format("Writing collected information to database...", userCollection.Count));


                            }));
                        }
                        catch (Exception ex)
                        {
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "Enumerateexternaluser - Loading Report ", ex.Message);
                        }
                        foreach (var item in userCollection)
                        {
                            try
                            {
                                // Lowercasing before the test makes it case-insensitive, so a
                                // principal name containing "#EXT#" matches. A user with no
                                // principal name throws here and is logged and skipped by the
                                // enclosing catch.
                                if (item.userPrincipalName.ToLower().Contains("#ext#"))
                                {
                                    DataRow objDtRow = objCollDT.NewRow();
                                    objDtRow["Display Name"] = item.displayName;
                                    objDtRow["Mail Address"] = item.userPrincipalName;
                                    objDtRow["Mail"] = item.mail;
                                    objDtRow["First Name"] = item.givenName;
                                    objDtRow["Last Name"] = item.surname;
                                    objDtRow["User Enabled"] = item.accountEnabled;
                                    objDtRow["User Type"] = item.userType;
                                    objDtRow["Office"] = item.officeLocation;
                                    objDtRow["Department"] = item.department;
                                    objDtRow["Designation"] = item.jobTitle;
                                    if (item.assignedLicenses != null && item.assignedLicenses.Count > 0)
                                    {
                                        objDtRow["Is Licensed"] = "Yes";
                                    }
                                    else
                                    {
                                        objDtRow["Is Licensed"] = "No";
                                    }
                                    objDtRow["Mobile"] = item.mobilePhone;
                                    objDtRow["City"] = item.city;
                                    objDtRow["Country"] = item.country;
                                    objDtRow["Usage Location"] = item.usageLocation;
                                    objDtRow["Created Date"] = DateTime.Parse(item.createdDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                    // The deleted date is cleared first and replaced only when
                                    // Graph supplies a value that parses; a parse failure is
                                    // ignored and leaves it cleared.
                                    objDtRow["Deleted Date"] = null;
                                    try
                                    {
                                        if(item.deletedDateTime != null)
                                        {
                                            objDtRow["Deleted Date"] = DateTime.Parse(item.deletedDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                        }
                                        
                                    }
                                    catch
                                    {

                                    }
                                    // All saved guest rows share this run's session number and
                                    // timestamp, the same pair that is passed to
                                    // FillExternalUserGrid.
                                    objDtRow["Session Index"] = iSessionIndex;
                                    objDtRow["Current Date"] = DbCurrentUpdateTime;
                                    objCollDT.Rows.Add(objDtRow);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateGetUser", ex.Message);
                            }
                        }
                    }



                    // Only rows that passed the guest filter count here. A tenant with users but
                    // no guests writes nothing and leaves the grid unchanged.
                    if (objCollDT.Rows.Count > 0)
                    {
                        WritetoDatabase(objsettings, objCollDT, TableName);
                        FillExternalUserGrid(false, iSessionIndex, DbCurrentUpdateTime);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateGetUser - PsCredentials", ex.Message);
                }

                // The same stop rule as the mailbox collector applies: the panel is stopped only
                // if doCheck was given and the process has not already been marked as ended.
                if (doCheck && !isProcessEnded)
                {
                    LoadingPanelStop(true);
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateGetUser", ex.Message);
            }
        }
    }
}
