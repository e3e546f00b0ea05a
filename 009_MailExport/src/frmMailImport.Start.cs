using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using static MailExport.frmMailExport;
using System.Xml.Linq;
using MailArchiver;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using SPOnlineReporter;

namespace MailExport
{
    /// <summary>
    /// The start of the mail import wizard (it copies the chosen folders of source mailboxes into a
    /// folder of a target mailbox, run by TaskRunner) and the members its pieces use but no piece
    /// declares: the controls (in plain form, one scrolling page), the constructor the export task
    /// manager calls, the recipients, folders and task it works on.
    /// </summary>
    public partial class frmMailImport : Form
    {
        private IContainer components;
        private FlowLayoutPanel page;
        // task, source mailboxes (all: rdoAllMailboxes, specific: rdoSpecificMailboxes with lvSourceMailboxes), target mailbox (lvTargetMailbox) and folder (txtTargetFolder)
        private TextBox txtTaskName;
        private RadioButton rdoAllMailboxes;
        private RadioButton rdoSpecificMailboxes;
        private ListView lvSourceMailboxes;
        private ListView lvTargetMailbox;
        private Panel pnlLoadingMailboxes;
        private TextBox txtTargetFolder;
        private BackgroundWorker backgroundWorker3;
        // folders: the folder types, or the source mailboxes' own folders (loaded on demand)
        private RadioButton rdofoldertypes;
        private RadioButton rdoavfolders;
        private CheckedListBox folderTypes;
        private Button loadFolders;
        private Panel pnlLoading;
        private Label lblLoading;
        private TreeView tvExchangeStructure;
        private BackgroundWorker bgWorker;
        // items: basic (rdoBasicFilter: created / modified today) or advanced conditions (rdoAdvancedFilter: the grids)
        private RadioButton rdoBasicFilter;
        private RadioButton rdoAdvancedFilter;
        private CheckBox chkCreatedToday;
        private CheckBox chkModifiedSinceLastRun;
        private DataGridView Nemgf;
        private DataGridView acf;
        private DataGridView gnfz9;
        private DataGridView ZKyqZZ;
        private RadioButton allConditions;
        private RadioButton anyCondition;
        // existing items: merge (mergeItems) or rename
        private RadioButton mergeItems;
        private RadioButton renameItems;
        // run now or on a schedule (rdoSchedule)
        private RadioButton runNow;
        private RadioButton rdoSchedule;
        private Panel pnlSchedule;
        private ComboBox drpScheduleType;
        private DateTimePicker startTimePicker;
        private Panel pnlDaily, pnlWeekly, pnlMonthly, pnlOnce, pnlIdle;
        private NumericUpDown numDays;
        private NumericUpDown numWeeks;
        private CheckBox chkSunday, chkMonday, chkTuesday, chkWednesday, chkThursday, chkFriday, chkSaturday;
        private RadioButton rdoDayOfMonth, rdoWeekdayOfMonth;
        private NumericUpDown numDayOfMonth;
        private ComboBox cmbWeekOfMonth, cmbWeekday;
        private Button months;
        private DateTimePicker runOnceDatePicker;
        private TextBox txtIdleMinutes;
        private LinkLabel connectorSettings;
        private Button finish;
        private Button cancel;
        // the tenant's recipients as the report database keeps them
        private Panel pnlProcessing;
        private ProgressBar pgbar;
        private ListView lvAllObject;
        private TextBox txtGlobalSearch;
        private Label lblLastimportdate;
        private Button btnFind, btnRefresh, btnAdd, btnAddAll, btnselection, btnclose;
        private BackgroundWorker bgw;
        private BackgroundWorker bw_ppp_genarate_data;
        private BackgroundWorker bw_remove_contact;

        private ProcessStatusUpdater updater;
        private UpdateCallback ProcssUpdater;
        // the task edited (editTaskName) and its properties (taskDetails)
        private string editTaskName = string.Empty;
        private XmlDetails taskDetails = new XmlDetails();
        private bool isEditMode;
        private string exchgConnType = string.Empty;
        public string onlineUsername = string.Empty;
        public string onlinePassword = string.Empty;
        public string logFolder = string.Empty;
        private string SearchQueryName = string.Empty;
        private string SelectedFilterTemplate = string.Empty;
        private string PublicFolderOption = string.Empty;
        private bool IncludeSubPublicFolders;
        private List<string> folderTypesSelected = new List<string>();
        private List<string> selectedFoldersId = new List<string>();
        private List<ADUserDetails> adusers = new List<ADUserDetails>();
        // the mailboxes whose folders are loaded: smtp address, display name
        private Dictionary<string, string> selectedMailboxes = new Dictionary<string, string>();
        private ExchangeService exchangeService = new ExchangeService();
        private bool isCancelled;
        // set when the schedule can't be saved (a task of that name stands in the scheduler)
        private bool scheduleFailed;
        private string selectedMonths = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";
        // the recipients table of the report database: its connection, name, rows, last import
        private object _obj;
        private string _tableName = "Cache_Mailbox_Groups";
        private DataTable exportTable = new DataTable();
        private DateTime lastImportDate;
        private int sessionIndex;
        private ListViewItem i;
        // the log source: this window
        private string _errLogPath { get { return Name; } }

        /// <summary>
        /// A new task (empty name) or the task to edit; "importmsgfolders" or "importpublicfolders".
        /// </summary>
        public frmMailImport(string taskName, string connType)
        {
            InitializeComponent();
            editTaskName = taskName;
            isEditMode = taskName != string.Empty;
            exchgConnType = connType;
            onlineUsername = Valuestore.UserName;
            onlinePassword = Valuestore.Password;
            drpScheduleType.SelectedIndex = 0;
            startTimePicker.Value = DateTime.Now.AddMinutes(5);
            if (isEditMode)
            {
                txtTaskName.Text = taskName;
                txtTaskName.Enabled = false;
                try
                {
                    string taskFile = string.Format("{0}\\Task Settings\\Mail Export\\{1}\\{1}.xml", MailSuite.Support.Common.getLogFOlder(), taskName);
                    foreach (XElement property in XDocument.Load(taskFile).Descendants("TaskProperties").Elements())
                    {
                        System.Reflection.PropertyInfo target = typeof(XmlDetails).GetProperty(property.Name.LocalName);
                        if (target != null && target.PropertyType == typeof(string))
                            target.SetValue(taskDetails, property.Value);
                    }
                    txtTargetFolder.Text = taskDetails.ExportFolderName;
                    rdoavfolders.Checked = taskDetails.SelectedFolderOption == "availablefolders";
                    rdoAdvancedFilter.Checked = taskDetails.ExportType == "full";
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "frmMailImport", ex.Message);
                }
            }
        }

        /// <summary>The tenant's mailboxes are listed as targets when the window opens.</summary>
        private void frmMailImport_Load(object sender, EventArgs e)
        {
            pnlLoadingMailboxes.Visible = true;
            backgroundWorker3.RunWorkerAsync();
        }

        /// <summary>The tenant's mailboxes (once).</summary>
        private void LoadTenantMailboxes()
        {
            if (adusers.Count == 0)
            {
                adusers = new ADUserDetails().EnumerateOnlineRecipients(MailSuite.Support.Common.ToSecureString(onlinePassword), onlineUsername);
            }
        }

        /// <summary>The tenant's mailboxes into the list of targets.</summary>
        private void ListTargetMailboxes()
        {
            lvTargetMailbox.Items.Clear();
            foreach (ADUserDetails user in adusers)
                lvTargetMailbox.Items.Add(new ListViewItem(new[] { user.Name, user.Email }));
        }

        /// <summary>The users' list, behind the progress dialog that started it.</summary>
        private void LoadMailboxesWithProgress()
        {
            Invoke(ProcssUpdater);
            LoadTenantMailboxes();
        }

        private void loadFolders_Click(object sender, EventArgs e)
        {
            selectedMailboxes.Clear();
            if (rdoSpecificMailboxes.Checked)
            {
                foreach (ListViewItem item in lvSourceMailboxes.Items)
                    selectedMailboxes[item.SubItems[1].Text] = item.Text;
            }
            else
            {
                LoadTenantMailboxes();
                foreach (ADUserDetails user in adusers)
                    selectedMailboxes[user.Email] = user.Name;
            }
            pnlLoading.Visible = true;
            bgWorker.RunWorkerAsync();
        }

        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ExchangeMailExtractor.ExchangeMail mail = new ExchangeMailExtractor.ExchangeMail();
            exchangeService.Credentials = new WebCredentials(onlineUsername, onlinePassword);
            exchangeService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            mail.Connect(exchangeService);
            GetAllMailboxFolders(mail);
        }

        /// <summary>
        /// Whether the mailbox is another one than the signed-in account's own: it is then reached by
        /// impersonation.
        /// </summary>
        private bool IsImpersonationRequired(ExchangeService service, string smtpAddress)
        {
            return !string.Equals(smtpAddress, onlineUsername, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The recipients of the report database listed again.</summary>
        private void bw_remove_contact_DoWork(object sender, DoWorkEventArgs e)
        {
            EnumerateRecipients();
        }

        private void bw_remove_contact_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pnlProcessing.Visible = false;
            EnableControls();
            btnFind.Enabled = true;
        }

        /// <summary>
        /// Finish: the chosen folder types or folders, then the task is saved and run or scheduled.
        /// </summary>
        private void finish_Click(object sender, EventArgs e)
        {
            folderTypesSelected = folderTypes.CheckedItems.Cast<string>().ToList();
            checkedNodes.Clear();
            CollectCheckedFolders(tvExchangeStructure.Nodes, checkedNodes);
            if (rdoAllMailboxes.Checked)
                LoadTenantMailboxes();
            Callsaveprocess();
        }

        private void InitializeComponent()
        {
            components = new Container();
            page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            txtTaskName = new TextBox { Width = 300 };
            rdoAllMailboxes = new RadioButton { Text = "All mailboxes", Checked = true, AutoSize = true };
            rdoSpecificMailboxes = new RadioButton { Text = "Specific mailboxes", AutoSize = true };
            lvSourceMailboxes = NewRecipientList();
            lvTargetMailbox = NewRecipientList();
            lvTargetMailbox.MultiSelect = false;
            lvTargetMailbox.HideSelection = false;
            pnlLoadingMailboxes = new Panel { Visible = false, Height = 20, Width = 500 };
            pnlLoadingMailboxes.Controls.Add(new Label { Text = "Loading mailboxes...", AutoSize = true });
            txtTargetFolder = new TextBox { Text = "<Folder Name>", Width = 300 };
            backgroundWorker3 = new BackgroundWorker();
            backgroundWorker3.DoWork += backgroundWorker3_DoWork;
            backgroundWorker3.RunWorkerCompleted += backgroundWorker3_RunWorkerCompleted;
            rdofoldertypes = new RadioButton { Text = "Folder types", Checked = true, AutoSize = true };
            rdoavfolders = new RadioButton { Text = "Available folders", AutoSize = true };
            folderTypes = new CheckedListBox { Width = 300, Height = 120, CheckOnClick = true };
            folderTypes.Items.AddRange(new object[] { "inbox", "sentitems", "deleteditems", "drafts", "calendar", "contacts", "tasks", "journal", "others" });
            loadFolders = new Button { Text = "Load folders", AutoSize = true };
            loadFolders.Click += loadFolders_Click;
            pnlLoading = new Panel { Visible = false, Height = 24, Width = 500 };
            lblLoading = new Label { AutoSize = true };
            pnlLoading.Controls.Add(lblLoading);
            tvExchangeStructure = new TreeView { CheckBoxes = true, Width = 500, Height = 160 };
            tvExchangeStructure.Nodes.Add("Mailboxes");
            tvExchangeStructure.AfterCheck += tvExchangeStructure_AfterCheck;
            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
            rdoBasicFilter = new RadioButton { Text = "Basic item filter", Checked = true, AutoSize = true };
            rdoAdvancedFilter = new RadioButton { Text = "Advanced item filter", AutoSize = true };
            chkCreatedToday = new CheckBox { Text = "Items created today", AutoSize = true };
            chkModifiedSinceLastRun = new CheckBox { Text = "Items modified since the last run", AutoSize = true };
            Nemgf = NewConditionGrid();
            acf = NewConditionGrid();
            gnfz9 = NewConditionGrid();
            ZKyqZZ = NewConditionGrid();
            allConditions = new RadioButton { Text = "All conditions", Checked = true, AutoSize = true };
            anyCondition = new RadioButton { Text = "Any condition", AutoSize = true };
            mergeItems = new RadioButton { Text = "Merge into existing folders", AutoSize = true };
            renameItems = new RadioButton { Text = "Rename", Checked = true, AutoSize = true };
            runNow = new RadioButton { Text = "Run now", Checked = true, AutoSize = true };
            rdoSchedule = new RadioButton { Text = "Schedule", AutoSize = true };
            runNow.Click += DisableScheduleOptions;
            rdoSchedule.Click += EnableScheduleOptions;
            pnlSchedule = new Panel { Enabled = false, Width = 500, Height = 120 };
            drpScheduleType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            drpScheduleType.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Once", "At System startup", "At Logon", "When idle" });
            drpScheduleType.SelectedIndexChanged += drpScheduleType_SelectedIndexChanged;
            startTimePicker = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 120 };
            numDays = new NumericUpDown { Minimum = 1, Maximum = 365, Value = 1, Width = 60 };
            numDays.KeyPress += numDays_KeyPress;
            pnlDaily = Row(new Label { Text = "Every (days):", AutoSize = true }, numDays);
            numWeeks = new NumericUpDown { Minimum = 1, Maximum = 52, Value = 1, Width = 60 };
            numWeeks.KeyPress += numWeeks_KeyPress;
            chkSunday = new CheckBox { Text = "Sun", AutoSize = true };
            chkMonday = new CheckBox { Text = "Mon", AutoSize = true };
            chkTuesday = new CheckBox { Text = "Tue", AutoSize = true };
            chkWednesday = new CheckBox { Text = "Wed", AutoSize = true };
            chkThursday = new CheckBox { Text = "Thu", AutoSize = true };
            chkFriday = new CheckBox { Text = "Fri", AutoSize = true };
            chkSaturday = new CheckBox { Text = "Sat", AutoSize = true };
            pnlWeekly = Row(numWeeks, chkSunday, chkMonday, chkTuesday, chkWednesday, chkThursday, chkFriday, chkSaturday);
            rdoDayOfMonth = new RadioButton { Text = "Day", Checked = true, AutoSize = true };
            rdoWeekdayOfMonth = new RadioButton { Text = "The", AutoSize = true };
            rdoDayOfMonth.CheckedChanged += rdoDayOfMonth_CheckedChanged;
            rdoWeekdayOfMonth.CheckedChanged += rdoWeekdayOfMonth_CheckedChanged;
            numDayOfMonth = new NumericUpDown { Minimum = 1, Maximum = 31, Value = 1, Width = 60 };
            numDayOfMonth.KeyPress += numDayOfMonth_KeyPress;
            cmbWeekOfMonth = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 80 };
            cmbWeekOfMonth.Items.AddRange(new object[] { "First", "Second", "Third", "Fourth", "Last" });
            cmbWeekday = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 100 };
            cmbWeekday.Items.AddRange(new object[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" });
            months = new Button { Text = "Months...", AutoSize = true };
            months.Click += cmdMonths_Click;
            pnlMonthly = Row(rdoDayOfMonth, numDayOfMonth, rdoWeekdayOfMonth, cmbWeekOfMonth, cmbWeekday, months);
            runOnceDatePicker = new DateTimePicker { Width = 120 };
            pnlOnce = Row(runOnceDatePicker);
            txtIdleMinutes = new TextBox { Text = "10", Width = 60 };
            txtIdleMinutes.KeyPress += numIdleMinutes_KeyPress;
            pnlIdle = Row(txtIdleMinutes);
            foreach (Panel panel in new Panel[] { pnlWeekly, pnlMonthly, pnlOnce, pnlIdle })
                panel.Visible = false;
            pnlSchedule.Controls.Add(Row(drpScheduleType, startTimePicker, pnlDaily, pnlWeekly, pnlMonthly, pnlOnce, pnlIdle));
            connectorSettings = new LinkLabel { Text = "Connector settings", AutoSize = true };
            connectorSettings.Click += OpenConnectorSettings_Click;
            finish = new Button { Text = "&Finish", AutoSize = true };
            finish.Click += finish_Click;
            cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            pnlProcessing = new Panel { Visible = false, Height = 20, Width = 500 };
            pgbar = new ProgressBar { Width = 300 };
            pnlProcessing.Controls.Add(pgbar);
            lvAllObject = NewRecipientList();
            txtGlobalSearch = new TextBox { Width = 200 };
            lblLastimportdate = new Label { AutoSize = true };
            btnFind = new Button { Text = "Find", AutoSize = true };
            btnFind.Click += btnFind_Click;
            btnRefresh = new Button { Text = "Refresh", AutoSize = true };
            btnRefresh.Click += btnRefresh_Click;
            btnAdd = new Button { Text = "Add", AutoSize = true, Visible = false };
            btnAddAll = new Button { Text = "Add all", AutoSize = true, Visible = false };
            btnselection = new Button { Text = "Selection", AutoSize = true, Visible = false };
            btnclose = new Button { Text = "Close", AutoSize = true, Visible = false };
            bgw = new BackgroundWorker { WorkerSupportsCancellation = true };
            bw_ppp_genarate_data = new BackgroundWorker();
            bw_remove_contact = new BackgroundWorker();
            bw_remove_contact.DoWork += bw_remove_contact_DoWork;
            bw_remove_contact.RunWorkerCompleted += bw_remove_contact_RunWorkerCompleted;
            page.Controls.AddRange(new Control[] {
                Row(new Label { Text = "Task name:", AutoSize = true }, txtTaskName),
                Row(rdoAllMailboxes, rdoSpecificMailboxes), lvSourceMailboxes,
                Row(txtGlobalSearch, btnFind, btnRefresh, lblLastimportdate), pnlProcessing, lvAllObject,
                Row(rdofoldertypes, rdoavfolders), folderTypes, loadFolders, pnlLoading, tvExchangeStructure,
                Row(rdoBasicFilter, rdoAdvancedFilter), Row(chkCreatedToday, chkModifiedSinceLastRun), Nemgf, acf, gnfz9, ZKyqZZ, Row(allConditions, anyCondition),
                new Label { Text = "Target mailbox:", AutoSize = true }, pnlLoadingMailboxes, lvTargetMailbox,
                Row(new Label { Text = "Target folder:", AutoSize = true }, txtTargetFolder), Row(mergeItems, renameItems),
                Row(runNow, rdoSchedule), pnlSchedule, connectorSettings,
                Row(finish, cancel) });
            Controls.Add(page);
            AcceptButton = finish;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(560, 600);
            Name = "frmMailImport";
            Text = "Mail Import";
            StartPosition = FormStartPosition.CenterScreen;
            Load += frmMailImport_Load;
        }

        private static ListView NewRecipientList()
        {
            ListView list = new ListView { View = View.Details, Width = 500, Height = 110, FullRowSelect = true };
            list.Columns.Add("Name", 160);
            list.Columns.Add("E-mail address", 220);
            list.Columns.Add("Type", 100);
            return list;
        }
    }
}
