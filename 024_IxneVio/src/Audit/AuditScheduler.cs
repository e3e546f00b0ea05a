/*
 * A Windows Forms wizard for scheduling audit reports. A tree on page 0 picks the report, and
 * btnNext_Click routes by the selected node's Name to one of four criteria pages (1–4) or straight
 * to delivery options (5); after that it moves to task settings (6). Page changes are checked
 * against the recipients held in MailSuite.Support.Valuestore.RecipientCollection and the events
 * checked in the list boxes. In edit mode, editReceientDetails and editSelectedEvents fill the
 * wizard with the saved task's data. BannerText and the button-state block at the end of
 * btnNext_Click keep the header and the Back/Next/Finish buttons in step with the current page.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Linq;

namespace IxneVio.Audit
{
    public partial class AuditScheduler : System.Windows.Forms.Form
    {
       

        #region Variables
        private bool scheduleExists = false;
        /// <summary>
        /// Passed as the module name in every error-log call in this form, paired with each
        /// method's own name.
        /// </summary>
        private string ModuleName = "IxneVio.Audit_AuditScheduler";
        public XmlDetails xmlDetails = new XmlDetails();
        public string EditTaskName = string.Empty;
        /// <summary>
        /// Events of a saved task; in edit mode btnNext_Click checks each list-box entry whose
        /// EventInternalName equals the Event of any entry here.
        /// </summary>
        public List<SelectedCategories> editSelectedEvents = new List<SelectedCategories>();
        /// <summary>
        /// Recipients of a saved task; in edit mode they are copied into
        /// Valuestore.RecipientCollection when Next leaves page 1, 2 or 4 with "specific users"
        /// checked.
        /// </summary>
        public List<MailExport.RecipientDetails> editReceientDetails = new List<MailExport.RecipientDetails>();
        public bool isEditMode;
        private List<SelectedCategories> selectedEvents = new List<SelectedCategories>();
        /// <summary>
        /// Holds all twelve month names in upper case, joined by " | ".
        /// </summary>
        private string _selectedMonths = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";
        #endregion

        #region Controls
        private IContainer components;
        private Panel panel1;
        private PictureBox pictureBox1;
        private Label lblReportDesc;
        private Label lblReportTitle;
        private Panel panel2;
        private Button btnBack;
        private Button btnNext;
        private Button btnFinish;
        private Button btnCancel;
        private WizardPages tabScheduleWizard;
        private TabPage tabPage1;
        private Panel panel4;
        private TreeView treeScheduleReports;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private Panel panel8;
        private RadioButton rdbExportRename;
        private RadioButton rdbExportOverwrite;
        private Label label5;
        private Label label6;
        private Button btnSaveAs;
        private TextBox txtExportPath;
        private Label label9;
        private TabPage tabPage4;
        private TextBox txtDescription;
        private Label label28;
        private GroupBox grpScheduleSettings;
        private Panel panel10;
        internal GroupBox grpScheduleInfoIdle;
        internal NumericUpDown UDMin;
        internal Label label29;
        internal Label label30;
        internal GroupBox grpScheduleInfoOnce;
        internal Label label31;
        internal DateTimePicker DtpOnce;
        internal GroupBox grpScheduleInfoWeekly;
        internal NumericUpDown UDWeek;
        internal CheckBox chkTuesday;
        internal CheckBox chkWednessday;
        internal CheckBox chkThursday;
        internal CheckBox chkFriday;
        internal CheckBox chkSaturday;
        internal CheckBox chkSunday;
        internal CheckBox chkMonday;
        internal Label label32;
        internal Label label33;
        internal GroupBox grpScheduleInfoMonthly;
        internal Button cmdMonths;
        internal RadioButton OptDay;
        internal RadioButton OptThe;
        internal ComboBox cboWeek;
        internal Label label34;
        internal Label label35;
        internal NumericUpDown UDMonthDay;
        internal ComboBox cboday;
        internal GroupBox grpScheduleInfoDaily;
        internal NumericUpDown UdDay;
        internal Label lblEvery;
        internal Label lblDays;
        private DateTimePicker dtpStartTime;
        private Label lblStartTime;
        private ComboBox drpScheduleType;
        private Label lblScheduleSettings;
        private TextBox txtTaskName;
        private Label lblTaskName;
        private Panel panel3;
        private Button btnSelectUsersOtherReports;
        private RadioButton rdbSpecificUsersOtherReports;
        private RadioButton rdbAllUsersOtherReports;
        private Label label4;
        private Label label8;
        private ComboBox cmbRecentDateRangeOtherReports;
        private Label label7;
        private Panel pnlRecentDays;
        private Panel pnlUserSelection;
        private TabPage tabPage5;
        private Panel panel5;
        private Label label12;
        private Panel panel6;
        private Button btnSelectUsersSpecificReports;
        private RadioButton rdbSpecificUsersSpecificReports;
        private RadioButton rdbAllUsersSpecificReports;
        private Panel panel7;
        private ComboBox cmbDateRangeSpecificReports;
        private Label label13;
        private Label label14;
        private DateTimePicker dtFromPickerSpecificReports;
        private Label label15;
        private DateTimePicker dtToPickerSpecificReports;
        private CheckedListBox chkSelectEventsSpecificReports;
        private TabPage tabPage6;
        private Panel panel9;
        private Label label16;
        private NumericUpDown numericTopReports;
        private Label label17;
        private Panel panel11;
        private ComboBox cmbDateRangeTopReports;
        private Label label18;
        private Label label19;
        private DateTimePicker dtFromPickerTopReports;
        private Label label20;
        private DateTimePicker dtToPickerTopReports;
        private CheckedListBox chkSelectEventsTopReports;
        private Label label1;
        private Label label2;
        private ErrorProvider errorProv;
        private Label label3;
        private TabPage tabPage7;
        private Panel panel12;
        private Label label10;
        private Panel panel13;
        private Button btnSelectUserNewUserReports;
        private RadioButton rdbSpecificUsersNewUserReports;
        private RadioButton rdbAllUsersNewUserReports;
        private Panel panel14;
        private ComboBox cmbDateRangeNewUserReports;
        private Label label11;
        private Label label21;
        private DateTimePicker dtFromPickerNewUserReports;
        private Label label22;
        private DateTimePicker dtToPickerNewUserReports;
        #endregion

        #region Initialize Variables
        /// <summary>
        /// Builds the controls, then sets the starting state: every date-range combo shows its
        /// first entry, the shared recipient list is emptied and the banner matches the first page.
        /// </summary>
        public AuditScheduler()
        {
            InitializeComponent();
            string methodName = "AuditScheduler";

            try
            {
                // Index 0 is the first entry of each combo; the combos must already hold entries
                // when InitializeComponent returns, or this line throws and the catch below logs
                // it.
                cmbRecentDateRangeOtherReports.SelectedIndex = 0;
                cmbDateRangeSpecificReports.SelectedIndex = 0;
                cmbDateRangeTopReports.SelectedIndex = 0;
                cmbDateRangeNewUserReports.SelectedIndex = 0;
                // Clearing here means the recipient-count checks in btnNext_Click only count users
                // added after the form was built, either picked by the user or copied from
                // editReceientDetails.
                if (MailSuite.Support.Valuestore.RecipientCollection != null)
                {
                    MailSuite.Support.Valuestore.RecipientCollection.Clear();
                }

                // SelectedIndex is normally 0 here, so the banner shows the "Report Selection"
                // text.
                BannerText(tabScheduleWizard.SelectedIndex);
            }
            catch (Exception err)
            {
                // Only the exception message is logged; the form still opens, possibly with some
                // of the defaults above left unset.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, err.Message);
            }
        }
        #endregion
        #region Class general events
        /// <summary>
        /// Event handler for AfterSelect.
        /// </summary>
        private void treeScheduleReports_AfterSelect(object sender, TreeViewEventArgs e)
        {
            string methodName = "treeScheduleReports_AfterSelect";
            try
            {
                // Level 0 nodes are the tree's root nodes. Next is turned off for them, so the
                // wizard only advances once a child node (a report) is selected.
                if (treeScheduleReports.SelectedNode.Level == 0)
                {
                    btnNext.Enabled = false;
                }
                else
                {
                    btnNext.Enabled = true;
                }
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, err.Message);
            }

        }
        #endregion
        #region Wizard navigation
        /// <summary>
        /// Moves the wizard forward from the current page. Each page's branch checks that page's
        /// input and picks the next page index; a failed check shows a warning and leaves the page
        /// unchanged. The shared block at the end then refreshes the banner and the buttons.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            string methodName = "btnNext_Click";
            try
            {
                if (tabScheduleWizard.SelectedIndex == 0)
                {
                    // Page 0 can be reached with nothing selected, so this check stops a null
                    // dereference on SelectedNode below.
                    if (treeScheduleReports.SelectedNode == null)
                    {
                        MessageBox.Show("Select a report for schedule", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        // The node Name, not its visible text, decides the route. Any name not
                        // listed falls to the default case, which is page 1.
                        string selectedReport = treeScheduleReports.SelectedNode.Name;
                        switch (selectedReport)
                        {
                            // These reports go to page 2, which has user selection, a date range
                            // and an event list.
                            case "AuditFolder8":
                            case "SharingAccess6":
                                tabScheduleWizard.SelectedIndex = 2;
                                // The list must be filled before the edit-mode loop, because that
                                // loop walks the items this call adds.
                                LoadItemsInListBox(treeScheduleReports.SelectedNode.Name);
                       
                                if (isEditMode)
                                {
                                    // In edit mode, each event is checked or unchecked to match
                                    // the saved selection. For example, if editSelectedEvents
                                    // holds one entry whose Event equals an item's
                                    // EventInternalName, only that item ends up checked.
                                    for (int i = 0; i < chkSelectEventsSpecificReports.Items.Count; i++)
                                    {
                                        var categoryItem = chkSelectEventsSpecificReports.Items[i] as ListBoxItems;
                                        if (editSelectedEvents.Cast<SelectedCategories>().Where<SelectedCategories>(category => category.Event == categoryItem.EventInternalName).ToList().Count > 0)
                                        {
                                            chkSelectEventsSpecificReports.SetItemChecked(i, true);
                                        }
                                        else
                                        {
                                            chkSelectEventsSpecificReports.SetItemChecked(i, false);
                                        }
                                    }
                                }

                                break;
                            // These reports go to page 3, which has an event list and a date range
                            // but no user choice.
                            case "AuditFolder9":
                            case "AuditSite6":
                            case "Auditmailbox6":
                            case "AuditUser5":
                            case "AuditGroup3":
                            case "AuditRole3":
                                tabScheduleWizard.SelectedIndex = 3;
                                LoadItemsInListBox(treeScheduleReports.SelectedNode.Name);

                                // Same restore as for page 2, applied to the top-reports list.
                                if (isEditMode)
                                {
                                    for (int i = 0; i < chkSelectEventsTopReports.Items.Count; i++)
                                    {
                                        var categoryItem = chkSelectEventsTopReports.Items[i] as ListBoxItems;
                                        if (editSelectedEvents.Cast<SelectedCategories>().Where<SelectedCategories>(category => category.Event == categoryItem.EventInternalName).ToList().Count > 0)
                                        {
                                            chkSelectEventsTopReports.SetItemChecked(i, true);
                                        }
                                        else
                                        {
                                            chkSelectEventsTopReports.SetItemChecked(i, false);
                                        }
                                    }
                                }
                                break;
                            // Page 4 has a user choice and a date range but no event list, so no
                            // list is loaded.
                            case "AuditUser6":
                            case "AuditUser8":
                            case "AuditUser9":
                                tabScheduleWizard.SelectedIndex = 4;
                                break;
                            // These reports have no criteria page and jump straight to delivery
                            // options.
                            case "AuditUser7":
                            case "AuditUser4":
                                tabScheduleWizard.SelectedIndex = 5;
                                break;
                            // Page 1 is reused here: its two radio buttons are relabelled
                            // "Inactive" and "Active Users", and the user picker is hidden, so the
                            // choice is a status rather than a user list.
                            case "AuditsiteAdministration4":
                                tabScheduleWizard.SelectedIndex = 1;
                                rdbAllUsersOtherReports.Text = "Inactive";
                                rdbSpecificUsersOtherReports.Text = "Active Users";
                                btnSelectUsersOtherReports.Visible = false;
                                break;
                            // Page 1 is reused with only the date range: the user label, both
                            // radio buttons and the picker are hidden.
                            case "AuditsiteAdministration6":
                                tabScheduleWizard.SelectedIndex = 1;
                                label4.Visible = false;
                                rdbAllUsersOtherReports.Visible = false;
                                rdbSpecificUsersOtherReports.Visible = false;
                                btnSelectUsersOtherReports.Visible = false;
                                break;
                            default:
                                tabScheduleWizard.SelectedIndex = 1;
                                break;
                        }
                    }
                }
                else if (tabScheduleWizard.SelectedIndex == 1)
                {
                    // With "all users" checked, no recipients are needed and the wizard goes on to
                    // delivery options.
                    if (rdbSpecificUsersOtherReports.Checked)
                    {
                        try
                        {
                            if (isEditMode)
                            {

                                // Each saved recipient is added under its SMTP address with the
                                // array [displayName, distinguishedname, alias, identity]. The
                                // same copy is repeated for pages 2 and 4.
                                foreach (var RecData in editReceientDetails)
                                {
                                    MailSuite.Support.Valuestore.RecipientCollection.Add(RecData.smtpAddress, new string[] { RecData.displayName, RecData.distinguishedname, RecData.alias, RecData.identity });
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // The two site-administration reports relabel or hide the user controls,
                        // so for them the "specific" choice does not need any recipients.
                        if (treeScheduleReports.SelectedNode.Name != "AuditsiteAdministration4" && treeScheduleReports.SelectedNode.Name != "AuditsiteAdministration6")
                        {
                            // A null or empty collection blocks the move; at least one recipient
                            // is needed for a user-specific report.
                            if (MailSuite.Support.Valuestore.RecipientCollection == null || MailSuite.Support.Valuestore.RecipientCollection.Count == 0)
                            {
                                MessageBox.Show("Select users to to view the events performed by them", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                tabScheduleWizard.SelectedIndex = 5;
                            }
                        }
                        else
                        {
                            tabScheduleWizard.SelectedIndex = 5;
                        }

                    }
                    else
                    {
                        tabScheduleWizard.SelectedIndex = 5;
                    }
                }
                else if (tabScheduleWizard.SelectedIndex == 2)
                {
                    // Page 2 needs both conditions: at least one recipient when "specific users"
                    // is chosen, and at least one checked event in every case.
                    if (rdbSpecificUsersSpecificReports.Checked)
                    {
                        try
                        {
                            if (isEditMode)
                            {

                                foreach (var RecData in editReceientDetails)
                                {
                                    MailSuite.Support.Valuestore.RecipientCollection.Add(RecData.smtpAddress, new string[] { RecData.displayName, RecData.distinguishedname, RecData.alias, RecData.identity });
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Here the recipient check comes first; only if it passes is the event
                        // count tested.
                        if (MailSuite.Support.Valuestore.RecipientCollection == null || MailSuite.Support.Valuestore.RecipientCollection.Count == 0)
                        {
                            MessageBox.Show("Select users to to view the events performed by them", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            if (chkSelectEventsSpecificReports.CheckedItems.Count > 0)
                            {
                                tabScheduleWizard.SelectedIndex = 5;
                            }
                            else
                            {
                                MessageBox.Show("Select atleast one event to proceed", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }
                    }
                    else
                    {
                        if (chkSelectEventsSpecificReports.CheckedItems.Count > 0)
                        {
                            tabScheduleWizard.SelectedIndex = 5;
                        }
                        else
                        {
                            MessageBox.Show("Select atleast one event to proceed", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
                else if (tabScheduleWizard.SelectedIndex == 3)
                {
                    // Page 3 has no user choice, so only a checked event is needed.
                    if (chkSelectEventsTopReports.CheckedItems.Count > 0)
                    {
                        tabScheduleWizard.SelectedIndex = 5;
                    }
                    else
                    {
                        MessageBox.Show("Select atleast one event to proceed", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else if (tabScheduleWizard.SelectedIndex == 4)
                {
                    // Page 4 repeats the page-1 recipient rule but has no event list to check.
                    if (rdbSpecificUsersNewUserReports.Checked)
                    {
                        try
                        {
                            if (isEditMode)
                            {

                                foreach (var RecData in editReceientDetails)
                                {
                                    MailSuite.Support.Valuestore.RecipientCollection.Add(RecData.smtpAddress, new string[] { RecData.displayName, RecData.distinguishedname, RecData.alias, RecData.identity });
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        if (MailSuite.Support.Valuestore.RecipientCollection == null || MailSuite.Support.Valuestore.RecipientCollection.Count == 0)
                        {
                            MessageBox.Show("Select users to to view the events performed by them", "Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            tabScheduleWizard.SelectedIndex = 5;
                        }
                    }
                    else
                    {
                        tabScheduleWizard.SelectedIndex = 5;
                    }
                }
                else if (tabScheduleWizard.SelectedIndex == 5)
                {
                    // The delivery page moves on only when the export path passes PublishValidate;
                    // otherwise the page stays put with the error shown.
                    if (PublishValidate())
                    {
                        // The pre-increment raises SelectedIndex by one and assigns that same
                        // value back, so the net step is one page, e.g. 5 to 6.
                        tabScheduleWizard.SelectedIndex = ++tabScheduleWizard.SelectedIndex;
                    }
                }
                else
                {
                    // Any other page, such as the task-settings page, simply moves forward by one.
                    tabScheduleWizard.SelectedIndex = ++tabScheduleWizard.SelectedIndex;
                }

                // Runs after every branch, including a failed check, so the header always matches
                // the page now shown.
                BannerText(tabScheduleWizard.SelectedIndex);

                // On the last tab, Finish is the only way forward. On page 0, Next keeps the state
                // set by the tree's AfterSelect handler. On any other page, Back and Next are both
                // enabled.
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
            }
            catch (Exception err)
            {
                // A failure anywhere above is logged, and the page and button states stay as they
                // were at that point.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, err.Message);
            }
        }
        /// <summary>
        /// Returns false and flags the problem when the export path is blank, or when the folder
        /// part of the path does not exist. Otherwise it returns true, and the caller,
        /// btnNext_Click, advances the page.
        /// </summary>
        private bool PublishValidate()
        {
            bool isValidate = true;
            try
            {
                // Removes any error icon left by an earlier call, so only the current problem is
                // flagged.
                errorProv.Clear();
                // A blank or whitespace-only path is shown as an ErrorProvider icon beside the
                // text box rather than as a message box.
                if (txtExportPath.Text.Trim() == "")
                {
                    errorProv.SetError(txtExportPath, "Export path cannot be empty");
                    isValidate = false;
                }
                else if (!Directory.Exists(Path.GetDirectoryName(txtExportPath.Text.Trim())))
                {
                    MessageBox.Show("Export path does not exists or not valid", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    isValidate = false;
                }

            }
            catch (Exception err)
            {
                // If an exception is thrown, it is logged and the value set so far is returned.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "publishvalidate", err.Message);
            }
            return isValidate;
        }

        /// <summary>
        /// Sets the header title and description for a page index. Pages 1–4 share the title
        /// "Search Criteria" but each has its own description. Any index outside 0–6 leaves both
        /// labels unchanged.
        /// </summary>
        private void BannerText(int tabIndex)
        {
            string methodname = "BannerText";
            try
            {
                switch (tabIndex)
                {
                    case 0:
                        lblReportTitle.Text = "Report Selection";
                        lblReportDesc.Text = "Select a report to schedule";
                        break;
                    case 1:
                        lblReportTitle.Text = "Search Criteria";
                        lblReportDesc.Text = "Specify the list of users and date range for collecting report data";
                        break;
                    case 2:
                        lblReportTitle.Text = "Search Criteria";
                        lblReportDesc.Text = "Specify the event, list of users and date range for collecting report data";
                        break;
                    case 3:
                        lblReportTitle.Text = "Search Criteria";
                        lblReportDesc.Text = "Specify the event and date range for collecting report data";
                        break;
                    case 4:
                        lblReportTitle.Text = "Search Criteria";
                        lblReportDesc.Text = "Specify the date range and list of users for collecting report data";
                        break;
                    case 5:
                        lblReportTitle.Text = "Delivery Options";
                        lblReportDesc.Text = "Select the report delivery option. You can Export the report using the options given below.";
                        break;
                    case 6:
                        lblReportTitle.Text = "Task Settings";
                        lblReportDesc.Text = "Enter a name for the task and specify scheduler settings";
                        break;
                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, err.Message);
            }
        }
        #endregion
    }
}
