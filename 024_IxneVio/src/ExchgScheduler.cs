/*
 * A Windows Forms wizard for building a scheduled report task, going by the code shown: the
 * constructor only records whether an existing task is being edited, the saved task details and
 * the task name. Everything visible is set up in the Load handler. It sets Back, Next and Finish
 * from the selected wizard page, fills the sender and SMTP boxes from stored settings, and sets
 * default working hours, start times and combo selections. Only then, in edit mode, does it apply
 * the saved task, so saved values overwrite those defaults. The constructor must therefore run
 * before Load, which reads the fields it set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Net;
using System.Net.Mail;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.HighLights;
using Pelvera.Office.Application.Security;
using System.Timers;
using Pelvera.Office.Application.GridProperties;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Web.Script.Serialization;
using MailExport;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Runtime.CompilerServices;
using Microsoft.Graph;
using Microsoft.Online.Administration.Automation;
using static System.Net.WebRequestMethods;
namespace IxneVio
{
    public partial class ExchgScheduler : Form
    {
        /// <summary>
        /// Module label passed to the error log when the Load handler catches an exception, so log
        /// entries from this form can be told apart.
        /// </summary>
        private String ModuleName = "ExchgScheduler";

        private object Connection;
        private int sessionIndex;
        private bool scheduleExists;
        private ListViewItem lstitem;
        private int Reports = 0;
        private bool customComboboxValue_Nwhrs = false;
        private bool calenderbool = false;
        DataTable recordsTable = new DataTable();
        /// <summary>
        /// Captured when the form object is constructed, not when it is shown, so a form built
        /// early and shown later carries the earlier time.
        /// </summary>
        DateTime dateCollectionTime = DateTime.Now;
        private bool resptimereport_autoreply = false;
        private string strView = string.Empty;
        /// <summary>
        /// Starts empty, so code can add users without first checking for null.
        /// </summary>
        List<UsersToAdd> TrafficUsers = new List<UsersToAdd>();
        public string onlineUsername = string.Empty;
        public string onlinePassword = string.Empty;
        public string logFolder = string.Empty;
        /// <summary>
        /// Month names joined by " | " with spaces on both sides, all twelve months in calendar
        /// order, so the default selection covers every month of the year.
        /// </summary>
        string _selectedMonths = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";
        /// <summary>
        /// Field initializers run before the constructor body, and the constructor replaces this
        /// new instance with the taskDetails argument. The initializer's object is therefore
        /// discarded on every construction, and xmlDetails becomes null if null is passed in.
        /// </summary>
        ExchgXmlDetails xmlDetails = new ExchgXmlDetails();
        /// <summary>
        /// Set from the constructor's task argument; starts empty only until the constructor body
        /// runs.
        /// </summary>
        string taskName = string.Empty;

        /// <summary>
        /// These public lists start empty rather than null, so callers can add entries straight
        /// away. The next two lists and adusers follow the same pattern.
        /// </summary>
        public List<AllRecordAccord> addnlFilter = new List<AllRecordAccord>();
        public List<ConversationFilterValue> lstProp = new List<ConversationFilterValue>();
        public List<AllRecordAccord> addnlgrdFltr = new List<AllRecordAccord>();
        /// <summary>
        /// Unlike the list fields around it, this auto-property has no initializer, so it stays
        /// null until something assigns it.
        /// </summary>
        public List<string> folderTypesSelected { get; set; }
        public List<MailExport.ADUserDetails> adusers = new List<MailExport.ADUserDetails>();
        public List<Holiday> lstHollDays = new List<Holiday>();
        private string exdSchedulerValue = string.Empty;

        /// <summary>
        /// Nullable, so it can hold true, false or no value; it starts as true.
        /// </summary>
        bool? isInclInternal = true;
        string CustomFields1 = string.Empty;
        string SelectedCustomFieldTable1 = string.Empty;
        string SelectedCustomFieldTable2 = string.Empty;
        public List<string> lstCustomFieldsTable1 = new List<string>();

        /// <summary>
        /// These public auto-properties, including the three list-typed ones, have no initializers.
        /// Each is null until assigned, unlike the list fields declared with new List above.
        /// </summary>
        public string SelectedDateOption { get; set; }
        public string SelectedTimeOption { get; set; }
        public string SelectedDateValues { get; set; }
        public List<string> SelectedSubjectText { get; set; }
        public List<string> SelectedBodyKeywordText { get; set; }
        public string SelectedSizeLimits { get; set; }
        public string SelectedAttachmentSizeLimits { get; set; }
        public List<string> lstAttchFileExtension { get; set; }

        /// <summary>
        /// Starts empty; being a field initializer, it is created once per form instance, before
        /// the constructor body runs.
        /// </summary>
        List<string> lstSelectedRecipients = new List<string>();

        /// <summary>
        /// Plain string collections that start empty for each new form instance; the two that
        /// follow are initialized the same way.
        /// </summary>
        List<string> MailsNwHours_HolidaysDateColl = new List<string>();
        List<string> MailsNwHours_TimeRangeColl = new List<string>();
        string MailsonNwHrs_Folder = string.Empty;
        List<string> SelectedDaysNwHrs = new List<string>();
        private string NwhrsSummarizeby = string.Empty;
        private string Fromdatetime = string.Empty;
        private string todatetime = string.Empty;
        private string selectedDatetype = string.Empty;
        /// <summary>
        /// Both ends of this range default to the form's construction time, so before anything else
        /// sets them the range has zero length.
        /// </summary>
        private DateTime ResMbFromdate=DateTime.Now;
        private DateTime ResMbTodate=DateTime.Now;

        private string responseTimeExceedValueType = string.Empty;
        private string responseTimeDaterangeValue = string.Empty;

        public string ReportName = string.Empty;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblReportDesc;
        private System.Windows.Forms.Label lblReportTitle;
        private System.Windows.Forms.CheckBox chkSelectAll;
        private System.Windows.Forms.Label loadingLabel;
        private System.Windows.Forms.ProgressBar pgBar;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ErrorProvider errorProv;
        private System.ComponentModel.BackgroundWorker backgroundWorker2;
        /// <summary>
        /// Its SelectedIndex and TabCount decide which of Back, Next and Finish the Load handler
        /// enables, and its SelectedIndex is also passed to BannerText.
        /// </summary>
        private System.Windows.Forms.WizardPages tabScheduleWizard;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel12;
        private System.Windows.Forms.Panel PnlChkSelectAll1;
        private System.Windows.Forms.CheckBox ChkSelectAll1;
        private System.Windows.Forms.Label lblCustomReport;
        private System.Windows.Forms.ListView lvwCustomize;
        private System.Windows.Forms.ColumnHeader lstFields;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.TreeView treeScheduleReports;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Panel panel6;
        internal System.Windows.Forms.Label NoDataLabel;
        internal System.Windows.Forms.ListView RecipientsListview;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Label lblDataCollectionTime;
        private System.Windows.Forms.Label lblDataTime;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.RadioButton rbyearly;
        public System.Windows.Forms.RadioButton rbdaily;
        public System.Windows.Forms.RadioButton rbmonthly;
        public System.Windows.Forms.RadioButton rbweekly;
        public System.Windows.Forms.DateTimePicker dateTimePicker2;
        public System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.RadioButton rdb90days;
        private System.Windows.Forms.RadioButton rdb60days;
        private System.Windows.Forms.RadioButton rdb30days;
        private System.Windows.Forms.RadioButton rdb14days;
        private System.Windows.Forms.RadioButton rdb7days;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.Panel NwHrsPanel;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage NonWorkingHours;
        private System.Windows.Forms.ListBox TimeRangeCollListBox;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Button RemoveNwHrs;
        private System.Windows.Forms.Button AddNwHrs;
        public System.Windows.Forms.Panel panel16;
        private System.Windows.Forms.Label label37;
        public System.Windows.Forms.DateTimePicker EndTimePicker;
        private System.Windows.Forms.Label label38;
        public System.Windows.Forms.DateTimePicker StartTimePicker;
        private System.Windows.Forms.TabPage Weeklyholidays;
        private System.Windows.Forms.CheckBox Saturday;
        private System.Windows.Forms.CheckBox Friday;
        private System.Windows.Forms.CheckBox Thursday;
        private System.Windows.Forms.CheckBox Wednesday;
        private System.Windows.Forms.CheckBox Tuesday;
        private System.Windows.Forms.CheckBox Monday;
        private System.Windows.Forms.CheckBox Sunday;
        private System.Windows.Forms.TabPage OtherHolidays;
        private System.Windows.Forms.MonthCalendar OtherHolidaysPicker;
        private System.Windows.Forms.ListBox OtherHolidaysListBox;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Button RemoveDate;
        private System.Windows.Forms.Button AddDate;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.RadioButton NWHrsSentItems;
        private System.Windows.Forms.RadioButton NWHrsIndox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox NWhrsSummarizeCboBox;
        private System.Windows.Forms.CheckBox NwhrsChk_Box;
        private System.Windows.Forms.DateTimePicker ToDatePicker;
        private System.Windows.Forms.DateTimePicker FromDatePicker;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ComboBox DateRangeCombo;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Panel ResMBallInputsPanel;
        private System.Windows.Forms.GroupBox ResMbPanel;
        private System.Windows.Forms.RadioButton EventEndDate;
        private System.Windows.Forms.RadioButton EventStartDate;
        private System.Windows.Forms.RadioButton EventCreatedDate;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.ComboBox BoxResMBSummarizeCboBox;
        private System.Windows.Forms.CheckBox ResSummarizeChkBx;
        private System.Windows.Forms.DateTimePicker ResMBToPicker;
        private System.Windows.Forms.DateTimePicker ResMBFromPicker;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.ComboBox ResourceMailboxDTRangecombo;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.GroupBox grpconversation;
        private System.Windows.Forms.NumericUpDown numUserNumeric;
        private System.Windows.Forms.Button btnAdditionalFilter;
        private System.Windows.Forms.Button btnExcludeTime;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.ComboBox cbWeekingly;
        private System.Windows.Forms.CheckBox chkBoxExternalAllow;
        private System.Windows.Forms.DateTimePicker StopTillText;
        private System.Windows.Forms.DateTimePicker StopTimeText;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.ComboBox cbBoxCustomDate;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.GroupBox grpProvisionSummary;
        private System.Windows.Forms.CheckBox ChkIncludeShared;
        private System.Windows.Forms.RadioButton rbtnmonthofyear;
        private System.Windows.Forms.RadioButton rbtnyear;
        private System.Windows.Forms.RadioButton rbtnmonth;
        private System.Windows.Forms.RadioButton rbtndayofweek;
        private System.Windows.Forms.RadioButton rbtnweek;
        private System.Windows.Forms.RadioButton rbtnday;
        private System.Windows.Forms.Label lblSummarize;
        private System.Windows.Forms.DateTimePicker dtToSummary;
        private System.Windows.Forms.DateTimePicker dtFromSummary;
        private System.Windows.Forms.Label lblfromsum;
        private System.Windows.Forms.Label lbltosum;
        private System.Windows.Forms.ComboBox cboDaterangesummary;
        private System.Windows.Forms.Label lbldtcreation;
        private System.Windows.Forms.GroupBox grpattchfileext;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.CheckBox chkallfiletypes;
        private System.Windows.Forms.CheckBox chkpdffiles;
        private System.Windows.Forms.CheckBox chkofficefiles;
        private System.Windows.Forms.CheckBox chkzipfiles;
        private System.Windows.Forms.CheckBox chkimagefiles;
        private System.Windows.Forms.CheckBox chkothertypes;
        private System.Windows.Forms.GroupBox grpattachfilename;
        private System.Windows.Forms.Panel panel14;
        private System.Windows.Forms.DataGridView AttachmentGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn33;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn34;
        private System.Windows.Forms.DataGridViewImageColumn dataGridViewImageColumn3;
        private System.Windows.Forms.Button btnAddAttach;
        private System.Windows.Forms.TextBox txtattchfilename;
        private System.Windows.Forms.ComboBox cboattchcondition;
        private System.Windows.Forms.Label lblAttchFileName;
        private System.Windows.Forms.GroupBox grpattchfilesize;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.ComboBox cboattchtosize;
        private System.Windows.Forms.ComboBox cboattchfromsize;
        private System.Windows.Forms.NumericUpDown nupattchtosize;
        private System.Windows.Forms.NumericUpDown nupattchfromsize;
        private System.Windows.Forms.ComboBox cboattchsizecondition;
        private System.Windows.Forms.Label lblattchfilesize;
        private System.Windows.Forms.GroupBox grpRecipients;
        private System.Windows.Forms.Panel panel15;
        private System.Windows.Forms.DataGridView RecipientsGrid;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn29;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn30;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn31;
        private System.Windows.Forms.DataGridViewImageColumn dataGridViewImageColumn2;
        private System.Windows.Forms.Button btnAddRecipt;
        private System.Windows.Forms.GroupBox grpBodyKeywords;
        private System.Windows.Forms.ComboBox cboBodyCriteria;
        private System.Windows.Forms.TextBox txtBodyCriteria;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox grpMailItemSize;
        private System.Windows.Forms.Panel panel13;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.ComboBox cbotosize;
        private System.Windows.Forms.ComboBox cbofromsize;
        private System.Windows.Forms.NumericUpDown nudtosize;
        private System.Windows.Forms.NumericUpDown nudfromsize;
        private System.Windows.Forms.ComboBox cboItemSizeCriteria;
        private System.Windows.Forms.Label lblSize;
        private System.Windows.Forms.RadioButton rbtnsizedistribution;
        private System.Windows.Forms.RadioButton rbtnspecifiedsizerange;
        private System.Windows.Forms.RadioButton rbtnwithoutsizerange;
        private System.Windows.Forms.GroupBox grpSubjectCriteria;
        private System.Windows.Forms.ComboBox CboSubjectCriteria;
        private System.Windows.Forms.TextBox txtSubjectCriteria;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.GroupBox grpDateRange;
        private System.Windows.Forms.ComboBox cbosummarize;
        private System.Windows.Forms.CheckBox chksummarizeby;
        private System.Windows.Forms.DateTimePicker dtPickerReceived2;
        private System.Windows.Forms.DateTimePicker dtPickerReceived1;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.Label lblDateTimeTo;
        private System.Windows.Forms.ComboBox cboDateRangeselection;
        private System.Windows.Forms.Label lbldaterange;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.TabControl tabDeliveryOptions;
        private System.Windows.Forms.TabPage tabExport;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.RadioButton rdbExportRename;
        private System.Windows.Forms.RadioButton rdbExportOverwrite;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnSaveAs;
        private System.Windows.Forms.TextBox txtExportPath;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox chkExport;
        private System.Windows.Forms.TabPage tabEmail;
        private System.Windows.Forms.Panel pnlEmailreport;
        private System.Windows.Forms.RadioButton rbtnSendEmailtoOwner;
        private System.Windows.Forms.Button btnViewOwners;
        private System.Windows.Forms.Panel pnlEmail;
        private System.Windows.Forms.TextBox txtBodyCOntent;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.CheckBox chkCompress;
        private System.Windows.Forms.ComboBox cmbAttachmentFormat;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.TextBox txtSubject;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.TextBox txtTo;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.TextBox txtFrom;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TextBox txtSmtp;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.RadioButton rbtnManualEmail;
        private System.Windows.Forms.Panel panelOwnerExport;
        private System.Windows.Forms.CheckBox chkownerCompress;
        private System.Windows.Forms.ComboBox cmbownerAttachment;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.CheckBox chkEmail;
        private System.Windows.Forms.TabPage tabPage7;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.TextBox txtTaskName;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.GroupBox grpScheduleSettings;
        private System.Windows.Forms.Panel panel10;
        internal System.Windows.Forms.GroupBox grpScheduleInfoIdle;
        internal System.Windows.Forms.NumericUpDown UDMin;
        internal System.Windows.Forms.Label label29;
        internal System.Windows.Forms.Label label30;
        internal System.Windows.Forms.GroupBox grpScheduleInfoOnce;
        internal System.Windows.Forms.Label label31;
        internal System.Windows.Forms.DateTimePicker DtpOnce;
        internal System.Windows.Forms.GroupBox grpScheduleInfoWeekly;
        internal System.Windows.Forms.NumericUpDown UDWeek;
        internal System.Windows.Forms.CheckBox chkTuesday;
        internal System.Windows.Forms.CheckBox chkWednessday;
        internal System.Windows.Forms.CheckBox chkThursday;
        internal System.Windows.Forms.CheckBox chkFriday;
        internal System.Windows.Forms.CheckBox chkSaturday;
        internal System.Windows.Forms.CheckBox chkSunday;
        internal System.Windows.Forms.CheckBox chkMonday;
        internal System.Windows.Forms.Label label32;
        internal System.Windows.Forms.Label label33;
        internal System.Windows.Forms.GroupBox grpScheduleInfoMonthly;
        internal System.Windows.Forms.Button cmdMonths;
        internal System.Windows.Forms.RadioButton OptDay;
        internal System.Windows.Forms.RadioButton OptThe;
        internal System.Windows.Forms.ComboBox cboWeek;
        internal System.Windows.Forms.Label label34;
        internal System.Windows.Forms.Label label35;
        internal System.Windows.Forms.NumericUpDown UDMonthDay;
        internal System.Windows.Forms.ComboBox cboday;
        internal System.Windows.Forms.GroupBox grpScheduleInfoDaily;
        internal System.Windows.Forms.NumericUpDown UdDay;
        internal System.Windows.Forms.Label lblEvery;
        internal System.Windows.Forms.Label lblDays;
        private System.Windows.Forms.DateTimePicker dtpStartTime;
        private System.Windows.Forms.Label lblStartTime;
        private System.Windows.Forms.ComboBox drpScheduleType;
        private System.Windows.Forms.Label lblScheduleSettings;
        private System.Windows.Forms.Label lblTaskName;
        private System.Windows.Forms.Panel ResponseTimeSummaryPanel;
        private System.Windows.Forms.GroupBox ResponseTimeSummaryGroupBox;
        private System.Windows.Forms.DateTimePicker DatePIckerFromRespTimeSummary;
        private System.Windows.Forms.Label LableToResponseTimeSummary;
        private System.Windows.Forms.Label LableResponseTimeSummaryFromDate;
        private System.Windows.Forms.ComboBox ComboBoxRespTimeSummaryDateRange;
        private System.Windows.Forms.Label LabelRespTimeDateRange;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.DateTimePicker DatetimePickerResponseTimeToTime;
        private System.Windows.Forms.CheckBox CheckboxResponseTimeExcludeAutoReply;
        private System.Windows.Forms.ComboBox ComboBoxResponseTimeExceedValueLimit;
        private System.Windows.Forms.TextBox TextBoxResponseTimeLimtvalue;
        private System.Windows.Forms.TextBox txtCustomization;
        private System.Windows.Forms.CheckBox chkCustomFolder;
        private System.Windows.Forms.CheckBox chkSubFolders;
        private System.Windows.Forms.RadioButton rdnDetailsView;
        private System.Windows.Forms.RadioButton rdbSummaryView;
        private System.Windows.Forms.Label lblReportView;
        private System.Windows.Forms.Panel pnlSummaryDetails;
        private System.Windows.Forms.Panel pnlMailboxFolders;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.CheckBox chkInbox;
        private System.Windows.Forms.CheckBox chkSentItems;
        private System.Windows.Forms.CheckBox chkDeletedItems;
        private System.Windows.Forms.TabControl tabControl2;
        private System.Windows.Forms.TabPage tabPage8;
        private System.Windows.Forms.ListBox lstResponseWorkingHrs;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Button btnResponseRemove;
        private System.Windows.Forms.Button btnResponseAdd;
        public System.Windows.Forms.Panel panel17;
        private System.Windows.Forms.Label label49;
        public System.Windows.Forms.DateTimePicker dtResponseToPicker;
        private System.Windows.Forms.Label label50;
        public System.Windows.Forms.DateTimePicker dtResponseFromPicker;
        private System.Windows.Forms.TabPage tabPage9;
        private System.Windows.Forms.CheckBox chkResponseSaturday;
        private System.Windows.Forms.CheckBox chkResponseFriday;
        private System.Windows.Forms.CheckBox chkResponseThursday;
        private System.Windows.Forms.CheckBox chkResponseWednesday;
        private System.Windows.Forms.CheckBox chkResponseTuesday;
        private System.Windows.Forms.CheckBox chkResponseMonday;
        private System.Windows.Forms.CheckBox chkResponseSunday;
        private System.Windows.Forms.TabPage tabPage10;
        private System.Windows.Forms.MonthCalendar dtResponseOtherHolidays;
        private System.Windows.Forms.ListBox lstOtherResponse;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.Button btnRemoveOtherResponse;
        private System.Windows.Forms.Button btnAddOtherResponse;
        private System.Windows.Forms.Label label52;
        private System.Windows.Forms.Label label53;
        private System.Windows.Forms.CheckBox chkInternalConversation;
        private System.Windows.Forms.CheckBox chkCcRecipient;
        private System.Windows.Forms.CheckBox chkSubFoldersResponse;
        private System.Windows.Forms.CheckBox chkCustomFoldersResponse;
        private System.Windows.Forms.Button btnApplyFilter;
        private System.Windows.Forms.Button AutomatedMailBtn;

        /// <summary>
        /// Keeps the constructor light: it only creates the designer controls and stores its three
        /// arguments. Defaults and saved values are applied later in the Load handler, which reads
        /// isEditMode and xmlDetails.
        /// </summary>
        public ExchgScheduler(bool EditMode, ExchgXmlDetails taskDetails, string task)
        {
            // Must come first, because the Load handler and later code use the controls that this
            // call creates.
            InitializeComponent();
            isEditMode = EditMode;
            // Holds the saved task; EditTaskLoadProperties receives this same object during Load
            // when isEditMode is true.
            xmlDetails = taskDetails;
            taskName = task;
        }

        /// <summary>
        /// Runs when the form first loads. Order matters here: defaults are set first, and
        /// EditTaskLoadProperties runs last, so saved task values overwrite the defaults.
        /// </summary>
        private void ExchgScheduler_Load(object sender, EventArgs e)
        {
            SetCustomizeFieldsDiabled();
            // The text begins with a space, so the box shows " Column Customization" with a
            // leading blank.
            txtCustomization.Text = " Column Customization";
            cboattchcondition.SelectedIndex = 0;
            // This range combo starts at its third entry (index 2), while the other range and
            // criteria combos further down start at index 0.
            DateRangeCombo.SelectedIndex = 2;
            // Example: loading at 14:20 puts 13:20 in this start-time picker.
            StartTimePicker.Value = DateTime.Now.AddHours(-1);
            // Three cases. On the last page, Next is disabled and Finish and Back are enabled. On
            // the first page, Finish and Back are disabled and Next keeps its designer state. On
            // any middle page, only Finish is disabled. Example: with seven pages, index 6 takes
            // the first branch and index 0 the second. With a single page, index 0 is also the
            // last page, and the first branch wins.
            if (tabScheduleWizard.SelectedIndex == tabScheduleWizard.TabCount - 1)
            {
                btnNext.Enabled = false;
                btnFinish.Enabled = true;
                btnBack.Enabled = true;
            }
            else if (tabScheduleWizard.SelectedIndex == 0)
            {
                btnFinish.Enabled = false;
                btnBack.Enabled = false;
            }
            else
            {
                btnFinish.Enabled = false;
                btnBack.Enabled = true;
                btnNext.Enabled = true;
            }
            // The try covers only the SMTP lookup and the response-hours defaults. An exception is
            // logged and Load carries on, but if the SMTP lookup throws, the two response pickers
            // below keep their designer values.
            try
            {
                string smtpUserName = "";
                string smtpServer = "";
                string smtpFromEmail = "";
                // Fills three strings by reference and returns a bool. When it returns false,
                // txtFrom and txtSmtp keep whatever text the designer gave them.
                if (Common.GetSMTPServerSettingsFromXML("", ref smtpServer, ref smtpUserName, ref smtpFromEmail))
                {
                    // The sender box shows the SMTP user name returned by the lookup. A null or
                    // empty name clears the box rather than leaving old text in it.
                    if (!String.IsNullOrEmpty(smtpUserName))
                        txtFrom.Text = smtpUserName;
                    else
                        txtFrom.Text = "";
                    txtSmtp.Text = smtpServer;

                }
                // Date drops the time of day, so these two lines set the response working window
                // to 09:00–17:00 today, whatever time the form loads.
                dtResponseFromPicker.Value = DateTime.Now.Date.AddHours(9);  
                dtResponseToPicker.Value = DateTime.Now.Date.AddHours(17);
                
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, under this form's module label and a
                // lower-case method label; the stack trace is not written.
                ActiveErrorLogWriter.WriteToLog(this.ModuleName, "exchangescheduler_load", ex.Message);
            }
            // Called after the button states are set, with the same page index that chose them.
            BannerText(tabScheduleWizard.SelectedIndex);
            // Starts the schedule five minutes from now. Example: loading at 10:58 gives 11:03.
            // DtpOnce, on the next line, gets the current time with no offset.
            dtpStartTime.Value = DateTime.Now.AddMinutes(5);
            DtpOnce.Value = System.DateTime.Now;
            // From here on, lines sit outside the try block, so an exception in them is not logged
            // by this method and stops the rest of Load. Setting SelectedIndex on a ComboBox
            // raises its SelectedIndexChanged event, so any handler wired to these combos runs
            // during this sequence.
            cmbAttachmentFormat.SelectedIndex = 0;
            cmbownerAttachment.SelectedIndex = 0;
            // Index 0 selects the first schedule type, so a new task starts on that type unless
            // edit mode later restores a different one.
            drpScheduleType.SelectedIndex = 0;
            cboDateRangeselection.SelectedIndex = 0;
            CboSubjectCriteria.SelectedIndex = 0;
            cboBodyCriteria.SelectedIndex = 0;
            cboItemSizeCriteria.SelectedIndex = 0;
            // With no explicit size range chosen, the From and To size combos on the next lines
            // still start at their first entries.
            rbtnwithoutsizerange.Checked = true;
            cbofromsize.SelectedIndex = 0;
            cbotosize.SelectedIndex = 0;
            // All attachment file types are checked by default; the attachment size and custom
            // date combos that follow also start at index 0.
            chkallfiletypes.Checked = true;
            cboattchsizecondition.SelectedIndex = 0;
            cboattchfromsize.SelectedIndex = 0;
            cboattchtosize.SelectedIndex = 0;
            cbBoxCustomDate.SelectedIndex = 0;
            // Runs last on purpose, so the saved task in xmlDetails overwrites every default set
            // above. The task-name box is then disabled, which stops the name from being changed
            // while editing.
            if (isEditMode == true)
            {
                EditTaskLoadProperties(xmlDetails);
                txtTaskName.Enabled = false;
            }
        }
    }
}
