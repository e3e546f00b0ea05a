using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
namespace IxneVio
{
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class FrmE_Mail : System.Windows.Forms.Form
    {

        // Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        internal System.Windows.Forms.Label AttachmentLabel;
        internal System.Windows.Forms.ComboBox cboExportFormat;
        internal System.Windows.Forms.GroupBox Sep1;
        internal System.Windows.Forms.ToolTip ToolTip1;
        internal System.Windows.Forms.RichTextBox txtEmailBodyText;
        internal System.Windows.Forms.ToolStripMenuItem CheckNamesToolStripMenuItem;
        internal System.Windows.Forms.MenuStrip MenuStrip1;
        internal System.Windows.Forms.ToolStripMenuItem ToolsToolStripMenuItem;
        internal System.Windows.Forms.Panel Panel1;
        internal System.Windows.Forms.Label Label1;
        internal System.Windows.Forms.CheckBox chkZip;
        internal System.Windows.Forms.TextBox txtSMTPServerName;
        internal System.Windows.Forms.RichTextBox txtToAddress;
        internal System.Windows.Forms.TextBox txtFromAddress;
        internal System.Windows.Forms.TextBox txtEmailSubject;
        internal System.Windows.Forms.Label FromLabel;
        internal System.Windows.Forms.Label SubjectLabel;
        internal System.Windows.Forms.Label ServerLabel;
        internal System.Windows.Forms.RichTextBox RichTextBox1;
        private Label label2;
        internal System.Windows.Forms.ImageList ImageList1;
        internal System.Windows.Forms.PictureBox PictureBox2;
        internal System.Windows.Forms.Button cmdSend;
        private System.Data.DataTable collectionTable = new System.Data.DataTable();
        private string UIReportHeader = string.Empty;
        private string ModuleName = "frmE-Mail";
        public string UserReport = string.Empty;

        // Required by the Windows Form Designer

        private System.ComponentModel.IContainer components;

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmE_Mail));
            this.AttachmentLabel = new System.Windows.Forms.Label();
            this.cboExportFormat = new System.Windows.Forms.ComboBox();
            this.Sep1 = new System.Windows.Forms.GroupBox();
            this.ToolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.txtEmailBodyText = new System.Windows.Forms.RichTextBox();
            this.CheckNamesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MenuStrip1 = new System.Windows.Forms.MenuStrip();
            this.ToolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Panel1 = new System.Windows.Forms.Panel();
            this.PictureBox2 = new System.Windows.Forms.PictureBox();
            this.Label1 = new System.Windows.Forms.Label();
            this.chkZip = new System.Windows.Forms.CheckBox();
            this.txtSMTPServerName = new System.Windows.Forms.TextBox();
            this.txtToAddress = new System.Windows.Forms.RichTextBox();
            this.txtFromAddress = new System.Windows.Forms.TextBox();
            this.txtEmailSubject = new System.Windows.Forms.TextBox();
            this.FromLabel = new System.Windows.Forms.Label();
            this.SubjectLabel = new System.Windows.Forms.Label();
            this.ServerLabel = new System.Windows.Forms.Label();
            this.RichTextBox1 = new System.Windows.Forms.RichTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.ImageList1 = new System.Windows.Forms.ImageList(this.components);
            this.cmdSend = new System.Windows.Forms.Button();
            this.MenuStrip1.SuspendLayout();
            this.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.PictureBox2).BeginInit();
            this.SuspendLayout();
            // 
            // AttachmentLabel
            // 
            this.AttachmentLabel.AutoSize = true;
            this.AttachmentLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AttachmentLabel.Location = new System.Drawing.Point(18, 179);
            this.AttachmentLabel.Name = "AttachmentLabel";
            this.AttachmentLabel.Size = new System.Drawing.Size(104, 13);
            this.AttachmentLabel.TabIndex = 37;
            this.AttachmentLabel.Text = "Attachment Format:";
            // 
            // cboExportFormat
            // 
            this.cboExportFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboExportFormat.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboExportFormat.FormattingEnabled = true;
            this.cboExportFormat.Items.AddRange(new object[] {
            ".html",
            ".xlsx",
            ".csv"});
            this.cboExportFormat.Location = new System.Drawing.Point(128, 176);
            this.cboExportFormat.Name = "cboExportFormat";
            this.cboExportFormat.Size = new System.Drawing.Size(80, 21);
            this.cboExportFormat.TabIndex = 38;
            // 
            // Sep1
            // 
            this.Sep1.Dock = System.Windows.Forms.DockStyle.Top;
            this.Sep1.Location = new System.Drawing.Point(0, 0);
            this.Sep1.Name = "Sep1";
            this.Sep1.Size = new System.Drawing.Size(539, 2);
            this.Sep1.TabIndex = 27;
            this.Sep1.TabStop = false;
            // 
            // txtEmailBodyText
            // 
            this.txtEmailBodyText.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtEmailBodyText.Location = new System.Drawing.Point(5, 202);
            this.txtEmailBodyText.Name = "txtEmailBodyText";
            this.txtEmailBodyText.Size = new System.Drawing.Size(527, 141);
            this.txtEmailBodyText.TabIndex = 40;
            this.txtEmailBodyText.Text = "";
            // 
            // CheckNamesToolStripMenuItem
            // 
            this.CheckNamesToolStripMenuItem.Name = "CheckNamesToolStripMenuItem";
            this.CheckNamesToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.K | System.Windows.Forms.Keys.Control;
            this.CheckNamesToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.CheckNamesToolStripMenuItem.Text = "Check Names";
            // 
            // MenuStrip1
            // 
            this.MenuStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.MenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ToolsToolStripMenuItem});
            this.MenuStrip1.Location = new System.Drawing.Point(205, 398);
            this.MenuStrip1.Name = "MenuStrip1";
            this.MenuStrip1.Size = new System.Drawing.Size(56, 24);
            this.MenuStrip1.TabIndex = 43;
            this.MenuStrip1.Text = "MenuStrip1";
            this.MenuStrip1.Visible = false;
            // 
            // ToolsToolStripMenuItem
            // 
            this.ToolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CheckNamesToolStripMenuItem});
            this.ToolsToolStripMenuItem.Name = "ToolsToolStripMenuItem";
            this.ToolsToolStripMenuItem.Size = new System.Drawing.Size(48, 20);
            this.ToolsToolStripMenuItem.Text = "Tools";
            // 
            // Panel1
            // 
            this.Panel1.BackColor = System.Drawing.SystemColors.Window;
            this.Panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.Panel1.Controls.Add(this.PictureBox2);
            this.Panel1.Controls.Add(this.Label1);
            this.Panel1.Location = new System.Drawing.Point(0, 0);
            this.Panel1.Name = "Panel1";
            this.Panel1.Size = new System.Drawing.Size(539, 56);
            this.Panel1.TabIndex = 26;
            // 
            // PictureBox2
            // 
            this.PictureBox2.BackColor = System.Drawing.Color.Transparent;
            this.PictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("PictureBox2.Image")));
            this.PictureBox2.Location = new System.Drawing.Point(12, 3);
            this.PictureBox2.Name = "PictureBox2";
            this.PictureBox2.Size = new System.Drawing.Size(48, 48);
            this.PictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.PictureBox2.TabIndex = 25;
            this.PictureBox2.TabStop = false;
            // 
            // Label1
            // 
            this.Label1.BackColor = System.Drawing.Color.Transparent;
            this.Label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label1.Location = new System.Drawing.Point(77, 9);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(450, 40);
            this.Label1.TabIndex = 0;
            this.Label1.Text = "Specify SMTP Server name, From Address, To address, Subject, Body of the e-mail m" +
    "essage, attachment format and option to attach the report as zip file format.";
            // 
            // chkZip
            // 
            this.chkZip.AutoSize = true;
            this.chkZip.Checked = true;
            this.chkZip.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkZip.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkZip.Location = new System.Drawing.Point(214, 179);
            this.chkZip.Name = "chkZip";
            this.chkZip.Size = new System.Drawing.Size(150, 17);
            this.chkZip.TabIndex = 39;
            this.chkZip.Text = "&Compress the attachment";
            this.chkZip.UseVisualStyleBackColor = true;
            // 
            // txtSMTPServerName
            // 
            this.txtSMTPServerName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSMTPServerName.Location = new System.Drawing.Point(128, 60);
            this.txtSMTPServerName.Name = "txtSMTPServerName";
            this.txtSMTPServerName.Size = new System.Drawing.Size(407, 21);
            this.txtSMTPServerName.TabIndex = 30;
            // 
            // txtToAddress
            // 
            this.txtToAddress.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtToAddress.Location = new System.Drawing.Point(128, 116);
            this.txtToAddress.Name = "txtToAddress";
            this.txtToAddress.Size = new System.Drawing.Size(407, 22);
            this.txtToAddress.TabIndex = 34;
            this.txtToAddress.Text = "";
            // 
            // txtFromAddress
            // 
            this.txtFromAddress.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtFromAddress.Location = new System.Drawing.Point(128, 87);
            this.txtFromAddress.Name = "txtFromAddress";
            this.txtFromAddress.Size = new System.Drawing.Size(407, 21);
            this.txtFromAddress.TabIndex = 32;
            // 
            // txtEmailSubject
            // 
            this.txtEmailSubject.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtEmailSubject.Location = new System.Drawing.Point(128, 148);
            this.txtEmailSubject.Name = "txtEmailSubject";
            this.txtEmailSubject.Size = new System.Drawing.Size(407, 21);
            this.txtEmailSubject.TabIndex = 36;
            // 
            // FromLabel
            // 
            this.FromLabel.AutoSize = true;
            this.FromLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FromLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FromLabel.Location = new System.Drawing.Point(75, 90);
            this.FromLabel.Name = "FromLabel";
            this.FromLabel.Size = new System.Drawing.Size(47, 13);
            this.FromLabel.TabIndex = 31;
            this.FromLabel.Text = "    &From:";
            this.FromLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // SubjectLabel
            // 
            this.SubjectLabel.AutoSize = true;
            this.SubjectLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.SubjectLabel.Location = new System.Drawing.Point(75, 151);
            this.SubjectLabel.Name = "SubjectLabel";
            this.SubjectLabel.Size = new System.Drawing.Size(47, 13);
            this.SubjectLabel.TabIndex = 35;
            this.SubjectLabel.Text = "S&ubject:";
            // 
            // ServerLabel
            // 
            this.ServerLabel.AutoSize = true;
            this.ServerLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ServerLabel.Location = new System.Drawing.Point(50, 63);
            this.ServerLabel.Name = "ServerLabel";
            this.ServerLabel.Size = new System.Drawing.Size(72, 13);
            this.ServerLabel.TabIndex = 29;
            this.ServerLabel.Text = "S&MTP Server:";
            // 
            // RichTextBox1
            // 
            this.RichTextBox1.Location = new System.Drawing.Point(772, 607);
            this.RichTextBox1.Name = "RichTextBox1";
            this.RichTextBox1.Size = new System.Drawing.Size(563, 25);
            this.RichTextBox1.TabIndex = 28;
            this.RichTextBox1.Text = "";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(94, 119);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(23, 13);
            this.label2.TabIndex = 45;
            this.label2.Text = "&To:";
            // 
            // ImageList1
            // 
            this.ImageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImageList1.ImageStream")));
            this.ImageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.ImageList1.Images.SetKeyName(0, "UtilityText.ico");
            // 
            // cmdSend
            // 
            this.cmdSend.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cmdSend.Image = ((System.Drawing.Image)(resources.GetObject("cmdSend.Image")));
            this.cmdSend.Location = new System.Drawing.Point(12, 82);
            this.cmdSend.Name = "cmdSend";
            this.cmdSend.Size = new System.Drawing.Size(48, 82);
            this.cmdSend.TabIndex = 46;
            this.cmdSend.Text = "\r\n\r\n\r\n&Send";
            this.cmdSend.UseVisualStyleBackColor = true;
            this.cmdSend.Click += new System.EventHandler(this.cmdSend_Click);
            // 
            // FrmE_Mail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(539, 347);
            this.Controls.Add(this.cmdSend);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.AttachmentLabel);
            this.Controls.Add(this.cboExportFormat);
            this.Controls.Add(this.Sep1);
            this.Controls.Add(this.txtEmailBodyText);
            this.Controls.Add(this.Panel1);
            this.Controls.Add(this.chkZip);
            this.Controls.Add(this.txtSMTPServerName);
            this.Controls.Add(this.txtToAddress);
            this.Controls.Add(this.txtFromAddress);
            this.Controls.Add(this.txtEmailSubject);
            this.Controls.Add(this.FromLabel);
            this.Controls.Add(this.SubjectLabel);
            this.Controls.Add(this.ServerLabel);
            this.Controls.Add(this.RichTextBox1);
            this.Controls.Add(this.MenuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmE_Mail";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "E-Mail Report";
            this.Load += new System.EventHandler(this.FrmE_Mail_Load);
            this.MenuStrip1.ResumeLayout(false);
            this.MenuStrip1.PerformLayout();
            this.Panel1.ResumeLayout(false);
            this.Panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
