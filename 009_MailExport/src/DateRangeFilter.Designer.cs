namespace MailExport
{
    partial class DateRangeFilter
    {
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ComboBox drpReceivedDateRange;
        private System.Windows.Forms.DateTimePicker dtPickerReceived1;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.Label lblCondition;
        private System.Windows.Forms.Label lblDateTimeTo;
        private System.Windows.Forms.Button btnAdvancedAdd;
        private System.Windows.Forms.DateTimePicker dtPickerReceived2;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TabControl tabDateRange;
        private System.Windows.Forms.TabPage tabReceived;
        private System.Windows.Forms.TabPage tabSent;
        private System.Windows.Forms.TabPage tabCreated;
        private System.Windows.Forms.TabPage tabModified;
        private System.Windows.Forms.ComboBox drpSentDateRange;
        private System.Windows.Forms.DateTimePicker dtPickerSent2;
        private System.Windows.Forms.DateTimePicker dtPickerSent1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox drpCreatedDateRange;
        private System.Windows.Forms.DateTimePicker dtPickerCreated2;
        private System.Windows.Forms.DateTimePicker dtPickerCreated1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox drpDateRangeModified;
        private System.Windows.Forms.DateTimePicker dtPickerModified2;
        private System.Windows.Forms.DateTimePicker dtPickerModified1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.tabDateRange = new System.Windows.Forms.TabControl();
            this.tabReceived = new System.Windows.Forms.TabPage();
            this.drpReceivedDateRange = new System.Windows.Forms.ComboBox();
            this.dtPickerReceived2 = new System.Windows.Forms.DateTimePicker();
            this.dtPickerReceived1 = new System.Windows.Forms.DateTimePicker();
            this.lblValue = new System.Windows.Forms.Label();
            this.lblDateTimeTo = new System.Windows.Forms.Label();
            this.lblCondition = new System.Windows.Forms.Label();
            this.tabSent = new System.Windows.Forms.TabPage();
            this.drpSentDateRange = new System.Windows.Forms.ComboBox();
            this.dtPickerSent2 = new System.Windows.Forms.DateTimePicker();
            this.dtPickerSent1 = new System.Windows.Forms.DateTimePicker();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tabCreated = new System.Windows.Forms.TabPage();
            this.drpCreatedDateRange = new System.Windows.Forms.ComboBox();
            this.dtPickerCreated2 = new System.Windows.Forms.DateTimePicker();
            this.dtPickerCreated1 = new System.Windows.Forms.DateTimePicker();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.tabModified = new System.Windows.Forms.TabPage();
            this.drpDateRangeModified = new System.Windows.Forms.ComboBox();
            this.dtPickerModified2 = new System.Windows.Forms.DateTimePicker();
            this.dtPickerModified1 = new System.Windows.Forms.DateTimePicker();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnAdvancedAdd = new System.Windows.Forms.Button();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.tabDateRange.SuspendLayout();
            this.tabReceived.SuspendLayout();
            this.tabSent.SuspendLayout();
            this.tabCreated.SuspendLayout();
            this.tabModified.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Controls.Add(this.panel1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(535, 315);
            this.panel2.TabIndex = 0;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.tabDateRange);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(531, 272);
            this.panel3.TabIndex = 61;
            // 
            // tabDateRange
            // 
            this.tabDateRange.Controls.Add(this.tabReceived);
            this.tabDateRange.Controls.Add(this.tabSent);
            this.tabDateRange.Controls.Add(this.tabCreated);
            this.tabDateRange.Controls.Add(this.tabModified);
            this.tabDateRange.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabDateRange.Location = new System.Drawing.Point(0, 0);
            this.tabDateRange.Name = "tabDateRange";
            this.tabDateRange.SelectedIndex = 0;
            this.tabDateRange.Size = new System.Drawing.Size(531, 272);
            this.tabDateRange.TabIndex = 63;
            // 
            // tabReceived
            // 
            this.tabReceived.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabReceived.Controls.Add(this.drpReceivedDateRange);
            this.tabReceived.Controls.Add(this.dtPickerReceived2);
            this.tabReceived.Controls.Add(this.dtPickerReceived1);
            this.tabReceived.Controls.Add(this.lblValue);
            this.tabReceived.Controls.Add(this.lblDateTimeTo);
            this.tabReceived.Controls.Add(this.lblCondition);
            this.tabReceived.Location = new System.Drawing.Point(4, 22);
            this.tabReceived.Name = "tabReceived";
            this.tabReceived.Padding = new System.Windows.Forms.Padding(3);
            this.tabReceived.Size = new System.Drawing.Size(523, 246);
            this.tabReceived.TabIndex = 0;
            this.tabReceived.Text = "Received";
            // 
            // drpReceivedDateRange
            // 
            this.drpReceivedDateRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpReceivedDateRange.FormattingEnabled = true;
            this.drpReceivedDateRange.Items.AddRange(new object[] {
            "Yesterday",
            "Today",
            "In the last 7 days",
            "Last Week",
            "This Week",
            "Last Month",
            "This Month",
            "On",
            "On or after",
            "On or before",
            "Between"});
            this.drpReceivedDateRange.Location = new System.Drawing.Point(48, 89);
            this.drpReceivedDateRange.Name = "drpReceivedDateRange";
            this.drpReceivedDateRange.Size = new System.Drawing.Size(184, 21);
            this.drpReceivedDateRange.TabIndex = 51;
            this.drpReceivedDateRange.SelectedIndexChanged += new System.EventHandler(this.drpReceivedDateRange_SelectedIndexChanged);
            // 
            // dtPickerReceived2
            // 
            this.dtPickerReceived2.Enabled = false;
            this.dtPickerReceived2.Location = new System.Drawing.Point(254, 111);
            this.dtPickerReceived2.Name = "dtPickerReceived2";
            this.dtPickerReceived2.Size = new System.Drawing.Size(226, 20);
            this.dtPickerReceived2.TabIndex = 53;
            // 
            // dtPickerReceived1
            // 
            this.dtPickerReceived1.Enabled = false;
            this.dtPickerReceived1.Location = new System.Drawing.Point(254, 72);
            this.dtPickerReceived1.Name = "dtPickerReceived1";
            this.dtPickerReceived1.Size = new System.Drawing.Size(226, 20);
            this.dtPickerReceived1.TabIndex = 52;
            // 
            // lblValue
            // 
            this.lblValue.AutoSize = true;
            this.lblValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblValue.Location = new System.Drawing.Point(249, 53);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(38, 13);
            this.lblValue.TabIndex = 58;
            this.lblValue.Text = "Value";
            // 
            // lblDateTimeTo
            // 
            this.lblDateTimeTo.AutoSize = true;
            this.lblDateTimeTo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDateTimeTo.Location = new System.Drawing.Point(249, 95);
            this.lblDateTimeTo.Name = "lblDateTimeTo";
            this.lblDateTimeTo.Size = new System.Drawing.Size(21, 13);
            this.lblDateTimeTo.TabIndex = 59;
            this.lblDateTimeTo.Text = "To";
            // 
            // lblCondition
            // 
            this.lblCondition.AutoSize = true;
            this.lblCondition.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCondition.Location = new System.Drawing.Point(45, 73);
            this.lblCondition.Name = "lblCondition";
            this.lblCondition.Size = new System.Drawing.Size(60, 13);
            this.lblCondition.TabIndex = 57;
            this.lblCondition.Text = "Condition";
            // 
            // tabSent
            // 
            this.tabSent.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabSent.Controls.Add(this.drpSentDateRange);
            this.tabSent.Controls.Add(this.dtPickerSent2);
            this.tabSent.Controls.Add(this.dtPickerSent1);
            this.tabSent.Controls.Add(this.label1);
            this.tabSent.Controls.Add(this.label2);
            this.tabSent.Controls.Add(this.label3);
            this.tabSent.Location = new System.Drawing.Point(4, 22);
            this.tabSent.Name = "tabSent";
            this.tabSent.Padding = new System.Windows.Forms.Padding(3);
            this.tabSent.Size = new System.Drawing.Size(523, 246);
            this.tabSent.TabIndex = 1;
            this.tabSent.Text = "Sent";
            // 
            // drpSentDateRange
            // 
            this.drpSentDateRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpSentDateRange.FormattingEnabled = true;
            this.drpSentDateRange.Items.AddRange(new object[] {
            "Yesterday",
            "Today",
            "In the last 7 days",
            "Last Week",
            "This Week",
            "Last Month",
            "This Month",
            "On",
            "On or after",
            "On or before",
            "Between"});
            this.drpSentDateRange.Location = new System.Drawing.Point(48, 89);
            this.drpSentDateRange.Name = "drpSentDateRange";
            this.drpSentDateRange.Size = new System.Drawing.Size(184, 21);
            this.drpSentDateRange.TabIndex = 60;
            this.drpSentDateRange.SelectedIndexChanged += new System.EventHandler(this.drpSentDateRange_SelectedIndexChanged);
            // 
            // dtPickerSent2
            // 
            this.dtPickerSent2.Enabled = false;
            this.dtPickerSent2.Location = new System.Drawing.Point(254, 111);
            this.dtPickerSent2.Name = "dtPickerSent2";
            this.dtPickerSent2.Size = new System.Drawing.Size(226, 20);
            this.dtPickerSent2.TabIndex = 62;
            // 
            // dtPickerSent1
            // 
            this.dtPickerSent1.Enabled = false;
            this.dtPickerSent1.Location = new System.Drawing.Point(254, 72);
            this.dtPickerSent1.Name = "dtPickerSent1";
            this.dtPickerSent1.Size = new System.Drawing.Size(226, 20);
            this.dtPickerSent1.TabIndex = 61;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(249, 53);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(38, 13);
            this.label1.TabIndex = 64;
            this.label1.Text = "Value";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(249, 95);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(21, 13);
            this.label2.TabIndex = 65;
            this.label2.Text = "To";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(45, 73);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(60, 13);
            this.label3.TabIndex = 63;
            this.label3.Text = "Condition";
            // 
            // tabCreated
            // 
            this.tabCreated.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabCreated.Controls.Add(this.drpCreatedDateRange);
            this.tabCreated.Controls.Add(this.dtPickerCreated2);
            this.tabCreated.Controls.Add(this.dtPickerCreated1);
            this.tabCreated.Controls.Add(this.label4);
            this.tabCreated.Controls.Add(this.label5);
            this.tabCreated.Controls.Add(this.label6);
            this.tabCreated.Location = new System.Drawing.Point(4, 22);
            this.tabCreated.Name = "tabCreated";
            this.tabCreated.Size = new System.Drawing.Size(523, 246);
            this.tabCreated.TabIndex = 2;
            this.tabCreated.Text = "Created";
            // 
            // drpCreatedDateRange
            // 
            this.drpCreatedDateRange.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpCreatedDateRange.FormattingEnabled = true;
            this.drpCreatedDateRange.Items.AddRange(new object[] {
            "Yesterday",
            "Today",
            "In the last 7 days",
            "Last Week",
            "This Week",
            "Last Month",
            "This Month",
            "On",
            "On or after",
            "On or before",
            "Between"});
            this.drpCreatedDateRange.Location = new System.Drawing.Point(48, 89);
            this.drpCreatedDateRange.Name = "drpCreatedDateRange";
            this.drpCreatedDateRange.Size = new System.Drawing.Size(184, 21);
            this.drpCreatedDateRange.TabIndex = 60;
            this.drpCreatedDateRange.SelectedIndexChanged += new System.EventHandler(this.drpCreatedDateRange_SelectedIndexChanged);
            // 
            // dtPickerCreated2
            // 
            this.dtPickerCreated2.Enabled = false;
            this.dtPickerCreated2.Location = new System.Drawing.Point(254, 111);
            this.dtPickerCreated2.Name = "dtPickerCreated2";
            this.dtPickerCreated2.Size = new System.Drawing.Size(226, 20);
            this.dtPickerCreated2.TabIndex = 62;
            // 
            // dtPickerCreated1
            // 
            this.dtPickerCreated1.Enabled = false;
            this.dtPickerCreated1.Location = new System.Drawing.Point(254, 72);
            this.dtPickerCreated1.Name = "dtPickerCreated1";
            this.dtPickerCreated1.Size = new System.Drawing.Size(226, 20);
            this.dtPickerCreated1.TabIndex = 61;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(249, 53);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(38, 13);
            this.label4.TabIndex = 64;
            this.label4.Text = "Value";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(249, 95);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(21, 13);
            this.label5.TabIndex = 65;
            this.label5.Text = "To";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(45, 73);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(60, 13);
            this.label6.TabIndex = 63;
            this.label6.Text = "Condition";
            // 
            // tabModified
            // 
            this.tabModified.BackColor = System.Drawing.Color.WhiteSmoke;
            this.tabModified.Controls.Add(this.drpDateRangeModified);
            this.tabModified.Controls.Add(this.dtPickerModified2);
            this.tabModified.Controls.Add(this.dtPickerModified1);
            this.tabModified.Controls.Add(this.label7);
            this.tabModified.Controls.Add(this.label8);
            this.tabModified.Controls.Add(this.label9);
            this.tabModified.Location = new System.Drawing.Point(4, 22);
            this.tabModified.Name = "tabModified";
            this.tabModified.Size = new System.Drawing.Size(523, 246);
            this.tabModified.TabIndex = 3;
            this.tabModified.Text = "Modified";
            // 
            // drpDateRangeModified
            // 
            this.drpDateRangeModified.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpDateRangeModified.FormattingEnabled = true;
            this.drpDateRangeModified.Items.AddRange(new object[] {
            "Yesterday",
            "Today",
            "In the last 7 days",
            "Last Week",
            "This Week",
            "Last Month",
            "This Month",
            "On",
            "On or after",
            "On or before",
            "Between"});
            this.drpDateRangeModified.Location = new System.Drawing.Point(48, 89);
            this.drpDateRangeModified.Name = "drpDateRangeModified";
            this.drpDateRangeModified.Size = new System.Drawing.Size(184, 21);
            this.drpDateRangeModified.TabIndex = 60;
            this.drpDateRangeModified.SelectedIndexChanged += new System.EventHandler(this.drpDateRangeModified_SelectedIndexChanged);
            // 
            // dtPickerModified2
            // 
            this.dtPickerModified2.Enabled = false;
            this.dtPickerModified2.Location = new System.Drawing.Point(254, 111);
            this.dtPickerModified2.Name = "dtPickerModified2";
            this.dtPickerModified2.Size = new System.Drawing.Size(226, 20);
            this.dtPickerModified2.TabIndex = 62;
            // 
            // dtPickerModified1
            // 
            this.dtPickerModified1.Enabled = false;
            this.dtPickerModified1.Location = new System.Drawing.Point(254, 72);
            this.dtPickerModified1.Name = "dtPickerModified1";
            this.dtPickerModified1.Size = new System.Drawing.Size(226, 20);
            this.dtPickerModified1.TabIndex = 61;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(249, 53);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(38, 13);
            this.label7.TabIndex = 64;
            this.label7.Text = "Value";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(249, 95);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(21, 13);
            this.label8.TabIndex = 65;
            this.label8.Text = "To";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(45, 73);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(60, 13);
            this.label9.TabIndex = 63;
            this.label9.Text = "Condition";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Controls.Add(this.btnAdvancedAdd);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 272);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(531, 39);
            this.panel1.TabIndex = 62;
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.DarkGray;
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(531, 1);
            this.groupBox1.TabIndex = 81;
            this.groupBox1.TabStop = false;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(446, 6);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 61;
            this.btnClose.Text = "&Cancel";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnAdvancedAdd
            // 
            this.btnAdvancedAdd.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnAdvancedAdd.Location = new System.Drawing.Point(365, 6);
            this.btnAdvancedAdd.Name = "btnAdvancedAdd";
            this.btnAdvancedAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdvancedAdd.TabIndex = 54;
            this.btnAdvancedAdd.Text = "&OK";
            this.btnAdvancedAdd.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnAdvancedAdd.UseVisualStyleBackColor = true;
            this.btnAdvancedAdd.Click += new System.EventHandler(this.btnOkButton_Click);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Field";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 119;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Condition";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 119;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.HeaderText = "Value";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Width = 119;
            // 
            // DateRangeFilter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(535, 315);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DateRangeFilter";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Date Range Filter";
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.tabDateRange.ResumeLayout(false);
            this.tabReceived.ResumeLayout(false);
            this.tabReceived.PerformLayout();
            this.tabSent.ResumeLayout(false);
            this.tabSent.PerformLayout();
            this.tabCreated.ResumeLayout(false);
            this.tabCreated.PerformLayout();
            this.tabModified.ResumeLayout(false);
            this.tabModified.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
