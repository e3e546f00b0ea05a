/*
 * Windows Forms dialog that collects an export folder, file name and format. The constructor seeds
 * the folder as the error log's directory plus Export and shows a record-limit note when
 * Valuestore sets a limit. OK validates the inputs, optionally adds a time-stamped subfolder and
 * creates the folder. It then sets folderPathValue and filePath for the caller to read after
 * DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using MailSuite.Support;
namespace O365Planning.Common
{
    public class ExportFileDlg : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.Panel headerPanel;
        internal System.Windows.Forms.Label descriptionLabel;
        internal System.Windows.Forms.GroupBox headerSeparator;
        internal System.Windows.Forms.Label evalInfoLabel;
        internal System.Windows.Forms.Label fileFormatLabel;
        internal System.Windows.Forms.TextBox fileNameTextBox;
        internal System.Windows.Forms.Label fileNameLabel;
        internal System.Windows.Forms.TextBox pathTextBox;
        internal System.Windows.Forms.Label exportPathLabel;
        internal System.Windows.Forms.GroupBox separatorGroupBox;
        internal System.Windows.Forms.ComboBox fileTypeComboBox;
        public System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog1;
        public System.Windows.Forms.Button cmdBrowse;
        internal System.Windows.Forms.Button cancelButton;
        internal System.Windows.Forms.Button okButton;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.CheckBox chkTImeStamp;

        private string reportfilename = string.Empty;
        /// <summary>
        /// filePath and folderPathValue stay empty unless OK passes validation; Cancel closes the
        /// dialog through the form's CancelButton without setting them.
        /// </summary>
        public string filePath = string.Empty;
        public string folderPathValue = string.Empty;

        #region Constructor
        public ExportFileDlg(string reportName, string errorLogPath)
        {
            InitializeComponent();
            evalInfoLabel.Visible = true;
            // A nonzero limit replaces the designer's placeholder text with the licence type and
            // limit, so a limit of 100 reads "only the first 100 records". A limit of zero hides
            // the note.
            if (Valuestore.MigrationPlanningRecordsLimit != 0)
            {
                evalInfoLabel.Text = string.Format("Note: During {0} period, only the first {1} records will be exported.\r\n", Valuestore.gstrLicenseType, Valuestore.MigrationPlanningRecordsLimit);
            }
            else
            {
                evalInfoLabel.Visible = false;
            }
            // FileInfo throws on a null or empty errorLogPath. A log at ...\Logs\err.log gives the
            // default path ...\Logs\Export.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(errorLogPath);
            System.IO.DirectoryInfo objDirInfo = fileInfo.Directory;
            reportfilename = reportName;
            pathTextBox.Text = string.Format("{0}\\{1}", objDirInfo.FullName, @"Export");
            fileNameTextBox.Text = reportfilename;
            // Index 0 is HTML, the first item added in InitializeComponent.
            fileTypeComboBox.SelectedIndex = 0;
        }
        #endregion

        #region Implementation

        #region control events
        private void cmdBrowse_Click(object sender, EventArgs e)
        {
            // A new folder browser is created on each click, and cancelling it leaves the path
            // unchanged. Since pathTextBox is read-only, this is the only way the path changes.
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                pathTextBox.Text = fbd.SelectedPath;
            }
        }

        private void cmdOk_Click(object sender, EventArgs e)
        {
            // okButton has no DialogResult, so returning here keeps the dialog open with the error
            // icon beside the field.
            errorProvider1.Clear();
            if (pathTextBox.Text.Trim() == string.Empty)
            {
                errorProvider1.SetError(pathTextBox, "Export path cannot be empty");
                return;
            }
            if (fileNameTextBox.Text.Trim() == string.Empty)
            {
                errorProvider1.SetError(fileNameTextBox, "File name cannot be empty");
                return;
            }
            string folderpath = string.Empty;
            if (chkTImeStamp.Checked)
            {
                // The subfolder name uses dots and 24-hour time, so 14:05:09 gives "yyyy-MM-dd
                // 14.05.09" under the chosen path. The checkbox starts checked.
                string filename = DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss");
                folderpath = string.Format("{0}\\{1}", pathTextBox.Text, filename);
            }
            else
            {
                folderpath = pathTextBox.Text;
            }

            if (!System.IO.Directory.Exists(folderpath))
            {
                System.IO.Directory.CreateDirectory(folderpath);
            }

            // folder path, filepath
            folderPathValue = folderpath;
            // The extension is the combo text in upper case, e.g. folder\Report.CSV. ExporttoLocal
            // lowercases the extension it reads, so such a path selects the CSV writer.
            filePath = string.Format("{0}\\{1}.{2}", folderpath,
                fileNameTextBox.Text, fileTypeComboBox.Text);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }


        #endregion
        #endregion

        private void ExportFileDlg_Load(object sender, EventArgs e)
        {

        }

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
            this.headerPanel = new System.Windows.Forms.Panel();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.headerSeparator = new System.Windows.Forms.GroupBox();
            this.evalInfoLabel = new System.Windows.Forms.Label();
            this.fileFormatLabel = new System.Windows.Forms.Label();
            this.fileNameTextBox = new System.Windows.Forms.TextBox();
            this.fileNameLabel = new System.Windows.Forms.Label();
            this.pathTextBox = new System.Windows.Forms.TextBox();
            this.exportPathLabel = new System.Windows.Forms.Label();
            this.separatorGroupBox = new System.Windows.Forms.GroupBox();
            this.fileTypeComboBox = new System.Windows.Forms.ComboBox();
            this.FolderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.cmdBrowse = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.chkTImeStamp = new System.Windows.Forms.CheckBox();
            this.headerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.Controls.Add(this.descriptionLabel);
            this.headerPanel.Location = new System.Drawing.Point(13, 5);
            this.headerPanel.Name = "HeaderPanel";
            this.headerPanel.Size = new System.Drawing.Size(343, 35);
            this.headerPanel.TabIndex = 33;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.BackColor = System.Drawing.Color.Transparent;
            this.descriptionLabel.Location = new System.Drawing.Point(3, 4);
            this.descriptionLabel.Name = "lblDescription";
            this.descriptionLabel.Size = new System.Drawing.Size(337, 26);
            this.descriptionLabel.TabIndex = 1;
            this.descriptionLabel.Text = "Select the export path, format and file name for the report to be exported.";
            // 
            // headerSeparator
            // 
            this.headerSeparator.Location = new System.Drawing.Point(12, 38);
            this.headerSeparator.Name = "GroupBox1";
            this.headerSeparator.Size = new System.Drawing.Size(349, 4);
            this.headerSeparator.TabIndex = 29;
            this.headerSeparator.TabStop = false;
            // 
            // evalInfoLabel
            // 
            this.evalInfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.evalInfoLabel.Location = new System.Drawing.Point(18, 175);
            this.evalInfoLabel.Name = "lblEvalInfo";
            this.evalInfoLabel.Size = new System.Drawing.Size(336, 33);
            this.evalInfoLabel.TabIndex = 30;
            this.evalInfoLabel.Text = "Note: During evaluation, only the first 100 records will be exported.\r\n";
            // 
            // fileFormatLabel
            // 
            this.fileFormatLabel.AutoSize = true;
            this.fileFormatLabel.Location = new System.Drawing.Point(12, 78);
            this.fileFormatLabel.Name = "lblFileType";
            this.fileFormatLabel.Size = new System.Drawing.Size(64, 13);
            this.fileFormatLabel.TabIndex = 21;
            this.fileFormatLabel.Text = "File &Format: ";
            // 
            // fileNameTextBox
            // 
            this.fileNameTextBox.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.fileNameTextBox.Location = new System.Drawing.Point(91, 104);
            this.fileNameTextBox.MaxLength = 100;
            this.fileNameTextBox.Name = "txtFileName";
            this.fileNameTextBox.Size = new System.Drawing.Size(239, 20);
            this.fileNameTextBox.TabIndex = 24;
            // 
            // fileNameLabel
            // 
            this.fileNameLabel.AutoSize = true;
            this.fileNameLabel.Location = new System.Drawing.Point(12, 107);
            this.fileNameLabel.Name = "lblFileName";
            this.fileNameLabel.Size = new System.Drawing.Size(60, 13);
            this.fileNameLabel.TabIndex = 23;
            this.fileNameLabel.Text = "File &Name: ";
            // 
            // pathTextBox
            // 
            this.pathTextBox.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.pathTextBox.BackColor = System.Drawing.Color.White;
            this.pathTextBox.Location = new System.Drawing.Point(91, 49);
            this.pathTextBox.Name = "txtPath";
            this.pathTextBox.ReadOnly = true;
            this.pathTextBox.Size = new System.Drawing.Size(239, 20);
            this.pathTextBox.TabIndex = 19;
            // 
            // exportPathLabel
            // 
            this.exportPathLabel.AutoSize = true;
            this.exportPathLabel.Location = new System.Drawing.Point(12, 50);
            this.exportPathLabel.Name = "lblExportPath";
            this.exportPathLabel.Size = new System.Drawing.Size(68, 13);
            this.exportPathLabel.TabIndex = 18;
            this.exportPathLabel.Text = "E&xport Path: ";
            // 
            // separatorGroupBox
            // 
            this.separatorGroupBox.Location = new System.Drawing.Point(13, 165);
            this.separatorGroupBox.Name = "grpSep1";
            this.separatorGroupBox.Size = new System.Drawing.Size(349, 4);
            this.separatorGroupBox.TabIndex = 28;
            this.separatorGroupBox.TabStop = false;
            // 
            // fileTypeComboBox
            // 
            this.fileTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fileTypeComboBox.Items.AddRange(new object[] {
            "HTML",
            "CSV",
            "XLSX"});
            this.fileTypeComboBox.Location = new System.Drawing.Point(91, 75);
            this.fileTypeComboBox.Name = "cmbFileType";
            this.fileTypeComboBox.Size = new System.Drawing.Size(83, 21);
            this.fileTypeComboBox.TabIndex = 22;
            // 
            // cmdBrowse
            // 
            this.cmdBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdBrowse.Location = new System.Drawing.Point(332, 49);
            this.cmdBrowse.Name = "cmdBrowse";
            this.cmdBrowse.Size = new System.Drawing.Size(27, 19);
            this.cmdBrowse.TabIndex = 20;
            this.cmdBrowse.Text = "...";
            this.cmdBrowse.Click += new System.EventHandler(this.cmdBrowse_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(295, 217);
            this.cancelButton.Name = "cmdCancel";
            this.cancelButton.Size = new System.Drawing.Size(64, 23);
            this.cancelButton.TabIndex = 32;
            this.cancelButton.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.okButton.Location = new System.Drawing.Point(227, 217);
            this.okButton.Name = "cmdOk";
            this.okButton.Size = new System.Drawing.Size(64, 23);
            this.okButton.TabIndex = 31;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.cmdOk_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // chkTImeStamp
            // 
            this.chkTImeStamp.AutoSize = true;
            this.chkTImeStamp.Checked = true;
            this.chkTImeStamp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkTImeStamp.Location = new System.Drawing.Point(15, 144);
            this.chkTImeStamp.Name = "chkTImeStamp";
            this.chkTImeStamp.Size = new System.Drawing.Size(182, 17);
            this.chkTImeStamp.TabIndex = 34;
            this.chkTImeStamp.Text = "Export to &time-stamped sub-folder";
            this.chkTImeStamp.UseVisualStyleBackColor = true;
            // 
            // ExportFileDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(378, 252);
            this.Controls.Add(this.chkTImeStamp);
            this.Controls.Add(this.headerPanel);
            this.Controls.Add(this.headerSeparator);
            this.Controls.Add(this.evalInfoLabel);
            this.Controls.Add(this.fileFormatLabel);
            this.Controls.Add(this.fileNameTextBox);
            this.Controls.Add(this.fileNameLabel);
            this.Controls.Add(this.pathTextBox);
            this.Controls.Add(this.exportPathLabel);
            this.Controls.Add(this.separatorGroupBox);
            this.Controls.Add(this.fileTypeComboBox);
            this.Controls.Add(this.cmdBrowse);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportFileDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Export Report";
            this.Load += new System.EventHandler(this.ExportFileDlg_Load);
            this.headerPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
