using System;
using System.Threading;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace Pelvera.Office.Application.UI
{
    /// <summary>
    /// Runs a piece of work behind a modal progress dialog. StartProcess shows the dialog, raises
    /// ProcessStart on a worker thread, and returns when the handler has returned; the handler
    /// reports its steps with OnProcessStatusUpdate and polls IsCancelRequested.
    /// </summary>
    public class ProcessStatusUpdater
    {
        private readonly object sync = new object();
        private ProcessStatusDialog dialog;
        private string processName;
        private bool canCancel;
        private bool marqueeStyle;
        private bool showProgressBar;

        public ProcessStatusUpdater(bool isShowCancelButton)
        {
            canCancel = isShowCancelButton;
        }

        public event ProcessStatusDialog.ProcessStartEventHandler ProcessStart;

        public event ProcessStatusDialog.ProcessCancelEventHandler ProcessCancel;

        public bool CanCancel
        {
            get { return canCancel; }
            set { canCancel = value; ApplySettings(); }
        }

        public bool MarqueeStyle
        {
            get { return marqueeStyle; }
            set { marqueeStyle = value; ApplySettings(); }
        }

        public bool ShowProgressBar
        {
            get { return showProgressBar; }
            set { showProgressBar = value; ApplySettings(); }
        }

        /// <summary>Set when the user clicked Cancel or CancelProcess was called.</summary>
        public bool IsCancelRequested { get; private set; }

        /// <summary>
        /// Shows the dialog (modal to owner when it is a window) and runs the ProcessStart
        /// handlers with processName and argument; returns when they are done.
        /// </summary>
        public void StartProcess(object owner, string processName, object argument)
        {
            this.processName = processName;
            IsCancelRequested = false;
            if (ProcessStart == null)
            {
                return;
            }
            using (ProcessStatusDialog statusDialog = new ProcessStatusDialog())
            {
                lock (sync)
                {
                    dialog = statusDialog;
                }
                statusDialog.CancelClicked += (sender, e) => CancelProcess();
                statusDialog.Shown += (sender, e) =>
                {
                    Thread worker = new Thread(() =>
                    {
                        try
                        {
                            ProcessStart(this, new ProcessStartEventArgs(processName, argument));
                        }
                        catch (Exception ex)
                        {
                            Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ProcessStatusUpdater", processName, ex.Message);
                        }
                        finally
                        {
                            statusDialog.CloseDialog();
                        }
                    });
                    worker.IsBackground = true;
                    worker.SetApartmentState(ApartmentState.STA);
                    worker.Start();
                };
                ApplySettings();
                IWin32Window window = owner as IWin32Window;
                if (window != null)
                {
                    statusDialog.ShowDialog(window);
                }
                else
                {
                    statusDialog.ShowDialog();
                }
                lock (sync)
                {
                    dialog = null;
                }
            }
        }

        /// <summary>Shows a status text in the dialog.</summary>
        public void OnProcessStatusUpdate(string status)
        {
            ProcessStatusDialog statusDialog = dialog;
            if (statusDialog != null)
            {
                statusDialog.Notify(new NotifyEventArgs(status));
            }
        }

        /// <summary>
        /// Asks the running process to stop: sets IsCancelRequested and raises ProcessCancel once.
        /// </summary>
        public void CancelProcess()
        {
            if (IsCancelRequested)
            {
                return;
            }
            IsCancelRequested = true;
            OnProcessStatusUpdate("Cancelling...");
            if (ProcessCancel != null)
            {
                ProcessCancel(this, new ProcessCancelEventArgs(processName));
            }
        }

        private void ApplySettings()
        {
            ProcessStatusDialog statusDialog = dialog;
            if (statusDialog != null)
            {
                statusDialog.ApplySettings(canCancel, showProgressBar, marqueeStyle);
            }
        }
    }
}
