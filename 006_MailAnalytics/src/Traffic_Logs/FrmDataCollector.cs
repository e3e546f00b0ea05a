using System;
using System.Drawing;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace Mail_Analytics.Traffic_Logs
{
    /// <summary>
    /// The traffic logs' data collector, as MainUI's Configure Data Collector opens it: the period
    /// to collect (the last 1, 3, 7 or 10 days, or from and to dates) and whether to go on from the
    /// newest message already collected; Collect runs the collection (NormeBex.TrafficDataCollector)
    /// into the tenant's traffic log database behind the progress dialog.
    /// </summary>
    public class FrmDataCollector : Form
    {
        private readonly ComboBox cmbPeriod = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 12), Width = 200 };
        private readonly DateTimePicker dtpFrom = new DateTimePicker { Location = new Point(120, 44), Width = 200, Enabled = false };
        private readonly DateTimePicker dtpTo = new DateTimePicker { Location = new Point(120, 74), Width = 200, Enabled = false };
        private readonly CheckBox chkIncremental = new CheckBox { Text = "Collect only messages newer than those already collected", Location = new Point(12, 106), AutoSize = true, Checked = true };
        private readonly Button btnCollect = new Button { Text = "&Collect", Location = new Point(164, 140) };
        private readonly Button btnClose = new Button { Text = "Close", Location = new Point(245, 140), DialogResult = DialogResult.Cancel };

        public FrmDataCollector()
        {
            cmbPeriod.Items.AddRange(new object[] { "last 1 day", "last 3 days", "last 7 days", "last 10 days", "custom" });
            cmbPeriod.SelectedIndex = 1;
            cmbPeriod.SelectedIndexChanged += (sender, e) => dtpFrom.Enabled = dtpTo.Enabled = cmbPeriod.Text == "custom";
            dtpFrom.Value = DateTime.Now.AddDays(-3);
            btnCollect.Click += btnCollect_Click;
            Controls.AddRange(new Control[] {
                new Label { Text = "Collect:", Location = new Point(12, 15), AutoSize = true }, cmbPeriod,
                new Label { Text = "From:", Location = new Point(12, 47), AutoSize = true }, dtpFrom,
                new Label { Text = "To:", Location = new Point(12, 77), AutoSize = true }, dtpTo,
                chkIncremental, btnCollect, btnClose });
            AcceptButton = btnCollect;
            CancelButton = btnClose;
            ClientSize = new Size(340, 176);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Configure Data Collector";
        }

        private void btnCollect_Click(object sender, EventArgs e)
        {
            if (cmbPeriod.Text == "custom" && dtpFrom.Value.Date > dtpTo.Value.Date)
            {
                MessageBox.Show(this, "The From date must not be after the To date.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            string period = cmbPeriod.Text;
            DateTime from = dtpFrom.Value, to = dtpTo.Value;
            bool incremental = chkIncremental.Checked;
            ProcessStatusUpdater status = new ProcessStatusUpdater(false);
            status.ProcessStart += (s, args) =>
            {
                status.ShowProgressBar = true;
                status.MarqueeStyle = true;
                status.OnProcessStatusUpdate("Collecting the message traffic of the tenant...");
                new NormeBex.TrafficDataCollector().InitiateDataCollection(period, from, to, incremental);
            };
            try
            {
                status.StartProcess(this, "TrafficDataCollection", null);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmDataCollector", "btnCollect_Click", ex.Message);
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
