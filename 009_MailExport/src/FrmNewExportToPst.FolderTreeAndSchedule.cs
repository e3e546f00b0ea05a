/*
 * Builds the export form's tree of Exchange mail folders for each recipient, restores saved folder
 * ticks when editing, drives the schedule tab's controls and starts or schedules the export.
 * SearchFolderRecursive sets impersonation on the shared OnlineService for one recipient at a
 * time, fetches that mailbox's folders and adds them to tvExchangeStructure, with AddSubNode
 * filling in the deeper path levels. Tree and label changes go through Invoke whenever the caller
 * is off the UI thread. After the background worker completes, the saved SelectedFolders.xml is
 * located through settings.xml and nodes whose Tag matches a stored id are ticked, with
 * GetSubEditNodesTag recursing through the tree. StartTask then either asks for credentials and
 * creates a schedule, or launches PSTTaskRunner.exe at once.
 */
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.VisualBasic;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;
using SPOnlineReporter;

namespace MailExport
{
    public partial class FrmNewExportToPst : Form
    {
        /// <summary>
        /// For each entry in dicRecipients, the key is used as the SMTP address and the value as
        /// the label of that mailbox's node under the tree's first root node. Each folder path is
        /// split on backslashes: segment 1 becomes a child of the mailbox node, and any deeper
        /// segments go to AddSubNode. Folder node tags take the form "folderId|smtp". A failure on
        /// one folder is logged and that folder is skipped, while a failure outside the folder loop
        /// ends the whole load.
        /// </summary>
        private void SearchFolderRecursive(ExchangeMail exchangeext)
        {
            try
            {
                // The search always starts from the message folder root, for every mailbox.
                List<WellKnownFolderName> arraylist = new List<WellKnownFolderName>();
                arraylist.Add(WellKnownFolderName.MsgFolderRoot);
                // InvokeRequired is true on a worker thread. Invoke then runs the delegate on the
                // control's thread and waits for it to finish, and this pattern repeats throughout
                // the file.
                if (tvExchangeStructure.InvokeRequired)
                {
                    tvExchangeStructure.Invoke(new MethodInvoker(delegate
                    {
                        // Clears the mailbox nodes from an earlier load so a reload does not add
                        // them twice. It assumes the tree already has a first root node.
                        tvExchangeStructure.Nodes[0].Nodes.Clear();
                    }));
                }
                else
                {
                    tvExchangeStructure.Nodes[0].Nodes.Clear();
                }
                if (lblLoading.InvokeRequired)
                {
                    lblLoading.Invoke(new MethodInvoker(delegate
                    {
                        lblLoading.Text = "Loading mailbox folders...";
                    }));
                }
                else
                {
                    lblLoading.Text = "Loading mailbox folders...";
                }
                foreach (KeyValuePair<string, string> smtpRecipient in this.dicRecipients)
                {
                    // After cancellation the loop keeps walking the remaining recipients but does
                    // nothing for them.
                    if (isCancelled)
                    {
                        continue;
                    }
                    string key = smtpRecipient.Key;
                    string value = smtpRecipient.Value;
                    // Impersonation is stored on the shared OnlineService. Clearing it to null
                    // when impersonation is not allowed stops the previous recipient's identity
                    // from carrying over to this request.
                    bool isAllowImpersonation = this.IsAllowImpersonation(this.OnlineService, key);
                    if (isAllowImpersonation)
                    {
                        this.OnlineService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, key);
                        try
                        {
                            // Removing the header before adding it leaves a single anchor value
                            // for the current mailbox. The empty catch ignores any failure to set
                            // the header, and impersonation stays set.
                            this.OnlineService.HttpHeaders.Remove("X-AnchorMailbox");
                            this.OnlineService.HttpHeaders.Add("X-AnchorMailbox", key);
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        this.OnlineService.ImpersonatedUserId = null;
                    }
                    // Results come back through exchangeext's FolderCollection and strError rather
                    // than as a return value, and both are read below for the current recipient.
                    exchangeext.GetAllFolders(arraylist, this.OnlineService);
                    List<ExchangeMailExtractor.folderCollection> folderCOll = exchangeext.FolderCollection;
                    // These locals are captured by the Invoke delegates. Because Invoke waits for
                    // the delegate to finish, values assigned inside it can be used on the
                    // following lines.
                    TreeNode mailboxNode = new TreeNode();
                    TreeNode topNode = new TreeNode();
                    if (tvExchangeStructure.InvokeRequired)
                    {
                        tvExchangeStructure.Invoke(new MethodInvoker(delegate
                        {
                            mailboxNode = tvExchangeStructure.Nodes[0];
                        }));
                    }
                    else
                    {
                        mailboxNode = this.tvExchangeStructure.Nodes[0];
                    }
                    if (this.tvExchangeStructure.InvokeRequired)
                    {
                        this.tvExchangeStructure.Invoke(new MethodInvoker(delegate
                        {
                            topNode = mailboxNode.Nodes.Add(value);
                        }));
                    }
                    else
                    {
                        topNode = mailboxNode.Nodes.Add(value);
                    }
                    // count only covers folders that pass the filter below, while folderCOll.Count
                    // includes every folder. The label can therefore end at something like "12 of
                    // 40".
                    int count = 0;
                    foreach (folderCollection folderName in folderCOll)
                    {
                        try
                        {
                            if (!isCancelled)
                            {
                                // The test is a substring match on the whole path. Any folder
                                // whose path contains one of these words, including every folder
                                // below a "Calendar" folder or a mail folder whose name contains
                                // "Files", is left out of the tree.
                                if (!(folderName.FolderPath.Contains("Calendar") || folderName.FolderPath.Contains("Contacts") || folderName.FolderPath.Contains("Tasks") || folderName.FolderPath.Contains("Journal") || folderName.FolderPath.Contains("Notes") || folderName.FolderPath.Contains("Clutter") || folderName.FolderPath.Contains("Conversation Action Settings") || folderName.FolderPath.Contains("ExternalContacts") || folderName.FolderPath.Contains("Files") || folderName.FolderPath.Contains("PersonMetadata") || folderName.FolderPath.Contains("Yammer Root")))
                                {
                                    count++;
                                    // For a path split into A, B and C, B becomes the child of the
                                    // mailbox node and the array is passed on so that AddSubNode
                                    // can attach C beneath B.
                                    string[] strArrays = folderName.FolderPath.Split(new char[] { '\\' });
                                    TreeNode folderNode = new TreeNode();
                                    // Nodes are added with the folder name as both key and text,
                                    // and a key that is not present returns null here. A path with
                                    // no backslash throws when index 1 is read, and the per-folder
                                    // catch logs it.
                                    if (topNode.Nodes[strArrays[1]] == null)
                                    {
                                        if (!this.tvExchangeStructure.InvokeRequired)
                                        {
                                            lblLoading.Text = string.Format("Loading {0} {1} of {2}", smtpRecipient.Key, count, folderCOll.Count);
                                            folderNode = topNode.Nodes.Add(strArrays[1], strArrays[1]);
                                            folderNode.Tag = string.Format("{0}|{1}", folderName.Id, smtpRecipient.Key);
                                        }
                                        else
                                        {
                                            lblLoading.Invoke(new MethodInvoker(delegate
                                            {
                                                lblLoading.Text = string.Format("Loading {0} {1} of {2}", smtpRecipient.Key, count, folderCOll.Count);
                                            }));
                                            tvExchangeStructure.Invoke(new MethodInvoker(delegate
                                            {
                                                folderNode = topNode.Nodes.Add(strArrays[1], strArrays[1]);
                                                folderNode.Tag = string.Format("{0}|{1}", folderName.Id, smtpRecipient.Key);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        if (!lblLoading.InvokeRequired)
                                        {
                                            lblLoading.Text = string.Format("Loading {0} {1} of {2}", smtpRecipient.Key, count, folderCOll.Count);
                                        }
                                        else
                                        {
                                            lblLoading.Invoke(new MethodInvoker(delegate
                                            {
                                                lblLoading.Text = string.Format("Loading {0} {1} of {2}", smtpRecipient.Key, count, folderCOll.Count);
                                            }));
                                        }
                                        // An existing top-level node is reused, so deeper folders
                                        // attach to it. The tree only builds correctly if a parent
                                        // folder's path appears in folderCOll before the paths of
                                        // its children.
                                        folderNode = topNode.Nodes[strArrays[1]];
                                    }
                                    if (strArrays.Length > 2)
                                    {
                                        // The recipient's SMTP address is passed so that subfolder
                                        // tags use the same "id|smtp" form as the top-level ones.
                                        AddSubNode(folderNode, strArrays, folderName, key);
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "getmsgfolders_foldercoll", exception.Message);
                        }
                    }
                    // An error that exchangeext reports for this mailbox is logged, and loading
                    // then continues with the next recipient.
                    if (exchangeext.strError != string.Empty && exchangeext.strError != null)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "getmsgfolders()", exchangeext.strError);
                    }
                }
                // This final label is set whether or not the load was cancelled.
                if (lblLoading.InvokeRequired)
                {
                    lblLoading.Invoke(new MethodInvoker(delegate
                    {
                        lblLoading.Text = "Loading folders...";
                    }));
                }
                else
                {
                    lblLoading.Text = "Loading folders...";
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "getmsgfolders()", exception.Message);
            }
        }

        /// <summary>
        /// Descends from the given top-level node through segments 2 and beyond. Every segment
        /// before the last must already exist as a child keyed by its name, and only the last
        /// segment is created. For A\B\C\D, starting at B's node, i=2 moves down to C and i=3 adds
        /// D with the folder's tag. If a middle node is missing, publicNode becomes null and every
        /// later step throws; each of those exceptions is caught and logged.
        /// </summary>
        private void AddSubNode(TreeNode publicNode, string[] folderPath, folderCollection folderName, string smtpAddress)
        {
            for (int i = 2; i <= folderPath.Length - 1; i++)
            {
                try
                {
                    // Only the final path segment is created; earlier segments are only looked up.
                    if (i == folderPath.Length - 1)
                    {
                        if (this.tvExchangeStructure.InvokeRequired)
                        {
                            // With an empty SMTP address the tag is the bare folder id, without
                            // the "|smtp" suffix.
                            if (!(smtpAddress == string.Empty))
                            {
                                this.tvExchangeStructure.Invoke(new MethodInvoker(delegate
                                {
                                    // The delegate reassigns the captured parameter itself, so the
                                    // new node stays the current node after Invoke returns.
                                    publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);
                                    publicNode.Tag = string.Format("{0}|{1}", folderName.Id, smtpAddress);
                                }));
                            }
                            else
                            {
                                this.tvExchangeStructure.Invoke(new MethodInvoker(delegate
                                {
                                    publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);
                                    publicNode.Tag = folderName.Id;
                                }));
                            }
                        }
                        else if (!(smtpAddress == string.Empty))
                        {
                            publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);
                            publicNode.Tag = string.Format("{0}|{1}", folderName.Id, smtpAddress);
                        }
                        else
                        {
                            publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);
                            publicNode.Tag = folderName.Id;
                        }
                    }
                    else if (!this.tvExchangeStructure.InvokeRequired)
                    {
                        string key = folderPath[i];
                        // Lookup by key only; this branch never creates a node, so a missing
                        // intermediate folder leaves publicNode null.
                        publicNode = publicNode.Nodes[key];
                    }
                    else
                    {
                        this.tvExchangeStructure.Invoke(new MethodInvoker(delegate
                        {
                            string key = folderPath[i];
                            publicNode = publicNode.Nodes[key];
                        }));
                    }
                }
                catch (Exception exception)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "subnodeadd", exception.Message);
                }
            }
        }

        /// <summary>
        /// Accepts the server's certificate only when SslPolicyErrors reports nothing. A name
        /// mismatch, a chain error or a missing certificate makes the connection fail.
        /// </summary>
        private bool OnlineServerCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Hides the loading panel. In edit mode it then reads the saved folder ids and ticks the
        /// matching tree nodes. Nodes are set directly here, without Invoke, which relies on the
        /// completion event running on the UI thread.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                pnlLoading.Visible = false;
                if (isEditMode)
                {
                    string selectionFile = string.Empty;
                    // The config folder is created if it is absent, even though only settings.xml
                    // is read from it here.
                    string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", new object[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config" });
                    if (!Directory.Exists(configFolder))
                    {
                        Directory.CreateDirectory(configFolder);
                    }
                    string settingsFile = string.Format("{0}\\settings.xml", configFolder);
                    // Without settings.xml the root is the Common Documents folder plus the suite
                    // folder. With settings.xml, an AppdataFolder's Location replaces both parts.
                    // Either way the file is <root>\Task Settings\Mail
                    // Export\<strMailBoxHashKeyName>\SelectedFolders.xml.
                    if (!System.IO.File.Exists(settingsFile))
                    {
                        selectionFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", new object[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", this.strMailBoxHashKeyName, "SelectedFolders" });
                    }
                    else
                    {
                        XDocument xDocument = System.Xml.Linq.XDocument.Load(settingsFile);
                        IEnumerable<XElement> xElements = xDocument.Descendants("AppdataFolder");
                        // If settings.xml holds several AppdataFolder entries, the last one wins.
                        // If it holds none, selectionFile stays empty, File.Exists returns false, and
                        // nothing gets ticked.
                        foreach (XElement xElement in xElements)
                        {
                            try
                            {
                                // An AppdataFolder element with no Location child throws here. The
                                // error is logged, and selectionFile keeps whatever value it had
                                // before.
                                selectionFile = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", new object[] { xElement.Element("Location").Value, "Task Settings", "Mail Export", this.strMailBoxHashKeyName, "SelectedFolders" });
                            }
                            catch (Exception exception)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", exception.Message);
                            }
                        }
                    }
                    if (System.IO.File.Exists(selectionFile))
                    {
                        XDocument xDocument1 = XDocument.Load(selectionFile);
                        // Each FolderIds element adds the value of its FolderId child. An element
                        // that lacks that child is logged and skipped.
                        IEnumerable<XElement> folderIds = xDocument1.Descendants("FolderIds");
                        foreach (XElement folderId in folderIds)
                        {
                            try
                            {
                                this.selectedFoldersId.Add(folderId.Element("FolderId").Value.ToString());
                            }
                            catch (Exception exception1)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "bgworker_runcompleted_folderIds", exception1.Message);
                            }
                        }
                        // The first two tree levels are handled inline and everything deeper goes
                        // to GetSubEditNodesTag. Matching compares the whole Tag string, so a
                        // stored id must include the "|smtp" suffix to tick a node built by
                        // SearchFolderRecursive.
                        foreach (TreeNode node in tvExchangeStructure.Nodes)
                        {
                            try
                            {
                                foreach (TreeNode subnode in node.Nodes)
                                {
                                    try
                                    {
                                        if (subnode.Tag != null)
                                        {
                                            if (selectedFoldersId.Contains((subnode.Tag).ToString()))
                                            {
                                                subnode.Checked = true;
                                            }
                                        }
                                        if (subnode.Nodes.Count > 0)
                                        {
                                            this.GetSubEditNodesTag(subnode, ref checkedNodes);
                                        }
                                    }
                                    catch (Exception exception2)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "backgroundWorker1_Completed_tvExchangeStructure.Nodes", exception2.Message);
                                    }
                                }
                            }
                            catch (Exception exception3)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "backgroundWorker1_Completed_tvExchangeStructure.Nodes", exception3.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception exception4)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "backgroundWorker1_Completed", exception4.Message);
            }
        }

        /// <summary>
        /// Does nothing outside edit mode. Otherwise it walks every descendant depth-first and
        /// ticks each node whose Tag string is in selectedFoldersId. A failure on one node is
        /// logged, and its siblings are still processed.
        /// </summary>
        private void GetSubEditNodesTag(TreeNode e, ref List<string> selectedNodes)
        {
            if (isEditMode)
            {
                foreach (TreeNode node in e.Nodes)
                {
                    try
                    {
                        if (node.Tag != null)
                        {
                            if (selectedFoldersId.Contains(node.Tag.ToString()))
                            {
                                node.Checked = true;
                            }
                        }
                        if (node.Nodes.Count > 0)
                        {
                            this.GetSubEditNodesTag(node, ref selectedNodes);
                        }
                    }
                    catch (Exception exception)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "GetSubEditNodesTag", exception.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the dialog at the trimmed path from the text box. The dialog result is not
        /// checked, and the text box takes whatever SelectedPath holds after the dialog closes.
        /// </summary>
        private void btnFolderBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                folderBrowserDialog1.SelectedPath = (txtFolder.Text).Trim();
                folderBrowserDialog1.ShowDialog();
                txtFolder.Text = folderBrowserDialog1.SelectedPath;
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailExport", "btnFOlderBrowse_Click", exception.Message);
            }
        }

        /// <summary>
        /// ChkWot sets the dialog title: "folder" gives Folder Name, "file" gives File Name, and
        /// any other value gives Attachment Name. Both arguments are also passed to the NameMask
        /// constructor.
        /// </summary>
        private void CallNameMask(string ChkWot, string TPE)
        {
            try
            {
                NameMask NM = new NameMask(ChkWot, TPE);
                if (ChkWot == "folder") { NM.Text = "Folder Name"; }
                else if (ChkWot == "file") { NM.Text = "File Name"; }
                else { NM.Text = "Attachment Name"; }
                NM.StartPosition = FormStartPosition.CenterScreen;
                NM.ShowDialog();
            }
            catch (Exception exc) { ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailExport", "CallNameMask", exc.Message); }
        }

        #region Schedule tab

        /// <summary>
        /// Runs on every change to this radio button, checked or unchecked, and always disables the
        /// schedule group.
        /// </summary>
        private void raManually_CheckedChanged(object sender, EventArgs e)
        {
            gpbSchedule.Enabled = false;
        }

        /// <summary>
        /// Runs on every change to this radio button and always enables the schedule group,
        /// whatever its new Checked value is.
        /// </summary>
        private void raShedule_CheckedChanged(object sender, EventArgs e)
        {
            gpbSchedule.Enabled = true;
        }

        /// <summary>
        /// Hides all five schedule panels, then shows and docks the one whose name matches the
        /// selected text. Text that matches no case leaves all of them hidden. The second switch
        /// works from the index instead: 0–3 enable the start date and 4–6 disable it, while -1 or
        /// anything above 6 leaves it unchanged. For example, the "When idle" panel shows by text,
        /// but its list position decides the date picker.
        /// </summary>
        private void drpScheduleType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                gbpschedule_Daily.Visible = false;
                gbpschedule_week.Visible = false;
                gbpschedule_months.Visible = false;
                gbpS_once.Visible = false;
                gbpS_Idle.Visible = false;
                string str = drpScheduleType.Text;
                switch (str)
                {
                    case "Daily":
                        {
                            gbpschedule_Daily.Visible = true;
                            gbpschedule_Daily.Dock = DockStyle.Fill;
                            gbpschedule_Daily.BringToFront();
                            break;
                        }
                    case "Weekly":
                        {
                            gbpschedule_week.Visible = true;
                            gbpschedule_week.Dock = DockStyle.Fill;
                            gbpschedule_week.BringToFront();
                            break;
                        }
                    case "Monthly":
                        {
                            gbpschedule_months.Visible = true;
                            gbpschedule_months.Dock = DockStyle.Fill;
                            gbpschedule_months.BringToFront();
                            break;
                        }
                    case "Once":
                        {
                            gbpS_once.Visible = true;
                            gbpS_once.Dock = DockStyle.Fill;
                            gbpS_once.BringToFront();
                            break;
                        }
                    case "When idle":
                        {
                            gbpS_Idle.Visible = true;
                            gbpS_Idle.Dock = DockStyle.Fill;
                            gbpS_Idle.BringToFront();
                            break;
                        }
                }


                switch (drpScheduleType.SelectedIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        {
                            StartDateTimePicker.Enabled = true;
                            break;
                        }
                    case 4:
                    case 5:
                    case 6:
                        {
                            StartDateTimePicker.Enabled = false;
                            break;
                        }
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "drpScheduleType_SelectedIndexChanged", exception.Message);
            }
            // Placed outside the try, so the form is redrawn even after a logged exception.
            this.Refresh();
        }

        /// <summary>
        /// Lets through only digits and backspace (char code 8), and blocks a further digit once
        /// the text holds 3 characters. The length check ignores any selection, so typing over a
        /// selected three-digit value is blocked as well. char.IsNumber also accepts non-ASCII
        /// numerals.
        /// </summary>
        private void Days_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & !((int)Microsoft.VisualBasic.Strings.Asc((char)e.KeyChar) == 8))
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(DaysNumeric.Text) == 3 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same filter as Days_KeyPress, with a 4-character cap on the weeks box.
        /// </summary>
        private void Weeks_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & !((int)Microsoft.VisualBasic.Strings.Asc((char)e.KeyChar) == 8))
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(weeks.Text) == 4 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The current month selection is passed to the dialog, and strMonthNumbers changes only
        /// when the dialog returns OK. The using block disposes the dialog after its result has
        /// been read.
        /// </summary>
        private void cmdMonths_Click_1(object sender, EventArgs e)
        {
            SelectMonths SM = new SelectMonths(strMonthNumbers);
            SM.StartPosition = FormStartPosition.CenterScreen;
            SM.ShowDialog();
            try
            {
                using (SM)
                {
                    if (SM.DialogResult == DialogResult.OK)
                    {
                        strMonthNumbers = SM._selectedMonths;
                    }
                }
            }
            catch (Exception exc) { ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleSettings", "cmdMonths_Click()", exc.Message); }
        }

        private void raDay_CheckedChanged(object sender, EventArgs e)
        {
            day.Enabled = raDay.Checked;
            lblLoading.Enabled = raDay.Checked;
        }

        /// <summary>
        /// One radio button's Checked value switches both the day and month combos together.
        /// </summary>
        private void raDayOfMonth_CheckedChanged(object sender, EventArgs e)
        {
            DayCombo.Enabled = raDayOfMonth.Checked;
            MonthCombo.Enabled = raDayOfMonth.Checked;
        }

        /// <summary>
        /// Same filter as Days_KeyPress, with a 2-character cap on the day box.
        /// </summary>
        private void Day_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & !((int)Microsoft.VisualBasic.Strings.Asc((char)e.KeyChar) == 8))
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(day.Text) == 2 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same filter as Days_KeyPress, with a 4-character cap on the years box.
        /// </summary>
        private void years_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & !((int)Microsoft.VisualBasic.Strings.Asc((char)e.KeyChar) == 8))
            {
                e.Handled = true;
            }
            else
            {
                if (Strings.Len(Years.Text) == 4 & char.IsNumber(e.KeyChar))
                {
                    e.Handled = true;
                }
            }
        }

        #endregion Schedule tab

        /// <summary>
        /// isCredentialFolder is reset at the start and read again after CreateSchedule, so any
        /// value it holds at that point comes from this attempt. An empty SearchQueryName falls
        /// back to SelectedFilterTemplate; a null one is not replaced. Scheduled mode asks for
        /// credentials first and does nothing more if that dialog is cancelled. Manual mode runs
        /// the task immediately.
        /// </summary>
        private void StartTask()
        {
            try
            {
                this.isCredentialFolder = false;
                if (this.SearchQueryName == string.Empty)
                {
                    this.SearchQueryName = FrmNewExportToPst.SelectedFilterTemplate;
                }
                if (raShedule.Checked)
                {
                    ScheduleTaskCredentials scheduleTaskCredential = new ScheduleTaskCredentials();
                    scheduleTaskCredential.StartPosition = FormStartPosition.CenterScreen;
                    scheduleTaskCredential.ShowDialog();
                    if (scheduleTaskCredential.DialogResult == DialogResult.OK)
                    {
                        bool taskCreated = this.CreateScheduledTask();
                        if (taskCreated)
                        {
                            this.CreateSchedule(txtSTaskName.Text.Trim(), scheduleTaskCredential.taskUser, scheduleTaskCredential.taskPass);
                            // In edit mode the form closes even when isCredentialFolder is set.
                            // Otherwise the warning keeps the form open so another name can be
                            // entered.
                            if (!this.isCredentialFolder || isEditMode)
                            {
                                Close();
                            }
                            else
                            {
                                MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                    }
                    else if (scheduleTaskCredential.DialogResult == DialogResult.Cancel)
                    {
                        scheduleTaskCredential.Close();
                    }
                }
                else
                {
                    // The same CreateScheduledTask call controls the immediate run. When editing,
                    // the saved schedule and its scheduler task are removed first.
                    bool taskCreated = this.CreateScheduledTask();
                    if (taskCreated)
                    {
                        if (isEditMode)
                        {
                            DeleteOldScheduleSettings();
                        }
                        // Launches the runner from the application folder and does not wait for
                        // it. Quotes inside the task name are escaped, so a name like My "A" is
                        // passed as "My \"A\"".
                        Process.Start(Application.StartupPath + "\\PSTTaskRunner.exe", "\"" + txtSTaskName.Text.Trim().Replace("\"", "\\\"") + "\"");
                        Close();
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailExport", "taskcreation", exception.Message);
            }
        }

        /// <summary>
        /// Finds the task settings folder the same way as the selection file: under Common
        /// Documents, or under the last AppdataFolder Location in settings.xml. It then deletes
        /// &lt;folder&gt;\&lt;task name&gt;\ScheduleDetails.xml and, only if that file existed, the
        /// scheduler task of the same name. If settings.xml has no AppdataFolder, the folder stays
        /// empty and the path starts at the current drive's root.
        /// </summary>
        private void DeleteOldScheduleSettings()
        {
            // This label is used only when the outer catch writes to the log.
            string location = "CheckScheduleExists";
            try
            {
                string taskSettingsFolder = string.Empty;
                string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", new object[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config" });
                if (!System.IO.Directory.Exists(configFolder))
                {
                    System.IO.Directory.CreateDirectory(configFolder);
                }
                string settingsFile = string.Format("{0}\\settings.xml", configFolder);
                if (!System.IO.File.Exists(settingsFile))
                {
                    taskSettingsFolder = string.Format("{0}\\{1}\\{2}\\{3}", new object[] { Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export" });
                }
                else
                {
                    XDocument xDocument = XDocument.Load(settingsFile);
                    IEnumerable<XElement> xElements = xDocument.Descendants("AppdataFolder");
                    foreach (XElement xElement in xElements)
                    {
                        try
                        {
                            taskSettingsFolder = string.Format("{0}\\{1}\\{2}", xElement.Element("Location").Value, "Task Settings", "Mail Export");
                        }
                        catch (Exception exception)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", exception.Message);
                        }
                    }
                }
                string scheduleFile = taskSettingsFolder + "\\" + txtSTaskName.Text.Trim() + "\\ScheduleDetails.xml";
                if (System.IO.File.Exists(scheduleFile))
                {
                    // The file is deleted before the scheduler task is removed. If the task
                    // removal fails, that failure is logged on its own and the file stays deleted.
                    System.IO.File.Delete(scheduleFile);
                    try
                    {
                        ScheduleTaskSettings scheduleTaskSetting = new ScheduleTaskSettings();
                        scheduleTaskSetting.DeleteTask(txtSTaskName.Text.Trim());
                    }
                    catch (Exception exception1)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mdifrm", "avAddressCtrl_OnButtonClick", exception1.Message);
                    }
                }
            }
            catch (Exception exception2)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmnewexporttopst", location, exception2.Message);
            }
        }
    }
}
