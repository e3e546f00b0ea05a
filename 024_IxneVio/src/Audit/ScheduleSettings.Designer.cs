namespace IxneVio.Audit
{
    partial class ScheduleSettings
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.Drawing.Font uiFont = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnlSchedule = new System.Windows.Forms.Panel();
            this.label9 = new System.Windows.Forms.Label();
            this.btnSaveAs = new System.Windows.Forms.Button();
            this.txtExportPath = new System.Windows.Forms.TextBox();
            this.grpScheduleSettings = new System.Windows.Forms.GroupBox();
            this.panel10 = new System.Windows.Forms.Panel();
            this.grpScheduleInfoIdle = new System.Windows.Forms.GroupBox();
            this.UDMin = new System.Windows.Forms.NumericUpDown();
            this.label29 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.grpScheduleInfoOnce = new System.Windows.Forms.GroupBox();
            this.label31 = new System.Windows.Forms.Label();
            this.DtpOnce = new System.Windows.Forms.DateTimePicker();
            this.grpScheduleInfoWeekly = new System.Windows.Forms.GroupBox();
            this.UDWeek = new System.Windows.Forms.NumericUpDown();
            this.chkTuesday = new System.Windows.Forms.CheckBox();
            this.chkWednessday = new System.Windows.Forms.CheckBox();
            this.chkThursday = new System.Windows.Forms.CheckBox();
            this.chkFriday = new System.Windows.Forms.CheckBox();
            this.chkSaturday = new System.Windows.Forms.CheckBox();
            this.chkSunday = new System.Windows.Forms.CheckBox();
            this.chkMonday = new System.Windows.Forms.CheckBox();
            this.label32 = new System.Windows.Forms.Label();
            this.label33 = new System.Windows.Forms.Label();
            this.grpScheduleInfoMonthly = new System.Windows.Forms.GroupBox();
            this.cmdMonths = new System.Windows.Forms.Button();
            this.OptDay = new System.Windows.Forms.RadioButton();
            this.OptThe = new System.Windows.Forms.RadioButton();
            this.cboWeek = new System.Windows.Forms.ComboBox();
            this.label34 = new System.Windows.Forms.Label();
            this.label35 = new System.Windows.Forms.Label();
            this.UDMonthDay = new System.Windows.Forms.NumericUpDown();
            this.cboday = new System.Windows.Forms.ComboBox();
            this.grpScheduleInfoDaily = new System.Windows.Forms.GroupBox();
            this.UdDay = new System.Windows.Forms.NumericUpDown();
            this.lblEvery = new System.Windows.Forms.Label();
            this.lblDays = new System.Windows.Forms.Label();
            this.dtpStartTime = new System.Windows.Forms.DateTimePicker();
            this.lblStartTime = new System.Windows.Forms.Label();
            this.drpScheduleType = new System.Windows.Forms.ComboBox();
            this.lblScheduleSettings = new System.Windows.Forms.Label();
            this.txtTaskName = new System.Windows.Forms.TextBox();
            this.lblTaskName = new System.Windows.Forms.Label();
            this.pnlSchedule.SuspendLayout();
            this.grpScheduleSettings.SuspendLayout();
            this.panel10.SuspendLayout();
            this.grpScheduleInfoIdle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UDMin)).BeginInit();
            this.grpScheduleInfoOnce.SuspendLayout();
            this.grpScheduleInfoWeekly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UDWeek)).BeginInit();
            this.grpScheduleInfoMonthly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UDMonthDay)).BeginInit();
            this.grpScheduleInfoDaily.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UdDay)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlSchedule
            // 
            this.pnlSchedule.BackColor = System.Drawing.Color.White;
            this.pnlSchedule.Controls.Add(this.label9);
            this.pnlSchedule.Controls.Add(this.btnSaveAs);
            this.pnlSchedule.Controls.Add(this.txtExportPath);
            this.pnlSchedule.Controls.Add(this.grpScheduleSettings);
            this.pnlSchedule.Controls.Add(this.txtTaskName);
            this.pnlSchedule.Controls.Add(this.lblTaskName);
            this.pnlSchedule.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSchedule.Font = uiFont;
            this.pnlSchedule.Location = new System.Drawing.Point(0, 0);
            this.pnlSchedule.Name = "pnlSchedule";
            this.pnlSchedule.Size = new System.Drawing.Size(478, 290);
            this.pnlSchedule.TabIndex = 0;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = uiFont;
            this.label9.Location = new System.Drawing.Point(14, 59);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(69, 13);
            this.label9.TabIndex = 41;
            this.label9.Text = "Export Path:";
            // 
            // btnSaveAs
            // 
            this.btnSaveAs.Location = new System.Drawing.Point(388, 56);
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Size = new System.Drawing.Size(76, 23);
            this.btnSaveAs.TabIndex = 43;
            this.btnSaveAs.Text = "Save As";
            this.btnSaveAs.UseVisualStyleBackColor = true;
            this.btnSaveAs.Click += new System.EventHandler(this.btnSaveAs_Click);
            // 
            // txtExportPath
            // 
            this.txtExportPath.Location = new System.Drawing.Point(98, 56);
            this.txtExportPath.Name = "txtExportPath";
            this.txtExportPath.Size = new System.Drawing.Size(281, 22);
            this.txtExportPath.TabIndex = 42;
            // 
            // grpScheduleSettings
            // 
            this.grpScheduleSettings.Controls.Add(this.panel10);
            this.grpScheduleSettings.Controls.Add(this.dtpStartTime);
            this.grpScheduleSettings.Controls.Add(this.lblStartTime);
            this.grpScheduleSettings.Controls.Add(this.drpScheduleType);
            this.grpScheduleSettings.Controls.Add(this.lblScheduleSettings);
            this.grpScheduleSettings.Font = uiFont;
            this.grpScheduleSettings.Location = new System.Drawing.Point(12, 97);
            this.grpScheduleSettings.Name = "grpScheduleSettings";
            this.grpScheduleSettings.Size = new System.Drawing.Size(453, 174);
            this.grpScheduleSettings.TabIndex = 40;
            this.grpScheduleSettings.TabStop = false;
            this.grpScheduleSettings.Text = "Schedule Settings:";
            // 
            // panel10
            // 
            this.panel10.Controls.Add(this.grpScheduleInfoIdle);
            this.panel10.Controls.Add(this.grpScheduleInfoOnce);
            this.panel10.Controls.Add(this.grpScheduleInfoWeekly);
            this.panel10.Controls.Add(this.grpScheduleInfoMonthly);
            this.panel10.Controls.Add(this.grpScheduleInfoDaily);
            this.panel10.Font = uiFont;
            this.panel10.Location = new System.Drawing.Point(13, 60);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(424, 100);
            this.panel10.TabIndex = 7;
            // 
            // grpScheduleInfoIdle
            // 
            this.grpScheduleInfoIdle.BackColor = System.Drawing.Color.White;
            this.grpScheduleInfoIdle.Controls.Add(this.UDMin);
            this.grpScheduleInfoIdle.Controls.Add(this.label29);
            this.grpScheduleInfoIdle.Controls.Add(this.label30);
            this.grpScheduleInfoIdle.Font = uiFont;
            this.grpScheduleInfoIdle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.grpScheduleInfoIdle.Location = new System.Drawing.Point(151, 5);
            this.grpScheduleInfoIdle.Name = "grpScheduleInfoIdle";
            this.grpScheduleInfoIdle.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.grpScheduleInfoIdle.Size = new System.Drawing.Size(24, 91);
            this.grpScheduleInfoIdle.TabIndex = 90;
            this.grpScheduleInfoIdle.TabStop = false;
            this.grpScheduleInfoIdle.Text = "Schedule When Idle";
            // 
            // UDMin
            // 
            this.UDMin.Font = uiFont;
            this.UDMin.Location = new System.Drawing.Point(208, 19);
            this.UDMin.Maximum = new decimal(new int[] { 999, 0, 0, 0 });
            this.UDMin.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.UDMin.Name = "UDMin";
            this.UDMin.Size = new System.Drawing.Size(47, 22);
            this.UDMin.TabIndex = 13;
            this.UDMin.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.UDMin.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.UDMin_KeyPress);
            // 
            // label29
            // 
            this.label29.AutoSize = true;
            this.label29.BackColor = System.Drawing.Color.Transparent;
            this.label29.Font = uiFont;
            this.label29.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label29.Location = new System.Drawing.Point(22, 20);
            this.label29.Name = "label29";
            this.label29.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label29.Size = new System.Drawing.Size(203, 13);
            this.label29.TabIndex = 12;
            this.label29.Text = "When the computer has been &idle for:";
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.BackColor = System.Drawing.Color.Transparent;
            this.label30.Font = uiFont;
            this.label30.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label30.Location = new System.Drawing.Point(272, 21);
            this.label30.Name = "label30";
            this.label30.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label30.Size = new System.Drawing.Size(54, 13);
            this.label30.TabIndex = 35;
            this.label30.Text = "minute(s)";
            // 
            // grpScheduleInfoOnce
            // 
            this.grpScheduleInfoOnce.BackColor = System.Drawing.Color.White;
            this.grpScheduleInfoOnce.Controls.Add(this.label31);
            this.grpScheduleInfoOnce.Controls.Add(this.DtpOnce);
            this.grpScheduleInfoOnce.Font = uiFont;
            this.grpScheduleInfoOnce.ForeColor = System.Drawing.SystemColors.ControlText;
            this.grpScheduleInfoOnce.Location = new System.Drawing.Point(121, 5);
            this.grpScheduleInfoOnce.Name = "grpScheduleInfoOnce";
            this.grpScheduleInfoOnce.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.grpScheduleInfoOnce.Size = new System.Drawing.Size(24, 91);
            this.grpScheduleInfoOnce.TabIndex = 89;
            this.grpScheduleInfoOnce.TabStop = false;
            this.grpScheduleInfoOnce.Text = "Schedule Once";
            // 
            // label31
            // 
            this.label31.AutoSize = true;
            this.label31.BackColor = System.Drawing.Color.Transparent;
            this.label31.Font = uiFont;
            this.label31.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label31.Location = new System.Drawing.Point(22, 20);
            this.label31.Name = "label31";
            this.label31.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label31.Size = new System.Drawing.Size(48, 13);
            this.label31.TabIndex = 12;
            this.label31.Text = "R&un on:";
            // 
            // DtpOnce
            // 
            this.DtpOnce.Font = uiFont;
            this.DtpOnce.Location = new System.Drawing.Point(72, 19);
            this.DtpOnce.Name = "DtpOnce";
            this.DtpOnce.Size = new System.Drawing.Size(224, 22);
            this.DtpOnce.TabIndex = 13;
            this.DtpOnce.Value = new System.DateTime(2006, 8, 31, 16, 48, 0, 234);
            // 
            // grpScheduleInfoWeekly
            // 
            this.grpScheduleInfoWeekly.BackColor = System.Drawing.Color.White;
            this.grpScheduleInfoWeekly.Controls.Add(this.UDWeek);
            this.grpScheduleInfoWeekly.Controls.Add(this.chkTuesday);
            this.grpScheduleInfoWeekly.Controls.Add(this.chkWednessday);
            this.grpScheduleInfoWeekly.Controls.Add(this.chkThursday);
            this.grpScheduleInfoWeekly.Controls.Add(this.chkFriday);
            this.grpScheduleInfoWeekly.Controls.Add(this.chkSaturday);
            this.grpScheduleInfoWeekly.Controls.Add(this.chkSunday);
            this.grpScheduleInfoWeekly.Controls.Add(this.chkMonday);
            this.grpScheduleInfoWeekly.Controls.Add(this.label32);
            this.grpScheduleInfoWeekly.Controls.Add(this.label33);
            this.grpScheduleInfoWeekly.Font = uiFont;
            this.grpScheduleInfoWeekly.ForeColor = System.Drawing.SystemColors.ControlText;
            this.grpScheduleInfoWeekly.Location = new System.Drawing.Point(79, 5);
            this.grpScheduleInfoWeekly.Name = "grpScheduleInfoWeekly";
            this.grpScheduleInfoWeekly.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.grpScheduleInfoWeekly.Size = new System.Drawing.Size(24, 91);
            this.grpScheduleInfoWeekly.TabIndex = 88;
            this.grpScheduleInfoWeekly.TabStop = false;
            this.grpScheduleInfoWeekly.Text = "Schedule Weekly";
            // 
            // UDWeek
            // 
            this.UDWeek.Font = uiFont;
            this.UDWeek.Location = new System.Drawing.Point(62, 19);
            this.UDWeek.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.UDWeek.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.UDWeek.Name = "UDWeek";
            this.UDWeek.Size = new System.Drawing.Size(53, 22);
            this.UDWeek.TabIndex = 13;
            this.UDWeek.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.UDWeek.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.UDWeek_KeyPress);
            // 
            // chkTuesday
            // 
            this.chkTuesday.BackColor = System.Drawing.Color.Transparent;
            this.chkTuesday.Font = uiFont;
            this.chkTuesday.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkTuesday.Location = new System.Drawing.Point(189, 40);
            this.chkTuesday.Name = "chkTuesday";
            this.chkTuesday.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkTuesday.Size = new System.Drawing.Size(51, 16);
            this.chkTuesday.TabIndex = 15;
            this.chkTuesday.Text = "Tue";
            this.chkTuesday.UseVisualStyleBackColor = false;
            // 
            // chkWednessday
            // 
            this.chkWednessday.BackColor = System.Drawing.Color.Transparent;
            this.chkWednessday.Font = uiFont;
            this.chkWednessday.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkWednessday.Location = new System.Drawing.Point(189, 58);
            this.chkWednessday.Name = "chkWednessday";
            this.chkWednessday.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkWednessday.Size = new System.Drawing.Size(51, 15);
            this.chkWednessday.TabIndex = 16;
            this.chkWednessday.Text = "Wed";
            this.chkWednessday.UseVisualStyleBackColor = false;
            // 
            // chkThursday
            // 
            this.chkThursday.BackColor = System.Drawing.Color.Transparent;
            this.chkThursday.Font = uiFont;
            this.chkThursday.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkThursday.Location = new System.Drawing.Point(253, 22);
            this.chkThursday.Name = "chkThursday";
            this.chkThursday.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkThursday.Size = new System.Drawing.Size(51, 16);
            this.chkThursday.TabIndex = 17;
            this.chkThursday.Text = "Thu";
            this.chkThursday.UseVisualStyleBackColor = false;
            // 
            // chkFriday
            // 
            this.chkFriday.BackColor = System.Drawing.Color.Transparent;
            this.chkFriday.Font = uiFont;
            this.chkFriday.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkFriday.Location = new System.Drawing.Point(253, 40);
            this.chkFriday.Name = "chkFriday";
            this.chkFriday.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkFriday.Size = new System.Drawing.Size(51, 16);
            this.chkFriday.TabIndex = 18;
            this.chkFriday.Text = "Fri";
            this.chkFriday.UseVisualStyleBackColor = false;
            // 
            // chkSaturday
            // 
            this.chkSaturday.BackColor = System.Drawing.Color.Transparent;
            this.chkSaturday.Font = uiFont;
            this.chkSaturday.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkSaturday.Location = new System.Drawing.Point(253, 58);
            this.chkSaturday.Name = "chkSaturday";
            this.chkSaturday.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkSaturday.Size = new System.Drawing.Size(51, 15);
            this.chkSaturday.TabIndex = 19;
            this.chkSaturday.Text = "Sat";
            this.chkSaturday.UseVisualStyleBackColor = false;
            // 
            // chkSunday
            // 
            this.chkSunday.BackColor = System.Drawing.Color.Transparent;
            this.chkSunday.Font = uiFont;
            this.chkSunday.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkSunday.Location = new System.Drawing.Point(317, 23);
            this.chkSunday.Name = "chkSunday";
            this.chkSunday.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkSunday.Size = new System.Drawing.Size(51, 16);
            this.chkSunday.TabIndex = 20;
            this.chkSunday.Text = "Sun";
            this.chkSunday.UseVisualStyleBackColor = false;
            // 
            // chkMonday
            // 
            this.chkMonday.BackColor = System.Drawing.Color.Transparent;
            this.chkMonday.Checked = true;
            this.chkMonday.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkMonday.Font = uiFont;
            this.chkMonday.ForeColor = System.Drawing.SystemColors.ControlText;
            this.chkMonday.Location = new System.Drawing.Point(189, 22);
            this.chkMonday.Name = "chkMonday";
            this.chkMonday.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkMonday.Size = new System.Drawing.Size(51, 16);
            this.chkMonday.TabIndex = 14;
            this.chkMonday.Text = "Mon";
            this.chkMonday.UseVisualStyleBackColor = false;
            // 
            // label32
            // 
            this.label32.AutoSize = true;
            this.label32.BackColor = System.Drawing.Color.Transparent;
            this.label32.Font = uiFont;
            this.label32.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label32.Location = new System.Drawing.Point(117, 21);
            this.label32.Name = "label32";
            this.label32.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label32.Size = new System.Drawing.Size(68, 13);
            this.label32.TabIndex = 48;
            this.label32.Text = "week(s) on: ";
            // 
            // label33
            // 
            this.label33.AutoSize = true;
            this.label33.BackColor = System.Drawing.Color.Transparent;
            this.label33.Font = uiFont;
            this.label33.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label33.Location = new System.Drawing.Point(22, 20);
            this.label33.Name = "label33";
            this.label33.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label33.Size = new System.Drawing.Size(33, 13);
            this.label33.TabIndex = 12;
            this.label33.Text = "Ever&y";
            // 
            // grpScheduleInfoMonthly
            // 
            this.grpScheduleInfoMonthly.BackColor = System.Drawing.Color.White;
            this.grpScheduleInfoMonthly.Controls.Add(this.cmdMonths);
            this.grpScheduleInfoMonthly.Controls.Add(this.OptDay);
            this.grpScheduleInfoMonthly.Controls.Add(this.OptThe);
            this.grpScheduleInfoMonthly.Controls.Add(this.cboWeek);
            this.grpScheduleInfoMonthly.Controls.Add(this.label34);
            this.grpScheduleInfoMonthly.Controls.Add(this.label35);
            this.grpScheduleInfoMonthly.Controls.Add(this.UDMonthDay);
            this.grpScheduleInfoMonthly.Controls.Add(this.cboday);
            this.grpScheduleInfoMonthly.Font = uiFont;
            this.grpScheduleInfoMonthly.ForeColor = System.Drawing.SystemColors.ControlText;
            this.grpScheduleInfoMonthly.Location = new System.Drawing.Point(49, 6);
            this.grpScheduleInfoMonthly.Name = "grpScheduleInfoMonthly";
            this.grpScheduleInfoMonthly.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.grpScheduleInfoMonthly.Size = new System.Drawing.Size(24, 91);
            this.grpScheduleInfoMonthly.TabIndex = 87;
            this.grpScheduleInfoMonthly.TabStop = false;
            this.grpScheduleInfoMonthly.Text = "Schedule Monthly";
            // 
            // cmdMonths
            // 
            this.cmdMonths.BackColor = System.Drawing.SystemColors.Control;
            this.cmdMonths.Font = uiFont;
            this.cmdMonths.ForeColor = System.Drawing.SystemColors.ControlText;
            this.cmdMonths.Location = new System.Drawing.Point(286, 63);
            this.cmdMonths.Name = "cmdMonths";
            this.cmdMonths.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cmdMonths.Size = new System.Drawing.Size(104, 22);
            this.cmdMonths.TabIndex = 17;
            this.cmdMonths.Text = "Select &Months...";
            this.cmdMonths.UseVisualStyleBackColor = false;
            this.cmdMonths.Click += new System.EventHandler(this.cmdMonths_Click);
            // 
            // OptDay
            // 
            this.OptDay.BackColor = System.Drawing.Color.Transparent;
            this.OptDay.Checked = true;
            this.OptDay.Font = uiFont;
            this.OptDay.ForeColor = System.Drawing.SystemColors.ControlText;
            this.OptDay.Location = new System.Drawing.Point(24, 20);
            this.OptDay.Name = "OptDay";
            this.OptDay.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.OptDay.Size = new System.Drawing.Size(45, 18);
            this.OptDay.TabIndex = 12;
            this.OptDay.TabStop = true;
            this.OptDay.Text = "Da&y";
            this.OptDay.UseVisualStyleBackColor = false;
            this.OptDay.CheckedChanged += new System.EventHandler(this.OptDay_CheckedChanged);
            // 
            // OptThe
            // 
            this.OptThe.BackColor = System.Drawing.Color.Transparent;
            this.OptThe.Font = uiFont;
            this.OptThe.ForeColor = System.Drawing.SystemColors.ControlText;
            this.OptThe.Location = new System.Drawing.Point(24, 42);
            this.OptThe.Name = "OptThe";
            this.OptThe.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.OptThe.Size = new System.Drawing.Size(45, 17);
            this.OptThe.TabIndex = 14;
            this.OptThe.Text = "Th&e";
            this.OptThe.UseVisualStyleBackColor = false;
            this.OptThe.CheckedChanged += new System.EventHandler(this.OptThe_CheckedChanged);
            // 
            // cboWeek
            // 
            this.cboWeek.BackColor = System.Drawing.SystemColors.Window;
            this.cboWeek.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboWeek.Enabled = false;
            this.cboWeek.Font = uiFont;
            this.cboWeek.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboWeek.ItemHeight = 13;
            this.cboWeek.Items.AddRange(new object[] {
            "first",
            "second",
            "third",
            "fourth",
            "last"});
            this.cboWeek.Location = new System.Drawing.Point(72, 42);
            this.cboWeek.Name = "cboWeek";
            this.cboWeek.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboWeek.Size = new System.Drawing.Size(77, 21);
            this.cboWeek.TabIndex = 12;
            // 
            // label34
            // 
            this.label34.AutoSize = true;
            this.label34.BackColor = System.Drawing.Color.Transparent;
            this.label34.Enabled = false;
            this.label34.Font = uiFont;
            this.label34.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label34.Location = new System.Drawing.Point(296, 45);
            this.label34.Name = "label34";
            this.label34.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label34.Size = new System.Drawing.Size(86, 13);
            this.label34.TabIndex = 44;
            this.label34.Text = "of the month(s)";
            // 
            // label35
            // 
            this.label35.AutoSize = true;
            this.label35.BackColor = System.Drawing.Color.Transparent;
            this.label35.Font = uiFont;
            this.label35.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label35.Location = new System.Drawing.Point(120, 23);
            this.label35.Name = "label35";
            this.label35.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.label35.Size = new System.Drawing.Size(86, 13);
            this.label35.TabIndex = 40;
            this.label35.Text = "of the month(s)";
            // 
            // UDMonthDay
            // 
            this.UDMonthDay.Font = uiFont;
            this.UDMonthDay.Location = new System.Drawing.Point(72, 20);
            this.UDMonthDay.Maximum = new decimal(new int[] { 31, 0, 0, 0 });
            this.UDMonthDay.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.UDMonthDay.Name = "UDMonthDay";
            this.UDMonthDay.Size = new System.Drawing.Size(40, 22);
            this.UDMonthDay.TabIndex = 13;
            this.UDMonthDay.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.UDMonthDay.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.UDMonthDay_KeyPress);
            // 
            // cboday
            // 
            this.cboday.BackColor = System.Drawing.SystemColors.Window;
            this.cboday.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboday.Enabled = false;
            this.cboday.Font = uiFont;
            this.cboday.ForeColor = System.Drawing.SystemColors.WindowText;
            this.cboday.ItemHeight = 13;
            this.cboday.Items.AddRange(new object[] {
            "Monday",
            "Tuesday",
            "Wednesday",
            "Thursday",
            "Friday",
            "Saturday",
            "Sunday"});
            this.cboday.Location = new System.Drawing.Point(152, 42);
            this.cboday.Name = "cboday";
            this.cboday.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboday.Size = new System.Drawing.Size(133, 21);
            this.cboday.TabIndex = 13;
            // 
            // grpScheduleInfoDaily
            // 
            this.grpScheduleInfoDaily.BackColor = System.Drawing.Color.White;
            this.grpScheduleInfoDaily.Controls.Add(this.UdDay);
            this.grpScheduleInfoDaily.Controls.Add(this.lblEvery);
            this.grpScheduleInfoDaily.Controls.Add(this.lblDays);
            this.grpScheduleInfoDaily.Font = uiFont;
            this.grpScheduleInfoDaily.ForeColor = System.Drawing.SystemColors.ControlText;
            this.grpScheduleInfoDaily.Location = new System.Drawing.Point(12, 5);
            this.grpScheduleInfoDaily.Name = "grpScheduleInfoDaily";
            this.grpScheduleInfoDaily.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.grpScheduleInfoDaily.Size = new System.Drawing.Size(20, 91);
            this.grpScheduleInfoDaily.TabIndex = 86;
            this.grpScheduleInfoDaily.TabStop = false;
            this.grpScheduleInfoDaily.Text = "Schedule Daily";
            // 
            // UdDay
            // 
            this.UdDay.Font = uiFont;
            this.UdDay.Location = new System.Drawing.Point(64, 19);
            this.UdDay.Maximum = new decimal(new int[] { 9999, 0, 0, 0 });
            this.UdDay.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.UdDay.Name = "UdDay";
            this.UdDay.Size = new System.Drawing.Size(54, 22);
            this.UdDay.TabIndex = 13;
            this.UdDay.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.UdDay.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.UdDay_KeyPress);
            // 
            // lblEvery
            // 
            this.lblEvery.AutoSize = true;
            this.lblEvery.BackColor = System.Drawing.Color.Transparent;
            this.lblEvery.Font = uiFont;
            this.lblEvery.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblEvery.Location = new System.Drawing.Point(22, 20);
            this.lblEvery.Name = "lblEvery";
            this.lblEvery.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblEvery.Size = new System.Drawing.Size(33, 13);
            this.lblEvery.TabIndex = 12;
            this.lblEvery.Text = "Ever&y";
            // 
            // lblDays
            // 
            this.lblDays.AutoSize = true;
            this.lblDays.BackColor = System.Drawing.Color.Transparent;
            this.lblDays.Font = uiFont;
            this.lblDays.ForeColor = System.Drawing.SystemColors.ControlText;
            this.lblDays.Location = new System.Drawing.Point(124, 22);
            this.lblDays.Name = "lblDays";
            this.lblDays.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblDays.Size = new System.Drawing.Size(36, 13);
            this.lblDays.TabIndex = 32;
            this.lblDays.Text = "day(s)";
            // 
            // dtpStartTime
            // 
            this.dtpStartTime.CustomFormat = "hh:mm tt";
            this.dtpStartTime.Font = uiFont;
            this.dtpStartTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpStartTime.Location = new System.Drawing.Point(287, 24);
            this.dtpStartTime.Name = "dtpStartTime";
            this.dtpStartTime.ShowUpDown = true;
            this.dtpStartTime.Size = new System.Drawing.Size(121, 22);
            this.dtpStartTime.TabIndex = 11;
            this.dtpStartTime.Value = new System.DateTime(2014, 3, 1, 12, 49, 58, 0);
            // 
            // lblStartTime
            // 
            this.lblStartTime.AutoSize = true;
            this.lblStartTime.Font = uiFont;
            this.lblStartTime.Location = new System.Drawing.Point(223, 27);
            this.lblStartTime.Name = "lblStartTime";
            this.lblStartTime.Size = new System.Drawing.Size(60, 13);
            this.lblStartTime.TabIndex = 10;
            this.lblStartTime.Text = "Start &Time:";
            // 
            // drpScheduleType
            // 
            this.drpScheduleType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpScheduleType.Font = uiFont;
            this.drpScheduleType.FormattingEnabled = true;
            this.drpScheduleType.Items.AddRange(new object[] {
            "Daily",
            "Weekly",
            "Monthly",
            "Once",
            "At System startup",
            "At Logon",
            "When idle"});
            this.drpScheduleType.Location = new System.Drawing.Point(92, 24);
            this.drpScheduleType.Name = "drpScheduleType";
            this.drpScheduleType.Size = new System.Drawing.Size(121, 21);
            this.drpScheduleType.TabIndex = 9;
            this.drpScheduleType.SelectedIndexChanged += new System.EventHandler(this.drpScheduleType_SelectedIndexChanged);
            // 
            // lblScheduleSettings
            // 
            this.lblScheduleSettings.AutoSize = true;
            this.lblScheduleSettings.Font = uiFont;
            this.lblScheduleSettings.Location = new System.Drawing.Point(31, 27);
            this.lblScheduleSettings.Name = "lblScheduleSettings";
            this.lblScheduleSettings.Size = new System.Drawing.Size(57, 13);
            this.lblScheduleSettings.TabIndex = 8;
            this.lblScheduleSettings.Text = "Sc&hedule:";
            // 
            // txtTaskName
            // 
            this.txtTaskName.Font = uiFont;
            this.txtTaskName.Location = new System.Drawing.Point(98, 17);
            this.txtTaskName.MaxLength = 50;
            this.txtTaskName.Name = "txtTaskName";
            this.txtTaskName.Size = new System.Drawing.Size(366, 22);
            this.txtTaskName.TabIndex = 38;
            // 
            // lblTaskName
            // 
            this.lblTaskName.AutoSize = true;
            this.lblTaskName.Font = uiFont;
            this.lblTaskName.Location = new System.Drawing.Point(14, 20);
            this.lblTaskName.Name = "lblTaskName";
            this.lblTaskName.Size = new System.Drawing.Size(63, 13);
            this.lblTaskName.TabIndex = 39;
            this.lblTaskName.Text = "Task Name:";
            // 
            // ScheduleSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(478, 290);
            this.ControlBox = false;
            this.Controls.Add(this.pnlSchedule);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ScheduleSettings";
            this.Text = "ScheduleSettings";
            this.Load += new System.EventHandler(this.ScheduleSettings_Load);
            this.pnlSchedule.ResumeLayout(false);
            this.pnlSchedule.PerformLayout();
            this.grpScheduleSettings.ResumeLayout(false);
            this.grpScheduleSettings.PerformLayout();
            this.panel10.ResumeLayout(false);
            this.grpScheduleInfoIdle.ResumeLayout(false);
            this.grpScheduleInfoIdle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UDMin)).EndInit();
            this.grpScheduleInfoOnce.ResumeLayout(false);
            this.grpScheduleInfoOnce.PerformLayout();
            this.grpScheduleInfoWeekly.ResumeLayout(false);
            this.grpScheduleInfoWeekly.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UDWeek)).EndInit();
            this.grpScheduleInfoMonthly.ResumeLayout(false);
            this.grpScheduleInfoMonthly.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UDMonthDay)).EndInit();
            this.grpScheduleInfoDaily.ResumeLayout(false);
            this.grpScheduleInfoDaily.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.UdDay)).EndInit();
            this.ResumeLayout(false);
        }

        public System.Windows.Forms.Panel pnlSchedule;
        public System.Windows.Forms.GroupBox grpScheduleSettings;
        public System.Windows.Forms.Panel panel10;
        public System.Windows.Forms.GroupBox grpScheduleInfoIdle;
        public System.Windows.Forms.NumericUpDown UDMin;
        public System.Windows.Forms.Label label29;
        public System.Windows.Forms.Label label30;
        public System.Windows.Forms.GroupBox grpScheduleInfoOnce;
        public System.Windows.Forms.Label label31;
        public System.Windows.Forms.DateTimePicker DtpOnce;
        public System.Windows.Forms.GroupBox grpScheduleInfoWeekly;
        public System.Windows.Forms.NumericUpDown UDWeek;
        public System.Windows.Forms.CheckBox chkTuesday;
        public System.Windows.Forms.CheckBox chkWednessday;
        public System.Windows.Forms.CheckBox chkThursday;
        public System.Windows.Forms.CheckBox chkFriday;
        public System.Windows.Forms.CheckBox chkSaturday;
        public System.Windows.Forms.CheckBox chkSunday;
        public System.Windows.Forms.CheckBox chkMonday;
        public System.Windows.Forms.Label label32;
        public System.Windows.Forms.Label label33;
        public System.Windows.Forms.GroupBox grpScheduleInfoMonthly;
        public System.Windows.Forms.Button cmdMonths;
        public System.Windows.Forms.RadioButton OptDay;
        public System.Windows.Forms.RadioButton OptThe;
        public System.Windows.Forms.ComboBox cboWeek;
        public System.Windows.Forms.Label label34;
        public System.Windows.Forms.Label label35;
        public System.Windows.Forms.NumericUpDown UDMonthDay;
        public System.Windows.Forms.ComboBox cboday;
        public System.Windows.Forms.GroupBox grpScheduleInfoDaily;
        public System.Windows.Forms.NumericUpDown UdDay;
        public System.Windows.Forms.Label lblEvery;
        public System.Windows.Forms.Label lblDays;
        public System.Windows.Forms.DateTimePicker dtpStartTime;
        public System.Windows.Forms.Label lblStartTime;
        public System.Windows.Forms.ComboBox drpScheduleType;
        public System.Windows.Forms.Label lblScheduleSettings;
        public System.Windows.Forms.TextBox txtTaskName;
        public System.Windows.Forms.Label lblTaskName;
        public System.Windows.Forms.Label label9;
        public System.Windows.Forms.Button btnSaveAs;
        public System.Windows.Forms.TextBox txtExportPath;
    }
}
