namespace SPOnlineReporter
{
    partial class ManagedProfiles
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManagedProfiles));
            this.lstProfiles = new System.Windows.Forms.ListBox();
            this.btnProfileAdd = new System.Windows.Forms.Button();
            this.btnProfileRemove = new System.Windows.Forms.Button();
            this.btnProfileClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstProfiles
            // 
            this.lstProfiles.FormattingEnabled = true;
            this.lstProfiles.Location = new System.Drawing.Point(12, 12);
            this.lstProfiles.Name = "lstProfiles";
            this.lstProfiles.Size = new System.Drawing.Size(163, 225);
            this.lstProfiles.TabIndex = 0;
            // 
            // btnProfileAdd
            // 
            this.btnProfileAdd.Location = new System.Drawing.Point(191, 12);
            this.btnProfileAdd.Name = "btnProfileAdd";
            this.btnProfileAdd.Size = new System.Drawing.Size(75, 23);
            this.btnProfileAdd.TabIndex = 1;
            this.btnProfileAdd.Text = "&Add";
            this.btnProfileAdd.UseVisualStyleBackColor = true;
            this.btnProfileAdd.Click += new System.EventHandler(this.btnProfileAdd_Click);
            // 
            // btnProfileRemove
            // 
            this.btnProfileRemove.Location = new System.Drawing.Point(191, 51);
            this.btnProfileRemove.Name = "btnProfileRemove";
            this.btnProfileRemove.Size = new System.Drawing.Size(75, 23);
            this.btnProfileRemove.TabIndex = 2;
            this.btnProfileRemove.Text = "&Remove";
            this.btnProfileRemove.UseVisualStyleBackColor = true;
            this.btnProfileRemove.Click += new System.EventHandler(this.btnProfileRemove_Click);
            // 
            // btnProfileClose
            // 
            this.btnProfileClose.Location = new System.Drawing.Point(191, 214);
            this.btnProfileClose.Name = "btnProfileClose";
            this.btnProfileClose.Size = new System.Drawing.Size(75, 23);
            this.btnProfileClose.TabIndex = 3;
            this.btnProfileClose.Text = "&Close";
            this.btnProfileClose.UseVisualStyleBackColor = true;
            this.btnProfileClose.Click += new System.EventHandler(this.btnProfileClose_Click);
            // 
            // ManagedProfiles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(285, 261);
            this.Controls.Add(this.btnProfileClose);
            this.Controls.Add(this.btnProfileRemove);
            this.Controls.Add(this.btnProfileAdd);
            this.Controls.Add(this.lstProfiles);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManagedProfiles";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Profile Manager";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ListBox lstProfiles;
        private System.Windows.Forms.Button btnProfileAdd;
        private System.Windows.Forms.Button btnProfileRemove;
        private System.Windows.Forms.Button btnProfileClose;
    }
}
