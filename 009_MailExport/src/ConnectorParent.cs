using System.Windows.Forms;

namespace MailExport
{
    /// <summary>
    /// The connector's window that the mail wizards open from their "connector settings" link; the
    /// program's log still names the export task manager so. No code names a control of it: a
    /// plain dialog.
    /// </summary>
    public class ConnectorParent : Form
    {
        public ConnectorParent()
        {
            Text = "Connector Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
        }
    }
}
