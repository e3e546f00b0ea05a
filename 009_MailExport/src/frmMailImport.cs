/*
 * Fills a tree view with the mail folders of each selected Exchange mailbox, restores the ticked
 * folders of a saved task when it is edited, runs the schedule-option controls, and saves a task
 * either as a scheduled job or as an immediate run. GetAllMailboxFolders and GetSubFoldersInternal
 * may run off the UI thread, so each control access is marshalled through Invoke when
 * InvokeRequired is true. Folder nodes are tagged "folderId|smtpAddress", and
 * bgWorker_RunWorkerCompleted later ticks the nodes whose tag appears in selectedFoldersId. Shared
 * form state includes exchangeService, selectedMailboxes, isCancelled, isEditMode,
 * selectedFoldersId and scheduleFailed.
 */
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;
using SPOnlineReporter;
using System.Xml.Linq;
using System.Reflection;

namespace MailExport
{
    public partial class frmMailImport : Form
    {
        #region Mailbox Folders

        /// <summary>
        /// For each selected mailbox, this points exchangeService at that mailbox, asks
        /// exchangeMail for every folder below the message root, and adds a node named by the
        /// display name under the tree's first root node. Each folder path is split on backslashes.
        /// Segment 1 becomes or reuses a first-level node, and deeper segments go to
        /// GetSubFoldersInternal. For a path such as \Inbox\Projects\Alpha the split gives "",
        /// "Inbox", "Projects", "Alpha".
        /// </summary>
        private void GetAllMailboxFolders(ExchangeMail exchangeMail)
        {
            try
            {
                // MsgFolderRoot is the only well-known folder handed to GetAllFolders.
                List<WellKnownFolderName> lstWellKnownFolders = new List<WellKnownFolderName>();

                lstWellKnownFolders.Add(WellKnownFolderName.MsgFolderRoot);

                // Earlier mailbox subtrees are removed before reloading. The tree needs at least
                // one root node; otherwise Nodes[0] throws and the outer catch logs the error.
                if (tvExchangeStructure.InvokeRequired)
                {
                    tvExchangeStructure.Invoke(new MethodInvoker(delegate()
                    {
                        tvExchangeStructure.Nodes[0].Nodes.Clear();
                    }));
                }
                else
                {
                    tvExchangeStructure.Nodes[0].Nodes.Clear();
                }

                if (lblLoading.InvokeRequired)
                {
                    lblLoading.Invoke(new MethodInvoker(delegate()
                    {
                        lblLoading.Text = "Loading mailbox folders...";
                    }));
                }
                else
                {
                    lblLoading.Text = "Loading mailbox folders...";
                }

                // Keys are SMTP addresses and values are display names. If isCancelled becomes
                // true, the remaining mailboxes and folders are skipped and the partly built tree
                // stays as it is.
                foreach (KeyValuePair<string, string> recipient in selectedMailboxes)
                {
                    if (!isCancelled)
                    {
                        string smtpAddress = recipient.Key;
                        string displayName = recipient.Value;
                        // When impersonation is needed, the impersonated user and the
                        // X-AnchorMailbox header are both set to this mailbox. When it is not,
                        // ImpersonatedUserId is cleared so the previous mailbox's identity is not
                        // carried into this request.
                        bool impersonate = IsImpersonationRequired(exchangeService, smtpAddress);
                        if (impersonate)
                        {
                            exchangeService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
                            try
                            {
                                // The header is removed before it is added, so across loop
                                // iterations it holds only the current mailbox address rather than
                                // one value per mailbox.
                                exchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                                exchangeService.HttpHeaders.Add("X-AnchorMailbox", smtpAddress);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            exchangeService.ImpersonatedUserId = null;
                        }

                        // The result is read from exchangeMail.FolderCollection after the call.
                        // Any error text is left in exchangeMail.strError and is logged after this
                        // mailbox's folders are processed.
                        exchangeMail.GetAllFolders(lstWellKnownFolders, exchangeService);
                        var folderColl = exchangeMail.FolderCollection;

                        // These placeholders are replaced inside Invoke. Invoke blocks until its
                        // delegate has run, so the assigned node is in place before the next
                        // statement.
                        TreeNode mailboxNode = new TreeNode();
                        TreeNode topNode = new TreeNode();
                        if (tvExchangeStructure.InvokeRequired)
                        {
                            tvExchangeStructure.Invoke(new MethodInvoker(delegate()
                            {
                                mailboxNode = tvExchangeStructure.Nodes[0];
                            }));
                        }
                        else
                        {
                            mailboxNode = tvExchangeStructure.Nodes[0];
                        }

                        if (tvExchangeStructure.InvokeRequired)
                        {
                            tvExchangeStructure.Invoke(new MethodInvoker(delegate()
                            {
                                // The mailbox node is added by text only, with no key. Two
                                // mailboxes with the same display name therefore get two separate
                                // nodes.
                                topNode = mailboxNode.Nodes.Add(displayName);
                            }));
                        }
                        else
                        {
                            topNode = mailboxNode.Nodes.Add(displayName);
                        }

                        // Counts the folders processed for this mailbox for the progress text; for
                        // example, the third of 40 folders shows "Loading <address> 3 of 40".
                        int currentCount = 0;
                        foreach (var folderName in folderColl)
                        {
                            try
                            {
                                if (!isCancelled)
                                {
                                    currentCount++;
                                    // A path with no backslash gives a single segment, so
                                    // folderPath[1] throws. The per-folder catch logs it and the
                                    // loop moves on to the next folder.
                                    string[] folderPath = folderName.FolderPath.Split('\\');

                                    TreeNode folderNode = new TreeNode();
                                    // Nodes[key] returns null when no child has that key, so each
                                    // first-level folder node is created once and reused by the
                                    // later folders beneath it.
                                    if (topNode.Nodes[folderPath[1]] == null)
                                    {
                                        if (tvExchangeStructure.InvokeRequired)
                                        {
                                            lblLoading.Invoke(new MethodInvoker(delegate()
                                            {
                                                lblLoading.Text = string.Format("Loading {0} {1} of {2}", smtpAddress, currentCount, folderColl.Count);
                                            }));
                                            tvExchangeStructure.Invoke(new MethodInvoker(delegate()
                                            {
                                                folderNode = topNode.Nodes.Add(folderPath[1], folderPath[1]);
                                            }));
                                            tvExchangeStructure.Invoke(new MethodInvoker(delegate()
                                            {
                                                // The tag joins the folder id and the mailbox
                                                // address with '|'. This is the string compared
                                                // against the stored FolderId values when an edited
                                                // task is reopened.
                                                folderNode.Tag = string.Format("{0}|{1}", folderName.Id, smtpAddress);
                                            }));
                                        }
                                        else
                                        {
                                            lblLoading.Text = string.Format("Loading {0} {1} of {2}", smtpAddress, currentCount, folderColl.Count);
                                            folderNode = topNode.Nodes.Add(folderPath[1], folderPath[1]);
                                            folderNode.Tag = string.Format("{0}|{1}", folderName.Id, smtpAddress);
                                        }
                                    }
                                    else
                                    {
                                        if (lblLoading.InvokeRequired)
                                        {
                                            lblLoading.Invoke(new MethodInvoker(delegate()
                                            {
                                                lblLoading.Text = string.Format("Loading {0} {1} of {2}", smtpAddress, currentCount, folderColl.Count);
                                            }));
                                        }
                                        else
                                        {
                                            lblLoading.Text = string.Format("Loading {0} {1} of {2}", smtpAddress, currentCount, folderColl.Count);
                                        }
                                        folderNode = topNode.Nodes[folderPath[1]];
                                    }

                                    // Only paths with more than two segments have folders below
                                    // the first level.
                                    if (folderPath.Length > 2)
                                    {
                                        GetSubFoldersInternal(folderNode, folderPath, folderName, smtpAddress);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // One folder's failure is logged and does not stop the rest of the
                                // mailbox.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getmsgfolders_foldercoll", ex.Message);
                            }
                        }
                        // strError is checked once per mailbox, after all its folders have been
                        // placed.
                        if (!string.IsNullOrEmpty(exchangeMail.strError))
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getmsgfolders()", exchangeMail.strError);
                        }
                    }
                }
                // The label text is reset once every mailbox has been processed or skipped.
                if (lblLoading.InvokeRequired)
                {
                    lblLoading.Invoke(new MethodInvoker(delegate()
                    {
                        lblLoading.Text = "Loading folders...";
                    }));
                }
                else
                {
                    lblLoading.Text = "Loading folders...";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getmsgfolders()", ex.Message);
            }
        }

        /// <summary>
        /// Walks the segments from index 2 onward. Each middle segment moves publicNode to an
        /// existing child with that key, and the last segment adds a new tagged child. For "",
        /// "Inbox", "Projects", "Alpha", i=2 moves to Projects and i=3 adds Alpha. A middle node is
        /// only found if it was added earlier from its own folder. Otherwise the lookup yields
        /// null, the next step throws, and each failing segment is logged.
        /// </summary>
        private void GetSubFoldersInternal(TreeNode publicNode, string[] folderPath, folderCollection folderName, string smtpAddress)
        {

            // Index 0 and index 1 (the first-level node passed in as publicNode) are skipped, so
            // the loop starts at 2.
            for (int i = 2; i <= folderPath.Length - 1; i++)
            {
                try
                {
                    if (i == folderPath.Length - 1)
                    {
                        if (tvExchangeStructure.InvokeRequired)
                        {
                            // An empty smtpAddress tags the node with the bare folder id. Any
                            // other value gives the same "id|smtp" form used in
                            // GetAllMailboxFolders.
                            if (smtpAddress == string.Empty)
                            {
                                tvExchangeStructure.Invoke(new MethodInvoker(delegate()
                                {
                                    // publicNode and the loop variable i are captured by the
                                    // delegate. Because Invoke waits for the delegate, i still
                                    // holds the current index, and the following Tag delegate sees
                                    // the newly added node.
                                    publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);
                                }));
                                tvExchangeStructure.Invoke(new MethodInvoker(delegate()
                                {
                                    publicNode.Tag = folderName.Id;
                                }));
                            }
                            else
                            {
                                tvExchangeStructure.Invoke(new MethodInvoker(delegate()
                                {
                                    publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);
                                }));
                                tvExchangeStructure.Invoke(new MethodInvoker(delegate()
                                {
                                    publicNode.Tag = string.Format("{0}|{1}", folderName.Id, smtpAddress);
                                }));
                            }
                            
                        }
                        else
                        {
                            if (smtpAddress == string.Empty)
                            {
                                publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);
                                publicNode.Tag = folderName.Id;
                            }
                            else
                            {
                                publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);
                                publicNode.Tag = string.Format("{0}|{1}", folderName.Id, smtpAddress);
                            }
                        }
                    }
                    else
                    {
                        if (tvExchangeStructure.InvokeRequired)
                        {
                            tvExchangeStructure.Invoke(new MethodInvoker(delegate()
                            {
                                // Moves down one level by key without adding anything.
                                publicNode = publicNode.Nodes[folderPath[i]];
                            }));
                        }
                        else
                        {
                            publicNode = publicNode.Nodes[folderPath[i]];
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "subnodeadd", ex.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Has the shape of a RemoteCertificateValidationCallback. It accepts a certificate only
        /// when the TLS policy check reported no errors at all.
        /// </summary>
        private bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {

            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Runs on the UI thread when the background work ends, so it touches controls directly. It
        /// hides the loading panel and, in edit mode, reads the saved SelectedFolders.xml of
        /// editTaskName and ticks the tree nodes whose tags match the stored ids.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                pnlLoading.Visible = false;

                if (isEditMode)
                {
                    //Get Settings.xml file
                    string SavedTaskConfigPath = string.Empty;
                    // The config directory under CommonApplicationData is created if it is
                    // missing, so later code only has to test for settings.xml itself.
                    string systemConfigLocation = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                    if (!Directory.Exists(systemConfigLocation))
                    {
                        Directory.CreateDirectory(systemConfigLocation);
                    }
                    string settingsFile = string.Format(@"{0}\settings.xml", systemConfigLocation);
                    // Without settings.xml the saved selection is looked for under
                    // CommonDocuments. With it, the path is built from each AppdataFolder's
                    // Location, and the last such element wins because each pass overwrites the
                    // path.
                    if (!File.Exists(settingsFile))
                    {
                        SavedTaskConfigPath = string.Format(@"{0}\{1}\{2}\{3}\{4}\{5}.xml", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", editTaskName, "SelectedFolders");
                    }
                    else
                    {
                        XDocument doc = XDocument.Load(settingsFile);
                        IEnumerable<XElement> AppElement = doc.Descendants("AppdataFolder");
                        foreach (var prod in AppElement)
                        {
                            try
                            {
                                SavedTaskConfigPath = string.Format(@"{0}\{1}\{2}\{3}\{4}.xml", prod.Element("Location").Value, "Task Settings", "Mail Export", editTaskName, "SelectedFolders");
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "AppDataFolderRead", ex.Message);
                            }
                        }
                    }
                    // If settings.xml has no usable AppdataFolder, the path stays empty,
                    // File.Exists returns false, and no nodes are ticked.
                    if (File.Exists(SavedTaskConfigPath))
                    {
                        XDocument doc = XDocument.Load(SavedTaskConfigPath);
                        // Each FolderIds element contributes the value of its FolderId child. A
                        // missing child throws, is logged, and the rest still load. Ids are added
                        // to whatever selectedFoldersId already holds.
                        IEnumerable<XElement> Element = doc.Descendants("FolderIds");
                        foreach (var result in Element)
                        {
                            try
                            {
                                selectedFoldersId.Add(result.Element("FolderId").Value.ToString());
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "bgworker_runcompleted_folderIds", ex.Message);
                            }
                        }
                        // The root nodes and their direct children (the mailbox and first-level
                        // nodes) are checked here. Anything deeper is handled recursively by
                        // GetSubEditNodesTag.
                        foreach (TreeNode nodes in tvExchangeStructure.Nodes)
                        {
                            try
                            {
                                foreach (TreeNode subnode in nodes.Nodes)
                                {
                                    try
                                    {
                                        if (subnode.Tag != null)
                                        {
                                            // The whole tag must match exactly, including the
                                            // "|smtp" part, so a folder id saved for one mailbox
                                            // does not tick the same id under another.
                                            if (selectedFoldersId.Contains(subnode.Tag.ToString()))
                                            {
                                                subnode.Checked = true;
                                            }
                                        }
                                        if (subnode.Nodes.Count>0)
                                        {
                                            GetSubEditNodesTag(subnode, ref checkedNodes);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "backgroundWorker1_Completed_tvExchangeStructure.Nodes",  ex.Message);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "backgroundWorker1_Completed_tvExchangeStructure.Nodes", ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
           {
               ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "backgroundWorker1_Completed", ex.Message);
            }
        }

        /// <summary>
        /// Depth-first walk below parentNode that ticks each node whose tag is in
        /// selectedFoldersId. It does nothing outside edit mode. A failure on one child is logged
        /// and its siblings are still visited.
        /// </summary>
        private void GetSubEditNodesTag(TreeNode parentNode, ref List<string> checkedNodes1)
        {
            if (isEditMode)
            {
                foreach (TreeNode subnode in parentNode.Nodes)
                {
                    try
                    {
                        if (subnode.Tag != null)
                        {
                            if (selectedFoldersId.Contains(subnode.Tag.ToString()))
                            {
                                subnode.Checked = true;
                            }
                        }
                        if (subnode.Nodes.Count > 0)
                        {
                            GetSubEditNodesTag(subnode, ref checkedNodes1);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "GetSubEditNodesTag", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the NameMask dialog modally for the given control value. The caption is chosen
        /// from maskFor: "folder" and "file" get their own titles, and any other value, including
        /// null, gets the attachment title. Nothing is read back from the dialog here.
        /// </summary>
        private void CallNameMask(string maskFor, string controlValue)
        {
            try
            {
                NameMask oNameMask = new NameMask(maskFor, controlValue);
                if (maskFor == "folder")
                {
                    oNameMask.Text = "Folder Name";
                }
                else if (maskFor == "file")
                {
                    oNameMask.Text = "File Name";
                }
                else
                {
                    oNameMask.Text = "Attachment Name";
                }

                oNameMask.StartPosition = FormStartPosition.CenterScreen;
                oNameMask.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "CallNameMask", ex.Message);
            }
        }

        #region GO Daly wise control

        /// <summary>
        /// Greys out the whole schedule panel, so every schedule control inside it is disabled
        /// together.
        /// </summary>
        private void DisableScheduleOptions(object sender, EventArgs e)
        {
            pnlSchedule.Enabled = false;
        }

        private void EnableScheduleOptions(object sender, EventArgs e)
        {
            pnlSchedule.Enabled = true;
        }

        /// <summary>
        /// All five panels are hidden first so that at most one is shown. Text that matches none of
        /// the cases leaves every panel hidden. Refresh runs even when an exception has been
        /// logged.
        /// </summary>
        private void drpScheduleType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                pnlIdle.Visible = false;
                pnlOnce.Visible = false;
                pnlWeekly.Visible = false;
                pnlMonthly.Visible = false;
                pnlDaily.Visible = false;
                switch (drpScheduleType.Text)
                {
                    case "Daily":
                        pnlDaily.Visible = true;
                        pnlDaily.Dock = DockStyle.Fill;
                        pnlDaily.BringToFront();
                        break;
                    case "Weekly":
                        pnlWeekly.Visible = true;
                        pnlWeekly.Dock = DockStyle.Fill;
                        pnlWeekly.BringToFront();
                        break;
                    case "Monthly":
                        pnlMonthly.Visible = true;
                        pnlMonthly.Dock = DockStyle.Fill;
                        pnlMonthly.BringToFront();
                        break;
                    case "Once":
                        pnlOnce.Visible = true;
                        pnlOnce.Dock = DockStyle.Fill;
                        pnlOnce.BringToFront();
                        break;
                    case "When idle":
                        pnlIdle.Visible = true;
                        pnlIdle.Dock = DockStyle.Fill;
                        pnlIdle.BringToFront();
                        break;
                }
                // startTimePicker is enabled for the first four schedule types and disabled for indices 4 to
                // 6. Any other index leaves it unchanged.
                switch (drpScheduleType.SelectedIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        startTimePicker.Enabled = true;
                        break;
                    case 4:
                    case 5:
                    case 6:
                        startTimePicker.Enabled = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "drpScheduleType_SelectedIndexChanged", ex.Message);
            }
            Refresh();
        }

        private void numIdleMinutes_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and backspace (character code 8) get through. Once the text is 3
            // characters long, further digits are rejected: "12" followed by 3 is accepted, but
            // "123" followed by 4 is blocked. Backspace always passes, and the length check
            // applies even when selected text would be replaced.
            if (!char.IsNumber(e.KeyChar) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(txtIdleMinutes.Text) == 3 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        private void numWeeks_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Same filter as the idle-minutes box, with a limit of 4 characters.
            if (!char.IsNumber(e.KeyChar) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(numWeeks.Text) == 4 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        private void cmdMonths_Click(object sender, EventArgs e)
        {
            // The dialog is shown modally and disposed by the using block afterwards.
            // selectedMonths is replaced only when the user confirms with OK.
            SelectMonths selectMonths = new SelectMonths(selectedMonths);
            selectMonths.StartPosition = FormStartPosition.CenterScreen;
            selectMonths.ShowDialog();
            try
            {
                using (selectMonths)
                {
                    if (selectMonths.DialogResult == DialogResult.OK)
                    {
                        selectedMonths = selectMonths._selectedMonths;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "cmdMonths_Click()", ex.Message);
            }
        }

        private void rdoDayOfMonth_CheckedChanged(object sender, EventArgs e)
        {
            // The day-of-month input follows this radio button's state.
            numDayOfMonth.Enabled = rdoDayOfMonth.Checked;
        }

        private void rdoWeekdayOfMonth_CheckedChanged(object sender, EventArgs e)
        {
            // Both comboboxes follow the radio button, so week and weekday can only be edited
            // while that option is selected.
            cmbWeekOfMonth.Enabled = rdoWeekdayOfMonth.Checked;
            cmbWeekday.Enabled = rdoWeekdayOfMonth.Checked;
        }

        private void numDayOfMonth_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Same digit-and-backspace filter, capped at 2 characters.
            if (!char.IsNumber(e.KeyChar) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(numDayOfMonth.Text) == 2 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        private void numDays_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Same digit-and-backspace filter, capped at 4 characters.
            if (!char.IsNumber(e.KeyChar) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(numDays.Text) == 4 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Saves the task. With rdoSchedule checked, it is scheduled under the entered credentials;
        /// otherwise the configuration is saved and TaskRunner is started at once.
        /// </summary>
        private void Callsaveprocess()
        {
            try
            {
                // scheduleFailed is reset before CreateSchedule, which may set it. A stale value would
                // otherwise keep the form open with the duplicate-name warning.
                scheduleFailed = false;
                // An empty query name falls back to the selected filter template's name.
                if (SearchQueryName == string.Empty)
                {
                    SearchQueryName = SelectedFilterTemplate;
                }
                // Scheduled path. The credentials dialog must return OK, and the settings must
                // save, before CreateSchedule runs. Cancel only closes the dialog, and any other
                // result does nothing. In edit mode the form closes even if scheduling failed.
                if (rdoSchedule.Checked)
                {
                    ScheduleTaskCredentials creTaskScheduler = new ScheduleTaskCredentials();
                    creTaskScheduler.StartPosition = FormStartPosition.CenterScreen;
                    creTaskScheduler.ShowDialog();
                    if (creTaskScheduler.DialogResult == DialogResult.OK)
                    {
                        bool saveTaskConfigStatus = SaveTaskSettings();
                        if (saveTaskConfigStatus)
                        {
                            CreateSchedule(txtTaskName.Text.Trim(), creTaskScheduler.taskUser, creTaskScheduler.taskPass);
                            if (!scheduleFailed || isEditMode)
                                Close();
                            else
                                MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    else if (creTaskScheduler.DialogResult == DialogResult.Cancel)
                    {
                        creTaskScheduler.Close();
                    }
                }
                else
                {
                    // Run-now path. In edit mode any existing schedule for the task is removed
                    // first, so the edited task stops running on its old schedule.
                    bool saveTaskConfigstatus = SaveTaskSettings();
                    if (saveTaskConfigstatus)
                    {
                        if (isEditMode)
                        {
                            CheckScheduleExists();
                        }

                        // TaskRunner.exe is started from the application folder with the trimmed
                        // task name in quotes. Embedded quotes are stripped so the name stays one
                        // argument; for example, My "Big" Task becomes My Big Task. The returned
                        // Process is not used further.
                        Process localProcess = Process.Start(Application.StartupPath + @"\TaskRunner.exe", "\"" + txtTaskName.Text.Trim().Replace("\"", string.Empty) + "\"");
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailimport", "taskcreation", ex.Message);
            }
        }

        /// <summary>
        /// Removes the schedule of the task named in txtTaskName. The scheduler entry is deleted only when
        /// ScheduleDetails.xml exists.
        /// </summary>
        private void CheckScheduleExists()
        {
            // The task folder is resolved with the same settings.xml lookup as
            // bgWorker_RunWorkerCompleted, but at folder level. The last AppdataFolder Location
            // wins, and the CommonDocuments default is used when settings.xml is absent.
            string MethodName = "CheckScheduleExists";
            try
            {
                string oTaskFolderPath = string.Empty;
                string systemConfigLocation = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(systemConfigLocation))
                {
                    Directory.CreateDirectory(systemConfigLocation);
                }
                string settingsFile = string.Format(@"{0}\settings.xml", systemConfigLocation);
                if (!File.Exists(settingsFile))
                {
                    oTaskFolderPath = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");
                }
                else
                {
                    XDocument doc = XDocument.Load(settingsFile);
                    IEnumerable<XElement> AppElement = doc.Descendants("AppdataFolder");
                    foreach (var prod in AppElement)
                    {
                        try
                        {
                            oTaskFolderPath = string.Format(@"{0}\{1}\{2}", prod.Element("Location").Value, "Task Settings", "Mail Export");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // If settings.xml exists but gives no Location, the folder part stays empty and
                // the file path is built relative to the current directory.
                string oTaskSettingsFile = oTaskFolderPath + "\\" + txtTaskName.Text.Trim() + "\\ScheduleDetails.xml";
                if (File.Exists(oTaskSettingsFile))
                {
                    // The ScheduleDetails.xml file is deleted before the scheduler entry. If
                    // DeleteTask then fails, the failure is only logged and the file is already
                    // gone.
                    File.Delete(oTaskSettingsFile);
                    try
                    {
                        ScheduleTaskSettings svSchedule = new ScheduleTaskSettings();
                        svSchedule.DeleteTask(txtTaskName.Text.Trim());
                    }
                    catch (Exception oException)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "avAddressCtrl_OnButtonClick", oException.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, MethodName, ex.Message);
            }
        }
    }
}
