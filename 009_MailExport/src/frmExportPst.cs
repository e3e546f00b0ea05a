/*
 * A wizard form collects which mailboxes to export to PST files, what content and folders to
 * export, and how the export task is scheduled. Next and Back move through the tab pages by index,
 * and fldsValidation checks the page being left before Next advances. Tenant recipients are
 * fetched into adusers at most once while that list is non-empty. That list is shared by the
 * recipient list view, the CSV matching grid and the Outlook profile matching. Choosing all
 * mailboxes skips the CSV list page in both directions, and the schedule page shows one option
 * panel per schedule type.
 */
namespace MailExport
{
    #region Namespaces

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SQLite;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Linq;
    using System.Net.Security;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows.Forms;

    using MailArchiver;

    using Microsoft.Exchange.WebServices.Data;

    using Microsoft.VisualBasic;

    using Outlook = Microsoft.Office.Interop.Outlook;

    using MailSuite.Support;

    using Pelvera.Office.Application;
    using Pelvera.Office.Application.UI;
    using Pelvera.Office.Application.Logging;
    using SPOnlineReporter;
    #endregion

    /// <summary>
    /// Provides the wizard for exporting mailboxes to PST files
    /// </summary>
    public partial class frmExportPst : Form
    {
        #region Updater

        public UpdateCallback ProcssUpdater;

        #endregion


        #region Controls

        private System.Windows.Forms.Panel pnlHeader;
        private System.Windows.Forms.Panel pnlFooter;
        private System.Windows.Forms.Panel pnlBanner;
        private System.Windows.Forms.Panel pnlBody;
        /// <summary>
        /// Page indexes used throughout the form, as set by BannerText: 0 Getting Started, 1
        /// Mailbox Selection, 2 CSV mailbox list, 3 Export Settings, 4 Task settings.
        /// </summary>
        private WizardTabControl TabControlWizard1;
        private System.Windows.Forms.TabPage tabGettingStarted;
        private System.Windows.Forms.TabPage tabMailboxSelection;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Label lblSubTitle;
        private System.Windows.Forms.Label lblTiTle;
        private System.Windows.Forms.PictureBox picBanner;
        private System.Windows.Forms.Label lblMailboxSelection;
        private System.Windows.Forms.RadioButton rdoRecipients;
        private System.Windows.Forms.RadioButton radOnlineSelected;
        private System.Windows.Forms.Panel pnlRecipients;
        private System.Windows.Forms.Panel pnlRecipientList;
        private System.Windows.Forms.ListView lvRecipients;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colEmail;
        private System.Windows.Forms.Panel pnlRecipientButtons;
        private System.Windows.Forms.Button btnRecAdd;
        private System.Windows.Forms.Button btnRecRemove;
        private System.Windows.Forms.TabPage tabTaskSettings;
        private System.Windows.Forms.GroupBox grpRunMode;
        private System.Windows.Forms.RadioButton rdoRunNow;
        private System.Windows.Forms.RadioButton rdoSchedule;
        private System.Windows.Forms.GroupBox panelSchedular;
        private System.Windows.Forms.Panel pnlScheduleOptions;
        internal System.Windows.Forms.GroupBox panelChoose;
        internal System.Windows.Forms.NumericUpDown nudNumberOfHours;
        internal System.Windows.Forms.Label lblIdleHours;
        internal System.Windows.Forms.Label lblIdleHoursText;
        internal System.Windows.Forms.GroupBox panelCustom;
        internal System.Windows.Forms.Label lblRunOnce;
        internal System.Windows.Forms.DateTimePicker dtpWhenToRun;
        internal System.Windows.Forms.GroupBox panelWeek;
        internal System.Windows.Forms.NumericUpDown nudNumberOfMins;
        internal System.Windows.Forms.CheckBox chkSunday;
        internal System.Windows.Forms.CheckBox chkMonday;
        internal System.Windows.Forms.CheckBox chkTuesday;
        internal System.Windows.Forms.CheckBox chkWednesday;
        internal System.Windows.Forms.CheckBox chkThursday;
        internal System.Windows.Forms.CheckBox chkFriday;
        internal System.Windows.Forms.CheckBox chkSaturday;
        internal System.Windows.Forms.Label lblWeeks;
        internal System.Windows.Forms.Label lblRecurWeeks;
        internal System.Windows.Forms.GroupBox panelMonth;
        internal System.Windows.Forms.Button cmdMonths;
        internal System.Windows.Forms.RadioButton radMinutes;
        internal System.Windows.Forms.RadioButton radDays;
        internal System.Windows.Forms.ComboBox cmbDays;
        internal System.Windows.Forms.Label lblMonthDay;
        internal System.Windows.Forms.Label lblMonths;
        internal System.Windows.Forms.NumericUpDown nudMins;
        internal System.Windows.Forms.ComboBox cmbDays_Spction;
        internal System.Windows.Forms.GroupBox panelDays;
        internal System.Windows.Forms.NumericUpDown nudCPUDuration;
        internal System.Windows.Forms.Label lblEveryDays;
        internal System.Windows.Forms.Label lblDays;
        private System.Windows.Forms.DateTimePicker dtpWhenToRun_Copy;
        private System.Windows.Forms.Label lblStartTime;
        private System.Windows.Forms.ComboBox cmbScheduleType;
        private System.Windows.Forms.Label lblScheduleType;
        private System.Windows.Forms.TextBox txtTaskName;
        private System.Windows.Forms.Label lblTaskName;
        private System.Windows.Forms.Timer tmrWizard;
        private System.Windows.Forms.ComboBox cmbOutProfile;
        private System.Windows.Forms.Label lblOutProfile;
        private System.Windows.Forms.ColumnHeader colType;
        private System.Windows.Forms.TabPage tabExportSettings;
        private System.Windows.Forms.Label lblIntro1;
        private System.Windows.Forms.Label lblIntro2;
        private System.Windows.Forms.Label lblIntro3;
        private System.Windows.Forms.Label lblIntro4;
        private System.Windows.Forms.Label lblIntro5;
        private System.Windows.Forms.Label lblIntro6;
        private System.Windows.Forms.Panel pnlIntro;
        private System.ComponentModel.BackgroundWorker bgwLoad;
        private System.Windows.Forms.ListView lvFolders;
        private System.Windows.Forms.ColumnHeader colFolderName;
        private System.Windows.Forms.ColumnHeader colFolderPath;
        private System.Windows.Forms.Label lblFolders;
        private System.Windows.Forms.Label lblExportContents;
        private System.Windows.Forms.Label lblExportOptions;
        private System.Windows.Forms.Panel pnlFolderOptions;
        private System.Windows.Forms.Label lblFolderSelection;
        private System.Windows.Forms.Panel pnlFolderSelection;
        private System.Windows.Forms.RadioButton rdoAllFolders;
        private System.Windows.Forms.RadioButton rdoSelectedFolders;
        private System.Windows.Forms.RadioButton rdoExcludeFolders;
        private System.Windows.Forms.Label lblLogFolder;
        private System.Windows.Forms.Button btnLogFolderPath;
        private System.Windows.Forms.TextBox txtLogFolderPath;
        private System.Windows.Forms.Label lblLogFolderPath;
        private System.Windows.Forms.CheckBox chkIncludeSubfolders;
        private System.Windows.Forms.Panel pnlContents;
        private System.Windows.Forms.CheckBox chkCheckCalendar;
        private System.Windows.Forms.CheckBox chkCheckContacts;
        private System.Windows.Forms.CheckBox chkCheckMail;
        private System.Windows.Forms.Label lblContents;
        private System.Windows.Forms.Panel pnlFolderTabs;
        private System.Windows.Forms.TabControl tabFolders;
        private System.Windows.Forms.TabPage tabMailboxFolders;
        private System.Windows.Forms.TabPage tabPublicFolders;
        private System.Windows.Forms.TreeView tvMailboxFolders;
        private System.Windows.Forms.TreeView tvPublicFolders;
        private System.Windows.Forms.Label lblFolderHint;
        private System.Windows.Forms.Label lblSourceType;
        private System.Windows.Forms.Panel pnlSourceType;
        private System.Windows.Forms.RadioButton rdoOnPremise;
        private System.Windows.Forms.RadioButton rdoOnline;
        private System.Windows.Forms.Label lblMailFoldersList;
        private System.Windows.Forms.ProgressBar prbList;
        private System.ComponentModel.BackgroundWorker bgwHierarchy;
        private System.Windows.Forms.ComboBox cmbExchProfile;
        private System.Windows.Forms.Panel pnlTarget;
        private System.Windows.Forms.RadioButton radOffice365;
        private System.Windows.Forms.RadioButton radExchange;
        private System.Windows.Forms.Label lblTarget;
        private System.Windows.Forms.Label lblTargetHint;
        private System.Windows.Forms.CheckBox chkCreateSeparatePst;
        private System.Windows.Forms.RadioButton rdoAllmailboxes;
        private System.Windows.Forms.Panel pnlMailboxSource;
        private System.Windows.Forms.Panel pnlCsvImport;
        private System.Windows.Forms.OpenFileDialog ofdCsvFile;
        private System.Windows.Forms.Label lblCsvFile;
        private System.Windows.Forms.Button btnBrowseCsv;
        private System.Windows.Forms.TextBox txtCSVFileToImport;
        private System.Windows.Forms.RadioButton rdoImportCsv;
        private System.Windows.Forms.TabPage tabMailboxList;
        private System.Windows.Forms.Label lblContentList;
        private System.Windows.Forms.Panel pnlMailboxList;
        private System.Windows.Forms.Panel pnlGrid;
        private System.Windows.Forms.DataGridView dgvNamesEmails;
        private System.Windows.Forms.LinkLabel lnkHelp;

        #endregion


        #region Variables

        private bool isEditMode { get; set; }
        public string logFolder { get; set; }
        /// <summary>
        /// Receives the constructor's taskName argument.
        /// </summary>
        public string editTaskName { get; set; }

        /// <summary>
        /// These credentials are passed to RecipientPicker and to EnumerateOnlineRecipients; the
        /// password is copied character by character into a new SecureString before each
        /// enumeration.
        /// </summary>
        public string onlineUsername = string.Empty;
        public string onlinePassword = string.Empty;

        /// <summary>
        /// A new updater is created each time the Export Settings page passes validation, and its
        /// ProcessStart event is wired to ProcessStatus_ProcessStart.
        /// </summary>
        ProcessStatusUpdater updater;

        /// <summary>
        /// Used as the source name for most of this form's log entries; some methods pass their own
        /// literal source names instead.
        /// </summary>
        string exportConversationName = "MailExport_frmExportPst";


        bool eventHandled = false;

        List<RecipientDetails> lstRecipientDetails = new List<RecipientDetails>();

        bool isNextClicked = false;
        /// <summary>
        /// Set by LoadOutlookUsers when creating the Outlook application raises a COMException;
        /// btnNext_Click clears it before validating and advances only while it stays false.
        /// </summary>
        bool isOutlookAbsent = false;

        ExchangeService _service = new ExchangeService();
        Dictionary<string, string> dicConstantID = new Dictionary<string, string>();
        MailArchiver.XmlDetails xmlDetails = new MailArchiver.XmlDetails();

        /// <summary>
        /// Cache of tenant recipients. An empty list is read as not yet fetched, so LoadAllUsers,
        /// getProfileDetails and fldsValidation enumerate the tenant only when the list is empty.
        /// </summary>
        public List<ADUserDetails> adusers = new List<ADUserDetails>();

        /// <summary>
        /// Month names separated by " | ", all twelve by default; cmdMonths_Click hands the string
        /// to SelectMonths and replaces it only when that dialog returns OK.
        /// </summary>
        private string _selectedMonths = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";

        private System.ComponentModel.IContainer components = null;

        #endregion


        /// <summary>
        /// Sets the first banner from the designer's selected page and stores the task name. It
        /// defaults the one-time run picker to now and the start time to five minutes from now.
        /// Selecting schedule index 0 raises cmdScheduledType_SelectedIndexChanged, which shows the
        /// Daily panel.
        /// </summary>
        public frmExportPst(string taskName)
        {
            InitializeComponent();
            BannerText(TabControlWizard1.SelectedIndex);
            editTaskName = taskName;
            dtpWhenToRun.Value = DateTime.Now;
            dtpWhenToRun_Copy.Value = DateTime.Now.AddMinutes(5);

            //Task Settings
            cmbScheduleType.SelectedIndex = 0;  //Daily
            txtTaskName.Enabled = true;
        }

        /// <summary>
        /// Opens the recipient picker and appends each picked recipient that is not already listed.
        /// The name and email together act as the list item key, so picking the same recipient
        /// twice adds one row.
        /// </summary>
        private void BtnRecAdd_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Replacing adusers with an empty list makes the next LoadAllUsers,
                // getProfileDetails or CSV validation fetch the tenant recipients again.
                adusers = new List<ADUserDetails>();
                System.Security.SecureString secPassword = new System.Security.SecureString();
                foreach (char c in onlinePassword)
                {
                    secPassword.AppendChar(c);
                }

                ADUserDetails _details = new ADUserDetails();

                RecipientPicker objRecipientPicker = new RecipientPicker(true, onlineUsername, onlinePassword, true);
                objRecipientPicker.ShowDialog();
                // Recipients are only added on OK; cancelling leaves the list view as it was.
                if (objRecipientPicker.DialogResult == DialogResult.OK)
                {
                    foreach (RecipientPicker.SelectedUsers recipient in RecipientPicker.selectedUsers)
                    {
                        // The key is the name immediately followed by the email, with no
                        // separator. It is assigned to the item's Name below, which is what
                        // Items.ContainsKey looks up.
                        string id = string.Format("{0}{1}", recipient.name, recipient.email);
                        if (!lvRecipients.Items.ContainsKey(id))
                        {
                            ListViewItem _listitem = new ListViewItem(recipient.name);
                            _listitem.SubItems.Add(recipient.email);
                            _listitem.SubItems.Add(recipient.type);
                            _listitem.ImageIndex = 0;
                            _listitem.Name = string.Format("{0}{1}", recipient.name, recipient.email);
                            lvRecipients.Items.Add(_listitem);
                        }
                    }
                }

                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector()", "btnRecAdd_Click()", ex.Message); }
        }

        /// <summary>
        /// Starts Outlook through COM and lists in cmbOutProfile each Outlook account whose SMTP
        /// address equals the email of a user in the given list. When at least one matches, the
        /// first is selected, and the Outlook combo replaces the Exchange combo. A COMException
        /// from any step outside the per-account try marks Outlook as absent and shows a warning;
        /// other exceptions are only logged.
        /// </summary>
        private void LoadOutlookUsers(List<ADUserDetails> users)
        {
            try
            {
                cmbOutProfile.Items.Clear();
                //Create instance of Outlook
                Microsoft.Office.Interop.Outlook.Application app = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.NameSpace ns = app.GetNamespace("MAPI");
                // Reached only after the Outlook application object and MAPI namespace were
                // created, so the flag is cleared only when Outlook is reachable.
                isOutlookAbsent = false;
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmexportpst", "LoadOutlookUsers", string.Format("Total user count in tenant: {0}", users.Count));

                //Accounts class gets all the users present in the machine
                Outlook.Accounts oAccounts = null;
                oAccounts = ns.Session.Accounts;
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmexportpst", "LoadOutlookUsers", string.Format("Total accounts configured in Outlook: {0}", oAccounts.Count));

                //Checks for all the accounts in the machine whether they are also present in the tenant and shows them in the list.
                foreach (Microsoft.Office.Interop.Outlook.Account oAccount in oAccounts)
                {
                    // Each account is checked in its own try, so one account that throws while its
                    // properties are read is logged and skipped while the rest are still matched.
                    try
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmexportpst", "LoadOutlookUsers", string.Format("Display Name: {0}, SMTP Address {1}, User Name: {2}", oAccount.DisplayName, oAccount.SmtpAddress, oAccount.UserName));
                        // The comparison is an exact, case-sensitive string equality on the SMTP
                        // address. For an account whose address appears twice in users, only the
                        // first match's email is added.
                        IEnumerable<ADUserDetails> contentFilter = users.Cast<ADUserDetails>().Where(addetails => addetails.Email == oAccount.SmtpAddress);
                        if (contentFilter.ToList().Count > 0)
                        { cmbOutProfile.Items.Add(contentFilter.ToList()[0].Email); }
                    }
                    catch (Exception ex)
                    { ErrorLog.ActiveErrorLogWriter.WriteToLog("frmexportpst", "LoadOutlookUsers", ex.Message); }
                }
                try
                {
                    // The combo is shown even when no account matched, in which case it is empty
                    // with nothing selected.
                    if (cmbOutProfile.Items.Count > 0)
                    {
                        cmbOutProfile.SelectedIndex = 0;
                    }
                    cmbOutProfile.Visible = true;
                    cmbExchProfile.Visible = false;
                }
                catch (Exception ex)
                { ErrorLog.ActiveErrorLogWriter.WriteToLog("frmexportpst", "LoadOutlookUsers", ex.Message); }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Setting the flag here lets btnNext_Click hold the wizard on its current page
                // instead of advancing.
                isOutlookAbsent = true;
                string comErrorMsg = "COMException occurred. Either Micorsoft Outlook is not installed or instance is running or some other internal error ocurred.";

                ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "loadoutlookusers", comErrorMsg);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "loadoutlookusers", ex.Message);

                MessageBox.Show(comErrorMsg, "Outlook", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "loadoutlookusers", ex.Message); }

        }

        /// <summary>
        /// Moves the wizard back one page and resets the Next, Finish and Cancel buttons for the
        /// page reached. On the first page, Finish and Cancel are disabled.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            try
            {
                // Mirrors the forward skip in btnNext_Click: with all mailboxes chosen the CSV
                // list page (2) is never visited, so Back from Export Settings (3) returns to
                // Mailbox Selection (1).
                if (TabControlWizard1.SelectedIndex == 3 && rdoAllmailboxes.Checked)
                {
                    TabControlWizard1.SelectedIndex = 1;
                }
                else
                {
                    TabControlWizard1.SelectedIndex = TabControlWizard1.SelectedIndex - 1;
                }

                btnCancel.Enabled = true;
                BannerText(TabControlWizard1.SelectedIndex);

                // On the last page Next is disabled and Finish enabled. On any middle page Finish
                // is disabled and Next re-enabled.
                if (TabControlWizard1.SelectedIndex == TabControlWizard1.TabCount - 1)
                {
                    btnNext.Enabled = false;
                    btnFinish.Enabled = true;
                    btnCancel.Enabled = true;
                }
                else if (TabControlWizard1.SelectedIndex == 0)
                {
                    btnFinish.Enabled = false;
                    btnCancel.Enabled = false;
                }
                else
                {
                    btnFinish.Enabled = false;
                    btnCancel.Enabled = true;
                    btnNext.Enabled = true;
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "btnBack_Click", ex.Message); }
        }

        /// <summary>
        /// Sets the banner title and subtitle for the given page index. Indexes outside 0 to 4
        /// leave the banner text unchanged.
        /// </summary>
        private void BannerText(int itemNo)
        {
            try
            {
                switch (itemNo)
                {
                    case 0:
                        lblTiTle.Text = "Getting Started";
                        lblSubTitle.Text = "";
                        break;

                    case 1:
                        lblTiTle.Text = "Mailbox Selection";
                        lblSubTitle.Text = "Select mailboxes to export";
                        break;

                    case 2:
                        lblTiTle.Text = "List of Mailboxes";
                        lblSubTitle.Text = "Shows the list of valid mailboxes in the input CSV file";
                        break;

                    case 3:
                        lblTiTle.Text = "Export Settings";
                        lblSubTitle.Text = "Select contents to export. Also select the folders which you want to export";
                        break;

                    case 4:
                        lblTiTle.Text = "Task settings";
                        lblSubTitle.Text = "Enter a unique name for the task and location to export the PST files";
                        break;
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "BannerText", ex.Message); }
        }

        /// <summary>
        /// Validates the current page with fldsValidation and moves forward one page only when
        /// validation passed and Outlook was not found missing, then updates the banner and
        /// buttons. The wait cursor set at the start is restored on the normal path.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Cleared first so that only a failure during this validation can block the move.
                isOutlookAbsent = false;
                bool pageValid = fldsValidation(TabControlWizard1.SelectedIndex);
                // For example, with all mailboxes chosen on page 1, validation still runs, filling
                // the recipient list and starting the folder hierarchy worker. The wizard then
                // jumps straight to page 3 whatever validation returned, skipping the CSV list
                // page.
                if ((TabControlWizard1.SelectedIndex == 1) && (rdoAllmailboxes.Checked))
                {
                    TabControlWizard1.SelectedIndex = 3;
                }
                else if (pageValid && !isOutlookAbsent)
                {
                    TabControlWizard1.SelectedIndex = TabControlWizard1.SelectedIndex + 1;
                }

                BannerText(TabControlWizard1.SelectedIndex);

                // Unlike btnBack_Click, the middle-page branch here does not touch btnNext, so
                // Next stays enabled as it was.
                if (TabControlWizard1.SelectedIndex == TabControlWizard1.TabCount - 1)
                {
                    btnNext.Enabled = false;
                    btnFinish.Enabled = true;
                    btnCancel.Enabled = true;
                }
                else if (TabControlWizard1.SelectedIndex == 0)
                {
                    btnFinish.Enabled = false;
                    btnCancel.Enabled = false;
                }
                else
                {
                    btnFinish.Enabled = false;
                    btnCancel.Enabled = true;
                }
                this.Cursor = Cursors.Default;
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "btnNext_Click", ex.Message); }
        }

        /// <summary>
        /// Checks the page with the given index and prepares the next one. It returns false when
        /// the page is incomplete or when an exception reaches the outer catch before a result was
        /// set. Page 1 either loads all tenant users or matches a CSV file against them into the
        /// grid. Page 2 starts the folder hierarchy worker, and page 3 requires at least one
        /// content type and starts the Outlook profile step.
        /// </summary>
        private bool fldsValidation(int tabIndex)
        {
            bool rtrnvalue = false;
            try
            {
                switch (tabIndex)
                {
                    case 1:
                        // The all-mailboxes branch loads every tenant user into the list view when
                        // the online source is selected. The empty-list warning below applies only
                        // while the recipients option is checked.
                        if (rdoAllmailboxes.Checked)
                        {
                            if (radOnlineSelected.Checked)
                            {
                                LoadAllUsers();
                            }

                            if (lvRecipients.Items.Count <= 0 && rdoRecipients.Checked)
                            {
                                MessageBox.Show("Select at least one mailbox to proceed", "Mailbox Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                rtrnvalue = false;
                            }
                            else
                            {
                                // For Office 365 the folder list label and progress bar are shown
                                // before the hierarchy worker starts.
                                if (radOffice365.Checked)
                                {
                                    lblMailFoldersList.Visible = true;
                                    prbList.Visible = true;
                                    ToggleFoldersSelectionPanel();
                                }

                                // BackgroundWorker.RunWorkerAsync throws InvalidOperationException
                                // while the worker is still busy, so a repeated Next does not
                                // start a second run.
                                if (!bgwHierarchy.IsBusy)
                                {
                                    bgwHierarchy.RunWorkerAsync();
                                }
                                rtrnvalue = true;
                            }
                        }
                        else
                        {
                            try
                            {
                                // This CSV branch uses the same fetch-once rule as LoadAllUsers. A
                                // failed fetch is logged and leaves adusers as it was, so no CSV
                                // entry can match when it is still empty.
                                if (adusers.Count == 0) // meaning, online users are not yet fetched
                                {
                                    System.Security.SecureString secPassword = new System.Security.SecureString();
                                    foreach (char c in onlinePassword)
                                    {
                                        secPassword.AppendChar(c);
                                    }

                                    ADUserDetails _details = new ADUserDetails();
                                    adusers = _details.EnumerateOnlineRecipients(secPassword, onlineUsername);
                                }
                            }
                            catch (Exception ex)
                            { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "fldsvalidation_validate", ex.Message); }

                            string tmpLogFolder = Common.getLogFOlder();

                            // The trimmed CSV path and the log folder go to ConvertCSVToDataTable,
                            // whose returned strings are compared against tenant email addresses
                            // below.
                            string[] Names = ConvertCSVToDataTable(txtCSVFileToImport.Text.Trim(), tmpLogFolder);

                            // create DataGridView columns
                            DataGridViewTextBoxColumn _dataGridViewNames = new DataGridViewTextBoxColumn();
                            DataGridViewTextBoxColumn _dataGridViewEmail = new DataGridViewTextBoxColumn();

                            _dataGridViewNames.HeaderText = "Name";
                            _dataGridViewEmail.HeaderText = "E-mail Address";

                            _dataGridViewNames.Width = 240;
                            _dataGridViewEmail.Width = 240;

                            _dataGridViewNames.ReadOnly = true;
                            _dataGridViewEmail.ReadOnly = true;

                            _dataGridViewNames.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            _dataGridViewEmail.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

                            _dataGridViewNames.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                            _dataGridViewEmail.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                            
                            // The grid columns are bound by these DataPropertyName values to the
                            // DataTable columns of the same names. The table's column order
                            // therefore does not decide the grid order.
                            _dataGridViewNames.DataPropertyName = "Name";
                            _dataGridViewEmail.DataPropertyName = "E-Mail";

                            // Clearing first keeps a repeated Next on this page from adding a
                            // second pair of columns.
                            if (dgvNamesEmails.Columns.Count > 0)
                            {
                                dgvNamesEmails.Columns.Clear();
                            }
                            dgvNamesEmails.Columns.Add(_dataGridViewNames);
                            dgvNamesEmails.Columns.Add(_dataGridViewEmail);

                            DataTable dt = new DataTable();
                            dt.Columns.Add("E-Mail");
                            dt.Columns.Add("Name");

                            foreach (string contentName in Names)
                            {
                                try
                                {
                                    lblContentList.Text = "Mailboxes from the CSV file:";
                                    // Each CSV entry must equal a tenant user's email exactly.
                                    // Entries with no match are skipped, and an entry listed twice
                                    // produces two rows. For example, three CSV entries of which
                                    // two are tenant addresses yield a two-row grid.
                                    IEnumerable<ADUserDetails> contentFilter = adusers.Cast<ADUserDetails>().Where(addetails => addetails._email == contentName);
                                    if (contentFilter.ToList().Count > 0)
                                    {
                                        DataRow dr = dt.NewRow();
                                        dr["Name"] = contentFilter.ToList()[0]._name;
                                        dr["E-Mail"] = contentFilter.ToList()[0]._email;
                                        dt.Rows.Add(dr);
                                    }
                                }
                                catch (Exception ex)
                                { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "fldsvalidation_validate_load", ex.Message); }

                                // Runs once per CSV entry, so every row added so far is marked
                                // unchanged.
                                dt.AcceptChanges();
                            }

                            // Binding replaces any earlier data source, so the grid shows only the
                            // current file's matches.
                            dgvNamesEmails.DataSource = dt;
                            rtrnvalue = true;
                        }
                        break;
                    case 2:
                        // Runs once per grid row. With rows present the result is true, and the
                        // hierarchy worker is started only if it is idle.
                        for (int i = 0; i <= dgvNamesEmails.Rows.Count - 1; i++)
                        {
                            try
                            {
                                if (dgvNamesEmails.Rows.Count == 0)
                                {
                                    rtrnvalue = false;
                                    MessageBox.Show("The input CSV file doesn't contain a valid mailbox address", "Mailbox Selection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {
                                    rtrnvalue = true;
                                }

                                if (!bgwHierarchy.IsBusy)
                                {
                                    bgwHierarchy.RunWorkerAsync();
                                }
                            }
                            catch (Exception ex)
                            { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "fldsvalidation", ex.Message); }
                        }
                        break;
                    case 3:
                        // At least one of mail, calendar or contacts must be checked. The Outlook
                        // profile step is then started through the updater, and the page counts as
                        // valid without waiting for that step's outcome.
                        if (!chkCheckMail.Checked && !chkCheckCalendar.Checked && !chkCheckContacts.Checked)
                        {
                            MessageBox.Show("Select atleast one option to export", "Export Option", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            rtrnvalue = false;
                        }
                        else
                        {
                            updater = new ProcessStatusUpdater(false);
                            updater.ProcessStart += new ProcessStatusDialog.ProcessStartEventHandler(ProcessStatus_ProcessStart);
                            updater.StartProcess(null, "LoadOutlookUsers", null);

                            rtrnvalue = true;
                        }
                        break;
                    // Pages with no checks, such as Getting Started and Task settings, always
                    // pass.
                    default:
                        rtrnvalue = true;
                        break;
                }

            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "fldsvalidation", ex.Message); }

            // The result is the last value assigned before any exception, so an exception in page
            // 1 after its result was set still returns that value.
            return rtrnvalue;
        }

        /// <summary>
        /// Fetches tenant recipients if none are cached and adds each one to the recipient list
        /// view with type "User". It uses the same name-plus-email key as BtnRecAdd_Click, so users
        /// already present are not added again. Any exception is logged and leaves the items added
        /// so far in place.
        /// </summary>
        private void LoadAllUsers()
        {
            try
            {
                if (adusers.Count == 0) // meaning, online users are not yet fetched
                {
                    System.Security.SecureString secPassword = new System.Security.SecureString();
                    foreach (char c in onlinePassword)
                    {
                        secPassword.AppendChar(c);
                    }

                    ADUserDetails _details = new ADUserDetails();
                    adusers = _details.EnumerateOnlineRecipients(secPassword, onlineUsername);
                }

                foreach (ADUserDetails user in adusers)
                {
                    string id = string.Format("{0}{1}", user.Name, user.Email);
                    if (!lvRecipients.Items.ContainsKey(id))
                    {
                        ListViewItem _listitem = new ListViewItem(user.Name);
                        _listitem.SubItems.Add(user.Email);
                        _listitem.SubItems.Add("User");
                        _listitem.ImageIndex = 0;
                        _listitem.Name = string.Format("{0}{1}", user.Name, user.Email);
                        lvRecipients.Items.Add(_listitem);
                    }
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog("frmexportpst", "LoadAllUsers", ex.Message); }

        }

        /// <summary>
        /// Only fills the adusers cache when it is empty and does not touch any control; a failed
        /// fetch is logged.
        /// </summary>
        private void getProfileDetails()
        {
            try
            {
                if (adusers.Count == 0) // meaning, online users are not yet fetched
                {
                    System.Security.SecureString secPassword = new System.Security.SecureString();
                    foreach (char c in onlinePassword)
                    {
                        secPassword.AppendChar(c);
                    }

                    ADUserDetails _details = new ADUserDetails();
                    adusers = _details.EnumerateOnlineRecipients(secPassword, onlineUsername);
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog("frmexportpst", "FillOutlookProfiles", ex.Message); }
        }

        /// <summary>
        /// Both radio handlers read rdoRecipients.Checked, so a change on either one leaves the
        /// recipient list and its Add and Remove buttons visible exactly when the recipients option
        /// is checked.
        /// </summary>
        private void rdoAllmailboxes_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoRecipients.Checked)
            {
                btnRecRemove.Visible = true;
                btnRecAdd.Visible = true;
                lvRecipients.Visible = true;
            }
            else
            {
                btnRecRemove.Visible = false;
                btnRecAdd.Visible = false;
                lvRecipients.Visible = false;
            }
        }

        private void rdoRecipients_CheckedChanged(object sender, EventArgs e)
        {
            if (rdoRecipients.Checked)
            {
                btnRecRemove.Visible = true;
                btnRecAdd.Visible = true;
                lvRecipients.Visible = true;
            }
            else
            {
                btnRecRemove.Visible = false;
                btnRecAdd.Visible = false;
                lvRecipients.Visible = false;
            }
        }

        /// <summary>
        /// Removes the selected recipients. After each removal it selects a neighbouring item, so
        /// the keyboard focus stays in the list.
        /// </summary>
        private void btnRecRemove_Click(object sender, EventArgs e)
        {
            try
            {
                ListView.SelectedIndexCollection mycol = lvRecipients.SelectedIndices;
                // Removes items by their indices captured before removal, highest first, so
                // earlier removals never shift the indices still to be handled. Each index is
                // handled in its own try, so a failure on one does not stop the others.
                foreach (Object obj in mycol.Cast<int>().OrderByDescending(index => index).ToList())
                {
                    try
                    {
                        ListViewItem row = lvRecipients.Items[int.Parse(obj.ToString())];
                        lvRecipients.Items.Remove(row);
                        // After removing index n, the item now at n - 1 is selected. Removing
                        // index 0 selects the new first item if any remain. For example, removing
                        // index 3 selects the item at index 2.
                        if (int.Parse(obj.ToString()) != 0)
                        {
                            lvRecipients.Items[int.Parse(obj.ToString()) - 1].Selected = true;
                            lvRecipients.Select();
                        }
                        else
                        {
                            if (lvRecipients.Items.Count > 0)
                            {
                                lvRecipients.Items[0].Selected = true;
                                lvRecipients.Select();
                            }
                        }
                    }
                    catch (Exception ex)
                    { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "btnRecRemove_Click_lvSelectedItems", ex.Message); }
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "btnRecRemove_Click", ex.Message); }
        }

        /// <summary>
        /// The log folder text changes only when the path from the dialog names an existing
        /// directory.
        /// </summary>
        private void btnLogFolderPath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbdlg = new FolderBrowserDialog();
            fbdlg.ShowDialog();
            if (Directory.Exists(fbdlg.SelectedPath))
            {
                txtLogFolderPath.Text = fbdlg.SelectedPath;
            }
        }

        /// <summary>
        /// This handler and label7_Click below disable and enable the scheduler group box
        /// respectively.
        /// </summary>
        private void lblTab_Click(object sender, EventArgs e)
        {
            panelSchedular.Enabled = false;
        }

        private void label7_Click(object sender, EventArgs e)
        {
            panelSchedular.Enabled = true;
        }

        /// <summary>
        /// Hides all five schedule option panels and then shows the one whose name matches the
        /// combo text, docked to fill and brought to the front. Text that matches no case leaves
        /// every panel hidden. The start-time picker is enabled by the combo index rather than its
        /// text.
        /// </summary>
        private void cmdScheduledType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                panelDays.Visible = false;
                panelWeek.Visible = false;
                panelMonth.Visible = false;
                panelCustom.Visible = false;
                panelChoose.Visible = false;

                switch (cmbScheduleType.Text)
                {
                    case "Daily":
                        panelDays.Visible = true;
                        panelDays.Dock = DockStyle.Fill;
                        panelDays.BringToFront();
                        break;

                    case "Weekly":
                        panelWeek.Visible = true;
                        panelWeek.Dock = DockStyle.Fill;
                        panelWeek.BringToFront();
                        break;

                    case "Monthly":
                        panelMonth.Visible = true;
                        panelMonth.Dock = DockStyle.Fill;
                        panelMonth.BringToFront();
                        break;

                    case "Once":
                        panelCustom.Visible = true;
                        panelCustom.Dock = DockStyle.Fill;
                        panelCustom.BringToFront();
                        break;

                    case "When idle":
                        panelChoose.Visible = true;
                        panelChoose.Dock = DockStyle.Fill;
                        panelChoose.BringToFront();
                        break;
                }

                // Indexes 0 to 3 enable the start time and 4 to 6 disable it. With the
                // constructor's index 0 (Daily) the start time starts enabled.
                switch (cmbScheduleType.SelectedIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3: dtpWhenToRun_Copy.Enabled = true;
                        break;
                    case 4:
                    case 5:
                    case 6: dtpWhenToRun_Copy.Enabled = false;
                        break;
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog(exportConversationName, "drpScheduleType_SelectedIndexChanged", ex.Message); }

            // Repaints the form after panels were shown, hidden and re-docked.
            this.Refresh();
        }

        /// <summary>
        /// Accepts only numeric characters and backspace (character code 8) in the hours box. It
        /// rejects a further digit once the text is three characters long; backspace is still
        /// accepted at that length.
        /// </summary>
        private void nudNumberOfHours_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & !(Strings.Asc(e.KeyChar) == 8))
            { e.Handled = true; }
            else
            {
                // For example, with "120" in the box, typing 5 is rejected, while backspace still
                // shortens the text to "12".
                if (Strings.Len(nudNumberOfHours.Text) == 3 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same filter as the hours box, but the minutes text may reach four characters before
        /// further digits are rejected.
        /// </summary>
        private void nudNumberOfMins_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & !(Strings.Asc(e.KeyChar) == 8))
            { e.Handled = true; }
            else
            {
                if (Strings.Len(nudNumberOfMins.Text) == 4 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Shows the month picker centred on screen with the current selection. The months string
        /// is only replaced when the dialog closes with OK.
        /// </summary>
        private void cmdMonths_Click(object sender, EventArgs e)
        {
            SelectMonths _months = new SelectMonths(_selectedMonths);
            _months.StartPosition = FormStartPosition.CenterScreen;
            _months.ShowDialog();
            try
            {
                // Disposes the dialog after its result and selected months have been read.
                using (_months)
                {
                    if (_months.DialogResult == DialogResult.OK)
                    {
                        _selectedMonths = _months._selectedMonths;
                    }
                }
            }
            catch (Exception ex)
            { ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleSettings", "cmdMonths_Click()", ex.Message); }
        }

        private void radMinutes_CheckedChanged(object sender, EventArgs e)
        {
            nudMins.Enabled = radMinutes.Checked;
        }

        private void radDays_CheckedChanged(object sender, EventArgs e)
        {
            cmbDays.Enabled = radDays.Checked;
            cmbDays_Spction.Enabled = radDays.Checked;
        }

        /// <summary>
        /// Same digit-and-backspace filter, applied to nudMins with a limit of two characters.
        /// </summary>
        private void cmbIdleCheckDuration_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & !(Strings.Asc(e.KeyChar) == 8))
            { e.Handled = true; }
            else
            {
                if (Strings.Len(nudMins.Text) == 2 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same filter for the CPU duration box, allowing up to four characters.
        /// </summary>
        private void nudCPUDuration_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & !(Strings.Asc(e.KeyChar) == 8))
            { e.Handled = true; }
            else
            {
                if (Strings.Len(nudCPUDuration.Text) == 4 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }
    }
}
