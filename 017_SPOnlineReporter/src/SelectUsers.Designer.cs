namespace SPOnlineReporter
{
    partial class SelectUsers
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
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectUsers));
            this.panel1 = new System.Windows.Forms.Panel();
            this.ListCombo = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.ScopeCombo = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.rdbListItems = new System.Windows.Forms.RadioButton();
            this.rdbLists = new System.Windows.Forms.RadioButton();
            this.rdbSites = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.dgGroups = new System.Windows.Forms.CheckedListBox();
            this.dgUsers = new System.Windows.Forms.CheckedListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.ListCombo);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.ScopeCombo);
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.rdbListItems);
            this.panel1.Controls.Add(this.rdbLists);
            this.panel1.Controls.Add(this.rdbSites);
            this.panel1.Controls.Add(this.btnOK);
            this.panel1.Controls.Add(this.btnCancel);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.dgGroups);
            this.panel1.Controls.Add(this.dgUsers);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(678, 414);
            this.panel1.TabIndex = 0;
            // 
            // ListCombo
            // 
            this.ListCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ListCombo.FormattingEnabled = true;
            this.ListCombo.Location = new System.Drawing.Point(265, 341);
            this.ListCombo.Name = "ListCombo";
            this.ListCombo.Size = new System.Drawing.Size(223, 21);
            this.ListCombo.TabIndex = 19;
            this.ListCombo.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(262, 316);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(74, 17);
            this.label6.TabIndex = 18;
            this.label6.Text = "Select List:";
            this.label6.Visible = false;
            // 
            // ScopeCombo
            // 
            this.ScopeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ScopeCombo.FormattingEnabled = true;
            this.ScopeCombo.Location = new System.Drawing.Point(11, 341);
            this.ScopeCombo.Name = "ScopeCombo";
            this.ScopeCombo.Size = new System.Drawing.Size(223, 21);
            this.ScopeCombo.TabIndex = 17;
            this.ScopeCombo.SelectedIndexChanged += new System.EventHandler(this.ScopeCombo_SelectedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(8, 316);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(93, 17);
            this.label5.TabIndex = 16;
            this.label5.Text = "Report Scope:";
            // 
            // rdbListItems
            // 
            this.rdbListItems.AutoSize = true;
            this.rdbListItems.Location = new System.Drawing.Point(118, 284);
            this.rdbListItems.Name = "rdbListItems";
            this.rdbListItems.Size = new System.Drawing.Size(69, 17);
            this.rdbListItems.TabIndex = 15;
            this.rdbListItems.TabStop = true;
            this.rdbListItems.Text = "List Items";
            this.rdbListItems.UseVisualStyleBackColor = true;
            this.rdbListItems.CheckedChanged += new System.EventHandler(this.FilltheCombo);
            // 
            // rdbLists
            // 
            this.rdbLists.AutoSize = true;
            this.rdbLists.Location = new System.Drawing.Point(66, 284);
            this.rdbLists.Name = "rdbLists";
            this.rdbLists.Size = new System.Drawing.Size(46, 17);
            this.rdbLists.TabIndex = 14;
            this.rdbLists.TabStop = true;
            this.rdbLists.Text = "Lists";
            this.rdbLists.UseVisualStyleBackColor = true;
            this.rdbLists.CheckedChanged += new System.EventHandler(this.FilltheCombo);
            // 
            // rdbSites
            // 
            this.rdbSites.AutoSize = true;
            this.rdbSites.Checked = true;
            this.rdbSites.Location = new System.Drawing.Point(12, 284);
            this.rdbSites.Name = "rdbSites";
            this.rdbSites.Size = new System.Drawing.Size(48, 17);
            this.rdbSites.TabIndex = 13;
            this.rdbSites.TabStop = true;
            this.rdbSites.Text = "Sites";
            this.rdbSites.UseVisualStyleBackColor = true;
            this.rdbSites.CheckedChanged += new System.EventHandler(this.FilltheCombo);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(510, 379);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(591, 379);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.okBTN_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(8, 254);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(491, 17);
            this.label4.TabIndex = 7;
            this.label4.Text = "Securable objects to fetch effective permissions for the selected users/groups:";
            // 
            // dgGroups
            // 
            this.dgGroups.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dgGroups.FormattingEnabled = true;
            this.dgGroups.Location = new System.Drawing.Point(351, 62);
            this.dgGroups.Name = "dgGroups";
            this.dgGroups.Size = new System.Drawing.Size(315, 164);
            this.dgGroups.TabIndex = 6;
            this.dgGroups.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.dgGroups_ItemCheck);
            // 
            // dgUsers
            // 
            this.dgUsers.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dgUsers.FormattingEnabled = true;
            this.dgUsers.Location = new System.Drawing.Point(11, 62);
            this.dgUsers.Name = "dgUsers";
            this.dgUsers.Size = new System.Drawing.Size(315, 164);
            this.dgUsers.TabIndex = 5;
            this.dgUsers.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.dgUsers_ItemCheck);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(348, 42);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 17);
            this.label3.TabIndex = 4;
            this.label3.Text = "Groups:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(8, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(45, 17);
            this.label2.TabIndex = 3;
            this.label2.Text = "Users:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(7, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(441, 21);
            this.label1.TabIndex = 2;
            this.label1.Text = "Select Users or Groups to fetch the effective permissions:";
            // 
            // SelectUsers
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(678, 414);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectUsers";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "User / Group Selection";
            this.Load += new System.EventHandler(this.SelectUsers_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckedListBox dgUsers;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckedListBox dgGroups;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.RadioButton rdbListItems;
        private System.Windows.Forms.RadioButton rdbLists;
        private System.Windows.Forms.RadioButton rdbSites;
        private System.Windows.Forms.ComboBox ListCombo;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox ScopeCombo;
        private System.Windows.Forms.Label label5;
    }
}
