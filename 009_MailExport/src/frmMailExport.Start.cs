using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;

namespace MailExport
{
    /// <summary>
    /// The start of the mail export wizard and the members its pieces use but no piece declares: the
    /// controls (in plain form, one scrolling page), the constructor the export task manager calls,
    /// the recipients, folders and task it works on.
    /// </summary>
    public partial class frmMailExport : Form
    {
        private IContainer components;
        private FlowLayoutPanel page;
        // task and mailboxes
        private TextBox txtTaskName;
        private RadioButton rdoAllMailboxes;
        private RadioButton rdoSpecificMailboxes;
        private ListView lvRecipients;
        private Button addRecipients;
        // folders: the folder types, or the mailboxes' own folders (loaded on demand)
        private RadioButton rdofoldertypes;
        private RadioButton rdoavfolders;
        private CheckedListBox folderTypes;
        private Button loadFolders;
        private Panel pnlLoading;
        private Label lblLoading;
        private TreeView tvExchangeStructure;
        private BackgroundWorker bgdLoadFolders;
        // items: basic (rdoBasicFilter: created / modified today) or advanced conditions (rdoAdvancedFilter: the grids)
        private RadioButton rdoBasicFilter;
        private RadioButton rdoAdvancedFilter;
        private CheckBox chkCreatedToday;
        private CheckBox chkModifiedSinceLastRun;
        private Panel pnlAdvancedFilter;
        private Panel pnlConditionGrids;
        private DataGridView Nemgf;
        private DataGridView vg;
        private DataGridView gnfz9;
        private DataGridView ZKyqZZ;
        private RadioButton allConditions;
        private RadioButton anyCondition;
        // export location, names, overwrite rules
        private TextBox txtExportLocation;
        private Button browse;
        private FolderBrowserDialog folderBrowserDialog;
        private CheckBox chkTimeStampFolder;
        private CheckBox chkSaveMetadata;
        private TextBox txtFileName;
        private TextBox txtContactName;
        private TextBox txtTaskItemName;
        private TextBox txtEventName;
        private CheckBox chkSaveAttachments;
        private TextBox txtAttachmentName;
        private RadioButton skipFiles, skipContacts, skipTasks, skipEvents, skipAttachments;
        private RadioButton renameFiles, renameContacts, renameTasks, renameEvents, renameAttachments;
        // run now (rdoRunNow) or on a schedule (rdoSchedule)
        private RadioButton rdoRunNow;
        private RadioButton rdoSchedule;
        private Panel pnlSchedule;
        private ComboBox drpScheduleType;
        private DateTimePicker startTimePicker;
        private Panel pnlDaily, pnlWeekly, pnlMonthly, pnlOnce, pnlIdle;
        private RadioButton everyDay, rdoEveryNDays;
        private NumericUpDown numDays;
        private NumericUpDown numWeeks;
        private CheckBox chkSunday, chkMonday, chkTuesday, chkWednesday, chkThursday, chkFriday, chkSaturday;
        private RadioButton rdoDayOfMonth, rdoWeekdayOfMonth;
        private NumericUpDown numDayOfMonth;
        private ComboBox cmbWeekOfMonth, cmbWeekday;
        private Button months;
        private DateTimePicker runOnceDatePicker;
        private TextBox txtIdleMinutes;
        private Button finish;
        private Button cancel;

        private string editTaskName = string.Empty;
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

        /// <summary>
        /// A new task (empty name) or the task to edit; "messagefolders" or "publicfolders".
        /// </summary>
        public frmMailExport(string taskName, string connType)
        {
            InitializeComponent();
            editTaskName = taskName;
            isEditMode = taskName != string.Empty;
            exchgConnType = connType;
            onlineUsername = Valuestore.UserName;
            txtExportLocation.Text = GetLogFolder() + "\\Mail Export";
            drpScheduleType.SelectedIndex = 0;
            startTimePicker.Value = DateTime.Now.AddMinutes(5);
            if (isEditMode)
            {
                txtTaskName.Text = taskName;
                txtTaskName.Enabled = false;
                LoadTaskProperties();
            }
        }

        /// <summary>
        /// The saved task's properties back into the controls (the files that TaskScheduler writes).
        /// </summary>
        private void LoadTaskProperties()
        {
            try
            {
                string taskFile = string.Format("{0}\\Task Settings\\Mail Export\\{1}\\{1}.xml", GetLogFolder(), editTaskName);
                Dictionary<string, string> p = XDocument.Load(taskFile).Descendants("TaskProperties").Elements().ToDictionary(x => x.Name.LocalName, x => x.Value);
                Func<string, string> get = key => p.ContainsKey(key) ? p[key] : string.Empty;
                txtExportLocation.Text = get("ExportLocation");
                txtFileName.Text = get("ExportFileName");
                txtContactName.Text = get("ExportContactName");
                txtTaskItemName.Text = get("ExportTaskName");
                txtEventName.Text = get("ExportEventName");
                txtAttachmentName.Text = get("AttachmentName");
                chkTimeStampFolder.Checked = get("CreateTimeStampFolder") == "True";
                chkSaveMetadata.Checked = get("SaveMetadata") == "True";
                chkSaveAttachments.Checked = get("SaveAttachments") == "True";
                rdoSpecificMailboxes.Checked = get("MailBoxType") == "specific";
                rdoavfolders.Checked = get("SelectedFolderOption") == "availablefolders";
                rdoAdvancedFilter.Checked = get("ExportType") == "full";
                SearchQueryName = get("TemplateName");
                string folder = System.IO.Path.GetDirectoryName(taskFile);
                foreach (XElement user in XDocument.Load(folder + "\\Recipients.xml").Descendants("User"))
                {
                    string[] address = ((string)user.Element("smtpAddress")).Split(new[] { "||" }, StringSplitOptions.None);
                    lvRecipients.Items.Add(new ListViewItem(new[] { (string)user.Element("displayName"), address[0], address.Length > 1 ? address[1] : "USER" }));
                }
                foreach (XElement id in XDocument.Load(folder + "\\SelectedFolders.xml").Descendants("FolderId"))
                {
                    for (int i = 0; i < folderTypes.Items.Count; i++)
                    {
                        if ((string)folderTypes.Items[i] == id.Value)
                            folderTypes.SetItemChecked(i, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "LoadTaskProperties", ex.Message);
            }
        }

        /// <summary>The recipients picked from the tenant join the list of specific mailboxes.</summary>
        private void addRecipients_Click(object sender, EventArgs e)
        {
            using (RecipientPicker picker = new RecipientPicker(false, Valuestore.UserName, Valuestore.Password, true))
            {
                if (picker.ShowDialog() != DialogResult.OK)
                    return;
                foreach (RecipientPicker.SelectedUsers user in RecipientPicker.selectedUsers)
                {
                    if (!lvRecipients.Items.Cast<ListViewItem>().Any(i => i.SubItems[1].Text == user.email))
                        lvRecipients.Items.Add(new ListViewItem(new[] { user.name, user.email, user.type }));
                }
            }
        }

        /// <summary>The folders of the chosen mailboxes (all of the tenant's, or the specific ones).</summary>
        private void loadFolders_Click(object sender, EventArgs e)
        {
            selectedMailboxes.Clear();
            if (rdoSpecificMailboxes.Checked)
            {
                foreach (ListViewItem item in lvRecipients.Items)
                    selectedMailboxes[item.SubItems[1].Text] = item.Text;
            }
            else
            {
                foreach (ADUserDetails user in LoadTenantMailboxes())
                    selectedMailboxes[user.Email] = user.Name;
            }
            pnlLoading.Visible = true;
            bgdLoadFolders.RunWorkerAsync();
        }

        private void bgdLoadFolders_DoWork(object sender, DoWorkEventArgs e)
        {
            ExchangeMailExtractor.ExchangeMail mail = new ExchangeMailExtractor.ExchangeMail();
            exchangeService.Credentials = new WebCredentials(Valuestore.UserName, Valuestore.Password);
            exchangeService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            mail.Connect(exchangeService);
            GetAllMailboxFolders(mail);
        }

        private List<ADUserDetails> LoadTenantMailboxes()
        {
            if (adusers.Count == 0)
            {
                adusers = new ADUserDetails().EnumerateOnlineRecipients(MailSuite.Support.Common.ToSecureString(Valuestore.Password), Valuestore.UserName);
            }
            return adusers;
        }

        /// <summary>
        /// Whether the mailbox is another one than the signed-in account's own: it is then reached by
        /// impersonation.
        /// </summary>
        private bool IsImpersonationRequired(ExchangeService service, string smtpAddress)
        {
            return !string.Equals(smtpAddress, Valuestore.UserName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Finish: the chosen folder types or folders, the mailboxes of the tenant where all are
        /// chosen, then the task is saved and run or scheduled.
        /// </summary>
        private void finish_Click(object sender, EventArgs e)
        {
            folderTypesSelected = folderTypes.CheckedItems.Cast<string>().ToList();
            checkedNodes.Clear();
            CollectCheckedFolders(tvExchangeStructure.Nodes, checkedNodes);
            if (rdoAllMailboxes.Checked)
                LoadTenantMailboxes();
            TaskCreation();
        }

        /// <summary>The ids (tags) of the ticked folders of the tree, into checkedNodes (the import wizard's too).</summary>
        internal static void CollectCheckedFolders(TreeNodeCollection nodes, List<string> checkedNodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked && node.Tag != null)
                    checkedNodes.Add(node.Tag.ToString());
                CollectCheckedFolders(node.Nodes, checkedNodes);
            }
        }

        private void InitializeComponent()
        {
            components = new Container();
            page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            txtTaskName = new TextBox { Width = 300 };
            rdoAllMailboxes = new RadioButton { Text = "All mailboxes", Checked = true, AutoSize = true };
            rdoSpecificMailboxes = new RadioButton { Text = "Specific mailboxes", AutoSize = true };
            lvRecipients = new ListView { View = View.Details, Width = 500, Height = 120, FullRowSelect = true };
            lvRecipients.Columns.Add("Name", 160);
            lvRecipients.Columns.Add("E-mail address", 220);
            lvRecipients.Columns.Add("Type", 100);
            addRecipients = new Button { Text = "Add...", AutoSize = true };
            addRecipients.Click += addRecipients_Click;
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
            bgdLoadFolders = new BackgroundWorker();
            bgdLoadFolders.DoWork += bgdLoadFolders_DoWork;
            bgdLoadFolders.RunWorkerCompleted += bgdLoadFolders_RunWorkerCompleted;
            rdoBasicFilter = new RadioButton { Text = "Basic item filter", Checked = true, AutoSize = true };
            rdoAdvancedFilter = new RadioButton { Text = "Advanced item filter", AutoSize = true };
            rdoBasicFilter.Click += opt_mailbox_Click;
            rdoAdvancedFilter.Click += opt_mailbox_Click;
            chkCreatedToday = new CheckBox { Text = "Items created today", AutoSize = true };
            chkModifiedSinceLastRun = new CheckBox { Text = "Items modified since the last run", AutoSize = true };
            pnlAdvancedFilter = new Panel { Enabled = false, AutoSize = true };
            pnlConditionGrids = new Panel { Visible = false, AutoSize = true };
            Nemgf = NewConditionGrid();
            vg = NewConditionGrid();
            gnfz9 = NewConditionGrid();
            ZKyqZZ = NewConditionGrid();
            FlowLayoutPanel grids = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            grids.Controls.AddRange(new Control[] { Nemgf, vg, gnfz9, ZKyqZZ });
            pnlConditionGrids.Controls.Add(grids);
            pnlAdvancedFilter.Controls.Add(pnlConditionGrids);
            allConditions = new RadioButton { Text = "All conditions", Checked = true, AutoSize = true };
            anyCondition = new RadioButton { Text = "Any condition", AutoSize = true };
            txtExportLocation = new TextBox { Width = 400 };
            browse = new Button { Text = "Browse...", AutoSize = true };
            browse.Click += btnFOlderBrowse_Click;
            folderBrowserDialog = new FolderBrowserDialog();
            chkTimeStampFolder = new CheckBox { Text = "Create a time-stamp folder for each run", AutoSize = true };
            chkSaveMetadata = new CheckBox { Text = "Save metadata", AutoSize = true };
            txtFileName = new TextBox { Text = "<Subject>", Width = 300 };
            txtContactName = new TextBox { Text = "<FileAs>", Width = 300 };
            txtTaskItemName = new TextBox { Text = "<Subject>", Width = 300 };
            txtEventName = new TextBox { Text = "<Subject>", Width = 300 };
            chkSaveAttachments = new CheckBox { Text = "Save attachments", AutoSize = true };
            chkSaveAttachments.Click += rdoEmailExportConfig_Click;
            txtAttachmentName = new TextBox { Text = "<AttachmentName>", Width = 300 };
            skipFiles = SkipOption(out renameFiles);
            skipContacts = SkipOption(out renameContacts);
            skipTasks = SkipOption(out renameTasks);
            skipEvents = SkipOption(out renameEvents);
            skipAttachments = SkipOption(out renameAttachments);
            rdoRunNow = new RadioButton { Text = "Run now", Checked = true, AutoSize = true };
            rdoSchedule = new RadioButton { Text = "Schedule", AutoSize = true };
            rdoRunNow.Click += rdoScheduleTask_Click;
            rdoSchedule.Click += rdoScheduleTask_Click;
            pnlSchedule = new Panel { Enabled = false, Width = 500, Height = 120 };
            drpScheduleType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            drpScheduleType.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Once", "At System startup", "At Logon", "When idle" });
            drpScheduleType.SelectedIndexChanged += drpScheduleType_SelectedIndexChanged;
            startTimePicker = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 120 };
            everyDay = new RadioButton { Text = "Every day", Checked = true, AutoSize = true };
            rdoEveryNDays = new RadioButton { Text = "Every", AutoSize = true };
            everyDay.CheckedChanged += Rdo_Everyday_CheckedChanged;
            rdoEveryNDays.CheckedChanged += Rdo_Weekday_CheckedChanged;
            numDays = new NumericUpDown { Minimum = 1, Maximum = 365, Value = 1, Width = 60 };
            numDays.KeyPress += txtMOnthMinutes_KeyPress;
            pnlDaily = Row(everyDay, rdoEveryNDays, numDays);
            numWeeks = new NumericUpDown { Minimum = 1, Maximum = 52, Value = 1, Width = 60 };
            numWeeks.KeyPress += txtMonthOfDays_KeyPress;
            chkSunday = new CheckBox { Text = "Sun", AutoSize = true };
            chkMonday = new CheckBox { Text = "Mon", AutoSize = true };
            chkTuesday = new CheckBox { Text = "Tue", AutoSize = true };
            chkWednesday = new CheckBox { Text = "Wed", AutoSize = true };
            chkThursday = new CheckBox { Text = "Thu", AutoSize = true };
            chkFriday = new CheckBox { Text = "Fri", AutoSize = true };
            chkSaturday = new CheckBox { Text = "Sat", AutoSize = true };
            pnlWeekly = new FlowLayoutPanel { AutoSize = true, Visible = false };
            pnlWeekly.Controls.AddRange(new Control[] { numWeeks, chkSunday, chkMonday, chkTuesday, chkWednesday, chkThursday, chkFriday, chkSaturday });
            rdoDayOfMonth = new RadioButton { Text = "Day", Checked = true, AutoSize = true };
            rdoWeekdayOfMonth = new RadioButton { Text = "The", AutoSize = true };
            rdoDayOfMonth.Click += rdoDaysRadio_Click;
            rdoWeekdayOfMonth.Click += rdoMonthRadio_Click;
            numDayOfMonth = new NumericUpDown { Minimum = 1, Maximum = 31, Value = 1, Width = 60 };
            numDayOfMonth.KeyPress += txtMonthlyInterval_KeyPress;
            cmbWeekOfMonth = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 80 };
            cmbWeekOfMonth.Items.AddRange(new object[] { "First", "Second", "Third", "Fourth", "Last" });
            cmbWeekday = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 100 };
            cmbWeekday.Items.AddRange(new object[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" });
            months = new Button { Text = "Months...", AutoSize = true };
            months.Click += cmdMonths_Click;
            pnlMonthly = Row(rdoDayOfMonth, numDayOfMonth, rdoWeekdayOfMonth, cmbWeekOfMonth, cmbWeekday, months);
            pnlMonthly.Visible = false;
            runOnceDatePicker = new DateTimePicker { Width = 120 };
            pnlOnce = new FlowLayoutPanel { AutoSize = true, Visible = false };
            pnlOnce.Controls.Add(runOnceDatePicker);
            txtIdleMinutes = new TextBox { Text = "10", Width = 60 };
            txtIdleMinutes.KeyPress += txtDaysInterval_KeyPress;
            pnlIdle = new FlowLayoutPanel { AutoSize = true, Visible = false };
            pnlIdle.Controls.Add(txtIdleMinutes);
            FlowLayoutPanel schedule = new FlowLayoutPanel { AutoSize = true };
            schedule.Controls.AddRange(new Control[] { drpScheduleType, startTimePicker, pnlDaily, pnlWeekly, pnlMonthly, pnlOnce, pnlIdle });
            pnlSchedule.Controls.Add(schedule);
            finish = new Button { Text = "&Finish", AutoSize = true };
            finish.Click += finish_Click;
            cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            page.Controls.AddRange(new Control[] {
                Row(new Label { Text = "Task name:", AutoSize = true }, txtTaskName),
                Row(rdoAllMailboxes, rdoSpecificMailboxes), lvRecipients, addRecipients,
                Row(rdofoldertypes, rdoavfolders), folderTypes, loadFolders, pnlLoading, tvExchangeStructure,
                Row(rdoBasicFilter, rdoAdvancedFilter), Row(chkCreatedToday, chkModifiedSinceLastRun), pnlAdvancedFilter, Row(allConditions, anyCondition),
                Row(new Label { Text = "Export location:", AutoSize = true }, txtExportLocation, browse), chkTimeStampFolder, chkSaveMetadata,
                Row(new Label { Text = "File name:", AutoSize = true }, txtFileName, skipFiles, renameFiles),
                Row(new Label { Text = "Contact name:", AutoSize = true }, txtContactName, skipContacts, renameContacts),
                Row(new Label { Text = "Task name:", AutoSize = true }, txtTaskItemName, skipTasks, renameTasks),
                Row(new Label { Text = "Event name:", AutoSize = true }, txtEventName, skipEvents, renameEvents),
                chkSaveAttachments, Row(new Label { Text = "Attachment name:", AutoSize = true }, txtAttachmentName, skipAttachments, renameAttachments),
                Row(rdoRunNow, rdoSchedule), pnlSchedule,
                Row(finish, cancel) });
            Controls.Add(page);
            AcceptButton = finish;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(560, 600);
            Name = "frmMailExport";
            Text = "Mail Export";
            StartPosition = FormStartPosition.CenterScreen;
            Load += frmMailExport_Load;
        }

        internal static DataGridView NewConditionGrid()
        {
            DataGridView grid = new DataGridView { Width = 480, Height = 90 };
            grid.Columns.Add("property", "Property");
            grid.Columns.Add("condition", "Condition");
            grid.Columns.Add("value", "Value");
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "exclude", HeaderText = "Exclude" });
            grid.AllowUserToAddRows = false;
            return grid;
        }

        /// <summary>"Skip" and "rename" of an existing file: the skip option (its row makes the pair a group).</summary>
        private static RadioButton SkipOption(out RadioButton rename)
        {
            rename = new RadioButton { Text = "Rename", Checked = true, AutoSize = true };
            return new RadioButton { Text = "Skip existing", AutoSize = true };
        }

        /// <summary>One line of controls; radio buttons on it form one group (the other wizards' views too).</summary>
        internal static FlowLayoutPanel Row(params Control[] controls)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            row.Controls.AddRange(controls);
            return row;
        }
    }
}
