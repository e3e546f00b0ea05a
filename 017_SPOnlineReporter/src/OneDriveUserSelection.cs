using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    /// <summary>
    /// The task wizard's choice of the users whose OneDrive a OneDrive report covers (TaskScheduler:
    /// SPOD1, MODF1, SPSAP1, SPODAP1, SPOD3). It lists the tenant's users, the ones chosen before
    /// ticked; OK leaves the ticked users in selectedUsers and, for the permission reports, whether
    /// their OneDrive files are included in IncludeODFiles. Closed any other way, nothing is chosen.
    /// </summary>
    public class OneDriveUserSelection : Form
    {
        public class SelectedUsers
        {
            public string name { get; set; }
            public string email { get; set; }
            public string type { get; set; }
            public string distinguishedName { get; set; }
            public string alias { get; set; }
            public string identity { get; set; }
        }

        public static List<SelectedUsers> selectedUsers = new List<SelectedUsers>();
        public static bool IncludeODFiles = false;

        public short Reports;
        public string UserName = string.Empty;
        public string Password = string.Empty;
        public Dictionary<string, string[]> SelectedUsercoll = new Dictionary<string, string[]>();
        public bool IncludeOneDriveFiles = false;

        private ListView lvUsers;
        private CheckBox chkIncludeODFiles;
        private Label lblStatus;
        private Button btnOk;
        private Button btnCancel;

        public OneDriveUserSelection(bool isEditMode, bool showUserPermissions)
        {
            InitializeComponent();
            chkIncludeODFiles.Visible = showUserPermissions;
        }

        private void InitializeComponent()
        {
            lvUsers = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true };
            lvUsers.Columns.Add("Display Name", 220);
            lvUsers.Columns.Add("E-mail Address", 260);
            chkIncludeODFiles = new CheckBox { Text = "Include OneDrive files", AutoSize = true };
            lblStatus = new Label { AutoSize = true };
            btnOk = new Button { Text = "OK" };
            btnOk.Click += btnOk_Click;
            btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            bottom.Controls.AddRange(new Control[] { btnCancel, btnOk, chkIncludeODFiles, lblStatus });
            Controls.Add(lvUsers);
            Controls.Add(bottom);
            Text = "Select OneDrive Users";
            Width = 540;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Load += OneDriveUserSelection_Load;
        }

        /// <summary>The tenant's users, from Graph as the licence pages read them.</summary>
        private void OneDriveUserSelection_Load(object sender, EventArgs e)
        {
            selectedUsers = new List<SelectedUsers>();
            chkIncludeODFiles.Checked = IncludeOneDriveFiles;
            try
            {
                using (FetchUsers fetch = new FetchUsers())
                {
                    foreach (UsersInformation user in fetch.GetLicenseInfoUsers())
                    {
                        string name = Convert.ToString(user.DisplayName);
                        string email = Convert.ToString(user.EmailAddress);
                        string id = Convert.ToString(user.ObjectId);
                        ListViewItem item = new ListViewItem(new[] { name, email });
                        item.Tag = id;
                        item.Checked = SelectedUsercoll != null && SelectedUsercoll.ContainsKey(email);
                        lvUsers.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("OneDriveUserSelection", "Load", ex.Message);
            }
            lblStatus.Text = string.Format("{0} user(s) found.", lvUsers.Items.Count);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            selectedUsers = lvUsers.CheckedItems.Cast<ListViewItem>().Select(item => new SelectedUsers
            {
                name = item.Text,
                email = item.SubItems[1].Text,
                type = "user",
                distinguishedName = string.Empty,
                alias = string.Empty,
                identity = (string)item.Tag
            }).ToList();
            IncludeODFiles = chkIncludeODFiles.Checked;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
