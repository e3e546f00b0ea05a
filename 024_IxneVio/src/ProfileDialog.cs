using System;
using System.Drawing;
using System.Windows.Forms;
using MailSuite.Support;

namespace IxneVio
{
    /// <summary>
    /// Asks for a user profile of the configuration dialog's profile list: the user name, password and a
    /// description. OK stores the credential (the stored profiles that the list reloads) and its
    /// description (ProfileDescription.XML, which the list reads the descriptions from).
    /// </summary>
    public class ProfileDialog : Form
    {
        private readonly TextBox txtUserName = new TextBox { Location = new Point(110, 12), Width = 240 };
        private readonly TextBox txtPassword = new TextBox { Location = new Point(110, 42), Width = 240, UseSystemPasswordChar = true };
        private readonly TextBox txtDescription = new TextBox { Location = new Point(110, 72), Width = 240 };

        public string UserName { get { return txtUserName.Text.Trim(); } }
        public string Password { get { return txtPassword.Text; } }
        public string Description { get { return txtDescription.Text.Trim(); } }

        public ProfileDialog()
        {
            Button ok = new Button { Text = "&OK", Location = new Point(194, 106) };
            Button cancel = new Button { Text = "Cancel", Location = new Point(275, 106), DialogResult = DialogResult.Cancel };
            ok.Click += Ok_Click;
            Controls.AddRange(new Control[] {
                new Label { Text = "User name:", Location = new Point(12, 15), AutoSize = true }, txtUserName,
                new Label { Text = "Password:", Location = new Point(12, 45), AutoSize = true }, txtPassword,
                new Label { Text = "Description:", Location = new Point(12, 75), AutoSize = true }, txtDescription, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(364, 142);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add Profile";
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
            {
                MessageBox.Show(this, "Enter a user name and password.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            if (!ProfileManagerBase.AddProfile(UserName, Password))
            {
                MessageBox.Show(this, "Unable to add the profile '" + UserName + "'.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            System.Data.DataSet descriptions = new System.Data.DataSet();
            string file = Common.ApplicationPath("ProfileDescription.XML");
            if (System.IO.File.Exists(file))
            {
                descriptions.ReadXml(file);
            }
            System.Data.DataTable table = descriptions.Tables["tblProfileDescription"] ?? descriptions.Tables.Add("tblProfileDescription");
            foreach (string column in new[] { "Profile Name", "Description" })
            {
                if (!table.Columns.Contains(column))
                {
                    table.Columns.Add(column);
                }
            }
            table.Rows.Add(UserName, Description);
            descriptions.WriteXml(file);
            DialogResult = DialogResult.OK;
        }
    }
}
