using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxneVio
{
    public partial class ExchgScheduler : System.Windows.Forms.Form
    {
        /// <summary>
        /// The rest of the wizard's view: the size and subject filters of the analytics page, the
        /// delivery page (export and e-mail), the task and schedule page, the form itself and its
        /// background workers.
        /// </summary>
        private void InitializeComponentPart4()
        {
            Font tahoma = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));

            // mail item size
            this.cboItemSizeCriteria.Font = tahoma;
            this.cboItemSizeCriteria.Items.AddRange(new object[] {
            "equals (approximately)",
            "between",
            "less than",
            "less than or equal to",
            "greater than",
            "greater than or equal to"});
            Place(null, this.cboItemSizeCriteria, 70, 4, 140, 21, null);
            Place(null, this.lblSize, 3, 7, 60, 13, "Size");
            Place(null, this.rbtnwithoutsizerange, 13, 18, 400, 17, "Show item count without size range");
            Place(null, this.rbtnspecifiedsizerange, 13, 40, 400, 17, "Show item count with specified size range");
            Place(null, this.rbtnsizedistribution, 13, 91, 400, 17, "Show item count with distribution sub-range size");

            // subject keywords
            this.grpSubjectCriteria.Location = new Point(13, 120);
            this.grpSubjectCriteria.Size = new Size(634, 55);
            this.grpSubjectCriteria.Text = "Subject";
            this.CboSubjectCriteria.DropDownStyle = ComboBoxStyle.DropDownList;
            this.CboSubjectCriteria.Items.AddRange(new object[] {
            "All of these words",
            "Any of these words",
            "The Exact Phrase",
            "None of these words"});
            Place(this.grpSubjectCriteria, this.label8, 10, 24, 90, 13, "Subject contains");
            Place(this.grpSubjectCriteria, this.CboSubjectCriteria, 110, 20, 160, 21, null);
            Place(this.grpSubjectCriteria, this.txtSubjectCriteria, 280, 20, 340, 21, null);

            // delivery: export and e-mail
            this.tabPage6.Text = "Delivery";
            this.tabPage6.Controls.Add(this.tabDeliveryOptions);
            this.tabDeliveryOptions.Dock = DockStyle.Fill;
            this.tabDeliveryOptions.Controls.Add(this.tabExport);
            this.tabDeliveryOptions.Controls.Add(this.tabEmail);
            this.tabExport.Text = "Export";
            this.tabEmail.Text = "E-mail";
            this.tabExport.Controls.Add(this.panel8);
            this.panel8.Dock = DockStyle.Fill;
            Place(this.panel8, this.chkExport, 10, 10, 300, 17, "Export the report");
            this.chkExport.CheckedChanged += new EventHandler(this.chkExport_CheckedChanged);
            Place(this.panel8, this.label9, 10, 40, 80, 13, "Export path");
            Place(this.panel8, this.txtExportPath, 100, 37, 420, 21, null);
            Place(this.panel8, this.btnSaveAs, 530, 36, 75, 23, "Browse...");
            this.btnSaveAs.Click += new EventHandler(this.btnSaveAs_Click);
            Place(this.panel8, this.label5, 10, 72, 300, 13, "When the export file already exists:");
            Place(this.panel8, this.rdbExportOverwrite, 30, 92, 200, 17, "Overwrite it");
            Place(this.panel8, this.rdbExportRename, 30, 114, 200, 17, "Save under a new name");
            Place(this.panel8, this.label6, 10, 140, 500, 13, "The report is exported each time the task runs.");
            this.rdbExportOverwrite.Checked = true;

            Place(this.tabEmail, this.chkEmail, 10, 10, 300, 17, "E-mail the report");
            Place(this.tabEmail, this.pnlEmailreport, 10, 32, 640, 56, null);
            Place(this.pnlEmailreport, this.rbtnSendEmailtoOwner, 0, 4, 250, 17, "E-mail each owner the report");
            Place(this.pnlEmailreport, this.btnViewOwners, 260, 1, 90, 23, "View owners");
            Place(this.pnlEmailreport, this.panelOwnerExport, 0, 26, 640, 28, null);
            Place(this.panelOwnerExport, this.label18, 20, 6, 110, 13, "Attachment format");
            this.cmbownerAttachment.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbownerAttachment.Items.AddRange(new object[] { ".html", ".csv", ".xlsx" });
            Place(this.panelOwnerExport, this.cmbownerAttachment, 140, 3, 80, 21, null);
            Place(this.panelOwnerExport, this.chkownerCompress, 240, 5, 200, 17, "Compress (zip)");
            Place(this.tabEmail, this.rbtnManualEmail, 10, 92, 300, 17, "E-mail the report to");
            Place(this.tabEmail, this.pnlEmail, 10, 112, 640, 240, null);
            Place(this.pnlEmail, this.label22, 20, 6, 90, 13, "SMTP server");
            Place(this.pnlEmail, this.txtSmtp, 120, 3, 300, 21, null);
            Place(this.pnlEmail, this.label23, 20, 33, 90, 13, "From");
            Place(this.pnlEmail, this.txtFrom, 120, 30, 300, 21, null);
            Place(this.pnlEmail, this.label24, 20, 60, 90, 13, "To");
            Place(this.pnlEmail, this.txtTo, 120, 57, 500, 21, null);
            Place(this.pnlEmail, this.label25, 20, 87, 90, 13, "Subject");
            Place(this.pnlEmail, this.txtSubject, 120, 84, 500, 21, null);
            Place(this.pnlEmail, this.label26, 20, 114, 110, 13, "Attachment format");
            this.cmbAttachmentFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbAttachmentFormat.Items.AddRange(new object[] { ".html", ".csv", ".xlsx" });
            Place(this.pnlEmail, this.cmbAttachmentFormat, 140, 111, 80, 21, null);
            Place(this.pnlEmail, this.chkCompress, 240, 113, 200, 17, "Compress (zip)");
            Place(this.pnlEmail, this.label27, 20, 141, 90, 13, "Body");
            this.txtBodyCOntent.Multiline = true;
            Place(this.pnlEmail, this.txtBodyCOntent, 120, 138, 500, 90, null);

            // task name and schedule
            this.tabPage7.Text = "Task";
            Place(this.tabPage7, this.lblTaskName, 10, 12, 90, 13, "Task name");
            Place(this.tabPage7, this.txtTaskName, 110, 9, 300, 21, null);
            Place(this.tabPage7, this.label28, 10, 39, 90, 13, "Description");
            Place(this.tabPage7, this.txtDescription, 110, 36, 500, 21, null);
            Place(this.tabPage7, this.grpScheduleSettings, 10, 66, 650, 330, "Schedule");
            this.grpScheduleSettings.Controls.Add(this.panel10);
            this.panel10.Dock = DockStyle.Fill;
            Place(this.panel10, this.lblScheduleSettings, 10, 10, 90, 13, "Run the task");
            this.drpScheduleType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.drpScheduleType.Items.AddRange(new object[] {
            "Daily",
            "Weekly",
            "Monthly",
            "Once",
            "At System startup",
            "At Logon",
            "When idle"});
            Place(this.panel10, this.drpScheduleType, 110, 7, 160, 21, null);
            this.drpScheduleType.SelectedIndexChanged += new EventHandler(this.drpScheduleType_SelectedIndexChanged);
            Place(this.panel10, this.lblStartTime, 290, 10, 70, 13, "Start time");
            this.dtpStartTime.Format = DateTimePickerFormat.Time;
            this.dtpStartTime.ShowUpDown = true;
            Place(this.panel10, this.dtpStartTime, 370, 7, 110, 21, null);

            Place(this.panel10, this.grpScheduleInfoDaily, 10, 40, 620, 250, "Daily");
            Place(this.grpScheduleInfoDaily, this.lblEvery, 10, 28, 40, 13, "Every");
            Spin(this.UdDay, 1, 9999);
            Place(this.grpScheduleInfoDaily, this.UdDay, 60, 25, 60, 21, null);
            this.UdDay.KeyPress += new KeyPressEventHandler(this.UdDay_KeyPress);
            Place(this.grpScheduleInfoDaily, this.lblDays, 130, 28, 60, 13, "day(s)");

            Place(this.panel10, this.grpScheduleInfoWeekly, 10, 40, 620, 250, "Weekly");
            Place(this.grpScheduleInfoWeekly, this.label32, 10, 28, 40, 13, "Every");
            Spin(this.UDWeek, 1, 9999);
            Place(this.grpScheduleInfoWeekly, this.UDWeek, 60, 25, 60, 21, null);
            this.UDWeek.KeyPress += new KeyPressEventHandler(this.UDWeek_KeyPress);
            Place(this.grpScheduleInfoWeekly, this.label33, 130, 28, 80, 13, "week(s) on");
            Place(this.grpScheduleInfoWeekly, this.chkMonday, 10, 60, 90, 17, "Monday");
            Place(this.grpScheduleInfoWeekly, this.chkTuesday, 110, 60, 90, 17, "Tuesday");
            Place(this.grpScheduleInfoWeekly, this.chkWednessday, 210, 60, 90, 17, "Wednesday");
            Place(this.grpScheduleInfoWeekly, this.chkThursday, 310, 60, 90, 17, "Thursday");
            Place(this.grpScheduleInfoWeekly, this.chkFriday, 10, 85, 90, 17, "Friday");
            Place(this.grpScheduleInfoWeekly, this.chkSaturday, 110, 85, 90, 17, "Saturday");
            Place(this.grpScheduleInfoWeekly, this.chkSunday, 210, 85, 90, 17, "Sunday");

            Place(this.panel10, this.grpScheduleInfoMonthly, 10, 40, 620, 250, "Monthly");
            Place(this.grpScheduleInfoMonthly, this.OptDay, 10, 28, 60, 17, "Day");
            this.OptDay.CheckedChanged += new EventHandler(this.OptDay_CheckedChanged);
            Spin(this.UDMonthDay, 1, 31);
            Place(this.grpScheduleInfoMonthly, this.UDMonthDay, 80, 25, 50, 21, null);
            this.UDMonthDay.KeyPress += new KeyPressEventHandler(this.UDMonthDay_KeyPress);
            Place(this.grpScheduleInfoMonthly, this.label35, 140, 28, 120, 13, "of the month");
            Place(this.grpScheduleInfoMonthly, this.OptThe, 10, 58, 60, 17, "The");
            this.OptThe.CheckedChanged += new EventHandler(this.OptThe_CheckedChanged);
            this.cboWeek.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboWeek.Items.AddRange(new object[] { "First", "Second", "Third", "Fourth", "Last" });
            Place(this.grpScheduleInfoMonthly, this.cboWeek, 80, 55, 90, 21, null);
            this.cboday.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboday.Items.AddRange(new object[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" });
            Place(this.grpScheduleInfoMonthly, this.cboday, 180, 55, 100, 21, null);
            Place(this.grpScheduleInfoMonthly, this.label34, 290, 58, 120, 13, "of the month");
            Place(this.grpScheduleInfoMonthly, this.cmdMonths, 10, 90, 100, 23, "Months...");
            this.cmdMonths.Click += new EventHandler(this.cmdMonths_Click);
            this.OptDay.Checked = true;
            this.cboWeek.SelectedIndex = 0;
            this.cboday.SelectedIndex = 0;
            this.cboWeek.Enabled = false;
            this.cboday.Enabled = false;
            this.label34.Enabled = false;

            Place(this.panel10, this.grpScheduleInfoOnce, 10, 40, 620, 250, "Once");
            Place(this.grpScheduleInfoOnce, this.label31, 10, 28, 50, 13, "Run on");
            Place(this.grpScheduleInfoOnce, this.DtpOnce, 70, 25, 200, 21, null);

            Place(this.panel10, this.grpScheduleInfoIdle, 10, 40, 620, 250, "When idle");
            Place(this.grpScheduleInfoIdle, this.label29, 10, 28, 150, 13, "When the computer is idle for");
            Spin(this.UDMin, 1, 999);
            Place(this.grpScheduleInfoIdle, this.UDMin, 170, 25, 60, 21, null);
            this.UDMin.KeyPress += new KeyPressEventHandler(this.UDMin_KeyPress);
            Place(this.grpScheduleInfoIdle, this.label30, 240, 28, 60, 13, "minutes");

            this.grpScheduleInfoWeekly.Visible = false;
            this.grpScheduleInfoMonthly.Visible = false;
            this.grpScheduleInfoOnce.Visible = false;
            this.grpScheduleInfoIdle.Visible = false;

            // the background work of the recipients page
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker2.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker2_DoWork);
            this.backgroundWorker2.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker2_RunWorkerCompleted);

            // the form
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(692, 550);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Font = tahoma;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExchgScheduler";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Exchange Report Task";
            this.Load += new EventHandler(this.ExchgScheduler_Load);
            this.ResumeLayout(false);
        }

        /// <summary>Places a control of the view: its parent (when given), bounds and text (ManagerScheduler's view too).</summary>
        internal static void Place(Control parent, Control control, int x, int y, int width, int height, string text)
        {
            control.Location = new Point(x, y);
            control.Size = new Size(width, height);
            if (text != null)
                control.Text = text;
            if (parent != null)
                parent.Controls.Add(control);
        }

        internal static void Spin(NumericUpDown box, int minimum, int maximum)
        {
            box.Minimum = minimum;
            box.Maximum = maximum;
            box.Value = minimum;
        }
    }
}
