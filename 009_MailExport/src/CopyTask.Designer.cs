namespace MailExport
{
    partial class CopyTask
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MailExport.CopyTask));
            this.PicPageIcon = new System.Windows.Forms.PictureBox();
            this.LblTitle = new System.Windows.Forms.Label();
            this.PanTitle = new System.Windows.Forms.Panel();
            this.lblCopyTask = new System.Windows.Forms.Label();
            this.txtCopyTaskValue = new System.Windows.Forms.TextBox();
            this.lblSaveAs = new System.Windows.Forms.Label();
            this.txtCopySaveAsValue = new System.Windows.Forms.TextBox();
            this.lblRunAs = new System.Windows.Forms.Label();
            this.txtCopyRunAs = new System.Windows.Forms.TextBox();
            this.lblCopyPassword = new System.Windows.Forms.Label();
            this.txtCOpyPass = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.PicPageIcon)).BeginInit();
            this.PanTitle.SuspendLayout();
            this.SuspendLayout();
            // 
            // PicPageIcon
            // 
            this.PicPageIcon.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.PicPageIcon.Image = ((System.Drawing.Image)(resources.GetObject("PicPageIcon.Image")));
            this.PicPageIcon.Location = new System.Drawing.Point(10, 3);
            this.PicPageIcon.Name = "PicPageIcon";
            this.PicPageIcon.Size = new System.Drawing.Size(24, 24);
            this.PicPageIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.PicPageIcon.TabIndex = 40;
            this.PicPageIcon.TabStop = false;
            // 
            // LblTitle
            // 
            this.LblTitle.Location = new System.Drawing.Point(37, 1);
            this.LblTitle.Name = "LblTitle";
            this.LblTitle.Size = new System.Drawing.Size(295, 26);
            this.LblTitle.TabIndex = 0;
            this.LblTitle.Text = "Enter a new name for the Task to be created and also the password for the correspo" +
    "nding user.";
            this.LblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PanTitle
            // 
            this.PanTitle.BackColor = System.Drawing.Color.White;
            this.PanTitle.Controls.Add(this.LblTitle);
            this.PanTitle.Controls.Add(this.PicPageIcon);
            this.PanTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanTitle.Location = new System.Drawing.Point(0, 0);
            this.PanTitle.Name = "PanTitle";
            this.PanTitle.Size = new System.Drawing.Size(344, 35);
            this.PanTitle.TabIndex = 37;
            // 
            // lblCopyTask
            // 
            this.lblCopyTask.AutoSize = true;
            this.lblCopyTask.Location = new System.Drawing.Point(12, 48);
            this.lblCopyTask.Name = "lblCopyTask";
            this.lblCopyTask.Size = new System.Drawing.Size(34, 13);
            this.lblCopyTask.TabIndex = 38;
            this.lblCopyTask.Text = "Copy:";
            // 
            // txtCopyTaskValue
            // 
            this.txtCopyTaskValue.Location = new System.Drawing.Point(74, 45);
            this.txtCopyTaskValue.Name = "txtCopyTaskValue";
            this.txtCopyTaskValue.ReadOnly = true;
            this.txtCopyTaskValue.Size = new System.Drawing.Size(258, 20);
            this.txtCopyTaskValue.TabIndex = 39;
            // 
            // lblSaveAs
            // 
            this.lblSaveAs.AutoSize = true;
            this.lblSaveAs.Location = new System.Drawing.Point(11, 76);
            this.lblSaveAs.Name = "lblSaveAs";
            this.lblSaveAs.Size = new System.Drawing.Size(50, 13);
            this.lblSaveAs.TabIndex = 40;
            this.lblSaveAs.Text = "Save As:";
            // 
            // txtCopySaveAsValue
            // 
            this.txtCopySaveAsValue.Location = new System.Drawing.Point(74, 73);
            this.txtCopySaveAsValue.MaxLength = 50;
            this.txtCopySaveAsValue.Name = "txtCopySaveAsValue";
            this.txtCopySaveAsValue.Size = new System.Drawing.Size(258, 20);
            this.txtCopySaveAsValue.TabIndex = 41;
            // 
            // lblRunAs
            // 
            this.lblRunAs.AutoSize = true;
            this.lblRunAs.Location = new System.Drawing.Point(12, 104);
            this.lblRunAs.Name = "lblRunAs";
            this.lblRunAs.Size = new System.Drawing.Size(45, 13);
            this.lblRunAs.TabIndex = 42;
            this.lblRunAs.Text = "Run As:";
            // 
            // txtCopyRunAs
            // 
            this.txtCopyRunAs.Location = new System.Drawing.Point(74, 101);
            this.txtCopyRunAs.Name = "txtCopyRunAs";
            this.txtCopyRunAs.Size = new System.Drawing.Size(258, 20);
            this.txtCopyRunAs.TabIndex = 43;
            // 
            // lblCopyPassword
            // 
            this.lblCopyPassword.AutoSize = true;
            this.lblCopyPassword.Location = new System.Drawing.Point(12, 131);
            this.lblCopyPassword.Name = "lblCopyPassword";
            this.lblCopyPassword.Size = new System.Drawing.Size(56, 13);
            this.lblCopyPassword.TabIndex = 44;
            this.lblCopyPassword.Text = "Password:";
            // 
            // txtCOpyPass
            // 
            this.txtCOpyPass.Location = new System.Drawing.Point(74, 128);
            this.txtCOpyPass.Name = "txtCOpyPass";
            this.txtCOpyPass.PasswordChar = '*';
            this.txtCOpyPass.Size = new System.Drawing.Size(258, 20);
            this.txtCOpyPass.TabIndex = 45;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(176, 154);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 46;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(257, 154);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 47;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // CopyTask
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 188);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.txtCOpyPass);
            this.Controls.Add(this.lblCopyPassword);
            this.Controls.Add(this.txtCopyRunAs);
            this.Controls.Add(this.lblRunAs);
            this.Controls.Add(this.txtCopySaveAsValue);
            this.Controls.Add(this.lblSaveAs);
            this.Controls.Add(this.txtCopyTaskValue);
            this.Controls.Add(this.lblCopyTask);
            this.Controls.Add(this.PanTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CopyTask";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Copy Task";
            ((System.ComponentModel.ISupportInitialize)(this.PicPageIcon)).EndInit();
            this.PanTitle.ResumeLayout(false);
            this.PanTitle.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        internal System.Windows.Forms.PictureBox PicPageIcon;
        internal System.Windows.Forms.Label LblTitle;
        internal System.Windows.Forms.Panel PanTitle;
        private System.Windows.Forms.Label lblCopyTask;
        private System.Windows.Forms.TextBox txtCopyTaskValue;
        private System.Windows.Forms.Label lblSaveAs;
        private System.Windows.Forms.TextBox txtCopySaveAsValue;
        private System.Windows.Forms.Label lblRunAs;
        private System.Windows.Forms.TextBox txtCopyRunAs;
        private System.Windows.Forms.Label lblCopyPassword;
        private System.Windows.Forms.TextBox txtCOpyPass;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;

    }
}
