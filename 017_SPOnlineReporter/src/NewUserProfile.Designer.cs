namespace SPOnlineReporter
{
    partial class NewUserProfile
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewUserProfile));
            this.lblBanner = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnReset = new System.Windows.Forms.Button();
            this.txtConfirmPass = new System.Windows.Forms.TextBox();
            this.lblConfirmpass = new System.Windows.Forms.Label();
            this.txtTaskPass = new System.Windows.Forms.TextBox();
            this.lblTaskPassword = new System.Windows.Forms.Label();
            this.lblTaskUserName = new System.Windows.Forms.Label();
            this.txtTaskUsername = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblBanner
            // 
            this.lblBanner.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.lblBanner.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblBanner.Location = new System.Drawing.Point(0, 0);
            this.lblBanner.Name = "lblBanner";
            this.lblBanner.Size = new System.Drawing.Size(306, 31);
            this.lblBanner.TabIndex = 1;
            this.lblBanner.Text = " Create a new user profile in Microsoft Windows stored \r\nUser Names and Passwords applet / Credential Manager";
            this.lblBanner.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(130, 156);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 14;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(211, 156);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(75, 23);
            this.btnReset.TabIndex = 15;
            this.btnReset.Text = "&Reset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // txtConfirmPass
            // 
            this.txtConfirmPass.Location = new System.Drawing.Point(111, 120);
            this.txtConfirmPass.Name = "txtConfirmPass";
            this.txtConfirmPass.PasswordChar = '*';
            this.txtConfirmPass.Size = new System.Drawing.Size(175, 20);
            this.txtConfirmPass.TabIndex = 13;
            // 
            // lblConfirmpass
            // 
            this.lblConfirmpass.AutoSize = true;
            this.lblConfirmpass.Location = new System.Drawing.Point(11, 123);
            this.lblConfirmpass.Name = "lblConfirmpass";
            this.lblConfirmpass.Size = new System.Drawing.Size(94, 13);
            this.lblConfirmpass.TabIndex = 12;
            this.lblConfirmpass.Text = "Confirm Password:";
            // 
            // txtTaskPass
            // 
            this.txtTaskPass.Location = new System.Drawing.Point(111, 81);
            this.txtTaskPass.Name = "txtTaskPass";
            this.txtTaskPass.PasswordChar = '*';
            this.txtTaskPass.Size = new System.Drawing.Size(175, 20);
            this.txtTaskPass.TabIndex = 11;
            // 
            // lblTaskPassword
            // 
            this.lblTaskPassword.AutoSize = true;
            this.lblTaskPassword.Location = new System.Drawing.Point(49, 84);
            this.lblTaskPassword.Name = "lblTaskPassword";
            this.lblTaskPassword.Size = new System.Drawing.Size(56, 13);
            this.lblTaskPassword.TabIndex = 10;
            this.lblTaskPassword.Text = "Password:";
            // 
            // lblTaskUserName
            // 
            this.lblTaskUserName.AutoSize = true;
            this.lblTaskUserName.Location = new System.Drawing.Point(42, 45);
            this.lblTaskUserName.Name = "lblTaskUserName";
            this.lblTaskUserName.Size = new System.Drawing.Size(63, 13);
            this.lblTaskUserName.TabIndex = 9;
            this.lblTaskUserName.Text = "User Name:";
            // 
            // txtTaskUsername
            // 
            this.txtTaskUsername.Location = new System.Drawing.Point(111, 42);
            this.txtTaskUsername.Name = "txtTaskUsername";
            this.txtTaskUsername.Size = new System.Drawing.Size(175, 20);
            this.txtTaskUsername.TabIndex = 8;
            // 
            // NewUserProfile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(306, 200);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.txtConfirmPass);
            this.Controls.Add(this.lblConfirmpass);
            this.Controls.Add(this.txtTaskPass);
            this.Controls.Add(this.lblTaskPassword);
            this.Controls.Add(this.lblTaskUserName);
            this.Controls.Add(this.txtTaskUsername);
            this.Controls.Add(this.lblBanner);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewUserProfile";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "New User Profile";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        internal System.Windows.Forms.Label lblBanner;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.TextBox txtConfirmPass;
        private System.Windows.Forms.Label lblConfirmpass;
        private System.Windows.Forms.TextBox txtTaskPass;
        private System.Windows.Forms.Label lblTaskPassword;
        private System.Windows.Forms.Label lblTaskUserName;
        private System.Windows.Forms.TextBox txtTaskUsername;
    }
}
