namespace IxneVio.Audit
{
    // The wizard's view:
    // the controls that the code names, on the seven pages that btnNext_Click numbers, with their
    // handlers. The schedule controls are laid out as in ScheduleSettings.
    partial class AuditScheduler
    {
        private static System.Windows.Forms.TreeNode Group(string tag, string text, params System.Windows.Forms.TreeNode[] reports)
        {
            System.Windows.Forms.TreeNode node = new System.Windows.Forms.TreeNode(text, reports);
            node.Tag = tag;
            return node;
        }

        private static System.Windows.Forms.TreeNode Report(string name, string text)
        {
            System.Windows.Forms.TreeNode node = new System.Windows.Forms.TreeNode(text);
            node.Name = name;
            return node;
        }

        private static T Put<T>(System.Windows.Forms.Control parent, T control, int x, int y, int width, int height, string text = null) where T : System.Windows.Forms.Control
        {
            control.Location = new System.Drawing.Point(x, y);
            control.Size = new System.Drawing.Size(width, height);
            if (text != null)
            {
                control.Text = text;
            }
            parent.Controls.Add(control);
            return control;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.errorProv = new System.Windows.Forms.ErrorProvider(this.components);

            System.Drawing.Font uiFont = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
            // 
            // 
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

            string[] dateRanges = { "Today", "Yesterday", "In the last 7 days", "This week", "Last week", "This month", "Last month", "On", "Between" };

            // Banner and buttons.
            this.panel1 = Put(this, new System.Windows.Forms.Panel(), 0, 0, 600, 60);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.BackColor = System.Drawing.Color.White;
            this.pictureBox1 = Put(this.panel1, new System.Windows.Forms.PictureBox(), 540, 6, 48, 48);
            this.lblReportTitle = Put(this.panel1, new System.Windows.Forms.Label(), 12, 8, 500, 18);
            this.lblReportTitle.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold);
            this.lblReportDesc = Put(this.panel1, new System.Windows.Forms.Label(), 24, 30, 500, 26);
            this.panel2 = Put(this, new System.Windows.Forms.Panel(), 0, 0, 600, 40);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btnBack = Put(this.panel2, new System.Windows.Forms.Button(), 264, 8, 75, 23, "< &Back");
            this.btnBack.Enabled = false;
            this.btnNext = Put(this.panel2, new System.Windows.Forms.Button(), 345, 8, 75, 23, "&Next >");
            this.btnNext.Enabled = false;
            this.btnFinish = Put(this.panel2, new System.Windows.Forms.Button(), 426, 8, 75, 23, "&Finish");
            this.btnFinish.Enabled = false;
            this.btnCancel = Put(this.panel2, new System.Windows.Forms.Button(), 507, 8, 75, 23, "&Cancel");
            this.tabScheduleWizard = new System.Windows.Forms.WizardPages();
            this.tabScheduleWizard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabPage1 = new System.Windows.Forms.TabPage("Reports");
            this.tabPage2 = new System.Windows.Forms.TabPage("Users");
            this.tabPage5 = new System.Windows.Forms.TabPage("Events and users");
            this.tabPage6 = new System.Windows.Forms.TabPage("Top users");
            this.tabPage7 = new System.Windows.Forms.TabPage("New users");
            this.tabPage3 = new System.Windows.Forms.TabPage("Delivery");
            this.tabPage4 = new System.Windows.Forms.TabPage("Task");
            this.tabScheduleWizard.TabPages.AddRange(new System.Windows.Forms.TabPage[] { this.tabPage1, this.tabPage2, this.tabPage5, this.tabPage6, this.tabPage7, this.tabPage3, this.tabPage4 });
            this.Controls.Add(this.tabScheduleWizard);
            this.tabScheduleWizard.BringToFront();

            // 0: the report.
            this.panel4 = Put(this.tabPage1, new System.Windows.Forms.Panel(), 0, 0, 590, 380);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScheduleReports = Put(this.panel4, new System.Windows.Forms.TreeView(), 0, 0, 590, 380);
            this.treeScheduleReports.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScheduleReports.HideSelection = false;
            this.treeScheduleReports.Nodes.Add(Group("compliance folder", "File and page activities",
                Report("AuditFolder1", "Recently checked in / checked out files /Discarded file check out"),
                Report("AuditFolder2", "Recently copied / moved files"),
                Report("AuditFolder3", "Recently downloaded / uploaded files"),
                Report("AuditFolder4", "Recently accessed / modified / renamed files"),
                Report("AuditFolder5", "Recently deleted / restored files"),
                Report("AuditFolder6", "Top accessed files"),
                Report("AuditFolder7", "Top downloaded files"),
                Report("AuditFolder8", "Specific or All activities on files"),
                Report("AuditFolder9", "Top N users who had file activities"),
                Report("AuditFolder10", "Deleted file from Recycle bin/Deleted file from Second Stage Recycle bin"),
                Report("AuditFolder11", "Recycled all version/Recycled all minor version/Recycled version"),
                Report("AuditFolder12", "Detected malware in file"),
                Report("AuditFolder13", "Viewed page")));
            this.treeScheduleReports.Nodes.Add(Group("foldersin activity", "Folder activities",
                Report("AuditFoldersin1", "Folder copied"),
                Report("AuditFoldersin2", "Folder modified"),
                Report("AuditFoldersin3", "Folder created"),
                Report("AuditFoldersin4", "Folder deleted from recycle bin")));
            this.treeScheduleReports.Nodes.Add(Group("compliance sharing", "Sharing and access request activities",
                Report("SharingAccess1", "Access request created / accepted / denied"),
                Report("SharingAccess2", "Company link created / used / removed"),
                Report("SharingAccess3", "Sharing Invitation created / accepted / revoked"),
                Report("SharingAccess4", "Anonymous link created / used /  updated / removed"),
                Report("SharingAccess5", "Sharing set / revoked"),
                Report("SharingAccess6", "Specific or All activities on Sharing and Access request")));
            this.treeScheduleReports.Nodes.Add(Group("compliance Synchronization folder", "Synchronization activities",
                Report("AuditSynchronization1", "Synchronize with network login"),
                Report("AuditSynchronization2", "Uploaded / downloaded files to computer"),
                Report("AuditSynchronization3", "Uploaded / downloaded file changes to computer")));
            this.treeScheduleReports.Nodes.Add(Group("compliance site", "Site permission activities",
                Report("AuditSite1", "Recently created / deleted / updated group"),
                Report("AuditSite2", "Recently Added site collection admin access"),
                Report("AuditSite3", "Requested site admin permissions"),
                Report("AuditSite4", "Recently Added  / removed user or group to SharePoint group"),
                Report("AuditSite5", "Modified Site permissions"),
                Report("AuditSite6", "Top N users who had site Permission activities")));
            this.treeScheduleReports.Nodes.Add(Group("compliance administration", "Site administration activities",
                Report("AuditsiteAdministration1", "Allowed user to create groups"),
                Report("AuditsiteAdministration2", "Created site collection / Renamed site / Deleted site"),
                Report("AuditsiteAdministration3", "Changed a sharing policy"),
                Report("AuditsiteAdministration4", "Inactive / Active Users"),
                Report("AuditsiteAdministration5", "Users Activity"),
                Report("AuditsiteAdministration6", "Site Visits")));
            this.treeScheduleReports.Nodes.Add(Group("compliance mailbox", "Exchange mailbox activities",
                Report("Auditmailbox1", "User signed in to mailbox"),
                Report("Auditmailbox2", "Sent message using Send On Behalf permissions"),
                Report("Auditmailbox3", "Sent message using Send As permissions"),
                Report("Auditmailbox4", "Added / removed delegate mailbox permissions"),
                Report("Auditmailbox5", "Created mailbox item / updated message"),
                Report("Auditmailbox6", "Top N users who had mailbox activities"),
                Report("Auditmailbox7", "Moved messages to Deleted Items / another folder"),
                Report("Auditmailbox8", "Copied messages / deleted messages from Deleted Items"),
                Report("Auditmailbox9", "Modified folder permissions")));
            this.treeScheduleReports.Nodes.Add(Group("compliance user", "User administration activities",
                Report("AuditUser1", "Added / deleted / updated user"),
                Report("AuditUser2", "Reset / changed user password"),
                Report("AuditUser3", "Set license properties / changed user license"),
                Report("AuditUser4", "Recent password changes"),
                Report("AuditUser5", "Top N users who had user administration activities"),
                Report("AuditUser6", "Newly created users"),
                Report("AuditUser7", "Users with password never expires"),
                Report("AuditUser8", "Recently deleted users"),
                Report("AuditUser9", "Users who never signed in")));
            this.treeScheduleReports.Nodes.Add(Group("compliance group", "Azure AD group administration activities",
                Report("AuditGroup1", "Added / deleted / updated group"),
                Report("AuditGroup2", "Added / removed member to group"),
                Report("AuditGroup3", "Top N users who had group administration activities")));
            this.treeScheduleReports.Nodes.Add(Group("compliance role", "Role administration activities",
                Report("AuditRole1", "Added / removed member to admin role"),
                Report("AuditRole3", "Top N users who had role administration activities")));
            this.treeScheduleReports.Nodes.Add(Group("compliance application", "Application administration activities",
                Report("AuditUserAdmin1", "Added / removed service principal"),
                Report("AuditUserAdmin2", "Added / removed delegation entry"),
                Report("AuditUserAdmin3", "Added / removed credentials to service principal")));
            this.treeScheduleReports.Nodes.Add(Group("compliance microsoft teams", "Microsoft Teams activities",
                Report("AuditMicrosoftTeamActivity1", "Created / deleted team"),
                Report("AuditMicrosoftTeamActivity2", "Added / deleted channel"),
                Report("AuditMicrosoftTeamActivity3", "Changed organization / team / channel setting"),
                Report("AuditMicrosoftTeamActivity4", "User signed in to Teams"),
                Report("AuditMicrosoftTeamActivity5", "Added / removed members to team"),
                Report("AuditMicrosoftTeamActivity6", "Changed role of members in team")));
            this.treeScheduleReports.Nodes.Add(Group("compliance edisovery activity", "eDiscovery activities",
                Report("Auditediscovery1", "Content search"),
                Report("Auditediscovery2", "Content search action"),
                Report("Auditediscovery3", "Content search export"),
                Report("Auditediscovery4", "Content search export results"),
                Report("Auditediscovery5", "Content search filter"),
                Report("Auditediscovery6", "Updated case membership"),
                Report("Auditediscovery7", "Case administration activities")));

            // 1: users and recent days.
            this.panel3 = Put(this.tabPage2, new System.Windows.Forms.Panel(), 0, 0, 590, 380);
            this.pnlRecentDays = Put(this.panel3, new System.Windows.Forms.Panel(), 12, 12, 560, 40);
            this.label7 = Put(this.pnlRecentDays, new System.Windows.Forms.Label(), 0, 8, 170, 20, "Events occurred in the last");
            this.cmbRecentDateRangeOtherReports = Put(this.pnlRecentDays, new System.Windows.Forms.ComboBox(), 175, 5, 60, 21);
            this.cmbRecentDateRangeOtherReports.Items.AddRange(new object[] { "1", "7", "14", "30", "60", "90" });
            this.label8 = Put(this.pnlRecentDays, new System.Windows.Forms.Label(), 240, 8, 60, 20, "days");
            this.pnlUserSelection = Put(this.panel3, new System.Windows.Forms.Panel(), 12, 60, 560, 90);
            this.label4 = Put(this.pnlUserSelection, new System.Windows.Forms.Label(), 0, 0, 300, 20, "Users:");
            this.rdbAllUsersOtherReports = Put(this.pnlUserSelection, new System.Windows.Forms.RadioButton(), 0, 24, 200, 20, "All Users");
            this.rdbAllUsersOtherReports.Checked = true;
            this.rdbSpecificUsersOtherReports = Put(this.pnlUserSelection, new System.Windows.Forms.RadioButton(), 0, 48, 200, 20, "Specific Users");
            this.btnSelectUsersOtherReports = Put(this.pnlUserSelection, new System.Windows.Forms.Button(), 210, 46, 100, 23, "Select Users");
            this.btnSelectUsersOtherReports.Visible = false;

            // 2: events, users and date range.
            this.panel5 = Put(this.tabPage5, new System.Windows.Forms.Panel(), 0, 0, 590, 380);
            this.label12 = Put(this.panel5, new System.Windows.Forms.Label(), 12, 8, 300, 20, "Events:");
            this.chkSelectEventsSpecificReports = Put(this.panel5, new System.Windows.Forms.CheckedListBox(), 12, 30, 560, 170);
            this.chkSelectEventsSpecificReports.CheckOnClick = true;
            this.panel6 = Put(this.panel5, new System.Windows.Forms.Panel(), 12, 205, 560, 60);
            this.label1 = Put(this.panel6, new System.Windows.Forms.Label(), 0, 0, 100, 20, "Users:");
            this.rdbAllUsersSpecificReports = Put(this.panel6, new System.Windows.Forms.RadioButton(), 0, 20, 150, 20, "All Users");
            this.rdbAllUsersSpecificReports.Checked = true;
            this.rdbSpecificUsersSpecificReports = Put(this.panel6, new System.Windows.Forms.RadioButton(), 160, 20, 150, 20, "Specific Users");
            this.btnSelectUsersSpecificReports = Put(this.panel6, new System.Windows.Forms.Button(), 320, 18, 100, 23, "Select Users");
            this.btnSelectUsersSpecificReports.Visible = false;
            this.panel7 = Put(this.panel5, new System.Windows.Forms.Panel(), 12, 270, 560, 60);
            this.label13 = Put(this.panel7, new System.Windows.Forms.Label(), 0, 4, 80, 20, "Date Range:");
            this.cmbDateRangeSpecificReports = Put(this.panel7, new System.Windows.Forms.ComboBox(), 85, 0, 140, 21);
            this.cmbDateRangeSpecificReports.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDateRangeSpecificReports.Items.AddRange(dateRanges);
            this.label14 = Put(this.panel7, new System.Windows.Forms.Label(), 0, 32, 40, 20, "From:");
            this.dtFromPickerSpecificReports = Put(this.panel7, new System.Windows.Forms.DateTimePicker(), 45, 28, 200, 21);
            this.dtFromPickerSpecificReports.Enabled = false;
            this.label15 = Put(this.panel7, new System.Windows.Forms.Label(), 255, 32, 30, 20, "To:");
            this.dtToPickerSpecificReports = Put(this.panel7, new System.Windows.Forms.DateTimePicker(), 290, 28, 200, 21);
            this.dtToPickerSpecificReports.Enabled = false;

            // 3: events, top users and date range.
            this.panel9 = Put(this.tabPage6, new System.Windows.Forms.Panel(), 0, 0, 590, 380);
            this.label2 = Put(this.panel9, new System.Windows.Forms.Label(), 12, 8, 300, 20, "Events:");
            this.chkSelectEventsTopReports = Put(this.panel9, new System.Windows.Forms.CheckedListBox(), 12, 30, 560, 170);
            this.chkSelectEventsTopReports.CheckOnClick = true;
            this.label16 = Put(this.panel9, new System.Windows.Forms.Label(), 12, 210, 60, 20, "Show top");
            this.numericTopReports = Put(this.panel9, new System.Windows.Forms.NumericUpDown(), 75, 206, 60, 21);
            this.numericTopReports.Minimum = 1;
            this.numericTopReports.Maximum = 1000;
            this.numericTopReports.Value = 10;
            this.label17 = Put(this.panel9, new System.Windows.Forms.Label(), 140, 210, 60, 20, "users");
            this.panel11 = Put(this.panel9, new System.Windows.Forms.Panel(), 12, 240, 560, 60);
            this.label18 = Put(this.panel11, new System.Windows.Forms.Label(), 0, 4, 80, 20, "Date Range:");
            this.cmbDateRangeTopReports = Put(this.panel11, new System.Windows.Forms.ComboBox(), 85, 0, 140, 21);
            this.cmbDateRangeTopReports.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDateRangeTopReports.Items.AddRange(dateRanges);
            this.label19 = Put(this.panel11, new System.Windows.Forms.Label(), 0, 32, 40, 20, "From:");
            this.dtFromPickerTopReports = Put(this.panel11, new System.Windows.Forms.DateTimePicker(), 45, 28, 200, 21);
            this.dtFromPickerTopReports.Enabled = false;
            this.label20 = Put(this.panel11, new System.Windows.Forms.Label(), 255, 32, 30, 20, "To:");
            this.dtToPickerTopReports = Put(this.panel11, new System.Windows.Forms.DateTimePicker(), 290, 28, 200, 21);
            this.dtToPickerTopReports.Enabled = false;

            // 4: users and date range.
            this.panel12 = Put(this.tabPage7, new System.Windows.Forms.Panel(), 0, 0, 590, 380);
            this.label10 = Put(this.panel12, new System.Windows.Forms.Label(), 12, 8, 300, 20, "Users:");
            this.panel13 = Put(this.panel12, new System.Windows.Forms.Panel(), 12, 30, 560, 30);
            this.rdbAllUsersNewUserReports = Put(this.panel13, new System.Windows.Forms.RadioButton(), 0, 4, 150, 20, "All Users");
            this.rdbAllUsersNewUserReports.Checked = true;
            this.rdbSpecificUsersNewUserReports = Put(this.panel13, new System.Windows.Forms.RadioButton(), 160, 4, 150, 20, "Specific Users");
            this.btnSelectUserNewUserReports = Put(this.panel13, new System.Windows.Forms.Button(), 320, 2, 100, 23, "Select Users");
            this.btnSelectUserNewUserReports.Visible = false;
            this.panel14 = Put(this.panel12, new System.Windows.Forms.Panel(), 12, 70, 560, 60);
            this.label11 = Put(this.panel14, new System.Windows.Forms.Label(), 0, 4, 80, 20, "Date Range:");
            this.cmbDateRangeNewUserReports = Put(this.panel14, new System.Windows.Forms.ComboBox(), 85, 0, 140, 21);
            this.cmbDateRangeNewUserReports.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDateRangeNewUserReports.Items.AddRange(dateRanges);
            this.label21 = Put(this.panel14, new System.Windows.Forms.Label(), 0, 32, 40, 20, "From:");
            this.dtFromPickerNewUserReports = Put(this.panel14, new System.Windows.Forms.DateTimePicker(), 45, 28, 200, 21);
            this.dtFromPickerNewUserReports.Enabled = false;
            this.label22 = Put(this.panel14, new System.Windows.Forms.Label(), 255, 32, 30, 20, "To:");
            this.dtToPickerNewUserReports = Put(this.panel14, new System.Windows.Forms.DateTimePicker(), 290, 28, 200, 21);
            this.dtToPickerNewUserReports.Enabled = false;

            // 5: delivery.
            this.panel8 = Put(this.tabPage3, new System.Windows.Forms.Panel(), 0, 0, 590, 380);
            this.label3 = Put(this.panel8, new System.Windows.Forms.Label(), 14, 20, 400, 20, "Export the report to:");
            this.panel8.Controls.Add(this.label9);
            this.panel8.Controls.Add(this.txtExportPath);
            this.panel8.Controls.Add(this.btnSaveAs);
            this.label5 = Put(this.panel8, new System.Windows.Forms.Label(), 14, 95, 400, 20, "When the file already exists:");
            this.rdbExportOverwrite = Put(this.panel8, new System.Windows.Forms.RadioButton(), 14, 118, 200, 20, "Overwrite");
            this.rdbExportOverwrite.Checked = true;
            this.rdbExportRename = Put(this.panel8, new System.Windows.Forms.RadioButton(), 14, 140, 200, 20, "Rename");
            this.label6 = Put(this.panel8, new System.Windows.Forms.Label(), 14, 170, 500, 20, "The report is exported in the format of the file name's extension.");

            // 6: the task.
            this.tabPage4.Controls.Add(this.lblTaskName);
            this.tabPage4.Controls.Add(this.txtTaskName);
            this.tabPage4.Controls.Add(this.grpScheduleSettings);
            this.label28 = Put(this.tabPage4, new System.Windows.Forms.Label(), 14, 300, 80, 20, "Description:");
            this.txtDescription = Put(this.tabPage4, new System.Windows.Forms.TextBox(), 98, 298, 366, 40);
            this.txtDescription.Multiline = true;

            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.treeScheduleReports.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeScheduleReports_AfterSelect);
            this.rdbAllUsersOtherReports.CheckedChanged += new System.EventHandler(this.rdbAllUsersOtherReports_CheckedChanged);
            this.rdbSpecificUsersOtherReports.CheckedChanged += new System.EventHandler(this.rdbAllUsersOtherReports_CheckedChanged);
            this.btnSelectUsersOtherReports.Click += new System.EventHandler(this.btnSelectUsersOtherReports_Click);
            this.cmbDateRangeSpecificReports.SelectedIndexChanged += new System.EventHandler(this.cmbDateRangeSpecificReports_SelectedIndexChanged);
            this.rdbAllUsersSpecificReports.CheckedChanged += new System.EventHandler(this.rdbAllUsersSpecificReports_CheckedChanged);
            this.rdbSpecificUsersSpecificReports.CheckedChanged += new System.EventHandler(this.rdbAllUsersSpecificReports_CheckedChanged);
            this.btnSelectUsersSpecificReports.Click += new System.EventHandler(this.btnSelectUsersSpecificReports_Click);
            this.cmbDateRangeTopReports.SelectedIndexChanged += new System.EventHandler(this.cmbDateRangeTopReports_SelectedIndexChanged);
            this.rdbAllUsersNewUserReports.CheckedChanged += new System.EventHandler(this.rdbAllUsersNewUserReports_CheckedChanged);
            this.rdbSpecificUsersNewUserReports.CheckedChanged += new System.EventHandler(this.rdbAllUsersNewUserReports_CheckedChanged);
            this.btnSelectUserNewUserReports.Click += new System.EventHandler(this.btnSelectUserNewUserReports_Click);
            this.cmbDateRangeNewUserReports.SelectedIndexChanged += new System.EventHandler(this.cmbDateRangeNewUserReports_SelectedIndexChanged);
            this.Load += new System.EventHandler(this.AuditScheduler_Load);

            this.AcceptButton = this.btnNext;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(600, 500);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuditScheduler";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Audit Report Scheduler";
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
            
        }
    }
}
