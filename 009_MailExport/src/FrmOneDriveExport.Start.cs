using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using static MailExport.frmMailExport;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.UI;

namespace MailExport
{
    /// <summary>
    /// The rest of the OneDrive export wizard's start: its view (the controls FrmOneDriveExport.cs
    /// declares, in plain form, one page a tab), the other names its pieces give those controls, and
    /// the members they use that no piece declares.
    /// </summary>
    public partial class FrmOneDriveExport : Form
    {
        private Label lblLoaded, lblNofolder, PIyE1;
        private Button btnPickSpecificOD;
        private RadioButton rbspecify;
        private TextBox txtspecify;

        // the other names of the declared controls
        private WizardTabControl tbcOneDriveExport { get { return cfg_selection; } }
        private Button btnNext { get { return btn_next; } }
        private Button btnPrev { get { return btn_back; } }
        private Button btnExport { get { return btn_finish; } }
        private ListView lstUsers { get { return lvw_users; } }
        private RadioButton rbSpecificOd { get { return raduseMyOD; } }
        private RadioButton radUsers { get { return radSelectedUsers; } }
        private ComboBox txtAccessPersonalUrl { get { return cmb_specificOD; } }
        private TextBox txtExportLocation { get { return txt_brwseFolder; } }
        private TextBox txtExportFolder { get { return txt_brwseFolder; } }
        private TreeView tvRootFolders { get { return trvw_clientUsers; } }

        // the state the pieces share
        private object dbConnection;
        private string recipientTableName = string.Empty;
        private System.Data.DataTable recipientRecords = new System.Data.DataTable();
        private ListViewItem recipientItem;
        private int sessionIndex;
        private bool scheduleFailed;
        private string selectedMonths = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";
        private int saveMetadataOption;
        private static System.Net.CookieCollection authCookies;
        private static string authCookieString = string.Empty;
        private int OfficeVersion { get { return Valuestore.UseMFA ? 1 : 0; } }
        private int authenticationType { get { return OfficeVersion; } }
        private string CurrentLogFile { get { return className; } }
        private string logModuleName { get { return className; } }

        /// <summary>The signed-in account has a stored profile, which the OneDrive of its own is read with.</summary>
        private Task<bool> IsCredentialAvailable()
        {
            return Task.FromResult(ProfileManagerBase.IsProfileExist(onlineUsername));
        }

        /// <summary>The wizard's pages open or closed to the user.</summary>
        private void tabcontrolerForExportWizard(bool enable)
        {
            cfg_selection.Enabled = enable;
        }

        /// <summary>The OneDrive of the user whose node is opened, found through the tenant's admin site.</summary>
        private Task<ClientContext> GetUserContext()
        {
            return GetSelectedUsersPersonalSiteUrl(selectedUserName, spTenantURL);
        }

        /// <summary>The context that a site (web) of a context is read with.</summary>
        private ClientContext GetSubSiteContext(Web web)
        {
            return (ClientContext)web.Context;
        }

        /// <summary>The document libraries of a site under its node; the attachments' list handed back is empty.</summary>
        private async Task ReseponseCall(IQueryable<List> lists, TreeNode node, string tag, Action<List<MailAttachmentDetail>> done)
        {
            await ProcessLibraries(lists, node, tag);
            done(new List<MailAttachmentDetail>());
        }

        /// <summary>A user name with the tenant's domain, as SharePoint names its users.</summary>
        private string GetSharePointUserWithDomainFromSam(string samName)
        {
            return samName.Contains("@") ? samName : samName + onlineUsername.Substring(onlineUsername.IndexOf('@'));
        }

        private void InitializeComponent()
        {
            components = new Container();
            statusUpdater = new ProcessStatusUpdater(false);
            pnl_banner = new Panel { Dock = DockStyle.Top, Height = 48 };
            pnl_taskTargetLoc = new Label { AutoSize = true, Font = new Font(Font, FontStyle.Bold), Location = new Point(8, 4) };
            pnl_selectTargetLoc = new Label { AutoSize = true, Location = new Point(8, 24) };
            pnl_banner.Controls.AddRange(new Control[] { pnl_taskTargetLoc, pnl_selectTargetLoc });
            btn_back = new Button { Text = "< &Back", AutoSize = true };
            btn_next = new Button { Text = "&Next >", AutoSize = true };
            btn_finish = new Button { Text = "&Finish", AutoSize = true, Enabled = false };
            btn_cancel = new Button { Text = "Cancel", AutoSize = true };
            btn_back.Click += btnBack_Click;
            btn_next.Click += btnNext_Click;
            btn_finish.Click += btnFinish_Click;
            btn_cancel.Click += btnCancel_Click;
            pnl_buttons = Row(btn_back, btn_next, btn_finish, btn_cancel);
            pnl_buttons.Dock = DockStyle.Bottom;

            // users: the tenant's users (cached), a filter, and whose OneDrive is exported
            lvw_users = new ListView { View = View.Details, CheckBoxes = true, FullRowSelect = true, Width = 520, Height = 200 };
            col_userName = lvw_users.Columns.Add("Name", 180);
            col_userUrl = lvw_users.Columns.Add("User name", 240);
            lvw_users.ItemChecked += lstvUsers_ItemChecked;
            progress_bar = new ProgressBar { Width = 300, Style = ProgressBarStyle.Marquee };
            lbl_userFilter = new Label { Text = "Find:", AutoSize = true };
            txt_userFilter = new TextBox { Width = 200 };
            txt_userFilter.KeyDown += txtFind_KeyDown;
            btn_filterUsers = new Button { Text = "Find", AutoSize = true };
            btn_filterUsers.Click += btnFind_Click;
            btn_loadUsers = new Button { Text = "Refresh", AutoSize = true };
            btn_loadUsers.Click += btnRefresh_Click;
            lbl_filterHint = new Label { AutoSize = true };
            PIyE1 = lbl_filterHint;
            lbl_oneDriveOption = new Label { Text = "OneDrive:", AutoSize = true };
            radSelectedUsers = new RadioButton { Text = "The selected users' OneDrive", Checked = true, AutoSize = true };
            raduseMyOD = new RadioButton { Text = "The OneDrive at this address", AutoSize = true };
            radSelectedUsers.CheckedChanged += radIncrementalOption_CheckedChanged;
            pnl_oneDriveOption = Row(lbl_oneDriveOption, radSelectedUsers, raduseMyOD);
            lbl_specificOD = new Label { Text = "Address:", AutoSize = true };
            cmb_specificOD = new ComboBox { Width = 360, Enabled = false };
            btnPickSpecificOD = new Button { Text = "...", AutoSize = true };
            pnl_specificOD = Row(lbl_specificOD, cmb_specificOD, btnPickSpecificOD);
            pnl_users = Page(Row(lbl_userFilter, txt_userFilter, btn_filterUsers, btn_loadUsers), progress_bar, lvw_users, lbl_filterHint, pnl_oneDriveOption, pnl_specificOD);

            // folders: the users' OneDrive libraries and folders
            lbl_folders = new Label { Text = "Folders and files:", AutoSize = true };
            imgList_tree = new ImageList(components);
            imgList_tree.Images.Add(new Bitmap(16, 16));
            imgList_tree.Images.Add(new Bitmap(16, 16));
            trvw_clientUsers = new TreeView { CheckBoxes = true, Width = 520, Height = 260, ImageList = imgList_tree };
            trvw_clientUsers.AfterExpand += tvExchangeStructure_AfterExpand;
            trvw_clientUsers.AfterCheck += tvwSpecificdocuments_AfterCheck;
            lbl_waitText = new Label { AutoSize = true };
            lbl_loading = new Label { Text = "Loading...", AutoSize = true };
            progress_export = new ProgressBar { Width = 200 };
            pnl_waitInner = Row(lbl_loading, progress_export, lbl_waitText);
            pnl_wait = Row(pnl_waitInner);
            pnl_wait.Visible = false;
            btn_stop = new Button { Text = "Stop", AutoSize = true };
            lblLoaded = new Label { AutoSize = true, Visible = false };
            lblNofolder = new Label { Text = "No folders", AutoSize = true, Visible = false };
            pnl_folders = Page(lbl_folders, pnl_wait, trvw_clientUsers, lblLoaded, lblNofolder);

            // settings: the task, its location and its schedule
            lbl_taskName = new Label { Text = "Task name:", AutoSize = true };
            txt_taskName = new TextBox { Width = 300 };
            lbl_exportLocation = new Label { Text = "Export location:", AutoSize = true };
            txt_brwseFolder = new TextBox { Width = 360 };
            btn_browseFolder = new Button { Text = "Browse...", AutoSize = true };
            btn_browseFolder.Click += btnFolderBrowse_Click;
            folderBrowserDialog = new FolderBrowserDialog();
            fileNameTimeStamp = new CheckBox { Text = "A new folder for each run", AutoSize = true };
            RadbtnScheduleMgmt = new RadioButton { Text = "Run now", Checked = true, AutoSize = true };
            rbtn_scheduleTask = new RadioButton { Text = "Schedule", AutoSize = true };
            rbtn_scheduleTask.CheckedChanged += onedrivetab_task_Scheduler_Click;
            RadbtnScheduleMgmt.CheckedChanged += onedrivetab_settings_Click;
            grp_scheduleOption = Group("Run", Row(RadbtnScheduleMgmt, rbtn_scheduleTask));
            lbl_scheduleType = new Label { Text = "Schedule:", AutoSize = true };
            cmb_scheduleType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            cmb_scheduleType.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Once", "At System startup", "At Logon", "When idle" });
            cmb_scheduleType.SelectedIndexChanged += drpScheduleType_SelectedIndexChanged;
            lbl_startTime = new Label { Text = "Start:", AutoSize = true };
            dt_start = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 120 };
            lbl_everyDay = new Label { Text = "Every", AutoSize = true };
            nmd_dayDaily = new NumericUpDown { Minimum = 1, Maximum = 365, Value = 1, Width = 60 };
            nmd_dayDaily.KeyPress += txtYear_KeyPress;
            lbl_days = new Label { Text = "days", AutoSize = true };
            pnl_scheduleDailyPanel = Group("Daily", Row(lbl_everyDay, nmd_dayDaily, lbl_days));
            lbl_everyWeek = new Label { Text = "Every", AutoSize = true };
            nmd_weekWeekly = new NumericUpDown { Minimum = 1, Maximum = 52, Value = 1, Width = 60 };
            nmd_weekWeekly.KeyPress += NumUpDownStartHour_KeyPress;
            lbl_weeksOn = new Label { Text = "weeks on", AutoSize = true };
            ckbox_sun = new CheckBox { Text = "Sun", AutoSize = true };
            ckbox_mon = new CheckBox { Text = "Mon", AutoSize = true };
            ckbox_tue = new CheckBox { Text = "Tue", AutoSize = true };
            ckbox_wed = new CheckBox { Text = "Wed", AutoSize = true };
            ckbox_thu = new CheckBox { Text = "Thu", AutoSize = true };
            ckbox_fri = new CheckBox { Text = "Fri", AutoSize = true };
            ckbox_sat = new CheckBox { Text = "Sat", AutoSize = true };
            pnl_scheduleWeeklyPanel = Group("Weekly", Row(lbl_everyWeek, nmd_weekWeekly, lbl_weeksOn, ckbox_sun, ckbox_mon, ckbox_tue, ckbox_wed, ckbox_thu, ckbox_fri, ckbox_sat));
            rbtn_onDay = new RadioButton { Text = "Day", Checked = true, AutoSize = true };
            rbtn_onDays = new RadioButton { Text = "The", AutoSize = true };
            rbtn_onDay.CheckedChanged += optFirst_CheckedChanged;
            rbtn_onDays.CheckedChanged += optThe_CheckedChanged;
            lbl_day = new Label { Text = "of", AutoSize = true };
            nmd_dayMonthly = new NumericUpDown { Minimum = 1, Maximum = 31, Value = 1, Width = 60 };
            nmd_dayMonthly.KeyPress += txtDays_KeyPress;
            cmb_dayInAweek = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 80 };
            cmb_dayInAweek.Items.AddRange(new object[] { "FIRST", "SECOND", "THIRD", "FOURTH", "LAST" });
            cmb_months = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 100 };
            cmb_months.Items.AddRange(new object[] { "SUNDAY", "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY" });
            lbl_ofTheMonths = new Label { Text = "of the months", AutoSize = true };
            btn_selectMonths = new Button { Text = "Months...", AutoSize = true };
            btn_selectMonths.Click += cmdMonths_Click;
            pnl_scheduleMonthlyPanel = Group("Monthly", Row(rbtn_onDay, nmd_dayMonthly, rbtn_onDays, cmb_dayInAweek, cmb_months, lbl_day, lbl_ofTheMonths, btn_selectMonths));
            lbl_runOn = new Label { Text = "Run on", AutoSize = true };
            dt_runOnce = new DateTimePicker { Width = 120 };
            pnl_ScheduleOncePanel = Group("Once", Row(lbl_runOn, dt_runOnce));
            lbl_idleWait = new Label { Text = "When idle for", AutoSize = true };
            nmd_idleMinutes = new NumericUpDown { Minimum = 1, Maximum = 999, Value = 10, Width = 60 };
            nmd_idleMinutes.KeyPress += txtMinutes_KeyPress;
            lbl_idleMinutes = new Label { Text = "minutes", AutoSize = true };
            pnl_AtWhenIdle = Group("When idle", Row(lbl_idleWait, nmd_idleMinutes, lbl_idleMinutes));
            foreach (Control panel in new Control[] { pnl_scheduleWeeklyPanel, pnl_scheduleMonthlyPanel, pnl_ScheduleOncePanel, pnl_AtWhenIdle })
                panel.Visible = false;
            pnl_schedule = Row(pnl_scheduleDailyPanel, pnl_scheduleWeeklyPanel, pnl_scheduleMonthlyPanel, pnl_ScheduleOncePanel, pnl_AtWhenIdle);
            grpsche = Group("Schedule", Page(Row(lbl_scheduleType, cmb_scheduleType, lbl_startTime, dt_start), pnl_schedule));
            grpsche.Enabled = false;
            lbl_exportStatus = new Label { AutoSize = true };
            pnl_progress = Row(lbl_exportStatus);
            rbspecify = new RadioButton { Visible = false };
            txtspecify = new TextBox { Visible = false };
            pnl_settings = Page(Row(lbl_taskName, txt_taskName), Row(lbl_exportLocation, txt_brwseFolder, btn_browseFolder), fileNameTimeStamp, grp_scheduleOption, grpsche, pnl_progress);

            cfg_selection = new WizardTabControl { Dock = DockStyle.Fill };
            tab_users = new TabPage("Users");
            tab_folders = new TabPage("Folders");
            tab_settings = new TabPage("Task settings");
            tab_users.Controls.Add(pnl_users);
            tab_folders.Controls.Add(pnl_folders);
            tab_settings.Controls.Add(pnl_settings);
            cfg_selection.TabPages.AddRange(new[] { tab_users, tab_folders, tab_settings });
            pnl_content = new Panel { Dock = DockStyle.Fill };
            pnl_content.Controls.Add(cfg_selection);

            checkloadlists_bkGrndProcess = new BackgroundWorker { WorkerSupportsCancellation = true };
            checkloadlists_bkGrndProcess.DoWork += bgWorker_DoWork;
            checkloadlists_bkGrndProcess.ProgressChanged += BackgroundWorker_ProgressChanged;
            checkloadlists_bkGrndProcess.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            loadFolders_bkGrndProcess = new BackgroundWorker();
            loadFolders_bkGrndProcess.DoWork += docRefreshWorker_DoWork;
            loadFolders_bkGrndProcess.RunWorkerCompleted += docRefreshWorker_RunWorkerCompleted;
            export_bkGrndProcess = new BackgroundWorker();
            export_bkGrndProcess.DoWork += docBack_DoWork;
            export_bkGrndProcess.RunWorkerCompleted += docBack_RunWorkerCompleted;

            Controls.Add(pnl_content);
            Controls.Add(pnl_buttons);
            Controls.Add(pnl_banner);
            ClientSize = new Size(580, 560);
            Name = className;
            Text = "Export OneDrive";
            StartPosition = FormStartPosition.CenterScreen;
            Load += frmOneDriveExport_Load;
        }

        /// <summary>The controls of one page, one under the other.</summary>
        private static Panel Page(params Control[] controls)
        {
            FlowLayoutPanel page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, AutoSize = true };
            page.Controls.AddRange(controls);
            return page;
        }

        private static GroupBox Group(string text, Control content)
        {
            GroupBox group = new GroupBox { Text = text, AutoSize = true };
            content.Dock = DockStyle.Fill;
            group.Controls.Add(content);
            return group;
        }
    }

    /// <summary>An attachment of a mail item, as the OneDrive wizard's library lookup hands them back (it hands none).</summary>
    public class MailAttachmentDetail
    {
    }
}
