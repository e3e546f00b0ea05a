/*
 * Collects a task name, an export file path and a schedule. Picking a schedule type shows only the
 * matching detail group, docked over the others, and enables the start-time picker for the first
 * four types only. Load sets the default times and selects the first type, which runs that
 * handler. Key-press handlers keep the numeric spinners to digits and backspace, with a length
 * cap. The monthly radio buttons toggle their own inputs, and the month dialog reads and updates
 * _selectedMonths.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using SPOnlineReporter;
using Pelvera.Office.Application.Logging;


namespace IxneVio.Audit
{
    public partial class ScheduleSettings : Form
    {
        private string ModuleName = "IxneVio.Audit_ScheduleSettings";
        /// <summary>
        /// Pipe-separated month list, starting with all twelve. It is passed into SelectMonths and
        /// replaced only when that dialog returns OK.
        /// </summary>
        internal string _selectedMonths = "JANUARY | FEBRUARY | MARCH | APRIL | MAY | JUNE | JULY | AUGUST | SEPTEMBER | OCTOBER | NOVEMBER | DECEMBER";


        public ScheduleSettings()
        {
            InitializeComponent();
        }
        private void drpScheduleType_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            // Hide every group first so only the chosen one ends up visible. "At System startup"
            // and "At Logon" match no case below, so no detail group shows for them.
            grpScheduleInfoDaily.Visible = false;
            grpScheduleInfoWeekly.Visible = false;
            grpScheduleInfoMonthly.Visible = false;
            grpScheduleInfoOnce.Visible = false;
            grpScheduleInfoIdle.Visible = false;
            switch ( drpScheduleType.Text)
            {
                case "Daily":
                    grpScheduleInfoDaily.Visible = true;
                    grpScheduleInfoDaily.Dock = DockStyle.Fill;
                    grpScheduleInfoDaily.BringToFront();
                    break;
                case "Weekly":
                    grpScheduleInfoWeekly.Visible = true;
                    grpScheduleInfoWeekly.Dock = DockStyle.Fill;
                    grpScheduleInfoWeekly.BringToFront();
                    break;
                case "Monthly":
                    grpScheduleInfoMonthly.Visible = true;
                    grpScheduleInfoMonthly.Dock = DockStyle.Fill;
                    grpScheduleInfoMonthly.BringToFront();
                    break;
                case "Once":
                    grpScheduleInfoOnce.Visible = true;
                    grpScheduleInfoOnce.Dock = DockStyle.Fill;
                    grpScheduleInfoOnce.BringToFront();
                    break;
                case "When idle":
                    grpScheduleInfoIdle.Visible = true;
                    grpScheduleInfoIdle.Dock = DockStyle.Fill;
                    grpScheduleInfoIdle.BringToFront();
                    break;
            }

            // This switch keys on SelectedIndex while the one above keys on Text, so both depend
            // on the item order in the designer list. Indices 0–3 (Daily, Weekly, Monthly, Once)
            // enable the start time; 4–6 disable it.
            switch (drpScheduleType.SelectedIndex)
            {
                case 0:
                    //Daily
                    dtpStartTime.Enabled = true;
                    break;
                case 1:
                    //Weekly
                    dtpStartTime.Enabled = true;
                    break;
                case 2:
                    //Monthly
                    dtpStartTime.Enabled = true;
                    break;
                case 3:
                    //Once
                    dtpStartTime.Enabled = true;
                    break;
                case 4:
                    //At System Startup
                    dtpStartTime.Enabled = false;
                    break;
                case 5:
                    //At Logon
                    dtpStartTime.Enabled = false;
                    break;
                case 6:
                    //When Idle
                    dtpStartTime.Enabled = false;
                    break;
            }
            this.Refresh();
        }

        private void ScheduleSettings_Load(System.Object sender, System.EventArgs e)
        {
            string FunctionName = "ScheduleSettings_Load";
            try
            {
                // The start time defaults to five minutes ahead; a form opened at 14:00 shows
                // 02:05 PM in the "hh:mm tt" format.
                dtpStartTime.Value = DateTime.Now.AddMinutes(5);
                DtpOnce.Value = DateTime.Now;
                // Assigning index 0 raises SelectedIndexChanged, which shows the Daily group. Any
                // exception here is written to the error log instead of leaving Load.
                drpScheduleType.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, FunctionName, ex.Message);
            }

        }



        /// <summary>
        /// Only digits and backspace (char code 8) pass; other keys are swallowed by setting
        /// Handled. A digit is also refused once the text has 4 characters, in line with the 9999
        /// maximum. For example, typing 5 into "9999" is blocked, but backspace still works.
        /// </summary>
        private void UdDay_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((!char.IsNumber(e.KeyChar) & (Strings.Asc(e.KeyChar) != 8)))
            {
                e.Handled = true;
            }
            else
            {
                if ((Strings.Len(UdDay.Text) == 4) & char.IsNumber(e.KeyChar))
                    e.Handled = true;
            }
        }

        private void cmdMonths_Click(System.Object sender, System.EventArgs e)
        {
            // The using block disposes the dialog after its result has been read.
            using (SelectMonths Frm = new SelectMonths(_selectedMonths))
            {
                Frm.StartPosition = FormStartPosition.CenterScreen;
                Frm.ShowDialog();
                try
                {
                    // A cancelled dialog leaves the previous month list untouched.
                    if (Frm.DialogResult == DialogResult.OK)
                    {
                        _selectedMonths = Frm._selectedMonths;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleSettings", "cmdMonths_Click()", ex.Message);
                }
            }
        }
        /// <summary>
        /// Both radio buttons share a group box, so checking one raises CheckedChanged on both, and
        /// each handler syncs only its own inputs.
        /// </summary>
        private void OptDay_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            UDMonthDay.Enabled = OptDay.Checked;
            label35.Enabled = OptDay.Checked;
        }
        private void OptThe_CheckedChanged(System.Object sender, System.EventArgs e)
        {
            cboWeek.Enabled = OptThe.Checked;
            cboday.Enabled = OptThe.Checked;
            label34.Enabled = OptThe.Checked;
        }
        private void UDMonthDay_KeyPress(System.Object sender, KeyPressEventArgs e)
        {
            if ((!char.IsNumber(e.KeyChar) & (Strings.Asc(e.KeyChar) != 8)))
            {
                e.Handled = true;
            }
            else
            {
                // The cap is 2 characters here, in line with the 31 maximum.
                if ((Strings.Len(UDMonthDay.Text) == 2) & char.IsNumber(e.KeyChar))
                    e.Handled = true;
            }
        }
        private void UDWeek_KeyPress(System.Object sender, KeyPressEventArgs e)
        {
            if ((!char.IsNumber(e.KeyChar) & (Strings.Asc(e.KeyChar) != 8)))
            {
                e.Handled = true;
            }
            else
            {
                // The cap is 4 characters, in line with the 9999 maximum.
                if ((Strings.Len(UDWeek.Text) == 4) & char.IsNumber(e.KeyChar))
                    e.Handled = true;
            }
        }
        private void UDMin_KeyPress(System.Object sender, KeyPressEventArgs e)
        {
            if ((!char.IsNumber(e.KeyChar) & (Strings.Asc(e.KeyChar) != 8)))
            {
                e.Handled = true;
            }
            else
            {
                // The cap is 3 characters, in line with the 999 maximum.
                if ((Strings.Len(UDMin.Text) == 3) & char.IsNumber(e.KeyChar))
                    e.Handled = true;
            }
        }

        private void btnSaveAs_Click(System.Object sender, System.EventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            // An existing file can be picked without an overwrite prompt. This handler only stores
            // the chosen path in the text box and writes no file.
            saveFileDialog.OverwritePrompt = false;
            saveFileDialog.Filter = "Csv file (*.csv)|*.csv|Excel file (*.xlsx)|*.xlsx|Web page (*.html)|*.html";
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                txtExportPath.Text = saveFileDialog.FileName;
        }
    }

}
