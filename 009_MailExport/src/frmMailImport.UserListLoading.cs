/*
 * Loads the tenant's mailboxes in the background and wires up progress and cancellation for the
 * form. The worker thread calls LoadTenantMailboxes. The completion handler then fills the target
 * list, hides the loading panel and, in edit mode, preselects the saved export location. A
 * process-start event shows the updater as a cancellable marquee and, for "UserDetailsList", sets
 * the status callback before starting the progress-driven load. A cancel request sets the shared
 * isCancelled flag.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using MailArchiver;
using Microsoft.VisualBasic;
using Microsoft.Exchange.WebServices.Data;
using ExchangeMailExtractor;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using System.ComponentModel;

namespace MailExport
{
    public partial class frmMailImport : Form
    {
        #region Events
        #region backgroundWorker3_DoWork
        private void backgroundWorker3_DoWork(object sender, DoWorkEventArgs e)
        {
            LoadTenantMailboxes();
        }
        #endregion

        #region backgroundWorker3_RunWorkerCompleted
        private void backgroundWorker3_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                ListTargetMailboxes();
                pnlLoadingMailboxes.Visible = false;
                if (isEditMode)
                {
                    // The match is exact and case-sensitive on the second column, so every row
                    // needs at least two subitems. If the location is "a@x", only rows whose
                    // second column reads exactly "a@x" qualify.
                    var result = lvTargetMailbox.Items.Cast<ListViewItem>().Where(lvItem => lvItem.SubItems[1].Text == taskDetails.ExportLocation);
                    if (result.ToList().Count > 0)
                    {
                        // When several rows match, only the first is selected.
                        result.ToList()[0].Selected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged and nothing is rethrown. If ListTargetMailboxes
                // throws, the panel-hiding line is skipped.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "backgroundWorker3_RunWorkerCompleted", ex.Message);
            }
        }
        #endregion
        #endregion

        #region CancelOperation
        private void UserDetails_Add_OnCancelRequest(object sender,EventArgs e)
        {
            isCancelled = true;
        }
        #endregion

        #region ProcessStatus_ProcessStart
        private void ProcessStatus_ProcessStart(object sender,Pelvera.Office.Application.UI.ProcessStartEventArgs e)
        {
            try
            {
                updater.ShowProgressBar = true;
                updater.CanCancel = true;
                updater.MarqueeStyle = true;
                // Names other than "UserDetailsList" still get the updater settings above, but no
                // work starts.
                switch (e.ProcessName)
                {
                    case "UserDetailsList":
                        try
                        {
                            // The delegate is assigned first, so it is already set when
                            // LoadMailboxesWithProgress runs.
                            ProcssUpdater = RunListUserDetails;
                            LoadMailboxesWithProgress();                            
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "ProcessStatus_ProcessStart", ex.Message);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "ProcessStatus_ProcessStart", ex.Message);
            }
        }
        #endregion

        #region RunListUserDetails
        private void RunListUserDetails()
        {
            updater.OnProcessStatusUpdate("Collecting list of users...");
        }
        #endregion

        #region link_LinkClicked
        private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The empty catch swallows any failure to launch the help page.
                System.Diagnostics.Process.Start("http://portal.help.example/resource-files/online-help/office-365-suite/scr/references/application-impersonation.htm");
            }
            catch { }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
