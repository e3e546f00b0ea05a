using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static MailExport.frmMailExport;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using SPOnlineReporter;
using ZalvaVik;

namespace MailExport
{
    /// <summary>
    /// The start of the export-to-PST wizard (its task is run by PSTTaskRunner) and the members its
    /// pieces use but no piece declares: the controls (in plain form, one scrolling page), the
    /// constructor the export task manager calls, the mailboxes, folders and task it works on. Its
    /// pieces name one control under up to three names: the control stands once, its other names
    /// lead to it.
    /// </summary>
    public partial class FrmNewExportToPst : Form
    {
        private IContainer components;
        private FlowLayoutPanel page;
        private Label banner;
        private TabControl wizardTabs;
        private TextBox txtTaskName;
        private RadioButton radTaskAllMailbox, radTaskFilterUsers;
        private Panel pnlSpecificMailboxes;
        private ListView lstFilteredUsers;
        private Button addRecipients, removeRecipients;
        private RadioButton chkRecipientSelection, txtSaveCsv;
        private TextBox txtCsv;
        private Panel pnlMailboxChoice, ajg, pnlCsvRecipients, ais;
        private RadioButton rdofoldertypes, rdoavfolders;
        private TabControl folderTabs;
        private CheckBox chkPublicFolders, chkPublicFoldersRecursive, chkAllMessageFolders, chkInbox, chkDrafts, chkSentItems, chkDeletedItems, chkRecoverableItems, chkContacts, chkTasks, chkCalendar, chkOnlineArchive, chkOtherFolders, chkAllFolderTypes;
        private Button btnLoadFolders;
        private Button btnStopLoading;
        private Panel pnlLoading;
        private Label lblLoading;
        private TreeView tvExchangeStructure;
        private BackgroundWorker folderLoader;
        private RadioButton radIncrementalExportOption, radFullExportOption;
        private CheckBox chkCreated, chkLastModified;
        private DataGridView Nemgf, dataGridViewX2, dataGridViewX3, dataGridViewX4;
        private ImageList folderImages;
        private RadioButton radOptionAll, anyCondition;
        private TextBox txtExportLocation;
        private Button browse;
        private FolderBrowserDialog folderBrowserDialog1;
        private RadioButton chkCreateNewExportFolder, rdoSameFolder;
        private Button newQuery;
        private RadioButton rdoRunNow, raShedule;
        private Panel gpbSchedule;
        private ComboBox drpScheduleType;
        private DateTimePicker StartDateTimePicker;
        private Panel gbpschedule_Daily, gbpschedule_week, gbpschedule_months, gbpS_once, gbpS_Idle;
        private NumericUpDown Years, weeks, day, numericUpDown1;
        private CheckBox chkSunday, chkMonday, chkTuesday, chkWednesday, chkThursday, chkFriday, chkSaturday;
        private RadioButton raDay, raDayOfMonth;
        private ComboBox DayCombo, MonthCombo;
        private Button months;
        private DateTimePicker dateTimeScheduleOne;
        private Button finish, cancel;

        // the other names of the controls above
        private TextBox txtSTaskName { get { return txtTaskName; } }
        private TextBox txtFolder { get { return txtExportLocation; } }
        private ComboBox lstSchedule { get { return drpScheduleType; } }
        private DateTimePicker timeScheduleDaily { get { return StartDateTimePicker; } }
        private NumericUpDown numScheduleDays { get { return Years; } }
        private NumericUpDown numScheduleWeeks { get { return weeks; } }
        private NumericUpDown numMonthSingleDay { get { return day; } }
        private NumericUpDown DaysNumeric { get { return numericUpDown1; } }
        private RadioButton radChooseDay { get { return raDay; } }
        private DataGridView dataGridViewX1 { get { return Nemgf; } }

        // the task edited (strMailBoxHashKeyName) and the state of the wizard
        private string strMailBoxHashKeyName = string.Empty;
        private bool isEditMode;
        private string exchgConnType = string.Empty;
        public string onlineUsername = string.Empty;
        public string onlinePassword = string.Empty;
        public string logFolder = string.Empty;
        private string defaultExportFolder = string.Empty;
        private string SearchQueryName = string.Empty;
        private static string SelectedFilterTemplate = string.Empty;
        private string PublicFolderOption = string.Empty;
        private bool IncludeSubPublicFolders;
        private List<string> folderTypesSelected = new List<string>();
        private List<string> selectedFoldersId = new List<string>();
        private List<ADUserDetails> adusers = new List<ADUserDetails>();
        private ExchangeService OnlineService = new ExchangeService();
        private bool isCancelled;
        // the recipients list changed
        private bool recipientsChanged;
        // set when the schedule can't be saved (a task of that name stands in the scheduler)
        private bool isCredentialFolder;
        private bool isErrorWhileSavingUserDetails { get { return isCredentialFolder; } set { isCredentialFolder = value; } }
        private string strMonthNumbers = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";
        private string monthlyScheduleMonths { get { return strMonthNumbers; } }
        private ProcessStatusUpdater updater;
        private UpdateCallback ProcssUpdater;
        // the log source: this window
        private string klV7L { get { return Name; } }
        private string taskScheduleProvider { get { return Name; } }

        /// <summary>The mailboxes whose folders are loaded: the chosen ones, or all of the tenant's.</summary>
        private Dictionary<string, string> dicRecipients
        {
            get
            {
                Dictionary<string, string> mailboxes = new Dictionary<string, string>();
                if (radTaskFilterUsers.Checked)
                {
                    foreach (ListViewItem item in lstFilteredUsers.Items)
                        mailboxes[item.SubItems[1].Text] = item.Text;
                }
                else
                {
                    LoadMailboxesWithProgress();
                    foreach (ADUserDetails user in adusers)
                        mailboxes[user.Email] = user.Name;
                }
                return mailboxes;
            }
        }

        /// <summary>
        /// A new task (empty name) or the task to edit; "messagefolders" or "publicfolders".
        /// </summary>
        public FrmNewExportToPst(string taskName, string connType)
        {
            InitializeComponent();
            strMailBoxHashKeyName = taskName;
            exchgConnType = connType;
            onlineUsername = Valuestore.UserName;
            onlinePassword = Valuestore.Password;
            logFolder = Common.getLogFOlder();
            StartDateTimePicker.Value = DateTime.Now.AddMinutes(5);
        }

        /// <summary>The edited task's folder and item conditions back into the wizard.</summary>
        private void RestoreFolderItemConditions()
        {
            LoadEditFolderItemConditions();
        }

        /// <summary>The banner names the page shown.</summary>
        private void ShowPageBanner(int pageIndex)
        {
            if (pageIndex >= 0 && pageIndex < wizardTabs.TabPages.Count)
                banner.Text = wizardTabs.TabPages[pageIndex].Text;
        }

        /// <summary>All public folders chosen: the folder types' page.</summary>
        private void ShowFolderTypesPage()
        {
            folderTabs.SelectedIndex = 0;
        }

        /// <summary>The tenant's mailboxes (once), behind the progress dialog where one runs.</summary>
        private void LoadMailboxesWithProgress()
        {
            if (ProcssUpdater != null && IsHandleCreated)
                Invoke(ProcssUpdater);
            if (adusers.Count == 0)
            {
                adusers = new ADUserDetails().EnumerateOnlineRecipients(MailSuite.Support.Common.ToSecureString(onlinePassword), onlineUsername);
            }
        }

        /// <summary>
        /// Whether the mailbox is another one than the signed-in account's own: it is then reached by
        /// impersonation.
        /// </summary>
        private bool IsAllowImpersonation(ExchangeService service, string smtpAddress)
        {
            return !string.Equals(smtpAddress, onlineUsername, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The export module's licence: the evaluator's type and the export limits it grants; false
        /// where the evaluation has expired.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            try
            {
                Vss_LicEvaluation evaluation = new Vss_LicEvaluation();
                evaluation.SetAppPath(string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x"));
                evaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                evaluation.ProductShortName = "Office 365 Suite";
                evaluation.ProductVersion = "6.3";
                evaluation.ModuleName = strModuleName;
                evaluation.ModuleVersion = strModuleVersion;
                Valuestore.gVssEvalType = evaluation.Evaluation("Office 365 Suite", "6.3", 1);
                try
                {
                    Valuestore.ExportMailBoxLimit = int.Parse(evaluation.LicenseLimit["mailboxes"]);
                    Valuestore.ExportPublicFolderLimit = int.Parse(evaluation.LicenseLimit["public folders"]);
                    Valuestore.ExportSubFolderLimit = int.Parse(evaluation.LicenseLimit["subfolders"]);
                }
                catch
                {
                    Valuestore.ExportMailBoxLimit = 0;
                    Valuestore.ExportPublicFolderLimit = 0;
                    Valuestore.ExportSubFolderLimit = 0;
                }
                Valuestore.gstrLicenseType = evaluation.LicenseType;
                return !evaluation.IsEvalPeriodExpired;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(klV7L, "CheckEval", ex.Message);
                return false;
            }
        }

        /// <summary>Finish: the chosen folders, then the task is saved and run or scheduled.</summary>
        private void finish_Click(object sender, EventArgs e)
        {
            if (ValidateFolderSelection())
            {
                if (radTaskAllMailbox.Checked)
                    LoadMailboxesWithProgress();
                StartTask();
            }
        }

        private void InitializeComponent()
        {
            components = new Container();
            page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            banner = new Label { AutoSize = true, Font = new Font(Font, FontStyle.Bold) };
            wizardTabs = new TabControl { Width = 500, Height = 24 };
            foreach (string name in new[] { "Mailboxes", "Public folders", "All public folders" })
                wizardTabs.TabPages.Add(name);
            txtTaskName = new TextBox { Width = 300 };
            radTaskAllMailbox = new RadioButton { Text = "All mailboxes", Checked = true, AutoSize = true };
            radTaskFilterUsers = new RadioButton { Text = "Specific mailboxes", AutoSize = true };
            radTaskAllMailbox.CheckedChanged += rbSelMailboxes_CheckedChanged;
            radTaskFilterUsers.CheckedChanged += rbReadData_CheckedChanged;
            pnlSpecificMailboxes = new FlowLayoutPanel { AutoSize = true, Enabled = false };
            lstFilteredUsers = new ListView { View = View.Details, Width = 500, Height = 110, FullRowSelect = true };
            lstFilteredUsers.Columns.Add("Name", 160);
            lstFilteredUsers.Columns.Add("E-mail address", 220);
            lstFilteredUsers.Columns.Add("Type", 100);
            addRecipients = new Button { Text = "Add...", AutoSize = true };
            addRecipients.Click += btnRecAdd_Click;
            removeRecipients = new Button { Text = "Remove", AutoSize = true };
            removeRecipients.Click += btnRecRemove_Click;
            pnlSpecificMailboxes.Controls.AddRange(new Control[] { lstFilteredUsers, addRecipients, removeRecipients });
            chkRecipientSelection = new RadioButton { Text = "Mailboxes listed here", Checked = true, AutoSize = true };
            txtSaveCsv = new RadioButton { Text = "Mailboxes of a CSV file", AutoSize = true };
            txtCsv = new TextBox { Width = 300 };
            pnlMailboxChoice = Row(radTaskAllMailbox, radTaskFilterUsers);
            ajg = new Panel { Visible = false, Height = 1 };
            pnlCsvRecipients = Row(chkRecipientSelection, txtSaveCsv, txtCsv);
            ais = new Panel { Visible = false, Height = 1 };
            rdofoldertypes = new RadioButton { Text = "Folder types", Checked = true, AutoSize = true };
            rdoavfolders = new RadioButton { Text = "Available folders", AutoSize = true };
            rdofoldertypes.Click += rbSelectfromEXCH_Click;
            rdoavfolders.Click += rbAvailableFoldersf_Click;
            rdofoldertypes.CheckedChanged += rbFolderTypes_CheckedChanged;
            rdoavfolders.CheckedChanged += rbSelectedFld_CheckedChanged;
            chkPublicFolders = FolderType("Public folders", "publicfolders");
            chkPublicFoldersRecursive = FolderType("Public folders and subfolders", "publicfoldersrecursive");
            chkAllMessageFolders = FolderType("All message folders", "messagefoldersrecursive");
            chkInbox = FolderType("Inbox", "inbox");
            chkDrafts = FolderType("Drafts", "drafts");
            chkSentItems = FolderType("Sent items", "sentitems");
            chkDeletedItems = FolderType("Deleted items", "deleteditems");
            chkRecoverableItems = FolderType("Recoverable items", "dumpster");
            chkContacts = FolderType("Contacts", "contacts");
            chkTasks = FolderType("Tasks", "tasks");
            chkCalendar = FolderType("Calendar", "calendar");
            chkOnlineArchive = FolderType("Online archive", "onlinearchive");
            chkOtherFolders = FolderType("Other folders", "custom");
            chkAllFolderTypes = new CheckBox { Text = "All folder types", AutoSize = true };
            folderTabs = new TabControl { Width = 520, Height = 260 };
            TabPage types = new TabPage("Folder types");
            FlowLayoutPanel typeList = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            typeList.Controls.AddRange(new Control[] { chkPublicFolders, chkPublicFoldersRecursive, chkAllMessageFolders, chkInbox, chkDrafts, chkSentItems, chkDeletedItems, chkRecoverableItems, chkContacts, chkTasks, chkCalendar, chkOnlineArchive, chkOtherFolders, chkAllFolderTypes });
            types.Controls.Add(typeList);
            TabPage folders = new TabPage("Available folders");
            btnLoadFolders = new Button { Text = "Load folders", AutoSize = true };
            btnLoadFolders.Click += btnLoadFolders_Click;
            btnStopLoading = new Button { Text = "Stop", AutoSize = true };
            btnStopLoading.Click += btnStop_Click;
            pnlLoading = new Panel { Visible = false, Height = 20, Width = 480 };
            lblLoading = new Label { AutoSize = true };
            pnlLoading.Controls.Add(lblLoading);
            tvExchangeStructure = new TreeView { CheckBoxes = true, Width = 480, Height = 160 };
            tvExchangeStructure.AfterCheck += tvExchangeStructure_AfterCheck;
            FlowLayoutPanel folderList = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            folderList.Controls.AddRange(new Control[] { Row(btnLoadFolders, btnStopLoading), pnlLoading, tvExchangeStructure });
            folders.Controls.Add(folderList);
            folderTabs.TabPages.Add(types);
            folderTabs.TabPages.Add(folders);
            folderLoader = new BackgroundWorker { WorkerSupportsCancellation = true };
            folderLoader.DoWork += backgroundWorker1_DoWork;
            folderLoader.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;
            radIncrementalExportOption = new RadioButton { Text = "Basic item filter", Checked = true, AutoSize = true };
            radFullExportOption = new RadioButton { Text = "Advanced item filter", AutoSize = true };
            chkCreated = new CheckBox { Text = "Items created today", AutoSize = true };
            chkLastModified = new CheckBox { Text = "Items modified since the last run", AutoSize = true };
            folderImages = new ImageList(components);
            folderImages.Images.Add(new Bitmap(16, 16));
            folderImages.Images.Add(new Bitmap(16, 16));
            Nemgf = ConditionGrid();
            dataGridViewX2 = ConditionGrid();
            dataGridViewX3 = ConditionGrid();
            dataGridViewX4 = ConditionGrid();
            radOptionAll = new RadioButton { Text = "All conditions", Checked = true, AutoSize = true };
            anyCondition = new RadioButton { Text = "Any condition", AutoSize = true };
            txtExportLocation = new TextBox { Width = 400 };
            browse = new Button { Text = "Browse...", AutoSize = true };
            browse.Click += btnFolderBrowse_Click;
            folderBrowserDialog1 = new FolderBrowserDialog();
            chkCreateNewExportFolder = new RadioButton { Text = "A new folder for each run", AutoSize = true };
            rdoSameFolder = new RadioButton { Text = "The same folder", Checked = true, AutoSize = true };
            newQuery = new Button { Text = "Save filter as...", AutoSize = true };
            newQuery.Click += btnNewQuery_Click;
            rdoRunNow = new RadioButton { Text = "Run now", Checked = true, AutoSize = true };
            raShedule = new RadioButton { Text = "Schedule", AutoSize = true };
            rdoRunNow.CheckedChanged += raManually_CheckedChanged;
            raShedule.CheckedChanged += raShedule_CheckedChanged;
            gpbSchedule = new FlowLayoutPanel { AutoSize = true, Enabled = false };
            drpScheduleType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            drpScheduleType.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Once", "At System startup", "At Logon", "When idle" });
            drpScheduleType.SelectedIndexChanged += drpScheduleType_SelectedIndexChanged;
            StartDateTimePicker = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 120 };
            Years = new NumericUpDown { Minimum = 1, Maximum = 365, Value = 1, Width = 60 };
            Years.KeyPress += years_KeyPress;
            gbpschedule_Daily = Row(new Label { Text = "Every (days):", AutoSize = true }, Years);
            weeks = new NumericUpDown { Minimum = 1, Maximum = 52, Value = 1, Width = 60 };
            weeks.KeyPress += Weeks_KeyPress;
            chkSunday = new CheckBox { Text = "Sun", AutoSize = true };
            chkMonday = new CheckBox { Text = "Mon", AutoSize = true };
            chkTuesday = new CheckBox { Text = "Tue", AutoSize = true };
            chkWednesday = new CheckBox { Text = "Wed", AutoSize = true };
            chkThursday = new CheckBox { Text = "Thu", AutoSize = true };
            chkFriday = new CheckBox { Text = "Fri", AutoSize = true };
            chkSaturday = new CheckBox { Text = "Sat", AutoSize = true };
            gbpschedule_week = Row(weeks, chkSunday, chkMonday, chkTuesday, chkWednesday, chkThursday, chkFriday, chkSaturday);
            raDay = new RadioButton { Text = "Day", Checked = true, AutoSize = true };
            raDayOfMonth = new RadioButton { Text = "The", AutoSize = true };
            raDay.CheckedChanged += raDay_CheckedChanged;
            raDayOfMonth.CheckedChanged += raDayOfMonth_CheckedChanged;
            day = new NumericUpDown { Minimum = 1, Maximum = 31, Value = 1, Width = 60 };
            day.KeyPress += Day_KeyPress;
            DayCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 80 };
            DayCombo.Items.AddRange(new object[] { "FIRST", "SECOND", "THIRD", "FOURTH", "LAST" });
            MonthCombo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 100 };
            MonthCombo.Items.AddRange(new object[] { "SUNDAY", "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY" });
            months = new Button { Text = "Months...", AutoSize = true };
            months.Click += cmdMonths_Click_1;
            gbpschedule_months = Row(raDay, day, raDayOfMonth, DayCombo, MonthCombo, months);
            dateTimeScheduleOne = new DateTimePicker { Width = 120 };
            gbpS_once = Row(dateTimeScheduleOne);
            numericUpDown1 = new NumericUpDown { Minimum = 1, Maximum = 999, Value = 10, Width = 60 };
            numericUpDown1.KeyPress += Days_KeyPress;
            gbpS_Idle = Row(numericUpDown1);
            foreach (Panel panel in new Panel[] { gbpschedule_week, gbpschedule_months, gbpS_once, gbpS_Idle })
                panel.Visible = false;
            gpbSchedule.Controls.AddRange(new Control[] { drpScheduleType, StartDateTimePicker, gbpschedule_Daily, gbpschedule_week, gbpschedule_months, gbpS_once, gbpS_Idle });
            finish = new Button { Text = "&Finish", AutoSize = true };
            finish.Click += finish_Click;
            cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            LinkLabel connector = new LinkLabel { Text = "Connector settings", AutoSize = true };
            connector.Click += btnConfigureExchServerDetails_Click;
            page.Controls.AddRange(new Control[] {
                banner, wizardTabs, Row(new Label { Text = "Task name:", AutoSize = true }, txtTaskName),
                pnlMailboxChoice, ajg, pnlSpecificMailboxes, pnlCsvRecipients, ais,
                Row(rdofoldertypes, rdoavfolders), folderTabs,
                Row(radIncrementalExportOption, radFullExportOption), Row(chkCreated, chkLastModified), Nemgf, dataGridViewX2, dataGridViewX3, dataGridViewX4, Row(radOptionAll, anyCondition), newQuery,
                Row(new Label { Text = "Export location:", AutoSize = true }, txtExportLocation, browse), Row(chkCreateNewExportFolder, rdoSameFolder),
                Row(rdoRunNow, raShedule), gpbSchedule, connector,
                Row(finish, cancel) });
            Controls.Add(page);
            AcceptButton = finish;
            CancelButton = cancel;
            ClientSize = new Size(580, 640);
            Name = "FrmNewExportToPst";
            Text = "Export to PST";
            StartPosition = FormStartPosition.CenterScreen;
            Load += frmExportToPst_Load;
        }

        private static CheckBox FolderType(string text, string folderId)
        {
            return new CheckBox { Text = text, Tag = folderId, AutoSize = true };
        }

        private DataGridView ConditionGrid()
        {
            DataGridView grid = new DataGridView { Width = 500, Height = 90, AllowUserToAddRows = false };
            grid.Columns.Add("property", "Property");
            grid.Columns.Add("condition", "Condition");
            grid.Columns.Add("value", "Value");
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "exclude", HeaderText = "Exclude" });
            grid.Columns.Add(new DataGridViewImageColumn { Name = "remove", HeaderText = "" });
            return grid;
        }
    }
}
