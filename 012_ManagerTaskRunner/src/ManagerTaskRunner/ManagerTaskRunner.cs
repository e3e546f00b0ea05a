/*
 * Runs one scheduled manager task in a Windows Forms window. On load it checks the product license
 * for the manager module and closes the form if the check fails. When the check passes,
 * LoadXmldetails reads the task name from the command line, builds a per-run log folder,
 * configures the shared error log writer, loads the task's XML details and starts the background
 * work on a thread-pool thread. GetTenantDetails then looks up that task's tenant in
 * ServerSettings.XML and copies its settings into the static Valuestore. Much of the state lives
 * in public statics and Valuestore, so the call order Load, CheckEval, LoadXmldetails,
 * GetTenantDetails matters.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Dynamic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using MailSuite.Support;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Net.Http;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Diagnostics;
using static System.Convert;
using Newtonsoft.Json;
using System.Web;
using System.Security;
using static System.Console;
using static System.Environment;
using System.Resources;
using System.Net.Security;
using System.Globalization;
using Microsoft.VisualBasic;
using IxneVio;

namespace ManagerTaskRunner
{
    /// <summary><c>ManagerTaskRunner</c> form class.Below class is mainly used to implement Pelvera Office 365 Exchange Manager Task Scheduler Methods.
    /// </summary>
    public partial class ManagerTaskRunner : System.Windows.Forms.Form
    {

        /// <summary>
        /// Holds the task returned by Task.Factory.StartNew in LoadXmldetails. The async lambda is
        /// passed as an Action, so this task finishes when the lambda reaches its first incomplete
        /// await, not when the background work ends.
        /// </summary>
        Task Task_Instance;

        Runspace runspace;
        WSManConnectionInfo connectionInfo;
        public short Report;
        public static Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection ItemSearchFilterCollection;
        public bool SpecificMailbox = false;
        public bool AllMailbox = false;
        public static string ReportTypeValue = string.Empty;
        public static DateTime StartDate;
        public static DateTime EndDate;
        public static string SqlServerName;
        public static string SqlUserName;
        public static string SqlPassword;
        public short SqlAthentication;
        /// <summary>
        /// Class-level default of 3. It is a separate value from
        /// MailSuite.Support.Valuestore.DBType, which is the one GetTenantDetails branches on.
        /// </summary>
        public static short DBType = 3;
        public static string TenantName;
        public static string UserName;
        public static string Password;
        public static string ReportId;
        public static string ReportName;
        public static string ReportCategory;
        public SqlConnection connection;
        public OleDbConnection oledbconn;
        public SQLiteConnection sqliteConn;
        public bool tabdisplay = false;
        public static string ImportedCsvFileName;
        public static string ExportedCsvFileName;
        public static string LicensePlanName;
        public static string CurrentLocation;
        public static List<string> lstLicensePlans = new List<string>();
        public static Dictionary<int, string[]> dicLicenseplans = new Dictionary<int, string[]>();
        public static bool SendAsPermission;
        public static bool FullAccessPermission;
        public static string Url;
        public static short SqlAuthentication;
        public static string accessdblocation;
        public static bool AllMailboxes;
        public static bool SpecificMailboxes;

        public static Dictionary<short, string[]> dicProxy = new Dictionary<short, string[]>();
        public static bool blnCancel = false;
        public static Dictionary<string, string[]> RecipientCollectionCancel = null;
        public static string Timestamp;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox lblTask;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label3;
        internal System.Windows.Forms.Label label4;
        internal System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ProgressBar pbarExport;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label lblTaskName;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lblFeature;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Timer timer1;

        public string logFolder { get; set; }
        /// <summary>
        /// Static, so every instance shares it. LoadXmldetails does nothing when it is already
        /// true: the labels stay unset and no work is started.
        /// </summary>
        public static bool taskCancelled { get; set; }
        public string historyPath { get; set; }

        /// <summary>
        /// Holds the trimmed command line. It serves as the task name in the label and as a folder
        /// segment in both the log path and the history path.
        /// </summary>
        private string XCmds = string.Empty;
        private Office365Reporting.AdminRoleReporter obj_SPToDataSource = new Office365Reporting.AdminRoleReporter();
        /// <summary>
        /// Captured once, when the form is created, in yyyyMMddhhmmss form (12-hour clock, no
        /// separators). It becomes the last folder of this run's log folder, so each form instance
        /// writes to its own log directory.
        /// </summary>
        private string filesavename = DateTime.Now.ToString("yyyyMMddhhmmss");

        /// <summary>
        /// Formatted with the invariant culture so the month/day order and separators do not depend
        /// on the machine's regional settings.
        /// </summary>
        private string strCurDate = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

        List<string> lstMailbox = new List<string>();
        List<string> lstMailboxWithData = new List<string>();

        /// <summary>
        /// Started together with timer1 just before the background work launches, so elapsed time
        /// covers the task run rather than form setup.
        /// </summary>
        Stopwatch stopWatch = new Stopwatch();

        private List<MailExport.RecipientDetails> recipientsList = new List<MailExport.RecipientDetails> { };

        /// <summary>
        /// Replaced in LoadXmldetails by the details read from the config folder. GetTenantDetails
        /// matches rows against its TenantName, so it must be loaded first.
        /// </summary>
        private ManagerXmlDetails XML = new ManagerXmlDetails();
        string strTasktype = string.Empty;
        string strcasetype = string.Empty;
        string strcasesubtype = string.Empty;
        string machineId = string.Empty;

        /// <summary>
        /// Source name used for the log entries that GetTenantDetails writes.
        /// </summary>
        string _scriptname = "ManagerTaskRunner";

        public string ExportQuery = string.Empty;

        string strReportName = string.Empty;
        /// <summary>
        /// Starts true and is overwritten by Load with the result of GetTenantDetails, but only
        /// when the license check passes.
        /// </summary>
        bool blnTenantDetailsLoaded = true;

        public DataTable dbTable = new DataTable();

        public List<string> lstSelectedColumns1 = new List<string>();
        public List<string> lstSelectedColumns2 = new List<string>();


        /// <summary>
        /// Only builds the controls; all task work begins in the Load handler.
        /// </summary>
        public ManagerTaskRunner()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Load handler that gates the whole run: a failed license check closes the form before any
        /// task details are read or any work starts.
        /// </summary>
        private void ExchangeReports_Load(object sender, System.EventArgs e)
        {
            try
            {
                // The module name selects which Valuestore limits CheckEval fills. "Office 365
                // Manager" reads the mailbox, admin role, group, record and user account limits.
                if (!CheckEval(false, "Office 365 Manager", "6.2"))
                    Close();
                else
                {
                    // Records whether the product runs as a plain evaluation, using the eval type
                    // that CheckEval has just set.
                    if (SPOnlineReporter.SPProduct.gFennodexEvalType == SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_EVAL)
                        ie2sW = true;
                    else
                        ie2sW = false;

                    //Load Xml file 
                    XML = LoadXmldetails();

                    //get tenant credential details.
                    blnTenantDetailsLoaded = GetTenantDetails();
                }
            }
            catch (Exception ex)
            {
                // Errors here are only logged, and the form stays open.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "taskrunner_load", ex.Message);
            }
        }
        #region "GetTenantDetails"
        /// <summary>
        /// Finds the ServerSettings.XML row whose TenantName equals XML.TenantName and copies its
        /// settings into Valuestore, chosen by Valuestore.DBType. With 0 it copies the tenant id,
        /// application id, redirect URL and MFA flag. With 1 or 2 it also copies the user name,
        /// tenant name, URL and the stored password. Any other value copies nothing. It returns
        /// true once at least one row has been visited, matched or not, and false when the file is
        /// missing or has no rows, or when reading fails before the first row.
        /// </summary>
        private bool GetTenantDetails()
        {
            bool blnResult = false;
            try
            {
                string strAppPath = string.Empty;
                string strErrs = string.Empty;
                DataSet ds = new DataSet();
                DataTable dtTemp = new DataTable("tblExchServerSettings");
                DataColumn dcTemp = new DataColumn("TenantName");
                dtTemp.Columns.Add(dcTemp);
                dcTemp = new DataColumn("UserName");
                dtTemp.Columns.Add(dcTemp);
                dcTemp = new DataColumn("URL");
                dtTemp.Columns.Add(dcTemp);
                dcTemp = new DataColumn("CredValues");
                dtTemp.Columns.Add(dcTemp);
                dcTemp = new DataColumn("Description");
                dtTemp.Columns.Add(dcTemp);

                // strAppPath is always empty here, so the path always comes from ApplicationPath.
                if (string.IsNullOrEmpty(strAppPath))
                    strAppPath = MailSuite.Support.Common.ApplicationPath("ServerSettings.XML");
                // A missing file returns false without logging anything.
                if (File.Exists(strAppPath))
                {

                    // ReadXml infers tables from the file. If the file has no
                    // tblExchServerSettings table, dtTemp becomes null and the method returns
                    // false.
                    ds.ReadXml(strAppPath);
                    dtTemp = ds.Tables["tblExchServerSettings"];
                    if (dtTemp != null && dtTemp.Rows.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        dt.Columns.Add("TenantName");
                        dt.Columns.Add("UserName");
                        dt.Columns.Add("Description");
                        dt.Columns.Add("Authentication");
                        dt.Columns.Add("TenantId");
                        dt.Columns.Add("ApplicationId");
                        dt.Columns.Add("RedirectUrl");

                        foreach (DataRow dr in dtTemp.Rows)
                        {
                            // Exact, case-sensitive comparison; a tenant name that differs only in
                            // case matches no row.
                            if (dr["TenantName"].ToString() == XML.TenantName)
                            {
                                if (MailSuite.Support.Valuestore.DBType == 0)
                                {
                                    DataRow dr1 = dt.NewRow();
                                    dr1["TenantName"] = dr["TenantName"].ToString();
                                    dr1["UserName"] = dr["UserName"].ToString();
                                    dr1["Description"] = dr["Description"].ToString();
                                    // Defaults used when the row lacks the newer columns: single
                                    // factor authentication and empty tenant, application and
                                    // redirect values.
                                    dr1["Authentication"] = "Single Factor Authentication";
                                    dr1["TenantId"] = string.Empty;
                                    dr1["ApplicationId"] = string.Empty;
                                    dr1["RedirectUrl"] = string.Empty;

                                    // Reading a column absent from the file throws
                                    // ArgumentException, and the empty catch keeps the defaults
                                    // for that column and every column after it. For example, a
                                    // row with Authentication but no TenantId keeps its
                                    // Authentication value and empty ids.
                                    try
                                    {
                                        dr1["Authentication"] = dr["Authentication"].ToString();
                                        dr1["TenantId"] = dr["TenantId"].ToString(); ;
                                        dr1["ApplicationId"] = dr["ApplicationId"].ToString();
                                        dr1["RedirectUrl"] = dr["RedirectUrl"].ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    Valuestore.TenantId = dr1["TenantId"].ToString();
                                    Valuestore.ApplicationId = dr1["ApplicationId"].ToString();
                                    Valuestore.RedirectUrl = dr1["RedirectUrl"].ToString();

                                    // Only the exact string "Multi Factor Authentication" turns
                                    // MFA on; any other value, including the default, turns it
                                    // off.
                                    if (dr1["Authentication"].ToString() == "Multi Factor Authentication")
                                        Valuestore.UseMFA = true;
                                    else
                                        Valuestore.UseMFA = false;

                                    dt.Rows.Add(dr1);
                                    dt.AcceptChanges();

                                }
                                else if (MailSuite.Support.Valuestore.DBType == 1 || MailSuite.Support.Valuestore.DBType == 2)
                                {
                                    // These three are read before the inner try. A file without a
                                    // UserName, TenantName or URL column throws out to the outer
                                    // catch and stops the loop.
                                    Valuestore.UserName = dr["UserName"].ToString();
                                    Valuestore.TenantName = dr["TenantName"].ToString();
                                    Valuestore.Url = dr["URL"].ToString();

                                    // Same fallback as the DBType 0 branch, except the values go
                                    // straight into Valuestore. A missing column therefore leaves
                                    // that Valuestore field at whatever it held before.
                                    string authentication = "Single Factor Authentication";
                                    try
                                    {
                                        authentication = dr["Authentication"].ToString();
                                        Valuestore.TenantId = dr["TenantId"].ToString(); ;
                                        Valuestore.ApplicationId = dr["ApplicationId"].ToString();
                                        Valuestore.RedirectUrl = dr["RedirectUrl"].ToString();
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                    if (authentication == "Multi Factor Authentication")
                                        Valuestore.UseMFA = true;
                                    else
                                        Valuestore.UseMFA = false;

                                    if (!string.IsNullOrEmpty(Valuestore.UserName))
                                    {
                                        // The password comes from the stored credential profile
                                        // keyed by user name, not from the XML file. The
                                        // credential object's copy of the password is cleared
                                        // right after it is taken.
                                        if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                        {
                                            System.Net.NetworkCredential nCr = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                            Valuestore.Password = nCr.Password;
                                            nCr.Password = null;
                                        }
                                        else
                                        {
                                            // Without a stored profile the password is set empty
                                            // and the run continues; only a log entry records it.
                                            Valuestore.Password = string.Empty;
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(_scriptname, "GetTenantDetails", "Stored profile for the username '" + Valuestore.UserName + "' not available.");
                                        }
                                    }
                                    else
                                    {
                                        // Reached when the matching row has an empty user name, so
                                        // no password is loaded.
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(_scriptname, "GetTenantDetails", "No Stored profile for the username '" + Valuestore.UserName + "' is not available.");
                                    }
                                }
                            }
                            blnResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged, and the method returns whatever blnResult held at that
                // point.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "ServiceTenantCredentials", ex.Message);
            }
            return blnResult;
        }
        #endregion

        #region LoadXmldetails
        /// <summary>
        /// Reads the task name, prepares the per-run log folder and the history path, configures
        /// the shared error log writer, reads the task's XML details and starts the background
        /// work. It returns the loaded details. The XML held before is returned unchanged when
        /// taskCancelled is already true, or when an exception occurs before ReadManagerXmlDetails
        /// returns.
        /// </summary>
        private IxneVio.ManagerXmlDetails LoadXmldetails()
        {
            try
            {
                try
                {
                    // Any exception from enabling visual styles is swallowed so it cannot stop the
                    // task.
                    Application.EnableVisualStyles();
                }
                catch
                {
                }
                if (!taskCancelled)
                {
                    taskCancelled = false;
                    try
                    {
                        // Interaction.Command returns the argument text after the executable name.
                        // Double quotes become spaces and the ends are trimmed, so a quoted
                        // "Report A" becomes " Report A " and then Report A.
                        XCmds = Microsoft.VisualBasic.Interaction.Command();
                        XCmds = XCmds.Replace('"', ' ').Trim();

                    }
                    catch
                    {
                        // After a failure XCmds stays empty, and the default name below is used.
                        MessageBox.Show("Command line missing", "Connection", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    }

                    // Fallback task name, used as the label text and as a folder segment for the
                    // log and history paths.
                    if (XCmds == "") { XCmds = "non admin users manger"; }

                    lblTask.Text = XCmds;

                    // This resolves to <CommonApplicationData>\Pelvera\Pelvera Office 365
                    // Management Suite\6x\Config. It is created if missing so settings.xml can be
                    // looked up beneath it.
                    string tempPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                    if (!System.IO.Directory.Exists(tempPath))
                        System.IO.Directory.CreateDirectory(tempPath);

                    string appDataPathFile = string.Format(@"{0}\settings.xml", tempPath);
                    // Without settings.xml the log root is the public documents folder. With it,
                    // each AppdataFolder element's Location becomes the root, and when there are
                    // several the last one wins.
                    if (!System.IO.File.Exists(appDataPathFile))
                    {
                        // For a task named Report A this ends in Task
                        // History\Office365Manager\Report A\ followed by the filesavename
                        // timestamp.
                        logFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}", GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task History", "Office365Manager", XCmds, filesavename);
                    }
                    else
                    {
                        foreach (var index in XDocument.Load(appDataPathFile).Descendants("AppdataFolder"))
                        {
                            // An AppdataFolder without a Location element throws here. The error
                            // is logged and that element is skipped.
                            try
                            {
                                logFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", index.Element("Location").Value, "Task History", "Office365Manager", XCmds, filesavename);
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskRunnerFOrm", "AppDataFolderRead", ex.Message);
                            }
                        }
                    }
                    // filePath re-reads settings.xml and also assigns historyPath itself. It must
                    // run after XCmds is set, because the task name is the last segment of the
                    // history path.
                    historyPath = this.filePath();
                    if (!System.IO.Directory.Exists(logFolder))
                        System.IO.Directory.CreateDirectory(logFolder);

                    // From this point, log entries for this run go to the Log subfolder of
                    // logFolder, under the product name and version set below.
                    Pelvera.Office.Application.Logging.ErrorLog.CreateErrorLogWriter(Pelvera.Office.Application.Logging.LogFileType.Txt);
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ProductLongName = "Pelvera Office 365 Management Suite";
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ProductName = "Pelvera Office 365 Management Suite ";
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.GatewaySignalName = "Pelvera Office 365 Management Suite Gateway";
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ProductVersion = "6.3";
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + @"\Log";
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Schedule task started: " + XCmds, "", "");
                    // ReadManagerXmlDetails receives the config folder and the settings file path.
                    // Its ReportCategoryHeader and ReportHeader fill the two labels.
                    XML = ReadManagerXmlDetails(tempPath, appDataPathFile);
                    lblFeature.Text = XML.ReportCategoryHeader;
                    lblTaskName.Text = XML.ReportHeader;
                    /////////////////////////////////////////Executing a Task///////////////////////
                    stopWatch.Start();
                    timer1.Start();
                    SPOnlineReporter.ProfileManager tmp = new SPOnlineReporter.ProfileManager();
                    System.Net.NetworkCredential nCr = (System.Net.NetworkCredential)tmp.GetNetworkCredential(XML.UserName);
                    // The work runs on a thread-pool thread while the form keeps loading, so the
                    // GetTenantDetails call in Load runs concurrently with the start of
                    // bgWorker_DoWork.
                    Task_Instance = Task.Factory.StartNew(new Action(async () =>
                        {
                            await bgWorker_DoWork(this, null);
                        }));
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "loadxmldetails", ex.Message);
            }

            return XML;
        }
        #endregion

        #region filePath
        /// <summary>
        /// Builds the task history folder: the AppdataFolder Location from settings.xml when the
        /// file exists (last element wins), otherwise the suite folder under public documents,
        /// followed by Task History\Office365Manager and the task name. It sets historyPath as a
        /// side effect and returns it; on error it returns the previous historyPath.
        /// </summary>
        private string filePath()
        {
            try
            {
                string path = string.Empty;
                string tempPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(tempPath))
                    System.IO.Directory.CreateDirectory(tempPath);

                string appDataPathFile = string.Format(@"{0}\settings.xml", tempPath);
                if (!System.IO.File.Exists(appDataPathFile))
                {
                    path = string.Format(@"{0}\{1}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    foreach (var index in System.Xml.Linq.XDocument.Load(appDataPathFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            path = string.Format(@"{0}", index.Element("Location").Value);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("SPToDataSource", "AppDataFolderRead", ex.Message);
                        }
                    }

                }
                // The path is keyed only by XCmds. History is therefore per task name, while
                // logFolder adds the run timestamp and is per run.
                historyPath = string.Format(@"{0}\{1}\{2}\\{3}", path, "Task History", "Office365Manager", XCmds);

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("managertaskrunner", "GetHistoryPath", ex.Message);
            }
            return historyPath;
        }
        #endregion

        //CheckEval function is used for checking weatherTaskRunner Limit exceed or not
        #region CheckEval
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            // Configures the license evaluator for the suite and the given module, then copies the
            // license type, eval state and module limits into the SPOnlineReporter.SPProduct and
            // Valuestore statics. It returns false when the eval period is expired, when the eval
            // type is FENNODEX_EVAL_EXPIRED, or when setting up the evaluator throws. An exception
            // outside that inner block is only logged, and the result stays true.
            bool vBool = true;
            try
            {
                ZalvaVik.Fennodex_LicEvaluation gFENNODEXEval = new ZalvaVik.Fennodex_LicEvaluation();
                // The evaluator's app path is the 6x folder itself, one level above the Config
                // folder used by the other methods.
                string tempPath = string.Format(@"{0}\{1}\{2}\{3}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
                try
                {
                    if (gFENNODEXEval != null)
                    {
                        gFENNODEXEval.SetAppPath(tempPath);
                        gFENNODEXEval.ProductLongName = "Pelvera Office 365 Management Suite";
                        gFENNODEXEval.ProductShortName = "Office 365 Suite";
                        gFENNODEXEval.ProductVersion = "6.3";
                        gFENNODEXEval.ModuleName = strModuleName;
                        gFENNODEXEval.ModuleVersion = strModuleVersion;
                        string LogPath = MailSuite.Support.Common.getLogFOlder();
                        gFENNODEXEval.ProductLogFilePath = string.Format(@"{0}\Log\Pelvera Office 365 Management Suite ErrorLog.txt", LogPath);
                        gFENNODEXEval.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                        bool retVal = false;
                        gFENNODEXEval.SetProductTitle("Pelvera Office 365 Management Suite", ref retVal);
                        // With registration, a non-zero result from RegisterProduct becomes the
                        // eval type in both statics, and zero leaves them unchanged. Without
                        // registration, Evaluation is called once for each static with product
                        // version 6.1, whatever module version was passed in.
                        if (blnRegisterProduct)
                        {
                            Int16 iEvalType = Convert.ToInt16(gFENNODEXEval.RegisterProduct());
                            if (iEvalType != 0)
                            {
                                SPOnlineReporter.SPProduct.gFennodexEvalType = (SPOnlineReporter.SPProduct.FENNODEXEvalType)iEvalType;
                                MailSuite.Support.Valuestore.gFennodexEvalType = (MailSuite.Support.Valuestore.FENNODEXEvalType)iEvalType;

                            }
                        }
                        else
                        {
                            Int16 iEval = 1;
                            SPOnlineReporter.SPProduct.gFennodexEvalType = gFENNODEXEval.Evaluation("Office 365 Suite", "6.1", iEval);
                            MailSuite.Support.Valuestore.gFennodexEvalType = gFENNODEXEval.Evaluation("Office 365 Suite", "6.1", iEval);
                        }

                        try
                        {
                            // Only the named module's limits are read, each parsed from
                            // LicenseLimit by key. A missing key or a non-numeric value sets all
                            // of that module's limits to 0, and an unknown module name reads
                            // nothing.
                            if (strModuleName == "Exchange Reports")
                            {

                                try
                                {
                                    MailSuite.Support.Valuestore.ExchgEvalLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.ExchgEvalLimit = 0;
                                }

                            }
                            else if (strModuleName == "SharePoint Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.SPEvalLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.SPEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Audit and Compliance Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.AuditEvalLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.AuditEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Microsoft Teams Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.TeamsRecordsLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;
                                }
                            }
                            else if (strModuleName == "Office 365 Export")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.ExportMailBoxLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.ExportPublicFolderLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["public folders"]);
                                    MailSuite.Support.Valuestore.ExportSubFolderLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["subfolders"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.ExportMailBoxLimit = 0;
                                    MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0;
                                    MailSuite.Support.Valuestore.ExportSubFolderLimit = 0;
                                }
                            }
                            else if (strModuleName == "Office 365 Manager")
                            {
                                try
                                {
                                    // Example: if LicenseLimit holds mailboxes=25 but no admin
                                    // roles key, MgrMailboxLimit is first set to 25 and then reset
                                    // to 0 by the catch, along with the other four limits.
                                    MailSuite.Support.Valuestore.MgrMailboxLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.MgrAdminRolesLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["admin roles"]);
                                    MailSuite.Support.Valuestore.MgrGroupLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["groups"]);
                                    MailSuite.Support.Valuestore.MgrRecordsLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["records"]);
                                    MailSuite.Support.Valuestore.MgrUserAccountLimit = Int32.Parse(gFENNODEXEval.LicenseLimit["user accounts"]);

                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.MgrMailboxLimit = 0;
                                    MailSuite.Support.Valuestore.MgrAdminRolesLimit = 0;
                                    MailSuite.Support.Valuestore.MgrGroupLimit = 0;
                                    MailSuite.Support.Valuestore.MgrRecordsLimit = 0;
                                    MailSuite.Support.Valuestore.MgrUserAccountLimit = 0;
                                }

                            }
                        }
                        catch { }




                        // These license details are copied whatever the module, after the limits
                        // are read.
                        SPOnlineReporter.SPProduct.gstrLicenseType = gFENNODEXEval.LicenseType;
                        MailSuite.Support.Valuestore.gstrLicenseType = gFENNODEXEval.LicenseType;
                        SPOnlineReporter.SPProduct.gstrLicenseDisplayName = gFENNODEXEval.LicenseDisplayName;
                        SPOnlineReporter.SPProduct.gstrLicenseDescription = gFENNODEXEval.LicenseDescription;
                        SPOnlineReporter.SPProduct.gstrCustomerName = gFENNODEXEval.CustomerName;
                        SPOnlineReporter.SPProduct.gblnEvalExpired = gFENNODEXEval.IsEvalPeriodExpired;
                        if (SPOnlineReporter.SPProduct.gblnEvalExpired)
                            vBool = false;
                        // Extra steps per eval type. Expired evals record the total days and fail
                        // the check. Evaluation and tech-support trials record the total days and,
                        // while not expired, the current day. Corporate and the ZALVAVIK type set
                        // their own flags.
                        switch (SPOnlineReporter.SPProduct.gFennodexEvalType)
                        {
                            case SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_EVAL_EXPIRED://EvalExpired
                                SPOnlineReporter.SPProduct.giMaxEvalDays = gFENNODEXEval.GetTotalPeriod();
                                SPOnlineReporter.SPProduct.gblnEvalExpired = true;
                                vBool = false;
                                break;
                            case SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_EVAL://Evaluation
                                SPOnlineReporter.SPProduct.giMaxEvalDays = gFENNODEXEval.GetTotalPeriod();
                                if (SPOnlineReporter.SPProduct.gblnEvalExpired == false)
                                {
                                    SPOnlineReporter.SPProduct.giNthEvalDay = gFENNODEXEval.GetNthDay();

                                }
                                // With a 30-day total this yields "This is a 30-day evaluation
                                // version of" followed by the product name. GStr_EvalExpMesg holds
                                // the same text with a trailing space.
                                SPOnlineReporter.SPProduct.gStr_EvalMesg = "This is a " + SPOnlineReporter.SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                SPOnlineReporter.SPProduct.GStr_EvalExpMesg = SPOnlineReporter.SPProduct.gStr_EvalMesg + " ";
                                break;
                            case SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_TRIAL_TECHSUPPORT://EvalTechSupport
                                SPOnlineReporter.SPProduct.giMaxEvalDays = gFENNODEXEval.GetTotalPeriod();
                                if (SPOnlineReporter.SPProduct.gblnEvalExpired == false)
                                {
                                    SPOnlineReporter.SPProduct.giNthEvalDay = gFENNODEXEval.GetNthDay();

                                }
                                break;
                            case SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_CORP_LIC://Corporate
                                SPOnlineReporter.SPProduct.GB_IsCorporate = true;
                                break;
                            case SPOnlineReporter.SPProduct.FENNODEXEvalType.ZALVAVIK:
                                SPOnlineReporter.SPProduct.GB_FullVersion = true;
                                break;
                        }
                        gFENNODEXEval = null;
                        // This assignment overrides any GB_FullVersion value set in the switch.
                        // Corporate, ZALVAVIK, tech-support and NFR types get true; every other
                        // type gets false, including the plain evaluation.
                        if (SPOnlineReporter.SPProduct.gFennodexEvalType == SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_CORP_LIC || SPOnlineReporter.SPProduct.gFennodexEvalType == SPOnlineReporter.SPProduct.FENNODEXEvalType.ZALVAVIK || SPOnlineReporter.SPProduct.gFennodexEvalType == SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_TRIAL_TECHSUPPORT || SPOnlineReporter.SPProduct.gFennodexEvalType == SPOnlineReporter.SPProduct.FENNODEXEvalType.FENNODEX_TRIAL_NFR)
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = true;
                        }
                        else
                        {
                            SPOnlineReporter.SPProduct.GB_FullVersion = false;
                        }
                    }
                }
                catch (Exception Exc)
                {
                    // Any exception while setting up or querying the evaluator shows a warning box
                    // and fails the check, so the Load handler closes the form.
                    System.Windows.Forms.MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    if (gFENNODEXEval != null)
                        gFENNODEXEval = null;
                    vBool = false;

                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", ex.Message);
            }
            return vBool;
        }
        #endregion
    }//end of class
}//end of namespace
