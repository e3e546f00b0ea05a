using System.Windows.Forms;

namespace IxneVio.UserControls
{
    /// <summary>
    /// The inactive mailboxes report's input (MB20): how many days without a logon make a mailbox
    /// inactive. OK leaves them in MainUI.InactiveDays, which the report's display reads.
    /// </summary>
    public class InactiveReportInput : Form
    {
        private ComboBox cmbDays = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 140, Top = 12, Width = 80 };

        public InactiveReportInput()
        {
            Text = "Inactive mailboxes";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(240, 80);
            MaximizeBox = MinimizeBox = false;
            cmbDays.Items.AddRange(new object[] { 7, 14, 30, 60, 90 });
            cmbDays.SelectedItem = MainUI.InactiveDays;
            if (cmbDays.SelectedIndex < 0)
                cmbDays.SelectedIndex = cmbDays.Items.Count - 1;
            Button btnOK = new Button { Text = "OK", Left = 64, Top = 45, DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Cancel", Left = 145, Top = 45, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = "Not logged on for (days):", Left = 10, Top = 15, Width = 130 }, cmbDays, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            btnOK.Click += (s, e) => MainUI.InactiveDays = (int)cmbDays.SelectedItem;
        }
    }
}
