using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;

namespace MailExport
{
    /// <summary>
    /// The start of the mail export wizard and the members its pieces use but no piece declares: the
    /// controls (in plain form, one scrolling page), the constructor the export task manager calls,
    /// the recipients, folders and task it works on.
    /// </summary>
    public partial class frmMailExport : Form
    {
        private IContainer yvjqFZ;
        private FlowLayoutPanel page;
        // task and mailboxes
        private TextBox pv;
        private RadioButton uo;
        private RadioButton un;
        private ListView we;
        private Button addRecipients;
        // folders: the folder types, or the mailboxes' own folders (loaded on demand)
        private RadioButton SMQS3;
        private RadioButton NKbSK;
        private CheckedListBox folderTypes;
        private Button loadFolders;
        private Panel vc;
        private Label H6gwsZ;
        private TreeView oq8ueZ;
        private BackgroundWorker bgdLoadFolders;
        // items: basic (vo: created / modified today) or advanced conditions (DetJL: the grids)
        private RadioButton vo;
        private RadioButton DetJL;
        private CheckBox vm;
        private CheckBox vn;
        private Panel HUnUx;
        private Panel UY3ltZ;
        private DataGridView Nemgf;
        private DataGridView vg;
        private DataGridView gnfz9;
        private DataGridView ZKyqZZ;
        private RadioButton TYRoJZ;
        private RadioButton anyCondition;
        // export location, names, overwrite rules
        private TextBox opC3AZ;
        private Button browse;
        private FolderBrowserDialog ou;
        private CheckBox vl;
        private CheckBox wi;
        private TextBox rk;
        private TextBox sh;
        private TextBox rIMkD;
        private TextBox aruKZZ;
        private CheckBox b77JpZ;
        private TextBox qe;
        private RadioButton ri, sg, sy, tm, qc;
        private RadioButton renameFiles, renameContacts, renameTasks, renameEvents, renameAttachments;
        // run now (qg) or on a schedule (ow)
        private RadioButton qg;
        private RadioButton ow;
        private Panel qYlipZ;
        private ComboBox pu;
        private DateTimePicker T0rKR;
        private Panel pq, pc, pj, pa, AiZokZ;
        private RadioButton everyDay, ox;
        private NumericUpDown pr;
        private NumericUpDown pd;
        private CheckBox UlUCKZ, pg, ArHZx, pe, yXepuZ, pf, vWG0nZ;
        private RadioButton pk, pl;
        private NumericUpDown po;
        private ComboBox pm, pp;
        private Button months;
        private DateTimePicker flb9MZ;
        private TextBox Bki0lZ;
        private Button finish;
        private Button cancel;

        private string of = string.Empty;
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
        // the log source of the schedule code: this window
        private string klV7L { get { return Name; } }

        /// <summary>
        /// A new task (empty name) or the task to edit; "messagefolders" or "publicfolders".
        /// </summary>
        public frmMailExport(string taskName, string connType)
        {
            InitializeComponent();
            of = taskName;
            isEditMode = taskName != string.Empty;
            exchgConnType = connType;
            onlineUsername = Valuestore.UserName;
            opC3AZ.Text = GetLogFolder() + "\\Mail Export";
            pu.SelectedIndex = 0;
            T0rKR.Value = DateTime.Now.AddMinutes(5);
            if (isEditMode)
            {
                pv.Text = taskName;
                pv.Enabled = false;
                LoadTaskProperties();
            }
        }

        /// <summary>
        /// The saved task's properties back into the controls (the files that TaskScheduler writes).
        /// </summary>
        private void LoadTaskProperties()
        {
            try
            {
                string taskFile = string.Format("{0}\\Task Settings\\Mail Export\\{1}\\{1}.xml", GetLogFolder(), of);
                Dictionary<string, string> p = XDocument.Load(taskFile).Descendants("TaskProperties").Elements().ToDictionary(x => x.Name.LocalName, x => x.Value);
                Func<string, string> get = key => p.ContainsKey(key) ? p[key] : string.Empty;
                opC3AZ.Text = get("ExportLocation");
                rk.Text = get("ExportFileName");
                sh.Text = get("ExportContactName");
                rIMkD.Text = get("ExportTaskName");
                aruKZZ.Text = get("ExportEventName");
                qe.Text = get("AttachmentName");
                vl.Checked = get("CreateTimeStampFolder") == "True";
                wi.Checked = get("SaveMetadata") == "True";
                b77JpZ.Checked = get("SaveAttachments") == "True";
                un.Checked = get("MailBoxType") == "specific";
                NKbSK.Checked = get("SelectedFolderOption") == "availablefolders";
                DetJL.Checked = get("ExportType") == "full";
                SearchQueryName = get("TemplateName");
                string folder = System.IO.Path.GetDirectoryName(taskFile);
                foreach (XElement user in XDocument.Load(folder + "\\Recipients.xml").Descendants("User"))
                {
                    string[] address = ((string)user.Element("smtpAddress")).Split(new[] { "||" }, StringSplitOptions.None);
                    we.Items.Add(new ListViewItem(new[] { (string)user.Element("displayName"), address[0], address.Length > 1 ? address[1] : "USER" }));
                }
                foreach (XElement id in XDocument.Load(folder + "\\SelectedFolders.xml").Descendants("FolderId"))
                {
                    for (int i = 0; i < folderTypes.Items.Count; i++)
                    {
                        if ((string)folderTypes.Items[i] == id.Value)
                            folderTypes.SetItemChecked(i, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmMailExport", "LoadTaskProperties", ex.Message);
            }
        }

        /// <summary>The recipients picked from the tenant join the list of specific mailboxes.</summary>
        private void addRecipients_Click(object sender, EventArgs e)
        {
            using (RecipientPicker picker = new RecipientPicker(false, Valuestore.UserName, Valuestore.Password, true))
            {
                if (picker.ShowDialog() != DialogResult.OK)
                    return;
                foreach (RecipientPicker.SelectedUsers user in RecipientPicker.selectedUsers)
                {
                    if (!we.Items.Cast<ListViewItem>().Any(i => i.SubItems[1].Text == user.email))
                        we.Items.Add(new ListViewItem(new[] { user.name, user.email, user.type }));
                }
            }
        }

        /// <summary>The folders of the chosen mailboxes (all of the tenant's, or the specific ones).</summary>
        private void loadFolders_Click(object sender, EventArgs e)
        {
            XnNi4Z.Clear();
            if (un.Checked)
            {
                foreach (ListViewItem item in we.Items)
                    XnNi4Z[item.SubItems[1].Text] = item.Text;
            }
            else
            {
                foreach (ADUserDetails user in LoadTenantMailboxes())
                    XnNi4Z[user.Email] = user.Name;
            }
            vc.Visible = true;
            bgdLoadFolders.RunWorkerAsync();
        }

        private void bgdLoadFolders_DoWork(object sender, DoWorkEventArgs e)
        {
            ExchangeMailExtractor.ExchangeMail mail = new ExchangeMailExtractor.ExchangeMail();
            vv4AJZ.Credentials = new WebCredentials(Valuestore.UserName, Valuestore.Password);
            vv4AJZ.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            mail.Connect(vv4AJZ);
            GetAllMailboxFolders(mail);
        }

        private List<ADUserDetails> LoadTenantMailboxes()
        {
            if (adusers.Count == 0)
            {
                adusers = new ADUserDetails().EnumerateOnlineRecipients(MailSuite.Support.Common.ToSecureString(Valuestore.Password), Valuestore.UserName);
            }
            return adusers;
        }

        /// <summary>
        /// Whether the mailbox is another one than the signed-in account's own: it is then reached by
        /// impersonation.
        /// </summary>
        private bool IsImpersonationRequired(ExchangeService service, string smtpAddress)
        {
            return !string.Equals(smtpAddress, Valuestore.UserName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Finish: the chosen folder types or folders, the mailboxes of the tenant where all are
        /// chosen, then the task is saved and run or scheduled.
        /// </summary>
        private void finish_Click(object sender, EventArgs e)
        {
            folderTypesSelected = folderTypes.CheckedItems.Cast<string>().ToList();
            checkedNodes.Clear();
            CollectCheckedFolders(oq8ueZ.Nodes, checkedNodes);
            if (uo.Checked)
                LoadTenantMailboxes();
            TaskCreation();
        }

        /// <summary>The ids (tags) of the ticked folders of the tree, into checkedNodes (the import wizard's too).</summary>
        internal static void CollectCheckedFolders(TreeNodeCollection nodes, List<string> checkedNodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Checked && node.Tag != null)
                    checkedNodes.Add(node.Tag.ToString());
                CollectCheckedFolders(node.Nodes, checkedNodes);
            }
        }

        private void InitializeComponent()
        {
            yvjqFZ = new Container();
            page = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            pv = new TextBox { Width = 300 };
            uo = new RadioButton { Text = "All mailboxes", Checked = true, AutoSize = true };
            un = new RadioButton { Text = "Specific mailboxes", AutoSize = true };
            we = new ListView { View = View.Details, Width = 500, Height = 120, FullRowSelect = true };
            we.Columns.Add("Name", 160);
            we.Columns.Add("E-mail address", 220);
            we.Columns.Add("Type", 100);
            addRecipients = new Button { Text = "Add...", AutoSize = true };
            addRecipients.Click += addRecipients_Click;
            SMQS3 = new RadioButton { Text = "Folder types", Checked = true, AutoSize = true };
            NKbSK = new RadioButton { Text = "Available folders", AutoSize = true };
            folderTypes = new CheckedListBox { Width = 300, Height = 120, CheckOnClick = true };
            folderTypes.Items.AddRange(new object[] { "inbox", "sentitems", "deleteditems", "drafts", "calendar", "contacts", "tasks", "journal", "others" });
            loadFolders = new Button { Text = "Load folders", AutoSize = true };
            loadFolders.Click += loadFolders_Click;
            vc = new Panel { Visible = false, Height = 24, Width = 500 };
            H6gwsZ = new Label { AutoSize = true };
            vc.Controls.Add(H6gwsZ);
            oq8ueZ = new TreeView { CheckBoxes = true, Width = 500, Height = 160 };
            oq8ueZ.Nodes.Add("Mailboxes");
            bgdLoadFolders = new BackgroundWorker();
            bgdLoadFolders.DoWork += bgdLoadFolders_DoWork;
            bgdLoadFolders.RunWorkerCompleted += bgdLoadFolders_RunWorkerCompleted;
            vo = new RadioButton { Text = "Basic item filter", Checked = true, AutoSize = true };
            DetJL = new RadioButton { Text = "Advanced item filter", AutoSize = true };
            vo.Click += opt_mailbox_Click;
            DetJL.Click += opt_mailbox_Click;
            vm = new CheckBox { Text = "Items created today", AutoSize = true };
            vn = new CheckBox { Text = "Items modified since the last run", AutoSize = true };
            HUnUx = new Panel { Enabled = false, AutoSize = true };
            UY3ltZ = new Panel { Visible = false, AutoSize = true };
            Nemgf = NewConditionGrid();
            vg = NewConditionGrid();
            gnfz9 = NewConditionGrid();
            ZKyqZZ = NewConditionGrid();
            FlowLayoutPanel grids = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            grids.Controls.AddRange(new Control[] { Nemgf, vg, gnfz9, ZKyqZZ });
            UY3ltZ.Controls.Add(grids);
            HUnUx.Controls.Add(UY3ltZ);
            TYRoJZ = new RadioButton { Text = "All conditions", Checked = true, AutoSize = true };
            anyCondition = new RadioButton { Text = "Any condition", AutoSize = true };
            opC3AZ = new TextBox { Width = 400 };
            browse = new Button { Text = "Browse...", AutoSize = true };
            browse.Click += btnFOlderBrowse_Click;
            ou = new FolderBrowserDialog();
            vl = new CheckBox { Text = "Create a time-stamp folder for each run", AutoSize = true };
            wi = new CheckBox { Text = "Save metadata", AutoSize = true };
            rk = new TextBox { Text = "<Subject>", Width = 300 };
            sh = new TextBox { Text = "<FileAs>", Width = 300 };
            rIMkD = new TextBox { Text = "<Subject>", Width = 300 };
            aruKZZ = new TextBox { Text = "<Subject>", Width = 300 };
            b77JpZ = new CheckBox { Text = "Save attachments", AutoSize = true };
            b77JpZ.Click += rdoEmailExportConfig_Click;
            qe = new TextBox { Text = "<AttachmentName>", Width = 300 };
            ri = SkipOption(out renameFiles);
            sg = SkipOption(out renameContacts);
            sy = SkipOption(out renameTasks);
            tm = SkipOption(out renameEvents);
            qc = SkipOption(out renameAttachments);
            qg = new RadioButton { Text = "Run now", Checked = true, AutoSize = true };
            ow = new RadioButton { Text = "Schedule", AutoSize = true };
            qg.Click += rdoScheduleTask_Click;
            ow.Click += rdoScheduleTask_Click;
            qYlipZ = new Panel { Enabled = false, Width = 500, Height = 120 };
            pu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            pu.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Once", "At System startup", "At Logon", "When idle" });
            pu.SelectedIndexChanged += drpScheduleType_SelectedIndexChanged;
            T0rKR = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 120 };
            everyDay = new RadioButton { Text = "Every day", Checked = true, AutoSize = true };
            ox = new RadioButton { Text = "Every", AutoSize = true };
            everyDay.CheckedChanged += Rdo_Everyday_CheckedChanged;
            ox.CheckedChanged += Rdo_Weekday_CheckedChanged;
            pr = new NumericUpDown { Minimum = 1, Maximum = 365, Value = 1, Width = 60 };
            pr.KeyPress += txtMOnthMinutes_KeyPress;
            pq = Row(everyDay, ox, pr);
            pd = new NumericUpDown { Minimum = 1, Maximum = 52, Value = 1, Width = 60 };
            pd.KeyPress += txtMonthOfDays_KeyPress;
            UlUCKZ = new CheckBox { Text = "Sun", AutoSize = true };
            pg = new CheckBox { Text = "Mon", AutoSize = true };
            ArHZx = new CheckBox { Text = "Tue", AutoSize = true };
            pe = new CheckBox { Text = "Wed", AutoSize = true };
            yXepuZ = new CheckBox { Text = "Thu", AutoSize = true };
            pf = new CheckBox { Text = "Fri", AutoSize = true };
            vWG0nZ = new CheckBox { Text = "Sat", AutoSize = true };
            pc = new FlowLayoutPanel { AutoSize = true, Visible = false };
            pc.Controls.AddRange(new Control[] { pd, UlUCKZ, pg, ArHZx, pe, yXepuZ, pf, vWG0nZ });
            pk = new RadioButton { Text = "Day", Checked = true, AutoSize = true };
            pl = new RadioButton { Text = "The", AutoSize = true };
            pk.Click += rdoDaysRadio_Click;
            pl.Click += rdoMonthRadio_Click;
            po = new NumericUpDown { Minimum = 1, Maximum = 31, Value = 1, Width = 60 };
            po.KeyPress += txtMonthlyInterval_KeyPress;
            pm = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 80 };
            pm.Items.AddRange(new object[] { "First", "Second", "Third", "Fourth", "Last" });
            pp = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Width = 100 };
            pp.Items.AddRange(new object[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" });
            months = new Button { Text = "Months...", AutoSize = true };
            months.Click += cmdMonths_Click;
            pj = Row(pk, po, pl, pm, pp, months);
            pj.Visible = false;
            flb9MZ = new DateTimePicker { Width = 120 };
            pa = new FlowLayoutPanel { AutoSize = true, Visible = false };
            pa.Controls.Add(flb9MZ);
            Bki0lZ = new TextBox { Text = "10", Width = 60 };
            Bki0lZ.KeyPress += txtDaysInterval_KeyPress;
            AiZokZ = new FlowLayoutPanel { AutoSize = true, Visible = false };
            AiZokZ.Controls.Add(Bki0lZ);
            FlowLayoutPanel schedule = new FlowLayoutPanel { AutoSize = true };
            schedule.Controls.AddRange(new Control[] { pu, T0rKR, pq, pc, pj, pa, AiZokZ });
            qYlipZ.Controls.Add(schedule);
            finish = new Button { Text = "&Finish", AutoSize = true };
            finish.Click += finish_Click;
            cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            page.Controls.AddRange(new Control[] {
                Row(new Label { Text = "Task name:", AutoSize = true }, pv),
                Row(uo, un), we, addRecipients,
                Row(SMQS3, NKbSK), folderTypes, loadFolders, vc, oq8ueZ,
                Row(vo, DetJL), Row(vm, vn), HUnUx, Row(TYRoJZ, anyCondition),
                Row(new Label { Text = "Export location:", AutoSize = true }, opC3AZ, browse), vl, wi,
                Row(new Label { Text = "File name:", AutoSize = true }, rk, ri, renameFiles),
                Row(new Label { Text = "Contact name:", AutoSize = true }, sh, sg, renameContacts),
                Row(new Label { Text = "Task name:", AutoSize = true }, rIMkD, sy, renameTasks),
                Row(new Label { Text = "Event name:", AutoSize = true }, aruKZZ, tm, renameEvents),
                b77JpZ, Row(new Label { Text = "Attachment name:", AutoSize = true }, qe, qc, renameAttachments),
                Row(qg, ow), qYlipZ,
                Row(finish, cancel) });
            Controls.Add(page);
            AcceptButton = finish;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(560, 600);
            Name = "frmMailExport";
            Text = "Mail Export";
            StartPosition = FormStartPosition.CenterScreen;
            Load += frmMailExport_Load;
        }

        internal static DataGridView NewConditionGrid()
        {
            DataGridView grid = new DataGridView { Width = 480, Height = 90 };
            grid.Columns.Add("property", "Property");
            grid.Columns.Add("condition", "Condition");
            grid.Columns.Add("value", "Value");
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Name = "exclude", HeaderText = "Exclude" });
            grid.AllowUserToAddRows = false;
            return grid;
        }

        /// <summary>"Skip" and "rename" of an existing file: the skip option (its row makes the pair a group).</summary>
        private static RadioButton SkipOption(out RadioButton rename)
        {
            rename = new RadioButton { Text = "Rename", Checked = true, AutoSize = true };
            return new RadioButton { Text = "Skip existing", AutoSize = true };
        }

        /// <summary>One line of controls; radio buttons on it form one group (the other wizards' views too).</summary>
        internal static FlowLayoutPanel Row(params Control[] controls)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
            row.Controls.AddRange(controls);
            return row;
        }
    }
}
