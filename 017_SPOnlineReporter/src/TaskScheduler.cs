/*
 * A wizard-style form for setting up or editing a scheduled SharePoint Online report task. The
 * constructor stores the site URL, credentials, task name and task type, then clears the shared
 * recipient collection. Tenant names are loaded from a server-settings XML file into cbTenant.
 * Connecting to the chosen tenant fills the site, team and group tree views. When an existing task
 * is edited, loadEditedTaskProperties gets the stored details through FillDetails and copies them
 * into the controls, using ScheduleReportType to pick which controls to fill. It also rebuilds the
 * static RecipientPickerDialog.UsersFromUI list from editReceientDetails, so that list must be
 * filled first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Linq;
using System.IO;
using System.Data;
using SPOnlineReporter.RecipientPickers;
using Pelvera.Office.Application.Logging;
using Microsoft.VisualBasic;
using System.Threading.Tasks;
using static MailSuite.Support.SPOnlineSupport;
using System.Collections;
using static MailSuite.Support.Common;

namespace SPOnlineReporter
{
    public partial class TaskScheduler : Form
    {
        #region controls
        private bool isConnected;
        private Microsoft.SharePoint.Client.ClientContext clientContext;
        private int index;
        public Dictionary<string, string> dicSiteSelection;
        private System.ComponentModel.IContainer components;
        private Panel pnlTop;
        private Panel pnlBottom;
        private Panel pnlMain;
        private Label lblTitle;
        private Label lblSubTitle;
        private Button btnBack;
        private Button btnNext;
        private Button btnFinish;
        private Button btnCancel;
        private HeaderBanner headerBanner;
        private TabPage tabPageGeneral;
        private TabPage tabPageSettings;
        private Panel pnlSettings;
        private Label lblReportType;
        private ComboBox cmbReportType;
        private Label lblReport;
        private ComboBox cmbReport;
        private Button btnBrowse;
        private Label lblFolderPath;
        private TextBox txtFolderPath;
        private Label lblTaskNameInfo;
        private Label lblTaskName;
        private Label lblDescriptionInfo;
        private TextBox txtTaskName;
        private Label lblDescription;
        private Panel pnlGeneral;
        private ImageList imageList1;
        private TabPage tabPageSchedule;
        private TabPage tabPageDescription;
        private TextBox txtdescrip;
        private Label lblDescrip;
        private GroupBox grpOptions;
        private Panel pnlOptions;
        internal GroupBox grpRecentDays;
        internal NumericUpDown nmRecentDays;
        internal Label lblRecentDays;
        internal Label lblDays;
        internal GroupBox grpStartDate;
        internal Label lblStartDate;
        internal DateTimePicker dtpStartDate;
        internal GroupBox grpRecurrence;
        internal NumericUpDown nmRecurEvery;
        internal CheckBox chkSunday;
        internal CheckBox chkMonday;
        internal CheckBox chkTuesday;
        internal CheckBox chkWednesday;
        internal CheckBox chkThursday;
        internal CheckBox chkFriday;
        internal CheckBox chkSaturday;
        internal Label lblRecurEvery;
        internal Label lblWeeksOn;
        internal GroupBox grpRecipients;
        internal Button btnSelectRecipients;
        internal RadioButton rdoAllRecipients;
        internal RadioButton rdoSelectedRecipients;
        internal ComboBox cmbSchedule;
        internal Label lblSchedule;
        internal Label lblTopCount;
        internal NumericUpDown nmTopCount;
        internal ComboBox cmbDateRange;
        internal GroupBox grpMonthly;
        internal NumericUpDown nmDayOfMonth;
        internal Label lblDay;
        internal Label lblOfEveryMonth;
        private DateTimePicker dtpStartTime;
        private Label lblStartTime;
        private ComboBox cmbFrequency;
        private Label lblFrequency;
        private TextBox txtScheduleSummary;
        private Label lblScheduleSummary;
        private Panel pnlSchedule;
        private Panel pnlHeader;
        private PictureBox picHeader;
        private ErrorProvider errorProvider1;
        private TabControl tabControl1;
        private TabPage tabPageExport;
        private Button btnBrowseExportpath;
        private TextBox txtpath;
        private Label lblExportPath;
        private CheckBox chkExportOPath;
        private TabPage tabPageMail;
        private Panel pnlMail;
        private Panel pnlMailServer;
        private ComboBox cmbSecurity;
        private Button btnTestMail;
        private Label lblSecurity;
        private TextBox txtPort;
        private Label lblPort;
        private Label lblAuthentication;
        private ComboBox cmbAuthentication;
        private Label lblSmtpServer;
        private TextBox txtSmtpServer;
        private Label lblTo;
        private Button btnTo;
        private ComboBox cmbMailFormat;
        private Label lblMailFormat;
        private TextBox txtTo;
        private Label lblFrom;
        private ComboBox cmbFrom;
        private Label lblSubject;
        private Panel pnlAttachType;
        private RadioButton rdoAttachment;
        private RadioButton rdoInline;
        private Panel pnlMailOption;
        private RadioButton rdoSendAlways;
        private RadioButton rdoSendOnData;
        private Label lblSendOption;
        private Label lblAttachOption;
        private CheckBox chkSendMail;
        private TabPage tabPageCredentials;
        private Panel pnlCredentials;
        private TextBox txtSubject;
        private Label lblSubjectText;
        private CheckBox chkSsl;
        private ComboBox cmbPriority;
        private Label lblPriority;
        private TextBox txtMailUser;
        private Label lblMailUser;
        private TextBox txtMailPassword;
        private Label lblMailPassword;
        private TextBox txtRunAsUser;
        private Label lblRunAsUser;
        private TextBox txtRunAsPassword;
        private Label lblRunAsPassword;
        private CheckBox chkRunAs;
        private Button btnConnectTenant;
        private ComboBox cbTenant;
        private Label lblTenant;
        private ContextMenuStrip contextMenuStrip1;
        private Panel pnlOverwrite;
        private RadioButton rdoAppend;
        private RadioButton rdoOverwrite;
        private Label lblOverwrite;
        private Label lblOutput;
        private TabPage tabPageScope;
        private TabPage tabPageOthers;
        private TabPage tabPageSpecific;
        private Panel pnlOthers;
        private Label lblRecentDaysInfo;
        private ComboBox cmbTRecentDays;
        private Label lblTRecentDays;
        private Panel pnlOthersUsers;
        private Label lblOthersUsers;
        private Panel pnlOthersUserType;
        private Button btnSelectUsers;
        private RadioButton radGroupUsers;
        private RadioButton radAllUsers;
        private Label lblOthersInfo;
        private Panel pnlSpecific;
        private Label lblSpecificUsers;
        private Panel pnlSpecificUserType;
        private Button btnSelectSites;
        private RadioButton radSchedGroupSites;
        private RadioButton radAllOrgUsers;
        private Panel pnlSpecificDateRange;
        private ComboBox cmbScheduledDateRange;
        private Label lblScheduledDateRange;
        private Label lblSchedStartDate;
        private DateTimePicker dtpSchedStartDate;
        private Label lblSchedEndDate;
        private DateTimePicker dtpSchedEndDate;
        private CheckedListBox clbSpecificReports;
        private Label lblSpecificReports;
        private Panel pnlTopAccounts;
        private Label lblTopAccounts;
        private NumericUpDown nmTopAccounts;
        private Label lblTopReports;
        private Panel pnlTopDateRange;
        private ComboBox cmbScheduleTopDateRange;
        private Label lblTopDateRange;
        private Label lblSchedTopStartDate;
        private DateTimePicker dtpSchedTopStartDate;
        private Label lblSchedTopEndDate;
        private DateTimePicker dtpSchedTopEndDate;
        private CheckedListBox clbTopReports;
        private TabPage tabPageTop;
        private Label lblTopInfo;
        private Label lblScope;
        private ComboBox cmbScope;
        private Label lblCategory;
        private ComboBox cmbCategory;
        private Label lblSites;
        private Panel pnlSites;
        private TreeView tnvDirectory;
        private Panel pnlTeams;
        private Panel pnlSelection;
        private CheckBox chkSelectAll;
        private Label lblSelectedSites;
        private ListView lvSelectedSites;
        private ColumnHeader colSiteUrl;
        private TextBox txtSearch;
        private Panel pnlSiteOption;
        private RadioButton rdoAllSites;
        private Button btnAddSites;
        private RadioButton rdoSelectedSites;
        private Panel pnlSubSites;
        private CheckBox chkIncludeSubSites;
        private ComboBox cmbSiteLevel;
        private Label lblSiteLevel;
        #endregion

        #region private members
        /// <summary>
        /// Source name passed to the error log by the constructor and by several catch blocks, so
        /// their entries can be told apart from entries logged under other names.
        /// </summary>
        string sModuleName = "SPOnlineReporter_TaskScheduler";
        private string currentYear = string.Empty;

        /// <summary>
        /// Both dates start at the moment the form is built, not at midnight, because DateTime.Now
        /// includes the time of day.
        /// </summary>
        public Nullable<DateTime> fromDate = DateTime.Now;
        public Nullable<DateTime> endDate = DateTime.Now;

        private string constr = string.Empty;
        private DataTable dataTable1 = new DataTable();

        private bool isDefault = true;

        /// <summary>
        /// Upper-case month names joined by " | ", so splitting on that separator gives twelve
        /// entries in calendar order.
        /// </summary>
        private string allMonth = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";

        /// <summary>
        /// These three hold the constructor's url, userName and password arguments for later use by
        /// the form.
        /// </summary>
        private string sSitesPath = string.Empty;
        private string sUserName = string.Empty;
        string sPassword = string.Empty;

        public List<SelectedCategories> editSelectedEvents = new List<SelectedCategories>();
        /// <summary>
        /// Read by loadEditedTaskProperties when a stored task targets selected users or sites; its
        /// smtpAddress values are copied into RecipientPickerDialog.UsersFromUI, so it must be
        /// filled before that method runs.
        /// </summary>
        public List<RecipientDetails> editReceientDetails = new List<RecipientDetails>();
        List<SelectedCategories> Events = new List<SelectedCategories>();
        List<RecipientDetails> Reciepents = new List<RecipientDetails>();
        /// <summary>
        /// Starts as "SP" but the constructor always replaces it with the tasktype argument, even
        /// when that argument is null.
        /// </summary>
        string ModuleName = "SP";
        #endregion

        #region public members
        public string strCheckSelection = string.Empty;
        public TaskXmlDetails taskDetails { get; set; }
        string sPersonalCollection = string.Empty;
        string sOdburl = string.Empty;
        public List<string> lstCustomFieldsTable1 = new List<string>();
        public bool isEditMode { get; set; }
        /// <summary>
        /// Name of the stored task being edited; FillDetails uses it to build the task folder and
        /// file name, and loadEditedTaskProperties builds its folder path from it.
        /// </summary>
        public string editName { get; set; }
        public string reportScope { get; set; }
        #endregion
        /// <summary>
        /// InitializeComponent has to run first because every later step reads or sets controls it
        /// creates.
        /// </summary>
        public TaskScheduler(string url, string userName, string password, int index, bool EditMode, string editTaskName, string tasktype)
        {
            InitializeComponent();
            isEditMode = EditMode;
            try
            {
                // Caches the second and third tab pages by position; if the tab control has fewer
                // pages, the exception is swallowed silently and the tenant text is not set
                // either.
                sitePage = tabControl1.TabPages[1];
                scopePage = tabControl1.TabPages[2];
                cbTenant.Text = MailSuite.Support.Valuestore.SPTenantName;
            }
            catch
            {
                
            }           
            // These assignments sit outside the try blocks, so they always run even if the control
            // setup above failed.
            editName = editTaskName;
            sSitesPath = url;
            ModuleName = tasktype;
            sUserName = userName;
            sPassword = password;
            this.index = index;
            try
            {
                // Selecting index 0 keeps each date-range combo from starting blank; an empty
                // Items list throws, and the exception is logged so the rest of construction still
                // completes.
                cmbTRecentDays.SelectedIndex = 0;
                cmbScheduledDateRange.SelectedIndex = 0;
                cmbScheduleTopDateRange.SelectedIndex = 0;
                // The recipient collection is static and shared, so clearing it keeps recipients
                // picked in an earlier dialog out of this task; the null check skips clearing when
                // no collection exists yet.
                if(MailSuite.Support.Valuestore.RecipientCollection!=null)
                {
                    MailSuite.Support.Valuestore.RecipientCollection.Clear();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(sModuleName, "TaskScheduler", ex.Message);
            }
        }
        /// <summary>
        /// Returns true only when the file exists and its tblExchServerSettings table has at least
        /// one row. In every other case, including a thrown exception, it returns false, and the
        /// combo may be left with only the placeholder entry or no entries at all.
        /// </summary>
        private bool GetTenantDetailsFromXml(string Filepath)
        {
            bool isXmlReadSuccess = false;
            try
            {
                string serverurl = string.Empty;
                DataSet ds = new DataSet();
                // This locally built table is replaced at the ReadXml step by the table from the
                // file, so its columns only matter when the file is missing.
                DataTable dt = new DataTable("tblExchServerSettings");
                DataColumn datacolumn = new DataColumn("TenantName");
                dt.Columns.Add(datacolumn);
                datacolumn = new DataColumn("UserName");
                dt.Columns.Add(datacolumn);
                datacolumn = new DataColumn("URL");
                dt.Columns.Add(datacolumn);
                // The combo is cleared before the file is checked, so a missing file leaves it
                // empty rather than holding stale tenants.
                cbTenant.Items.Clear();
                if (string.IsNullOrEmpty(Filepath))
                {
                    // A null or empty path falls back to ServerSettings.XML in the application
                    // folder.
                    Filepath = MailSuite.Support.Common.ApplicationPath(@"ServerSettings.XML");
                }
                if (File.Exists(Filepath))
                {
                    ds.ReadXml(Filepath);
                    dt = ds.Tables["tblExchServerSettings"];
                    // The placeholder always sits at index 0, which is why btnConnectTenant_Click
                    // rejects any SelectedIndex below 1. For example, a file with rows A and B
                    // yields the items placeholder, A, B, with index 0 selected.
                    cbTenant.Items.Add("<---Select a tenant name--->");
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        foreach (DataRow dtrow in dt.Rows)
                        {                            
                            serverurl = string.Empty;
                            // Only TenantName is used. A DBNull value becomes an empty item, and a
                            // table without that column throws, which is logged and makes the
                            // method return false.
                            cbTenant.Items.Add(string.Format("{0}", dtrow["TenantName"].ToString()));
                        }
                        if (cbTenant.Items.Count > 0)
                        {
                            cbTenant.SelectedIndex = 0;
                        }
                        isXmlReadSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("SPLogin", "GetTenantDetailsFromXml", ex.Message);
                isXmlReadSuccess = false;
            }
            return isXmlReadSuccess;
        }

        private async void branchInNodeTaskScheduling_Click(object sender, EventArgs e)
        {
            try
            {
                // If no item is selected, SelectedItem is null and ToString throws; the catch logs
                // it and the teams tree is left unchanged.
                MailSuite.Support.SPOnlineSupport.GetteamsCollectionFromTenant(tvTeams,  cbTenant.SelectedItem.ToString());
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(sModuleName, "branchInNodeTaskScheduling_Click", ex.Message);
            }
        }

        /// <summary>
        /// Returns a Task rather than void, so a caller can await it.
        /// </summary>
        private async Task btnConnectTenant_Click()
        {
            try
            {
                // The check below 1 covers both the placeholder at index 0 and no selection at all
                // (-1).
                if (cbTenant.SelectedIndex < 1)
                {
                    MessageBox.Show("Please select a tenant to proceed connection.", ApplicationData.Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                string removeClientContext = MailSuite.Support.Common.removesite;
                    // The connection uses the combo's Text, while the tree loaders below use
                    // SelectedItem. The three trees are filled in order: sites, then teams, then
                    // groups. The shared loadframe flag is set only after all three calls return
                    // without throwing.
                    if (OpenConnection(removeClientContext, cbTenant.Text))
                    {
                        MailSuite.Support.SPOnlineSupport.getTreeViewSitesCollection(tnvDirectory, cbTenant.SelectedItem.ToString(), MailSuite.Support.Common.removesite);
                        MailSuite.Support.SPOnlineSupport.GetteamsCollectionFromTenant(tvTeams, cbTenant.SelectedItem.ToString());
                        MailSuite.Support.GroupOnlineSupport.GetGroupsCollectionFromTenant(tvGroups, cbTenant.SelectedItem.ToString());
                        MailSuite.Support.Common.loadframe = true;
                    }
                
                
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(sModuleName, "btnConnectTenant_Click", ex.Message);
            }
        }

        #region task values
        /// <summary>
        /// Order matters: details are read and the report is selected first, then export,
        /// description, overwrite and type-specific controls are filled. The config folder is
        /// checked last, and LoadFromXmlNew runs at the end. Any exception jumps to the outer catch
        /// and skips every later step, including LoadFromXmlNew.
        /// </summary>
        private void loadEditedTaskProperties()
        {
            try
            {

                xmlDetails = FillDetails(editName);
                SelectReport(xmlDetails);

                // The export path is copied only when export was checked; otherwise the checkbox
                // is cleared and the text box keeps whatever it already held.
                if (xmlDetails.ExportChecked == true)
                {
                    txtpath.Text = xmlDetails.ExportPath;
                }
                else
                    chkExportOPath.Checked = false;
                txtdescrip.Text = xmlDetails.Description;
                // The comparison is null-safe and case-insensitive, so "Overwrite" or "OVERWRITE"
                // select Overwrite, while null or any other value selects Append.
                if (xmlDetails.OverwriteConditions != null && xmlDetails.OverwriteConditions.ToLower() == "overwrite")
                    rdoOverwrite.Checked = true;
                else
                    rdoAppend.Checked = true;
                // The type names are compared case-sensitively, so a value such as "Top", or any
                // unknown type, leaves all three groups of type-specific controls at their
                // constructor defaults.
                if (xmlDetails.ScheduleReportType == "others")
                {
                    // Setting Text on the combo selects a matching item if one exists; otherwise
                    // only the displayed text changes.
                    cmbTRecentDays.Text = xmlDetails.OtherReportsRecentDays.ToString();
                    if (xmlDetails.OtherReportsUserType == "all")
                        radAllUsers.Checked = true;
                    else
                    {
                        radGroupUsers.Checked = true;
                        // The shared picker list is cleared and then refilled, so it holds exactly
                        // the stored addresses in stored order, including any duplicates.
                        RecipientPickerDialog.UsersFromUI.Clear();
                        foreach (RecipientDetails objRecpDetails in editReceientDetails)
                        {
                            RecipientPickerDialog.UsersFromUI.Add(objRecpDetails.smtpAddress);
                        }
                    }
                }
                else if (xmlDetails.ScheduleReportType == "specific")
                {
                    cmbScheduledDateRange.Text = xmlDetails.SpecificReportsDateRangeOption;
                    // A DateTimePicker throws when Value falls outside its MinDate to MaxDate
                    // range; that would abort the rest of this method through the outer catch.
                    dtpSchedStartDate.Value = xmlDetails.SpecificReportsStartDate;
                    dtpSchedEndDate.Value = xmlDetails.SpecificReportsEndDate;
                    if (xmlDetails.SpecificReportsUserType == "all")
                        radAllOrgUsers.Checked = true;
                    else
                    {
                        radSchedGroupSites.Checked = true;
                        RecipientPickerDialog.UsersFromUI.Clear();
                        foreach (RecipientDetails objRecpDetails in editReceientDetails)
                        {
                            RecipientPickerDialog.UsersFromUI.Add(objRecpDetails.smtpAddress);
                        }
                    }
                }
                else if (xmlDetails.ScheduleReportType == "top")
                {
                    cmbScheduleTopDateRange.Text = xmlDetails.TopReportsDateRangeOption;
                    dtpSchedTopStartDate.Value = xmlDetails.TopReportsStartDate;
                    dtpSchedTopEndDate.Value = xmlDetails.TopReportsEndDate;
                    // The stored count is cast to decimal. NumericUpDown throws if the value lies
                    // outside its Minimum to Maximum range, with the same aborting effect as an
                    // out-of-range date.
                    nmTopAccounts.Value = (decimal)xmlDetails.TopReportsTopUsers;
                }

                string sFolparameter = string.Empty;

                // The config folder under CommonApplicationData is created here if missing, so the
                // settings.xml check below runs against an existing directory.
                sFolparameter = "" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + @"Pelvera" + @"\" + "Pelvera Office 365 Management Suite" + @"\" + "6x" + @"\" + "Config";
                if (!Directory.Exists(sFolparameter))
                {
                    Directory.CreateDirectory(sFolparameter);
                }
                string tasksetpath = string.Format(@"{0}\settings.xml", sFolparameter);
                // With no settings.xml, the task path is built under the common Documents folder.
                // Otherwise one path is built for each AppdataFolder element's Location.
                if (!File.Exists(tasksetpath))
                {
                    string name = String.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", editName, "ScheduleDetails");
                }
                else
                {
                    XDocument xmlDoc = XDocument.Load(tasksetpath);
                    IEnumerable<XElement> xvar = xmlDoc.Descendants("AppdataFolder");

                    foreach (XElement y in xvar)
                    {
                        try
                        {
                            // An AppdataFolder element without a Location child throws a
                            // NullReferenceException here; it is logged and the loop moves on to
                            // the next element.
                            string name = String.Format(@"{0}\{1}\{2}\{3}\{4}.xml", y.Element("Location").Value, "Task Settings", "SPOnlineReporter", editName, "ScheduleDetails");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                LoadFromXmlNew();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "edittaskloadproperties", ex.Message);
            }
        }

        /// <summary>
        /// Starts from a new empty TaskXmlDetails, so if an exception occurs before GetXMLDetails
        /// returns, the caller gets that default instance instead of an exception.
        /// </summary>
        public TaskXmlDetails FillDetails(string selectedNodeText)
        {
            TaskXmlDetails details = new TaskXmlDetails();
            string methodName = "FillDetails";
            try
            {
                string value = string.Empty;
                string pathfolder = "" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + @"Pelvera" + @"\" + "Pelvera Office 365 Management Suite" + @"\" + "6x" + @"\" + "Config";


                // Creates the config folder when absent, so a first run does not fail before
                // settings.xml is even checked.
                if (!Directory.Exists(pathfolder))
                {
                    Directory.CreateDirectory(pathfolder);
                }

                string tasksetpath = string.Format(@"{0}\settings.xml", pathfolder);

                if (!File.Exists(tasksetpath))
                {
                    // The node text is used as both folder and file name. For example, "Weekly"
                    // gives ...\Task Settings\SPOnlineReporter\Weekly\Weekly.xml.
                    string isTasktype = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "SPOnlineReporter", selectedNodeText, selectedNodeText, ".xml");
                }
                else
                {

                    XDocument xmlDoc = XDocument.Load(tasksetpath);
                    IEnumerable<XElement> xvar = xmlDoc.Descendants("AppdataFolder");

                    // Each AppdataFolder element is handled on its own, so one malformed element
                    // is logged without stopping the others.
                    foreach (XElement y in xvar)
                    {
                        try
                        {
                            string isTasktype = string.Format(@"{0}\{1}\{2}\{3}\{4}{5}", y.Element("Location").Value, "Task Settings", "SPOnlineReporter", selectedNodeText, selectedNodeText, ".xml");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(sModuleName, methodName, ex.Message);
                        }
                    }
                }
                // GetXMLDetails receives the config folder, the settings.xml path and the task
                // name, and its result becomes the return value.
                details = GetXMLDetails(pathfolder, tasksetpath, selectedNodeText);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConnectorParent", "FillDetails()", ex.Message);
            }
            return details;
        }
        #endregion

    }
}
