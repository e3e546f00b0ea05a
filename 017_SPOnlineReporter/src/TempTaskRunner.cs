/*
 * Shows a small borderless progress dialog that checks the license, then builds one SharePoint
 * report on a background thread and closes itself when that work ends. Load runs CheckEval, which
 * configures the evaluation object and writes the license type, evaluation state and per-module
 * record limits into static stores. Only after that check passes does Load start the stopwatch,
 * the UI timer and the BackgroundWorker. DoWork picks a collector class by report category and
 * stores its DataTable in the static collectionTable; RunWorkerCompleted logs the time, shows any
 * error and closes the form. The Stop button only raises static cancel flags on the collector
 * classes, and the timer copies their static status text into the dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SharePoint.Client;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using ZalvaVik;
using System.IO;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    /// <summary>
    /// The dialog has no border and no control box, and CreateParams removes the close command, so
    /// the user cannot close it directly. It closes itself when CheckEval fails or when the
    /// background work completes, with or without an error.
    /// </summary>
    public class TempTaskRunner : System.Windows.Forms.Form
    {
        #region Variables

        /// <summary>
        /// SharePoint client context received from the caller and handed unchanged to whichever
        /// collector DoWork selects.
        /// </summary>
        private ClientContext context;
        /// <summary>
        /// Passed through to the collector calls as their execute argument; this form does not
        /// interpret it.
        /// </summary>
        bool execute = false;
        int spIndex;
        /// <summary>
        /// Set in Load from the SharePoint record limit that CheckEval parses: false when the limit
        /// is 0, otherwise true.
        /// </summary>
        bool evaluation=false;
        /// <summary>
        /// reportCategory selects the collector in DoWork and the status source in the timer,
        /// reportScope is mapped by GetReportScope, and reportName must be an enum member name for
        /// that category.
        /// </summary>
        string reportCategory = string.Empty, reportScope = string.Empty, reportName = string.Empty;
        string scopeLIst = string.Empty, filter = string.Empty;
        string TenantName = string.Empty;
        string childsiteURL = string.Empty;
        /// <summary>
        /// Both lists are stored by reference, so later changes the caller makes to them are
        /// visible here; only the security collector receives them.
        /// </summary>
        List<string> UserPermissionList = new List<string>();
        List<string> UoptionsList = new List<string>();
        /// <summary>
        /// Started in Load just before the timer, so the first tick already finds it running; its
        /// elapsed time feeds the on-screen clock and the completion log entry.
        /// </summary>
        Stopwatch sw = new Stopwatch();
        string user = string.Empty;
        string spusername = string.Empty;
        /// <summary>
        /// Win32 window class style bit that disables the close command; CreateParams ORs it into
        /// the class style.
        /// </summary>
        const Int32 CS_NOCLOSE = 0x200;
        private System.ComponentModel.IContainer components;

        private System.ComponentModel.BackgroundWorker bgWorker;
        private Panel panel3;
        private Label lblCOpyCurrentProgress;
        internal Label ElapsedTimeLabel;
        internal Label TimeLabel;
        private Button btnEndTask;
        private ProgressBar progressBar1;
        private Label lblOverallProgress;
        private Panel panel2;
        /// <summary>
        /// Static, so the report table outlives the form: DoWork replaces it with a new empty table
        /// at the start of each run, and it still holds the last result after the dialog closes.
        /// </summary>
        public static DataTable collectionTable = new DataTable();
        private Timer timer2;
        #endregion

        /// <summary>
        /// Stores every argument in its field without checking it; nothing runs until Load fires.
        /// InitializeComponent is called first so the timer and worker exist before Load uses them.
        /// Note the renaming: spurl goes to childsiteURL and spindex to spIndex.
        /// </summary>
        public TempTaskRunner(ClientContext context, string reportCategory, string reportScope, string reportName, string scopeLIst, string user, string filter, List<string> userPermCOll, List<string> userOptions, bool execute, string tenantName, int spindex,string spusername,string spurl)
        {
            InitializeComponent();
            this.reportCategory = reportCategory;
            this.reportScope = reportScope;
            this.reportName = reportName;
            this.TenantName = tenantName;
            this.scopeLIst = scopeLIst;
            this.user = user;
            this.filter = filter;
            this.UserPermissionList = userPermCOll;
            this.UoptionsList = userOptions;
            this.execute = execute;
            this.spIndex = spindex;
            this.childsiteURL = spurl;
            this.spusername = spusername;
            this.context = context;
        }
        void TempTaskRunner_Load(object sender, EventArgs e)
        {
            // A failed license check closes the form before the stopwatch, timer or worker are
            // started, so no report is built and RunWorkerCompleted never runs.
            if (!CheckEval(false, "SharePoint Reports", "6.3"))
            {
                Close();
                return;
            }
            // The limit stays 0 when the license holds no readable SharePoint "records" entry,
            // because CheckEval falls back to 0 whenever the parse throws.
            if (MailSuite.Support.Valuestore.SPEvalLimit == 0)
            {
                evaluation = false;
            }
            else
            {
                evaluation = true;
            }
            // Order matters: the stopwatch must be running before the timer ticks, or the clock
            // and status labels stay unchanged.
            sw.Start();
            timer2.Start();
            bgWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Function to Check the Evaluation status of the current module
        /// </summary>
        /// <param name="blnRegisterProduct">Flag to identify whether product is to be registered in Evaluation module</param>
        /// <param name="strModuleName">Parameter which holds the module name to be passed to Evaluation module</param>
        /// <param name="strModuleVersion">Parameter which holds the module version to be passed to Evaluation module</param>
        /// <returns>Returns Flag based on the Evaluation status evaluation of the module</returns>
        /// <remarks></remarks>

        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            bool bRet = true;
            try
            {
                Vss_LicEvaluation objVssEval = new ZalvaVik.Vss_LicEvaluation();
                // Same application data root that getLogFOlder uses, minus its Config subfolder.
                string strAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x";
                try
                {
                    if (!(objVssEval == null))
                    {
                        short i;
                        // getLogFOlder may create folders and may return an empty string; in that
                        // case the log path below becomes a path that starts at "\Log".
                        string strLogFilePath = getLogFOlder();
                        objVssEval.SetAppPath(strAppDataPath);
                        objVssEval.ProductLongName = "Pelvera Office 365 Management Suite";
                        objVssEval.ProductShortName = "Office 365 Suite";
                        objVssEval.ProductVersion = "6.3";
                        objVssEval.ModuleName = strModuleName;
                        objVssEval.ModuleVersion = strModuleVersion;
                        objVssEval.ProductLogFilePath = string.Format("{0}\\Log\\Pelvera Office 365 Management Suite ErrorLog.txt", strLogFilePath);
                        objVssEval.SetCopyrightString("Copyright © 2015-2019 Pelvera Software Systems Private Limited. All Rights Reserved.");
                        bool DisplayMessageBox = false;
                        objVssEval.SetProductTitle("Pelvera Office 365 Management Suite", ref DisplayMessageBox);
                        // Registering overwrites the evaluation type only when RegisterProduct
                        // returns a nonzero value; a zero result leaves both stores at whatever
                        // they held before.
                        if (blnRegisterProduct)
                        {
                            i = (short)objVssEval.RegisterProduct();
                            if (i != 0)
                            {
                                // The same short value is cast into two separate enums, so the two
                                // stores agree only as long as both enums assign the same numbers.
                                SPProduct.gVssEvalType = (SPProduct.VSSEvalType)i;
                                MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)i;
                            }
                        }
                        else
                        {
                            var eQuery = 1;
                            SPProduct.gVssEvalType = objVssEval.Evaluation("Office 365 Suite", "6.1", (short)eQuery);
                            MailSuite.Support.Valuestore.gVssEvalType = objVssEval.Evaluation("Office 365 Suite", "6.3", (short)eQuery);
                        }
                        // Each module branch parses its own limit keys from the license.
                        // Int32.Parse throws on null, non-numeric or out-of-range text, and the
                        // catch then sets the limit to 0, which Load treats as a non-evaluation
                        // run. An unknown module name changes no limit at all.
                        try
                        {
                            
                            if (strModuleName == "Exchange Reports")
                            {                                
                                try
                                {
                                    MailSuite.Support.Valuestore.ExchgEvalLimit = Int32.Parse(objVssEval.LicenseLimit["records"]);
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
                                    MailSuite.Support.Valuestore.SPEvalLimit = Int32.Parse(objVssEval.LicenseLimit["records"]);
                                    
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
                                    MailSuite.Support.Valuestore.AuditEvalLimit = Int32.Parse(objVssEval.LicenseLimit["records"]);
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
                                    MailSuite.Support.Valuestore.TeamsRecordsLimit = Int32.Parse(objVssEval.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;

                                }
                            }
                            else if (strModuleName == "Office 365 Export")
                            {
                                // One failing key zeroes all three limits: if "mailboxes" parses
                                // as 50 but "subfolders" throws, the mailbox limit is also reset
                                // to 0.
                                try
                                {
                                    MailSuite.Support.Valuestore.ExportMailBoxLimit = Int32.Parse(objVssEval.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.ExportPublicFolderLimit = Int32.Parse(objVssEval.LicenseLimit["public folders"]);
                                    MailSuite.Support.Valuestore.ExportSubFolderLimit = Int32.Parse(objVssEval.LicenseLimit["subfolders"]);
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
                                // Same rule as the export branch: any one of the five parses
                                // failing sets all five limits back to 0.
                                try
                                {
                                    MailSuite.Support.Valuestore.MgrMailboxLimit = Int32.Parse(objVssEval.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.MgrAdminRolesLimit = Int32.Parse(objVssEval.LicenseLimit["admin roles"]);
                                    MailSuite.Support.Valuestore.MgrGroupLimit = Int32.Parse(objVssEval.LicenseLimit["groups"]);
                                    MailSuite.Support.Valuestore.MgrRecordsLimit = Int32.Parse(objVssEval.LicenseLimit["records"]);
                                    MailSuite.Support.Valuestore.MgrUserAccountLimit = Int32.Parse(objVssEval.LicenseLimit["user accounts"]);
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
                        catch
                        {
                        }
                        // These license fields are copied whatever the module or evaluation type,
                        // after the limits and before the expiry check.
                        SPProduct.gstrLicenseType = objVssEval.LicenseType;
                        MailSuite.Support.Valuestore.gstrLicenseType= objVssEval.LicenseType;
                        SPProduct.gstrLicenseDisplayName = objVssEval.LicenseDisplayName;
                        SPProduct.gstrLicenseDescription = objVssEval.LicenseDescription;
                        SPProduct.gstrCustomerName = objVssEval.CustomerName;
                        SPProduct.gblnEvalExpired = objVssEval.IsEvalPeriodExpired;
                        // An expired evaluation makes the check fail even when the evaluation type
                        // itself is not Expired.
                        if (SPProduct.gblnEvalExpired)
                        {
                            bRet = false;
                        }
                        // Only these five types change the day counters or flags here; for any
                        // other type, only the GB_FullVersion assignment after the switch applies.
                        switch (SPProduct.gVssEvalType)
                        {
                            case SPProduct.VSSEvalType.VSSEvalTypeExpired:
                                {
                                    SPProduct.giMaxEvalDays = objVssEval.GetTotalPeriod();
                                    SPProduct.gblnEvalExpired = true;
                                    bRet = false;
                                    break;
                                }
                            case SPProduct.VSSEvalType.VssEvalTypeEval:
                                {
                                    SPProduct.giMaxEvalDays = objVssEval.GetTotalPeriod();
                                    // The current day is read only while the period is still
                                    // running, so after expiry giNthEvalDay keeps its previous
                                    // value.
                                    if (!SPProduct.gblnEvalExpired)
                                    {
                                        SPProduct.giNthEvalDay = objVssEval.GetNthDay();
                                    }
                                    // With a total period of 30 this reads "This is a 30-day
                                    // evaluation version of Pelvera Office 365 Management Suite."
                                    SPProduct.gStr_EvalMesg = "This is a " + SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                    SPProduct.GStr_EvalExpMesg = SPProduct.gStr_EvalMesg + " ";
                                    break;
                                }
                            case SPProduct.VSSEvalType.VssEvalTypeFullFeature:
                                {
                                    SPProduct.giMaxEvalDays = objVssEval.GetTotalPeriod();
                                    if (!SPProduct.gblnEvalExpired)
                                    {
                                        SPProduct.giNthEvalDay = objVssEval.GetNthDay();
                                    }
                                    break;
                                }
                            case SPProduct.VSSEvalType.VssEvalTypeCorporate:
                                {
                                    SPProduct.GB_IsCorporate = true;
                                    break;
                                }
                            case SPProduct.VSSEvalType.VssEvalTypeConsulting:
                                {
                                    SPProduct.GB_FullVersion = true;
                                    break;
                                }
                        }
                        objVssEval = null;
                        // This overrides the flag set inside the switch: Corporate, Full,
                        // FullFeature and Consulting give true, and every other type, including
                        // Eval and Expired, gives false.
                        if (SPProduct.gVssEvalType == SPProduct.VSSEvalType.VssEvalTypeCorporate | SPProduct.gVssEvalType == SPProduct.VSSEvalType.VssEvalTypeFull | SPProduct.gVssEvalType == SPProduct.VSSEvalType.VssEvalTypeFullFeature | SPProduct.gVssEvalType == SPProduct.VSSEvalType.VssEvalTypeConsulting)
                        {
                            SPProduct.GB_FullVersion = true;
                        }
                        else
                        {
                            SPProduct.GB_FullVersion = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    if (!(objVssEval == null))
                        objVssEval = null;
                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", ex.Message);
            }
            return bRet;
        }
        /// <summary>
        /// Returns the folder for log files. When Config\settings.xml is missing, it uses the suite
        /// folder under Common Documents; otherwise it uses the Location child of the AppdataFolder
        /// elements. The folder is created if it does not exist. Errors are logged, never thrown,
        /// and in that case the value found so far is returned.
        /// </summary>
        public static string getLogFOlder()
        {
            string strLogFilePath = string.Empty;
            try
            {
                string strRootDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + "Pelvera" + "\\" + "Pelvera Office 365 Management Suite" + "\\" + "6x" + "\\Config";
                // Creating the Config folder here means a fresh machine gets the folder even
                // though settings.xml is still absent.
                if (!System.IO.Directory.Exists(strRootDir))
                {
                    System.IO.Directory.CreateDirectory(strRootDir);
                }
                string filePath = string.Format("{0}\\settings.xml", strRootDir);
                if (!(System.IO.File.Exists(filePath)))
                {
                    strLogFilePath = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // DTDs are skipped and no external resources are resolved while the settings
                    // file is parsed.
                    System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null };
                    System.Xml.Linq.XDocument xDoc;
                    using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(filePath, readerSettings))
                    {
                        xDoc = System.Xml.Linq.XDocument.Load(reader);
                    }
                    var items1 = from n in xDoc.Descendants("AppdataFolder")
                                 select n;
                    // With several AppdataFolder elements the last readable Location wins. An
                    // element without Location makes Element return null, so .Value throws; that
                    // exception is logged and the earlier value is kept.
                    foreach (XElement node in items1)
                    {
                        try
                        {
                            strLogFilePath = node.Element("Location").Value;
                        }
                        catch (Exception ex1)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex1.Message);
                        }
                    }
                }

                // If no AppdataFolder element exists, the path is still empty and CreateDirectory
                // throws. The outer catch logs it and the method returns an empty string.
                if (!System.IO.Directory.Exists(strLogFilePath))
                {
                    System.IO.Directory.CreateDirectory(strLogFilePath);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return strLogFilePath;
        }
        #region Actions

        /// <summary>
        /// Runs on the worker thread, so it touches no controls and only fills the static table.
        /// Enum.Parse is case-sensitive, so a report name that is not an exact member name throws
        /// here, and the error reaches RunWorkerCompleted through e.Error.
        /// </summary>
        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The shared cancel flags are cleared first so that a Stop pressed during an earlier
            // run does not cancel this one.
            GetSecurity.taskCancelled = false;
            GetInventory.taskCancelled = false;
            GetConfiguration.taskCancelled = false;
            collectionTable = new System.Data.DataTable();
            GetInventory iClient = new GetInventory();
            GetConfiguration config = new GetConfiguration();
            GetSecurity security = new GetSecurity();
            MainWindow.ReportScope rScope = GetReportScope();
            ProfileManager pm = new ProfileManager();
            NetworkCredential cred = pm.GetNetworkCredential(spusername);
            // The category is lowercased, so "Inventory Reports" and "inventory reports" pick the
            // same collector. "onedrive" and any unknown category leave collectionTable as the
            // empty table created above.
            string category = reportCategory.ToLower();
            switch (category)
            {
                case "inventory reports":
                    collectionTable = iClient.GetInventoryCollection(context, (InventoryEnum)Enum.Parse(typeof(InventoryEnum), this.reportName), rScope, scopeLIst, childsiteURL, user, execute, filter,TenantName, false);
                    break;
                case "configuration reports":
                    collectionTable = config.GetConfigCollection(context, (ConfigurationEnum)Enum.Parse(typeof(ConfigurationEnum), this.reportName), rScope, scopeLIst, childsiteURL, user, execute, filter,TenantName,false);
                    break;
                case "security reports":
                    collectionTable = security.GetSecurityCollection(context, (SecurityEnum)Enum.Parse(typeof(SecurityEnum), this.reportName), rScope, scopeLIst, childsiteURL, user, execute, UserPermissionList, filter, UoptionsList,TenantName,false);
                    break;
                case "onedrive":
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs on the UI thread. The elapsed time is logged before the stopwatch stops, so the log
        /// shows the full run. An error is logged and shown, and the form closes in every case.
        /// </summary>
        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("temptaskrunner", "bgWorker_RunWorkerCompleted", string.Format("Report Name - {0}, Time - {1}", reportName, sw.Elapsed.ToString()));
            sw.Stop();
            timer2.Stop();
            if (e.Error != null)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("temptaskrunner", "bgWorker_RunWorkerCompleted", e.Error.Message);
                MessageBox.Show("The report could not be generated.\n" + e.Error.Message, "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Close();
        }

        /// <summary>
        /// To end the current running task
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        /// <remarks></remarks>
        private void btnEndTask_Click(object sender, EventArgs e)
        {
            // Answering Yes only raises the static flags; the dialog stays open until the
            // collector returns and RunWorkerCompleted closes it.
            DialogResult dlgRes = MessageBox.Show("Are you sure you want to end this task?", "End Task", MessageBoxButtons.YesNo , MessageBoxIcon.Question);
            if (dlgRes == System.Windows.Forms.DialogResult.Yes)
            {
                GetSecurity.taskCancelled = true;
                GetInventory.taskCancelled = true;
                GetConfiguration.taskCancelled = true;
            }
            
        }
        /// <summary>
        /// Adds the no-close class style to the defaults, so the window's close command is
        /// disabled.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ClassStyle = cp.ClassStyle | CS_NOCLOSE;
                return cp;
            }
        }
        private void timer2_Tick(object sender, EventArgs e)
        {
            try
            {
                // The stopwatch stops in RunWorkerCompleted, so later ticks change nothing.
                if (sw.IsRunning)
                {
                    TimeSpan ts1 = sw.Elapsed;
                    // Days, hours, minutes and seconds as two-digit fields: 1 day 2 h 3 min 4 s
                    // shows as "01.02:03:04".
                    TimeLabel.Text = string.Format("{0:00}.{1:00}:{2:00}:{3:00}",
                    ts1.Days, ts1.Hours, ts1.Minutes, ts1.Seconds);
                    // The status refreshes on every tick that falls in a second divisible by 5,
                    // such as 00:00:05 through 00:00:05.999, so it may update several times within
                    // that second.
                    if (ts1.Seconds % 5 == 0)
                    {
                        if (this.reportCategory.ToLower() == "inventory reports")
                        {
                            lblOverallProgress.Text = GetInventory.taskStatus;
                        }
                        else if (this.reportCategory.ToLower() == "security reports")
                        {
                            lblOverallProgress.Text = GetSecurity.taskStatus;
                        }
                        else
                        {
                            lblOverallProgress.Text = GetConfiguration.taskStatus;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while formatting or reading the status blanks the clock instead of
                // letting the exception escape the tick handler.
                TimeLabel.Text = string.Empty;
            }
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// Maps the scope text chosen by the user to the enum by exact, case-sensitive match.
        /// Anything else, such as "specified site only" in lowercase or an empty string, falls back
        /// to Connectedlistonly.
        /// </summary>
        MainWindow.ReportScope GetReportScope()
        {
            switch (this.reportScope)
            {
                case "Specific list only":
                    return MainWindow.ReportScope.Connectedlistonly;
                case "All lists in the specified site":
                    return MainWindow.ReportScope.Alllistsintheconnectedsite;
                case "All lists in the specified site and its subsites":
                    return MainWindow.ReportScope.Alllistsintheconnectedsiteanditssubsite;
                case "Specified site only":
                    return MainWindow.ReportScope.Connectedsiteonly;
                case "Specified site and its sub-sites":
                    return MainWindow.ReportScope.Connectedsiteanditssubsite;
                default:
                    return MainWindow.ReportScope.Connectedlistonly;
            }
        }

        #endregion
        /// <summary>
        /// Disposes the designer container, which owns the timer, before the base form releases its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout: a marquee progress bar shows activity without a percentage. The
        /// worker's Load, DoWork, completion, timer and Stop handlers are wired here, so renaming a
        /// handler means updating this method too.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TempTaskRunner));
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lblOverallProgress = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.btnEndTask = new System.Windows.Forms.Button();
            this.TimeLabel = new System.Windows.Forms.Label();
            this.ElapsedTimeLabel = new System.Windows.Forms.Label();
            this.lblCOpyCurrentProgress = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // bgWorker
            // 
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lblCOpyCurrentProgress);
            this.panel3.Controls.Add(this.ElapsedTimeLabel);
            this.panel3.Controls.Add(this.TimeLabel);
            this.panel3.Controls.Add(this.btnEndTask);
            this.panel3.Controls.Add(this.progressBar1);
            this.panel3.Controls.Add(this.lblOverallProgress);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(479, 89);
            this.panel3.TabIndex = 10;
            // 
            // lblOverallProgress
            // 
            this.lblOverallProgress.AutoSize = true;
            this.lblOverallProgress.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOverallProgress.Location = new System.Drawing.Point(12, 9);
            this.lblOverallProgress.Name = "lblOverallProgress";
            this.lblOverallProgress.Size = new System.Drawing.Size(77, 13);
            this.lblOverallProgress.TabIndex = 0;
            this.lblOverallProgress.Text = "Processing...";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(14, 28);
            this.progressBar1.MarqueeAnimationSpeed = 30;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(450, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 1;
            // 
            // btnEndTask
            // 
            this.btnEndTask.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEndTask.Location = new System.Drawing.Point(389, 57);
            this.btnEndTask.Name = "btnEndTask";
            this.btnEndTask.Size = new System.Drawing.Size(75, 23);
            this.btnEndTask.TabIndex = 2;
            this.btnEndTask.Text = "&Stop";
            this.btnEndTask.UseVisualStyleBackColor = true;
            this.btnEndTask.Click += new System.EventHandler(this.btnEndTask_Click);
            // 
            // TimeLabel
            // 
            this.TimeLabel.AutoSize = true;
            this.TimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TimeLabel.Location = new System.Drawing.Point(103, 62);
            this.TimeLabel.Name = "TimeLabel";
            this.TimeLabel.Size = new System.Drawing.Size(67, 13);
            this.TimeLabel.TabIndex = 21;
            this.TimeLabel.Text = "00.00:00:00";
            // 
            // ElapsedTimeLabel
            // 
            this.ElapsedTimeLabel.AutoSize = true;
            this.ElapsedTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ElapsedTimeLabel.Location = new System.Drawing.Point(15, 62);
            this.ElapsedTimeLabel.Name = "ElapsedTimeLabel";
            this.ElapsedTimeLabel.Size = new System.Drawing.Size(84, 13);
            this.ElapsedTimeLabel.TabIndex = 22;
            this.ElapsedTimeLabel.Text = "Elapsed Time:";
            // 
            // lblCOpyCurrentProgress
            // 
            this.lblCOpyCurrentProgress.AutoSize = true;
            this.lblCOpyCurrentProgress.Location = new System.Drawing.Point(103, 9);
            this.lblCOpyCurrentProgress.Name = "lblCOpyCurrentProgress";
            this.lblCOpyCurrentProgress.Size = new System.Drawing.Size(0, 13);
            this.lblCOpyCurrentProgress.TabIndex = 25;
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(481, 91);
            this.panel2.TabIndex = 5;
            // 
            // timer2
            // 
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // TempTaskRunner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(481, 91);
            this.ControlBox = false;
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TempTaskRunner";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Task Runner - Pelvera Office 365 Management Suite";
            this.Load += new System.EventHandler(this.TempTaskRunner_Load);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
    
}
