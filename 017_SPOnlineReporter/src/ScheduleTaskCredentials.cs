/*
 * Collects a username and password for a scheduled task in a dialog, prefilled with the current
 * domain and user name. OK checks that all three fields are non-blank after trimming and that the
 * two passwords match, then stores trimmed values in taskUser and taskPass for the caller to read
 * once the form closes.
 */
using System;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    public partial class ScheduleTaskCredentials : Form
    {
        private const int CS_DROPSHADOW = 0x00000200;
        public string taskUser { get; set; }
        public string taskPass { get; set; }

        public ScheduleTaskCredentials()
        {
            InitializeComponent();
            txtTaskUsername.Text = Environment.UserDomainName + "\\" + Environment.UserName;
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // ORs the drop-shadow bit into the base parameters so the other class styles are
                // kept.
                cp.ClassStyle |= CS_DROPSHADOW;
                return cp;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                // Text is trimmed first, so a field of only spaces counts as empty.
                if(txtConfirmPass.Text.Trim() == "" || txtTaskPass.Text.Trim() == "" || txtTaskUsername.Text.Trim() == "")
                {
                    MessageBox.Show("Fill in all the fields to create the Connection", "Connection Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if(txtTaskPass.Text.Trim() != txtConfirmPass.Text.Trim())
                {
                    MessageBox.Show("Passwords do not match", "Connection Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    taskUser = txtTaskUsername.Text.Trim();
                    // Taken from the confirmation box, which equals the password box after
                    // trimming.
                    taskPass = txtConfirmPass.Text.Trim();
                    this.Close();
                    this.DialogResult = DialogResult.OK;
                }
            }
            catch(Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleTaskCredentials", "btnOk_Click()", ex.Message);
            }
        }

        private void CloseBtn_Click(object sender, EventArgs e)
        {
            // Leaves the result as not OK, so the caller can tell a cancel apart.
            this.DialogResult = DialogResult.None;
            this.Close();
        }
    }
}
