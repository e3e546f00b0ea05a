/*
 * Shows a borderless progress window while delivery data is collected on a background worker, and
 * closes itself when the work ends. Load starts a stopwatch, a UI timer and the worker, in that
 * order. The worker blocks on the asynchronous collection call. Each timer tick shows the elapsed
 * time and sometimes copies static progress text from ProcessDeliveryDetails into the labels.
 * Cancel only sets the shared IsCanceled flag; the form never stops the worker itself.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics.Mail_Delivery
{
    public class MailDeliveryStatus : Form
    {
        #region Form Private Declaration
        private System.ComponentModel.IContainer components;
        private string FormName = "Mail_Analytics.Mail_Delivery_MailDeliveryStatus";
        private Label lbl_MailboxName;
        private Label lbl_CollectData;
        internal Label lbl_ElapsedTime;
        internal Label lbl_Time;
        private ProgressBar pgBar;
        private Button btn_Close;
        private Timer elapsedTimer;
        private System.ComponentModel.BackgroundWorker bgWorker;
        private Label lbl_Folder;
        private Label lbl_MailboxCount;
        private string toMailAddress = string.Empty;
        private string dateCondition = string.Empty;
        private string dateValue = string.Empty;
        private string selectedMailbox = string.Empty;
        private string selectedItemIds = string.Empty;
        private string conversationIds = string.Empty;
        private Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Static, so it is shared by every instance of this form. It is reset to false when a
        /// form is created, so Cancel stops only the collection of the form that is open.
        /// </summary>
        public static bool IsCanceled = false;
        #endregion

        public MailDeliveryStatus(string dateConditionFromUI, string DateValueFromUI, string selectedMailboxFromUI, string selectedItemIdsFromUI, string conversationIdsFromUI)
        {
            InitializeComponent();
            IsCanceled = false;
            dateCondition = dateConditionFromUI;
            dateValue = DateValueFromUI;
            selectedMailbox = selectedMailboxFromUI;
            selectedItemIds = selectedItemIdsFromUI;
            conversationIds = conversationIdsFromUI;
        }
        #region Events Declaration
        private void bgWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                ProcessDeliveryDetails otData = new ProcessDeliveryDetails();
                // GetAwaiter().GetResult() holds the worker thread until the task ends, so
                // RunWorkerCompleted fires only after collection has finished or thrown.
                otData.InitiateDataCollection(dateCondition, dateValue, selectedMailbox, selectedItemIds, conversationIds).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so completion still runs and the window
                // closes as on success.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(FormName, "bgWorker_DoWork", ex.Message);
            }
        }

        private void bgWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // This handler runs whether collection succeeded, failed or was canceled, so the
            // window always closes here once the work ends.
            stopwatch.Stop();
            elapsedTimer.Stop();
            Close();
        }

        private void ElapsedTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (stopwatch.IsRunning)
                {
                    TimeSpan ts = stopwatch.Elapsed;
                    // Formats as days.hours:minutes:seconds; for example, 1 day 2 h 3 min 4 s
                    // shows as "01.02:03:04".
                    lbl_Time.Text = string.Format("{0:00}.{1:00}:{2:00}:{3:00}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);

                    // This tests the seconds component, not the total seconds, so the labels
                    // refresh at 0:00:00, 0:00:05 and so on. They refresh on every tick during
                    // those seconds, copying values that the worker thread writes.
                    if (ts.Seconds % 5 == 0)
                    {
                        lbl_Folder.Text = ProcessDeliveryDetails.FolderText;
                        lbl_MailboxCount.Text = ProcessDeliveryDetails.MailboxCount;
                        lbl_MailboxName.Text = ProcessDeliveryDetails.MailboxText;
                    }
                }
            }
            catch (Exception ex)
            {
                lbl_Time.Text = string.Empty;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(FormName, "ElapsedTimer_Tick", ex.Message);
            }
        }

        private void MailDeliveryStatus_Load(object sender, EventArgs e)
        {
            try
            {
                //Start the Stopwatch
                stopwatch.Start();
                // The timer's Interval is never set, so it ticks at the WinForms default of 100
                // ms.
                elapsedTimer.Start();
                // The stopwatch and timer start before the worker, so the elapsed time covers the
                // whole run.
                bgWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(FormName, "MailDeliveryStatus_Load", ex.Message);
            }
        }
        private void btn_Close_Click(object sender, EventArgs e)
        {
            // The button does not call CancelAsync or Close, so the window stays open until the
            // worker completes.
            IsCanceled = true;
        }
        #endregion

        #region Form Methods
        protected override void Dispose(bool disposing)
        {
            // components owns elapsedTimer, so disposing it also disposes the timer.
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lbl_MailboxName = new System.Windows.Forms.Label();
            this.lbl_ElapsedTime = new System.Windows.Forms.Label();
            this.lbl_Time = new System.Windows.Forms.Label();
            this.pgBar = new System.Windows.Forms.ProgressBar();
            this.btn_Close = new System.Windows.Forms.Button();
            this.elapsedTimer = new System.Windows.Forms.Timer(this.components);
            this.bgWorker = new System.ComponentModel.BackgroundWorker();
            this.lbl_Folder = new System.Windows.Forms.Label();
            this.lbl_MailboxCount = new System.Windows.Forms.Label();
            this.lbl_CollectData = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbl_MailboxName
            // 
            this.lbl_MailboxName.AutoSize = true;
            this.lbl_MailboxName.Location = new System.Drawing.Point(18, 40);
            this.lbl_MailboxName.Name = "lblMailboxName";
            this.lbl_MailboxName.Size = new System.Drawing.Size(82, 13);
            this.lbl_MailboxName.TabIndex = 34;
            this.lbl_MailboxName.Text = "Current mailbox:";
            // 
            // lblElapsedTime
            // 
            this.lbl_ElapsedTime.AutoSize = true;
            this.lbl_ElapsedTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_ElapsedTime.Location = new System.Drawing.Point(7, 146);
            this.lbl_ElapsedTime.Name = "ElapsedTimeLabel";
            this.lbl_ElapsedTime.Size = new System.Drawing.Size(84, 13);
            this.lbl_ElapsedTime.TabIndex = 32;
            this.lbl_ElapsedTime.Text = "Elapsed Time:";
            // 
            // lblTime
            // 
            this.lbl_Time.AutoSize = true;
            this.lbl_Time.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_Time.Location = new System.Drawing.Point(95, 146);
            this.lbl_Time.Name = "TimeLabel";
            this.lbl_Time.Size = new System.Drawing.Size(67, 13);
            this.lbl_Time.TabIndex = 31;
            this.lbl_Time.Text = "00.00:00:00";
            // 
            // pgBar
            // 
            this.pgBar.Location = new System.Drawing.Point(1, 117);
            this.pgBar.Name = "pgBar";
            this.pgBar.Size = new System.Drawing.Size(439, 21);
            this.pgBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.pgBar.TabIndex = 30;
            // 
            // btn_Close
            // 
            this.btn_Close.Location = new System.Drawing.Point(361, 141);
            this.btn_Close.Name = "btnClose";
            this.btn_Close.Size = new System.Drawing.Size(75, 23);
            this.btn_Close.TabIndex = 29;
            this.btn_Close.Text = "Cancel";
            this.btn_Close.UseVisualStyleBackColor = true;
            this.btn_Close.Click += new System.EventHandler(this.btn_Close_Click);
            // 
            // elapsedTimer
            // 
            this.elapsedTimer.Tick += new System.EventHandler(this.ElapsedTimer_Tick);
            // 
            // bgWorker
            // 
            this.bgWorker.WorkerReportsProgress = true;
            this.bgWorker.WorkerSupportsCancellation = true;
            this.bgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
            this.bgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgWorker_RunWorkerCompleted);
            // 
            // lbl_Folder
            // 
            this.lbl_Folder.AutoSize = true;
            this.lbl_Folder.Location = new System.Drawing.Point(18, 65);
            this.lbl_Folder.Name = "lblFolder";
            this.lbl_Folder.Size = new System.Drawing.Size(164, 13);
            this.lbl_Folder.TabIndex = 36;
            this.lbl_Folder.Text = "Current folder: collecting folders...";
            // 
            // lblMailboxCount
            // 
            this.lbl_MailboxCount.AutoSize = true;
            this.lbl_MailboxCount.Location = new System.Drawing.Point(18, 90);
            this.lbl_MailboxCount.Name = "lblMailboxCount";
            this.lbl_MailboxCount.Size = new System.Drawing.Size(100, 13);
            this.lbl_MailboxCount.TabIndex = 35;
            this.lbl_MailboxCount.Text = "Processing mailbox:";
            // 
            // lblCollect
            // 
            this.lbl_CollectData.AutoSize = true;
            this.lbl_CollectData.Location = new System.Drawing.Point(18, 15);
            this.lbl_CollectData.Name = "lblCollect";
            this.lbl_CollectData.Size = new System.Drawing.Size(116, 13);
            this.lbl_CollectData.TabIndex = 33;
            this.lbl_CollectData.Text = "Collecting report data...";
            // 
            // MailDeliveryStatus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(441, 163);
            this.Controls.Add(this.lbl_MailboxName);
            this.Controls.Add(this.lbl_ElapsedTime);
            this.Controls.Add(this.lbl_Time);
            this.Controls.Add(this.pgBar);
            this.Controls.Add(this.btn_Close);
            this.Controls.Add(this.lbl_Folder);
            this.Controls.Add(this.lbl_MailboxCount);
            this.Controls.Add(this.lbl_CollectData);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MailDeliveryStatus";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MailDeliveryStatus";
            this.Load += new System.EventHandler(this.MailDeliveryStatus_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
