/*
 * Presents a modal dialog in which the user picks an export folder, file name, file format and
 * report layout, and writes those choices back into the ExportSettingsInfo object given to the
 * constructor. The constructor builds the controls, wires the event handlers and stores the
 * settings object. On Load the format list is rebuilt, and LoadExportDetails fills the fields from
 * the settings and shrinks the form to hide unused sections. cmdOk_Click validates the input, may
 * create a time-stamped subfolder, and checks for an existing file or Access table through
 * late-bound ADOX and ADODB objects. It then fills the settings object and closes with
 * DialogResult.OK, so the caller reads the results from that same object.
 */
#region Using directives

using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

#endregion

namespace Pelvera.ReportServices
{
    public class ExportOptions : System.Windows.Forms.Form
    {
        #region Variables
        /// <summary>
        /// Backing field for _exporSettingsInfo. LoadExportDetails reads it to fill the controls
        /// and cmdOk_Click writes the user's choices into it.
        /// </summary>
        ExportSettingsInfo __exporSettingsInfo;

        /// <summary>
        /// Module name passed to mGlob.WriteToLog by every catch block that logs. The constructor
        /// gives it its value.
        /// </summary>
        string g_Module = string.Empty;
        string g_Err = string.Empty;
        /// <summary>
        /// Receives the report name from the settings in LoadExportDetails before it is copied into
        /// FileNameWithoutExt.
        /// </summary>
        string g_stemp = string.Empty;
        /// <summary>
        /// Set to empty in the constructor and copied into txtTableName when the selected format
        /// text is MDB.
        /// </summary>
        string g_stempTableName = string.Empty;
        /// <summary>
        /// Folder shown in txtPath, computed in LoadExportDetails from ApplicationDirectoryPath.
        /// </summary>
        string FilePath = string.Empty;
        string FileNameWithoutExt = string.Empty;
        #endregion

        #region Controls
        /// <summary>
        /// Dispose only disposes this container when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.Label lblExcelVersion;
        internal System.Windows.Forms.ComboBox cmbExcelVersion;
        internal System.Windows.Forms.CheckBox chkExporttoTimeStampFolder;
        internal System.Windows.Forms.Panel HeaderPanel;
        internal System.Windows.Forms.Label lblDescription;
        internal System.Windows.Forms.GroupBox GroupBox1;
        internal System.Windows.Forms.Label lblEvalInfo;
        internal System.Windows.Forms.TextBox txtTableName;
        internal System.Windows.Forms.Label lblTableName;
        internal System.Windows.Forms.Label lblFileType;
        internal System.Windows.Forms.TextBox txtFileName;
        internal System.Windows.Forms.Label lblFileName;
        internal System.Windows.Forms.TextBox txtPath;
        internal System.Windows.Forms.Label lblExportPath;
        internal System.Windows.Forms.GroupBox grpSep1;
        internal System.Windows.Forms.ComboBox cmbFileType;
        public System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog1;
        public System.Windows.Forms.Button cmdBrowse;
        internal System.Windows.Forms.Button cmdCancel;
        internal System.Windows.Forms.Button cmdOk;
        internal System.Windows.Forms.GroupBox grpReportFormat;
        internal System.Windows.Forms.RadioButton rdoSection;
        internal System.Windows.Forms.RadioButton rdoRowData;
        internal System.Windows.Forms.TextBox txtEvalInfo;
        #endregion

        #region Properties
        /// <summary>
        /// The caller hands the settings in through the constructor and reads them back here after
        /// the dialog closes. Load dereferences it with no null check, so a null value makes Load
        /// throw and log the error.
        /// </summary>
        public ExportSettingsInfo _exporSettingsInfo
        {
            get { return __exporSettingsInfo; }
            set { __exporSettingsInfo = value; }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Standard form dispose: managed components are released only when disposing is true, then
        /// the base form cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Designer layout. Load replaces the cmbFileType items set here. The Excel version
        /// controls start hidden, and LoadExportDetails hides lblEvalInfo, which sits under
        /// txtEvalInfo, and repositions or hides controls that overlap grpReportFormat.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.lblExportPath = new System.Windows.Forms.Label();
            this.cmdOk = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdBrowse = new System.Windows.Forms.Button();
            this.FolderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.lblFileName = new System.Windows.Forms.Label();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.lblFileType = new System.Windows.Forms.Label();
            this.cmbFileType = new System.Windows.Forms.ComboBox();
            this.grpSep1 = new System.Windows.Forms.GroupBox();
            this.lblTableName = new System.Windows.Forms.Label();
            this.txtTableName = new System.Windows.Forms.TextBox();
            this.lblEvalInfo = new System.Windows.Forms.Label();
            this.GroupBox1 = new System.Windows.Forms.GroupBox();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.lblDescription = new System.Windows.Forms.Label();
            this.chkExporttoTimeStampFolder = new System.Windows.Forms.CheckBox();
            this.cmbExcelVersion = new System.Windows.Forms.ComboBox();
            this.lblExcelVersion = new System.Windows.Forms.Label();
            this.grpReportFormat = new System.Windows.Forms.GroupBox();
            this.rdoSection = new System.Windows.Forms.RadioButton();
            this.rdoRowData = new System.Windows.Forms.RadioButton();
            this.txtEvalInfo = new System.Windows.Forms.TextBox();
            this.HeaderPanel.SuspendLayout();
            this.grpReportFormat.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblExportPath
            // 
            this.lblExportPath.AutoSize = true;
            this.lblExportPath.Location = new System.Drawing.Point(0, 45);
            this.lblExportPath.Name = "lblExportPath";
            this.lblExportPath.Size = new System.Drawing.Size(68, 13);
            this.lblExportPath.TabIndex = 0;
            this.lblExportPath.Text = "E&xport Path: ";
            // 
            // cmdOk
            // 
            this.cmdOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cmdOk.Location = new System.Drawing.Point(238, 268);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new System.Drawing.Size(64, 23);
            this.cmdOk.TabIndex = 12;
            this.cmdOk.Text = "&OK";
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(308, 268);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(64, 23);
            this.cmdCancel.TabIndex = 13;
            this.cmdCancel.Text = "&Cancel";
            // 
            // cmdBrowse
            // 
            this.cmdBrowse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdBrowse.Location = new System.Drawing.Point(336, 44);
            this.cmdBrowse.Name = "cmdBrowse";
            this.cmdBrowse.Size = new System.Drawing.Size(27, 19);
            this.cmdBrowse.TabIndex = 2;
            this.cmdBrowse.Text = "...";
            // 
            // txtPath
            // 
            this.txtPath.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.txtPath.BackColor = System.Drawing.Color.White;
            this.txtPath.Location = new System.Drawing.Point(74, 44);
            this.txtPath.Name = "txtPath";
            this.txtPath.ReadOnly = true;
            this.txtPath.Size = new System.Drawing.Size(255, 20);
            this.txtPath.TabIndex = 1;
            // 
            // lblFileName
            // 
            this.lblFileName.AutoSize = true;
            this.lblFileName.Location = new System.Drawing.Point(0, 94);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Size = new System.Drawing.Size(60, 13);
            this.lblFileName.TabIndex = 5;
            this.lblFileName.Text = "File &Name: ";
            // 
            // txtFileName
            // 
            this.txtFileName.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.txtFileName.Location = new System.Drawing.Point(74, 91);
            this.txtFileName.MaxLength = 100;
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(244, 20);
            this.txtFileName.TabIndex = 6;
            // 
            // lblFileType
            // 
            this.lblFileType.AutoSize = true;
            this.lblFileType.Location = new System.Drawing.Point(0, 69);
            this.lblFileType.Name = "lblFileType";
            this.lblFileType.Size = new System.Drawing.Size(64, 13);
            this.lblFileType.TabIndex = 3;
            this.lblFileType.Text = "File &Format: ";
            // 
            // cmbFileType
            // 
            this.cmbFileType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbFileType.Items.AddRange(new object[] {
            "HTML",
            "CSV",
            "XLSX"});
            this.cmbFileType.Location = new System.Drawing.Point(74, 66);
            this.cmbFileType.Name = "cmbFileType";
            this.cmbFileType.Size = new System.Drawing.Size(83, 21);
            this.cmbFileType.TabIndex = 4;
            // 
            // grpSep1
            // 
            this.grpSep1.Location = new System.Drawing.Point(3, 214);
            this.grpSep1.Name = "grpSep1";
            this.grpSep1.Size = new System.Drawing.Size(365, 4);
            this.grpSep1.TabIndex = 10;
            this.grpSep1.TabStop = false;
            // 
            // lblTableName
            // 
            this.lblTableName.AutoSize = true;
            this.lblTableName.Location = new System.Drawing.Point(-1, 119);
            this.lblTableName.Name = "lblTableName";
            this.lblTableName.Size = new System.Drawing.Size(71, 13);
            this.lblTableName.TabIndex = 7;
            this.lblTableName.Text = "Ta&ble Name: ";
            // 
            // txtTableName
            // 
            this.txtTableName.Location = new System.Drawing.Point(74, 115);
            this.txtTableName.MaxLength = 50;
            this.txtTableName.Name = "txtTableName";
            this.txtTableName.Size = new System.Drawing.Size(244, 20);
            this.txtTableName.TabIndex = 8;
            // 
            // lblEvalInfo
            // 
            this.lblEvalInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblEvalInfo.Location = new System.Drawing.Point(8, 224);
            this.lblEvalInfo.Name = "lblEvalInfo";
            this.lblEvalInfo.Size = new System.Drawing.Size(365, 30);
            this.lblEvalInfo.TabIndex = 11;
            this.lblEvalInfo.Text = "Note:";
            // 
            // GroupBox1
            // 
            this.GroupBox1.Location = new System.Drawing.Point(0, 33);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(375, 4);
            this.GroupBox1.TabIndex = 10;
            this.GroupBox1.TabStop = false;
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.Controls.Add(this.lblDescription);
            this.HeaderPanel.Location = new System.Drawing.Point(1, 0);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(375, 35);
            this.HeaderPanel.TabIndex = 15;
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.Transparent;
            this.lblDescription.Location = new System.Drawing.Point(-1, 4);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(340, 26);
            this.lblDescription.TabIndex = 1;
            this.lblDescription.Text = "Select the export path, format and file name for the report to be exported.";
            // 
            // chkExporttoTimeStampFolder
            // 
            this.chkExporttoTimeStampFolder.AutoSize = true;
            this.chkExporttoTimeStampFolder.Checked = true;
            this.chkExporttoTimeStampFolder.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkExporttoTimeStampFolder.Location = new System.Drawing.Point(3, 188);
            this.chkExporttoTimeStampFolder.Name = "chkExporttoTimeStampFolder";
            this.chkExporttoTimeStampFolder.Size = new System.Drawing.Size(182, 17);
            this.chkExporttoTimeStampFolder.TabIndex = 9;
            this.chkExporttoTimeStampFolder.Text = "Export to &time-stamped sub-folder";
            this.chkExporttoTimeStampFolder.UseVisualStyleBackColor = true;
            // 
            // cmbExcelVersion
            // 
            this.cmbExcelVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbExcelVersion.Items.AddRange(new object[] {
            "Pre-Excel 2007",
            "Excel 2007 and above"});
            this.cmbExcelVersion.Location = new System.Drawing.Point(301, 67);
            this.cmbExcelVersion.Name = "cmbExcelVersion";
            this.cmbExcelVersion.Size = new System.Drawing.Size(16, 21);
            this.cmbExcelVersion.TabIndex = 17;
            this.cmbExcelVersion.Visible = false;
            // 
            // lblExcelVersion
            // 
            this.lblExcelVersion.Location = new System.Drawing.Point(317, 70);
            this.lblExcelVersion.Name = "lblExcelVersion";
            this.lblExcelVersion.Size = new System.Drawing.Size(12, 12);
            this.lblExcelVersion.TabIndex = 16;
            this.lblExcelVersion.Text = "Version: ";
            this.lblExcelVersion.Visible = false;
            // 
            // grpReportFormat
            // 
            this.grpReportFormat.Controls.Add(this.rdoSection);
            this.grpReportFormat.Controls.Add(this.rdoRowData);
            this.grpReportFormat.Location = new System.Drawing.Point(3, 115);
            this.grpReportFormat.Name = "grpReportFormat";
            this.grpReportFormat.Size = new System.Drawing.Size(370, 67);
            this.grpReportFormat.TabIndex = 21;
            this.grpReportFormat.TabStop = false;
            this.grpReportFormat.Text = "Report Format";
            // 
            // rdoSection
            // 
            this.rdoSection.AutoSize = true;
            this.rdoSection.Location = new System.Drawing.Point(6, 19);
            this.rdoSection.Name = "rdoSection";
            this.rdoSection.Size = new System.Drawing.Size(287, 17);
            this.rdoSection.TabIndex = 18;
            this.rdoSection.TabStop = true;
            this.rdoSection.Text = "Show each category of the report as a separate section";
            this.rdoSection.UseVisualStyleBackColor = true;
            // 
            // rdoRowData
            // 
            this.rdoRowData.AutoSize = true;
            this.rdoRowData.Location = new System.Drawing.Point(6, 42);
            this.rdoRowData.Name = "rdoRowData";
            this.rdoRowData.Size = new System.Drawing.Size(286, 17);
            this.rdoRowData.TabIndex = 19;
            this.rdoRowData.TabStop = true;
            this.rdoRowData.Text = "Show all categories of the report as a single row of data";
            this.rdoRowData.UseVisualStyleBackColor = true;
            // 
            // txtEvalInfo
            // 
            this.txtEvalInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtEvalInfo.Location = new System.Drawing.Point(9, 224);
            this.txtEvalInfo.Multiline = true;
            this.txtEvalInfo.Name = "txtEvalInfo";
            this.txtEvalInfo.ReadOnly = true;
            this.txtEvalInfo.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtEvalInfo.Size = new System.Drawing.Size(359, 38);
            this.txtEvalInfo.TabIndex = 22;
            this.txtEvalInfo.Text = "Note:  This Evaluation Version exports only 10 records.\r\n";
            // 
            // ExportOptions
            // 
            this.AcceptButton = this.cmdOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(374, 292);
            this.Controls.Add(this.txtEvalInfo);
            this.Controls.Add(this.grpReportFormat);
            this.Controls.Add(this.lblExcelVersion);
            this.Controls.Add(this.cmbExcelVersion);
            this.Controls.Add(this.chkExporttoTimeStampFolder);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.GroupBox1);
            this.Controls.Add(this.lblEvalInfo);
            this.Controls.Add(this.txtTableName);
            this.Controls.Add(this.lblTableName);
            this.Controls.Add(this.lblFileType);
            this.Controls.Add(this.txtFileName);
            this.Controls.Add(this.lblFileName);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.lblExportPath);
            this.Controls.Add(this.grpSep1);
            this.Controls.Add(this.cmbFileType);
            this.Controls.Add(this.cmdBrowse);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOk);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExportOptions";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Export";
            this.HeaderPanel.ResumeLayout(false);
            this.grpReportFormat.ResumeLayout(false);
            this.grpReportFormat.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        # region frmExportOptions_Load
        /// <summary>
        /// Clears and refills the format list so that SQL appears only when IncludeSQLFormat is
        /// true, then fills the other fields. An exception is logged and the dialog stays open with
        /// whatever state it reached.
        /// </summary>
        private void frmExportOptions_Load(object sender, System.EventArgs e)
        {
            try
            {
                cmbFileType.Items.Clear();
                cmbFileType.Items.Add("HTML");
                cmbFileType.Items.Add("CSV");
                cmbFileType.Items.Add("XLSX");
                if (_exporSettingsInfo.IncludeSQLFormat == true)
                    cmbFileType.Items.Add("SQL");
                // LoadExportDetails does not read its two arguments, so empty strings are passed.
                LoadExportDetails("","");
                
                
            }
            catch (Exception ex)
            {
                // Information.Err().Number takes the error number from the caught exception so it
                // can be logged with the message.
                int errorNum = Information.Err().Number;
                mGlob.WriteToLog(errorNum.ToString(), ex.Message, g_Module, "Load");
            }
        }
        #endregion
        # region cmdOk_Click
        /// <summary>
        /// Validates the fields in a fixed order: path, then file name, then characters, then table
        /// name. The first failure shows a message, focuses the offending control and returns,
        /// leaving the dialog open. Only when every check passes are the settings filled and the
        /// form closed with OK.
        /// </summary>
        public void cmdOk_Click(object sender, System.EventArgs e)
        {
            int i;
            string fileName = string.Empty;
            string exportFormat = string.Empty;
            string exportPath = string.Empty;
            string invalidchar = string.Empty;
            string invalidchars = string.Empty;
            string invalidChars = string.Empty;          
            string dirExportPath = string.Empty;
            string tableName = string.Empty;
            exportPath = "";
            // Three character sets. invalidchar applies to file names for non-MDB formats,
            // invalidChars adds ';' for MDB file names, and invalidchars applies to table names.
            invalidchar = "/\\|<>*?:\"";
            invalidchars = "`![]'.\"";
            invalidChars = "/\\|<>*?:;\"";
            try
            {
                fileName = Strings.Trim(txtFileName.Text);
                exportFormat = cmbFileType.Text;
                exportPath = Strings.Trim(txtPath.Text);
                tableName = Strings.Trim(this.txtTableName.Text);

                // Drops one trailing backslash so the later concatenations with "\" do not double
                // it. For example, "C:\Out\" becomes "C:\Out".
                if (exportPath.EndsWith(@"\"))
                {
                    exportPath = Strings.Mid(exportPath, 1, (Strings.Len(exportPath) - 1));
                }
                if (string.Compare(exportPath, "", false) == 0)
                {
                    MessageBox.Show("Specify a valid export path.", mGlob.ProductShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    txtPath.Focus();
                    return;
                }
                else if ((System.IO.Directory.Exists(exportPath) == false))
                {
                    MessageBox.Show("The given export path does not exist. Select or enter a valid export path.", mGlob.ProductShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    txtPath.Focus();
                    return;
                }
                else if (string.Compare(fileName, "",false) == 0)
                {
                    MessageBox.Show("Specify a valid file name.", mGlob.ProductShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    txtFileName.Focus();
                    return;
                }
                else if (Strings.Len(fileName) > 100)
                {
                    MessageBox.Show("The file name you specified is invalid or too long.", mGlob.ProductShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    txtFileName.Focus();
                    return;
                }

                // Strings.Mid is 1-based, so the loop runs from 1 to the set's length and tests
                // one character each pass. A tab anywhere also fails. For example, "Q1:Sales" is
                // rejected on ':'.
                if (string.Compare(exportFormat, "MDB") != 0)
                {
                    for (i = 1; i <= Strings.Len(invalidchar); i++)
                    {
                        if (Strings.InStr(fileName, Strings.Mid(invalidchar, i, 1), CompareMethod.Binary) > 0 || Strings.InStr(fileName, "\t", CompareMethod.Binary) > 0)
                        {
                            MessageBox.Show("File Name cannot contain the following characters: \r\n" + invalidchar, mGlob.ProductShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            txtFileName.Focus();
                            return;
                        }
                    }
                }
                else
                {
                    for (i = 1; i <= Strings.Len(invalidChars); i++)
                    {
                        if (Strings.InStr(fileName, Strings.Mid(invalidChars, i, 1), CompareMethod.Binary) > 0 || Strings.InStr(fileName, "\t", CompareMethod.Binary) > 0)
                        {
                            MessageBox.Show("File Name cannot contain the following characters: \r\n" + invalidChars, mGlob.ProductShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            txtFileName.Focus();
                            return;
                        }
                    }
                }


                // The table name rules apply only when the format text is MDB, because only that
                // path writes into a table inside an existing file.
                if (string.Compare(exportFormat, "MDB") == 0)
                {
                    if (string.Compare(tableName, "") == 0)
                    {
                        MessageBox.Show("Specify a valid table name.", mGlob.Productname, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        txtTableName.Focus();
                        return;
                    }
                    for (i = 1; i <= Strings.Len(invalidchars); i++)
                    {
                        if (Strings.InStr(tableName, Strings.Mid(invalidchars, i, 1), CompareMethod.Binary) > 0 || Strings.InStr(tableName, "\t", CompareMethod.Binary) > 0)
                        {
                            MessageBox.Show("Table Name cannot contain the following characters: \r\n" + invalidchars, mGlob.ProductShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            txtTableName.Focus();
                            return;
                        }
                    }
                    // txtTableName.MaxLength is also 50, so this check only matters for text set
                    // by code.
                    if (tableName.Length > 50)
                    {
                        MessageBox.Show("Table name cannot exceed 50 characters. Specify a different name.", mGlob.ProductShortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        txtTableName.Focus();
                        return;
                    }
                }
                //>--- Prepare export folder
                if (chkExporttoTimeStampFolder.Checked == true)
                {
                    // Builds a subfolder named year-month-day hour.minute.second. Each part is
                    // formatted with "00", so 9 hours and 5 minutes give "09.05", while the year
                    // keeps all its digits. DateAndTime.Now is read separately for each part.
                    exportPath = exportPath + @"\" + DateAndTime.Now.Year.ToString("00") + "-" + DateAndTime.Now.Month.ToString("00") + "-" + DateAndTime.Now.Day.ToString("00") + " " + DateAndTime.Now.Hour.ToString("00") + "." + DateAndTime.Now.Minute.ToString("00") + "." + DateAndTime.Now.Second.ToString("00");
                    // The folder is not created for SQL, because that format disables the path and
                    // file name controls.
                    if(!string.Equals(exportFormat, "SQL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if ((System.IO.Directory.Exists(exportPath) == false))
                            System.IO.Directory.CreateDirectory(exportPath);
                    }
                }
                dirExportPath = "";
                // These settings are written before the overwrite checks below. If the user
                // declines to overwrite, the method returns with these fields already changed.
                _exporSettingsInfo.ApplicationDirectoryPath = exportPath;
                _exporSettingsInfo.ReportName = fileName;
                _exporSettingsInfo.XLSVersion = cmbExcelVersion.Text;
                _exporSettingsInfo.ExportFormat = exportFormat;
                {
                    // The format text doubles as the file extension. For example, folder "C:\Out",
                    // name "Sales" and format "CSV" give "C:\Out\Sales.CSV".
                    dirExportPath = exportPath + @"\" + fileName + "." + exportFormat;
                }

                // For MDB an existing file is expected: only a clashing table triggers a prompt,
                // and OK then drops that table. For other formats the whole file clashes and the
                // user must confirm replacing it.
                if ((System.IO.File.Exists(dirExportPath) == true))
                {
                    string sExportFormat;
                    sExportFormat = exportFormat;
                    if (string.Compare(sExportFormat, "MDB") == 0)
                    {
                        if ((TableExists(dirExportPath, tableName) == true))
                        {
                            if ((MessageBox.Show("A table with the name " + Quotes(tableName) + " already exists. Do you want to replace it?", mGlob.ProductShortName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No))
                            {
                                txtTableName.Focus();
                                return;
                            }
                            else
                            {
                                if ((OverWriteExistingTable(dirExportPath, tableName) == false))
                                {
                                    txtTableName.Focus();
                                    return;
                                }
                            }
                        }
                    }
                        //>--- Check for overwrite existing file
                        else if ((MessageBox.Show("A file with the name " + Quotes(fileName + "." + exportFormat) + " already exists in the given path. Would you like to replace it?", mGlob.ProductShortName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No))
                    {
                        // Declining leaves the dialog open with the settings already updated
                        // above.
                        return;
                    }
                }
                this.Cursor = Cursors.WaitCursor;
                // On a modal dialog, setting DialogResult already ends the modal loop. IsSingleRow
                // is still assigned before control returns to the caller.
                this.DialogResult = DialogResult.OK;
                this.Cursor = Cursors.Default;
                // With the record-format group hidden, rdoRowData is unchecked, so IsSingleRow
                // becomes false.
                if (this.rdoRowData.Checked)
                    _exporSettingsInfo.IsSingleRow = true;
                else
                {
                    _exporSettingsInfo.IsSingleRow = false;
                }
                this.Close();
            }
            catch (Exception ex)
            {
                // Any unexpected exception is logged and the dialog closes with Cancel, so the
                // caller sees no export request.
                mGlob.WriteToLog(Conversions.ToString(Information.Err().Number), Information.Err().Description, g_Module, "cmdOk_Click");
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        #endregion

        #region Add Directory Sec.
        /// <summary>
        /// Adds an Allow FullControl rule for the World SID to the folder's ACL. With
        /// ContainerInherit, ObjectInherit and InheritOnly, the rule applies to subfolders and
        /// files created inside, not to the folder entry itself. folderPath is passed by ref but
        /// not reassigned.
        /// </summary>
        public void AddDirectorySecurity(ref string folderPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(folderPath);
            System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl();

            System.Security.AccessControl.FileSystemAccessRule fileRule;
            fileRule = new System.Security.AccessControl.FileSystemAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow);
            dSecurity.AddAccessRule(fileRule);
            dInfo.SetAccessControl(dSecurity);
        }
        #endregion

        #region cmdBrowse_Click
        /// <summary>
        /// txtPath is read-only, so this dialog is the only way to change the path from the UI. If
        /// the browser is cancelled, the path is unchanged. Focus then moves to OK.
        /// </summary>
        private void cmdBrowse_Click(object sender, System.EventArgs e)
        {
            this.FolderBrowserDialog1.Description = "Select the destination folder to export the data.";
            if ((this.FolderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK))
                txtPath.Text = this.FolderBrowserDialog1.SelectedPath;
            cmdOk.Select();
        }
        #endregion

        #region cmdCancel_Click
        /// <summary>
        /// cmdCancel already carries DialogResult.Cancel, so a modal dialog closes on its own.
        /// Close here covers the form also being shown modeless.
        /// </summary>
        private void cmdCancel_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                int errorNum = Information.Err().Number;
                mGlob.WriteToLog(errorNum.ToString(), ex.Message, g_Module, "CmdCancel_Click");
            }
        }
        #endregion

        # region cmbFileType_SelectedIndexChanged
        /// <summary>
        /// Fires whenever the format text changes, including when LoadExportDetails sets it. The
        /// table name controls stay hidden in every branch. The Excel version controls are hidden
        /// in the else branch, so XLSX never shows them.
        /// </summary>
        private void cmbFileType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (string.Compare(cmbFileType.Text, "MDB", false) == 0)
            {
                lblTableName.Visible = false;
                txtTableName.Visible = false;
                txtTableName.Text = g_stempTableName;
            }
            else if (string.Compare(cmbFileType.Text, "XLS", false) == 0)
            {
                lblExcelVersion.Visible = true;
                cmbExcelVersion.Visible = true;
                cmbExcelVersion.Text = cmbExcelVersion.Items[0].ToString();
            }
            else
            {
                lblTableName.Visible = false;
                txtTableName.Visible = false;
                txtTableName.Text = "";
                lblExcelVersion.Visible = false;
                cmbExcelVersion.Visible = false;
            }

            // SQL exports use no file, so the path, browse button, file name and time-stamp option
            // are disabled or hidden. Any other format re-enables them.
            if(string.Compare(cmbFileType.Text, "SQL", false) == 0)
            {
                this.txtPath.Enabled = false;
                this.cmdBrowse.Enabled = false;
                this.txtFileName.Enabled = false;
                chkExporttoTimeStampFolder.Visible = false;
            }
            else
            {
                this.txtPath.Enabled = true;
                this.cmdBrowse.Enabled = true;
                this.txtFileName.Enabled = true;
                chkExporttoTimeStampFolder.Visible = true;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Event handlers are wired here rather than in InitializeComponent. The settings object is
        /// stored before Load fires, because Load reads it.
        /// </summary>
        public ExportOptions(ExportSettingsInfo exportSettings)
        {
            InitializeComponent();
            Load += new EventHandler(frmExportOptions_Load);
            cmdOk.Click += new EventHandler(cmdOk_Click);
            cmdCancel.Click += new EventHandler(cmdCancel_Click);
            cmdBrowse.Click += new EventHandler(cmdBrowse_Click);
            cmbFileType.SelectedIndexChanged += new EventHandler(cmbFileType_SelectedIndexChanged);
            g_Module = "Pelvera.ReportServices - frmExportOptions";
            g_Err = "";
            g_stemp = "";
            g_stempTableName = "";
            FilePath = "";
            FileNameWithoutExt = "";
            _exporSettingsInfo = exportSettings;

        }
        #endregion

        #region TableExists
        /// <summary>
        /// Opens a late-bound ADODB connection to the Jet file and binds an ADOX catalog to it. It
        /// then scans Tables for an entry whose Type is "TABLE" and whose Name equals tableName,
        /// with the text-compare flag set to false. An empty data source returns false without
        /// opening anything. Any error is shown, logged and also returns false.
        /// </summary>
        private bool TableExists(string StrDataSource, string tableName)
        {
            object objCatalog = null;
            object objTable = null;
            object objConnection = null;
            bool isTableExists = false;

            try
            {
                objCatalog = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("ADOX.Catalog", ""));
                objTable = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("ADOX.Table", ""));
                objConnection = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("ADODB.Connection", ""));
                isTableExists = false;
                if ((!(Strings.Len(StrDataSource) == 0)))
                {
                    NewLateBinding.LateCall(objConnection, null, "Open", new object[] { "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + StrDataSource }, null, null, null, true);
                    if ((!object.ReferenceEquals(objConnection, null)))
                    {
                        // ADO reports an open connection with State 1, so the scan only runs after
                        // Open succeeded.
                        if ((Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(objConnection, null, "state", new object[0], null, null, null), 1, false)))
                        {
                            if ((!object.ReferenceEquals(objCatalog, null)))
                            {
                                NewLateBinding.LateSet(objCatalog, null, "ActiveConnection", new object[] { RuntimeHelpers.GetObjectValue(objConnection) }, null, null);
                            }
                            if ((!object.ReferenceEquals(objTable, null)))
                            {
                                // objTable is replaced by each catalog entry in turn. The
                                // ADOX.Table created above only serves the null check that gates
                                // this loop.
                                foreach (object tableObj in (IEnumerable)NewLateBinding.LateGet(objCatalog, null, "Tables", new object[0], null, null, null))
                                {
                                    objTable = RuntimeHelpers.GetObjectValue(tableObj);
                                    if ((Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(objTable, null, "Type", new object[0], null, null, null), "TABLE", false)))
                                    {
                                        if ((Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(objTable, null, "Name", new object[0], null, null, null), tableName, false)))
                                            isTableExists = true;
                                    }
                                }
                            }
                            // The connection is closed only on the success path. The finally block
                            // just drops the references.
                            NewLateBinding.LateCall(objConnection, null, "close", new object[0], null, null, null, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                isTableExists = false;

                MessageBox.Show("The following error occurred while examining " + Quotes(StrDataSource) + ": \r\n\r\n" + ex.Message, mGlob.Productname, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                int errorNum = Information.Err().Number;
                mGlob.WriteToLog(errorNum.ToString(), "The following error occurred while examining " + Quotes(StrDataSource) + ": \r\n\r\n" + ex.Message, g_Module, "TableExists");
            }
            finally
            {
                if ((!object.ReferenceEquals(objCatalog, null)))
                    objCatalog = null;
                if ((!object.ReferenceEquals(objConnection, null)))
                    objConnection = null;
                if ((!object.ReferenceEquals(objTable, null)))
                    objTable = null;
            }
            return isTableExists;
        }
        #endregion

        #region OverWriteExistingTable
        /// <summary>
        /// Opens the Jet file through ADODB, runs DROP TABLE on the bracketed name, closes the
        /// connection and returns true. It returns false when the data source is empty or the
        /// connection is not open. Errors are shown to the user and return false; unlike
        /// TableExists, they are not logged.
        /// </summary>
        private bool OverWriteExistingTable(string dataSource, string tableName)
        {
            object xTable = null;
            object objConnection = null;
            bool OverWriteExistingTable = false;
            try
            {
                xTable = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("ADOX.Table", ""));
                objConnection = RuntimeHelpers.GetObjectValue(Interaction.CreateObject("ADODB.Connection", ""));
                OverWriteExistingTable = false;
                if ((!(Strings.Len(dataSource) == 0)))
                {
                    // The brackets in the DROP statement quote the name. invalidchars already bans
                    // '[' and ']' from table names in cmdOk_Click.
                    NewLateBinding.LateCall(objConnection, null, "Open", new object[] { "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dataSource }, null, null, null, true);
                    if ((!object.ReferenceEquals(objConnection, null)))
                    {
                        if ((Operators.ConditionalCompareObjectEqual(NewLateBinding.LateGet(objConnection, null, "state", new object[0], null, null, null), 1, false)))
                        {
                            //>--- Drop the existing table
                            NewLateBinding.LateCall(objConnection, null, "execute", new object[] { "Drop table [" + tableName + "]" }, null, null, null, true);
                            NewLateBinding.LateCall(objConnection, null, "close", new object[0], null, null, null, true);
                            OverWriteExistingTable = true;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Unable to open " + Quotes(dataSource), mGlob.Productname, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        OverWriteExistingTable = false;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("The following error occurred while overwriting " + Quotes(tableName) + ": \r\n\r\n" + ex.Message, mGlob.Productname, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                OverWriteExistingTable = false;
            }
            finally
            {
                if ((!object.ReferenceEquals(objConnection, null)))
                    objConnection = null;
                if ((!object.ReferenceEquals(xTable, null)))
                    xTable = null;
            }
            return OverWriteExistingTable;
        }
        #endregion

        #region Quotes

        /// <summary>
        /// Wraps a value in single quotes and doubles any embedded quote, so "it's" becomes
        /// 'it''s'. A null argument throws on ToString.
        /// </summary>
        public string Quotes(object data)
        {
            return ("'" + (data.ToString().Replace("'", "''")) + "'");
        }
        #endregion


        #region Export Details
        /// <summary>
        /// Fills the controls from the settings object. The folder is forced to end in an "Export"
        /// subfolder, for example "C:\App" becomes "C:\App\Export", and is created if missing. The
        /// form is then shrunk for each hidden section. Calling ToString on a null ReportName
        /// throws, and the catch logs it.
        /// </summary>
        public void LoadExportDetails(string FileName, string ReportName)
        {
            try
            {

                if ((string.Compare(_exporSettingsInfo.ReportName.ToString(), "") != 0))
                    g_stemp = _exporSettingsInfo.ReportName.ToString();
                else
                {
                    g_stemp = "";
                }
 

                FileNameWithoutExt = g_stemp;
                // The match is on "\Export" with a backslash, so a path already ending in that
                // folder is used unchanged.
                if (_exporSettingsInfo.ApplicationDirectoryPath.EndsWith("\\Export") == false)
                    FilePath = Path.Combine(_exporSettingsInfo.ApplicationDirectoryPath,"Export");
                else
                {
                    FilePath = _exporSettingsInfo.ApplicationDirectoryPath;
                }

                txtPath.Text = FilePath;
                if ((string.Compare(FileNameWithoutExt, "") != 0))
                    txtFileName.Text = FileNameWithoutExt;
                if (!string.IsNullOrEmpty(_exporSettingsInfo.ExportFormat))
                {
                    // A saved format that is not in the list, such as SQL when that option is off,
                    // falls back to the first entry in the list.
                    if(cmbFileType.Items.Contains(_exporSettingsInfo.ExportFormat))
                        cmbFileType.Text = _exporSettingsInfo.ExportFormat;
                    else
                        cmbFileType.Text = cmbFileType.Items[0].ToString();
                }
                else
                {
                    cmbFileType.Text = cmbFileType.Items[0].ToString();
                }
                // The folder is created even when the format is SQL.
                if ((System.IO.Directory.Exists(txtPath.Text) == false))
                    System.IO.Directory.CreateDirectory(txtPath.Text);
                lblEvalInfo.Visible = false;
                // The note shows MaxEvalRecordCount for evaluation builds, and for NFR or
                // Consulting licences unless their count is -1. Otherwise the note box is hidden
                // and the form loses its height plus 5, that is 38 + 5 = 43 pixels.
                if (_exporSettingsInfo.IsEval)
                    txtEvalInfo.Text = "Note: This evaluation version exports only " + Conversions.ToString(_exporSettingsInfo.MaxEvalRecordCount) + " records.";
                else if (string.Compare(_exporSettingsInfo.LicenseType, "NFR License", false) == 0 || string.Compare(_exporSettingsInfo.LicenseType, "Consulting License", false) == 0)
                {
                    if ((_exporSettingsInfo.MaxEvalRecordCount != -1))
                    {
                        txtEvalInfo.Text = "Note: This " + _exporSettingsInfo.LicenseType + " version exports only " + Conversions.ToString(_exporSettingsInfo.MaxEvalRecordCount) + " records.";
                    }
                    else
                    {
                        txtEvalInfo.Visible = false;
                        this.Height = this.Height - txtEvalInfo.Height - 5;

                    }
                }
                else
                {
                    txtEvalInfo.Visible = false;
                    this.Height = this.Height - txtEvalInfo.Height - 5;
                }

                // With the record format shown, section layout is the default choice. Hidden, the
                // form loses 67 + 5 = 72 pixels and the checkbox, separator and note label move
                // up. Both shrinks can apply, removing 115 pixels in total.
                if (_exporSettingsInfo.IncludeRecordFormat)
                {
                    grpReportFormat.Visible = true;
                    rdoRowData.Visible = true;
                    rdoSection.Visible = true;
                    rdoSection.Checked = true;
                }
                else
                {
                    
                    grpReportFormat.Visible = false;
                    rdoRowData.Visible = false;
                    rdoSection.Visible = false;
                    this.Height = this.Height - grpReportFormat.Height - 5;
                    this.chkExporttoTimeStampFolder.Location = new System.Drawing.Point(3, 138);
                    this.grpSep1.Location = new System.Drawing.Point(3, 154);
                    lblEvalInfo.Location = new System.Drawing.Point(8, 164);
                    
                }
            }
            catch (Exception ex)
            {
                int errorNum = Information.Err().Number;
                mGlob.WriteToLog(errorNum.ToString(), ex.Message, g_Module, System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion


    }
}
