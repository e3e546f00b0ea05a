using System.Drawing;
using System.Windows.Forms;

namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// Shown before a mailbox archive is set up (ManageDeprovisionUsers.LoadPrerequisite): what the
    /// archive needs from the run-as account and the export location. OK closes it.
    /// </summary>
    public class FrmBeforeGettingStartedtoArchiveMailbox : Form
    {
        private Label lblPrerequisites;
        private Button btnOK;

        public FrmBeforeGettingStartedtoArchiveMailbox()
        {
            lblPrerequisites = new Label
            {
                Location = new Point(12, 12),
                Size = new Size(400, 80),
                Text = "Before getting started: the run-as account is given full access to each mailbox to be archived, "
                    + "and the mailbox is exported to a PST file in the export location, which must be a folder this computer can write to."
            };
            btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(337, 100) };
            ClientSize = new Size(424, 135);
            Controls.Add(lblPrerequisites);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Archive User Mailbox";
        }
    }
}
