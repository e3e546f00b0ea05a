namespace SPOnlineReporter
{
    partial class SiteLevel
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
            this.IterationPanel = new System.Windows.Forms.Panel();
            this.iterationLevel = new System.Windows.Forms.NumericUpDown();
            this.IterationPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.iterationLevel)).BeginInit();
            this.SuspendLayout();
            // 
            // IterationPanel
            // 
            this.IterationPanel.Controls.Add(this.iterationLevel);
            this.IterationPanel.Location = new System.Drawing.Point(39, 13);
            this.IterationPanel.Name = "IterationPanel";
            this.IterationPanel.Size = new System.Drawing.Size(41, 23);
            this.IterationPanel.TabIndex = 0;
            // 
            // iterationLevel
            // 
            this.iterationLevel.Location = new System.Drawing.Point(1, 2);
            this.iterationLevel.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.iterationLevel.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.iterationLevel.Name = "iterationLevel";
            this.iterationLevel.ReadOnly = true;
            this.iterationLevel.Size = new System.Drawing.Size(40, 20);
            this.iterationLevel.TabIndex = 1;
            this.iterationLevel.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.iterationLevel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.iterationLevel_KeyDown);
            // 
            // SiteLevel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(309, 174);
            this.Controls.Add(this.IterationPanel);
            this.Name = "SiteLevel";
            this.Text = "SiteLevel";
            this.IterationPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.iterationLevel)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NumericUpDown iterationLevel;
        public System.Windows.Forms.Panel IterationPanel;
    }
}
