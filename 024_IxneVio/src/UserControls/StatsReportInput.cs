using System;
using System.Windows.Forms;
using MailSuite.Support;

namespace IxneVio.UserControls
{
    /// <summary>
    /// The mailbox statistics report's input: the activity report type (Get-MailboxActivityReport
    /// -ReportType) and its date range. OK leaves them in ExchgReportViewer.ReportTypeValue and
    /// Valuestore.StartDate/EndDate, which the report's collection reads.
    /// </summary>
    public class StatsReportInput : Form
    {
        private ComboBox cmbReportType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 100, Top = 12, Width = 150 };
        private DateTimePicker dtStart = new DateTimePicker { Left = 100, Top = 42, Width = 150 };
        private DateTimePicker dtEnd = new DateTimePicker { Left = 100, Top = 72, Width = 150 };

        public StatsReportInput()
        {
            Text = "Mailbox statistics";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(270, 140);
            MaximizeBox = MinimizeBox = false;
            cmbReportType.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Yearly" });
            cmbReportType.SelectedIndex = 0;
            dtStart.Value = DateTime.Today.AddDays(-30);
            Button btnOK = new Button { Text = "OK", Left = 94, Top = 105, DialogResult = DialogResult.OK };
            Button btnCancel = new Button { Text = "Cancel", Left = 175, Top = 105, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = "Report type:", Left = 10, Top = 15, Width = 85 }, cmbReportType, new Label { Text = "From:", Left = 10, Top = 45, Width = 85 }, dtStart,
                new Label { Text = "To:", Left = 10, Top = 75, Width = 85 }, dtEnd, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            btnOK.Click += (s, e) =>
            {
                ExchgReportViewer.ReportTypeValue = cmbReportType.Text;
                Valuestore.StartDate = dtStart.Value.Date;
                Valuestore.EndDate = dtEnd.Value.Date;
            };
        }
    }
}
