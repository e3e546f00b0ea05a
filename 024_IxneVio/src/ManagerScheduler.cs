/*
 * Runs a Windows Forms wizard that gathers the settings for a scheduled report task: the report,
 * the OneDrive site URL and credentials, the users, the date range, the delivery options (export
 * or e-mail) and the schedule. The constructor only stores what the caller passes in. The Load
 * handler then sets defaults, reads the SMTP settings and applies the caller's site values. In
 * edit mode it calls EditTaskLoadProperties, which restores the saved task into the controls and
 * passes the schedule's first trigger to LoadScheduleProperties. Moving forward goes through
 * btnNext_Click: it awaits fldsValidation before advancing one tab, then resets Back, Next and
 * Finish by tab position, while BannerText sets the heading for each tab index. Most methods catch
 * their exceptions and write them to the error log rather than raising them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using PelveraTaskScheduler;
using Microsoft.VisualBasic;
using System.IO;
using System.Web.UI;
using static Pelvera.Office.Application.Logging.ErrorLog;
using SPOnlineReporter;
using Microsoft.SharePoint.Client;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using MailExport;
using MailSuite.Support;

namespace IxneVio
{
    public partial class ManagerScheduler : System.Windows.Forms.Form
    {
        /// <summary>
        /// InitializeComponent must run first so every designer control exists. The remaining
        /// arguments are only stored here and are applied to the controls later, in
        /// ManagerScheduler_Load. The edit flag is assigned through the type name, so it is a
        /// static member shared by every open instance of this form, and creating a new instance
        /// changes it for all of them.
        /// </summary>
        public ManagerScheduler(bool EditMode, ManagerXmlDetails taskDetails, string task,string url,string userName,string password,int index )
        {
            InitializeComponent();
            ManagerScheduler.isEditMode = EditMode;
            xmlDetails = taskDetails;
            taskName = task;
            parentUrl = url;
            parentUsername = userName;
            parentPass = password;
            parentAuthIndex = index;
        }

        private DataTable recordsTable = new DataTable();


        string ModuleName = "ManagerScheduler";
        private object Connection;

        /// <summary>
        /// Captured once, when the form instance is constructed, not when the wizard finishes.
        /// </summary>
        private System.DateTime dateCollectionTime =DateTime.Now;

        string optionsSummaryUrl = string.Empty;

        public string onlineUsername = string.Empty; 
        public string onlinePassword = string.Empty;


        public string logFolder = string.Empty;
        /// <summary>
        /// Months are stored as upper-case names joined by " | ", which is the same separator the
        /// weekly day list uses. The default selects all twelve months; LoadScheduleProperties
        /// replaces it with the saved value for either monthly run type.
        /// </summary>
        string _selectedMonths = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";
        ManagerXmlDetails xmlDetails = new ManagerXmlDetails();
        string taskName = string.Empty;
        bool valid = true;
        int sessionIndex = 0;
        ListViewItem lstitem;
        /// <summary>
        /// LoadDialogText reads this value and changes the banner only when it equals 5.
        /// </summary>
        int Reports;
        /// <summary>
        /// These parent values come from the constructor and are written into the URL, user,
        /// password and authentication controls during Load. EditTaskLoadProperties may then
        /// overwrite them with the saved task's values.
        /// </summary>
        string parentUrl = string.Empty;
        string parentUsername = string.Empty;
        string parentPass = string.Empty;
       
        int parentAuthIndex = 0;

        string CustomFields1 = string.Empty;
        string SelectedCustomFieldTable1 = string.Empty;
        public List<string> lstCustomFieldsTable1 = new List<string>();

        /// <summary>
        /// SharePoint client context; it starts as null and nothing in the code shown here assigns
        /// it.
        /// </summary>
        private ClientContext context = null;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.WizardPages tabScheduleWizard;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.TreeView treeScheduleReports;
        private System.Windows.Forms.Label lblReportDesc;
        private System.Windows.Forms.Label lblReportTitle;
        internal System.Windows.Forms.ListView RecipientsListview;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.CheckBox chkSelectAll;
        private System.Windows.Forms.Label loadingLabel;
        private System.Windows.Forms.ProgressBar pgBar;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        internal System.Windows.Forms.Label NoDataLabel;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TabPage tabPage5;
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
        private System.Windows.Forms.CheckBox chkEmail;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.GroupBox grpScheduleSettings;
        private System.Windows.Forms.Panel panel10;
        /// <summary>
        /// The five grpScheduleInfo group boxes (Idle, Once, Weekly, Monthly, Daily) are
        /// alternatives for one area. LoadScheduleProperties hides all of them, then docks and
        /// brings to front the single box that matches the run type.
        /// </summary>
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
        private System.Windows.Forms.TextBox txtTaskName;
        private System.Windows.Forms.Label lblTaskName;
        private System.Windows.Forms.ErrorProvider errorProv;
        private System.Windows.Forms.Label lblDataCollectionTime;
        private System.Windows.Forms.Label lblDataTime;
        private System.ComponentModel.BackgroundWorker backgroundWorker2;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Button btnTenantAdd;
        private System.Windows.Forms.ComboBox TenantComboBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox drpUserName;
        private System.Windows.Forms.Button btnDestSrcBrowse;
        private System.Windows.Forms.Label lblUsernamedesc;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label lblUserName;
        private System.Windows.Forms.Label lblenterCred;
        private System.Windows.Forms.TextBox txtUrl;
        private System.Windows.Forms.Label lblUrl;
        private System.Windows.Forms.CheckBox ChkIncludeODFiles;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.RadioButton rdb90days;
        private System.Windows.Forms.RadioButton rdb60days;
        private System.Windows.Forms.RadioButton rdb30days;
        private System.Windows.Forms.RadioButton rdb14days;
        private System.Windows.Forms.RadioButton rdb7days;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.ListView lvwCustomize;
        private System.Windows.Forms.Panel panel12;
        private System.Windows.Forms.TextBox txtCustomization;
        private System.Windows.Forms.Label lblCustomReport;
        private System.Windows.Forms.Panel PnlChkSelectAll1;
        private System.Windows.Forms.CheckBox ChkSelectAll1;
        private System.Windows.Forms.ColumnHeader lstFields;
        private System.Windows.Forms.ComboBox drpAuthTypes;
        private System.Windows.Forms.Label lblAuthentication;
        private System.Windows.Forms.Panel pnlEmailreport;
        private System.Windows.Forms.RadioButton rbtnSendEmailtoOwner;
        private System.Windows.Forms.Button btnViewOwners;
        private System.Windows.Forms.RadioButton rbtnManualEmail;
        private System.Windows.Forms.Panel panelOwnerExport;
        private System.Windows.Forms.CheckBox chkownerCompress;
        private System.Windows.Forms.ComboBox cmbownerAttachment;
        private System.Windows.Forms.Label label18;



        /// <summary>
        /// The order of steps matters because later assignments override earlier ones. Defaults are
        /// set first, then the SMTP file values, then the start times, then profiles and tenant
        /// details, then the caller's site values, and finally the saved task in edit mode.
        /// </summary>
        private void ManagerScheduler_Load(object sender, EventArgs e)
        {
            SetCustomizeFieldsDiabled();
            txtCustomization.Text = " Column Customization";

            // Index 0 is only a starting value. The parent's index replaces it further down, and
            // in edit mode the saved authentication type replaces that in turn.
            drpAuthTypes.SelectedIndex = 0;

            // Button state depends on the tab position. On the last tab only Back and Finish are
            // enabled. On the first tab Finish and Back are disabled and Next keeps its designer
            // state. On any other tab Back and Next are enabled and Finish is disabled.
            // btnNext_Click repeats the same rule after each move.
            if ((tabScheduleWizard.SelectedIndex == this.tabScheduleWizard.TabCount - 1))
            {
                btnNext.Enabled = false;
                btnFinish.Enabled = true;
                btnBack.Enabled = true;
            }
            else if ((tabScheduleWizard.SelectedIndex == 0))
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
            #region Email settings
            // Any exception here is swallowed without logging, so a failed read leaves the From
            // and SMTP boxes as the designer left them. The port value is read but not placed in
            // any control.
            try
            {
                string fromDetails = "";
                string smtpServer = "";
                string smtpPort = "";
                if (Common.GetSMTPServerSettingsFromXML("", ref smtpServer, ref fromDetails, ref smtpPort))
                {
                    // When the settings report no sender, the From box is explicitly cleared
                    // rather than left with its designer text.
                    if (!string.IsNullOrEmpty(fromDetails))
                    {
                        txtFrom.Text = fromDetails;
                    }
                    else
                    {
                        txtFrom.Text = "";
                    }
                    txtSmtp.Text = smtpServer;
                }
            }
            catch (Exception) { }
            #endregion

            #region BannerText & Date Initialization
            BannerText(tabScheduleWizard.SelectedIndex);
            // The start time is pushed five minutes ahead, so opening the form at 10:00 proposes
            // 10:05. The same value is set again after LoadProfiles, which replaces anything
            // LoadProfiles may have put into this picker.
            dtpStartTime.Value = System.DateTime.Now.AddMinutes(5);
            DtpOnce.Value = System.DateTime.Now;

            #endregion

            // These three assignments need each combo box to hold at least one item; setting
            // SelectedIndex to 0 on an empty combo throws, and this part of Load has no handler
            // for it.
            cmbAttachmentFormat.SelectedIndex = 0;
            cmbownerAttachment.SelectedIndex = 0;

            drpScheduleType.SelectedIndex = 0;


            

            txtTaskName.Enabled = true;
       
            #region Load Existing Profiles
            LoadProfiles();
            #endregion
            dtpStartTime.Value = System.DateTime.Now.AddMinutes(5);
          


    
            // Tenant details load before the caller's URL, user name, password and authentication
            // index are applied, so those parent values win over anything this call fills in.
            GetTenantDetailsFromXml("");

            txtUrl.Text = parentUrl;
            drpUserName.Text = parentUsername;
            txtPassword.Text = parentPass;
            drpAuthTypes.SelectedIndex = parentAuthIndex;



            #region Edit Task
            // Restores the saved task, then locks the name box. The task name also selects which
            // schedule settings file EditTaskLoadProperties reads, so an edit keeps pointing at
            // the same task.
            if (isEditMode)
            {
                EditTaskLoadProperties(xmlDetails);
                txtTaskName.Enabled = false;
            }
            #endregion
        }

        /// <summary>
        /// Load Task Profile
        /// </summary>
        /// <param name="xmlDetails"></param>
        private void EditTaskLoadProperties(ManagerXmlDetails xmlDetails)
        {
            try
            {
                // Report selection comes first. Every later step sits in the same try block, so an
                // exception at any point skips all the steps after it, while controls already
                // filled keep their new values.
                SelectReport(xmlDetails);

                txtUrl.Text = xmlDetails.DestinationUrl;
                // Credentials are looked up by the saved user name and cast to NetworkCredential.
                // When the lookup returns null, the user and password boxes keep the parent values
                // set in Load.
                var credentials = (System.Net.NetworkCredential)new SPOnlineReporter.ProfileManager().GetNetworkCredential(xmlDetails.DestWndUserName);

                if (credentials != null)
                {
                    drpUserName.Text = credentials.UserName;
                    txtPassword.Text = credentials.Password;
                }

                TenantComboBox.Text = xmlDetails.TenantName;

                // The saved integer is used directly as a list position, so it must fall within
                // drpAuthTypes' item count or the assignment throws and the rest of the restore is
                // skipped.
                drpAuthTypes.SelectedIndex = xmlDetails.DestSpAuthenticationType;

                // This branch can only turn the box on; a false value leaves the check box in
                // whatever state it already had.
                if (xmlDetails.ODFilesChecked == true)
                {
                    ChkIncludeODFiles.Checked = true;
                }
                #region Export
                if (xmlDetails.ExportChecked == true)
                {

                    chkExport.Checked = true;
                    txtExportPath.Text = xmlDetails.ExportPath;

                }
                else
                {
                    chkExport.Checked = false;
                }

                #endregion

                #region email

                // When e-mail was not enabled for the task, none of these controls change, so the
                // From and SMTP boxes keep the values read from the SMTP settings in Load.
                if (xmlDetails.EmailChecked == true)
                {
                    chkEmail.Checked = true;
                    rbtnSendEmailtoOwner.Checked = xmlDetails.EmailtoOwnerChecked;
                    cmbownerAttachment.Text = xmlDetails.EmailOwnerAttachmentFormat;
                    chkownerCompress.Checked = xmlDetails.EmailOwnerCompressChecked;

                    rbtnManualEmail.Checked = xmlDetails.EmailtoManualChecked;
                    txtSmtp.Text = xmlDetails.SmtpServer;
                    txtFrom.Text = xmlDetails.EmailFrom;
                    txtTo.Text = xmlDetails.EmailTo;
                    txtSubject.Text = xmlDetails.EmailSubject;
                    cmbAttachmentFormat.Text = xmlDetails.EmailAttachmentFormat;
                    chkCompress.Checked = xmlDetails.EmailCompressChecked;
                    txtBodyCOntent.Text = xmlDetails.EmailBodyText;

                }
                #endregion

                #region Column customization

                // The saved columns are a comma-separated list, trimmed entry by entry. For
                // example, "Name, Size ,Owner" becomes Name, Size and Owner. Each list view item
                // is then checked only when its Text matches an entry exactly, with case counting.
                if (!string.IsNullOrEmpty(xmlDetails.strCustomFields1))
                {
                    List<string> lstSelectedFields = new List<string>();

                    foreach (string item in xmlDetails.strCustomFields1.Split(','))
                    {
                        string field = item.Trim();
                        var x = field.TrimStart();
                        var y = x.TrimEnd();
                        lstSelectedFields.Add(y);
                    }

                    int count = 0;
                    foreach (ListViewItem item in lvwCustomize.Items)
                    {
                        if (lstSelectedFields.Contains(item.Text))
                        {
                            item.Checked = true;
                            count++;
                        }
                        else
                        {
                            item.Checked = false;
                        }
                    }
                    // Select-all is ticked only when every item matched. With an empty list view,
                    // count and item count are both 0, so it is ticked. The handler is detached
                    // around each assignment so that setting Checked here does not raise
                    // ChkSelectAll1_CheckedChanged, then reattached.
                    if (lvwCustomize.Items.Count == count)
                    {
                        ChkSelectAll1.CheckedChanged -= new EventHandler(ChkSelectAll1_CheckedChanged);
                        ChkSelectAll1.Checked = true;                
                        ChkSelectAll1.CheckedChanged += new EventHandler(ChkSelectAll1_CheckedChanged);
                    }
                    else
                    {
                        ChkSelectAll1.CheckedChanged -= new EventHandler(ChkSelectAll1_CheckedChanged);
                        ChkSelectAll1.Checked = false;
                        ChkSelectAll1.CheckedChanged += new EventHandler(ChkSelectAll1_CheckedChanged);
                    }


                }

                if (!string.IsNullOrEmpty(xmlDetails.strCustomFields2))
                {
                    List<string> lstSelectedFields = new List<string>();

                    foreach (string item in xmlDetails.strCustomFields2.Split(','))
                    {
                        string field = item.Trim();
                        var x = field.TrimStart();
                        var y = x.TrimEnd();
                        lstSelectedFields.Add(y);
                    }
                }
                #endregion
                #region Load Schedule settings
                // Stays a default instance unless a schedule settings file is found further down.
                ScheduleTaskSettings scheduleTaskSettings = new ScheduleTaskSettings();
                txtDescription.Text = xmlDetails.Description;
                // The comparison ignores case, so "Overwrite" or "OVERWRITE" selects overwrite;
                // any other value, including an empty one, selects rename.
                if (xmlDetails.OverwriteConditions.ToString().ToLower() == "overwrite")
                {
                    rdbExportOverwrite.Checked = true;
                }
                else
                {
                    rdbExportRename.Checked = true;
                }
               

                string settingsfile = string.Empty;

                // The configuration folder sits under the common application data directory. It is
                // created when missing, so the settings.xml existence check that follows runs
                // against a folder that exists.
                string folder = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "Config");

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                string settingsFilepath = string.Format(@"{0}\settings.xml", folder);

                // Without settings.xml, the schedule file is expected at <common documents>\<suite
                // folder>\Task Settings\Office365Manager\<task name>\ScheduleDetails.xml.
                if (!System.IO.File.Exists(settingsFilepath))
                {
                     settingsfile = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings","Office365Manager", taskName, "ScheduleDetails");
                }
                else
                {
                    // Read settings here
                    XDocument document = XDocument.Load(settingsFilepath);


                    // Read Appdata folder

                    foreach (var element in document.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // Each AppdataFolder element overwrites the path, so the last element
                            // that has a Location child decides it. An element without Location
                            // throws when its Value is read; that error is logged and the loop
                            // continues with the previous path.
                            settingsfile = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", element.Element("Location").Value, "Task Settings", "Office365Manager", taskName, "ScheduleDetails");
                        }
                        catch (Exception Ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ManageConnector", "AppDataFolderRead", Ex.Message);
                        }
                    }




                }



                // The file check only decides whether to load. LoadScheduleSettings receives the
                // task name, not this path. When no file exists, the schedule controls keep the
                // defaults set in Load.
                if (System.IO.File.Exists(settingsfile))
                {
                    scheduleTaskSettings = new ScheduleTaskSettings().LoadScheduleSettings(taskName);
                    LoadScheduleProperties(scheduleTaskSettings);
                }
                #endregion
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "edittaskloadproperties", ex.Message);
            }
        }

        /// <summary>
        /// Load Schedule settings during edit Task
        /// </summary>
        /// <param name="scheduleDetails"></param>
        private void LoadScheduleProperties(ScheduleTaskSettings scheduleDetails)
        {
            try
            {
                // Only the first trigger is restored. An empty trigger list throws here, the error
                // is logged, and no schedule control changes.
                ScheduleTrigger settings = scheduleDetails.Triggers[0];

                string runType = GetScheduleTypeInString(settings.ScheduleRunType);

                // Both monthly run types map to the same "Monthly" entry. If the text is not in
                // the combo, IndexOf returns -1 and assigning -1 clears the selection.
                int index = drpScheduleType.Items.IndexOf(runType);


                drpScheduleType.SelectedIndex = index;

                // Every group is hidden first so that only the one chosen by the run type below
                // stays visible. AtLogon and AtStartup show none.
                grpScheduleInfoDaily.Visible = false;
                grpScheduleInfoWeekly.Visible = false;
                grpScheduleInfoMonthly.Visible = false;
                grpScheduleInfoOnce.Visible = false;
                grpScheduleInfoIdle.Visible = false;

                txtTaskName.Text = scheduleDetails.ScheduleTaskName;

                grpScheduleSettings.Enabled = true;
                dtpStartTime.Value = settings.StartDateTime;
                switch (settings.ScheduleRunType)
                {
                    case PelveraTaskScheduler.ScheduleTaskRunType.Daily:
                        grpScheduleInfoDaily.Visible = true;
                        grpScheduleInfoDaily.Dock = DockStyle.Fill;
                        grpScheduleInfoDaily.BringToFront();
                        // NumericUpDown throws when the value is outside its Minimum–Maximum
                        // range. The catch below logs it and skips the remaining steps.
                        UdDay.Value = settings.DaysInterval;

                      
                            break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Monthly:
                        grpScheduleInfoMonthly.Visible = true;
                        grpScheduleInfoMonthly.Dock = DockStyle.Fill;
                        grpScheduleInfoMonthly.BringToFront();
                        // Days of month are saved as text. "15" parses to 15, while text that is
                        // not a number throws a FormatException, which is caught and logged.
                        UDMonthDay.Value =decimal.Parse(settings.DaysOfMonth);     
                        // Months go into a field, not a control, in the " | "-separated form shown
                        // in the field's default.
                        _selectedMonths = settings.SelectedMonths;
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Monthly_DayofWeek:
                        grpScheduleInfoMonthly.Visible = true;
                        grpScheduleInfoMonthly.Dock = DockStyle.Fill;
                        grpScheduleInfoMonthly.BringToFront();
                        // The day-of-week monthly variant selects the "The" option and restores
                        // the week part and weekday by combo text. The plain Monthly case does not
                        // touch these options.
                        OptThe.Checked = true;
                        cboWeek.Text = settings.SelectedWeekParts;
                        cboday.Text = settings.SelectedWeekDays;

                        _selectedMonths = settings.SelectedMonths;
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Weekly:
                        // All seven days are cleared first so that days checked earlier on the
                        // form do not survive alongside the restored ones.
                        chkMonday.Checked = false;
                        chkTuesday.Checked = false;
                        chkWednessday.Checked = false;
                        chkThursday.Checked = false;
                        chkFriday.Checked = false;
                        chkSaturday.Checked = false;
                        chkSunday.Checked = false;
                        string[] selWeekDays = null;
                        // A limit of -1 returns every piece, so "MONDAY | FRIDAY" yields MONDAY
                        // and FRIDAY, which tick Monday and Friday. Matching is on exact
                        // upper-case names, and unknown pieces are ignored.
                        selWeekDays =Microsoft.VisualBasic.Strings.Split(settings.SelectedWeekDays, " | ",-1, Microsoft.VisualBasic.CompareMethod.Binary);
                        int i = 0;
                        for (i = 0; i <= selWeekDays.GetUpperBound(0); i++)
                        {
                            switch (selWeekDays[i].ToString())
                            {
                                case "MONDAY":
                                    chkMonday.Checked = true;
                                    break;
                                case "TUESDAY":
                                    chkTuesday.Checked = true;
                                    break;
                                case "WEDNESDAY":
                                    chkWednessday.Checked = true;
                                    break;
                                case "THURSDAY":
                                    chkThursday.Checked = true;
                                    break;
                                case "FRIDAY":
                                    chkFriday.Checked = true;
                                    break;
                                case "SATURDAY":
                                    chkSaturday.Checked = true;
                                    break;
                                case "SUNDAY":
                                    chkSunday.Checked = true;
                                    break;
                            }
                        }
                        grpScheduleInfoWeekly.Visible = true;
                        grpScheduleInfoWeekly.Dock = DockStyle.Fill;
                        grpScheduleInfoWeekly.BringToFront();
                        UDWeek.Value = settings.WeeksInterval;

                       
                            break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Once:
                        grpScheduleInfoOnce.Visible = true;
                        grpScheduleInfoOnce.Dock = DockStyle.Fill;
                        grpScheduleInfoOnce.BringToFront();
                        // The one-time picker receives the same stored start time that was already
                        // applied to the start-time picker above.
                        DtpOnce.Value = settings.StartDateTime;

                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.AtLogon:
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.AtStartup:
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.OnlyWhenIdle:
                        grpScheduleInfoIdle.Visible = true;
                        grpScheduleInfoIdle.Dock = DockStyle.Fill;
                        grpScheduleInfoIdle.BringToFront();
                        UDMin.Value = settings.IdleInterval;
                        break;
                    // Any other run type is shown as Daily, using the trigger's day interval.
                    default:
                        grpScheduleInfoDaily.Visible = true;
                        grpScheduleInfoDaily.Dock = DockStyle.Fill;
                        grpScheduleInfoDaily.BringToFront();
                        UdDay.Value = settings.DaysInterval;

                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadscheduleproperties", ex.Message);
            }
        }

        /// <summary>
        /// Returns the text of the drpScheduleType entry for a run type. Both monthly types give
        /// "Monthly", and an unlisted value gives an empty string, which makes the IndexOf lookup
        /// in LoadScheduleProperties return -1.
        /// </summary>
        string GetScheduleTypeInString(PelveraTaskScheduler.ScheduleTaskRunType scheduleTaskRunType)
        {
            string scheduleType = string.Empty;
            try
            {
                switch (scheduleTaskRunType)
                {
                    case PelveraTaskScheduler.ScheduleTaskRunType.Daily:
                        scheduleType = "Daily";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Weekly:
                        scheduleType = "Weekly";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Monthly:
                    case PelveraTaskScheduler.ScheduleTaskRunType.Monthly_DayofWeek:
                        scheduleType = "Monthly";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.Once:
                        scheduleType = "Once";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.AtStartup:
                        scheduleType = "At System startup";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.AtLogon:
                        scheduleType = "At Logon";
                        break;
                    case PelveraTaskScheduler.ScheduleTaskRunType.OnlyWhenIdle:
                        scheduleType = "When idle";
                        break;
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetScheduleTypeInString", ex.Message);
            }
            return scheduleType;
        }

        /// <summary>
        /// Finds the top-level node whose Name equals the saved category, then the child under it
        /// whose Name equals the saved report; at each level the first match is taken. Matching
        /// uses node Name, not the displayed Text. When either lookup finds nothing, the current
        /// selection is left unchanged.
        /// </summary>
        private void SelectReport(ManagerXmlDetails xmlDetails)
        {
            try
            {
                IEnumerable<TreeNode> categories = (from TreeNode category in treeScheduleReports.Nodes
                                                    where category.Name == xmlDetails.ReportCategory
                                                    select category);

                if (categories.ToList().Count > 0)
                {
                    IEnumerable<TreeNode> reports = (from TreeNode report in categories.ToList()[0].Nodes
                                                     where report.Name == xmlDetails.ReportName
                                                     select report);
                    if (reports.ToList().Count > 0)
                    {
                        // Select gives the tree focus, so the chosen report is shown as the active
                        // selection.
                        treeScheduleReports.SelectedNode = reports.ToList()[0];
                        treeScheduleReports.Select();
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "selectreport", ex.Message);
            }
        }
        /// <summary>
        /// Tab indexes 0 to 5 map in order to the report, OneDrive settings, user, date range,
        /// delivery and task settings pages. Any other index leaves both labels unchanged.
        /// </summary>
        private void BannerText(int tabIndex)
        {
            try
            {
                switch (tabIndex)
                {
                    case 0:
                        this.lblReportTitle.Text = "Report Selection";
                        this.lblReportDesc.Text = "Select a report to schedule";
                        break;
                    case 1:
                        this.lblReportTitle.Text = "Specify OneDrive Settings";
                        this.lblReportDesc.Text = "Specify the URL and credentials of a OneDive site to view the reports";
                        break;
                    case 2:
                        this.lblReportTitle.Text = "User Selection";
                        this.lblReportDesc.Text = "Select the desired users to generate the reports";
                        break;
                    case 3:
                        this.lblReportTitle.Text = "Date range selection";
                        this.lblReportDesc.Text = "Specify date range to determine the activity of the user";
                        break;
                    case 4:
                        this.lblReportTitle.Text = "Delivery Options";
                        this.lblReportDesc.Text = "Select the report delivery option. You can Export, or E-mail the report using the options given below.";
                        break;
                    case 5:
                        this.lblReportTitle.Text = "Task Settings";
                        this.lblReportDesc.Text = "Enter a name for the task and specify scheduler settings";
                        break;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "bannertext", ex.Message);
            }
        }
        /// <summary>
        /// Sets the user-selection banner only when Reports is 5; for any other value the labels
        /// stay as they are.
        /// </summary>
        private void LoadDialogText()
        {
            try
            {
                if (Reports == 5)
                {
                    this.lblReportTitle.Text = "User Selection";
                    this.lblReportDesc.Text = "Select the desired users to generate the reports";
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("loaddialogtext", "btnBack_Click", ex.Message);
            }
        }

        /// <summary>
        /// As an async void event handler, it runs on the UI thread and resumes there after the
        /// await. Two check boxes are hidden before validation. If fldsValidation returns false,
        /// the wizard stays on the current tab and only the button states below are refreshed.
        /// </summary>
        private async void btnNext_Click(System.Object sender, System.EventArgs e)
        {
            chkSelectAll.Visible = false;
            ChkIncludeODFiles.Visible = false;
            var result = await fldsValidation();
            if (result)
            {
                tabScheduleWizard.SelectedIndex = tabScheduleWizard.SelectedIndex + 1;
                this.BannerText(tabScheduleWizard.SelectedIndex);
            }
           
          
            

            // On the user-selection tab (index 2) the buttons keep their previous state. Every
            // other position uses the same rule as in Load. For example, passing validation from
            // the second-to-last tab reaches the last tab, which disables Next and enables Finish
            // and Back.
            if (tabScheduleWizard.SelectedIndex != 2)
            {
                if ((tabScheduleWizard.SelectedIndex == this.tabScheduleWizard.TabCount - 1))
                {
                    btnNext.Enabled = false;
                    btnFinish.Enabled = true;
                    btnBack.Enabled = true;
                }
                else if ((tabScheduleWizard.SelectedIndex == 0))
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
            }
            // The select-all box, hidden at the start of the click, is shown again only on the
            // user-selection tab. ChkIncludeODFiles is hidden on every click and is not shown
            // again anywhere in this method.
            if (tabScheduleWizard.SelectedIndex == 2)
            {
                chkSelectAll.Visible = true;
            }

        }
    }
}
