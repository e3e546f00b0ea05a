/*
 * Holds the state and setup for a Windows Forms window that runs an audit report task. Its fields
 * carry the user's choices (workloads, event categories, user IDs, date range), the database
 * connection settings, progress counters and timing, plus the window's controls. Audit workload
 * identifiers are mapped to readable names for display. Resources are fed through a bounded TPL
 * Dataflow pipeline to MoveForward, which runs in parallel. CreateProcessingPipeline must be
 * called before anything is posted, because both blocks stay null until then.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management.Automation;
using System.Security;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks.Dataflow;
using System.Web;
using System.Windows.Forms;
using MailSuite.Support;
using Newtonsoft.Json;
using Pelvera.Office.Application.UI;
using IxneVio.Audit;

namespace AuditTaskRunner
{
    public partial class AuditTaskRunner : System.Windows.Forms.Form
    {
		#region "Variable declaration"
       
		public AuditTaskRunner.UpdateCallback ProcssUpdater;
        private string logSource = "IxneVio.Audit_AuditTaskRunner";
        List<RecipientDetails> recipientList= new List<RecipientDetails>();
        Dictionary<string, string> exportParameters = new Dictionary<string, string>();
        ProcessStatusUpdater statusUpdater = new ProcessStatusUpdater(true);
        public Dictionary<string, string> collectedDates = new Dictionary<string, string>();
        private string taskName = string.Empty;
        private bool isClose;
        private Stopwatch reportStopwatch = new Stopwatch();
        private int progressCount;
        private XmlDetails taskDetails = new XmlDetails();
        public bool Generate;
        /// <summary>
        /// This is the Exchange Online remote PowerShell endpoint.
        /// </summary>
        private string powerShellUrl = "https://outlook.office365.com/powershell-liveid/";
        private string[] reportFiles;
        private short DatabaseType;
        private int retryCount;
        private int pendingCount;
        /// <summary>
        /// Because this is static, one flag is shared by every instance of the form rather than
        /// kept per window.
        /// </summary>
        public static bool taskCancelled { get; set; }
        public string logFolder { get; set; }
        private int lstSelectedValue { get; set; }
        public string historyPath { get; set; }
        /// <summary>
        /// These connection settings are static, so every instance sees the last values assigned.
        /// SqlAthentication and DatabaseType, by contrast, are per instance.
        /// </summary>
        public static string SqlServerName;
        public static string SqlUserName;
        public static string SqlPassword;
        public short SqlAthentication;
        public static short DBType;
        public List<SelectedCategories> selectedEvents = new List<SelectedCategories>();
        public List<string> selectedCategories = new List<string>();
        public string selectedDateOption = string.Empty;
        /// <summary>
        /// Both bounds are nullable and start at the moment of construction, so the range is empty
        /// until a caller sets it.
        /// </summary>
        public DateTime? fromDate = DateTime.Now;
        public DateTime? endDate = DateTime.Now;
        public List<string> allListBoxNames = new List<string>();
        public List<string> selectedUserids = new List<string>();
        /// <summary>
        /// The stamp is taken once at construction and holds only digits, so it can be used as a
        /// folder name.
        /// </summary>
        private string logSubfolder = DateTime.Now.ToString("yyyyMMddhhmmss");
        private string completionTime = string.Empty;
        private string reportFolderName = "AuditReports";
        /// <summary>
        /// The invariant culture keeps the separators as '/' and ':' whatever the user's regional
        /// settings are.
        /// </summary>
        private string formattedNow = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
        /// <summary>
        /// Field initializers run during construction, so startTime and lastUpdated begin equal to
        /// each other.
        /// </summary>
        private DateTime startTime = DateTime.Now;
        private DateTime lastUpdated = DateTime.Now;
        private string statusMessage = string.Empty;
        public List<string> selectDistinctValuesfrmDatatbl=new List<string>();
        private string collectOperationName = "collectAuditReport" ;
        private List<string> selectedWorkloads=new List<string>();
        private List<string> eventNames=new List<string>();
        private DataTable resultTable=new DataTable();
        Dictionary<string, AuditTaskRunner.ReportInfo> reportsByDate = new Dictionary<string, AuditTaskRunner.ReportInfo>();
        List<string> emailAddresses = new List<string>();
        private string tenantName = string.Empty;
        string adminUser = string.Empty;
        string userPrincipal = string.Empty;
        string reportStartText = string.Empty;
        string reportEndText = string.Empty;
        string filterText = string.Empty;
        string outputFile = string.Empty;
        public List<string> workloadCollection = new List<string>();
        private bool autoRefresh = true;
        private List<MailSuite.Support.GraphProperties.PropertyBag> propertyBags = new List<MailSuite.Support.GraphProperties.PropertyBag>();
        /// <summary>
        /// The password is kept in a SecureString rather than a plain string.
        /// </summary>
        SecureString securePassword = new SecureString();
        /// <summary>Set when the run is cancelled; the collection loops then skip the hours still queued.</summary>
        bool RunOnce;
        Dictionary<string, ReportInfo> lastActivityByUser = new Dictionary<string, ReportInfo>();
		/// <summary>
		/// Both blocks stay null until CreateProcessingPipeline builds them, so posting earlier
		/// would throw a NullReferenceException.
		/// </summary>
		BufferBlock<IxneVio.Audit.RequiredProperties> resourceBuffer;
        ActionBlock<IxneVio.Audit.RequiredProperties> resourceProcessor;
        private IContainer components;
        private Panel headerPanel;
        private Panel contentPanel;
        private Label copyProgressLabel;
        internal Label elapsedTimeLabel;
        internal Label subtitleLabel;
        private Button cancelButton;
        private ProgressBar progressBar;
        private Label StatusLabel;
        private BackgroundWorker reportWorker;
        private System.Windows.Forms.Timer refreshTimer;
        private Label elapsedLabel;
        private Label dateLabel;
        private Label categoryValueLabel;
        private Label categoryLabel;
        private Panel headerPanel2;
        private TextBox pathTextBox;
        private Label taskNameLabel;
        private Label dateTimeLabel;
		#endregion

		#region "Constructor"
        /// <summary>
        /// Field initializers run before this body, so the date and time fields already hold the
        /// construction time when the controls are created.
        /// </summary>
        public AuditTaskRunner()
        {
            // This creates the window's controls. Until it returns, the panel, label and button
            // fields are null.
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Returns the display name of the specified audit workload.
        /// </summary>
        private string GetWorkloadName(string workload)
        {
            // Matching is exact and case-sensitive. For example, "audit.exchange" or any unknown
            // value falls through to "General Events".
            switch (workload)
            {
                case "Audit.SharePoint":
                    return "SharePoint Online";
                case "Audit.AzureActiveDirectory":
                    return "Azure Active Directory";
                case "Audit.Exchange":
                    return "Exchange Online";
                case "DLP.All":
                    return "Data Loss Prevention";
                default:
                    return "General Events";
            }
        }

        /// <summary>
        /// Creates the bounded pipeline that buffers resources and processes them in parallel.
        /// </summary>
        private void CreateProcessingPipeline()
        {
            // The buffer holds at most twice the processor count. On 8 processors, 16 items can
            // wait. Once it is full, Post returns false and SendAsync waits, which limits how far
            // producers can get ahead of processing.
            resourceBuffer = new BufferBlock<IxneVio.Audit.RequiredProperties>(new DataflowBlockOptions
            {
                BoundedCapacity = Environment.ProcessorCount * 2
            });
            // Each resource is handed to MoveForward, up to one call per processor at a
            // time. Because the capacity equals the degree of parallelism, the block accepts no
            // more items than it can run at once, so any surplus waits in the buffer.
            resourceProcessor = new ActionBlock<IxneVio.Audit.RequiredProperties>(info => MoveForward(info), new ExecutionDataflowBlockOptions
            {
                BoundedCapacity = Environment.ProcessorCount,
                MaxDegreeOfParallelism = Environment.ProcessorCount
            });
            // With completion propagation, calling Complete on the buffer completes the processor
            // once the queued items drain. Awaiting resourceProcessor.Completion therefore covers
            // every posted resource. Without this option, the processor would never finish.
            resourceBuffer.LinkTo(resourceProcessor, new DataflowLinkOptions { PropagateCompletion = true });
        }
    }
}
