using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using static MailExport.frmMailExport;
using System.Xml.Linq;
using MailArchiver;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using SPOnlineReporter;

namespace MailExport
{
    /// <summary>
    /// The start of the mail import wizard (it copies the chosen folders of source mailboxes into a
    /// folder of a target mailbox, run by TaskRunner) and the members its pieces use but no piece
    /// declares: the controls (in plain form, one scrolling page), the constructor the export task
    /// manager calls, the recipients, folders and task it works on.
    /// </summary>
    public partial class frmMailImport : Form
    {
        private IContainer yvjqFZ;
        private FlowLayoutPanel page;
        // task, source mailboxes (all: abn, specific: abm with acy), target mailbox (adp) and folder (adl)
        private TextBox abd;
        private RadioButton abn;
        private RadioButton abm;
        private ListView acy;
        private ListView adp;
        private Panel adt;
        private TextBox adl;
        private BackgroundWorker backgroundWorker3;
        // folders: the folder types, or the source mailboxes' own folders (loaded on demand)
        private RadioButton SMQS3;
        private RadioButton NKbSK;
        private CheckedListBox folderTypes;
        private Button loadFolders;
        private Panel acb;
        private Label H6gwsZ;
        private TreeView oq8ueZ;
        private BackgroundWorker bgWorker;
        // items: basic (ack: created / modified today) or advanced conditions (DetJL: the grids)
        private RadioButton ack;
        private RadioButton DetJL;
        private CheckBox aci;
        private CheckBox acj;
        private DataGridView Nemgf;
        private DataGridView acf;
        private DataGridView gnfz9;
        private DataGridView ZKyqZZ;
        private RadioButton TYRoJZ;
        private RadioButton anyCondition;
        // existing items: merge (nF3sX) or rename
        private RadioButton nF3sX;
        private RadioButton renameItems;
        // run now or on a schedule (aae)
        private RadioButton runNow;
        private RadioButton aae;
        private Panel aaf;
        private ComboBox abc;
        private DateTimePicker T0rKR;
        private Panel aay, aak, aar, aai, AiZokZ;
        private NumericUpDown aaz;
        private NumericUpDown aal;
        private CheckBox UlUCKZ, aao, ArHZx, aam, yXepuZ, aan, vWG0nZ;
        private RadioButton aas, aat;
        private NumericUpDown aaw;
        private ComboBox aau, aax;
        private Button months;
        private DateTimePicker flb9MZ;
        private TextBox Bki0lZ;
        private LinkLabel connectorSettings;
        private Button finish;
        private Button cancel;
        // the tenant's recipients as the report database keeps them (.3)
        private Panel pnlProcessing;
        private ProgressBar pgbar;
        private ListView lvAllObject;
        private TextBox txtGlobalSearch;
        private Label lblLastimportdate;
        private Button btnFind, btnRefresh, btnAdd, btnAddAll, btnselection, btnclose;
        private BackgroundWorker bgw;
        private BackgroundWorker bw_ppp_genarate_data;
        private BackgroundWorker bw_remove_contact;

        private ProcessStatusUpdater iRhO3;
        private UpdateCallback ProcssUpdater;
        // the task edited (zq) and its properties (zk)
        private string zq = string.Empty;
        private XmlDetails zk = new XmlDetails();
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
        private Dictionary<string, string> XnNi4Z = new Dictionary<string, string>();
        private ExchangeService vv4AJZ = new ExchangeService();
        private bool isCancelled;
        // set when the schedule can't be saved (a task of that name stands in the scheduler)
        private bool ejuBOZ;
        private string aI2gy = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";
        // the recipients table of the report database (.3): its connection, name, rows, last import
        private object _obj;
        private string _tableName = "Cache_Mailbox_Groups";
        private DataTable exportTable = new DataTable();
        private DateTime lastImportDate;
        private int sessionIndex;
        private ListViewItem i;
        // the log source: this window
        private string klV7L { get { return Name; } }
        private string _errLogPath { get { return Name; } }

        /// <summary>
        /// A new task (empty name) or the task to edit; "importmsgfolders" or "importpublicfolders".
        /// </summary>
        public frmMailImport(string taskName, string connType)
        {
            InitializeComponent();
            zq = taskName;
            isEditMode = taskName != string.Empty;
            exchgConnType = connType;
            onlineUsername = Valuestore.UserName;
            onlinePassword = Valuestore.Password;
            abc.SelectedIndex = 0;
            T0rKR.Value = DateTime.Now.AddMinutes(5);
            if (isEditMode)
            {
                abd.Text = taskName;
                abd.Enabled = false;
                try
                {
                    string taskFile = string.Format("{0}\\Task Settings\\Mail Export\\{1}\\{1}.xml", MailSuite.Support.Common.getLogFOlder(), taskName);
                    foreach (XElement property in XDocument.Load(taskFile).Descendants("TaskProperties").Elements())
                    {
                        System.Reflection.PropertyInfo target = typeof(XmlDetails).GetProperty(property.Name.LocalName);
                        if (target != null && target.PropertyType == typeof(string))
                            target.SetValue(zk, property.Value);
                    }
                    adl.Text = zk.ExportFolderName;
                    NKbSK.Checked = zk.SelectedFolderOption == "availablefolders";
                    DetJL.Checked = zk.ExportType == "full";
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(klV7L, "frmMailImport", ex.Message);
                }
            }
        }

        /// <summary>The tenant's mailboxes are listed as targets when the window opens.</summary>
        private void frmMailImport_Load(object sender, EventArgs e)
        {
            adt.Visible = true;
            backgroundWorker3.RunWorkerAsync();
        }

        /// <summary>The tenant's mailboxes (once).</summary>
        private void OaM5BZ()
        {
            if (adusers.Count == 0)
            {
                adusers = new ADUserDetails().EnumerateOnlineRecipients(MailSuite.Support.Common.ToSecureString(onlinePassword), onlineUsername);
            }
        }

        /// <summary>The tenant's mailboxes into the list of targets.</summary>
        private void agj()
        {
            adp.Items.Clear();
            foreach (ADUserDetails user in adusers)
                adp.Items.Add(new ListViewItem(new[] { user.Name, user.Email }));
        }

        /// <summary>The users' list, behind the progress dialog that started it.</summary>
        private void sECc6()
        {
            Invoke(ProcssUpdater);
            OaM5BZ();
        }

        private void loadFolders_Click(object sender, EventArgs e)
        {
            XnNi4Z.Clear();
            if (abm.Checked)
            {
                foreach (ListViewItem item in acy.Items)
                    XnNi4Z[item.SubItems[1].Text] = item.Text;
            }
            else
            {
                OaM5BZ();
                foreach (ADUserDetails user in adusers)
                    XnNi4Z[user.Email] = user.Name;
            }
            acb.Visible = true;
            bgWorker.RunWorkerAsync();
        }

        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ExchangeMailExtractor.ExchangeMail mail = new ExchangeMailExtractor.ExchangeMail();
            vv4AJZ.Credentials = new WebCredentials(onlineUsername, onlinePassword);
            vv4AJZ.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            mail.Connect(vv4AJZ);
            GetAllMailboxFolders(mail);
        }

        /// <summary>
        /// Whether the mailbox is another one than the signed-in account's own: it is then reached by
        /// impersonation.
        /// </summary>
        private bool IsImpersonationRequired(ExchangeService service, string smtpAddress)
        {
            return !string.Equals(smtpAddress, onlineUsername, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The recipients of the report database listed again (.3).</summary>
        private void bw_remove_contact_DoWork(object sender, DoWorkEventArgs e)
        {
            EnumerateRecipients();
        }

        private void bw_remove_contact_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pnlProcessing.Visible = false;
            EnableControls();
            btnFind.Enabled = true;
        }

        /// <summary>
        /// Finish: the chosen folder types or folders, then the task is saved and run or scheduled.
        /// </summary>
        private void finish_Click(object sender, EventArgs e)
        {
            folderTypesSelected = folderTypes.CheckedItems.Cast<string>().ToList();
            checkedNodes.Clear();
            CollectCheckedFolders(oq8ueZ.Nodes, checkedNodes);
            if (abn.Checked)
                OaM5BZ();
            Callsaveprocess();
        }

        private void InitializeComponent()
        {
            yvjqFZ = new Container();
            page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            abd = new TextBox { Width = 300 };
            abn = new RadioButton { Text = "All mailboxes", Checked = true, AutoSize = true };
            abm = new RadioButton { Text = "Specific mailboxes", AutoSize = true };
            acy = NewRecipientList();
            adp = NewRecipientList();
            adp.MultiSelect = false;
            adp.HideSelection = false;
            adt = new Panel { Visible = false, Height = 20, Width = 500 };
            adt.Controls.Add(new Label { Text = "Loading mailboxes...", AutoSize = true });
            adl = new TextBox { Text = "<Folder Name>", Width = 300 };
            backgroundWorker3 = new BackgroundWorker();
            backgroundWorker3.DoWork += backgroundWorker3_DoWork;
            backgroundWorker3.RunWorkerCompleted += backgroundWorker3_RunWorkerCompleted;
            SMQS3 = new RadioButton { Text = "Folder types", Checked = true, AutoSize = true };
            NKbSK = new RadioButton { Text = "Available folders", AutoSize = true };
            folderTypes = new CheckedListBox { Width = 300, Height = 120, CheckOnClick = true };
            folderTypes.Items.AddRange(new object[] { "inbox", "sentitems", "deleteditems", "drafts", "calendar", "contacts", "tasks", "journal", "others" });
            loadFolders = new Button { Text = "Load folders", AutoSize = true };
            loadFolders.Click += loadFolders_Click;
            acb = new Panel { Visible = false, Height = 24, Width = 500 };
            H6gwsZ = new Label { AutoSize = true };
            acb.Controls.Add(H6gwsZ);
            oq8ueZ = new TreeView { CheckBoxes = true, Width = 500, Height = 160 };
            oq8ueZ.Nodes.Add("Mailboxes");
            oq8ueZ.AfterCheck += tvExchangeStructure_AfterCheck;
            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += bgWorker_DoWork;
            bgWorker.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
            ack = new RadioButton { Text = "Basic item filter", Checked = true, AutoSize = true };
            DetJL = new RadioButton { Text = "Advanced item filter", AutoSize = true };
            aci = new CheckBox { Text = "Items created today", AutoSize = true };
            acj = new CheckBox { Text = "Items modified since the last run", AutoSize = true };
            Nemgf = NewConditionGrid();
            acf = NewConditionGrid();
            gnfz9 = NewConditionGrid();
            ZKyqZZ = NewConditionGrid();
            TYRoJZ = new RadioButton { Text = "All conditions", Checked = true, AutoSize = true };
            anyCondition = new RadioButton { Text = "Any condition", AutoSize = true };
            nF3sX = new RadioButton { Text = "Merge into existing folders", AutoSize = true };
            renameItems = new RadioButton { Text = "Rename", Checked = true, AutoSize = true };
            runNow = new RadioButton { Text = "Run now", Checked = true, AutoSize = true };
            aae = new RadioButton { Text = "Schedule", AutoSize = true };
            runNow.Click += DisableScheduleOptions;
            aae.Click += EnableScheduleOptions;
            aaf = new Panel { Enabled = false, Width = 500, Height = 120 };
            abc = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            abc.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Once", "At System startup", "At Logon", "When idle" });
            abc.SelectedIndexChanged += drpScheduleType_SelectedIndexChanged;
            T0rKR = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 120 };
            aaz = new NumericUpDown { Minimum = 1, Maximum = 365, Value = 1, Width = 60 };
            aaz.KeyPress += numDays_KeyPress;
            aay = Row(new Label { Text = "Every (days):", AutoSize = true }, aaz);
            aal = new NumericUpDown { Minimum = 1, Maximum = 52, Value = 1, Width = 60 };
            aal.KeyPress += numWeeks_KeyPress;
            UlUCKZ = new CheckBox { Text = "Sun", AutoSize = true };
            aao = new CheckBox { Text = "Mon", AutoSize = true };
            ArHZx = new CheckBox { Text = "Tue", AutoSize = true };
            aam = new CheckBox { Text = "Wed", AutoSize = true };
            yXepuZ = new CheckBox { Text = "Thu", AutoSize = true };
            aan = new CheckBox { Text = "Fri", AutoSize = true };
            vWG0nZ = new CheckBox { Text = "Sat", AutoSize = true };
            aak = Row(aal, UlUCKZ, aao, ArHZx, aam, yXepuZ, aan, vWG0nZ);
            aas = new RadioButton { Text = "Day", Checked = true, AutoSize = true };
            aat = new RadioButton { Text = "The", AutoSize = true };
            aas.CheckedChanged += rdoDayOfMonth_CheckedChanged;
            aat.CheckedChanged += rdoWeekdayOfMonth_CheckedChanged;
            aaw = new NumericUpDown { Minimum = 1, Maximum = 31, Value = 1, Width = 60 };
            aaw.KeyPress += numDayOfMonth_KeyPress;
            aau = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 80 };
            aau.Items.AddRange(new object[] { "First", "Second", "Third", "Fourth", "Last" });
            aax = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 100 };
            aax.Items.AddRange(new object[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" });
            months = new Button { Text = "Months...", AutoSize = true };
            months.Click += cmdMonths_Click;
            aar = Row(aas, aaw, aat, aau, aax, months);
            flb9MZ = new DateTimePicker { Width = 120 };
            aai = Row(flb9MZ);
            Bki0lZ = new TextBox { Text = "10", Width = 60 };
            Bki0lZ.KeyPress += numIdleMinutes_KeyPress;
            AiZokZ = Row(Bki0lZ);
            foreach (Panel panel in new Panel[] { aak, aar, aai, AiZokZ })
                panel.Visible = false;
            aaf.Controls.Add(Row(abc, T0rKR, aay, aak, aar, aai, AiZokZ));
            connectorSettings = new LinkLabel { Text = "Connector settings", AutoSize = true };
            connectorSettings.Click += OpenConnectorSettings_Click;
            finish = new Button { Text = "&Finish", AutoSize = true };
            finish.Click += finish_Click;
            cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            pnlProcessing = new Panel { Visible = false, Height = 20, Width = 500 };
            pgbar = new ProgressBar { Width = 300 };
            pnlProcessing.Controls.Add(pgbar);
            lvAllObject = NewRecipientList();
            txtGlobalSearch = new TextBox { Width = 200 };
            lblLastimportdate = new Label { AutoSize = true };
            btnFind = new Button { Text = "Find", AutoSize = true };
            btnFind.Click += btnFind_Click;
            btnRefresh = new Button { Text = "Refresh", AutoSize = true };
            btnRefresh.Click += btnRefresh_Click;
            btnAdd = new Button { Text = "Add", AutoSize = true, Visible = false };
            btnAddAll = new Button { Text = "Add all", AutoSize = true, Visible = false };
            btnselection = new Button { Text = "Selection", AutoSize = true, Visible = false };
            btnclose = new Button { Text = "Close", AutoSize = true, Visible = false };
            bgw = new BackgroundWorker { WorkerSupportsCancellation = true };
            bw_ppp_genarate_data = new BackgroundWorker();
            bw_remove_contact = new BackgroundWorker();
            bw_remove_contact.DoWork += bw_remove_contact_DoWork;
            bw_remove_contact.RunWorkerCompleted += bw_remove_contact_RunWorkerCompleted;
            page.Controls.AddRange(new Control[] {
                Row(new Label { Text = "Task name:", AutoSize = true }, abd),
                Row(abn, abm), acy,
                Row(txtGlobalSearch, btnFind, btnRefresh, lblLastimportdate), pnlProcessing, lvAllObject,
                Row(SMQS3, NKbSK), folderTypes, loadFolders, acb, oq8ueZ,
                Row(ack, DetJL), Row(aci, acj), Nemgf, acf, gnfz9, ZKyqZZ, Row(TYRoJZ, anyCondition),
                new Label { Text = "Target mailbox:", AutoSize = true }, adt, adp,
                Row(new Label { Text = "Target folder:", AutoSize = true }, adl), Row(nF3sX, renameItems),
                Row(runNow, aae), aaf, connectorSettings,
                Row(finish, cancel) });
            Controls.Add(page);
            AcceptButton = finish;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(560, 600);
            Name = "frmMailImport";
            Text = "Mail Import";
            StartPosition = FormStartPosition.CenterScreen;
            Load += frmMailImport_Load;
        }

        private static ListView NewRecipientList()
        {
            ListView list = new ListView { View = View.Details, Width = 500, Height = 110, FullRowSelect = true };
            list.Columns.Add("Name", 160);
            list.Columns.Add("E-mail address", 220);
            list.Columns.Add("Type", 100);
            return list;
        }
    }
}
