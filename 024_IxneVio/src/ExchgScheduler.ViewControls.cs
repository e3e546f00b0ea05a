/*
 * Builds the wizard's report tree of thirteen bold category nodes, lays out the header and button
 * bar, then calls three further setup steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.DirectoryServices;
using System.Data.SQLite;
using System.Linq;
using System.Security.Principal;

namespace IxneVio
{
    public partial class ExchgScheduler : System.Windows.Forms.Form
    {
        /// <summary>
        /// Each report node carries a short Name key, such as DS01 or MB1, separate from its
        /// displayed Text.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchgScheduler));
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Top Users by Mailbox Size", 8, 8);
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Top Users by Mail Count", 8, 8);
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Top Public Folders by Size", 8, 8);
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Top Groups by Member Count", 8, 8);
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("List of Users with Admin Roles", 8, 8);
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("List of Groups", 8, 8);
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("List of Users", 8, 8);
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("List of External Users", 8, 8);
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("List of Mailboxes", 8, 8);
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("List of Shared Mailboxes", 8, 8);
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("List of Mobile Devices", 8, 8);
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("Recently Added Users", 8, 8);
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("Recently Added Groups", 8, 8);
            System.Windows.Forms.TreeNode treeNode14 = new System.Windows.Forms.TreeNode("Groups Managed by Non-Admin Users", 8, 8);
            System.Windows.Forms.TreeNode treeNode15 = new System.Windows.Forms.TreeNode("Dashboard Summary          ", 9, 9, new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7,
            treeNode8,
            treeNode9,
            treeNode10,
            treeNode11,
            treeNode12,
            treeNode13,
            treeNode14});
            System.Windows.Forms.TreeNode treeNode16 = new System.Windows.Forms.TreeNode("Mailbox General Information and Address Details", 8, 8);
            System.Windows.Forms.TreeNode treeNode17 = new System.Windows.Forms.TreeNode("Mailbox Created and Modified Dates", 8, 8);
            System.Windows.Forms.TreeNode treeNode18 = new System.Windows.Forms.TreeNode("Mailbox E-mail Addresses Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode19 = new System.Windows.Forms.TreeNode("Mailbox Exchange Settings Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode20 = new System.Windows.Forms.TreeNode("Mailbox Storage Quotas Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode21 = new System.Windows.Forms.TreeNode("Mailbox Delivery Options Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode22 = new System.Windows.Forms.TreeNode("Mailbox Permissions Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode23 = new System.Windows.Forms.TreeNode("Mailbox Size Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode24 = new System.Windows.Forms.TreeNode("Mailbox Last Logon ", 8, 8);
            System.Windows.Forms.TreeNode treeNode25 = new System.Windows.Forms.TreeNode("Mailbox Default Folder Security Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode26 = new System.Windows.Forms.TreeNode("Mailbox Folder Properties", 8, 8);
            System.Windows.Forms.TreeNode treeNode27 = new System.Windows.Forms.TreeNode("Mailbox Reports           ", 0, 0, new System.Windows.Forms.TreeNode[] {
            treeNode16,
            treeNode17,
            treeNode18,
            treeNode19,
            treeNode20,
            treeNode21,
            treeNode22,
            treeNode23,
            treeNode24,
            treeNode25,
            treeNode26});
            System.Windows.Forms.TreeNode treeNode28 = new System.Windows.Forms.TreeNode("Read Mail Items Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode29 = new System.Windows.Forms.TreeNode("Unread Mail Items Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode30 = new System.Windows.Forms.TreeNode("Deleted Mail Items Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode31 = new System.Windows.Forms.TreeNode("Deleted Mail Items for Recovery", 8, 8);
            System.Windows.Forms.TreeNode treeNode32 = new System.Windows.Forms.TreeNode("High Importance Mail Items Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode33 = new System.Windows.Forms.TreeNode("Low Importance Mail Items Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode34 = new System.Windows.Forms.TreeNode("Junk Mail Items Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode35 = new System.Windows.Forms.TreeNode("Mails from External Accounts", 8, 8);
            System.Windows.Forms.TreeNode treeNode36 = new System.Windows.Forms.TreeNode("Mails to External Accounts", 8, 8);
            System.Windows.Forms.TreeNode treeNode37 = new System.Windows.Forms.TreeNode("Send As and Send on Behalf Mails", 8, 8);
            System.Windows.Forms.TreeNode treeNode38 = new System.Windows.Forms.TreeNode("Mail Items Summary Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode39 = new System.Windows.Forms.TreeNode("Mail Item Details");
            System.Windows.Forms.TreeNode treeNode40 = new System.Windows.Forms.TreeNode("Mail Attachments");
            System.Windows.Forms.TreeNode treeNode41 = new System.Windows.Forms.TreeNode("Mail Item Reports          ", 4, 4, new System.Windows.Forms.TreeNode[] {
            treeNode28,
            treeNode29,
            treeNode30,
            treeNode31,
            treeNode32,
            treeNode33,
            treeNode34,
            treeNode35,
            treeNode36,
            treeNode37,
            treeNode38,
            treeNode39,
            treeNode40});
            System.Windows.Forms.TreeNode treeNode42 = new System.Windows.Forms.TreeNode("Group General Information and Address Details", 8, 8);
            System.Windows.Forms.TreeNode treeNode43 = new System.Windows.Forms.TreeNode("Group Created and Modified Dates", 8, 8);
            System.Windows.Forms.TreeNode treeNode44 = new System.Windows.Forms.TreeNode("Group E-mail Addresses Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode45 = new System.Windows.Forms.TreeNode("Group Exchange Settings Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode46 = new System.Windows.Forms.TreeNode("Group Members Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode47 = new System.Windows.Forms.TreeNode("Group Restrictions", 8, 8);
            System.Windows.Forms.TreeNode treeNode48 = new System.Windows.Forms.TreeNode("Group Reports              ", 2, 2, new System.Windows.Forms.TreeNode[] {
            treeNode42,
            treeNode43,
            treeNode44,
            treeNode45,
            treeNode46,
            treeNode47});
            System.Windows.Forms.TreeNode treeNode49 = new System.Windows.Forms.TreeNode("Public Folder General Settings Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode50 = new System.Windows.Forms.TreeNode("Public Folder Created and Modified Dates", 8, 8);
            System.Windows.Forms.TreeNode treeNode51 = new System.Windows.Forms.TreeNode("Public Folder E-mail Addresses Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode52 = new System.Windows.Forms.TreeNode("Public Folder Client Permissions Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode53 = new System.Windows.Forms.TreeNode("Public Folder Size Report", 8, 8);
            System.Windows.Forms.TreeNode treeNode54 = new System.Windows.Forms.TreeNode("Public Folder Reports         ", 5, 5, new System.Windows.Forms.TreeNode[] {
            treeNode49,
            treeNode50,
            treeNode51,
            treeNode52,
            treeNode53});
            System.Windows.Forms.TreeNode treeNode55 = new System.Windows.Forms.TreeNode("Organization", 8, 8);
            System.Windows.Forms.TreeNode treeNode56 = new System.Windows.Forms.TreeNode("License type by Users (Matrix Format)", 8, 8);
            System.Windows.Forms.TreeNode treeNode57 = new System.Windows.Forms.TreeNode("License type by users", 8, 8);
            System.Windows.Forms.TreeNode treeNode58 = new System.Windows.Forms.TreeNode("Users by license type", 8, 8);
            System.Windows.Forms.TreeNode treeNode59 = new System.Windows.Forms.TreeNode("License count by license type", 8, 8);
            System.Windows.Forms.TreeNode treeNode60 = new System.Windows.Forms.TreeNode("License count by Groups – Summary", 8, 8);
            System.Windows.Forms.TreeNode treeNode61 = new System.Windows.Forms.TreeNode("License Reports     ", 3, 3, new System.Windows.Forms.TreeNode[] {
            treeNode55,
            treeNode56,
            treeNode57,
            treeNode58,
            treeNode59,
            treeNode60});
            System.Windows.Forms.TreeNode treeNode62 = new System.Windows.Forms.TreeNode("Non-Owner Mailbox Access", 8, 8);
            System.Windows.Forms.TreeNode treeNode63 = new System.Windows.Forms.TreeNode("Shared Mailbox Access", 8, 8);
            System.Windows.Forms.TreeNode treeNode64 = new System.Windows.Forms.TreeNode("Security Reports          ", 10, 10, new System.Windows.Forms.TreeNode[] {
            treeNode62,
            treeNode63});
            System.Windows.Forms.TreeNode treeNode65 = new System.Windows.Forms.TreeNode("Inbound Mails", 8, 8);
            System.Windows.Forms.TreeNode treeNode66 = new System.Windows.Forms.TreeNode("Outbound Mails", 8, 8);
            System.Windows.Forms.TreeNode treeNode67 = new System.Windows.Forms.TreeNode("Total (Inbound and Outbound)", 8, 8);
            System.Windows.Forms.TreeNode treeNode68 = new System.Windows.Forms.TreeNode("Total Mail Count by Subject", 8, 8);
            System.Windows.Forms.TreeNode treeNode69 = new System.Windows.Forms.TreeNode("Total Mail Count by Size", 8, 8);
            System.Windows.Forms.TreeNode treeNode70 = new System.Windows.Forms.TreeNode("Total Mail Count by Keywords", 8, 8);
            System.Windows.Forms.TreeNode treeNode71 = new System.Windows.Forms.TreeNode("Read and Unread Mails", 8, 8);
            System.Windows.Forms.TreeNode treeNode72 = new System.Windows.Forms.TreeNode("Mail Importance", 8, 8);
            System.Windows.Forms.TreeNode treeNode73 = new System.Windows.Forms.TreeNode("Top Users by Mail Count", 8, 8);
            System.Windows.Forms.TreeNode treeNode74 = new System.Windows.Forms.TreeNode("Top Senders by Mail Count", 8, 8);
            System.Windows.Forms.TreeNode treeNode75 = new System.Windows.Forms.TreeNode("Top Receivers by Mail Count", 8, 8);
            System.Windows.Forms.TreeNode treeNode76 = new System.Windows.Forms.TreeNode("Mails On Non-Working Hours", 8, 8);
            System.Windows.Forms.TreeNode treeNode77 = new System.Windows.Forms.TreeNode("Mail Traffic Reports          ", 4, 4, new System.Windows.Forms.TreeNode[] {
            treeNode65,
            treeNode66,
            treeNode67,
            treeNode68,
            treeNode69,
            treeNode70,
            treeNode71,
            treeNode72,
            treeNode73,
            treeNode74,
            treeNode75,
            treeNode76});
            System.Windows.Forms.TreeNode treeNode78 = new System.Windows.Forms.TreeNode("Mail Size by Subject", 8, 8);
            System.Windows.Forms.TreeNode treeNode79 = new System.Windows.Forms.TreeNode("Top Users by Mailbox Size", 8, 8);
            System.Windows.Forms.TreeNode treeNode80 = new System.Windows.Forms.TreeNode("Mail Size Reports          ", 4, 4, new System.Windows.Forms.TreeNode[] {
            treeNode78,
            treeNode79});
            System.Windows.Forms.TreeNode treeNode81 = new System.Windows.Forms.TreeNode("Mail Count by Attachments", 8, 8);
            System.Windows.Forms.TreeNode treeNode82 = new System.Windows.Forms.TreeNode("Attachments by Subject", 8, 8);
            System.Windows.Forms.TreeNode treeNode83 = new System.Windows.Forms.TreeNode("Attachments by File Name", 8, 8);
            System.Windows.Forms.TreeNode treeNode84 = new System.Windows.Forms.TreeNode("Attachments by File Type", 8, 8);
            System.Windows.Forms.TreeNode treeNode85 = new System.Windows.Forms.TreeNode("Attachments by File Size", 8, 8);
            System.Windows.Forms.TreeNode treeNode86 = new System.Windows.Forms.TreeNode("Attachment Based Reports          ", 4, 4, new System.Windows.Forms.TreeNode[] {
            treeNode81,
            treeNode82,
            treeNode83,
            treeNode84,
            treeNode85});
            System.Windows.Forms.TreeNode treeNode87 = new System.Windows.Forms.TreeNode("Response Time Summary for Mailbox", 8, 8);
            System.Windows.Forms.TreeNode treeNode88 = new System.Windows.Forms.TreeNode("Response Time Summary for Distribution Group", 8, 8);
            System.Windows.Forms.TreeNode treeNode89 = new System.Windows.Forms.TreeNode("Response Time Summary for Shared Mailbox", 8, 8);
            System.Windows.Forms.TreeNode treeNode90 = new System.Windows.Forms.TreeNode("Response Time for mails from External users", 8, 8);
            System.Windows.Forms.TreeNode treeNode91 = new System.Windows.Forms.TreeNode("Response Time Reports          ", 5, 5, new System.Windows.Forms.TreeNode[] {
            treeNode87,
            treeNode88,
            treeNode89,
            treeNode90});
            System.Windows.Forms.TreeNode treeNode92 = new System.Windows.Forms.TreeNode("General Information of Resource Mailboxes", 8, 8);
            System.Windows.Forms.TreeNode treeNode93 = new System.Windows.Forms.TreeNode("Resource Mailbox Usage", 8, 8);
            System.Windows.Forms.TreeNode treeNode94 = new System.Windows.Forms.TreeNode("Top 10 Users by Mailbox Usage", 8, 8);
            System.Windows.Forms.TreeNode treeNode95 = new System.Windows.Forms.TreeNode("Resource Mailbox Reports             ", 4, 4, new System.Windows.Forms.TreeNode[] {
            treeNode92,
            treeNode93,
            treeNode94});
            System.Windows.Forms.TreeNode treeNode96 = new System.Windows.Forms.TreeNode("Active Users by Created Date", 8, 8);
            System.Windows.Forms.TreeNode treeNode97 = new System.Windows.Forms.TreeNode("Groups by Created Date", 8, 8);
            System.Windows.Forms.TreeNode treeNode98 = new System.Windows.Forms.TreeNode("Mailbox by Created Date", 8, 8);
            System.Windows.Forms.TreeNode treeNode99 = new System.Windows.Forms.TreeNode("Shared Mailbox by Created Date", 8, 8);
            System.Windows.Forms.TreeNode treeNode100 = new System.Windows.Forms.TreeNode("Public Folders by Created Date", 8, 8);
            System.Windows.Forms.TreeNode treeNode101 = new System.Windows.Forms.TreeNode("Provisioning Summary          ", 0, 0, new System.Windows.Forms.TreeNode[] {
            treeNode96,
            treeNode97,
            treeNode98,
            treeNode99,
            treeNode100});
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblReportDesc = new System.Windows.Forms.Label();
            this.lblReportTitle = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.loadingLabel = new System.Windows.Forms.Label();
            this.pgBar = new System.Windows.Forms.ProgressBar();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.tabScheduleWizard = new System.Windows.Forms.WizardPages();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.panel4 = new System.Windows.Forms.Panel();
            this.panel12 = new System.Windows.Forms.Panel();
            this.PnlChkSelectAll1 = new System.Windows.Forms.Panel();
            this.ChkSelectAll1 = new System.Windows.Forms.CheckBox();
            this.lblCustomReport = new System.Windows.Forms.Label();
            this.lvwCustomize = new System.Windows.Forms.ListView();
            this.lstFields = new System.Windows.Forms.ColumnHeader();
            this.txtCustomization = new System.Windows.Forms.TextBox();
            this.panel11 = new System.Windows.Forms.Panel();
            this.treeScheduleReports = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.panel6 = new System.Windows.Forms.Panel();
            this.NoDataLabel = new System.Windows.Forms.Label();
            this.RecipientsListview = new System.Windows.Forms.ListView();
            this.panel5 = new System.Windows.Forms.Panel();
            this.btnApplyFilter = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.lblDataCollectionTime = new System.Windows.Forms.Label();
            this.lblDataTime = new System.Windows.Forms.Label();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.panel9 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.rbyearly = new System.Windows.Forms.RadioButton();
            this.rbdaily = new System.Windows.Forms.RadioButton();
            this.rbmonthly = new System.Windows.Forms.RadioButton();
            this.rbweekly = new System.Windows.Forms.RadioButton();
            this.dateTimePicker2 = new System.Windows.Forms.DateTimePicker();
            this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.panel7 = new System.Windows.Forms.Panel();
            this.rdb90days = new System.Windows.Forms.RadioButton();
            this.rdb60days = new System.Windows.Forms.RadioButton();
            this.rdb30days = new System.Windows.Forms.RadioButton();
            this.rdb14days = new System.Windows.Forms.RadioButton();
            this.rdb7days = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.ResponseTimeSummaryPanel = new System.Windows.Forms.Panel();
            this.ResponseTimeSummaryGroupBox = new System.Windows.Forms.GroupBox();
            this.AutomatedMailBtn = new System.Windows.Forms.Button();
            this.chkCustomFoldersResponse = new System.Windows.Forms.CheckBox();
            this.chkSubFoldersResponse = new System.Windows.Forms.CheckBox();
            this.chkInternalConversation = new System.Windows.Forms.CheckBox();
            this.chkCcRecipient = new System.Windows.Forms.CheckBox();
            this.label53 = new System.Windows.Forms.Label();
            this.tabControl2 = new System.Windows.Forms.TabControl();
            this.tabPage8 = new System.Windows.Forms.TabPage();
            this.lstResponseWorkingHrs = new System.Windows.Forms.ListBox();
            this.label45 = new System.Windows.Forms.Label();
            this.btnResponseRemove = new System.Windows.Forms.Button();
            this.btnResponseAdd = new System.Windows.Forms.Button();
            this.panel17 = new System.Windows.Forms.Panel();
            this.label49 = new System.Windows.Forms.Label();
            this.dtResponseToPicker = new System.Windows.Forms.DateTimePicker();
            this.label50 = new System.Windows.Forms.Label();
            this.dtResponseFromPicker = new System.Windows.Forms.DateTimePicker();
            this.tabPage9 = new System.Windows.Forms.TabPage();
            this.chkResponseSaturday = new System.Windows.Forms.CheckBox();
            this.chkResponseFriday = new System.Windows.Forms.CheckBox();
            this.chkResponseThursday = new System.Windows.Forms.CheckBox();
            this.chkResponseWednesday = new System.Windows.Forms.CheckBox();
            this.chkResponseTuesday = new System.Windows.Forms.CheckBox();
            this.chkResponseMonday = new System.Windows.Forms.CheckBox();
            this.chkResponseSunday = new System.Windows.Forms.CheckBox();
            this.tabPage10 = new System.Windows.Forms.TabPage();
            this.dtResponseOtherHolidays = new System.Windows.Forms.MonthCalendar();
            this.lstOtherResponse = new System.Windows.Forms.ListBox();
            this.label51 = new System.Windows.Forms.Label();
            this.btnRemoveOtherResponse = new System.Windows.Forms.Button();
            this.btnAddOtherResponse = new System.Windows.Forms.Button();
            this.label52 = new System.Windows.Forms.Label();
            this.DatetimePickerResponseTimeToTime = new System.Windows.Forms.DateTimePicker();
            this.CheckboxResponseTimeExcludeAutoReply = new System.Windows.Forms.CheckBox();
            this.ComboBoxResponseTimeExceedValueLimit = new System.Windows.Forms.ComboBox();
            this.TextBoxResponseTimeLimtvalue = new System.Windows.Forms.TextBox();
            this.label43 = new System.Windows.Forms.Label();
            this.DatePIckerFromRespTimeSummary = new System.Windows.Forms.DateTimePicker();
            this.LableToResponseTimeSummary = new System.Windows.Forms.Label();
            this.LableResponseTimeSummaryFromDate = new System.Windows.Forms.Label();
            this.ComboBoxRespTimeSummaryDateRange = new System.Windows.Forms.ComboBox();
            this.LabelRespTimeDateRange = new System.Windows.Forms.Label();
            this.grpDateRange = new System.Windows.Forms.GroupBox();
            this.pnlMailboxFolders = new System.Windows.Forms.Panel();
            this.chkDeletedItems = new System.Windows.Forms.CheckBox();
            this.chkSentItems = new System.Windows.Forms.CheckBox();
            this.chkInbox = new System.Windows.Forms.CheckBox();
            this.label44 = new System.Windows.Forms.Label();
            this.pnlSummaryDetails = new System.Windows.Forms.Panel();
            this.lblReportView = new System.Windows.Forms.Label();
            this.rdbSummaryView = new System.Windows.Forms.RadioButton();
            this.rdnDetailsView = new System.Windows.Forms.RadioButton();
            this.chkCustomFolder = new System.Windows.Forms.CheckBox();
            this.chkSubFolders = new System.Windows.Forms.CheckBox();
            this.cbosummarize = new System.Windows.Forms.ComboBox();
            this.chksummarizeby = new System.Windows.Forms.CheckBox();
            this.dtPickerReceived2 = new System.Windows.Forms.DateTimePicker();
            this.dtPickerReceived1 = new System.Windows.Forms.DateTimePicker();
            this.lblValue = new System.Windows.Forms.Label();
            this.lblDateTimeTo = new System.Windows.Forms.Label();
            this.cboDateRangeselection = new System.Windows.Forms.ComboBox();
            this.lbldaterange = new System.Windows.Forms.Label();
            this.NwHrsPanel = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.NonWorkingHours = new System.Windows.Forms.TabPage();
            this.TimeRangeCollListBox = new System.Windows.Forms.ListBox();
            this.label39 = new System.Windows.Forms.Label();
            this.RemoveNwHrs = new System.Windows.Forms.Button();
            this.AddNwHrs = new System.Windows.Forms.Button();
            this.panel16 = new System.Windows.Forms.Panel();
            this.label37 = new System.Windows.Forms.Label();
            this.EndTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label38 = new System.Windows.Forms.Label();
            this.StartTimePicker = new System.Windows.Forms.DateTimePicker();
            this.Weeklyholidays = new System.Windows.Forms.TabPage();
            this.Saturday = new System.Windows.Forms.CheckBox();
            this.Friday = new System.Windows.Forms.CheckBox();
            this.Thursday = new System.Windows.Forms.CheckBox();
            this.Wednesday = new System.Windows.Forms.CheckBox();
            this.Tuesday = new System.Windows.Forms.CheckBox();
            this.Monday = new System.Windows.Forms.CheckBox();
            this.Sunday = new System.Windows.Forms.CheckBox();
            this.OtherHolidays = new System.Windows.Forms.TabPage();
            this.OtherHolidaysPicker = new System.Windows.Forms.MonthCalendar();
            this.OtherHolidaysListBox = new System.Windows.Forms.ListBox();
            this.label41 = new System.Windows.Forms.Label();
            this.RemoveDate = new System.Windows.Forms.Button();
            this.AddDate = new System.Windows.Forms.Button();
            this.label40 = new System.Windows.Forms.Label();
            this.label36 = new System.Windows.Forms.Label();
            this.NWHrsSentItems = new System.Windows.Forms.RadioButton();
            this.NWHrsIndox = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.NWhrsSummarizeCboBox = new System.Windows.Forms.ComboBox();
            this.NwhrsChk_Box = new System.Windows.Forms.CheckBox();
            this.ToDatePicker = new System.Windows.Forms.DateTimePicker();
            this.FromDatePicker = new System.Windows.Forms.DateTimePicker();
            this.label19 = new System.Windows.Forms.Label();
            this.label20 = new System.Windows.Forms.Label();
            this.DateRangeCombo = new System.Windows.Forms.ComboBox();
            this.label21 = new System.Windows.Forms.Label();
            this.ResMBallInputsPanel = new System.Windows.Forms.Panel();
            this.ResMbPanel = new System.Windows.Forms.GroupBox();
            this.EventEndDate = new System.Windows.Forms.RadioButton();
            this.EventStartDate = new System.Windows.Forms.RadioButton();
            this.EventCreatedDate = new System.Windows.Forms.RadioButton();
            this.label42 = new System.Windows.Forms.Label();
            this.BoxResMBSummarizeCboBox = new System.Windows.Forms.ComboBox();
            this.ResSummarizeChkBx = new System.Windows.Forms.CheckBox();
            this.ResMBToPicker = new System.Windows.Forms.DateTimePicker();
            this.ResMBFromPicker = new System.Windows.Forms.DateTimePicker();
            this.label46 = new System.Windows.Forms.Label();
            this.label47 = new System.Windows.Forms.Label();
            this.ResourceMailboxDTRangecombo = new System.Windows.Forms.ComboBox();
            this.label48 = new System.Windows.Forms.Label();
            this.grpconversation = new System.Windows.Forms.GroupBox();
            this.numUserNumeric = new System.Windows.Forms.NumericUpDown();
            this.btnAdditionalFilter = new System.Windows.Forms.Button();
            this.btnExcludeTime = new System.Windows.Forms.Button();
            this.label17 = new System.Windows.Forms.Label();
            this.cbWeekingly = new System.Windows.Forms.ComboBox();
            this.chkBoxExternalAllow = new System.Windows.Forms.CheckBox();
            this.StopTillText = new System.Windows.Forms.DateTimePicker();
            this.StopTimeText = new System.Windows.Forms.DateTimePicker();
            this.label14 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.cbBoxCustomDate = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.grpProvisionSummary = new System.Windows.Forms.GroupBox();
            this.ChkIncludeShared = new System.Windows.Forms.CheckBox();
            this.rbtnmonthofyear = new System.Windows.Forms.RadioButton();
            this.rbtnyear = new System.Windows.Forms.RadioButton();
            this.rbtnmonth = new System.Windows.Forms.RadioButton();
            this.rbtndayofweek = new System.Windows.Forms.RadioButton();
            this.rbtnweek = new System.Windows.Forms.RadioButton();
            this.rbtnday = new System.Windows.Forms.RadioButton();
            this.lblSummarize = new System.Windows.Forms.Label();
            this.dtToSummary = new System.Windows.Forms.DateTimePicker();
            this.dtFromSummary = new System.Windows.Forms.DateTimePicker();
            this.lblfromsum = new System.Windows.Forms.Label();
            this.lbltosum = new System.Windows.Forms.Label();
            this.cboDaterangesummary = new System.Windows.Forms.ComboBox();
            this.lbldtcreation = new System.Windows.Forms.Label();
            this.grpattchfileext = new System.Windows.Forms.GroupBox();
            this.label13 = new System.Windows.Forms.Label();
            this.chkallfiletypes = new System.Windows.Forms.CheckBox();
            this.chkpdffiles = new System.Windows.Forms.CheckBox();
            this.chkofficefiles = new System.Windows.Forms.CheckBox();
            this.chkzipfiles = new System.Windows.Forms.CheckBox();
            this.chkimagefiles = new System.Windows.Forms.CheckBox();
            this.chkothertypes = new System.Windows.Forms.CheckBox();
            this.grpattachfilename = new System.Windows.Forms.GroupBox();
            this.panel14 = new System.Windows.Forms.Panel();
            this.AttachmentGrid = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn33 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn34 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewImageColumn3 = new System.Windows.Forms.DataGridViewImageColumn();
            this.btnAddAttach = new System.Windows.Forms.Button();
            this.txtattchfilename = new System.Windows.Forms.TextBox();
            this.cboattchcondition = new System.Windows.Forms.ComboBox();
            this.lblAttchFileName = new System.Windows.Forms.Label();
            this.grpattchfilesize = new System.Windows.Forms.GroupBox();
            this.label11 = new System.Windows.Forms.Label();
            this.cboattchtosize = new System.Windows.Forms.ComboBox();
            this.cboattchfromsize = new System.Windows.Forms.ComboBox();
            this.nupattchtosize = new System.Windows.Forms.NumericUpDown();
            this.nupattchfromsize = new System.Windows.Forms.NumericUpDown();
            this.cboattchsizecondition = new System.Windows.Forms.ComboBox();
            this.lblattchfilesize = new System.Windows.Forms.Label();
            this.grpRecipients = new System.Windows.Forms.GroupBox();
            this.panel15 = new System.Windows.Forms.Panel();
            this.RecipientsGrid = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn29 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn30 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn31 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewImageColumn2 = new System.Windows.Forms.DataGridViewImageColumn();
            this.btnAddRecipt = new System.Windows.Forms.Button();
            this.grpBodyKeywords = new System.Windows.Forms.GroupBox();
            this.cboBodyCriteria = new System.Windows.Forms.ComboBox();
            this.txtBodyCriteria = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.grpMailItemSize = new System.Windows.Forms.GroupBox();
            this.panel13 = new System.Windows.Forms.Panel();
            this.label12 = new System.Windows.Forms.Label();
            this.cbotosize = new System.Windows.Forms.ComboBox();
            this.cbofromsize = new System.Windows.Forms.ComboBox();
            this.nudtosize = new System.Windows.Forms.NumericUpDown();
            this.nudfromsize = new System.Windows.Forms.NumericUpDown();
            this.cboItemSizeCriteria = new System.Windows.Forms.ComboBox();
            this.lblSize = new System.Windows.Forms.Label();
            this.rbtnsizedistribution = new System.Windows.Forms.RadioButton();
            this.rbtnspecifiedsizerange = new System.Windows.Forms.RadioButton();
            this.rbtnwithoutsizerange = new System.Windows.Forms.RadioButton();
            this.grpSubjectCriteria = new System.Windows.Forms.GroupBox();
            this.CboSubjectCriteria = new System.Windows.Forms.ComboBox();
            this.txtSubjectCriteria = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.tabDeliveryOptions = new System.Windows.Forms.TabControl();
            this.tabExport = new System.Windows.Forms.TabPage();
            this.panel8 = new System.Windows.Forms.Panel();
            this.rdbExportRename = new System.Windows.Forms.RadioButton();
            this.rdbExportOverwrite = new System.Windows.Forms.RadioButton();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnSaveAs = new System.Windows.Forms.Button();
            this.txtExportPath = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.chkExport = new System.Windows.Forms.CheckBox();
            this.tabEmail = new System.Windows.Forms.TabPage();
            this.pnlEmailreport = new System.Windows.Forms.Panel();
            this.rbtnSendEmailtoOwner = new System.Windows.Forms.RadioButton();
            this.btnViewOwners = new System.Windows.Forms.Button();
            this.pnlEmail = new System.Windows.Forms.Panel();
            this.txtBodyCOntent = new System.Windows.Forms.TextBox();
            this.label27 = new System.Windows.Forms.Label();
            this.chkCompress = new System.Windows.Forms.CheckBox();
            this.cmbAttachmentFormat = new System.Windows.Forms.ComboBox();
            this.label26 = new System.Windows.Forms.Label();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.label25 = new System.Windows.Forms.Label();
            this.txtTo = new System.Windows.Forms.TextBox();
            this.label24 = new System.Windows.Forms.Label();
            this.txtFrom = new System.Windows.Forms.TextBox();
            this.label23 = new System.Windows.Forms.Label();
            this.txtSmtp = new System.Windows.Forms.TextBox();
            this.label22 = new System.Windows.Forms.Label();
            this.rbtnManualEmail = new System.Windows.Forms.RadioButton();
            this.panelOwnerExport = new System.Windows.Forms.Panel();
            this.chkownerCompress = new System.Windows.Forms.CheckBox();
            this.cmbownerAttachment = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();
            this.chkEmail = new System.Windows.Forms.CheckBox();
            this.tabPage7 = new System.Windows.Forms.TabPage();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.txtTaskName = new System.Windows.Forms.TextBox();
            this.label28 = new System.Windows.Forms.Label();
            this.grpScheduleSettings = new System.Windows.Forms.GroupBox();
            this.panel10 = new System.Windows.Forms.Panel();
            this.grpScheduleInfoIdle = new System.Windows.Forms.GroupBox();
            this.UDMin = new System.Windows.Forms.NumericUpDown();
            this.label29 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.grpScheduleInfoOnce = new System.Windows.Forms.GroupBox();
            this.label31 = new System.Windows.Forms.Label();
            this.DtpOnce = new System.Windows.Forms.DateTimePicker();
            this.grpScheduleInfoWeekly = new System.Windows.Forms.GroupBox();
            this.UDWeek = new System.Windows.Forms.NumericUpDown();
            this.chkTuesday = new System.Windows.Forms.CheckBox();
            this.chkWednessday = new System.Windows.Forms.CheckBox();
            this.chkThursday = new System.Windows.Forms.CheckBox();
            this.chkFriday = new System.Windows.Forms.CheckBox();
            this.chkSaturday = new System.Windows.Forms.CheckBox();
            this.chkSunday = new System.Windows.Forms.CheckBox();
            this.chkMonday = new System.Windows.Forms.CheckBox();
            this.label32 = new System.Windows.Forms.Label();
            this.label33 = new System.Windows.Forms.Label();
            this.grpScheduleInfoMonthly = new System.Windows.Forms.GroupBox();
            this.cmdMonths = new System.Windows.Forms.Button();
            this.OptDay = new System.Windows.Forms.RadioButton();
            this.OptThe = new System.Windows.Forms.RadioButton();
            this.cboWeek = new System.Windows.Forms.ComboBox();
            this.label34 = new System.Windows.Forms.Label();
            this.label35 = new System.Windows.Forms.Label();
            this.UDMonthDay = new System.Windows.Forms.NumericUpDown();
            this.cboday = new System.Windows.Forms.ComboBox();
            this.grpScheduleInfoDaily = new System.Windows.Forms.GroupBox();
            this.UdDay = new System.Windows.Forms.NumericUpDown();
            this.lblEvery = new System.Windows.Forms.Label();
            this.lblDays = new System.Windows.Forms.Label();
            this.dtpStartTime = new System.Windows.Forms.DateTimePicker();
            this.lblStartTime = new System.Windows.Forms.Label();
            this.drpScheduleType = new System.Windows.Forms.ComboBox();
            this.lblScheduleSettings = new System.Windows.Forms.Label();
            this.lblTaskName = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.errorProv = new System.Windows.Forms.ErrorProvider(this.components);
            this.backgroundWorker2 = new System.ComponentModel.BackgroundWorker();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.tabScheduleWizard.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panel4.SuspendLayout();
            this.panel12.SuspendLayout();
            this.PnlChkSelectAll1.SuspendLayout();
            this.panel11.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel5.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.panel9.SuspendLayout();
            this.tabPage4.SuspendLayout();
            this.panel7.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.ResponseTimeSummaryPanel.SuspendLayout();
            this.ResponseTimeSummaryGroupBox.SuspendLayout();
            this.tabControl2.SuspendLayout();
            this.tabPage8.SuspendLayout();
            this.panel17.SuspendLayout();
            this.tabPage9.SuspendLayout();
            this.tabPage10.SuspendLayout();
            this.grpDateRange.SuspendLayout();
            this.pnlMailboxFolders.SuspendLayout();
            this.pnlSummaryDetails.SuspendLayout();
            this.NwHrsPanel.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.NonWorkingHours.SuspendLayout();
            this.panel16.SuspendLayout();
            this.Weeklyholidays.SuspendLayout();
            this.OtherHolidays.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.ResMBallInputsPanel.SuspendLayout();
            this.ResMbPanel.SuspendLayout();
            this.grpconversation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUserNumeric)).BeginInit();
            this.grpProvisionSummary.SuspendLayout();
            this.grpattchfileext.SuspendLayout();
            this.grpattachfilename.SuspendLayout();
            this.panel14.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AttachmentGrid)).BeginInit();
            this.grpattchfilesize.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nupattchtosize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nupattchfromsize)).BeginInit();
            this.grpRecipients.SuspendLayout();
            this.panel15.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.RecipientsGrid)).BeginInit();
            this.grpBodyKeywords.SuspendLayout();
            this.grpMailItemSize.SuspendLayout();
            this.panel13.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudtosize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudfromsize)).BeginInit();
            this.grpSubjectCriteria.SuspendLayout();
            this.tabPage6.SuspendLayout();
            this.tabDeliveryOptions.SuspendLayout();
            this.tabExport.SuspendLayout();
            this.panel8.SuspendLayout();
            this.tabEmail.SuspendLayout();
            this.pnlEmailreport.SuspendLayout();
            this.pnlEmail.SuspendLayout();
            this.panelOwnerExport.SuspendLayout();
            this.tabPage7.SuspendLayout();
            this.grpScheduleSettings.SuspendLayout();
            this.panel10.SuspendLayout();
            this.grpScheduleInfoIdle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UDMin)).BeginInit();
            this.grpScheduleInfoOnce.SuspendLayout();
            this.grpScheduleInfoWeekly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UDWeek)).BeginInit();
            this.grpScheduleInfoMonthly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UDMonthDay)).BeginInit();
            this.grpScheduleInfoDaily.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UdDay)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProv)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.lblReportDesc);
            this.panel1.Controls.Add(this.lblReportTitle);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(692, 74);
            this.panel1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(635, 11);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(48, 50);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // lblReportDesc
            // 
            this.lblReportDesc.AutoSize = true;
            this.lblReportDesc.BackColor = System.Drawing.Color.Transparent;
            this.lblReportDesc.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReportDesc.Location = new System.Drawing.Point(21, 37);
            this.lblReportDesc.Name = "lblReportDesc";
            this.lblReportDesc.Size = new System.Drawing.Size(35, 13);
            this.lblReportDesc.TabIndex = 1;
            this.lblReportDesc.Text = "label2";
            // 
            // lblReportTitle
            // 
            this.lblReportTitle.AutoSize = true;
            this.lblReportTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblReportTitle.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReportTitle.Location = new System.Drawing.Point(12, 9);
            this.lblReportTitle.Name = "lblReportTitle";
            this.lblReportTitle.Size = new System.Drawing.Size(55, 18);
            this.lblReportTitle.TabIndex = 0;
            this.lblReportTitle.Text = "label1";
            // 
            // panel2
            // 
            this.panel2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel2.BackgroundImage")));
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Controls.Add(this.loadingLabel);
            this.panel2.Controls.Add(this.pgBar);
            this.panel2.Controls.Add(this.btnBack);
            this.panel2.Controls.Add(this.btnNext);
            this.panel2.Controls.Add(this.btnFinish);
            this.panel2.Controls.Add(this.chkSelectAll);
            this.panel2.Controls.Add(this.btnCancel);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 517);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(692, 33);
            this.panel2.TabIndex = 1;
            // 
            // loadingLabel
            // 
            this.loadingLabel.AutoSize = true;
            this.loadingLabel.BackColor = System.Drawing.Color.Transparent;
            this.loadingLabel.Location = new System.Drawing.Point(7, 9);
            this.loadingLabel.Name = "loadingLabel";
            this.loadingLabel.Size = new System.Drawing.Size(50, 13);
            this.loadingLabel.TabIndex = 5;
            this.loadingLabel.Text = "loading...";
            this.loadingLabel.Visible = false;
            // 
            // pgBar
            // 
            this.pgBar.Location = new System.Drawing.Point(57, 5);
            this.pgBar.Name = "pgBar";
            this.pgBar.Size = new System.Drawing.Size(124, 23);
            this.pgBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pgBar.TabIndex = 4;
            this.pgBar.Visible = false;
            // 
            // btnBack
            // 
            this.btnBack.Enabled = false;
            this.btnBack.Location = new System.Drawing.Point(365, 5);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(75, 23);
            this.btnBack.TabIndex = 3;
            this.btnBack.Text = "Back";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(446, 5);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 2;
            this.btnNext.Text = "Next";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnFinish
            // 
            this.btnFinish.Enabled = false;
            this.btnFinish.Location = new System.Drawing.Point(527, 5);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(75, 23);
            this.btnFinish.TabIndex = 1;
            this.btnFinish.Text = "Finish";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // chkSelectAll
            // 
            this.chkSelectAll.AutoSize = true;
            this.chkSelectAll.BackColor = System.Drawing.Color.Transparent;
            this.chkSelectAll.Enabled = false;
            this.chkSelectAll.Location = new System.Drawing.Point(4, 9);
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.Size = new System.Drawing.Size(70, 17);
            this.chkSelectAll.TabIndex = 21;
            this.chkSelectAll.Text = "Select All";
            this.chkSelectAll.UseVisualStyleBackColor = false;
            this.chkSelectAll.Visible = false;
            this.chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged_1);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(608, 5);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // panel3
            // 
            this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel3.Controls.Add(this.tabScheduleWizard);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 74);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(692, 443);
            this.panel3.TabIndex = 2;
            // 
            // tabScheduleWizard
            // 
            this.tabScheduleWizard.Controls.Add(this.tabPage1);
            this.tabScheduleWizard.Controls.Add(this.tabPage2);
            this.tabScheduleWizard.Controls.Add(this.tabPage3);
            this.tabScheduleWizard.Controls.Add(this.tabPage4);
            this.tabScheduleWizard.Controls.Add(this.tabPage5);
            this.tabScheduleWizard.Controls.Add(this.tabPage6);
            this.tabScheduleWizard.Controls.Add(this.tabPage7);
            this.tabScheduleWizard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabScheduleWizard.Location = new System.Drawing.Point(0, 0);
            this.tabScheduleWizard.Name = "tabScheduleWizard";
            this.tabScheduleWizard.SelectedIndex = 0;
            this.tabScheduleWizard.Size = new System.Drawing.Size(690, 441);
            this.tabScheduleWizard.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.panel4);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(682, 415);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "0";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.panel12);
            this.panel4.Controls.Add(this.panel11);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(3, 3);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(676, 409);
            this.panel4.TabIndex = 0;
            // 
            // panel12
            // 
            this.panel12.Controls.Add(this.PnlChkSelectAll1);
            this.panel12.Controls.Add(this.lblCustomReport);
            this.panel12.Controls.Add(this.lvwCustomize);
            this.panel12.Controls.Add(this.txtCustomization);
            this.panel12.Location = new System.Drawing.Point(411, 0);
            this.panel12.Name = "panel12";
            this.panel12.Size = new System.Drawing.Size(272, 403);
            this.panel12.TabIndex = 6;
            // 
            // PnlChkSelectAll1
            // 
            this.PnlChkSelectAll1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PnlChkSelectAll1.Controls.Add(this.ChkSelectAll1);
            this.PnlChkSelectAll1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PnlChkSelectAll1.Location = new System.Drawing.Point(0, 20);
            this.PnlChkSelectAll1.Name = "PnlChkSelectAll1";
            this.PnlChkSelectAll1.Size = new System.Drawing.Size(270, 23);
            this.PnlChkSelectAll1.TabIndex = 7;
            // 
            // ChkSelectAll1
            // 
            this.ChkSelectAll1.AutoSize = true;
            this.ChkSelectAll1.Location = new System.Drawing.Point(4, 3);
            this.ChkSelectAll1.Name = "ChkSelectAll1";
            this.ChkSelectAll1.Size = new System.Drawing.Size(69, 17);
            this.ChkSelectAll1.TabIndex = 7;
            this.ChkSelectAll1.Text = "Select All";
            this.ChkSelectAll1.UseVisualStyleBackColor = true;
            this.ChkSelectAll1.CheckedChanged += new System.EventHandler(this.ChkSelectAll1_CheckedChanged);
            // 
            // lblCustomReport
            // 
            this.lblCustomReport.AutoSize = true;
            this.lblCustomReport.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCustomReport.Location = new System.Drawing.Point(0, 4);
            this.lblCustomReport.Name = "lblCustomReport";
            this.lblCustomReport.Size = new System.Drawing.Size(88, 13);
            this.lblCustomReport.TabIndex = 3;
            this.lblCustomReport.Text = "Custom Fields:";
            // 
            // lvwCustomize
            // 
            this.lvwCustomize.CheckBoxes = true;
            this.lvwCustomize.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.lstFields});
            this.lvwCustomize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvwCustomize.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvwCustomize.Location = new System.Drawing.Point(0, 43);
            this.lvwCustomize.Name = "lvwCustomize";
            this.lvwCustomize.OwnerDraw = true;
            this.lvwCustomize.Size = new System.Drawing.Size(270, 357);
            this.lvwCustomize.TabIndex = 0;
            this.lvwCustomize.UseCompatibleStateImageBehavior = false;
            this.lvwCustomize.View = System.Windows.Forms.View.Details;
            this.lvwCustomize.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.lvwCustomize_DrawItem);
            this.lvwCustomize.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvwCustomize_ItemChecked);
            // 
            // lstFields
            // 
            this.lstFields.Text = "Select All";
            this.lstFields.Width = 240;
            // 
            // txtCustomization
            // 
            this.txtCustomization.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtCustomization.Location = new System.Drawing.Point(0, 0);
            this.txtCustomization.Multiline = true;
            this.txtCustomization.Name = "txtCustomization";
            this.txtCustomization.Size = new System.Drawing.Size(270, 403);
            this.txtCustomization.TabIndex = 1;
            this.txtCustomization.Text = "Customization is not available for this report.";
            this.txtCustomization.Visible = false;
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.treeScheduleReports);
            this.panel11.Location = new System.Drawing.Point(0, 0);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(405, 403);
            this.panel11.TabIndex = 5;
            // 
            // treeScheduleReports
            // 
            this.treeScheduleReports.BackColor = System.Drawing.Color.White;
            this.treeScheduleReports.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScheduleReports.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.treeScheduleReports.ImageIndex = 0;
            this.treeScheduleReports.ImageList = this.imageList1;
            this.treeScheduleReports.ItemHeight = 25;
            this.treeScheduleReports.Location = new System.Drawing.Point(0, 0);
            this.treeScheduleReports.Name = "treeScheduleReports";
            treeNode1.ImageIndex = 8;
            treeNode1.Name = "DS01";
            treeNode1.SelectedImageIndex = 8;
            treeNode1.Text = "Top Users by Mailbox Size";
            treeNode2.ImageIndex = 8;
            treeNode2.Name = "DS02";
            treeNode2.SelectedImageIndex = 8;
            treeNode2.Text = "Top Users by Mail Count";
            treeNode3.ImageIndex = 8;
            treeNode3.Name = "DS07";
            treeNode3.SelectedImageIndex = 8;
            treeNode3.Text = "Top Public Folders by Size";
            treeNode4.ImageIndex = 8;
            treeNode4.Name = "DS24";
            treeNode4.SelectedImageIndex = 8;
            treeNode4.Text = "Top Groups by Member Count";
            treeNode5.ImageIndex = 8;
            treeNode5.Name = "DS10";
            treeNode5.SelectedImageIndex = 8;
            treeNode5.Text = "List of Users with Admin Roles";
            treeNode6.ImageIndex = 8;
            treeNode6.Name = "DS11";
            treeNode6.SelectedImageIndex = 8;
            treeNode6.Text = "List of Groups";
            treeNode7.ImageIndex = 8;
            treeNode7.Name = "DS13";
            treeNode7.SelectedImageIndex = 8;
            treeNode7.Text = "List of Users";
            treeNode8.ImageIndex = 8;
            treeNode8.Name = "DSExternal";
            treeNode8.SelectedImageIndex = 8;
            treeNode8.Text = "List of External Users";
            treeNode9.ImageIndex = 8;
            treeNode9.Name = "DSMailbox";
            treeNode9.SelectedImageIndex = 8;
            treeNode9.Text = "List of Mailboxes";
            treeNode10.ImageIndex = 8;
            treeNode10.Name = "DS14";
            treeNode10.SelectedImageIndex = 8;
            treeNode10.Text = "List of Shared Mailboxes";
            treeNode11.ImageIndex = 8;
            treeNode11.Name = "DS12";
            treeNode11.SelectedImageIndex = 8;
            treeNode11.Text = "List of Mobile Devices";
            treeNode12.ImageIndex = 8;
            treeNode12.Name = "DS16";
            treeNode12.SelectedImageIndex = 8;
            treeNode12.Text = "Recently Added Users";
            treeNode13.ImageIndex = 8;
            treeNode13.Name = "DSRecentGroups";
            treeNode13.SelectedImageIndex = 8;
            treeNode13.Text = "Recently Added Groups";
            treeNode14.ImageIndex = 8;
            treeNode14.Name = "DS19";
            treeNode14.SelectedImageIndex = 8;
            treeNode14.Text = "Groups Managed by Non-Admin Users";
            treeNode15.ImageIndex = 9;
            treeNode15.Name = "Dashboard";
            treeNode15.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode15.SelectedImageIndex = 9;
            treeNode15.Text = "Dashboard Summary          ";
            treeNode16.ImageIndex = 8;
            treeNode16.Name = "MB1";
            treeNode16.SelectedImageIndex = 8;
            treeNode16.Text = "Mailbox General Information and Address Details";
            treeNode17.ImageIndex = 8;
            treeNode17.Name = "MB2";
            treeNode17.SelectedImageIndex = 8;
            treeNode17.Text = "Mailbox Created and Modified Dates";
            treeNode18.ImageIndex = 8;
            treeNode18.Name = "MB3";
            treeNode18.SelectedImageIndex = 8;
            treeNode18.Text = "Mailbox E-mail Addresses Report";
            treeNode19.ImageIndex = 8;
            treeNode19.Name = "MB4";
            treeNode19.SelectedImageIndex = 8;
            treeNode19.Text = "Mailbox Exchange Settings Report";
            treeNode20.ImageIndex = 8;
            treeNode20.Name = "MB8";
            treeNode20.SelectedImageIndex = 8;
            treeNode20.Text = "Mailbox Storage Quotas Report";
            treeNode21.ImageIndex = 8;
            treeNode21.Name = "MB9";
            treeNode21.SelectedImageIndex = 8;
            treeNode21.Text = "Mailbox Delivery Options Report";
            treeNode22.ImageIndex = 8;
            treeNode22.Name = "MB10";
            treeNode22.SelectedImageIndex = 8;
            treeNode22.Text = "Mailbox Permissions Report";
            treeNode23.ImageIndex = 8;
            treeNode23.Name = "MB14";
            treeNode23.SelectedImageIndex = 8;
            treeNode23.Text = "Mailbox Size Report";
            treeNode24.ImageIndex = 8;
            treeNode24.Name = "MBL20";
            treeNode24.SelectedImageIndex = 8;
            treeNode24.Text = "Mailbox Last Logon ";
            treeNode25.ImageIndex = 8;
            treeNode25.Name = "MB15";
            treeNode25.SelectedImageIndex = 8;
            treeNode25.Text = "Mailbox Default Folder Security Report";
            treeNode26.ImageIndex = 8;
            treeNode26.Name = "MB17";
            treeNode26.SelectedImageIndex = 8;
            treeNode26.Text = "Mailbox Folder Properties";
            treeNode27.ImageIndex = 0;
            treeNode27.Name = "mailbox1";
            treeNode27.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode27.SelectedImageIndex = 0;
            treeNode27.Text = "Mailbox Reports           ";
            treeNode28.ImageIndex = 8;
            treeNode28.Name = "MI1";
            treeNode28.SelectedImageIndex = 8;
            treeNode28.Text = "Read Mail Items Report";
            treeNode29.ImageIndex = 8;
            treeNode29.Name = "MI2";
            treeNode29.SelectedImageIndex = 8;
            treeNode29.Text = "Unread Mail Items Report";
            treeNode30.ImageIndex = 8;
            treeNode30.Name = "MI3";
            treeNode30.SelectedImageIndex = 8;
            treeNode30.Text = "Deleted Mail Items Report";
            treeNode31.ImageIndex = 8;
            treeNode31.Name = "DMI3";
            treeNode31.SelectedImageIndex = 8;
            treeNode31.Text = "Deleted Mail Items for Recovery";
            treeNode32.ImageIndex = 8;
            treeNode32.Name = "MI4";
            treeNode32.SelectedImageIndex = 8;
            treeNode32.Text = "High Importance Mail Items Report";
            treeNode33.ImageIndex = 8;
            treeNode33.Name = "MI5";
            treeNode33.SelectedImageIndex = 8;
            treeNode33.Text = "Low Importance Mail Items Report";
            treeNode34.ImageIndex = 8;
            treeNode34.Name = "MI6";
            treeNode34.SelectedImageIndex = 8;
            treeNode34.Text = "Junk Mail Items Report";
            treeNode35.ImageIndex = 8;
            treeNode35.Name = "MI7";
            treeNode35.SelectedImageIndex = 8;
            treeNode35.Text = "Mails from External Accounts";
            treeNode36.ImageIndex = 8;
            treeNode36.Name = "MI8";
            treeNode36.SelectedImageIndex = 8;
            treeNode36.Text = "Mails to External Accounts";
            treeNode37.ImageIndex = 8;
            treeNode37.Name = "MI10";
            treeNode37.SelectedImageIndex = 8;
            treeNode37.Text = "Send As and Send on Behalf Mails";
            treeNode38.ImageIndex = 8;
            treeNode38.Name = "MI9";
            treeNode38.SelectedImageIndex = 8;
            treeNode38.Text = "Mail Items Summary Report";
            treeNode39.ImageIndex = 8;
            treeNode39.Name = "MI12";
            treeNode39.SelectedImageKey = "Mimetype-log-icon (1).png";
            treeNode39.Text = "Mail Item Details";
            treeNode40.ImageIndex = 8;
            treeNode40.Name = "MI13";
            treeNode40.SelectedImageKey = "Mimetype-log-icon (1).png";
            treeNode40.Text = "Mail Attachments";
            treeNode41.ImageIndex = 4;
            treeNode41.Name = "mailitem1";
            treeNode41.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode41.SelectedImageIndex = 4;
            treeNode41.Text = "Mail Item Reports          ";
            treeNode42.ImageIndex = 8;
            treeNode42.Name = "DG1";
            treeNode42.SelectedImageIndex = 8;
            treeNode42.Text = "Group General Information and Address Details";
            treeNode43.ImageIndex = 8;
            treeNode43.Name = "DG2";
            treeNode43.SelectedImageIndex = 8;
            treeNode43.Text = "Group Created and Modified Dates";
            treeNode44.ImageIndex = 8;
            treeNode44.Name = "DG3";
            treeNode44.SelectedImageIndex = 8;
            treeNode44.Text = "Group E-mail Addresses Report";
            treeNode45.ImageIndex = 8;
            treeNode45.Name = "DG4";
            treeNode45.SelectedImageIndex = 8;
            treeNode45.Text = "Group Exchange Settings Report";
            treeNode46.ImageIndex = 8;
            treeNode46.Name = "DG8";
            treeNode46.SelectedImageIndex = 8;
            treeNode46.Text = "Group Members Report";
            treeNode47.ImageIndex = 8;
            treeNode47.Name = "DG9";
            treeNode47.SelectedImageIndex = 8;
            treeNode47.Text = "Group Restrictions";
            treeNode48.ImageIndex = 2;
            treeNode48.Name = "groups1";
            treeNode48.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode48.SelectedImageIndex = 2;
            treeNode48.Text = "Group Reports              ";
            treeNode49.ImageIndex = 8;
            treeNode49.Name = "PF1";
            treeNode49.SelectedImageIndex = 8;
            treeNode49.Text = "Public Folder General Settings Report";
            treeNode50.ImageIndex = 8;
            treeNode50.Name = "PF2";
            treeNode50.SelectedImageIndex = 8;
            treeNode50.Text = "Public Folder Created and Modified Dates";
            treeNode51.ImageIndex = 8;
            treeNode51.Name = "PF3";
            treeNode51.SelectedImageIndex = 8;
            treeNode51.Text = "Public Folder E-mail Addresses Report";
            treeNode52.ImageIndex = 8;
            treeNode52.Name = "PF9";
            treeNode52.SelectedImageIndex = 8;
            treeNode52.Text = "Public Folder Client Permissions Report";
            treeNode53.ImageIndex = 8;
            treeNode53.Name = "PF10";
            treeNode53.SelectedImageIndex = 8;
            treeNode53.Text = "Public Folder Size Report";
            treeNode54.ImageIndex = 5;
            treeNode54.Name = "publicfolders1";
            treeNode54.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode54.SelectedImageIndex = 5;
            treeNode54.Text = "Public Folder Reports         ";
            treeNode55.ImageIndex = 8;
            treeNode55.Name = "LI1";
            treeNode55.SelectedImageIndex = 8;
            treeNode55.Text = "Organization";
            treeNode56.ImageIndex = 8;
            treeNode56.Name = "LI9";
            treeNode56.SelectedImageIndex = 8;
            treeNode56.Text = "License type by Users (Matrix Format)";
            treeNode57.ImageIndex = 8;
            treeNode57.Name = "LI2";
            treeNode57.SelectedImageIndex = 8;
            treeNode57.Text = "License type by users";
            treeNode58.ImageIndex = 8;
            treeNode58.Name = "LI3";
            treeNode58.SelectedImageIndex = 8;
            treeNode58.Text = "Users by license type";
            treeNode59.ImageIndex = 8;
            treeNode59.Name = "LI4";
            treeNode59.SelectedImageIndex = 8;
            treeNode59.Text = "License count by license type";
            treeNode60.ImageIndex = 8;
            treeNode60.Name = "LI11";
            treeNode60.SelectedImageIndex = 8;
            treeNode60.Text = "License count by Groups – Summary";
            treeNode61.ImageIndex = 3;
            treeNode61.Name = "license1";
            treeNode61.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode61.SelectedImageIndex = 3;
            treeNode61.Text = "License Reports     ";
            treeNode62.ImageIndex = 8;
            treeNode62.Name = "EMNO1";
            treeNode62.SelectedImageIndex = 8;
            treeNode62.Text = "Non-Owner Mailbox Access";
            treeNode63.ImageIndex = 8;
            treeNode63.Name = "ESMA1";
            treeNode63.SelectedImageIndex = 8;
            treeNode63.Text = "Shared Mailbox Access";
            treeNode64.ImageIndex = 10;
            treeNode64.Name = "SecurityImpactReport";
            treeNode64.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode64.SelectedImageIndex = 10;
            treeNode64.Text = "Security Reports          ";
            treeNode65.ImageIndex = 8;
            treeNode65.Name = "mailinbound";
            treeNode65.SelectedImageIndex = 8;
            treeNode65.Text = "Inbound Mails";
            treeNode66.ImageIndex = 8;
            treeNode66.Name = "mailoutbound";
            treeNode66.SelectedImageIndex = 8;
            treeNode66.Text = "Outbound Mails";
            treeNode67.ImageIndex = 8;
            treeNode67.Name = "mailinoutbound";
            treeNode67.SelectedImageIndex = 8;
            treeNode67.Text = "Total (Inbound and Outbound)";
            treeNode68.ImageIndex = 8;
            treeNode68.Name = "MA1";
            treeNode68.SelectedImageIndex = 8;
            treeNode68.Text = "Total Mail Count by Subject";
            treeNode69.ImageIndex = 8;
            treeNode69.Name = "MA2";
            treeNode69.SelectedImageIndex = 8;
            treeNode69.Text = "Total Mail Count by Size";
            treeNode70.ImageIndex = 8;
            treeNode70.Name = "MA3";
            treeNode70.SelectedImageIndex = 8;
            treeNode70.Text = "Total Mail Count by Keywords";
            treeNode71.ImageIndex = 8;
            treeNode71.Name = "MA5";
            treeNode71.SelectedImageIndex = 8;
            treeNode71.Text = "Read and Unread Mails";
            treeNode72.ImageIndex = 8;
            treeNode72.Name = "MA6";
            treeNode72.SelectedImageIndex = 8;
            treeNode72.Text = "Mail Importance";
            treeNode73.ImageIndex = 8;
            treeNode73.Name = "MA8";
            treeNode73.SelectedImageIndex = 8;
            treeNode73.Text = "Top Users by Mail Count";
            treeNode74.ImageIndex = 8;
            treeNode74.Name = "MA9";
            treeNode74.SelectedImageIndex = 8;
            treeNode74.Text = "Top Senders by Mail Count";
            treeNode75.ImageIndex = 8;
            treeNode75.Name = "MA10";
            treeNode75.SelectedImageIndex = 8;
            treeNode75.Text = "Top Receivers by Mail Count";
            treeNode76.ImageIndex = 8;
            treeNode76.Name = "MailsON-NWHrs";
            treeNode76.SelectedImageIndex = 8;
            treeNode76.Text = "Mails On Non-Working Hours";
            treeNode77.ImageIndex = 4;
            treeNode77.Name = "lstMailVolumeReport";
            treeNode77.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode77.SelectedImageIndex = 4;
            treeNode77.Text = "Mail Traffic Reports          ";
            treeNode78.ImageIndex = 8;
            treeNode78.Name = "MAS1";
            treeNode78.SelectedImageIndex = 8;
            treeNode78.Text = "Mail Size by Subject";
            treeNode79.ImageIndex = 8;
            treeNode79.Name = "MAS2";
            treeNode79.SelectedImageIndex = 8;
            treeNode79.Text = "Top Users by Mailbox Size";
            treeNode80.ImageIndex = 4;
            treeNode80.Name = "lstMailSizeReport";
            treeNode80.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode80.SelectedImageIndex = 4;
            treeNode80.Text = "Mail Size Reports          ";
            treeNode81.ImageIndex = 8;
            treeNode81.Name = "MAA1";
            treeNode81.SelectedImageIndex = 8;
            treeNode81.Text = "Mail Count by Attachments";
            treeNode82.ImageIndex = 8;
            treeNode82.Name = "MAA2";
            treeNode82.SelectedImageIndex = 8;
            treeNode82.Text = "Attachments by Subject";
            treeNode83.ImageIndex = 8;
            treeNode83.Name = "MAA3";
            treeNode83.SelectedImageIndex = 8;
            treeNode83.Text = "Attachments by File Name";
            treeNode84.ImageIndex = 8;
            treeNode84.Name = "MAA4";
            treeNode84.SelectedImageIndex = 8;
            treeNode84.Text = "Attachments by File Type";
            treeNode85.ImageIndex = 8;
            treeNode85.Name = "MAA5";
            treeNode85.SelectedImageIndex = 8;
            treeNode85.Text = "Attachments by File Size";
            treeNode86.ImageIndex = 4;
            treeNode86.Name = "lstMailAttachmentReports";
            treeNode86.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode86.SelectedImageIndex = 4;
            treeNode86.Text = "Attachment Based Reports          ";
            treeNode87.ImageIndex = 8;
            treeNode87.Name = "Resp_Time_Summary";
            treeNode87.SelectedImageIndex = 8;
            treeNode87.Text = "Response Time Summary for Mailbox";
            treeNode88.ImageIndex = 8;
            treeNode88.Name = "ResponseTimeSummaryDistributionGroup";
            treeNode88.SelectedImageIndex = 8;
            treeNode88.Text = "Response Time Summary for Distribution Group";
            treeNode89.ImageIndex = 8;
            treeNode89.Name = "Response_Time_Shared_Mailbox_Summary";
            treeNode89.SelectedImageIndex = 8;
            treeNode89.Text = "Response Time Summary for Shared Mailbox";
            treeNode90.ImageIndex = 8;
            treeNode90.Name = "ResponseTimeformailsfromExternalusers";
            treeNode90.SelectedImageIndex = 8;
            treeNode90.Text = "Response Time for mails from External users";
            treeNode91.ImageIndex = 5;
            treeNode91.Name = "ConvRep";
            treeNode91.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode91.SelectedImageIndex = 5;
            treeNode91.Text = "Response Time Reports          ";
            treeNode92.ImageIndex = 8;
            treeNode92.Name = "ResMBGenReports";
            treeNode92.SelectedImageIndex = 8;
            treeNode92.Text = "General Information of Resource Mailboxes";
            treeNode93.ImageIndex = 8;
            treeNode93.Name = "ResMBUsage";
            treeNode93.SelectedImageIndex = 8;
            treeNode93.Text = "Resource Mailbox Usage";
            treeNode94.ImageIndex = 8;
            treeNode94.Name = "Top10UsersResMB";
            treeNode94.SelectedImageIndex = 8;
            treeNode94.Text = "Top 10 Users by Mailbox Usage";
            treeNode95.ImageIndex = 4;
            treeNode95.Name = "ResMBReports";
            treeNode95.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode95.SelectedImageIndex = 4;
            treeNode95.Text = "Resource Mailbox Reports             ";
            treeNode96.ImageIndex = 8;
            treeNode96.Name = "usergrowth";
            treeNode96.SelectedImageIndex = 8;
            treeNode96.Text = "Active Users by Created Date";
            treeNode97.ImageIndex = 8;
            treeNode97.Name = "groupgrowth";
            treeNode97.SelectedImageIndex = 8;
            treeNode97.Text = "Groups by Created Date";
            treeNode98.ImageIndex = 8;
            treeNode98.Name = "mailboxgrowth";
            treeNode98.SelectedImageIndex = 8;
            treeNode98.Text = "Mailbox by Created Date";
            treeNode99.ImageIndex = 8;
            treeNode99.Name = "sharedmailboxgrowth";
            treeNode99.SelectedImageIndex = 8;
            treeNode99.Text = "Shared Mailbox by Created Date";
            treeNode100.ImageIndex = 8;
            treeNode100.Name = "publicfoldergrowth";
            treeNode100.SelectedImageIndex = 8;
            treeNode100.Text = "Public Folders by Created Date";
            treeNode101.ImageIndex = 0;
            treeNode101.Name = "lstMailGrowthReport";
            treeNode101.NodeFont = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            treeNode101.SelectedImageIndex = 0;
            treeNode101.Text = "Provisioning Summary          ";
            this.treeScheduleReports.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode15,
            treeNode27,
            treeNode41,
            treeNode48,
            treeNode54,
            treeNode61,
            treeNode64,
            treeNode77,
            treeNode80,
            treeNode86,
            treeNode91,
            treeNode95,
            treeNode101});
            this.InitializeComponentPart2();
            this.InitializeComponentPart3();
            this.InitializeComponentPart4();
        }
    }
}
