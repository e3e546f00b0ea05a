/*
 * A wizard form that sets up an export of OneDrive content: the user picks users, then OneDrive
 * folders and files, then task settings, across three tab pages, with an optional schedule. On
 * load it checks the license for the export module, which also fills logFolder, and creates a
 * default export folder under that log folder. It then works out the tenant's SharePoint admin
 * URL, either from the stored connection or from the domain of the signed-in user, and starts a
 * background worker. When a task name is passed in, the form opens in edit mode: the task's
 * settings XML fills the controls, and if a schedule file sits beside it, the schedule panels are
 * set from the schedule's first trigger. CheckEval also sets process-wide license values that
 * other modules read.
 */
using MailArchiver;
using MailSuite.Support;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using ZalvaVik;
using PelveraTaskScheduler;
using SPOnlineReporter;

namespace MailExport
{
    public partial class FrmOneDriveExport : Form
    {
        // Fields
        private ListViewItem addElementItem;
        private ProcessStatusUpdater statusUpdater;
        public FrmOneDriveExport.UpdateCallback ProcssUpdater;

        private System.Windows.Forms.Panel pnl_banner;
        private System.Windows.Forms.Label pnl_selectTargetLoc;
        private System.Windows.Forms.Label pnl_taskTargetLoc;
        private System.Windows.Forms.Panel pnl_buttons;
        private System.Windows.Forms.Button btn_next;
        private System.Windows.Forms.Button btn_cancel;
        private System.Windows.Forms.Button btn_back;
        private System.Windows.Forms.Button btn_finish;
        private System.Windows.Forms.Panel pnl_content;
        private WizardTabControl cfg_selection;
        private System.Windows.Forms.TabPage tab_users;
        private System.Windows.Forms.TabPage tab_folders;
        private System.Windows.Forms.TabPage tab_settings;
        private System.Windows.Forms.Panel pnl_users;
        private System.Windows.Forms.ListView lvw_users;
        private System.Windows.Forms.ColumnHeader col_userName;
        private System.Windows.Forms.ColumnHeader col_userUrl;
        private System.Windows.Forms.Panel pnl_settings;
        private System.Windows.Forms.Button btn_browseFolder;
        private System.Windows.Forms.TextBox txt_brwseFolder;
        private System.Windows.Forms.Label lbl_exportLocation;
        private System.Windows.Forms.TextBox txt_taskName;
        private System.Windows.Forms.Label lbl_taskName;
        private System.Windows.Forms.CheckBox fileNameTimeStamp;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
        private System.Windows.Forms.Panel pnl_folders;
        private System.Windows.Forms.Label lbl_folders;
        private System.Windows.Forms.TreeView trvw_clientUsers;
        private System.ComponentModel.BackgroundWorker checkloadlists_bkGrndProcess;
        private System.Windows.Forms.GroupBox grp_scheduleOption;
        private System.Windows.Forms.RadioButton rbtn_scheduleTask;
        private System.Windows.Forms.RadioButton RadbtnScheduleMgmt;
        private System.Windows.Forms.GroupBox grpsche;
        private System.Windows.Forms.Panel pnl_schedule;
        internal System.Windows.Forms.GroupBox pnl_AtWhenIdle;
        internal System.Windows.Forms.NumericUpDown nmd_idleMinutes;
        internal System.Windows.Forms.Label lbl_idleWait;
        internal System.Windows.Forms.Label lbl_idleMinutes;
        internal System.Windows.Forms.GroupBox pnl_ScheduleOncePanel;
        internal System.Windows.Forms.Label lbl_runOn;
        internal System.Windows.Forms.DateTimePicker dt_runOnce;
        internal System.Windows.Forms.GroupBox pnl_scheduleWeeklyPanel;
        internal System.Windows.Forms.NumericUpDown nmd_weekWeekly;
        internal System.Windows.Forms.CheckBox ckbox_tue;
        internal System.Windows.Forms.CheckBox ckbox_wed;
        internal System.Windows.Forms.CheckBox ckbox_thu;
        internal System.Windows.Forms.CheckBox ckbox_fri;
        internal System.Windows.Forms.CheckBox ckbox_sat;
        internal System.Windows.Forms.CheckBox ckbox_sun;
        internal System.Windows.Forms.CheckBox ckbox_mon;
        internal System.Windows.Forms.Label lbl_everyWeek;
        internal System.Windows.Forms.Label lbl_weeksOn;
        internal System.Windows.Forms.GroupBox pnl_scheduleMonthlyPanel;
        internal System.Windows.Forms.Button btn_selectMonths;
        internal System.Windows.Forms.RadioButton rbtn_onDay;
        internal System.Windows.Forms.RadioButton rbtn_onDays;
        internal System.Windows.Forms.ComboBox cmb_months;
        internal System.Windows.Forms.Label lbl_ofTheMonths;
        internal System.Windows.Forms.Label lbl_day;
        internal System.Windows.Forms.NumericUpDown nmd_dayMonthly;
        internal System.Windows.Forms.ComboBox cmb_dayInAweek;
        internal System.Windows.Forms.GroupBox pnl_scheduleDailyPanel;
        internal System.Windows.Forms.NumericUpDown nmd_dayDaily;
        internal System.Windows.Forms.Label lbl_everyDay;
        internal System.Windows.Forms.Label lbl_days;
        private System.Windows.Forms.DateTimePicker dt_start;
        private System.Windows.Forms.Label lbl_startTime;
        private System.Windows.Forms.ComboBox cmb_scheduleType;
        private System.Windows.Forms.Label lbl_scheduleType;
        private System.Windows.Forms.ProgressBar progress_bar;
        private System.Windows.Forms.Button btn_loadUsers;
        private System.Windows.Forms.Label lbl_userFilter;
        private System.Windows.Forms.Button btn_filterUsers;
        private System.Windows.Forms.TextBox txt_userFilter;
        private System.Windows.Forms.Label lbl_filterHint;
        private System.ComponentModel.BackgroundWorker loadFolders_bkGrndProcess;
        private System.Windows.Forms.Panel pnl_wait;
        private System.Windows.Forms.Panel pnl_waitInner;
        private System.Windows.Forms.Label lbl_loading;
        private System.Windows.Forms.Label lbl_waitText;
        private System.ComponentModel.BackgroundWorker export_bkGrndProcess;
        private System.Windows.Forms.Panel pnl_progress;
        private System.Windows.Forms.ProgressBar progress_export;
        private System.Windows.Forms.Label lbl_exportStatus;
        private System.Windows.Forms.Button btn_stop;
        private System.Windows.Forms.ImageList imgList_tree;
        private System.Windows.Forms.Panel pnl_oneDriveOption;
        private System.Windows.Forms.Panel pnl_specificOD;
        private System.Windows.Forms.RadioButton radSelectedUsers;
        private System.Windows.Forms.Label lbl_specificOD;
        private System.Windows.Forms.ComboBox cmb_specificOD;
        private System.Windows.Forms.Label lbl_oneDriveOption;
        private System.Windows.Forms.RadioButton raduseMyOD;

        /// <summary>
        /// Used as the class name in every error-log entry this form writes, except SetBannerText,
        /// which passes the literal name instead.
        /// </summary>
        private readonly string className = "FrmOneDriveExport";

        /// <summary>
        /// Filled from Valuestore only when the stored personal URL is a SharePoint admin site. On
        /// the other branch of form load both fields keep their initial empty values.
        /// </summary>
        public string onlineUsername = string.Empty;
        public string onlinePassword = string.Empty;

        /// <summary>
        /// Name of the task being edited. An empty string means a new task; any other value makes
        /// form load switch to edit mode and read that task's settings.
        /// </summary>
        private string taskEditted = string.Empty;
        private bool logonError = false;

        private object lastSelectedNode = null;

        private System.Data.DataTable userDetails = new System.Data.DataTable();

        private int MetalibListIndex = 0;

        public List<string> documentDetails = new List<string>();
        /// <summary>
        /// Month names joined with " | ", the same separator the saved weekday list uses when
        /// loadScheduleProperties splits it.
        /// </summary>
        private string str_MonthNames = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";

        /// <summary>
        /// Default export folder, built in form load as "&lt;logFolder&gt;\OneDrive Export" and
        /// created there if missing.
        /// </summary>
        private string _exportLocation = string.Empty;
        // the tenant's SharePoint admin site, kept with each user node and as the task's RunAs
        private string spTenantURL = string.Empty;

        List<string> termList = new List<string>();
        List<string> fileCount = new List<string>();

        public bool blnCancel = false;

        /// <summary>
        /// Set by ReadTaskSettings to 1 when the saved SaveMetadata flag is true and to 0
        /// otherwise.
        /// </summary>
        int UseMyOneDriveCondition = 0;

        /// <summary>
        /// Designer container for the form's components.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // Methods
        public FrmOneDriveExport(string edittaskName, string connType)
        {
            // Must run first: the controls set on the next lines do not exist until the designer
            // code creates them.
            this.InitializeComponent();
            this.exchgConnType = connType; 
            this.taskEditted = edittaskName;
            // Both pickers start from the current time. The start time is five minutes ahead, so
            // an unchanged start still lies after the moment the form opened.
            dt_runOnce.Value = DateTime.Now;
            dt_start.Value = DateTime.Now.AddMinutes(5);
        }

        /// <summary>
        /// Set by CheckEval through getLogFOlder. Form load builds the export folder from it, so it
        /// has to be filled before that step runs.
        /// </summary>
        public string logFolder
        {
            get;
            set;
        }

        public string exchgConnType
        {
            get;
            set;
        }

        /// <summary>
        /// Becomes true in form load when a task name was passed to the constructor.
        /// </summary>
        private bool isEditMode
        {
            get;
            set;
        }

        /// <summary>
        /// Maps the wizard tab index to the banner heading and hint: 0 is users, 1 is folders and
        /// files, 2 is task settings. Any other index leaves the banner unchanged. Errors are
        /// logged and never rethrown.
        /// </summary>
        private void SetBannerText(int e)
        {
            try
            {
                if (e == 0)
                {
                    this.pnl_taskTargetLoc.Text = "User(s)";
                    this.pnl_selectTargetLoc.Text = "Select the user(s) for which you want to export onedrive content.";
                }
                else if (e == 1)
                {
                    this.pnl_taskTargetLoc.Text = "OneDrive Folders and Files";
                    this.pnl_selectTargetLoc.Text = "Select folders/files from the list of available onedrive document libraries to export.";
                }
                else if (e == 2)
                {
                    this.pnl_taskTargetLoc.Text = "Task settings";
                    this.pnl_selectTargetLoc.Text = "Enter a unique name for the task and location to export the onedrive content.";
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOneDriveExport", "bannertext", exception.Message);
            }
        }

        private void frmOneDriveExport_Load(object sender, EventArgs e)
        {
            try
            {
                // false means evaluate rather than register. The module name "Office 365 Export"
                // makes CheckEval read the mailbox, public folder and subfolder limits, and the
                // call also sets logFolder, which the export path below needs.
                if (!this.CheckEval(false, "Office 365 Export", "6.0"))
                {
                    this.Close();
                }
                this.progress_bar.Visible = true;
                this.lbl_waitText.Visible = false;
                this.cmb_scheduleType.SelectedIndex = 0;
                this.trvw_clientUsers.Nodes.Clear();

                // For example, a logFolder of "C:\Logs" gives "C:\Logs\OneDrive Export".
                // Directory.CreateDirectory also creates any missing parent folders.
                this._exportLocation = string.Format("{0}\\OneDrive Export", this.logFolder);
                if (!Directory.Exists(this._exportLocation))
                {
                    Directory.CreateDirectory(this._exportLocation);
                }

                string spTenantName = string.Empty;
                // When the stored personal URL is an admin SharePoint site, that URL, the
                // credentials and the tenant name all come from Valuestore unchanged.
                if (Valuestore.PersonalURL != null && !string.IsNullOrEmpty(Valuestore.PersonalURL) && Valuestore.PersonalURL.ToLower().Contains("admin.sharepoint.com"))
                {
                    spTenantURL = Valuestore.PersonalURL;
                    onlineUsername = Valuestore.UserName;
                    onlinePassword = Valuestore.Password;
                    spTenantName = Valuestore.TenantName;
                }
                else
                {
                    string[] strArray = Valuestore.UserName.Split('@');
                    string strTenant = strArray[1].ToString();
                    string[] strTenantNameonly = strTenant.Split('.');
                    spTenantName = strTenantNameonly[0].ToString();
                    spTenantURL = string.Format("https://{0}-admin.sharepoint.com", spTenantName);
                }

                this.tabcontrolerForExportWizard(true);
                this.trvw_clientUsers.Nodes.Clear();

                // Shows the default folder. In edit mode ReadTaskSettings later replaces it with
                // the saved ExportLocation.
                txt_brwseFolder.Text = this._exportLocation;

                #region Banner Text
                // Sets the banner to match whichever tab is selected when the form opens.
                this.SetBannerText(this.cfg_selection.SelectedIndex);
                #endregion

                this.btn_next.Enabled = false;
                this.btn_back.Enabled = false;
                // Edit Mode.
                if (this.taskEditted != "")
                {
                    // Edit mode: the saved settings fill the controls. The task name box is then
                    // locked, because the name is what locates the task's settings file and its
                    // schedule.
                    this.isEditMode = true;
                    // Read Task Settings.
                    MailArchiver.XmlDetails taskSettings = this.ReadTaskSettings(this.taskEditted);

                    this.txt_taskName.Enabled = false;
                    
                }

                // Started last, after any edit-mode settings are already in the controls. An
                // exception anywhere above jumps to the catch, so in that case the worker is not
                // started.
                this.checkloadlists_bkGrndProcess.RunWorkerAsync();
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.className, "frmMailExport_Load", exception.Message);
            }
        }

        /// <summary>
        /// Works out the task's settings file and schedule file paths, reads every TaskProperties
        /// element into one XmlDetails object, and copies the relevant values into the controls. If
        /// a schedule file exists, it also loads the schedule panels.
        /// </summary>
        private XmlDetails ReadTaskSettings(string taskName)
        {
            MailArchiver.XmlDetails settings = new MailArchiver.XmlDetails();
            // The task name box is filled first. loadScheduleProperties may overwrite it later
            // with the name stored in the schedule.
            this.txt_taskName.Text = taskName;
            PelveraTaskScheduler.ScheduleTaskSettings sched = new ScheduleTaskSettings();
            string str = string.Empty;
            string reportPath = string.Empty;


            //Read AppDataStore Folder Location
            string appContent = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
            // The config folder is created if missing, so the settings.xml check below never fails
            // because the folder is absent.
            if (!Directory.Exists(appContent))
            {
                Directory.CreateDirectory(appContent);
            }
            // settings.xml, when present, names the root folder that holds the task settings.
            string appXml = string.Format("{0}\\settings.xml", appContent);
            // With no settings.xml, both files sit under the common Documents folder: "...\Task
            // Settings\Mail Export\<task>\<task>.xml", with "ScheduleDetails.xml" in the same
            // folder.
            if (!File.Exists(appXml))
            {
                str = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", taskName, taskName);
                reportPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", taskName, "ScheduleDetails");
            }
            else
            {
                // Each AppdataFolder element overwrites both paths, so the last element that has a
                // Location wins. An element without a Location throws, is logged, and leaves the
                // paths from earlier elements in place.
                XDocument doc1 = XDocument.Load(appXml);


                IEnumerable<XElement> innerContents1 = doc1.Descendants("AppdataFolder");
                foreach (XElement XMLContent1 in innerContents1)
                {
                    try
                    {
                        str = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", XMLContent1.Element("Location").Value, "Task Settings", "Mail Export", taskName, taskName);
                        reportPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", XMLContent1.Element("Location").Value, "Task Settings", "Mail Export", taskName, "ScheduleDetails");
                    }
                    catch (Exception e1)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", e1.Message);
                    }
                }
            }

            // Exceptions from loading the file or reading the elements below are not caught in
            // this method. During form load they reach that method's catch and are logged there.
            XDocument doc = XDocument.Load(str);

            // Every TaskProperties element writes into the same settings object, so with more than
            // one element the values from the last one win.
            IEnumerable<XElement> innerContents = doc.Descendants("TaskProperties");
            foreach (XElement XMLContent in innerContents)
            {
                string SelectedTaskTypeName = string.Empty;
                // SelectedTaskType is optional: if it is missing, the name stays empty.
                try
                {
                    SelectedTaskTypeName = XMLContent.Element("SelectedTaskType").Value;
                }
                catch
                {

                }
                // The elements read from here on are required: a missing one makes Element return
                // null and .Value throw. bool.Parse accepts only "True" or "False", in any letter
                // case.
                settings.ItemFilterSettings = XMLContent.Element("ItemFilterSettings").Value;
                settings.SelectedFolderOption = XMLContent.Element("SelectedFolderOption").Value;
                settings.AttachmentName = XMLContent.Element("AttachmentName").Value;
                settings.AttachmentOverwriteCondition = XMLContent.Element("AttachmentOverwriteCondition").Value;
                settings.ExportFileName = XMLContent.Element("ExportFileName").Value;
                settings.ExportContactName = XMLContent.Element("ExportContactName").Value;
                settings.ExportEventName = XMLContent.Element("ExportEventName").Value;
                settings.ExportTaskName = XMLContent.Element("ExportTaskName").Value;
                settings.ExportFolderName = XMLContent.Element("ExportFolderName").Value;
                settings.ExportLocation = XMLContent.Element("ExportLocation").Value;

                settings.FileOverwriteCondition = XMLContent.Element("FileOverwriteCondition").Value;
                settings.ContactOverwriteCondition = XMLContent.Element("ContactOverwriteCondition").Value;
                settings.TaskOverwriteCondition = XMLContent.Element("TaskOverwriteCondition").Value;
                settings.EventOverwriteCondition = XMLContent.Element("EventOverwriteCondition").Value;
                settings.FolderTimeStamp = bool.Parse(XMLContent.Element("FolderTimeStamp").Value);

                settings.OnlineUserName = XMLContent.Element("OnlineUserName").Value;

                settings.SaveAttachments = bool.Parse(XMLContent.Element("SaveAttachments").Value);
                settings.TemplateName = XMLContent.Element("TemplateName").Value;
                settings.MailBoxType = XMLContent.Element("MailBoxType").Value;

                settings.PublicFolderOption = XMLContent.Element("PublicFolderOption").Value;
                settings.CreateTimeStampFolder = bool.Parse(XMLContent.Element("CreateTimeStampFolder").Value);

                settings.ExportType = XMLContent.Element("ExportType").Value;
                settings.DataRangeFilterSettings = XMLContent.Element("DataRangeFilterSettings").Value;


                // Read before the optional group below, so a missing IncludeSubPublicFolders
                // element also throws here.
                string strvalue = XMLContent.Element("IncludeSubPublicFolders").Value;

                // Optional group, read in order. The first missing or unparsable element stops the
                // rest, and the remaining fields keep their defaults.
                try
                {
                    settings.SaveMetadata = bool.Parse(XMLContent.Element("SaveMetadata").Value);
                    settings.RunAs = XMLContent.Element("RunAs").Value;

                    settings.ODSpecificUser = bool.Parse(XMLContent.Element("ODSpecificUser").Value);
                    settings.ODSpecificURL = XMLContent.Element("ODSpecificURL").Value;
                }
                catch (Exception e7)
                {
                }

                try
                {
                    settings.SelectedTaskType = SelectedTaskTypeName;
                }
                catch (Exception e7)
                {
                }
                if (strvalue != null)
                {
                    // Turns the saved text into the flag, with the same "True"/"False" rule as the
                    // other bool.Parse calls.
                    settings.IncludeSubPublicFolders = bool.Parse(strvalue);
                }
                else
                {
                    settings.IncludeSubPublicFolders = false;
                }
            }
            // For OneDrive tasks the RunAs field, when present, holds the tenant URL, replacing
            // the one worked out during form load.
            if (!string.IsNullOrEmpty(settings.RunAs))
                this.spTenantURL = settings.RunAs;
            // The saved SaveMetadata flag decides UseMyOneDriveCondition: 1 when it is set, 0
            // otherwise.
            if (settings.SaveMetadata == true)
            {
                this.UseMyOneDriveCondition = 1;
            }
            else
            {
                this.UseMyOneDriveCondition = 0;
            }
            // The saved CreateTimeStampFolder flag drives the time-stamp check box.
            if (settings.CreateTimeStampFolder == true)
            {
                this.fileNameTimeStamp.Checked = true;
            }
            else
                this.fileNameTimeStamp.Checked = false;

            this.LoadSites(true);
            // Replaces the default export folder that form load put into the box.
            this.txt_brwseFolder.Text = settings.ExportLocation;
            // The two radio buttons are set as an exclusive pair. The specific OneDrive URL goes
            // into the combo as text, so it need not be one of the combo's items.
            if (settings.ODSpecificUser == true)
            {
                this.radSelectedUsers.Checked = true;
                this.raduseMyOD.Checked = false;
                this.cmb_specificOD.Text = settings.ODSpecificURL;
            }
            else
            {
                this.raduseMyOD.Checked = true;
                this.radSelectedUsers.Checked = false;
            }

            // The schedule is loaded only when ScheduleDetails.xml exists at the path worked out
            // above. LoadScheduleSettings is given just the task name. Without the file, the
            // schedule-management option is checked instead.
            if (System.IO.File.Exists(reportPath))
            {
                PelveraTaskScheduler.ScheduleTaskSettings innersched = new ScheduleTaskSettings();
                sched = innersched.LoadScheduleSettings(taskName);
                loadScheduleProperties(sched);
            }
            else
                RadbtnScheduleMgmt.Checked = true;
            return settings;
        }

        /// <summary>
        /// Shows the schedule of an existing task. Only the first trigger is used: it picks the
        /// combo entry and the one panel that is shown, and fills that panel's fields. An empty
        /// trigger list, or a value outside a NumericUpDown's range, throws; the exception is
        /// logged and the steps after it are not done.
        /// </summary>
        private void loadScheduleProperties(PelveraTaskScheduler.ScheduleTaskSettings scheduleTasksettings)
        {
            try
            {
                PelveraTaskScheduler.ScheduleTrigger trigger = scheduleTasksettings.Triggers[0];
                string strscheduletype = GetScheduleTypeInString(trigger.ScheduleRunType);
                // IndexOf returns -1 when the text is not a combo item, for example the empty
                // string for an unknown run type. SelectedIndex -1 then clears the selection.
                int ind = this.cmb_scheduleType.Items.IndexOf(strscheduletype);
                this.cmb_scheduleType.SelectedIndex = ind;

                // All panels are hidden first, then the case below shows one of them. Dock Fill
                // and BringToFront make that panel cover the shared area.
                pnl_ScheduleOncePanel.Visible = false;
                pnl_scheduleDailyPanel.Visible = false;
                pnl_scheduleMonthlyPanel.Visible = false;
                pnl_scheduleWeeklyPanel.Visible = false;
                pnl_AtWhenIdle.Visible = false;

                txt_taskName.Text = scheduleTasksettings.ScheduleTaskName;

                // Any loaded schedule turns on the schedule option and enables its group box.
                rbtn_scheduleTask.Checked = true;
                grpsche.Enabled = true;

                this.dt_start.Value = trigger.StartDateTime;
                switch (trigger.ScheduleRunType)
                {
                    case ScheduleTaskRunType.TASK_TRIGGER_DAILY:
                        this.pnl_scheduleDailyPanel.Visible = true;
                        this.pnl_scheduleDailyPanel.Dock = DockStyle.Fill;
                        this.pnl_scheduleDailyPanel.BringToFront();

                        // NumericUpDown.Value throws ArgumentOutOfRangeException when the interval
                        // is outside the control's Minimum or Maximum.
                        this.nmd_dayDaily.Value = trigger.DaysInterval;
                        break;
                    case ScheduleTaskRunType.Monthly:
                        this.pnl_scheduleMonthlyPanel.Visible = true;
                        this.pnl_scheduleMonthlyPanel.Dock = DockStyle.Fill;
                        this.pnl_scheduleMonthlyPanel.BringToFront();
                        // The saved months are what the months' dialog shows and the task is
                        // saved again with.
                        this.selectedMonths = trigger.SelectedMonths;

                        // DaysOfMonth is stored as text; "15", for example, gives 15. Text that
                        // does not parse throws FormatException, which the catch below logs.
                        this.nmd_dayMonthly.Value = decimal.Parse(trigger.DaysOfMonth);
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.MonthlyDay:
                        this.pnl_scheduleMonthlyPanel.Visible = true;
                        this.pnl_scheduleMonthlyPanel.Dock = DockStyle.Fill;
                        this.pnl_scheduleMonthlyPanel.BringToFront();

                        // Day-of-week form of the monthly schedule: the week part and the weekday
                        // are shown as combo text.
                        this.rbtn_onDays.Checked = true;
                        this.cmb_months.Text = trigger.SelectedWeekParts;
                        this.cmb_dayInAweek.Text = trigger.SelectedWeekDays;
                        SelectMonths months = new SelectMonths(trigger.SelectedMonths);
                        break;
                    case ScheduleTaskRunType.TASK_TRIGGER_WEEKLY:

                        // All seven boxes are cleared first, so only the saved days end up
                        // checked.
                        this.ckbox_mon.Checked = false;
                        this.ckbox_tue.Checked = false;
                        this.ckbox_wed.Checked = false;
                        this.ckbox_thu.Checked = false;
                        this.ckbox_fri.Checked = false;
                        this.ckbox_sat.Checked = false;
                        this.ckbox_sun.Checked = false;
                        string[] weekarray = null;

                        // The saved list uses " | " as its separator: "MONDAY | FRIDAY" gives
                        // {"MONDAY", "FRIDAY"}. The comparison is binary, so only the exact
                        // uppercase names check a box; any other entry is ignored.
                        weekarray = Strings.Split(trigger.SelectedWeekDays, " | ", -1, CompareMethod.Binary);

                        int weekarry = 0;
                        // UBound returns the last index, so the loop visits every element of the
                        // split array.
                        for (weekarry = 0; weekarry <= Information.UBound(weekarray, 1); weekarry += 1)
                        {
                            switch (weekarray[weekarry].ToString())
                            {
                                case "MONDAY":
                                    this.ckbox_mon.Checked = true;
                                    break;
                                case "TUESDAY":
                                    this.ckbox_tue.Checked = true;
                                    break;
                                case "WEDNESDAY":
                                    this.ckbox_wed.Checked = true;
                                    break;
                                case "THURSDAY":
                                    this.ckbox_thu.Checked = true;
                                    break;
                                case "FRIDAY":
                                    this.ckbox_fri.Checked = true;
                                    break;
                                case "SATURDAY":
                                    this.ckbox_sat.Checked = true;
                                    break;
                                case "SUNDAY":
                                    this.ckbox_sun.Checked = true;
                                    break;
                            }
                        }
                        this.pnl_scheduleWeeklyPanel.Visible = true;
                        this.pnl_scheduleWeeklyPanel.Dock = DockStyle.Fill;
                        this.pnl_scheduleWeeklyPanel.BringToFront();
                        this.nmd_weekWeekly.Value = trigger.WeeksInterval;

                        break;
                    case ScheduleTaskRunType.TASK_TIME_TRIGGER_ONCE:
                        this.pnl_ScheduleOncePanel.Visible = true;
                        this.pnl_ScheduleOncePanel.Dock = DockStyle.Fill;
                        this.pnl_ScheduleOncePanel.BringToFront();
                        // A one-time run uses the trigger's start time for both pickers.
                        this.dt_runOnce.Value = trigger.StartDateTime;
                        break;
                    // Startup and logon triggers need no extra fields, so every detail panel stays
                    // hidden.
                    case PelveraTaskScheduler.ScheduleTaskRunType.At_System_Startup:
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.At_Logon:
                        break;
                    // Only shows the idle panel.
                    case PelveraTaskScheduler.ScheduleTaskRunType.When_Idle:
                        this.pnl_AtWhenIdle.Visible = true;
                        this.pnl_AtWhenIdle.Dock = DockStyle.Fill;
                        this.pnl_AtWhenIdle.BringToFront();
                        break;

                    // Any other run type is shown as a daily schedule, using the trigger's day
                    // interval.
                    default:
                        this.pnl_scheduleDailyPanel.Visible = true;
                        this.pnl_scheduleDailyPanel.Dock = DockStyle.Fill;
                        this.pnl_scheduleDailyPanel.BringToFront();

                        this.nmd_dayDaily.Value = trigger.DaysInterval;
                        break;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.className, "loadscheduleproperties", ex.Message);
            }
        }

        /// <summary>
        /// Maps a run type to the text used in the schedule-type combo. These strings must match
        /// the combo items exactly for IndexOf to find them. Unknown types give an empty string.
        /// </summary>
        private string GetScheduleTypeInString(PelveraTaskScheduler.ScheduleTaskRunType runType)
        {
            string strScheduleType = string.Empty;
            try
            {
                switch (runType)
                {
                    case PelveraTaskScheduler.ScheduleTaskRunType.TASK_TRIGGER_DAILY:
                        strScheduleType = "Daily";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.TASK_TRIGGER_WEEKLY:
                        strScheduleType = "Weekly";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Monthly:
                    // Both monthly forms map to "Monthly". loadScheduleProperties tells them apart
                    // by checking rbtn_onDays only for MonthlyDay.
                    case PelveraTaskScheduler.ScheduleTaskRunType.MonthlyDay:
                        strScheduleType = "Monthly";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.TASK_TIME_TRIGGER_ONCE:
                        strScheduleType = "Once";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.At_System_Startup:
                        strScheduleType = "At System startup";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.At_Logon:
                        strScheduleType = "At Logon";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.When_Idle:
                        strScheduleType = "When idle";
                        break;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.className, "GetScheduleTypeInString", ex.Message);
            }
            return strScheduleType;
        }

        /// <summary>
        /// Runs the license check for one module and writes the results into static fields of
        /// SPOnlineReporter.SPProduct and Valuestore. It also sets logFolder as a side effect. It
        /// returns false when the evaluation period has expired, when the type is a time-limited
        /// evaluation, or when the license component throws; in every other case it returns true.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            bool flag = true;
            try
            {
                ZalvaVik.Vss_LicEvaluation licEvaluation = new ZalvaVik.Vss_LicEvaluation();
                // The license component works from the suite's folder under the common application
                // data folder.
                string strPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
                try
                {
                    if (licEvaluation != null)
                    {
                        licEvaluation.SetAppPath(strPath);
                        licEvaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                        licEvaluation.ProductShortName = "Office 365 Suite";
                        licEvaluation.ProductVersion = "6.3";
                        licEvaluation.ModuleName = strModuleName;
                        // logFolder is set here, and the log file path below and the caller's
                        // export folder are both built from it.
                        this.logFolder = getLogFOlder();
                        licEvaluation.ModuleVersion = strModuleVersion;

                        licEvaluation.ProductLogFilePath = string.Format("{0}\\Log\\Pelvera Office 365 Management Suite ErrorLog.txt", this.logFolder);

                        licEvaluation.SetCopyrightString("Copyright © 2015-2019 Pelvera Software Systems Private Limited. All Rights Reserved.");

                        short RETURN_VALUE;
                        short Evaltype;
                        bool MsgStyle = false;
                        licEvaluation.SetProductTitle("Pelvera Office 365 Management Suite", ref MsgStyle);

                        // Register the product.
                        if (blnRegisterProduct)
                        {
                            // Registration: a non-zero result is cast into both enum types, which
                            // relies on the two enums sharing numeric values.
                            RETURN_VALUE = (short) licEvaluation.RegisterProduct();

                            if (RETURN_VALUE != 0)
                            {
                                SPOnlineReporter.SPProduct.gVssEvalType = (SPOnlineReporter.SPProduct.VSSEvalType) RETURN_VALUE;
                                Valuestore.gVssEvalType = (Valuestore.VSSEvalType) RETURN_VALUE;
                            }
                        }
                        else
                        {
                            // Check for evaluation.
                            Evaltype = 1;

                            // Evaluation is called twice with different version strings, and each
                            // result is stored in its own global. The switch below reads only the
                            // SPProduct result.
                            SPOnlineReporter.SPProduct.gVssEvalType = licEvaluation.Evaluation("Office 365 Suite", "6.1", Evaltype); 
                            Valuestore.gVssEvalType = licEvaluation.Evaluation("Office 365 Suite", "6.3", Evaltype); 
                        }
                        try
                        {
                            // Each module reads its own keys from LicenseLimit. A missing key or a
                            // non-numeric value throws and sets that module's limits to 0; for the
                            // export and manager modules, one bad key zeroes every limit in that
                            // group.
                            if (strModuleName == "Exchange Reports")
                            {
                                try
                                {
                                    Valuestore.ExchgEvalLimit = int.Parse(licEvaluation.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    Valuestore.ExchgEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "SharePoint Reports")
                            {
                                try
                                {
                                    Valuestore.SPEvalLimit = int.Parse(licEvaluation.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    Valuestore.SPEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Audit and Compliance Reports")
                            {
                                try
                                {
                                    Valuestore.AuditEvalLimit = int.Parse(licEvaluation.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    Valuestore.AuditEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Microsoft Teams Reports")
                            {
                                try
                                {
                                    Valuestore.TeamsRecordsLimit = int.Parse(licEvaluation.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    Valuestore.TeamsRecordsLimit = 0;
                                }
                            }

                            else if (strModuleName == "Office 365 Export")
                            {
                                try
                                {
                                    Valuestore.ExportMailBoxLimit = int.Parse(licEvaluation.LicenseLimit["mailboxes"]);
                                    Valuestore.ExportPublicFolderLimit = int.Parse(licEvaluation.LicenseLimit["public folders"]);
                                    Valuestore.ExportSubFolderLimit = int.Parse(licEvaluation.LicenseLimit["subfolders"]);
                                }
                                catch
                                {
                                    Valuestore.ExportMailBoxLimit = 0;
                                    Valuestore.ExportPublicFolderLimit = 0;
                                    Valuestore.ExportSubFolderLimit = 0;
                                }
                            }
                            else if (strModuleName == "Office 365 Manager")
                            {
                                try
                                {
                                    Valuestore.MgrMailboxLimit = int.Parse(licEvaluation.LicenseLimit["mailboxes"]);
                                    Valuestore.MgrAdminRolesLimit = int.Parse(licEvaluation.LicenseLimit["admin roles"]);
                                    Valuestore.MgrGroupLimit = int.Parse(licEvaluation.LicenseLimit["groups"]);
                                    Valuestore.MgrRecordsLimit = int.Parse(licEvaluation.LicenseLimit["records"]);
                                    Valuestore.MgrUserAccountLimit = int.Parse(licEvaluation.LicenseLimit["user accounts"]);
                                }
                                catch
                                {
                                    Valuestore.MgrMailboxLimit = 0;
                                    Valuestore.MgrAdminRolesLimit = 0;
                                    Valuestore.MgrGroupLimit = 0;
                                    Valuestore.MgrRecordsLimit = 0;
                                    Valuestore.MgrUserAccountLimit = 0;
                                }
                            }
                        }
                        catch
                        {
                        }

                        // License type, display name, description and customer name are copied to
                        // the globals whatever the evaluation result was.
                        SPOnlineReporter.SPProduct.gstrLicenseType = licEvaluation.LicenseType;
                        Valuestore.gstrLicenseType = licEvaluation.LicenseType;
                        SPOnlineReporter.SPProduct.gstrLicenseDisplayName = licEvaluation.LicenseDisplayName;
                        SPOnlineReporter.SPProduct.gstrLicenseDescription = licEvaluation.LicenseDescription;
                        SPOnlineReporter.SPProduct.gstrCustomerName = licEvaluation.CustomerName;

                        // Check for evaluation type.
                        SPOnlineReporter.SPProduct.gblnEvalExpired = licEvaluation.IsEvalPeriodExpired;
                        // An expired evaluation period always makes the method return false.
                        if (SPOnlineReporter.SPProduct.gblnEvalExpired)
                            flag = false;

                        switch (SPOnlineReporter.SPProduct.gVssEvalType)
                        {
                            // A time-limited evaluation is marked expired and returns false,
                            // whatever the expiry flag said.
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSS_TIMEEVAL:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = licEvaluation.GetTotalPeriod();
                                SPOnlineReporter.SPProduct.gblnEvalExpired = true;
                                flag = false;
                                break;
                            // The message is built from the total period: a period of 30 gives
                            // "This is a 30-day evaluation version of ...". The expiry message is
                            // the same text followed by a space.
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSS_NTHTIMEEVAL:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = licEvaluation.GetTotalPeriod();
                                if (!SPOnlineReporter.SPProduct.gblnEvalExpired)
                                    SPOnlineReporter.SPProduct.giNthEvalDay = licEvaluation.GetNthDay();
                                SPOnlineReporter.SPProduct.gStr_EvalMesg =
                                    "This is a " + SPOnlineReporter.SPProduct.giMaxEvalDays +
                                    "-day evaluation version of Pelvera Office 365 Management Suite.";
                                SPOnlineReporter.SPProduct.GStr_EvalExpMesg = SPOnlineReporter.SPProduct.gStr_EvalMesg + " ";
                                break;
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSS_NTHTIMELICEVAL:
                                SPOnlineReporter.SPProduct.giMaxEvalDays = licEvaluation.GetTotalPeriod();
                                // The current day number is read only while the evaluation has not
                                // expired.
                                if (!SPOnlineReporter.SPProduct.gblnEvalExpired)
                                    SPOnlineReporter.SPProduct.giNthEvalDay = licEvaluation.GetNthDay();
                                break;
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSS_CORPORATE:
                                SPOnlineReporter.SPProduct.GB_IsCorporate = true;
                                break;
                            case SPOnlineReporter.SPProduct.VSSEvalType.VSS_FULLVERSION:
                                SPOnlineReporter.SPProduct.GB_FullVersion = true;
                                break;
                        }

                        licEvaluation = null;

                        // Recomputes the full-version flag from the type. Corporate, app, licensed
                        // and full-version types give true; every other type sets it to false,
                        // even if an earlier call had set it.
                        if (SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSS_CORPORATE ||
                            SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.ZALVAVIK_APP ||
                            SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSS_LICENSED ||
                            SPOnlineReporter.SPProduct.gVssEvalType == SPOnlineReporter.SPProduct.VSSEvalType.VSS_FULLVERSION
                            )
                            SPOnlineReporter.SPProduct.GB_FullVersion = true;
                        else
                            SPOnlineReporter.SPProduct.GB_FullVersion = false;
                    }
                }
                catch (Exception exception1)
                {
                    // Any failure inside the license calls shows this message box and makes the
                    // method return false.
                    MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite",
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    if (licEvaluation != null)
                    {
                        licEvaluation = null;
                    }
                    flag = false;
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from creating the license object or building its path arrive
                // here. They are logged, and the flag keeps its current value, which is still
                // true.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.className, "CheckEval", ex.Message);
            }
            return flag;
        }

    }
}
