namespace SPOnlineReporter
{
    partial class ScheduleTaskCredentials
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScheduleTaskCredentials));
            this.txtTaskUsername = new System.Windows.Forms.TextBox();
            this.lblTaskUserName = new System.Windows.Forms.Label();
            this.lblTaskPassword = new System.Windows.Forms.Label();
            this.txtTaskPass = new System.Windows.Forms.TextBox();
            this.lblConfirmpass = new System.Windows.Forms.Label();
            this.txtConfirmPass = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.CloseBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtTaskUsername
            // 
            this.txtTaskUsername.Location = new System.Drawing.Point(104, 10);
            this.txtTaskUsername.Name = "txtTaskUsername";
            this.txtTaskUsername.Size = new System.Drawing.Size(175, 20);
            this.txtTaskUsername.TabIndex = 0;
            // 
            // lblTaskUserName
            // 
            this.lblTaskUserName.AutoSize = true;
            this.lblTaskUserName.Location = new System.Drawing.Point(35, 13);
            this.lblTaskUserName.Name = "lblTaskUserName";
            this.lblTaskUserName.Size = new System.Drawing.Size(63, 13);
            this.lblTaskUserName.TabIndex = 1;
            this.lblTaskUserName.Text = "User Name:";
            // 
            // lblTaskPassword
            // 
            this.lblTaskPassword.AutoSize = true;
            this.lblTaskPassword.Location = new System.Drawing.Point(42, 52);
            this.lblTaskPassword.Name = "lblTaskPassword";
            this.lblTaskPassword.Size = new System.Drawing.Size(56, 13);
            this.lblTaskPassword.TabIndex = 2;
            this.lblTaskPassword.Text = "Password:";
            // 
            // txtTaskPass
            // 
            this.txtTaskPass.Location = new System.Drawing.Point(104, 49);
            this.txtTaskPass.Name = "txtTaskPass";
            this.txtTaskPass.PasswordChar = '*';
            this.txtTaskPass.Size = new System.Drawing.Size(175, 20);
            this.txtTaskPass.TabIndex = 3;
            // 
            // lblConfirmpass
            // 
            this.lblConfirmpass.AutoSize = true;
            this.lblConfirmpass.Location = new System.Drawing.Point(4, 91);
            this.lblConfirmpass.Name = "lblConfirmpass";
            this.lblConfirmpass.Size = new System.Drawing.Size(94, 13);
            this.lblConfirmpass.TabIndex = 4;
            this.lblConfirmpass.Text = "Confirm Password:";
            // 
            // txtConfirmPass
            // 
            this.txtConfirmPass.Location = new System.Drawing.Point(104, 88);
            this.txtConfirmPass.Name = "txtConfirmPass";
            this.txtConfirmPass.PasswordChar = '*';
            this.txtConfirmPass.Size = new System.Drawing.Size(175, 20);
            this.txtConfirmPass.TabIndex = 5;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(123, 124);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 7;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // CloseBtn
            // 
            this.CloseBtn.Location = new System.Drawing.Point(204, 124);
            this.CloseBtn.Name = "CloseBtn";
            this.CloseBtn.Size = new System.Drawing.Size(75, 23);
            this.CloseBtn.TabIndex = 8;
            this.CloseBtn.Text = "Cancel";
            this.CloseBtn.UseVisualStyleBackColor = true;
            this.CloseBtn.Click += new System.EventHandler(this.CloseBtn_Click);
            // 
            // ScheduleTaskCredentials
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(290, 160);
            this.Controls.Add(this.CloseBtn);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.txtConfirmPass);
            this.Controls.Add(this.lblConfirmpass);
            this.Controls.Add(this.txtTaskPass);
            this.Controls.Add(this.lblTaskPassword);
            this.Controls.Add(this.lblTaskUserName);
            this.Controls.Add(this.txtTaskUsername);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ScheduleTaskCredentials";
            this.ShowInTaskbar = false;
            this.Text = "Task Scheduler";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TextBox txtTaskUsername;
        private System.Windows.Forms.Label lblTaskUserName;
        private System.Windows.Forms.Label lblTaskPassword;
        private System.Windows.Forms.TextBox txtTaskPass;
        private System.Windows.Forms.Label lblConfirmpass;
        private System.Windows.Forms.TextBox txtConfirmPass;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button CloseBtn;
    }
}
