/*
 * Shows the errors gathered during report data collection in a read-only grid. The caller fills
 * the public dicerrors before showing the form, keyed by user name with a description and a
 * resolution for each entry. The Load handler copies it into a three-column DataTable and binds
 * that table to grdErrorInfo.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;
using System.Drawing;
using System.ComponentModel;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    /// <summary>
    /// This dialog shows the list of errors occured during report data collection.
    /// </summary>
    public class frmErrorViewer : Form
    {
        #region My member variables
        /// <summary>
        /// Contains the list of errors during the collection time.
        /// </summary>
        public Dictionary<string, string[]> dicerrors;
        /// <summary>
        /// Built anew on each Load from dicerrors and used as the grid's data source.
        /// </summary>
        private System.Data.DataTable dtgriddata;
        private IContainer components;
        internal System.Windows.Forms.Panel DescriptionPanel;
        public System.Windows.Forms.Label lblDescription;
        public System.Windows.Forms.Button cmdClose;
        /// <summary>
        /// The list view is created hidden and disabled in the same area as the grid, which shows
        /// the data.
        /// </summary>
        private ListView lstError;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader3;
        public DataGridView grdErrorInfo;

        #endregion

        #region My Constructors
        /// <summary>
        /// The frmErrorViewer constructor.
        /// </summary>
        public frmErrorViewer()
        {
            InitializeComponent();
        }
        #endregion

        #region Error console Show event
        /// <summary>
        /// This event is used to appear the error console dialog box.
        /// So users can find out the error occured during report data collection time.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmErrorViewer_Load(object sender, EventArgs e)
        {
            // With dicerrors null or empty, the grid keeps its designer state and shows nothing.
            if (dicerrors != null && dicerrors.Count > 0)
            {
                // DataSource is cleared first because Rows.Clear is not allowed on a data-bound
                // grid.
                grdErrorInfo.DataSource = null;
                grdErrorInfo.Columns.Clear();
                grdErrorInfo.Rows.Clear();
                dtgriddata = new DataTable();
                DataColumn dc = new DataColumn("User Name");
                dtgriddata.Columns.Add(dc);
                dc = new DataColumn("Error Description");
                dtgriddata.Columns.Add(dc);
                dc = new DataColumn("Error Resolution");
                dtgriddata.Columns.Add(dc);
                DataRow drnew;
                foreach (KeyValuePair<string, string[]> pair in dicerrors)
                {
                    // Each value array needs at least two items: index 0 is the description and
                    // index 1 the resolution; extra items are ignored.
                    string[] pairedString = pair.Value;
                    drnew = dtgriddata.NewRow();
                    drnew["User Name"] = pair.Key;
                    drnew["Error Description"] = pairedString[0];
                    drnew["Error Resolution"] = pairedString[1];
                    dtgriddata.Rows.Add(drnew);
                }
                // The grid generates its columns from the table, sized by the AllCells settings in
                // InitializeComponent.
                grdErrorInfo.DataSource = dtgriddata;
            }
        }
        #endregion

        private void cmdClose_Click(object sender, EventArgs e)
        {
            Close();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Error viewer form design code
        /// <summary>
        /// Lays out the controls and wires the Load and Close handlers; cmdClose also carries
        /// DialogResult.Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmErrorViewer));
            DescriptionPanel = new System.Windows.Forms.Panel();
            lblDescription = new System.Windows.Forms.Label();
            cmdClose = new System.Windows.Forms.Button();
            lstError = new System.Windows.Forms.ListView();
            columnHeader4 = new System.Windows.Forms.ColumnHeader();
            columnHeader1 = new System.Windows.Forms.ColumnHeader();
            columnHeader3 = new System.Windows.Forms.ColumnHeader();
            grdErrorInfo = new DataGridView();
            DescriptionPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(grdErrorInfo)).BeginInit();
            SuspendLayout();
            DescriptionPanel.BackColor = System.Drawing.SystemColors.Window;
            DescriptionPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            DescriptionPanel.Controls.Add(lblDescription);
            DescriptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
            DescriptionPanel.Location = new System.Drawing.Point(0, 0);
            DescriptionPanel.Name = "DescriptionPanel";
            DescriptionPanel.Size = new System.Drawing.Size(479, 46);
            DescriptionPanel.TabIndex = 6;
            lblDescription.BackColor = System.Drawing.Color.Transparent;
            lblDescription.Cursor = System.Windows.Forms.Cursors.Default;
            lblDescription.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblDescription.ForeColor = System.Drawing.SystemColors.ControlText;
            lblDescription.Location = new System.Drawing.Point(12, 9);
            lblDescription.Name = "lblDescription";
            lblDescription.RightToLeft = System.Windows.Forms.RightToLeft.No;
            lblDescription.Size = new System.Drawing.Size(403, 31);
            lblDescription.TabIndex = 0;
            lblDescription.Text = "This error report window shows the list of errors occured during connection or report data collection.";
            cmdClose.BackColor = System.Drawing.SystemColors.Control;
            cmdClose.Cursor = System.Windows.Forms.Cursors.Default;
            cmdClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            cmdClose.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cmdClose.ForeColor = System.Drawing.SystemColors.ControlText;
            cmdClose.Location = new System.Drawing.Point(400, 295);
            cmdClose.Name = "cmdClose";
            cmdClose.RightToLeft = System.Windows.Forms.RightToLeft.No;
            cmdClose.Size = new System.Drawing.Size(75, 23);
            cmdClose.TabIndex = 5;
            cmdClose.Text = "&Close";
            cmdClose.UseVisualStyleBackColor = false;
            cmdClose.Click += new EventHandler(cmdClose_Click);
            lstError.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            columnHeader4,
            columnHeader1,
            columnHeader3});
            lstError.Enabled = false;
            lstError.Location = new System.Drawing.Point(2, 52);
            lstError.Name = "lstError";
            lstError.Size = new System.Drawing.Size(475, 237);
            lstError.TabIndex = 7;
            lstError.UseCompatibleStateImageBehavior = false;
            lstError.View = System.Windows.Forms.View.Details;
            lstError.Visible = false;
            columnHeader4.Text = "User Name";
            columnHeader4.Width = 129;
            columnHeader1.Text = "Error Description";
            columnHeader1.Width = 143;
            columnHeader3.Text = "Error Resolution";
            columnHeader3.Width = 139;
            grdErrorInfo.AllowUserToAddRows = false;
            grdErrorInfo.AllowUserToDeleteRows = false;
            grdErrorInfo.AllowUserToResizeRows = false;
            grdErrorInfo.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            grdErrorInfo.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            grdErrorInfo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            grdErrorInfo.DefaultCellStyle = dataGridViewCellStyle1;
            grdErrorInfo.Location = new System.Drawing.Point(2, 52);
            grdErrorInfo.MultiSelect = false;
            grdErrorInfo.Name = "grdErrorInfo";
            grdErrorInfo.ReadOnly = true;
            grdErrorInfo.RowHeadersVisible = false;
            grdErrorInfo.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            grdErrorInfo.Size = new System.Drawing.Size(477, 237);
            grdErrorInfo.TabIndex = 8;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(479, 322);
            Controls.Add(grdErrorInfo);
            Controls.Add(lstError);
            Controls.Add(DescriptionPanel);
            Controls.Add(cmdClose);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmErrorViewer";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Error Viewer";
            Load += new EventHandler(frmErrorViewer_Load);
            DescriptionPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(grdErrorInfo)).EndInit();
            ResumeLayout(false);
        }
        #endregion
    }
}
