using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pelvera.Office.Application.UI
{
    /// <summary>
    /// The modal progress window of a ProcessStatusUpdater: a status text, a progress bar and a
    /// Cancel button.
    /// </summary>
    public class ProcessStatusDialog : Form
    {
        public delegate void ProcessStartEventHandler(object sender, ProcessStartEventArgs e);

        public delegate void ProcessCancelEventHandler(object sender, ProcessCancelEventArgs e);

        private readonly Label lblStatus;
        private readonly ProgressBar progressBar;
        private readonly Button btnCancel;

        /// <summary>Raised when the user clicks Cancel.</summary>
        public event EventHandler CancelClicked;

        public ProcessStatusDialog()
        {
            Text = "Please wait";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 110);

            lblStatus = new Label { Location = new Point(12, 12), Size = new Size(396, 34), AutoEllipsis = true };
            progressBar = new ProgressBar { Location = new Point(12, 50), Size = new Size(396, 18), Style = ProgressBarStyle.Marquee, Visible = false };
            btnCancel = new Button { Text = "Cancel", Location = new Point(333, 76), Size = new Size(75, 25), Visible = false };
            btnCancel.Click += (sender, e) =>
            {
                btnCancel.Enabled = false;
                if (CancelClicked != null)
                {
                    CancelClicked(this, EventArgs.Empty);
                }
            };
            Controls.Add(lblStatus);
            Controls.Add(progressBar);
            Controls.Add(btnCancel);
        }

        /// <summary>Shows the text of a status notification; callable from any thread.</summary>
        public void Notify(NotifyEventArgs e)
        {
            OnUIThread(() => lblStatus.Text = e.Message);
        }

        /// <summary>Applies the settings of the updater; callable from any thread.</summary>
        public void ApplySettings(bool canCancel, bool showProgressBar, bool marqueeStyle)
        {
            OnUIThread(() =>
            {
                btnCancel.Visible = canCancel;
                progressBar.Visible = showProgressBar || marqueeStyle;
                progressBar.Style = marqueeStyle ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
            });
        }

        /// <summary>Closes the dialog; callable from any thread.</summary>
        public void CloseDialog()
        {
            OnUIThread(Close);
        }

        private void OnUIThread(Action action)
        {
            if (IsDisposed)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
