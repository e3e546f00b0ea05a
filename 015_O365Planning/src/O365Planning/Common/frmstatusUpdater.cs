using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace O365Planning.Common
{
    /// <summary>
    /// The progress form of StatusUpdater. When shown it calls the method named
    /// StatusUpdaterInfo.CallBackProcedureName on StatusUpdaterInfo.DataCollectorObject (with
    /// ArgParams): in synchronous mode on the caller's thread while the form loads, otherwise on a
    /// worker thread while the form is shown. The collector reports through UpdateStatus and closes
    /// the form with CloseForm; a callback that fails closes it too.
    /// </summary>
    public class frmstatusUpdater : Form
    {
        private string ERRSRC = "O365Planning.Common_frmstatusUpdater";

        public Label lblDescription;
        public Label lblCurrentProgress;
        public Button cmdCancel;
        public ProgressBar pgBar;

        public StatusUpdaterInfo StatusUpdaterInfo { get; set; }

        public event StatusUpdater.OnCancelClickedEventHandler OnCancelClicked;

        private bool _CallbackStarted;

        public frmstatusUpdater()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblDescription = new Label();
            this.lblCurrentProgress = new Label();
            this.pgBar = new ProgressBar();
            this.cmdCancel = new Button();
            this.SuspendLayout();
            this.lblDescription.Location = new Point(12, 12);
            this.lblDescription.Size = new Size(400, 20);
            this.lblCurrentProgress.Location = new Point(12, 38);
            this.lblCurrentProgress.Size = new Size(400, 20);
            this.pgBar.Location = new Point(12, 66);
            this.pgBar.Size = new Size(400, 20);
            this.cmdCancel.Location = new Point(337, 96);
            this.cmdCancel.Size = new Size(75, 25);
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
            this.ClientSize = new Size(424, 131);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.lblCurrentProgress);
            this.Controls.Add(this.pgBar);
            this.Controls.Add(this.cmdCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = "Please wait...";
            this.Load += new EventHandler(this.frmstatusUpdater_Load);
            this.Shown += new EventHandler(this.frmstatusUpdater_Shown);
            this.ResumeLayout(false);
        }

        private void frmstatusUpdater_Load(object sender, EventArgs e)
        {
            if (StatusUpdaterInfo == null)
            {
                return;
            }
            frmstatusUpdater form = this;
            new ReportExport.StatusUpdaterFormInitializer(StatusUpdaterInfo).InitializeStatusUpdater(ref form);
            if (StatusUpdaterInfo.ISSynchronousMode)
            {
                RunCallback();
            }
        }

        private void frmstatusUpdater_Shown(object sender, EventArgs e)
        {
            if (StatusUpdaterInfo != null && !StatusUpdaterInfo.ISSynchronousMode)
            {
                Thread worker = new Thread(RunCallback);
                worker.IsBackground = true;
                worker.Start();
            }
        }

        private void RunCallback()
        {
            if (_CallbackStarted || StatusUpdaterInfo.DataCollectorObject == null)
            {
                return;
            }
            _CallbackStarted = true;
            string procedureName = string.IsNullOrEmpty(StatusUpdaterInfo.CallBackProcedureName) ? Common.DEFAULT_CALLBACK_PROCEDURE_NAME : StatusUpdaterInfo.CallBackProcedureName;
            try
            {
                MethodInfo callback = StatusUpdaterInfo.DataCollectorObject.GetType().GetMethod(procedureName);
                callback.Invoke(StatusUpdaterInfo.DataCollectorObject, StatusUpdaterInfo.ArgParams);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "RunCallback-" + procedureName, (ex.InnerException ?? ex).Message);
                CloseForm();
            }
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            if (OnCancelClicked != null)
            {
                OnCancelClicked();
            }
        }

        private void OnFormThread(Action action)
        {
            if (this.IsDisposed)
            {
                return;
            }
            if (this.InvokeRequired)
            {
                this.Invoke(action);
            }
            else
            {
                action();
            }
        }

        public void UpdateStatus(string OverAllDescription, string CurrentDescription, int ProcessedItems)
        {
            OnFormThread(() =>
            {
                lblDescription.Text = OverAllDescription;
                lblCurrentProgress.Text = CurrentDescription;
                if (!pgBar.IsDisposed && pgBar.Style != ProgressBarStyle.Marquee && ProcessedItems >= pgBar.Minimum)
                {
                    pgBar.Value = Math.Min(ProcessedItems, pgBar.Maximum);
                }
            });
        }

        /// <summary>
        /// Fills the progress bar: all TotalItemsCount items are done.
        /// </summary>
        public void ProcessCompleted(int TotalItemsCount)
        {
            OnFormThread(() =>
            {
                if (!pgBar.IsDisposed)
                {
                    pgBar.Style = ProgressBarStyle.Blocks;
                    pgBar.Value = pgBar.Maximum;
                }
            });
        }

        public void SetCancelButtonEnabled(bool blnEnable)
        {
            OnFormThread(() =>
            {
                if (!cmdCancel.IsDisposed)
                {
                    cmdCancel.Enabled = blnEnable;
                }
            });
        }

        public void CloseForm()
        {
            OnFormThread(() => this.Close());
        }
    }
}
