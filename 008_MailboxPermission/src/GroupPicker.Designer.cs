namespace MailboxPermission
{
    partial class GroupPicker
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GroupPicker));
            this.pnlDescription = new System.Windows.Forms.Panel();
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.lblDescription = new System.Windows.Forms.Label();
            this.StatusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.lblProgress = new System.Windows.Forms.ToolStripStatusLabel();
            this.prgPorcess = new System.Windows.Forms.ToolStripProgressBar();
            this.TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lstReceipients = new System.Windows.Forms.ListView();
            this.colDisplayName = new System.Windows.Forms.ColumnHeader();
            this.colEmailAddress = new System.Windows.Forms.ColumnHeader();
            this.lblNoData = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.lblDataTime = new System.Windows.Forms.Label();
            this.lblDataCollectionTime = new System.Windows.Forms.Label();
            this.backgroundWorker2 = new System.ComponentModel.BackgroundWorker();
            this.imgListReports = new System.Windows.Forms.ImageList(this.components);
            this.btnRefresh = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.btnFind = new System.Windows.Forms.Button();
            this.txtFindText = new System.Windows.Forms.TextBox();
            this.drpGroups = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.pnlDescription.SuspendLayout();
            this.StatusStrip1.SuspendLayout();
            this.TableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlDescription
            // 
            this.pnlDescription.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlDescription.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlDescription.Controls.Add(this.GroupBox1);
            this.pnlDescription.Controls.Add(this.lblDescription);
            this.pnlDescription.Location = new System.Drawing.Point(2, 0);
            this.pnlDescription.Name = "DescriptionPanel";
            this.pnlDescription.Size = new System.Drawing.Size(584, 55);
            this.pnlDescription.TabIndex = 16;
            // 
            // GroupBox1
            // 
            this.GroupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.GroupBox1.Location = new System.Drawing.Point(0, 53);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(584, 2);
            this.GroupBox1.TabIndex = 3;
            this.GroupBox1.TabStop = false;
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.Transparent;
            this.lblDescription.Location = new System.Drawing.Point(3, 9);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(359, 32);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "Select the desired objects for which action has to be performed.";
            // 
            // StatusStrip1
            // 
            this.StatusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus,
            this.lblProgress,
            this.prgPorcess});
            this.StatusStrip1.Location = new System.Drawing.Point(0, 384);
            this.StatusStrip1.Name = "StatusStrip1";
            this.StatusStrip1.Size = new System.Drawing.Size(590, 22);
            this.StatusStrip1.SizingGrip = false;
            this.StatusStrip1.TabIndex = 18;
            this.StatusStrip1.Text = "StatusStrip1";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = false;
            this.lblStatus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lblStatus.Name = "SelectedObjectLabel";
            this.lblStatus.Size = new System.Drawing.Size(180, 17);
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblProgress
            // 
            this.lblProgress.AutoSize = false;
            this.lblProgress.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.lblProgress.Name = "ProgressLabel";
            this.lblProgress.Size = new System.Drawing.Size(293, 17);
            this.lblProgress.Spring = true;
            this.lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // prgPorcess
            // 
            this.prgPorcess.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.prgPorcess.AutoSize = false;
            this.prgPorcess.Name = "ProgressBar";
            this.prgPorcess.Size = new System.Drawing.Size(100, 16);
            this.prgPorcess.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // TableLayoutPanel1
            // 
            this.TableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.TableLayoutPanel1.ColumnCount = 2;
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Controls.Add(this.btnOk, 0, 0);
            this.TableLayoutPanel1.Controls.Add(this.btnCancel, 1, 0);
            this.TableLayoutPanel1.Location = new System.Drawing.Point(440, 352);
            this.TableLayoutPanel1.Name = "TableLayoutPanel1";
            this.TableLayoutPanel1.RowCount = 1;
            this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.TableLayoutPanel1.Size = new System.Drawing.Size(146, 29);
            this.TableLayoutPanel1.TabIndex = 15;
            // 
            // btnOk
            // 
            this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(3, 3);
            this.btnOk.Name = "OK_Button";
            this.btnOk.Size = new System.Drawing.Size(67, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(76, 3);
            this.btnCancel.Name = "Cancel_Button";
            this.btnCancel.Size = new System.Drawing.Size(67, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Cancel";
            // 
            // lstReceipients
            // 
            this.lstReceipients.CheckBoxes = true;
            this.lstReceipients.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colDisplayName,
            this.colEmailAddress});
            this.lstReceipients.FullRowSelect = true;
            this.lstReceipients.HideSelection = false;
            this.lstReceipients.Location = new System.Drawing.Point(0, 125);
            this.lstReceipients.MultiSelect = false;
            this.lstReceipients.Name = "RecipientsListview";
            this.lstReceipients.Size = new System.Drawing.Size(586, 225);
            this.lstReceipients.TabIndex = 17;
            this.lstReceipients.UseCompatibleStateImageBehavior = false;
            this.lstReceipients.View = System.Windows.Forms.View.Details;
            this.lstReceipients.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lstReceipients_ItemChecked);
            this.lstReceipients.SelectedIndexChanged += new System.EventHandler(this.lstReceipients_SelectedIndexChanged);
            // 
            // colDisplayName
            // 
            this.colDisplayName.Text = "Display Name";
            this.colDisplayName.Width = 250;
            // 
            // colEmailAddress
            // 
            this.colEmailAddress.Text = "Email Address";
            this.colEmailAddress.Width = 330;
            // 
            // lblNoData
            // 
            this.lblNoData.BackColor = System.Drawing.SystemColors.Window;
            this.lblNoData.Location = new System.Drawing.Point(153, 154);
            this.lblNoData.Name = "NoDataLabel";
            this.lblNoData.Size = new System.Drawing.Size(162, 18);
            this.lblNoData.TabIndex = 19;
            this.lblNoData.Text = "There are no objects to select.";
            this.lblNoData.Visible = false;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // chkSelectAll
            // 
            this.chkSelectAll.AutoSize = true;
            this.chkSelectAll.Enabled = false;
            this.chkSelectAll.Location = new System.Drawing.Point(4, 356);
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.Size = new System.Drawing.Size(70, 17);
            this.chkSelectAll.TabIndex = 20;
            this.chkSelectAll.Text = "Select All";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            this.chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged);
            // 
            // lblDataTime
            // 
            this.lblDataTime.AutoSize = true;
            this.lblDataTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDataTime.Location = new System.Drawing.Point(7, 63);
            this.lblDataTime.Name = "lblDataTime";
            this.lblDataTime.Size = new System.Drawing.Size(111, 13);
            this.lblDataTime.TabIndex = 21;
            this.lblDataTime.Text = "Enumeration time:";
            // 
            // lblDataCollectionTime
            // 
            this.lblDataCollectionTime.AutoSize = true;
            this.lblDataCollectionTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDataCollectionTime.Location = new System.Drawing.Point(131, 63);
            this.lblDataCollectionTime.Name = "lblDataCollectionTime";
            this.lblDataCollectionTime.Size = new System.Drawing.Size(79, 13);
            this.lblDataCollectionTime.TabIndex = 22;
            this.lblDataCollectionTime.Text = "Enumerating...";
            // 
            // backgroundWorker2
            // 
            this.backgroundWorker2.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker2_DoWork);
            this.backgroundWorker2.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker2_RunWorkerCompleted);
            // 
            // imgListReports
            // 
            this.imgListReports.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imgListReports.ImageSize = new System.Drawing.Size(16, 16);
            this.imgListReports.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            // 
            // btnRefresh
            // 
            this.btnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btnRefresh.Image")));
            this.btnRefresh.Location = new System.Drawing.Point(260, 57);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(33, 23);
            this.btnRefresh.TabIndex = 25;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click_1);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(345, 63);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(39, 13);
            this.label2.TabIndex = 37;
            this.label2.Text = "&Find...";
            // 
            // btnFind
            // 
            this.btnFind.Image = ((System.Drawing.Image)(resources.GetObject("btnFind.Image")));
            this.btnFind.Location = new System.Drawing.Point(552, 57);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(33, 25);
            this.btnFind.TabIndex = 36;
            this.btnFind.UseVisualStyleBackColor = true;
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // txtFindText
            // 
            this.txtFindText.Location = new System.Drawing.Point(386, 60);
            this.txtFindText.Name = "txtFindText";
            this.txtFindText.Size = new System.Drawing.Size(160, 20);
            this.txtFindText.TabIndex = 35;
            // 
            // drpGroups
            // 
            this.drpGroups.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.drpGroups.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpGroups.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.drpGroups.FormattingEnabled = true;
            this.drpGroups.Location = new System.Drawing.Point(134, 92);
            this.drpGroups.Name = "drpGroups";
            this.drpGroups.Size = new System.Drawing.Size(410, 22);
            this.drpGroups.TabIndex = 39;
            this.drpGroups.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.drpGroups_DrawItem);
            this.drpGroups.SelectedIndexChanged += new System.EventHandler(this.drpGroups_SelectedIndexChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(63, 95);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(50, 13);
            this.label9.TabIndex = 38;
            this.label9.Text = "Groups:";
            // 
            // GroupPicker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(590, 406);
            this.Controls.Add(this.drpGroups);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.txtFindText);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.lblDataCollectionTime);
            this.Controls.Add(this.lblDataTime);
            this.Controls.Add(this.chkSelectAll);
            this.Controls.Add(this.pnlDescription);
            this.Controls.Add(this.StatusStrip1);
            this.Controls.Add(this.TableLayoutPanel1);
            this.Controls.Add(this.lstReceipients);
            this.Controls.Add(this.lblNoData);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GroupPicker";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Group Picker";
            this.Load += new System.EventHandler(this.EnumerateRecipientsDialog_Load);
            this.pnlDescription.ResumeLayout(false);
            this.StatusStrip1.ResumeLayout(false);
            this.StatusStrip1.PerformLayout();
            this.TableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        internal System.Windows.Forms.Panel pnlDescription;
        internal System.Windows.Forms.GroupBox GroupBox1;
        internal System.Windows.Forms.Label lblDescription;
        internal System.Windows.Forms.StatusStrip StatusStrip1;
        internal System.Windows.Forms.ToolStripStatusLabel lblStatus;
        internal System.Windows.Forms.ToolStripStatusLabel lblProgress;
        internal System.Windows.Forms.ToolStripProgressBar prgPorcess;
        internal System.Windows.Forms.TableLayoutPanel TableLayoutPanel1;
        internal System.Windows.Forms.Button btnOk;
        internal System.Windows.Forms.Button btnCancel;
        internal System.Windows.Forms.ListView lstReceipients;
        internal System.Windows.Forms.Label lblNoData;
        private System.Windows.Forms.ColumnHeader colDisplayName;
        private System.Windows.Forms.ColumnHeader colEmailAddress;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.Windows.Forms.CheckBox chkSelectAll;
        private System.Windows.Forms.Label lblDataTime;
        private System.Windows.Forms.Label lblDataCollectionTime;
        private System.ComponentModel.BackgroundWorker backgroundWorker2;
        public System.Windows.Forms.ImageList imgListReports;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnFind;
        private System.Windows.Forms.TextBox txtFindText;
        private System.Windows.Forms.ComboBox drpGroups;
        private System.Windows.Forms.Label label9;
    }
}
