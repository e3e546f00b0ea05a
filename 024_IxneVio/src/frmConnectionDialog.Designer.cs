namespace IxneVio
{
    partial class FrmConnectionDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmConnectionDialog));
            this.BalloonToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.Faileddir = new System.Windows.Forms.PictureBox();
            this.Successdir = new System.Windows.Forms.PictureBox();
            this.Progressdir = new System.Windows.Forms.PictureBox();
            this.panel3 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.ExServerrichtxt = new System.Windows.Forms.RichTextBox();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.TimestampHelp = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtEPwd = new System.Windows.Forms.TextBox();
            this.btnFinish = new System.Windows.Forms.Button();
            this.Label4 = new System.Windows.Forms.Label();
            this.chkStoreCreddential = new System.Windows.Forms.CheckBox();
            this.Label3 = new System.Windows.Forms.Label();
            this.Exserconlbl = new System.Windows.Forms.Label();
            this.Label2 = new System.Windows.Forms.Label();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Faileddir)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Successdir)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Progressdir)).BeginInit();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.Faileddir);
            this.panel1.Controls.Add(this.Successdir);
            this.panel1.Controls.Add(this.Progressdir);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.ExServerrichtxt);
            this.panel1.Controls.Add(this.txtUserName);
            this.panel1.Controls.Add(this.TimestampHelp);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.txtEPwd);
            this.panel1.Controls.Add(this.btnFinish);
            this.panel1.Controls.Add(this.Label4);
            this.panel1.Controls.Add(this.chkStoreCreddential);
            this.panel1.Controls.Add(this.Label3);
            this.panel1.Controls.Add(this.Exserconlbl);
            this.panel1.Controls.Add(this.Label2);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(395, 272);
            this.panel1.TabIndex = 0;
            // 
            // Faileddir
            // 
            this.Faileddir.Image = ((System.Drawing.Image)(resources.GetObject("Faileddir.Image")));
            this.Faileddir.Location = new System.Drawing.Point(27, 149);
            this.Faileddir.Name = "Faileddir";
            this.Faileddir.Size = new System.Drawing.Size(22, 26);
            this.Faileddir.TabIndex = 216;
            this.Faileddir.TabStop = false;
            // 
            // Successdir
            // 
            this.Successdir.Image = ((System.Drawing.Image)(resources.GetObject("Successdir.Image")));
            this.Successdir.Location = new System.Drawing.Point(27, 149);
            this.Successdir.Name = "Successdir";
            this.Successdir.Size = new System.Drawing.Size(22, 26);
            this.Successdir.TabIndex = 215;
            this.Successdir.TabStop = false;
            // 
            // Progressdir
            // 
            this.Progressdir.Image = ((System.Drawing.Image)(resources.GetObject("Progressdir.Image")));
            this.Progressdir.Location = new System.Drawing.Point(27, 149);
            this.Progressdir.Name = "Progressdir";
            this.Progressdir.Size = new System.Drawing.Size(25, 26);
            this.Progressdir.TabIndex = 214;
            this.Progressdir.TabStop = false;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.pictureBox1);
            this.panel3.Controls.Add(this.pictureBox2);
            this.panel3.Controls.Add(this.panel2);
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(395, 61);
            this.panel3.TabIndex = 213;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(52, 50);
            this.pictureBox1.TabIndex = 216;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
            this.pictureBox2.Location = new System.Drawing.Point(3, 3);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(52, 50);
            this.pictureBox2.TabIndex = 215;
            this.pictureBox2.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.Transparent;
            this.panel2.Controls.Add(this.label1);
            this.panel2.Location = new System.Drawing.Point(56, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(318, 50);
            this.panel2.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(293, 39);
            this.label1.TabIndex = 0;
            this.label1.Text = "The Exchange User name will be used to retrieve Exchange \r\nOrganization informati" +
                "on.Enter Exchange User name and\r\nPassword.";
            // 
            // ExServerrichtxt
            // 
            this.ExServerrichtxt.BackColor = System.Drawing.SystemColors.Control;
            this.ExServerrichtxt.Location = new System.Drawing.Point(58, 149);
            this.ExServerrichtxt.Name = "ExServerrichtxt";
            this.ExServerrichtxt.ReadOnly = true;
            this.ExServerrichtxt.Size = new System.Drawing.Size(326, 93);
            this.ExServerrichtxt.TabIndex = 203;
            this.ExServerrichtxt.Text = "";
            // 
            // txtUserName
            // 
            this.txtUserName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtUserName.Location = new System.Drawing.Point(73, 67);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(198, 21);
            this.txtUserName.TabIndex = 200;
            // 
            // TimestampHelp
            // 
            this.TimestampHelp.AutoSize = true;
            this.TimestampHelp.BackColor = System.Drawing.SystemColors.Control;
            this.TimestampHelp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TimestampHelp.FlatAppearance.BorderSize = 0;
            this.TimestampHelp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.TimestampHelp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.TimestampHelp.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.TimestampHelp.Location = new System.Drawing.Point(502, 411);
            this.TimestampHelp.Name = "TimestampHelp";
            this.TimestampHelp.Size = new System.Drawing.Size(22, 22);
            this.TimestampHelp.TabIndex = 205;
            this.TimestampHelp.UseVisualStyleBackColor = false;
            this.TimestampHelp.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(309, 246);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 209;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // txtEPwd
            // 
            this.txtEPwd.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtEPwd.Location = new System.Drawing.Point(73, 107);
            this.txtEPwd.Name = "txtEPwd";
            this.txtEPwd.PasswordChar = '*';
            this.txtEPwd.Size = new System.Drawing.Size(198, 21);
            this.txtEPwd.TabIndex = 202;
            // 
            // btnFinish
            // 
            this.btnFinish.Location = new System.Drawing.Point(228, 246);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(75, 23);
            this.btnFinish.TabIndex = 208;
            this.btnFinish.Text = "&OK";
            this.btnFinish.UseVisualStyleBackColor = true;
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // Label4
            // 
            this.Label4.AutoSize = true;
            this.Label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label4.ForeColor = System.Drawing.Color.Black;
            this.Label4.Location = new System.Drawing.Point(4, 70);
            this.Label4.Name = "Label4";
            this.Label4.Size = new System.Drawing.Size(63, 13);
            this.Label4.TabIndex = 199;
            this.Label4.Text = "&User Name:";
            // 
            // chkStoreCreddential
            // 
            this.chkStoreCreddential.Enabled = false;
            this.chkStoreCreddential.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkStoreCreddential.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkStoreCreddential.Location = new System.Drawing.Point(35, 382);
            this.chkStoreCreddential.Name = "chkStoreCreddential";
            this.chkStoreCreddential.Size = new System.Drawing.Size(489, 24);
            this.chkStoreCreddential.TabIndex = 207;
            this.chkStoreCreddential.Text = "Store the above user credential in Microsoft Windows Stored User Names and Passwo" +
                "rds applet";
            this.chkStoreCreddential.UseVisualStyleBackColor = true;
            this.chkStoreCreddential.Visible = false;
            // 
            // Label3
            // 
            this.Label3.AutoSize = true;
            this.Label3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label3.ForeColor = System.Drawing.Color.Black;
            this.Label3.Location = new System.Drawing.Point(10, 110);
            this.Label3.Name = "Label3";
            this.Label3.Size = new System.Drawing.Size(57, 13);
            this.Label3.TabIndex = 201;
            this.Label3.Text = "&Password:";
            // 
            // Exserconlbl
            // 
            this.Exserconlbl.AutoSize = true;
            this.Exserconlbl.Location = new System.Drawing.Point(4, 132);
            this.Exserconlbl.Name = "Exserconlbl";
            this.Exserconlbl.Size = new System.Drawing.Size(179, 13);
            this.Exserconlbl.TabIndex = 206;
            this.Exserconlbl.Text = "Exchange Server connection status:";
            // 
            // Label2
            // 
            this.Label2.AutoSize = true;
            this.Label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.Label2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label2.ForeColor = System.Drawing.Color.Black;
            this.Label2.Location = new System.Drawing.Point(78, 91);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(209, 13);
            this.Label2.TabIndex = 204;
            this.Label2.Text = "e.g., Username@domain.onmicrosoft.com";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "addserver.ico");
            this.imageList1.Images.SetKeyName(1, "editserver.ico");
            this.imageList1.Images.SetKeyName(2, "add_user.ico");
            this.imageList1.Images.SetKeyName(3, "edit_user.ico");
            // 
            // FrmConnectionDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 272);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmConnectionDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FrmConnectionDialog";
            this.Load += new System.EventHandler(this.FrmConnectionDialog_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Faileddir)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Successdir)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Progressdir)).EndInit();
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        internal System.Windows.Forms.ToolTip BalloonToolTip;
        internal System.Windows.Forms.PictureBox Faileddir;
        internal System.Windows.Forms.PictureBox Successdir;
        internal System.Windows.Forms.PictureBox Progressdir;
        private System.Windows.Forms.Panel panel1;
        internal System.Windows.Forms.RichTextBox ExServerrichtxt;
        internal System.Windows.Forms.Button TimestampHelp;
        internal System.Windows.Forms.Label Label2;
        internal System.Windows.Forms.TextBox txtEPwd;
        internal System.Windows.Forms.TextBox txtUserName;
        internal System.Windows.Forms.Label Label3;
        internal System.Windows.Forms.Label Label4;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnFinish;
        internal System.Windows.Forms.Label Exserconlbl;
        public System.Windows.Forms.CheckBox chkStoreCreddential;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label label1;
    }
}
