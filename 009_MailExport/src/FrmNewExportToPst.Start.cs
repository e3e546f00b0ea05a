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
        private TabControl ahl;
        private TextBox txtTaskName;
        private RadioButton aiz, aiy;
        private Panel aiu;
        private ListView akk;
        private Button addRecipients, removeRecipients;
        private RadioButton f7xSFZ, aku;
        private TextBox akv;
        private Panel ajm, ajg, ZLmbg, ais;
        private RadioButton SMQS3, NKbSK;
        private TabControl aja;
        private CheckBox B9Tv8Z, ajh, ajb, ajc, enUpqZ, ajd, aje, akq, akr, ROIMa, XtVWH, akn, ajf, NmbxF;
        private Button AbDta;
        private Button kGm06;
        private Panel ajk;
        private Label H6gwsZ;
        private TreeView oq8ueZ;
        private BackgroundWorker aho;
        private RadioButton aju, DetJL;
        private CheckBox ajs, ajt;
        private DataGridView Nemgf, ajo, gnfz9, ZKyqZZ;
        private ImageList aki;
        private RadioButton TYRoJZ, ajn;
        private TextBox opC3AZ;
        private Button browse;
        private FolderBrowserDialog folderBrowserDialog1;
        private RadioButton akp, aF5zYZ;
        private Button newQuery;
        private RadioButton NkoNRZ, ahr;
        private Panel ahs;
        private ComboBox aip;
        private DateTimePicker T0rKR;
        private Panel ail, ahx, aie, ahv, AiZokZ;
        private NumericUpDown aim, ahy, day, numericUpDown1;
        private CheckBox UlUCKZ, aib, ArHZx, ahz, yXepuZ, aia, vWG0nZ;
        private RadioButton raDay, aig;
        private ComboBox aih, aik;
        private Button months;
        private DateTimePicker flb9MZ;
        private Button finish, cancel;

        // the other names of the controls above
        private TextBox aiq { get { return txtTaskName; } }
        private TextBox txtSTaskName { get { return txtTaskName; } }
        private TextBox txtExportLocation { get { return opC3AZ; } }
        private TextBox txtFolder { get { return opC3AZ; } }
        private RadioButton rdofoldertypes { get { return SMQS3; } }
        private RadioButton rdoavfolders { get { return NKbSK; } }
        private TreeView tvExchangeStructure { get { return oq8ueZ; } }
        private Label lblLoading { get { return H6gwsZ; } }
        private Panel pnlLoading { get { return ajk; } }
        private RadioButton chkCreateNewExportFolder { get { return akp; } }
        private RadioButton radTaskAllMailbox { get { return aiz; } }
        private RadioButton radTaskFilterUsers { get { return aiy; } }
        private ListView lstFilteredUsers { get { return akk; } }
        private RadioButton radIncrementalExportOption { get { return aju; } }
        private RadioButton radFullExportOption { get { return DetJL; } }
        private RadioButton radOptionAll { get { return TYRoJZ; } }
        private RadioButton chkRecipientSelection { get { return f7xSFZ; } }
        private RadioButton txtSaveCsv { get { return aku; } }
        private TextBox txtCsv { get { return akv; } }
        private RadioButton raShedule { get { return ahr; } }
        private Panel gpbSchedule { get { return ahs; } }
        private ComboBox drpScheduleType { get { return aip; } }
        private ComboBox lstSchedule { get { return aip; } }
        private DateTimePicker StartDateTimePicker { get { return T0rKR; } }
        private DateTimePicker timeScheduleDaily { get { return T0rKR; } }
        private Panel gbpschedule_Daily { get { return ail; } }
        private Panel gbpschedule_week { get { return ahx; } }
        private Panel gbpschedule_months { get { return aie; } }
        private Panel gbpS_once { get { return ahv; } }
        private Panel gbpS_Idle { get { return AiZokZ; } }
        private NumericUpDown Years { get { return aim; } }
        private NumericUpDown numScheduleDays { get { return aim; } }
        private NumericUpDown weeks { get { return ahy; } }
        private NumericUpDown numScheduleWeeks { get { return ahy; } }
        private NumericUpDown numMonthSingleDay { get { return day; } }
        private NumericUpDown DaysNumeric { get { return numericUpDown1; } }
        private CheckBox chkSunday { get { return UlUCKZ; } }
        private CheckBox chkMonday { get { return aib; } }
        private CheckBox chkTuesday { get { return ArHZx; } }
        private CheckBox chkWednesday { get { return ahz; } }
        private CheckBox chkThursday { get { return yXepuZ; } }
        private CheckBox chkFriday { get { return aia; } }
        private CheckBox chkSaturday { get { return vWG0nZ; } }
        private RadioButton radChooseDay { get { return raDay; } }
        private RadioButton raDayOfMonth { get { return aig; } }
        private ComboBox DayCombo { get { return aih; } }
        private ComboBox MonthCombo { get { return aik; } }
        private DateTimePicker dateTimeScheduleOne { get { return flb9MZ; } }
        private DataGridView dataGridViewX1 { get { return Nemgf; } }
        private DataGridView dataGridViewX2 { get { return ajo; } }
        private DataGridView dataGridViewX3 { get { return gnfz9; } }
        private DataGridView dataGridViewX4 { get { return ZKyqZZ; } }
        private CheckBox chkCreated { get { return ajs; } }
        private CheckBox chkLastModified { get { return ajt; } }

        // the task edited (ahc) and the state of the wizard
        private string ahc = string.Empty;
        private string strMailBoxHashKeyName { get { return ahc; } }
        private bool isEditMode;
        private string exchgConnType = string.Empty;
        public string onlineUsername = string.Empty;
        public string onlinePassword = string.Empty;
        public string logFolder = string.Empty;
        private string Nyma6 = string.Empty;
        private string SearchQueryName = string.Empty;
        private static string SelectedFilterTemplate = string.Empty;
        private string PublicFolderOption = string.Empty;
        private bool IncludeSubPublicFolders;
        private List<string> folderTypesSelected = new List<string>();
        private List<string> selectedFoldersId = new List<string>();
        private List<ADUserDetails> adusers = new List<ADUserDetails>();
        private ExchangeService vv4AJZ = new ExchangeService();
        private ExchangeService OnlineService { get { return vv4AJZ; } }
        private bool isCancelled;
        // the recipients list changed
        private bool eDc9qZ;
        // set when the schedule can't be saved (a task of that name stands in the scheduler)
        private bool isCredentialFolder;
        private bool isErrorWhileSavingUserDetails { get { return isCredentialFolder; } set { isCredentialFolder = value; } }
        private string strMonthNumbers = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";
        private string monthlyScheduleMonths { get { return strMonthNumbers; } }
        private ProcessStatusUpdater iRhO3;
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
                if (aiy.Checked)
                {
                    foreach (ListViewItem item in akk.Items)
                        mailboxes[item.SubItems[1].Text] = item.Text;
                }
                else
                {
                    sECc6();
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
            ahc = taskName;
            exchgConnType = connType;
            onlineUsername = Valuestore.UserName;
            onlinePassword = Valuestore.Password;
            logFolder = Common.getLogFOlder();
            T0rKR.Value = DateTime.Now.AddMinutes(5);
        }

        /// <summary>The edited task's folder and item conditions back into the wizard.</summary>
        private void aMo4b()
        {
            LoadEditFolderItemConditions();
        }

        /// <summary>The banner names the page shown.</summary>
        private void vuLWdZ(int pageIndex)
        {
            if (pageIndex >= 0 && pageIndex < ahl.TabPages.Count)
                banner.Text = ahl.TabPages[pageIndex].Text;
        }

        /// <summary>All public folders chosen: the folder types' page.</summary>
        private void I5z1Z()
        {
            aja.SelectedIndex = 0;
        }

        /// <summary>The tenant's mailboxes (once), behind the progress dialog where one runs.</summary>
        private void sECc6()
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
                if (aiz.Checked)
                    sECc6();
                StartTask();
            }
        }

        private void InitializeComponent()
        {
            components = new Container();
            page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            banner = new Label { AutoSize = true, Font = new Font(Font, FontStyle.Bold) };
            ahl = new TabControl { Width = 500, Height = 24 };
            foreach (string name in new[] { "Mailboxes", "Public folders", "All public folders" })
                ahl.TabPages.Add(name);
            txtTaskName = new TextBox { Width = 300 };
            aiz = new RadioButton { Text = "All mailboxes", Checked = true, AutoSize = true };
            aiy = new RadioButton { Text = "Specific mailboxes", AutoSize = true };
            aiz.CheckedChanged += rbSelMailboxes_CheckedChanged;
            aiy.CheckedChanged += rbReadData_CheckedChanged;
            aiu = new FlowLayoutPanel { AutoSize = true, Enabled = false };
            akk = new ListView { View = View.Details, Width = 500, Height = 110, FullRowSelect = true };
            akk.Columns.Add("Name", 160);
            akk.Columns.Add("E-mail address", 220);
            akk.Columns.Add("Type", 100);
            addRecipients = new Button { Text = "Add...", AutoSize = true };
            addRecipients.Click += btnRecAdd_Click;
            removeRecipients = new Button { Text = "Remove", AutoSize = true };
            removeRecipients.Click += btnRecRemove_Click;
            aiu.Controls.AddRange(new Control[] { akk, addRecipients, removeRecipients });
            f7xSFZ = new RadioButton { Text = "Mailboxes listed here", Checked = true, AutoSize = true };
            aku = new RadioButton { Text = "Mailboxes of a CSV file", AutoSize = true };
            akv = new TextBox { Width = 300 };
            ajm = Row(aiz, aiy);
            ajg = new Panel { Visible = false, Height = 1 };
            ZLmbg = Row(f7xSFZ, aku, akv);
            ais = new Panel { Visible = false, Height = 1 };
            SMQS3 = new RadioButton { Text = "Folder types", Checked = true, AutoSize = true };
            NKbSK = new RadioButton { Text = "Available folders", AutoSize = true };
            SMQS3.Click += rbSelectfromEXCH_Click;
            NKbSK.Click += rbAvailableFoldersf_Click;
            SMQS3.CheckedChanged += rbFolderTypes_CheckedChanged;
            NKbSK.CheckedChanged += rbSelectedFld_CheckedChanged;
            B9Tv8Z = FolderType("Public folders", "publicfolders");
            ajh = FolderType("Public folders and subfolders", "publicfoldersrecursive");
            ajb = FolderType("All message folders", "messagefoldersrecursive");
            ajc = FolderType("Inbox", "inbox");
            enUpqZ = FolderType("Drafts", "drafts");
            ajd = FolderType("Sent items", "sentitems");
            aje = FolderType("Deleted items", "deleteditems");
            akq = FolderType("Recoverable items", "dumpster");
            akr = FolderType("Contacts", "contacts");
            ROIMa = FolderType("Tasks", "tasks");
            XtVWH = FolderType("Calendar", "calendar");
            akn = FolderType("Online archive", "onlinearchive");
            ajf = FolderType("Other folders", "custom");
            NmbxF = new CheckBox { Text = "All folder types", AutoSize = true };
            aja = new TabControl { Width = 520, Height = 260 };
            TabPage types = new TabPage("Folder types");
            FlowLayoutPanel typeList = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            typeList.Controls.AddRange(new Control[] { B9Tv8Z, ajh, ajb, ajc, enUpqZ, ajd, aje, akq, akr, ROIMa, XtVWH, akn, ajf, NmbxF });
            types.Controls.Add(typeList);
            TabPage folders = new TabPage("Available folders");
            AbDta = new Button { Text = "Load folders", AutoSize = true };
            AbDta.Click += btnLoadFolders_Click;
            kGm06 = new Button { Text = "Stop", AutoSize = true };
            kGm06.Click += btnStop_Click;
            ajk = new Panel { Visible = false, Height = 20, Width = 480 };
            H6gwsZ = new Label { AutoSize = true };
            ajk.Controls.Add(H6gwsZ);
            oq8ueZ = new TreeView { CheckBoxes = true, Width = 480, Height = 160 };
            oq8ueZ.AfterCheck += tvExchangeStructure_AfterCheck;
            FlowLayoutPanel folderList = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            folderList.Controls.AddRange(new Control[] { Row(AbDta, kGm06), ajk, oq8ueZ });
            folders.Controls.Add(folderList);
            aja.TabPages.Add(types);
            aja.TabPages.Add(folders);
            aho = new BackgroundWorker { WorkerSupportsCancellation = true };
            aho.DoWork += backgroundWorker1_DoWork;
            aho.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;
            aju = new RadioButton { Text = "Basic item filter", Checked = true, AutoSize = true };
            DetJL = new RadioButton { Text = "Advanced item filter", AutoSize = true };
            ajs = new CheckBox { Text = "Items created today", AutoSize = true };
            ajt = new CheckBox { Text = "Items modified since the last run", AutoSize = true };
            aki = new ImageList(components);
            aki.Images.Add(new Bitmap(16, 16));
            aki.Images.Add(new Bitmap(16, 16));
            Nemgf = ConditionGrid();
            ajo = ConditionGrid();
            gnfz9 = ConditionGrid();
            ZKyqZZ = ConditionGrid();
            TYRoJZ = new RadioButton { Text = "All conditions", Checked = true, AutoSize = true };
            ajn = new RadioButton { Text = "Any condition", AutoSize = true };
            opC3AZ = new TextBox { Width = 400 };
            browse = new Button { Text = "Browse...", AutoSize = true };
            browse.Click += btnFolderBrowse_Click;
            folderBrowserDialog1 = new FolderBrowserDialog();
            akp = new RadioButton { Text = "A new folder for each run", AutoSize = true };
            aF5zYZ = new RadioButton { Text = "The same folder", Checked = true, AutoSize = true };
            newQuery = new Button { Text = "Save filter as...", AutoSize = true };
            newQuery.Click += btnNewQuery_Click;
            NkoNRZ = new RadioButton { Text = "Run now", Checked = true, AutoSize = true };
            ahr = new RadioButton { Text = "Schedule", AutoSize = true };
            NkoNRZ.CheckedChanged += raManually_CheckedChanged;
            ahr.CheckedChanged += raShedule_CheckedChanged;
            ahs = new FlowLayoutPanel { AutoSize = true, Enabled = false };
            aip = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            aip.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Once", "At System startup", "At Logon", "When idle" });
            aip.SelectedIndexChanged += drpScheduleType_SelectedIndexChanged;
            T0rKR = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 120 };
            aim = new NumericUpDown { Minimum = 1, Maximum = 365, Value = 1, Width = 60 };
            aim.KeyPress += years_KeyPress;
            ail = Row(new Label { Text = "Every (days):", AutoSize = true }, aim);
            ahy = new NumericUpDown { Minimum = 1, Maximum = 52, Value = 1, Width = 60 };
            ahy.KeyPress += Weeks_KeyPress;
            UlUCKZ = new CheckBox { Text = "Sun", AutoSize = true };
            aib = new CheckBox { Text = "Mon", AutoSize = true };
            ArHZx = new CheckBox { Text = "Tue", AutoSize = true };
            ahz = new CheckBox { Text = "Wed", AutoSize = true };
            yXepuZ = new CheckBox { Text = "Thu", AutoSize = true };
            aia = new CheckBox { Text = "Fri", AutoSize = true };
            vWG0nZ = new CheckBox { Text = "Sat", AutoSize = true };
            ahx = Row(ahy, UlUCKZ, aib, ArHZx, ahz, yXepuZ, aia, vWG0nZ);
            raDay = new RadioButton { Text = "Day", Checked = true, AutoSize = true };
            aig = new RadioButton { Text = "The", AutoSize = true };
            raDay.CheckedChanged += raDay_CheckedChanged;
            aig.CheckedChanged += raDayOfMonth_CheckedChanged;
            day = new NumericUpDown { Minimum = 1, Maximum = 31, Value = 1, Width = 60 };
            day.KeyPress += Day_KeyPress;
            aih = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 80 };
            aih.Items.AddRange(new object[] { "FIRST", "SECOND", "THIRD", "FOURTH", "LAST" });
            aik = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 100 };
            aik.Items.AddRange(new object[] { "SUNDAY", "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY" });
            months = new Button { Text = "Months...", AutoSize = true };
            months.Click += cmdMonths_Click_1;
            aie = Row(raDay, day, aig, aih, aik, months);
            flb9MZ = new DateTimePicker { Width = 120 };
            ahv = Row(flb9MZ);
            numericUpDown1 = new NumericUpDown { Minimum = 1, Maximum = 999, Value = 10, Width = 60 };
            numericUpDown1.KeyPress += Days_KeyPress;
            AiZokZ = Row(numericUpDown1);
            foreach (Panel panel in new Panel[] { ahx, aie, ahv, AiZokZ })
                panel.Visible = false;
            ahs.Controls.AddRange(new Control[] { aip, T0rKR, ail, ahx, aie, ahv, AiZokZ });
            finish = new Button { Text = "&Finish", AutoSize = true };
            finish.Click += finish_Click;
            cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            LinkLabel connector = new LinkLabel { Text = "Connector settings", AutoSize = true };
            connector.Click += btnConfigureExchServerDetails_Click;
            page.Controls.AddRange(new Control[] {
                banner, ahl, Row(new Label { Text = "Task name:", AutoSize = true }, txtTaskName),
                ajm, ajg, aiu, ZLmbg, ais,
                Row(SMQS3, NKbSK), aja,
                Row(aju, DetJL), Row(ajs, ajt), Nemgf, ajo, gnfz9, ZKyqZZ, Row(TYRoJZ, ajn), newQuery,
                Row(new Label { Text = "Export location:", AutoSize = true }, opC3AZ, browse), Row(akp, aF5zYZ),
                Row(NkoNRZ, ahr), ahs, connector,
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
