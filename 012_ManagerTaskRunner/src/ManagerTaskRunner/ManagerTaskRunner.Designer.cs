namespace ManagerTaskRunner
{
    partial class ManagerTaskRunner
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The runner's window: the header with the task name, the report's
        /// category and name, the status line and progress bar that the run updates, and the timer
        /// of the elapsed time.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblTask = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label9 = new System.Windows.Forms.Label();
            this.lblFeature = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.lblTaskName = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.pbarExport = new System.Windows.Forms.ProgressBar();
            this.label6 = new System.Windows.Forms.Label();
            this.lblHeader = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Size = new System.Drawing.Size(560, 28);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.lblTask);
            this.panel1.Controls.Add(this.label2);
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(360, 7);
            this.label1.Text = "Task Name:";
            this.lblTask.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblTask.Location = new System.Drawing.Point(440, 7);
            this.lblTask.ReadOnly = true;
            this.lblTask.Size = new System.Drawing.Size(110, 14);
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 7);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Size = new System.Drawing.Size(560, 56);
            this.panel2.Controls.Add(this.label9);
            this.panel2.Controls.Add(this.lblFeature);
            this.panel2.Controls.Add(this.label10);
            this.panel2.Controls.Add(this.lblTaskName);
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(8, 8);
            this.label9.Text = "Report Category:";
            this.lblFeature.AutoSize = true;
            this.lblFeature.Location = new System.Drawing.Point(120, 8);
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(8, 32);
            this.label10.Text = "Report Name:";
            this.lblTaskName.AutoSize = true;
            this.lblTaskName.Location = new System.Drawing.Point(120, 32);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.label4);
            this.panel3.Controls.Add(this.label5);
            this.panel3.Controls.Add(this.button1);
            this.panel3.Controls.Add(this.pbarExport);
            this.panel3.Controls.Add(this.label6);
            this.panel3.Controls.Add(this.lblHeader);
            this.panel3.Controls.Add(this.label8);
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(8, 8);
            this.label8.Text = "Status:";
            this.lblHeader.AutoSize = true;
            this.lblHeader.Location = new System.Drawing.Point(120, 8);
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(8, 32);
            this.label6.Text = "Overall Progress:";
            this.pbarExport.Location = new System.Drawing.Point(120, 30);
            this.pbarExport.Size = new System.Drawing.Size(430, 18);
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 60);
            this.label5.Text = "Elapsed Time:";
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(120, 60);
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 84);
            this.button1.Location = new System.Drawing.Point(470, 80);
            this.button1.Size = new System.Drawing.Size(80, 24);
            this.button1.Text = "End Task";
            this.ClientSize = new System.Drawing.Size(560, 200);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "ManagerTaskRunner";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pelvera Office 365 Management Suite - Task Runner";
            this.Load += new System.EventHandler(this.ExchangeReports_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
