/*
 * Lets the user build a file, folder or attachment name mask by appending <Macro> tokens to a text
 * box, choosing each token from a list of macros with sample values. The constructor sets the
 * captions from the mask type, pre-fills the current mask and fills the macro list. Insert or a
 * double-click appends the selected macro, and OK hands the trimmed text back through
 * frmMailExport.returnNameMask before closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailExport
{
    public class NameMask : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblMaskTitle;
        private System.Windows.Forms.ListView lvMaskItems;
        private System.Windows.Forms.Button btnInsert;
        private System.Windows.Forms.Label lblSelectedMasks;
        private System.Windows.Forms.TextBox txtSelectedMasks;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        /// <summary>
        /// Set from the constructor argument. 'file', 'folder' and 'attachment' choose the
        /// captions, and only 'folder' gets the shorter macro list.
        /// </summary>
        public string maskType = string.Empty;
        private System.ComponentModel.IContainer components = null;

        public NameMask(string maskText, string currentText)
        {
            InitializeComponent();
            maskType = maskText;
            // Any other value leaves the designer placeholder 'label1' captions and the form title
            // 'Name Mask'.
            if (maskType == "file")
            {
                this.Text = "File name mask";
                lblMaskTitle.Text = "Specity file name mask for exporting items";
                lblSelectedMasks.Text = "File Name:";
            }
            else if (maskType == "folder")
            {
                this.Text = "Folder name mask";
                lblMaskTitle.Text = "Specity folder name mask for exporting folders";
                lblSelectedMasks.Text = "Folder Name:";
            }
            else if (maskType == "attachment")
            {
                this.Text = "Attachment folder mask";
                lblMaskTitle.Text = "Specity attachment folder name mask for exporting attachments";
                lblSelectedMasks.Text = "Attachment Name:";
            }
            txtSelectedMasks.Text = currentText;
            fillMaskValues(maskType);

        }
        /// <summary>
        /// Folder masks offer FolderName, TimeStamp and Index, and every other mask type also gets
        /// Subject. The first row is selected so that Insert has an item to add even before the
        /// user clicks the list.
        /// </summary>
        private void fillMaskValues(string MaskType)
        {
            if (MaskType == "folder")
            {
                ListViewItem lvItem = new ListViewItem("FolderName");
                lvItem.SubItems.Add("Inbox");
                lvMaskItems.Items.Add(lvItem);
                lvItem = new ListViewItem("TimeStamp");
                lvItem.SubItems.Add("20141027-160630");
                lvMaskItems.Items.Add(lvItem);
                lvItem = new ListViewItem("Index");
                lvItem.SubItems.Add("1");
                lvMaskItems.Items.Add(lvItem);
            }
            else
            {
                ListViewItem lvItem = new ListViewItem("FolderName");
                lvItem.SubItems.Add("Inbox");
                lvMaskItems.Items.Add(lvItem);
                lvItem = new ListViewItem("Subject");
                lvItem.SubItems.Add("Mail item");
                lvMaskItems.Items.Add(lvItem);
                lvItem = new ListViewItem("TimeStamp");
                lvItem.SubItems.Add("20141027-160630");
                lvMaskItems.Items.Add(lvItem);

                lvItem = new ListViewItem("Index");
                lvItem.SubItems.Add("1");
                lvMaskItems.Items.Add(lvItem);
            }
            lvMaskItems.Items[0].Selected = true;
        }

        /// <summary>
        /// Does the same as Insert. MultiSelect is off, so at most one item is selected.
        /// </summary>
        private void lvMaskItems_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (lvMaskItems.SelectedItems.Count > 0)
                insertText(lvMaskItems.SelectedItems[0].Text);
        }

        private void btnInsert_Click(object sender, EventArgs e)
        {
            if (lvMaskItems.SelectedItems.Count > 0)
                insertText(lvMaskItems.SelectedItems[0].Text);
        }

        /// <summary>
        /// Appends at the end of the text regardless of the caret position. For example, 'Export_'
        /// plus Subject gives 'Export_&lt;Subject&gt;'.
        /// </summary>
        private void insertText(string maskText)
        {
            txtSelectedMasks.Text = string.Format("{0}<{1}>", txtSelectedMasks.Text,maskText);
        }

        /// <summary>
        /// Leaves frmMailExport.returnNameMask unchanged.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Neither button sets a DialogResult, so the mask reaches the caller only through
        /// returnNameMask. Whitespace at both ends is trimmed off before it is stored.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            frmMailExport.returnNameMask = txtSelectedMasks.Text.Trim();
            this.Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NameMask));
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblMaskTitle = new System.Windows.Forms.Label();
            this.lvMaskItems = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.btnInsert = new System.Windows.Forms.Button();
            this.lblSelectedMasks = new System.Windows.Forms.Label();
            this.txtSelectedMasks = new System.Windows.Forms.TextBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblMaskTitle);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(405, 28);
            this.panel1.TabIndex = 0;
            // 
            // lblMaskTitle
            // 
            this.lblMaskTitle.AutoSize = true;
            this.lblMaskTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMaskTitle.Location = new System.Drawing.Point(6, 9);
            this.lblMaskTitle.Name = "lblMaskTitle";
            this.lblMaskTitle.Size = new System.Drawing.Size(41, 13);
            this.lblMaskTitle.TabIndex = 0;
            this.lblMaskTitle.Text = "label1";
            // 
            // lvMaskItems
            // 
            this.lvMaskItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.lvMaskItems.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvMaskItems.FullRowSelect = true;
            this.lvMaskItems.Location = new System.Drawing.Point(6, 33);
            this.lvMaskItems.MultiSelect = false;
            this.lvMaskItems.Name = "lvMaskItems";
            this.lvMaskItems.Size = new System.Drawing.Size(393, 146);
            this.lvMaskItems.TabIndex = 1;
            this.lvMaskItems.UseCompatibleStateImageBehavior = false;
            this.lvMaskItems.View = System.Windows.Forms.View.Details;
            this.lvMaskItems.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lvMaskItems_MouseDoubleClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Macro";
            this.columnHeader1.Width = 185;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Sample Value";
            this.columnHeader2.Width = 198;
            // 
            // btnInsert
            // 
            this.btnInsert.Location = new System.Drawing.Point(324, 185);
            this.btnInsert.Name = "btnInsert";
            this.btnInsert.Size = new System.Drawing.Size(75, 23);
            this.btnInsert.TabIndex = 2;
            this.btnInsert.Text = "Insert";
            this.btnInsert.UseVisualStyleBackColor = true;
            this.btnInsert.Click += new System.EventHandler(this.btnInsert_Click);
            // 
            // lblSelectedMasks
            // 
            this.lblSelectedMasks.AutoSize = true;
            this.lblSelectedMasks.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSelectedMasks.Location = new System.Drawing.Point(6, 195);
            this.lblSelectedMasks.Name = "lblSelectedMasks";
            this.lblSelectedMasks.Size = new System.Drawing.Size(41, 13);
            this.lblSelectedMasks.TabIndex = 3;
            this.lblSelectedMasks.Text = "label1";
            // 
            // txtSelectedMasks
            // 
            this.txtSelectedMasks.Location = new System.Drawing.Point(6, 214);
            this.txtSelectedMasks.Name = "txtSelectedMasks";
            this.txtSelectedMasks.Size = new System.Drawing.Size(393, 20);
            this.txtSelectedMasks.TabIndex = 4;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(324, 240);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(243, 240);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // NameMask
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(405, 270);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.txtSelectedMasks);
            this.Controls.Add(this.lblSelectedMasks);
            this.Controls.Add(this.btnInsert);
            this.Controls.Add(this.lvMaskItems);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NameMask";
            this.ShowInTaskbar = false;
            this.Text = "Name Mask";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
