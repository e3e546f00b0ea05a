namespace IxneVio
{
    partial class ExchgScheduler
    {
        private void InitializeComponentPart3()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle33 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle34 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle35 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle30 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle31 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle32 = new System.Windows.Forms.DataGridViewCellStyle();
            this.label36.Location = new System.Drawing.Point(16, 24);
            this.label36.Name = "label36";
            this.label36.Size = new System.Drawing.Size(114, 13);
            this.label36.TabIndex = 2;
            this.label36.Text = "Select Mailbox Folder :";
            // 
            // NWHrsSentItems
            // 
            this.NWHrsSentItems.AutoSize = true;
            this.NWHrsSentItems.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NWHrsSentItems.Location = new System.Drawing.Point(203, 23);
            this.NWHrsSentItems.Name = "NWHrsSentItems";
            this.NWHrsSentItems.Size = new System.Drawing.Size(75, 17);
            this.NWHrsSentItems.TabIndex = 1;
            this.NWHrsSentItems.Text = "Sent Items";
            this.NWHrsSentItems.UseVisualStyleBackColor = true;
            // 
            // NWHrsIndox
            // 
            this.NWHrsIndox.AutoSize = true;
            this.NWHrsIndox.Checked = true;
            this.NWHrsIndox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NWHrsIndox.Location = new System.Drawing.Point(136, 23);
            this.NWHrsIndox.Name = "NWHrsIndox";
            this.NWHrsIndox.Size = new System.Drawing.Size(51, 17);
            this.NWHrsIndox.TabIndex = 0;
            this.NWHrsIndox.TabStop = true;
            this.NWHrsIndox.Text = "Inbox";
            this.NWHrsIndox.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.NWhrsSummarizeCboBox);
            this.groupBox1.Controls.Add(this.NwhrsChk_Box);
            this.groupBox1.Controls.Add(this.ToDatePicker);
            this.groupBox1.Controls.Add(this.FromDatePicker);
            this.groupBox1.Controls.Add(this.label19);
            this.groupBox1.Controls.Add(this.label20);
            this.groupBox1.Controls.Add(this.DateRangeCombo);
            this.groupBox1.Controls.Add(this.label21);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox1.Location = new System.Drawing.Point(14, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(645, 141);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Date Range Filter";
            // 
            // NWhrsSummarizeCboBox
            // 
            this.NWhrsSummarizeCboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.NWhrsSummarizeCboBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NWhrsSummarizeCboBox.FormattingEnabled = true;
            this.NWhrsSummarizeCboBox.Items.AddRange(new object[] {
            "Hour of day",
            "Day of week",
            "Day"});
            this.NWhrsSummarizeCboBox.Location = new System.Drawing.Point(135, 86);
            this.NWhrsSummarizeCboBox.Name = "NWhrsSummarizeCboBox";
            this.NWhrsSummarizeCboBox.Size = new System.Drawing.Size(196, 21);
            this.NWhrsSummarizeCboBox.TabIndex = 81;
            this.NWhrsSummarizeCboBox.SelectedIndexChanged += new System.EventHandler(this.NWhrsSummarizeCboBox_SelectedIndexChanged);
            // 
            // NwhrsChk_Box
            // 
            this.NwhrsChk_Box.AutoSize = true;
            this.NwhrsChk_Box.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NwhrsChk_Box.Location = new System.Drawing.Point(37, 88);
            this.NwhrsChk_Box.Name = "NwhrsChk_Box";
            this.NwhrsChk_Box.Size = new System.Drawing.Size(96, 17);
            this.NwhrsChk_Box.TabIndex = 80;
            this.NwhrsChk_Box.Text = "Summarize by:";
            this.NwhrsChk_Box.UseVisualStyleBackColor = true;
            this.NwhrsChk_Box.CheckedChanged += new System.EventHandler(this.NwhrsChk_Box_CheckedChanged);
            // 
            // ToDatePicker
            // 
            this.ToDatePicker.Enabled = false;
            this.ToDatePicker.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ToDatePicker.Location = new System.Drawing.Point(370, 55);
            this.ToDatePicker.Name = "ToDatePicker";
            this.ToDatePicker.Size = new System.Drawing.Size(197, 21);
            this.ToDatePicker.TabIndex = 77;
            this.ToDatePicker.ValueChanged += new System.EventHandler(this.FromPickerNwhrs_Valuechanged);
            // 
            // FromDatePicker
            // 
            this.FromDatePicker.Enabled = false;
            this.FromDatePicker.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FromDatePicker.Location = new System.Drawing.Point(136, 55);
            this.FromDatePicker.Name = "FromDatePicker";
            this.FromDatePicker.Size = new System.Drawing.Size(195, 21);
            this.FromDatePicker.TabIndex = 76;
            this.FromDatePicker.ValueChanged += new System.EventHandler(this.FromPickerNwhrs_Valuechanged);
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label19.Location = new System.Drawing.Point(94, 59);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(31, 13);
            this.label19.TabIndex = 78;
            this.label19.Text = "From";
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label20.Location = new System.Drawing.Point(343, 60);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(19, 13);
            this.label20.TabIndex = 79;
            this.label20.Text = "To";
            // 
            // DateRangeCombo
            // 
            this.DateRangeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.DateRangeCombo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DateRangeCombo.FormattingEnabled = true;
            this.DateRangeCombo.Items.AddRange(new object[] {
            "Yesterday",
            "Today",
            "Last 7 days",
            "Last Week",
            "This Week",
            "Last Month",
            "This Month",
            "On",
            "Between"});
            this.DateRangeCombo.Location = new System.Drawing.Point(135, 21);
            this.DateRangeCombo.Name = "DateRangeCombo";
            this.DateRangeCombo.Size = new System.Drawing.Size(196, 21);
            this.DateRangeCombo.TabIndex = 75;
            this.DateRangeCombo.SelectedIndexChanged += new System.EventHandler(this.DateRangeCombo_SelectedIndexChanged);
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label21.Location = new System.Drawing.Point(61, 24);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(68, 13);
            this.label21.TabIndex = 74;
            this.label21.Text = "Date Range:";
            // 
            // ResMBallInputsPanel
            // 
            this.ResMBallInputsPanel.Controls.Add(this.ResMbPanel);
            this.ResMBallInputsPanel.Location = new System.Drawing.Point(3, 7);
            this.ResMBallInputsPanel.Name = "ResMBallInputsPanel";
            this.ResMBallInputsPanel.Size = new System.Drawing.Size(672, 295);
            this.ResMBallInputsPanel.TabIndex = 81;
            // 
            // ResMbPanel
            // 
            this.ResMbPanel.Controls.Add(this.EventEndDate);
            this.ResMbPanel.Controls.Add(this.EventStartDate);
            this.ResMbPanel.Controls.Add(this.EventCreatedDate);
            this.ResMbPanel.Controls.Add(this.label42);
            this.ResMbPanel.Controls.Add(this.BoxResMBSummarizeCboBox);
            this.ResMbPanel.Controls.Add(this.ResSummarizeChkBx);
            this.ResMbPanel.Controls.Add(this.ResMBToPicker);
            this.ResMbPanel.Controls.Add(this.ResMBFromPicker);
            this.ResMbPanel.Controls.Add(this.label46);
            this.ResMbPanel.Controls.Add(this.label47);
            this.ResMbPanel.Controls.Add(this.ResourceMailboxDTRangecombo);
            this.ResMbPanel.Controls.Add(this.label48);
            this.ResMbPanel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResMbPanel.Location = new System.Drawing.Point(10, 7);
            this.ResMbPanel.Name = "ResMbPanel";
            this.ResMbPanel.Size = new System.Drawing.Size(651, 177);
            this.ResMbPanel.TabIndex = 4;
            this.ResMbPanel.TabStop = false;
            this.ResMbPanel.Text = "Date Range Filter";
            // 
            // EventEndDate
            // 
            this.EventEndDate.AutoSize = true;
            this.EventEndDate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.EventEndDate.Location = new System.Drawing.Point(450, 22);
            this.EventEndDate.Name = "EventEndDate";
            this.EventEndDate.Size = new System.Drawing.Size(99, 17);
            this.EventEndDate.TabIndex = 69;
            this.EventEndDate.TabStop = true;
            this.EventEndDate.Text = "Event end date";
            this.EventEndDate.UseVisualStyleBackColor = true;
            this.EventEndDate.CheckedChanged += new System.EventHandler(this.SelectedDateType_CheckedChanged);
            // 
            // EventStartDate
            // 
            this.EventStartDate.AutoSize = true;
            this.EventStartDate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.EventStartDate.Location = new System.Drawing.Point(333, 22);
            this.EventStartDate.Name = "EventStartDate";
            this.EventStartDate.Size = new System.Drawing.Size(107, 17);
            this.EventStartDate.TabIndex = 68;
            this.EventStartDate.TabStop = true;
            this.EventStartDate.Text = "Event start date ";
            this.EventStartDate.UseVisualStyleBackColor = true;
            this.EventStartDate.CheckedChanged += new System.EventHandler(this.SelectedDateType_CheckedChanged);
            // 
            // EventCreatedDate
            // 
            this.EventCreatedDate.AutoSize = true;
            this.EventCreatedDate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.EventCreatedDate.Location = new System.Drawing.Point(207, 22);
            this.EventCreatedDate.Name = "EventCreatedDate";
            this.EventCreatedDate.Size = new System.Drawing.Size(118, 17);
            this.EventCreatedDate.TabIndex = 67;
            this.EventCreatedDate.TabStop = true;
            this.EventCreatedDate.Text = "Event created date";
            this.EventCreatedDate.UseVisualStyleBackColor = true;
            this.EventCreatedDate.CheckedChanged += new System.EventHandler(this.SelectedDateType_CheckedChanged);
            // 
            // label42
            // 
            this.label42.AutoSize = true;
            this.label42.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label42.Location = new System.Drawing.Point(13, 24);
            this.label42.Name = "label42";
            this.label42.Size = new System.Drawing.Size(187, 13);
            this.label42.TabIndex = 66;
            this.label42.Text = "Fetch calender events based on the :";
            // 
            // BoxResMBSummarizeCboBox
            // 
            this.BoxResMBSummarizeCboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.BoxResMBSummarizeCboBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BoxResMBSummarizeCboBox.FormattingEnabled = true;
            this.BoxResMBSummarizeCboBox.Items.AddRange(new object[] {
            "Hour of day",
            "Day of week",
            "Day"});
            this.BoxResMBSummarizeCboBox.Location = new System.Drawing.Point(112, 131);
            this.BoxResMBSummarizeCboBox.Name = "BoxResMBSummarizeCboBox";
            this.BoxResMBSummarizeCboBox.Size = new System.Drawing.Size(175, 21);
            this.BoxResMBSummarizeCboBox.TabIndex = 65;
            // 
            // ResSummarizeChkBx
            // 
            this.ResSummarizeChkBx.AutoSize = true;
            this.ResSummarizeChkBx.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResSummarizeChkBx.Location = new System.Drawing.Point(13, 131);
            this.ResSummarizeChkBx.Name = "ResSummarizeChkBx";
            this.ResSummarizeChkBx.Size = new System.Drawing.Size(96, 17);
            this.ResSummarizeChkBx.TabIndex = 64;
            this.ResSummarizeChkBx.Text = "Summarize by:";
            this.ResSummarizeChkBx.UseVisualStyleBackColor = true;
            this.ResSummarizeChkBx.CheckedChanged += new System.EventHandler(this.ChkBoxResMBSummarize_CheckChanged);
            // 
            // ResMBToPicker
            // 
            this.ResMBToPicker.Enabled = false;
            this.ResMBToPicker.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResMBToPicker.Location = new System.Drawing.Point(346, 94);
            this.ResMBToPicker.Name = "ResMBToPicker";
            this.ResMBToPicker.Size = new System.Drawing.Size(197, 21);
            this.ResMBToPicker.TabIndex = 5;
            // 
            // ResMBFromPicker
            // 
            this.ResMBFromPicker.Enabled = false;
            this.ResMBFromPicker.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResMBFromPicker.Location = new System.Drawing.Point(112, 94);
            this.ResMBFromPicker.Name = "ResMBFromPicker";
            this.ResMBFromPicker.Size = new System.Drawing.Size(195, 21);
            this.ResMBFromPicker.TabIndex = 4;
            // 
            // label46
            // 
            this.label46.AutoSize = true;
            this.label46.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label46.Location = new System.Drawing.Point(70, 98);
            this.label46.Name = "label46";
            this.label46.Size = new System.Drawing.Size(31, 13);
            this.label46.TabIndex = 62;
            this.label46.Text = "From";
            // 
            // label47
            // 
            this.label47.AutoSize = true;
            this.label47.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label47.Location = new System.Drawing.Point(317, 99);
            this.label47.Name = "label47";
            this.label47.Size = new System.Drawing.Size(19, 13);
            this.label47.TabIndex = 63;
            this.label47.Text = "To";
            // 
            // ResourceMailboxDTRangecombo
            // 
            this.ResourceMailboxDTRangecombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ResourceMailboxDTRangecombo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResourceMailboxDTRangecombo.FormattingEnabled = true;
            this.ResourceMailboxDTRangecombo.Items.AddRange(new object[] {
            "Last 7 days",
            "Today",
            "Yesterday",
            "Last week",
            "This week",
            "Last month",
            "This month",
            "On",
            "On or after",
            "On or before",
            "Between"});
            this.ResourceMailboxDTRangecombo.Location = new System.Drawing.Point(112, 56);
            this.ResourceMailboxDTRangecombo.Name = "ResourceMailboxDTRangecombo";
            this.ResourceMailboxDTRangecombo.Size = new System.Drawing.Size(175, 21);
            this.ResourceMailboxDTRangecombo.TabIndex = 1;
            this.ResourceMailboxDTRangecombo.SelectedIndexChanged += new System.EventHandler(this.ResMBDtRangeCombo_SelectedIndexChanged);
            // 
            // label48
            // 
            this.label48.AutoSize = true;
            this.label48.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label48.Location = new System.Drawing.Point(37, 59);
            this.label48.Name = "label48";
            this.label48.Size = new System.Drawing.Size(68, 13);
            this.label48.TabIndex = 0;
            this.label48.Text = "Date Range:";
            // 
            // grpconversation
            // 
            this.grpconversation.Controls.Add(this.numUserNumeric);
            this.grpconversation.Controls.Add(this.btnAdditionalFilter);
            this.grpconversation.Controls.Add(this.btnExcludeTime);
            this.grpconversation.Controls.Add(this.label17);
            this.grpconversation.Controls.Add(this.cbWeekingly);
            this.grpconversation.Controls.Add(this.chkBoxExternalAllow);
            this.grpconversation.Controls.Add(this.StopTillText);
            this.grpconversation.Controls.Add(this.StopTimeText);
            this.grpconversation.Controls.Add(this.label14);
            this.grpconversation.Controls.Add(this.label15);
            this.grpconversation.Controls.Add(this.cbBoxCustomDate);
            this.grpconversation.Controls.Add(this.label16);
            this.grpconversation.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpconversation.Location = new System.Drawing.Point(11, 9);
            this.grpconversation.Name = "grpconversation";
            this.grpconversation.Size = new System.Drawing.Size(653, 308);
            this.grpconversation.TabIndex = 75;
            this.grpconversation.TabStop = false;
            this.grpconversation.Text = "Conversation Filter";
            // 
            // numUserNumeric
            // 
            this.numUserNumeric.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.numUserNumeric.Location = new System.Drawing.Point(257, 181);
            this.numUserNumeric.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numUserNumeric.Name = "numUserNumeric";
            this.numUserNumeric.Size = new System.Drawing.Size(42, 20);
            this.numUserNumeric.TabIndex = 80;
            this.numUserNumeric.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // btnAdditionalFilter
            // 
            this.btnAdditionalFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnAdditionalFilter.Location = new System.Drawing.Point(431, 178);
            this.btnAdditionalFilter.Name = "btnAdditionalFilter";
            this.btnAdditionalFilter.Size = new System.Drawing.Size(159, 23);
            this.btnAdditionalFilter.TabIndex = 79;
            this.btnAdditionalFilter.Text = "Additional filter settings";
            this.btnAdditionalFilter.UseVisualStyleBackColor = true;
            this.btnAdditionalFilter.Click += new System.EventHandler(this.btnAdditionalFilter_Click);
            // 
            // btnExcludeTime
            // 
            this.btnExcludeTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnExcludeTime.Location = new System.Drawing.Point(430, 141);
            this.btnExcludeTime.Name = "btnExcludeTime";
            this.btnExcludeTime.Size = new System.Drawing.Size(160, 23);
            this.btnExcludeTime.TabIndex = 78;
            this.btnExcludeTime.Text = "Exclude time-period";
            this.btnExcludeTime.UseVisualStyleBackColor = true;
            this.btnExcludeTime.Click += new System.EventHandler(this.btnExcludeTime_Click);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label17.Location = new System.Drawing.Point(37, 185);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(206, 13);
            this.label17.TabIndex = 76;
            this.label17.Text = "Show mails where response time exceeds:";
            // 
            // cbWeekingly
            // 
            this.cbWeekingly.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbWeekingly.FormattingEnabled = true;
            this.cbWeekingly.Items.AddRange(new object[] {
            "mins",
            "hrs",
            "days",
            "weeks"});
            this.cbWeekingly.Location = new System.Drawing.Point(312, 180);
            this.cbWeekingly.Name = "cbWeekingly";
            this.cbWeekingly.Size = new System.Drawing.Size(57, 21);
            this.cbWeekingly.TabIndex = 75;
            this.cbWeekingly.Text = "mins";
            // 
            // chkBoxExternalAllow
            // 
            this.chkBoxExternalAllow.AutoSize = true;
            this.chkBoxExternalAllow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkBoxExternalAllow.Location = new System.Drawing.Point(37, 150);
            this.chkBoxExternalAllow.Name = "chkBoxExternalAllow";
            this.chkBoxExternalAllow.Size = new System.Drawing.Size(167, 17);
            this.chkBoxExternalAllow.TabIndex = 74;
            this.chkBoxExternalAllow.Text = "Exclude Internal Conversation";
            this.chkBoxExternalAllow.UseVisualStyleBackColor = true;
            // 
            // StopTillText
            // 
            this.StopTillText.Enabled = false;
            this.StopTillText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StopTillText.Location = new System.Drawing.Point(342, 85);
            this.StopTillText.Name = "StopTillText";
            this.StopTillText.Size = new System.Drawing.Size(197, 21);
            this.StopTillText.TabIndex = 71;
            // 
            // StopTimeText
            // 
            this.StopTimeText.Enabled = false;
            this.StopTimeText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StopTimeText.Location = new System.Drawing.Point(108, 85);
            this.StopTimeText.Name = "StopTimeText";
            this.StopTimeText.Size = new System.Drawing.Size(195, 21);
            this.StopTimeText.TabIndex = 70;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label14.Location = new System.Drawing.Point(66, 89);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(31, 13);
            this.label14.TabIndex = 72;
            this.label14.Text = "From";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label15.Location = new System.Drawing.Point(315, 90);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(19, 13);
            this.label15.TabIndex = 73;
            this.label15.Text = "To";
            // 
            // cbBoxCustomDate
            // 
            this.cbBoxCustomDate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbBoxCustomDate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbBoxCustomDate.FormattingEnabled = true;
            this.cbBoxCustomDate.Items.AddRange(new object[] {
            "Yesterday",
            "Today",
            "Last 7 days",
            "Last Week",
            "This Week",
            "Last Month",
            "This Month",
            "On",
            "On or after",
            "On or before",
            "Custom"});
            this.cbBoxCustomDate.Location = new System.Drawing.Point(107, 48);
            this.cbBoxCustomDate.Name = "cbBoxCustomDate";
            this.cbBoxCustomDate.Size = new System.Drawing.Size(196, 21);
            this.cbBoxCustomDate.TabIndex = 69;
            this.cbBoxCustomDate.SelectedIndexChanged += new System.EventHandler(this.CustomDate_SelectedIndexChanged);
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label16.Location = new System.Drawing.Point(33, 51);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(68, 13);
            this.label16.TabIndex = 68;
            this.label16.Text = "Date Range:";
            // 
            // grpProvisionSummary
            // 
            this.grpProvisionSummary.Controls.Add(this.ChkIncludeShared);
            this.grpProvisionSummary.Controls.Add(this.rbtnmonthofyear);
            this.grpProvisionSummary.Controls.Add(this.rbtnyear);
            this.grpProvisionSummary.Controls.Add(this.rbtnmonth);
            this.grpProvisionSummary.Controls.Add(this.rbtndayofweek);
            this.grpProvisionSummary.Controls.Add(this.rbtnweek);
            this.grpProvisionSummary.Controls.Add(this.rbtnday);
            this.grpProvisionSummary.Controls.Add(this.lblSummarize);
            this.grpProvisionSummary.Controls.Add(this.dtToSummary);
            this.grpProvisionSummary.Controls.Add(this.dtFromSummary);
            this.grpProvisionSummary.Controls.Add(this.lblfromsum);
            this.grpProvisionSummary.Controls.Add(this.lbltosum);
            this.grpProvisionSummary.Controls.Add(this.cboDaterangesummary);
            this.grpProvisionSummary.Controls.Add(this.lbldtcreation);
            this.grpProvisionSummary.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpProvisionSummary.Location = new System.Drawing.Point(11, 10);
            this.grpProvisionSummary.Name = "grpProvisionSummary";
            this.grpProvisionSummary.Size = new System.Drawing.Size(642, 250);
            this.grpProvisionSummary.TabIndex = 18;
            this.grpProvisionSummary.TabStop = false;
            this.grpProvisionSummary.Text = "Date Range Filter";
            // 
            // ChkIncludeShared
            // 
            this.ChkIncludeShared.AutoSize = true;
            this.ChkIncludeShared.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ChkIncludeShared.Location = new System.Drawing.Point(357, 24);
            this.ChkIncludeShared.Name = "ChkIncludeShared";
            this.ChkIncludeShared.Size = new System.Drawing.Size(137, 17);
            this.ChkIncludeShared.TabIndex = 75;
            this.ChkIncludeShared.Text = "Include Shared Mailbox";
            this.ChkIncludeShared.UseVisualStyleBackColor = true;
            // 
            // rbtnmonthofyear
            // 
            this.rbtnmonthofyear.AutoSize = true;
            this.rbtnmonthofyear.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnmonthofyear.Location = new System.Drawing.Point(125, 206);
            this.rbtnmonthofyear.Name = "rbtnmonthofyear";
            this.rbtnmonthofyear.Size = new System.Drawing.Size(93, 17);
            this.rbtnmonthofyear.TabIndex = 74;
            this.rbtnmonthofyear.TabStop = true;
            this.rbtnmonthofyear.Text = "Month of Year";
            this.rbtnmonthofyear.UseVisualStyleBackColor = true;
            // 
            // rbtnyear
            // 
            this.rbtnyear.AutoSize = true;
            this.rbtnyear.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnyear.Location = new System.Drawing.Point(125, 182);
            this.rbtnyear.Name = "rbtnyear";
            this.rbtnyear.Size = new System.Drawing.Size(47, 17);
            this.rbtnyear.TabIndex = 73;
            this.rbtnyear.TabStop = true;
            this.rbtnyear.Text = "Year";
            this.rbtnyear.UseVisualStyleBackColor = true;
            // 
            // rbtnmonth
            // 
            this.rbtnmonth.AutoSize = true;
            this.rbtnmonth.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnmonth.Location = new System.Drawing.Point(125, 159);
            this.rbtnmonth.Name = "rbtnmonth";
            this.rbtnmonth.Size = new System.Drawing.Size(55, 17);
            this.rbtnmonth.TabIndex = 72;
            this.rbtnmonth.TabStop = true;
            this.rbtnmonth.Text = "Month";
            this.rbtnmonth.UseVisualStyleBackColor = true;
            // 
            // rbtndayofweek
            // 
            this.rbtndayofweek.AutoSize = true;
            this.rbtndayofweek.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtndayofweek.Location = new System.Drawing.Point(125, 135);
            this.rbtndayofweek.Name = "rbtndayofweek";
            this.rbtndayofweek.Size = new System.Drawing.Size(87, 17);
            this.rbtndayofweek.TabIndex = 71;
            this.rbtndayofweek.TabStop = true;
            this.rbtndayofweek.Text = "Day of Week";
            this.rbtndayofweek.UseVisualStyleBackColor = true;
            // 
            // rbtnweek
            // 
            this.rbtnweek.AutoSize = true;
            this.rbtnweek.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnweek.Location = new System.Drawing.Point(125, 111);
            this.rbtnweek.Name = "rbtnweek";
            this.rbtnweek.Size = new System.Drawing.Size(52, 17);
            this.rbtnweek.TabIndex = 70;
            this.rbtnweek.TabStop = true;
            this.rbtnweek.Text = "Week";
            this.rbtnweek.UseVisualStyleBackColor = true;
            // 
            // rbtnday
            // 
            this.rbtnday.AutoSize = true;
            this.rbtnday.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rbtnday.Location = new System.Drawing.Point(125, 87);
            this.rbtnday.Name = "rbtnday";
            this.rbtnday.Size = new System.Drawing.Size(44, 17);
            this.rbtnday.TabIndex = 69;
            this.rbtnday.TabStop = true;
            this.rbtnday.Text = "Day";
            this.rbtnday.UseVisualStyleBackColor = true;
            // 
            // lblSummarize
            // 
            this.lblSummarize.AutoSize = true;
            this.lblSummarize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSummarize.Location = new System.Drawing.Point(39, 87);
            this.lblSummarize.Name = "lblSummarize";
            this.lblSummarize.Size = new System.Drawing.Size(77, 13);
            this.lblSummarize.TabIndex = 68;
            this.lblSummarize.Text = "Summarize by:";
            // 
            // dtToSummary
            // 
            this.dtToSummary.Enabled = false;
            this.dtToSummary.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtToSummary.Location = new System.Drawing.Point(359, 53);
            this.dtToSummary.Name = "dtToSummary";
            this.dtToSummary.Size = new System.Drawing.Size(197, 21);
            this.dtToSummary.TabIndex = 65;
            this.dtToSummary.ValueChanged += new System.EventHandler(this.dtFromSummary_ValueChanged);
            // 
            // dtFromSummary
            // 
            this.dtFromSummary.Enabled = false;
            this.dtFromSummary.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtFromSummary.Location = new System.Drawing.Point(125, 53);
            this.dtFromSummary.Name = "dtFromSummary";
            this.dtFromSummary.Size = new System.Drawing.Size(195, 21);
            this.dtFromSummary.TabIndex = 64;
            this.dtFromSummary.ValueChanged += new System.EventHandler(this.dtFromSummary_ValueChanged);
            // 
            // lblfromsum
            // 
            this.lblfromsum.AutoSize = true;
            this.lblfromsum.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblfromsum.Location = new System.Drawing.Point(83, 57);
            this.lblfromsum.Name = "lblfromsum";
            this.lblfromsum.Size = new System.Drawing.Size(31, 13);
            this.lblfromsum.TabIndex = 66;
            this.lblfromsum.Text = "From";
            // 
            // lbltosum
            // 
            this.lbltosum.AutoSize = true;
            this.lbltosum.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbltosum.Location = new System.Drawing.Point(330, 58);
            this.lbltosum.Name = "lbltosum";
            this.lbltosum.Size = new System.Drawing.Size(19, 13);
            this.lbltosum.TabIndex = 67;
            this.lbltosum.Text = "To";
            // 
            // cboDaterangesummary
            // 
            this.cboDaterangesummary.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDaterangesummary.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboDaterangesummary.FormattingEnabled = true;
            this.cboDaterangesummary.Items.AddRange(new object[] {
            "Last 7 days",
            "Last Week",
            "This Week",
            "Last Month",
            "This Month",
            "Last 3 Months",
            "Last 6 Months",
            "Between"});
            this.cboDaterangesummary.Location = new System.Drawing.Point(124, 20);
            this.cboDaterangesummary.Name = "cboDaterangesummary";
            this.cboDaterangesummary.Size = new System.Drawing.Size(196, 21);
            this.cboDaterangesummary.TabIndex = 1;
            this.cboDaterangesummary.SelectedIndexChanged += new System.EventHandler(this.cboDaterangesummary_SelectedIndexChanged);
            // 
            // lbldtcreation
            // 
            this.lbldtcreation.AutoSize = true;
            this.lbldtcreation.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbldtcreation.Location = new System.Drawing.Point(50, 23);
            this.lbldtcreation.Name = "lbldtcreation";
            this.lbldtcreation.Size = new System.Drawing.Size(68, 13);
            this.lbldtcreation.TabIndex = 0;
            this.lbldtcreation.Text = "Date Range:";
            // 
            // grpattchfileext
            // 
            this.grpattchfileext.Controls.Add(this.label13);
            this.grpattchfileext.Controls.Add(this.chkallfiletypes);
            this.grpattchfileext.Controls.Add(this.chkpdffiles);
            this.grpattchfileext.Controls.Add(this.chkofficefiles);
            this.grpattchfileext.Controls.Add(this.chkzipfiles);
            this.grpattchfileext.Controls.Add(this.chkimagefiles);
            this.grpattchfileext.Controls.Add(this.chkothertypes);
            this.grpattchfileext.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpattchfileext.Location = new System.Drawing.Point(13, 180);
            this.grpattchfileext.Name = "grpattchfileext";
            this.grpattchfileext.Size = new System.Drawing.Size(632, 178);
            this.grpattchfileext.TabIndex = 17;
            this.grpattchfileext.TabStop = false;
            this.grpattchfileext.Text = "File Extension";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label13.Location = new System.Drawing.Point(18, 25);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(54, 13);
            this.label13.TabIndex = 19;
            this.label13.Text = "File Type:";
            // 
            // chkallfiletypes
            // 
            this.chkallfiletypes.AutoSize = true;
            this.chkallfiletypes.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkallfiletypes.Location = new System.Drawing.Point(85, 25);
            this.chkallfiletypes.Name = "chkallfiletypes";
            this.chkallfiletypes.Size = new System.Drawing.Size(88, 17);
            this.chkallfiletypes.TabIndex = 34;
            this.chkallfiletypes.Tag = "allfiletypes";
            this.chkallfiletypes.Text = "All File Types";
            this.chkallfiletypes.UseVisualStyleBackColor = true;
            this.chkallfiletypes.CheckedChanged += new System.EventHandler(this.chkallfiletypes_CheckedChanged);
            // 
            // chkpdffiles
            // 
            this.chkpdffiles.AutoSize = true;
            this.chkpdffiles.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkpdffiles.Location = new System.Drawing.Point(115, 48);
            this.chkpdffiles.Name = "chkpdffiles";
            this.chkpdffiles.Size = new System.Drawing.Size(69, 17);
            this.chkpdffiles.TabIndex = 35;
            this.chkpdffiles.Tag = "pdffile";
            this.chkpdffiles.Text = "PDF Files";
            this.chkpdffiles.UseVisualStyleBackColor = true;
            this.chkpdffiles.CheckedChanged += new System.EventHandler(this.chkpdffiles_CheckedChanged);
            // 
            // chkofficefiles
            // 
            this.chkofficefiles.AutoSize = true;
            this.chkofficefiles.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkofficefiles.Location = new System.Drawing.Point(115, 94);
            this.chkofficefiles.Name = "chkofficefiles";
            this.chkofficefiles.Size = new System.Drawing.Size(194, 17);
            this.chkofficefiles.TabIndex = 37;
            this.chkofficefiles.Tag = "officefile";
            this.chkofficefiles.Text = "Office Files (.doc, .xlsx, .ppt, etc.)";
            this.chkofficefiles.UseVisualStyleBackColor = true;
            this.chkofficefiles.CheckedChanged += new System.EventHandler(this.chkofficefiles_CheckedChanged);
            // 
            // chkzipfiles
            // 
            this.chkzipfiles.AutoSize = true;
            this.chkzipfiles.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkzipfiles.Location = new System.Drawing.Point(115, 117);
            this.chkzipfiles.Name = "chkzipfiles";
            this.chkzipfiles.Size = new System.Drawing.Size(64, 17);
            this.chkzipfiles.TabIndex = 39;
            this.chkzipfiles.Tag = "zipfile";
            this.chkzipfiles.Text = "Zip Files";
            this.chkzipfiles.UseVisualStyleBackColor = true;
            this.chkzipfiles.CheckedChanged += new System.EventHandler(this.chkzipfiles_CheckedChanged);
            // 
            // chkimagefiles
            // 
            this.chkimagefiles.AutoSize = true;
            this.chkimagefiles.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkimagefiles.Location = new System.Drawing.Point(115, 71);
            this.chkimagefiles.Name = "chkimagefiles";
            this.chkimagefiles.Size = new System.Drawing.Size(80, 17);
            this.chkimagefiles.TabIndex = 36;
            this.chkimagefiles.Tag = "imagefile";
            this.chkimagefiles.Text = "Image Files";
            this.chkimagefiles.UseVisualStyleBackColor = true;
            this.chkimagefiles.CheckedChanged += new System.EventHandler(this.chkimagefiles_CheckedChanged);
            // 
            // chkothertypes
            // 
            this.chkothertypes.AutoSize = true;
            this.chkothertypes.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkothertypes.Location = new System.Drawing.Point(115, 140);
            this.chkothertypes.Name = "chkothertypes";
            this.chkothertypes.Size = new System.Drawing.Size(84, 17);
            this.chkothertypes.TabIndex = 40;
            this.chkothertypes.Tag = "othertype";
            this.chkothertypes.Text = "Other types";
            this.chkothertypes.UseVisualStyleBackColor = true;
            this.chkothertypes.CheckedChanged += new System.EventHandler(this.chkothertypes_CheckedChanged);
            // 
            // grpattachfilename
            // 
            this.grpattachfilename.Controls.Add(this.panel14);
            this.grpattachfilename.Controls.Add(this.btnAddAttach);
            this.grpattachfilename.Controls.Add(this.txtattchfilename);
            this.grpattachfilename.Controls.Add(this.cboattchcondition);
            this.grpattachfilename.Controls.Add(this.lblAttchFileName);
            this.grpattachfilename.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpattachfilename.Location = new System.Drawing.Point(13, 180);
            this.grpattachfilename.Name = "grpattachfilename";
            this.grpattachfilename.Size = new System.Drawing.Size(634, 159);
            this.grpattachfilename.TabIndex = 16;
            this.grpattachfilename.TabStop = false;
            this.grpattachfilename.Text = "File Attachments";
            // 
            // panel14
            // 
            this.panel14.Controls.Add(this.AttachmentGrid);
            this.panel14.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panel14.Location = new System.Drawing.Point(12, 49);
            this.panel14.Name = "panel14";
            this.panel14.Size = new System.Drawing.Size(608, 104);
            this.panel14.TabIndex = 38;
            // 
            // AttachmentGrid
            // 
            this.AttachmentGrid.AllowUserToAddRows = false;
            this.AttachmentGrid.AllowUserToDeleteRows = false;
            this.AttachmentGrid.AllowUserToOrderColumns = true;
            this.AttachmentGrid.AllowUserToResizeRows = false;
            dataGridViewCellStyle33.BackColor = System.Drawing.Color.WhiteSmoke;
            dataGridViewCellStyle33.SelectionBackColor = System.Drawing.Color.DarkGray;
            this.AttachmentGrid.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle33;
            this.AttachmentGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.AttachmentGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.AttachmentGrid.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle34.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle34.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle34.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle34.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle34.SelectionBackColor = System.Drawing.Color.DarkGray;
            dataGridViewCellStyle34.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle34.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.AttachmentGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle34;
            this.AttachmentGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.AttachmentGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn33,
            this.dataGridViewTextBoxColumn34,
            this.dataGridViewImageColumn3});
            dataGridViewCellStyle35.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle35.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle35.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle35.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle35.SelectionBackColor = System.Drawing.Color.DarkGray;
            dataGridViewCellStyle35.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle35.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.AttachmentGrid.DefaultCellStyle = dataGridViewCellStyle35;
            this.AttachmentGrid.Location = new System.Drawing.Point(7, 3);
            this.AttachmentGrid.Name = "AttachmentGrid";
            this.AttachmentGrid.RowHeadersVisible = false;
            this.AttachmentGrid.Size = new System.Drawing.Size(592, 98);
            this.AttachmentGrid.TabIndex = 37;
            this.AttachmentGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.AttachmentGrid_CellContentClick);
            // 
            // dataGridViewTextBoxColumn33
            // 
            this.dataGridViewTextBoxColumn33.FillWeight = 85.73966F;
            this.dataGridViewTextBoxColumn33.HeaderText = "Condition";
            this.dataGridViewTextBoxColumn33.Name = "dataGridViewTextBoxColumn33";
            this.dataGridViewTextBoxColumn33.ReadOnly = true;
            this.dataGridViewTextBoxColumn33.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewTextBoxColumn34
            // 
            this.dataGridViewTextBoxColumn34.FillWeight = 168.5751F;
            this.dataGridViewTextBoxColumn34.HeaderText = "Value";
            this.dataGridViewTextBoxColumn34.Name = "dataGridViewTextBoxColumn34";
            this.dataGridViewTextBoxColumn34.ReadOnly = true;
            this.dataGridViewTextBoxColumn34.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewImageColumn3
            // 
            this.dataGridViewImageColumn3.FillWeight = 45.68528F;
            this.dataGridViewImageColumn3.HeaderText = "";
            this.dataGridViewImageColumn3.Name = "dataGridViewImageColumn3";
            // 
            // btnAddAttach
            // 
            this.btnAddAttach.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnAddAttach.Location = new System.Drawing.Point(536, 21);
            this.btnAddAttach.Name = "btnAddAttach";
            this.btnAddAttach.Size = new System.Drawing.Size(75, 23);
            this.btnAddAttach.TabIndex = 22;
            this.btnAddAttach.Text = "&Add to list";
            this.btnAddAttach.UseVisualStyleBackColor = true;
            this.btnAddAttach.Click += new System.EventHandler(this.btnAddAttach_Click);
            // 
            // txtattchfilename
            // 
            this.txtattchfilename.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtattchfilename.Location = new System.Drawing.Point(265, 22);
            this.txtattchfilename.Name = "txtattchfilename";
            this.txtattchfilename.Size = new System.Drawing.Size(265, 21);
            this.txtattchfilename.TabIndex = 21;
            // 
            // cboattchcondition
            // 
            this.cboattchcondition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboattchcondition.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboattchcondition.FormattingEnabled = true;
            this.cboattchcondition.Items.AddRange(new object[] {
            "equals",
            "contains"});
            this.cboattchcondition.Location = new System.Drawing.Point(77, 21);
            this.cboattchcondition.Name = "cboattchcondition";
            this.cboattchcondition.Size = new System.Drawing.Size(182, 21);
            this.cboattchcondition.TabIndex = 20;
            this.cboattchcondition.SelectedIndexChanged += new System.EventHandler(this.cboattchcondition_SelectedIndexChanged);
            // 
            // lblAttchFileName
            // 
            this.lblAttchFileName.AutoSize = true;
            this.lblAttchFileName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAttchFileName.Location = new System.Drawing.Point(17, 25);
            this.lblAttchFileName.Name = "lblAttchFileName";
            this.lblAttchFileName.Size = new System.Drawing.Size(57, 13);
            this.lblAttchFileName.TabIndex = 0;
            this.lblAttchFileName.Text = "File Name:";
            // 
            // grpattchfilesize
            // 
            this.grpattchfilesize.Controls.Add(this.label11);
            this.grpattchfilesize.Controls.Add(this.cboattchtosize);
            this.grpattchfilesize.Controls.Add(this.cboattchfromsize);
            this.grpattchfilesize.Controls.Add(this.nupattchtosize);
            this.grpattchfilesize.Controls.Add(this.nupattchfromsize);
            this.grpattchfilesize.Controls.Add(this.cboattchsizecondition);
            this.grpattchfilesize.Controls.Add(this.lblattchfilesize);
            this.grpattchfilesize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpattchfilesize.Location = new System.Drawing.Point(13, 180);
            this.grpattchfilesize.Name = "grpattchfilesize";
            this.grpattchfilesize.Size = new System.Drawing.Size(634, 55);
            this.grpattchfilesize.TabIndex = 15;
            this.grpattchfilesize.TabStop = false;
            this.grpattchfilesize.Text = "Attachment File Size";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label11.Location = new System.Drawing.Point(357, 26);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(25, 13);
            this.label11.TabIndex = 22;
            this.label11.Text = "and";
            // 
            // cboattchtosize
            // 
            this.cboattchtosize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboattchtosize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboattchtosize.FormattingEnabled = true;
            this.cboattchtosize.Items.AddRange(new object[] {
            "KB",
            "MB"});
            this.cboattchtosize.Location = new System.Drawing.Point(442, 23);
            this.cboattchtosize.Name = "cboattchtosize";
            this.cboattchtosize.Size = new System.Drawing.Size(50, 21);
            this.cboattchtosize.TabIndex = 31;
            // 
            // cboattchfromsize
            // 
            this.cboattchfromsize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboattchfromsize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboattchfromsize.FormattingEnabled = true;
            this.cboattchfromsize.Items.AddRange(new object[] {
            "KB",
            "MB"});
            this.cboattchfromsize.Location = new System.Drawing.Point(301, 23);
            this.cboattchfromsize.Name = "cboattchfromsize";
            this.cboattchfromsize.Size = new System.Drawing.Size(50, 21);
            this.cboattchfromsize.TabIndex = 29;
            // 
            // nupattchtosize
            // 
            this.nupattchtosize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nupattchtosize.Location = new System.Drawing.Point(394, 23);
            this.nupattchtosize.Name = "nupattchtosize";
            this.nupattchtosize.Size = new System.Drawing.Size(51, 21);
            this.nupattchtosize.TabIndex = 30;
            // 
            // nupattchfromsize
            // 
            this.nupattchfromsize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nupattchfromsize.Location = new System.Drawing.Point(253, 23);
            this.nupattchfromsize.Name = "nupattchfromsize";
            this.nupattchfromsize.Size = new System.Drawing.Size(51, 21);
            this.nupattchfromsize.TabIndex = 28;
            // 
            // cboattchsizecondition
            // 
            this.cboattchsizecondition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboattchsizecondition.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboattchsizecondition.FormattingEnabled = true;
            this.cboattchsizecondition.Items.AddRange(new object[] {
            "doesn\'t matter",
            "equals (approximately)",
            "between",
            "less than",
            "less than or equal to",
            "greater than",
            "greater than or equal to"});
            this.cboattchsizecondition.Location = new System.Drawing.Point(74, 23);
            this.cboattchsizecondition.Name = "cboattchsizecondition";
            this.cboattchsizecondition.Size = new System.Drawing.Size(169, 21);
            this.cboattchsizecondition.TabIndex = 27;
            this.cboattchsizecondition.SelectedIndexChanged += new System.EventHandler(this.cboattchsizecondition_SelectedIndexChanged);
            // 
            // lblattchfilesize
            // 
            this.lblattchfilesize.AutoSize = true;
            this.lblattchfilesize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblattchfilesize.Location = new System.Drawing.Point(23, 27);
            this.lblattchfilesize.Name = "lblattchfilesize";
            this.lblattchfilesize.Size = new System.Drawing.Size(49, 13);
            this.lblattchfilesize.TabIndex = 17;
            this.lblattchfilesize.Text = "File Size:";
            // 
            // grpRecipients
            // 
            this.grpRecipients.Controls.Add(this.panel15);
            this.grpRecipients.Controls.Add(this.btnAddRecipt);
            this.grpRecipients.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpRecipients.Location = new System.Drawing.Point(13, 180);
            this.grpRecipients.Name = "grpRecipients";
            this.grpRecipients.Size = new System.Drawing.Size(634, 194);
            this.grpRecipients.TabIndex = 14;
            this.grpRecipients.TabStop = false;
            this.grpRecipients.Text = "Recipients";
            // 
            // panel15
            // 
            this.panel15.Controls.Add(this.RecipientsGrid);
            this.panel15.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panel15.Location = new System.Drawing.Point(13, 49);
            this.panel15.Name = "panel15";
            this.panel15.Size = new System.Drawing.Size(615, 139);
            this.panel15.TabIndex = 37;
            // 
            // RecipientsGrid
            // 
            this.RecipientsGrid.AllowUserToAddRows = false;
            this.RecipientsGrid.AllowUserToDeleteRows = false;
            this.RecipientsGrid.AllowUserToOrderColumns = true;
            this.RecipientsGrid.AllowUserToResizeRows = false;
            dataGridViewCellStyle30.BackColor = System.Drawing.Color.WhiteSmoke;
            dataGridViewCellStyle30.SelectionBackColor = System.Drawing.Color.DarkGray;
            this.RecipientsGrid.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle30;
            this.RecipientsGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.RecipientsGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.RecipientsGrid.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle31.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle31.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle31.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle31.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle31.SelectionBackColor = System.Drawing.Color.DarkGray;
            dataGridViewCellStyle31.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle31.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.RecipientsGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle31;
            this.RecipientsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.RecipientsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn29,
            this.dataGridViewTextBoxColumn30,
            this.dataGridViewTextBoxColumn31,
            this.dataGridViewImageColumn2});
            dataGridViewCellStyle32.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle32.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle32.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle32.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle32.SelectionBackColor = System.Drawing.Color.DarkGray;
            dataGridViewCellStyle32.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle32.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.RecipientsGrid.DefaultCellStyle = dataGridViewCellStyle32;
            this.RecipientsGrid.Location = new System.Drawing.Point(0, 3);
            this.RecipientsGrid.Name = "RecipientsGrid";
            this.RecipientsGrid.RowHeadersVisible = false;
            this.RecipientsGrid.Size = new System.Drawing.Size(598, 133);
            this.RecipientsGrid.TabIndex = 36;
            this.RecipientsGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.RecipientsGrid_CellContentClick);
            // 
            // dataGridViewTextBoxColumn29
            // 
            this.dataGridViewTextBoxColumn29.FillWeight = 100.1718F;
            this.dataGridViewTextBoxColumn29.HeaderText = "From / To / Cc";
            this.dataGridViewTextBoxColumn29.Name = "dataGridViewTextBoxColumn29";
            this.dataGridViewTextBoxColumn29.ReadOnly = true;
            this.dataGridViewTextBoxColumn29.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewTextBoxColumn30
            // 
            this.dataGridViewTextBoxColumn30.FillWeight = 81.21828F;
            this.dataGridViewTextBoxColumn30.HeaderText = "Condition";
            this.dataGridViewTextBoxColumn30.Name = "dataGridViewTextBoxColumn30";
            this.dataGridViewTextBoxColumn30.ReadOnly = true;
            this.dataGridViewTextBoxColumn30.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewTextBoxColumn31
            // 
            this.dataGridViewTextBoxColumn31.FillWeight = 170.2816F;
            this.dataGridViewTextBoxColumn31.HeaderText = "Value";
            this.dataGridViewTextBoxColumn31.Name = "dataGridViewTextBoxColumn31";
            this.dataGridViewTextBoxColumn31.ReadOnly = true;
            this.dataGridViewTextBoxColumn31.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewImageColumn2
            // 
            this.dataGridViewImageColumn2.FillWeight = 48.32833F;
            this.dataGridViewImageColumn2.HeaderText = "";
            this.dataGridViewImageColumn2.Name = "dataGridViewImageColumn2";
            // 
            // btnAddRecipt
            // 
            this.btnAddRecipt.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnAddRecipt.Location = new System.Drawing.Point(12, 20);
            this.btnAddRecipt.Name = "btnAddRecipt";
            this.btnAddRecipt.Size = new System.Drawing.Size(75, 23);
            this.btnAddRecipt.TabIndex = 17;
            this.btnAddRecipt.Text = "&Add";
            this.btnAddRecipt.UseVisualStyleBackColor = true;
            this.btnAddRecipt.Click += new System.EventHandler(this.btnAddRecipt_Click);
            // 
            // grpBodyKeywords
            // 
            this.grpBodyKeywords.Controls.Add(this.cboBodyCriteria);
            this.grpBodyKeywords.Controls.Add(this.txtBodyCriteria);
            this.grpBodyKeywords.Controls.Add(this.label10);
            this.grpBodyKeywords.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpBodyKeywords.Location = new System.Drawing.Point(13, 180);
            this.grpBodyKeywords.Name = "grpBodyKeywords";
            this.grpBodyKeywords.Size = new System.Drawing.Size(634, 55);
            this.grpBodyKeywords.TabIndex = 13;
            this.grpBodyKeywords.TabStop = false;
            this.grpBodyKeywords.Text = "Body Criteria (Optional)";
            // 
            // cboBodyCriteria
            // 
            this.cboBodyCriteria.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboBodyCriteria.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboBodyCriteria.FormattingEnabled = true;
            this.cboBodyCriteria.Items.AddRange(new object[] {
            "All of these words",
            "Any of these words",
            "The Exact Phrase",
            "None of these words"});
            this.cboBodyCriteria.Location = new System.Drawing.Point(108, 22);
            this.cboBodyCriteria.Name = "cboBodyCriteria";
            this.cboBodyCriteria.Size = new System.Drawing.Size(175, 21);
            this.cboBodyCriteria.TabIndex = 8;
            // 
            // txtBodyCriteria
            // 
            this.txtBodyCriteria.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtBodyCriteria.Location = new System.Drawing.Point(300, 22);
            this.txtBodyCriteria.Name = "txtBodyCriteria";
            this.txtBodyCriteria.Size = new System.Drawing.Size(239, 21);
            this.txtBodyCriteria.TabIndex = 9;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label10.Location = new System.Drawing.Point(10, 26);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(96, 13);
            this.label10.TabIndex = 0;
            this.label10.Text = "Keywords Criteria:";
            // 
            // grpMailItemSize
            // 
            this.grpMailItemSize.Controls.Add(this.panel13);
            this.grpMailItemSize.Controls.Add(this.rbtnsizedistribution);
            this.grpMailItemSize.Controls.Add(this.rbtnspecifiedsizerange);
            this.grpMailItemSize.Controls.Add(this.rbtnwithoutsizerange);
            this.grpMailItemSize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpMailItemSize.Location = new System.Drawing.Point(13, 180);
            this.grpMailItemSize.Name = "grpMailItemSize";
            this.grpMailItemSize.Size = new System.Drawing.Size(634, 113);
            this.grpMailItemSize.TabIndex = 12;
            this.grpMailItemSize.TabStop = false;
            this.grpMailItemSize.Text = "Item Size";
            // 
            // panel13
            // 
            this.panel13.Controls.Add(this.label12);
            this.panel13.Controls.Add(this.cbotosize);
            this.panel13.Controls.Add(this.cbofromsize);
            this.panel13.Controls.Add(this.nudtosize);
            this.panel13.Controls.Add(this.nudfromsize);
            this.panel13.Controls.Add(this.cboItemSizeCriteria);
            this.panel13.Controls.Add(this.lblSize);
            this.panel13.Location = new System.Drawing.Point(36, 61);
            this.panel13.Name = "panel13";
            this.panel13.Size = new System.Drawing.Size(465, 29);
            this.panel13.TabIndex = 10;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.Location = new System.Drawing.Point(324, 7);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(25, 13);
            this.label12.TabIndex = 16;
            this.label12.Text = "and";
            // 
            // cbotosize
            // 
            this.cbotosize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbotosize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbotosize.FormattingEnabled = true;
            this.cbotosize.Items.AddRange(new object[] {
            "KB",
            "MB"});
            this.cbotosize.Location = new System.Drawing.Point(409, 4);
            this.cbotosize.Name = "cbotosize";
            this.cbotosize.Size = new System.Drawing.Size(50, 21);
            this.cbotosize.TabIndex = 16;
            // 
            // cbofromsize
            // 
            this.cbofromsize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbofromsize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbofromsize.FormattingEnabled = true;
            this.cbofromsize.Items.AddRange(new object[] {
            "KB",
            "MB"});
            this.cbofromsize.Location = new System.Drawing.Point(268, 4);
            this.cbofromsize.Name = "cbofromsize";
            this.cbofromsize.Size = new System.Drawing.Size(50, 21);
            this.cbofromsize.TabIndex = 14;
            // 
            // nudtosize
            // 
            this.nudtosize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nudtosize.Location = new System.Drawing.Point(361, 4);
            this.nudtosize.Name = "nudtosize";
            this.nudtosize.Size = new System.Drawing.Size(51, 21);
            this.nudtosize.TabIndex = 15;
            // 
            // nudfromsize
            // 
            this.nudfromsize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.nudfromsize.Location = new System.Drawing.Point(220, 4);
            this.nudfromsize.Name = "nudfromsize";
            this.nudfromsize.Size = new System.Drawing.Size(51, 21);
            this.nudfromsize.TabIndex = 13;
            // 
            // cboItemSizeCriteria
            // 
            this.cboItemSizeCriteria.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        }
    }
}
