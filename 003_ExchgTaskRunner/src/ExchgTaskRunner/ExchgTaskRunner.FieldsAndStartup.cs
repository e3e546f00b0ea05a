using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Diagnostics;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;
using System.Windows.Forms;
using ExchangeMailExtractor;
using IxneVio;
using Mail_Analytics;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;

namespace ExchgTaskRunner
{
    public partial class ExchgTaskRunner : Form
    {
        /// <summary>
        /// Account, report identity and collection settings; GetParameters fills them for the
        /// data collection.
        /// </summary>
        public static string TenantName = string.Empty;
        public static string UserName = string.Empty;
        public static string Password = string.Empty;
        public static string Url = string.Empty;
        public static string SqlServerName = string.Empty;
        public static string SqlUserName = string.Empty;
        public static string SqlPassword = string.Empty;
        public static short SqlAuthentication;
        public static short SqlAthentication;
        public static short DBType;
        public static string accessdblocation = string.Empty;
        public static string ReportId = string.Empty;
        public static string ReportCategory = string.Empty;
        public static string ReportName = string.Empty;
        public static bool AllMailboxes;
        public static bool SpecificMailboxes;
        public static bool AllMailbox;
        public static bool SpecificMailbox;
        public static SearchFilter.SearchFilterCollection ItemSearchFilterCollection;
        public static Dictionary<short, string[]> dicProxy = new Dictionary<short, string[]>();
        public static string ReportTypeValue = string.Empty;
        public static DateTime StartDate;
        public static DateTime EndDate;
        public static string Timestamp = string.Empty;
        public static string ImportedCsvFileName = string.Empty;
        public static string ExportedCsvFileName = string.Empty;
        public static string LicensePlanName = string.Empty;
        public static string CurrentLocation = string.Empty;
        public static List<string> lstLicensePlans = new List<string>();
        public static Dictionary<int, string[]> dicLicenseplans = new Dictionary<int, string[]>();
        public static bool SendAsPermission;
        public static bool FullAccessPermission;

        /// <summary>
        /// The task, as read from its settings file by LoadTaskSettings.
        /// </summary>
        XmlDetails reportDetails = new XmlDetails();
        string reportCategory = string.Empty;
        string reportIdKey = string.Empty;
        string reportHeader = string.Empty;
        string currentSection = string.Empty;
        string logSource = "ExchgTaskRunner";
        string logFolder = string.Empty;
        string taskOwnerId = Environment.UserName;
        string startTime = string.Empty;
        string endTime = string.Empty;
        bool taskCancelled = false;
        public static bool blnCancel = false;
        public static Dictionary<string, string[]> RecipientCollectionCancel;
        /// <summary>
        /// The report run started by Load.
        /// </summary>
        System.Threading.Tasks.Task runnerForm;
        Stopwatch elapsedStopwatch = new Stopwatch();

        List<string> lstSelectedColumns1 = new List<string>();
        List<string> lstSelectedColumns2 = new List<string>();
        List<RecipientDetails> recipients = new List<RecipientDetails>();

        /// <summary>
        /// Conversation and distribution group report settings.
        /// </summary>
        string exceedSetting = string.Empty;
        bool internalSignal = false;
        List<ConversationFilterValue> lstProp = new List<ConversationFilterValue>();
        List<Holiday> lstHollDays = new List<Holiday>();
        List<AllRecordAccord> addnlFilter = new List<AllRecordAccord>();
        Dictionary<string, string> dicGrpUsrVal = new Dictionary<string, string>();

        /// <summary>
        /// Connections of the report database, the PowerShell session and the EWS service.
        /// </summary>
        SqlConnection connection = null;
        OleDbConnection oledbconn = null;
        SQLiteConnection sqliteConn = null;
        Runspace powerShellRunspace = null;
        WSManConnectionInfo connectionSettings = null;
        ExchangeService exchangeService = new ExchangeService();
        ExchangeMail mailExtractor = new ExchangeMail();
        ExchangeReports.BounceMailReader reportHandler = new ExchangeReports.BounceMailReader();

        /// <summary>
        /// Mail analytics inputs and collectors.
        /// </summary>
        MailAnalytics analytics = new MailAnalytics();
        AnalyticsDataCollection analyticsData = new AnalyticsDataCollection();
        FrmAnalyticsStatus statusForm = new FrmAnalyticsStatus();
        List<FrmAnalyticsStatus.ListEmailandDispName> analyReport = new List<FrmAnalyticsStatus.ListEmailandDispName>();
        List<AnalyticsChartReport> chartReports = new List<AnalyticsChartReport>();
        List<ResourceMailbox> resMBreportsinputs = new List<ResourceMailbox>();
        string fromDate = string.Empty;
        string toDate = string.Empty;
        List<string> dayNames = new List<string>();
        List<string> timeRanges = new List<string>();
        List<string> holidayDates = new List<string>();
        double MailboxOverallSizeinKB = 0;
        int MailboxOverallCount = 0;
        double TotalSizePercentage = 0;
        double TotalCountPercentage = 0;

        public ExchgTaskRunner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The licence check runs first; on failure the form closes before any settings are read
        /// or any report is started.
        /// </summary>
        private async void ExchgTaskRunner_Load(object sender, EventArgs e)
        {
            try
            {
                if (!CheckEval(false, "Exchange Reports", "6.3"))
                {
                    Close();
                    return;
                }
                logFolder = getLogFOlder();
                taskValueBox.Text = _TaskName;
                reportDetails = LoadTaskSettings(string.Empty, string.Empty);
                reportCategoryLabel.Text = "Report Category:";
                sourceLabel.Text = reportDetails.ReportCategoryHeader;
                destinationLabel.Text = reportDetails.ReportHeader;
                startTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                elapsedStopwatch.Start();
                elapsedTimer.Start();
                runnerForm = System.Threading.Tasks.Task.Run(() => bgworker_DoWork(sender, e));
                await runnerForm;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgtaskrunner", "ExchgTaskRunner_Load", ex.Message);
            }
        }

        /// <summary>
        /// Collects the data of this run's report tables; export and mail wait for it.
        /// </summary>
        private System.Threading.Tasks.Task WaitForDataCollection()
        {
            return DisplayProgressMessages();
        }

        /// <summary>
        /// The task name is the first argument, as the main program and the task scheduler pass it.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
                _TaskName = args[0];
            Application.Run(new ExchgTaskRunner());
        }
    }
}
