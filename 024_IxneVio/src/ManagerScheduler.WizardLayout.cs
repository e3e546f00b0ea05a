using System;
using System.Drawing;
using System.Windows.Forms;
using static IxneVio.ExchgScheduler;

namespace IxneVio
{
    public partial class ManagerScheduler : System.Windows.Forms.Form
    {
        /// <summary>
        /// The wizard's view (its fields are in ManagerScheduler.cs): a page a step, in the order of
        /// BannerText (report, OneDrive settings, users, date range, delivery, task and schedule), the
        /// reports that ManagerTaskRunner runs in the tree (category and report by the names the task
        /// file keeps), and the form's event handlers wired.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.tabScheduleWizard = new System.Windows.Forms.WizardPages();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnFinish = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel4 = new System.Windows.Forms.Panel();
            this.treeScheduleReports = new System.Windows.Forms.TreeView();
            this.lblReportDesc = new System.Windows.Forms.Label();
            this.lblReportTitle = new System.Windows.Forms.Label();
            this.RecipientsListview = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.loadingLabel = new System.Windows.Forms.Label();
            this.pgBar = new System.Windows.Forms.ProgressBar();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.NoDataLabel = new System.Windows.Forms.Label();
            this.panel6 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tabPage5 = new System.Windows.Forms.TabPage();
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
            this.chkEmail = new System.Windows.Forms.CheckBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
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
            this.txtTaskName = new System.Windows.Forms.TextBox();
            this.lblTaskName = new System.Windows.Forms.Label();
            this.errorProv = new System.Windows.Forms.ErrorProvider(this.components);
            this.lblDataCollectionTime = new System.Windows.Forms.Label();
            this.lblDataTime = new System.Windows.Forms.Label();
            this.backgroundWorker2 = new System.ComponentModel.BackgroundWorker();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.btnRefresh = new System.Windows.Forms.Button();
            this.panel7 = new System.Windows.Forms.Panel();
            this.btnTenantAdd = new System.Windows.Forms.Button();
            this.TenantComboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.drpUserName = new System.Windows.Forms.ComboBox();
            this.btnDestSrcBrowse = new System.Windows.Forms.Button();
            this.lblUsernamedesc = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.lblUserName = new System.Windows.Forms.Label();
            this.lblenterCred = new System.Windows.Forms.Label();
            this.txtUrl = new System.Windows.Forms.TextBox();
            this.lblUrl = new System.Windows.Forms.Label();
            this.ChkIncludeODFiles = new System.Windows.Forms.CheckBox();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.label1 = new System.Windows.Forms.Label();
            this.panel9 = new System.Windows.Forms.Panel();
            this.rdb90days = new System.Windows.Forms.RadioButton();
            this.rdb60days = new System.Windows.Forms.RadioButton();
            this.rdb30days = new System.Windows.Forms.RadioButton();
            this.rdb14days = new System.Windows.Forms.RadioButton();
            this.rdb7days = new System.Windows.Forms.RadioButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel11 = new System.Windows.Forms.Panel();
            this.lvwCustomize = new System.Windows.Forms.ListView();
            this.panel12 = new System.Windows.Forms.Panel();
            this.txtCustomization = new System.Windows.Forms.TextBox();
            this.lblCustomReport = new System.Windows.Forms.Label();
            this.PnlChkSelectAll1 = new System.Windows.Forms.Panel();
            this.ChkSelectAll1 = new System.Windows.Forms.CheckBox();
            this.lstFields = new System.Windows.Forms.ColumnHeader();
            this.drpAuthTypes = new System.Windows.Forms.ComboBox();
            this.lblAuthentication = new System.Windows.Forms.Label();
            this.pnlEmailreport = new System.Windows.Forms.Panel();
            this.rbtnSendEmailtoOwner = new System.Windows.Forms.RadioButton();
            this.btnViewOwners = new System.Windows.Forms.Button();
            this.rbtnManualEmail = new System.Windows.Forms.RadioButton();
            this.panelOwnerExport = new System.Windows.Forms.Panel();
            this.chkownerCompress = new System.Windows.Forms.CheckBox();
            this.cmbownerAttachment = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();

            // banner, buttons and the wizard's pages
            this.panel1.Dock = DockStyle.Top;
            this.panel1.Height = 60;
            this.panel1.BackColor = Color.White;
            Place(this.panel1, this.pictureBox1, 650, 8, 44, 44, null);
            Place(this.panel1, this.lblReportTitle, 12, 8, 600, 18, null);
            this.lblReportTitle.Font = new Font("Tahoma", 9.75F, FontStyle.Bold);
            Place(this.panel1, this.lblReportDesc, 24, 30, 600, 26, null);
            this.panel2.Dock = DockStyle.Bottom;
            this.panel2.Height = 44;
            Place(this.panel2, this.btnBack, 370, 10, 75, 23, "< &Back");
            Place(this.panel2, this.btnNext, 450, 10, 75, 23, "&Next >");
            Place(this.panel2, this.btnFinish, 530, 10, 75, 23, "&Finish");
            Place(this.panel2, this.btnCancel, 615, 10, 75, 23, "&Cancel");
            this.btnBack.Click += new EventHandler(this.btnBack_Click);
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            this.btnFinish.Click += new EventHandler(this.btnFinish_Click);
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Controls.Add(this.tabScheduleWizard);
            this.tabScheduleWizard.Dock = DockStyle.Fill;
            this.tabScheduleWizard.Controls.AddRange(new Control[] { this.tabPage1, this.tabPage2, this.tabPage3, this.tabPage6, this.tabPage4, this.tabPage5 });

            // report selection
            this.tabPage1.Text = "Report";
            Place(this.tabPage1, this.panel4, 6, 6, 330, 400, null);
            this.panel4.Controls.Add(this.treeScheduleReports);
            this.treeScheduleReports.Dock = DockStyle.Fill;
            this.treeScheduleReports.HideSelection = false;
            this.treeScheduleReports.Nodes.AddRange(new TreeNode[] {
                Category("Dashboard", "Dashboard Reports", Report("DS10", "Admin Roles"), Report("DS11", "Groups"), Report("DS12", "Users with Mobile Devices"),
                    Report("DS14", "Shared Mailboxes"), Report("DS16", "Recently Added Users"), Report("DS17", "Recently Deleted Users"),
                    Report("DSRecentGroups", "Recently Added Groups"), Report("DS19", "Non-Admin Users")),
                Category("license1", "License Reports", Report("LI1", "Organization"), Report("LI9", "License type by Users (Matrix Format)"), Report("LI2", "License type by users"),
                    Report("LI3", "Users by license type"), Report("LI4", "License count by license type"), Report("LI11", "License count by Groups – Summary")),
                Category("SecurityImpactReport", "Security Reports", Report("MUR1", "Security Impact Report for Users"), Report("MOD1", "OneDrive User Permissions"),
                    Report("MODF1", "OneDrive Non-Owner Permissions"), Report("MSAP1", "Site Collection Administrator Access"), Report("MODAP1", "OneDrive Permissions")) });
            this.treeScheduleReports.AfterSelect += new TreeViewEventHandler(this.treeScheduleReports_AfterSelect);
            Place(this.tabPage1, this.panel11, 342, 6, 340, 400, null);
            Place(this.panel11, this.panel12, 0, 0, 340, 24, null);
            Place(this.panel12, this.lblCustomReport, 0, 4, 200, 16, "Custom Fields:");
            Place(this.panel11, this.txtCustomization, 0, 26, 340, 21, null);
            this.txtCustomization.ReadOnly = true;
            Place(this.panel11, this.PnlChkSelectAll1, 0, 26, 340, 22, null);
            Place(this.PnlChkSelectAll1, this.ChkSelectAll1, 4, 2, 200, 17, "Select all");
            this.ChkSelectAll1.CheckedChanged += new EventHandler(this.ChkSelectAll1_CheckedChanged);
            Place(this.panel11, this.lvwCustomize, 0, 50, 340, 340, null);
            this.lvwCustomize.View = View.Details;
            this.lvwCustomize.CheckBoxes = true;
            this.lvwCustomize.Columns.Add(this.lstFields);
            this.lstFields.Text = "Fields";
            this.lstFields.Width = 300;
            this.lvwCustomize.SelectedIndexChanged += new EventHandler(this.listView1_SelectedIndexChanged);

            // OneDrive settings
            this.tabPage2.Text = "OneDrive";
            this.panel7.Dock = DockStyle.Fill;
            this.tabPage2.Controls.Add(this.panel7);
            Place(this.panel7, this.lblenterCred, 10, 10, 600, 16, "Enter the URL and credentials of a OneDrive site");
            Place(this.panel7, this.lblUrl, 10, 40, 110, 13, "Site URL");
            Place(this.panel7, this.txtUrl, 130, 37, 420, 21, null);
            Place(this.panel7, this.lblAuthentication, 10, 70, 110, 13, "Authentication");
            this.drpAuthTypes.DropDownStyle = ComboBoxStyle.DropDownList;
            this.drpAuthTypes.Items.AddRange(new object[] { "User name and password", "ADFS", "Windows", "Forms based", "Multi-factor authentication" });
            Place(this.panel7, this.drpAuthTypes, 130, 67, 250, 21, null);
            Place(this.panel7, this.lblUserName, 10, 100, 110, 13, "User name");
            Place(this.panel7, this.drpUserName, 130, 97, 330, 21, null);
            Place(this.panel7, this.btnDestSrcBrowse, 470, 96, 80, 23, "Profiles...");
            Place(this.panel7, this.lblUsernamedesc, 130, 121, 420, 13, "e.g. admin@contoso.onmicrosoft.com");
            Place(this.panel7, this.label14, 10, 145, 110, 13, "Password");
            Place(this.panel7, this.txtPassword, 130, 142, 330, 21, null);
            this.txtPassword.UseSystemPasswordChar = true;
            Place(this.panel7, this.label4, 10, 175, 110, 13, "Tenant");
            this.TenantComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            Place(this.panel7, this.TenantComboBox, 130, 172, 250, 21, null);
            Place(this.panel7, this.btnTenantAdd, 390, 171, 70, 23, "Add...");
            Place(this.panel7, this.label10, 130, 198, 420, 13, "The tenant whose OneDrive sites are reported");

            // users
            this.tabPage3.Text = "Users";
            this.panel5.Dock = DockStyle.Fill;
            this.tabPage3.Controls.Add(this.panel5);
            Place(this.panel5, this.lblDataTime, 10, 8, 130, 13, "Data collected on:");
            Place(this.panel5, this.lblDataCollectionTime, 145, 8, 200, 13, null);
            Place(this.panel5, this.btnRefresh, 600, 3, 80, 23, "Refresh");
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click_1);
            Place(this.panel5, this.chkSelectAll, 10, 30, 200, 17, "Select all");
            this.chkSelectAll.CheckedChanged += new EventHandler(this.chkSelectAll_CheckedChanged);
            Place(this.panel5, this.ChkIncludeODFiles, 250, 30, 300, 17, "Include OneDrive files");
            Place(this.panel5, this.panel6, 10, 50, 670, 330, null);
            this.panel6.Controls.Add(this.RecipientsListview);
            this.RecipientsListview.Dock = DockStyle.Fill;
            this.RecipientsListview.View = View.Details;
            this.RecipientsListview.CheckBoxes = true;
            this.RecipientsListview.FullRowSelect = true;
            this.columnHeader1.Text = "Display Name";
            this.columnHeader1.Width = 250;
            this.columnHeader2.Text = "E-mail Address";
            this.columnHeader2.Width = 350;
            this.RecipientsListview.Columns.AddRange(new ColumnHeader[] { this.columnHeader1, this.columnHeader2 });
            Place(this.panel6, this.NoDataLabel, 200, 150, 300, 13, "No recipients found");
            this.NoDataLabel.Visible = false;
            this.NoDataLabel.BringToFront();
            Place(this.panel5, this.loadingLabel, 10, 386, 200, 13, "Loading...");
            Place(this.panel5, this.pgBar, 220, 384, 300, 16, null);
            this.loadingLabel.Visible = false;
            this.pgBar.Visible = false;
            this.pgBar.Style = ProgressBarStyle.Marquee;

            // date range
            this.tabPage6.Text = "Date range";
            this.panel9.Dock = DockStyle.Fill;
            this.tabPage6.Controls.Add(this.panel9);
            Place(this.panel9, this.label1, 10, 12, 400, 13, "Mailboxes not accessed for the past:");
            Place(this.panel9, this.rdb7days, 30, 36, 150, 17, "7 days");
            Place(this.panel9, this.rdb14days, 30, 58, 150, 17, "14 days");
            Place(this.panel9, this.rdb30days, 30, 80, 150, 17, "30 days");
            Place(this.panel9, this.rdb60days, 30, 102, 150, 17, "60 days");
            Place(this.panel9, this.rdb90days, 30, 124, 150, 17, "90 days");
            this.rdb90days.Checked = true;

            // delivery: export and e-mail
            this.tabPage4.Text = "Delivery";
            this.tabPage4.Controls.Add(this.tabDeliveryOptions);
            this.tabDeliveryOptions.Dock = DockStyle.Fill;
            this.tabDeliveryOptions.Controls.Add(this.tabExport);
            this.tabDeliveryOptions.Controls.Add(this.tabEmail);
            this.tabExport.Text = "Export";
            this.tabEmail.Text = "E-mail";
            this.tabExport.Controls.Add(this.panel8);
            this.panel8.Dock = DockStyle.Fill;
            Place(this.panel8, this.chkExport, 10, 10, 300, 17, "Export the report");
            Place(this.panel8, this.label9, 10, 40, 80, 13, "Export path");
            Place(this.panel8, this.txtExportPath, 100, 37, 420, 21, null);
            Place(this.panel8, this.btnSaveAs, 530, 36, 75, 23, "Browse...");
            this.btnSaveAs.Click += new EventHandler(this.btnSaveAs_Click);
            Place(this.panel8, this.label5, 10, 72, 300, 13, "When the export file already exists:");
            Place(this.panel8, this.rdbExportOverwrite, 30, 92, 200, 17, "Overwrite it");
            Place(this.panel8, this.rdbExportRename, 30, 114, 200, 17, "Save under a new name");
            Place(this.panel8, this.label6, 10, 140, 500, 13, "The report is exported each time the task runs.");
            this.rdbExportOverwrite.Checked = true;
            Place(this.tabEmail, this.chkEmail, 10, 10, 300, 17, "E-mail the report");
            this.chkEmail.CheckedChanged += new EventHandler(this.chkEmail_CheckedChanged);
            Place(this.tabEmail, this.pnlEmailreport, 10, 32, 640, 56, null);
            Place(this.pnlEmailreport, this.rbtnSendEmailtoOwner, 0, 4, 250, 17, "E-mail each owner the report");
            Place(this.pnlEmailreport, this.btnViewOwners, 260, 1, 90, 23, "View owners");
            Place(this.pnlEmailreport, this.panelOwnerExport, 0, 26, 640, 28, null);
            Place(this.panelOwnerExport, this.label18, 20, 6, 110, 13, "Attachment format");
            this.cmbownerAttachment.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbownerAttachment.Items.AddRange(new object[] { ".html", ".csv", ".xlsx" });
            Place(this.panelOwnerExport, this.cmbownerAttachment, 140, 3, 80, 21, null);
            Place(this.panelOwnerExport, this.chkownerCompress, 240, 5, 200, 17, "Compress (zip)");
            Place(this.tabEmail, this.rbtnManualEmail, 10, 92, 300, 17, "E-mail the report to");
            Place(this.tabEmail, this.pnlEmail, 10, 112, 640, 240, null);
            Place(this.pnlEmail, this.label22, 20, 6, 90, 13, "SMTP server");
            Place(this.pnlEmail, this.txtSmtp, 120, 3, 300, 21, null);
            Place(this.pnlEmail, this.label23, 20, 33, 90, 13, "From");
            Place(this.pnlEmail, this.txtFrom, 120, 30, 300, 21, null);
            Place(this.pnlEmail, this.label24, 20, 60, 90, 13, "To");
            Place(this.pnlEmail, this.txtTo, 120, 57, 500, 21, null);
            Place(this.pnlEmail, this.label25, 20, 87, 90, 13, "Subject");
            Place(this.pnlEmail, this.txtSubject, 120, 84, 500, 21, null);
            Place(this.pnlEmail, this.label26, 20, 114, 110, 13, "Attachment format");
            this.cmbAttachmentFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbAttachmentFormat.Items.AddRange(new object[] { ".html", ".csv", ".xlsx" });
            Place(this.pnlEmail, this.cmbAttachmentFormat, 140, 111, 80, 21, null);
            Place(this.pnlEmail, this.chkCompress, 240, 113, 200, 17, "Compress (zip)");
            Place(this.pnlEmail, this.label27, 20, 141, 90, 13, "Body");
            this.txtBodyCOntent.Multiline = true;
            Place(this.pnlEmail, this.txtBodyCOntent, 120, 138, 500, 90, null);

            // task name and schedule
            this.tabPage5.Text = "Task";
            Place(this.tabPage5, this.lblTaskName, 10, 12, 90, 13, "Task name");
            Place(this.tabPage5, this.txtTaskName, 110, 9, 300, 21, null);
            Place(this.tabPage5, this.label28, 10, 39, 90, 13, "Description");
            Place(this.tabPage5, this.txtDescription, 110, 36, 500, 21, null);
            Place(this.tabPage5, this.grpScheduleSettings, 10, 66, 650, 330, "Schedule");
            this.grpScheduleSettings.Controls.Add(this.panel10);
            this.panel10.Dock = DockStyle.Fill;
            Place(this.panel10, this.lblScheduleSettings, 10, 10, 90, 13, "Run the task");
            this.drpScheduleType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.drpScheduleType.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Once", "At System startup", "At Logon", "When idle" });
            Place(this.panel10, this.drpScheduleType, 110, 7, 160, 21, null);
            this.drpScheduleType.SelectedIndexChanged += new EventHandler(this.drpScheduleType_SelectedIndexChanged);
            Place(this.panel10, this.lblStartTime, 290, 10, 70, 13, "Start time");
            this.dtpStartTime.Format = DateTimePickerFormat.Time;
            this.dtpStartTime.ShowUpDown = true;
            Place(this.panel10, this.dtpStartTime, 370, 7, 120, 21, null);
            GroupBox[] schedules = { this.grpScheduleInfoDaily, this.grpScheduleInfoWeekly, this.grpScheduleInfoMonthly, this.grpScheduleInfoOnce, this.grpScheduleInfoIdle };
            foreach (GroupBox schedule in schedules)
            {
                Place(this.panel10, schedule, 10, 40, 620, 250, null);
                schedule.Visible = false;
            }
            this.grpScheduleInfoDaily.Text = "Daily";
            Place(this.grpScheduleInfoDaily, this.lblEvery, 10, 28, 40, 13, "Every");
            Spin(this.UdDay, 1, 365);
            Place(this.grpScheduleInfoDaily, this.UdDay, 55, 25, 60, 21, null);
            this.UdDay.KeyPress += new KeyPressEventHandler(this.UdDay_KeyPress);
            Place(this.grpScheduleInfoDaily, this.lblDays, 125, 28, 60, 13, "day(s)");
            this.grpScheduleInfoWeekly.Text = "Weekly";
            Place(this.grpScheduleInfoWeekly, this.label32, 10, 28, 40, 13, "Every");
            Spin(this.UDWeek, 1, 52);
            Place(this.grpScheduleInfoWeekly, this.UDWeek, 55, 25, 60, 21, null);
            this.UDWeek.KeyPress += new KeyPressEventHandler(this.UDWeek_KeyPress);
            Place(this.grpScheduleInfoWeekly, this.label33, 125, 28, 90, 13, "week(s) on");
            CheckBox[] days = { this.chkMonday, this.chkTuesday, this.chkWednessday, this.chkThursday, this.chkFriday, this.chkSaturday, this.chkSunday };
            string[] dayNames = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
            for (int i = 0; i < days.Length; i++)
            {
                Place(this.grpScheduleInfoWeekly, days[i], 20 + (i % 4) * 110, 60 + (i / 4) * 24, 100, 17, dayNames[i]);
            }
            this.grpScheduleInfoMonthly.Text = "Monthly";
            Place(this.grpScheduleInfoMonthly, this.OptDay, 10, 26, 50, 17, "Day");
            this.OptDay.CheckedChanged += new EventHandler(this.OptDay_CheckedChanged);
            Spin(this.UDMonthDay, 1, 31);
            Place(this.grpScheduleInfoMonthly, this.UDMonthDay, 80, 24, 60, 21, null);
            this.UDMonthDay.KeyPress += new KeyPressEventHandler(this.UDMonthDay_KeyPress);
            Place(this.grpScheduleInfoMonthly, this.label35, 150, 27, 120, 13, "of the month");
            Place(this.grpScheduleInfoMonthly, this.OptThe, 10, 56, 50, 17, "The");
            this.OptThe.CheckedChanged += new EventHandler(this.OptThe_CheckedChanged);
            this.cboWeek.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboWeek.Items.AddRange(new object[] { "First", "Second", "Third", "Fourth", "Last" });
            Place(this.grpScheduleInfoMonthly, this.cboWeek, 80, 55, 90, 21, null);
            this.cboday.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboday.Items.AddRange(new object[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" });
            Place(this.grpScheduleInfoMonthly, this.cboday, 180, 55, 100, 21, null);
            Place(this.grpScheduleInfoMonthly, this.label34, 290, 58, 120, 13, "of the month");
            Place(this.grpScheduleInfoMonthly, this.cmdMonths, 10, 90, 100, 23, "Months...");
            this.cmdMonths.Click += new EventHandler(this.cmdMonths_Click);
            this.OptDay.Checked = true;
            this.cboWeek.SelectedIndex = 0;
            this.cboday.SelectedIndex = 0;
            this.cboWeek.Enabled = false;
            this.cboday.Enabled = false;
            this.grpScheduleInfoOnce.Text = "Once";
            Place(this.grpScheduleInfoOnce, this.label31, 10, 28, 40, 13, "On");
            Place(this.grpScheduleInfoOnce, this.DtpOnce, 55, 25, 200, 21, null);
            this.grpScheduleInfoIdle.Text = "When idle";
            Place(this.grpScheduleInfoIdle, this.label29, 10, 28, 150, 13, "When the computer is idle for");
            Spin(this.UDMin, 1, 999);
            Place(this.grpScheduleInfoIdle, this.UDMin, 165, 25, 60, 21, null);
            this.UDMin.KeyPress += new KeyPressEventHandler(this.UDMin_KeyPress);
            Place(this.grpScheduleInfoIdle, this.label30, 235, 28, 60, 13, "minutes");

            // the form and its workers
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker2.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker2_DoWork);
            this.backgroundWorker2.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker2_RunWorkerCompleted);
            this.errorProv.ContainerControl = this;
            this.ClientSize = new Size(710, 540);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Manage Task";
            this.Load += new EventHandler(this.ManagerScheduler_Load);
        }

        private static TreeNode Category(string name, string text, params TreeNode[] reports)
        {
            TreeNode category = new TreeNode(text, reports);
            category.Name = name;
            return category;
        }

        private static TreeNode Report(string name, string text)
        {
            TreeNode report = new TreeNode(text);
            report.Name = name;
            return report;
        }
    }
}
