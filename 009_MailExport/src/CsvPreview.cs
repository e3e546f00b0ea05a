using System.Windows.Forms;

namespace MailExport
{
    /// <summary>
    /// Shows the PST wizard's user how a CSV file of mailboxes is laid out: a display name and an
    /// e-mail address a line, as the wizard reads it: a plain dialog, the two columns with one
    /// example line.
    /// </summary>
    public class CsvPreview : Form
    {
        public CsvPreview()
        {
            DataGridView layout = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            layout.Columns.Add("name", "Display name");
            layout.Columns.Add("email", "E-mail address");
            layout.Rows.Add("Alex Wilber", "alexw@contoso.com");
            Controls.Add(layout);
            Text = "CSV file format";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(420, 160);
        }
    }
}
