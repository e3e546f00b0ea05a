/*
 * Loads the folder structure of each selected Exchange mailbox into tvExchangeStructure through
 * Exchange Web Services, and afterwards checks the folders already saved for a task being edited.
 * The rest of the code drives the export form's schedule panels, restricts numeric key input, and
 * creates a scheduled task or runs it at once. GetAllMailboxFolders builds the tree and can run
 * off the UI thread. bgdLoadFolders_RunWorkerCompleted then walks that tree on the UI thread and
 * matches each node's Tag against selectedFoldersId, so the "folderId|smtpAddress" tag format has
 * to match on both sides. Shared form state includes selectedMailboxes, isCancelled,
 * exchangeService, isEditMode, selectedFoldersId, selectedMonths and scheduleFailed.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing.Design;
using System.IO;
using Pelvera.Office.Application.Logging;
using ExchangeMailExtractor;
using System.Xml.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.VisualBasic;
using System.Security;
using PelveraTaskScheduler;
using SPOnlineReporter;

namespace MailExport
{
    public partial class frmMailExport : Form
    {
        /// <summary>
        /// Builds the folder tree under the first root node of tvExchangeStructure, one child per entry in
        /// selectedMailboxes (key is the SMTP address, value is the display text). It can run off the UI
        /// thread, so every control access goes through Invoke when InvokeRequired is true. Any
        /// exception outside the per-folder loop is logged and ends the load without rethrowing.
        /// </summary>
        private void GetAllMailboxFolders(ExchangeMailExtractor.ExchangeMail mailConnector)
        {
            try
            {
                // MsgFolderRoot is the only well-known folder passed to GetAllFolders, so each
                // mailbox is read from its message folder root.
                System.Collections.Generic.List<Microsoft.Exchange.WebServices.Data.WellKnownFolderName> folderList = new System.Collections.Generic.List<Microsoft.Exchange.WebServices.Data.WellKnownFolderName>();

                folderList.Add(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.MsgFolderRoot);

                System.Collections.Generic.Dictionary<string, string> dictionaryPublicFolders = new System.Collections.Generic.Dictionary<string, string>();


                //Clear the navigation tree.
                if (this.tvExchangeStructure.InvokeRequired)
                {
                    // Nodes[0] must already exist as the single root. Clearing its children
                    // removes mailbox subtrees left from an earlier load. If the tree has no root,
                    // this line throws, the outer catch logs it and the whole load stops.
                    this.tvExchangeStructure.Invoke(new MethodInvoker(() =>
                    {
                        this.tvExchangeStructure.Nodes[0].Nodes.Clear();
                    }));
                }
                else
                {
                    this.tvExchangeStructure.Nodes[0].Nodes.Clear();
                }



                if (this.lblLoading.InvokeRequired)
                {
                    lblLoading.Invoke(new MethodInvoker(() =>
                    {
                        this.lblLoading.Text = "Loading mailbox folders...";
                    }));
                }
                else
                {
                    this.lblLoading.Text = "Loading mailbox folders...";
                }

                //Loop through and load each mailbox into Exchange structure tree.
                foreach (KeyValuePair<string, string> recipient in selectedMailboxes)
                {
                    // isCancelled is read once per mailbox and once per folder. After it is set,
                    // the loops keep iterating but do no work, and the final label text is still
                    // written.
                    if (isCancelled == false)
                    {
                        // The key, an SMTP address, is used for impersonation, for the anchor
                        // header and as the suffix of every folder node Tag for this mailbox.
                        string user = recipient.Key;
                        string displayName = recipient.Value;

                        //If Impersonation is prefered Impersonate the user and anchor the mailbox.
                        bool PreferConnectingAsImpersonatedUser = IsImpersonationRequired(exchangeService, user);

                        // The same service object exchangeService is reused for every mailbox, so the
                        // impersonation id must be set or cleared on each pass. Otherwise the
                        // previous mailbox's identity would carry over.
                        if (PreferConnectingAsImpersonatedUser)
                        {

                            // The impersonated identity is given by SMTP address, so the key in
                            // selectedMailboxes must be a valid address for the connecting account
                            // to act on.
                            exchangeService.ImpersonatedUserId = new Microsoft.Exchange.WebServices.Data.ImpersonatedUserId(Microsoft.Exchange.WebServices.Data.ConnectingIdType.SmtpAddress, user);
                            // HttpHeaders is a string dictionary. Remove returns false when the
                            // header is missing, and Add would throw on a duplicate key, so the
                            // header is removed first. Without that, the second impersonated
                            // mailbox would fail to add its header. Errors here are swallowed so
                            // impersonation still goes ahead.
                            try
                            {
                                exchangeService.HttpHeaders.Remove("X-AnchorMailbox");
                                exchangeService.HttpHeaders.Add("X-AnchorMailbox", user);
                            }
                            catch
                            {
                            }
                        }

                        else
                        {
                            //Otherwise connect without impersonation.

                            exchangeService.ImpersonatedUserId = null;

                        }

                        // GetAllFolders is given the shared exchangeService, with its
                        // impersonation already set for this mailbox, and its folders are read
                        // back from FolderCollection on the next line.
                        mailConnector.GetAllFolders(folderList, exchangeService);

                        var folderCOll = mailConnector.FolderCollection;

                        // These placeholders are replaced inside the Invoke delegates. Invoke
                        // waits for the UI thread to finish the delegate, so the captured
                        // variables hold the new nodes once it returns.
                        TreeNode mailboxNode = new TreeNode();
                        TreeNode topNode = new TreeNode();

                        if (tvExchangeStructure.InvokeRequired)
                        {
                            tvExchangeStructure.Invoke(new MethodInvoker(() =>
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
                            tvExchangeStructure.Invoke(new MethodInvoker(() =>
                            {
                                // Nodes.Add(text) gives the node no key. Two mailboxes with the
                                // same display text get two separate sibling nodes, and neither
                                // can be found by key.
                                topNode = mailboxNode.Nodes.Add(displayName);
                            }));
                        }
                        else
                        {
                            topNode = mailboxNode.Nodes.Add(displayName);
                        }

                        // currentCount feeds the progress text. For example, the third folder of
                        // ten in a mailbox shows "Loading user 3 of 10".
                        int currentCount = 0;
                        foreach (folderCollection folderName in folderCOll)
                        {
                            try
                            {
                                if (isCancelled == false)
                                {
                                    currentCount++;
                                    // For example, a path such as "\Inbox\Projects" splits into
                                    // "", "Inbox" and "Projects". Element 1 becomes the top-level
                                    // node and the length of 3 sends the rest to AddSubNodes. A
                                    // path with no backslash makes folderPath[1] throw, and the
                                    // catch below logs it and skips that folder.
                                    string[] folderPath = folderName.FolderPath.Split('\\');
                                    TreeNode folderNode = new TreeNode();

                                    // The string indexer of TreeNodeCollection looks nodes up by
                                    // key, which Add(key, text) sets to the folder name. It
                                    // returns null when no node has that key, and the match
                                    // ignores case.
                                    if (topNode.Nodes[folderPath[1]] == null)
                                    {
                                        if (tvExchangeStructure.InvokeRequired)
                                        {
                                            lblLoading.Invoke(new MethodInvoker(() =>
                                            {
                                                lblLoading.Text = string.Format("Loading {0} {1} of {2}", user, currentCount, folderCOll.Count);
                                            }));
                                            // Adding the node and setting its Tag are two separate
                                            // synchronous Invokes. The first assigns folderNode
                                            // before the second reads it.
                                            tvExchangeStructure.Invoke(new MethodInvoker(() =>
                                            {
                                                folderNode = topNode.Nodes.Add(folderPath[1], folderPath[1]);
                                            }));
                                            tvExchangeStructure.Invoke(new MethodInvoker(() =>
                                            {
                                                // The "id|smtp" Tag is the value that
                                                // bgdLoadFolders_RunWorkerCompleted compares with
                                                // saved folder ids.
                                                folderNode.Tag = string.Format("{0}|{1}", folderName.Id, user);
                                            }));
                                        }
                                        else
                                        {
                                            lblLoading.Text = string.Format("Loading {0} {1} of {2}", user, currentCount, folderCOll.Count);
                                            folderNode = topNode.Nodes.Add(folderPath[1], folderPath[1]);
                                            folderNode.Tag = string.Format("{0}|{1}", folderName.Id, user);
                                        }
                                    }
                                    else
                                    {
                                        // When a top-level node with this name already exists, it
                                        // is reused as the parent and its Tag is left as set by
                                        // the first folder that created it.
                                        if (lblLoading.InvokeRequired)
                                        {
                                            lblLoading.Invoke(new MethodInvoker(() =>
                                            {
                                                lblLoading.Text = string.Format("Loading {0} {1} of {2}", user, currentCount, folderCOll.Count);
                                            }));
                                        }
                                        else
                                        {
                                            lblLoading.Text = string.Format("Loading {0} {1} of {2}", user, currentCount, folderCOll.Count);
                                        }
                                        folderNode = topNode.Nodes[folderPath[1]];
                                    }

                                    //Add the child folder nodes for each single mailbox in the process.
                                    if (folderPath.Length > 2)
                                    {
                                        AddSubNodes(folderNode, folderPath, folderName, user);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one folder is logged and the loop moves on to the
                                // next, so one bad path does not stop the rest of the mailbox.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "getmsgfolders_foldercoll", ex.Message);
                            }
                        }

                        // Both null and empty count as no error. A reported error is logged, and
                        // the folders already added for this mailbox stay in the tree.
                        if (mailConnector.strError != string.Empty && mailConnector.strError != null)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "getmsgfolders()", mailConnector.strError);
                        }
                    }
                }

                if (lblLoading.InvokeRequired)
                {
                    lblLoading.Invoke(new MethodInvoker(() =>
                    {
                        this.lblLoading.Text = "Loading folders...";
                    }));
                }
                else
                {
                    this.lblLoading.Text = "Loading folders...";
                }
            }
            catch (Exception ex)
            {
                // Errors outside the per-folder loop, such as a failed impersonation or a missing
                // root node, end the load for all remaining mailboxes.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "getmsgfolders()", ex.Message);
            }
        }

        #region subnodeadd

        /// <summary>
        /// Walks the path segments from index 2 onward, taking publicNode as the node for
        /// folderPath[1]. Intermediate segments only move down to an existing child by key, and the
        /// last segment is added and tagged. For example, with segments "", "Inbox", "A" and "B",
        /// i=2 moves to Inbox's child "A", and i=3 adds "B" under it. If "A" is missing, the lookup
        /// gives null, the next step throws, and the error is logged.
        /// </summary>
        private void AddSubNodes(TreeNode publicNode, string[] folderPath, folderCollection folderName, string smtpAddress)
        {
            // Indexes 0 and 1 are already handled by the caller, which resolved folderPath[1] into
            // publicNode.
            for (int i = 2; i <= folderPath.Length - 1; i++)
            {
                try
                {
                    if (i == folderPath.Length - 1)
                    {
                        if (tvExchangeStructure.InvokeRequired)
                        {
                            // An empty smtpAddress gives a Tag holding only the folder id, with no
                            // "|address" suffix.
                            if (smtpAddress == string.Empty)
                            {

                                // The first Invoke reassigns the captured publicNode to the new
                                // child, and the second tags that child. Because Invoke is
                                // synchronous, the Tag never lands on the parent.
                                tvExchangeStructure.Invoke(new MethodInvoker(() =>
                                {
                                    publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);

                                }));
                                tvExchangeStructure.Invoke(new MethodInvoker(() =>
                                {

                                    publicNode.Tag = folderName.Id;
                                }));
                            }
                            else
                            {



                                tvExchangeStructure.Invoke(new MethodInvoker(() =>
                                {
                                    publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);

                                }));
                                tvExchangeStructure.Invoke(new MethodInvoker(() =>
                                {

                                    publicNode.Tag = String.Format("{0}|{1}", folderName.Id, smtpAddress);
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
                        // No node is created for an intermediate segment. A missing parent leaves
                        // publicNode null for the following steps.
                        if (tvExchangeStructure.InvokeRequired)
                        {
                            tvExchangeStructure.Invoke(new MethodInvoker(()
                                => { publicNode = publicNode.Nodes[folderPath[i]]; }));
                        }
                        else
                        {
                            publicNode = publicNode.Nodes[folderPath[i]];
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "subnodeadd", ex.Message);
                    // After a logged failure, the walk goes on with the next segment and
                    // publicNode unchanged.
                    continue;
                }
            }
        }

        #endregion

        #region Validation methods

        /// <summary>
        /// Has the shape of a RemoteCertificateValidationCallback. It accepts a server certificate
        /// only when SslPolicyErrors is None, so any name mismatch, missing certificate or chain
        /// error rejects the connection.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate e, X509Chain ch, SslPolicyErrors c)
        {
            return c == SslPolicyErrors.None;
        }

        #endregion



        #region Background worker event

        /// <summary>
        /// Hides the loading panel and, in edit mode, checks the folders saved for the task.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void bgdLoadFolders_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The loading panel is hidden first so the tree becomes usable even if restoring
                // the saved selection fails below.
                pnlLoading.Visible = false;


                if (isEditMode)
                {
                    string fileNotePath = string.Empty;
                    // The suite's Config folder under CommonApplicationData is created when
                    // absent, and settings.xml in it may redirect where task settings live.
                    string strAppdataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + "Pelvera" + @"\" + "Pelvera Office 365 Management Suite" + @"\" + "6x" + @"\" + "Config";

                    if (!Directory.Exists(strAppdataPath))
                    {
                        Directory.CreateDirectory(strAppdataPath);
                    }

                    string fileName = string.Format(@"{0}\settings.xml", strAppdataPath);
                    // With no settings.xml, the per-task SelectedFolders.xml is looked up under
                    // CommonDocuments. Otherwise each AppdataFolder element's Location is used,
                    // and with several elements the last readable one wins. An element without
                    // Location throws, is logged and is skipped.
                    if (!(File.Exists(fileName)))
                    {
                        fileNotePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\" + "Pelvera Office 365 Management Suite" + @"\" + "Task Settings" + @"\" + "Mail Export" + @"\" + editTaskName + @"\" + "SelectedFolders" + ".xml";
                    }

                    else
                    {
                        XDocument doc = XDocument.Load(fileName);
                        IEnumerable<XElement> AppdataFoldeElements = doc.Descendants("AppdataFolder");
                        foreach (var AppdataFoldElement in AppdataFoldeElements)
                        {
                            try
                            {
                                fileNotePath = AppdataFoldElement.Element("Location").Value + @"\" + "Task Settings" + @"\" + "Mail Export" + @"\" + editTaskName + @"\" + "SelectedFolders" + ".xml";
                            }
                            catch (Exception ex1)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex1.Message);

                            }
                        }

                    }

                    // If no AppdataFolder element was found, fileNotePath is still empty,
                    // File.Exists returns false and no folders are checked.
                    if (File.Exists(fileNotePath))
                    {

                        XDocument xmlParsedFile = XDocument.Load(fileNotePath);

                        // Each FolderIds element adds the value of its first FolderId child.
                        // Stored values are compared with node Tags as exact strings, so they must
                        // be in the "id|smtp" form used when building the tree.
                        IEnumerable<XElement> fileNodes = xmlParsedFile.Descendants("FolderIds");

                        foreach (var filenode in fileNodes)
                        {
                            try
                            {
                                // Ids are appended to selectedFoldersId without clearing it first,
                                // so entries already in the list also count as selected.
                                selectedFoldersId.Add(filenode.Element("FolderId").Value.ToString());
                            }
                            catch (Exception ex2)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "bgworker_runcompleted_folderIds", ex2.Message);
                            }

                        }

                        // The root's direct children are the mailbox nodes, which have no Tag and
                        // are never checked. The recursive call reaches the tagged folder nodes
                        // below them.
                        foreach (TreeNode mailboxNode in tvExchangeStructure.Nodes)
                        {
                            try
                            {
                                foreach (TreeNode tn in mailboxNode.Nodes)
                                {
                                    try
                                    {
                                        //Check the node if its folder was selected for the task.
                                        if (tn.Tag != null)
                                        {

                                            if (selectedFoldersId.Contains(tn.Tag.ToString()))
                                            {
                                                // Setting Checked raises the tree's BeforeCheck and
                                                // AfterCheck events for each restored node.
                                                tn.Checked = true;

                                            }

                                        }

                                        if (tn.Nodes.Count > 0)
                                        {
                                            GetSubEditNodesTag(tn, ref checkedNodes);
                                        }
                                    }
                                    catch (Exception ex1)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "backgroundWorker1_Completed_tvExchangeStructure.Nodes", ex1.Message);

                                    }
                                }
                            }
                            catch (Exception ex2)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "backgroundWorker1_Completed_tvExchangeStructure.Nodes", ex2.Message);
                            }
                        }
                    }
                }
            }


            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "backgroundWorker1_Completed", ex.Message);
            }

        }

        /// <summary>
        /// Checks, depth first, every descendant whose Tag is in selectedFoldersId. It does nothing
        /// unless isEditMode is true. A failure on one node is logged, and its siblings are still
        /// visited.
        /// </summary>
        private void GetSubEditNodesTag(TreeNode n, ref List<string> checkedNodes)
        {
            if (isEditMode)
            {
                foreach (TreeNode t in n.Nodes)
                {
                    try
                    {
                        //Check the node if its folder was selected for the task.
                        if (t.Tag != null)
                        {

                            if (selectedFoldersId.Contains(t.Tag.ToString()))
                            {
                                t.Checked = true;

                            }

                        }

                        if (t.Nodes.Count > 0)
                        {
                            GetSubEditNodesTag(t, ref checkedNodes);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "GetSubEditNodesTag", ex.Message);
                    }
                }
            }
        }
        #endregion

        #region Buttonclick

        private void btnFOlderBrowse_Click(object sender, EventArgs e)
        {
            try
            {
                // The dialog opens at the typed path. SelectedPath is copied back whether or not
                // the user confirms, so a cancel writes back the trimmed original text.
                folderBrowserDialog.SelectedPath = txtExportLocation.Text.Trim();
                folderBrowserDialog.ShowDialog();
                txtExportLocation.Text = folderBrowserDialog.SelectedPath;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailExport", "btnFOlderBrowse_Click", ex.Message);
            }
        }
        #endregion      
        #region Namemask

        private void CallNameMask(string MaskType,string AttribType)
        {
            try
            {
                
                // The title is chosen by exact, case-sensitive match. "folder" gives "Folder
                // Name", "file" gives "File Name", and any other value, including null, gives
                // "Attachment Name". The dialog is modal, and its result is not read here.
                NameMask NMask = new NameMask(MaskType, AttribType);
                if (MaskType == "folder")
                {
                    NMask.Text = "Folder Name";

                }
                else if (MaskType == "file")
                {
                    NMask.Text = "File Name";

                }
                else
                {
                    NMask.Text = "Attachment Name";

                }
                NMask.StartPosition = FormStartPosition.CenterScreen;
                NMask.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailExport", "CallNameMask", ex.Message);

            }
        }
        #endregion
        #region Privatemethods

        /// <summary>
        /// The schedule panel follows chkSaveAttachments here, not the state of the clicked radio
        /// button.
        /// </summary>
        private void rdoEmailExportConfig_Click(object sender, EventArgs e)
        {
            if (chkSaveAttachments.Checked)
            {
                ChangeScheduleSettingBrowseAccount(true);
            }
            else
            {
                ChangeScheduleSettingBrowseAccount(false);
            }
        }

        private void rdoScheduleTask_Click(object sender, EventArgs e)
        {
            // The schedule panel is disabled while Run now is checked and enabled for any other
            // choice.
            if (rdoRunNow.Checked)
            {
                ChangeScheduleSettingBrowseAccount(false);
            }
            else
            {
                ChangeScheduleSettingBrowseAccount(true);
            }
        }

        /// <summary>
        /// Has the same effect as setting pnlSchedule.Enabled to pEnable.
        /// </summary>
        internal void ChangeScheduleSettingBrowseAccount(bool pEnable)
        {
            if (pEnable)
            {
                pnlSchedule.Enabled = true;
            }
            else
            {
                pnlSchedule.Enabled = false;
            }
        }
        #endregion
        #region Schedule method related functions
        // Functions are same like Schedule Task Settings
        private void drpScheduleType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // All five panels are hidden first so that only the one matching the selected text
                // is shown. Text that matches no case leaves every panel hidden.
                pnlDaily.Visible = false;
                pnlWeekly.Visible = false;
                pnlMonthly.Visible = false;
                pnlOnce.Visible = false;
                pnlIdle.Visible = false;

                // Matching is on the displayed text, while the startTimePicker switch below goes
                // by index, so the order of the list items ties the two together.
                switch (drpScheduleType.Text)
                {
                    case "Daily":
                        this.pnlDaily.Visible = true;
                        this.pnlDaily.Dock = DockStyle.Fill;
                        this.pnlDaily.BringToFront();
                        break;
                    case "Weekly":
                        this.pnlWeekly.Visible = true;
                        this.pnlWeekly.Dock = DockStyle.Fill;
                        this.pnlWeekly.BringToFront();
                        break;
                    case "Monthly":
                        this.pnlMonthly.Visible = true;
                        this.pnlMonthly.Dock = DockStyle.Fill;
                        this.pnlMonthly.BringToFront();
                        break;
                    case "Once":
                        this.pnlOnce.Visible = true;
                        this.pnlOnce.Dock = DockStyle.Fill;
                        this.pnlOnce.BringToFront();
                        break;
                    case "When idle":
                        this.pnlIdle.Visible = true;
                        this.pnlIdle.Dock = DockStyle.Fill;
                        this.pnlIdle.BringToFront();
                        break;

                }

                // Indexes 0 to 3 enable startTimePicker and 4 to 6 disable it. Any other index leaves its
                // state unchanged.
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
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "drpScheduleType_SelectedIndexChanged", ex.Message);
            }
            // Refresh runs even after an exception, so the panels redraw in whatever state they
            // reached.
            this.Refresh();
        }

        private void txtDaysInterval_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and backspace (character code 8) get through. Because & does not
            // short-circuit, both tests always run. char.IsNumber accepts any Unicode number
            // character, not only 0 to 9.
            if (!char.IsNumber(e.KeyChar) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                // A digit is refused once txtIdleMinutes holds 3 characters. Backspace always
                // passes, so the text can still be shortened.
                if (Strings.Len(txtIdleMinutes.Text) == 3 & char.IsNumber(e.KeyChar))
                    e.Handled = true;
            }
        }

        private void txtMonthOfDays_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                // A digit is refused once numWeeks holds 4 characters. For example, "1234" accepts
                // no further digit.
                if (Strings.Len(numWeeks.Text) == 4 & char.IsNumber(e.KeyChar))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// ShowDialog is called before the try block, so an exception thrown while the dialog is
        /// shown is not logged here.
        /// </summary>
        private void cmdMonths_Click(object sender, EventArgs e)
        {
            // The dialog is seeded with the current month selection. selectedMonths is replaced only when
            // the dialog returns OK, and the dialog is disposed afterwards.
            SelectMonths objSelMonth = new SelectMonths(selectedMonths);
            objSelMonth.StartPosition = FormStartPosition.CenterScreen;
            objSelMonth.ShowDialog();

            try
            {
                using (objSelMonth)
                {
                    if (objSelMonth.DialogResult == DialogResult.OK)
                    {
                        selectedMonths = objSelMonth._selectedMonths;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleSettings", "cmdMonths_Click()", ex.Message);
            }
        }

        private void rdoDaysRadio_Click(object sender, EventArgs e)
        {
            // The day-of-month field is enabled only while rdoDayOfMonth is checked.
            this.numDayOfMonth.Enabled = rdoDayOfMonth.Checked;
        }

        private void rdoMonthRadio_Click(object sender, EventArgs e)
        {
            // Both week-of-month selectors are enabled together and only while rdoWeekdayOfMonth
            // is checked.
            this.cmbWeekOfMonth.Enabled = rdoWeekdayOfMonth.Checked;
            this.cmbWeekday.Enabled = rdoWeekdayOfMonth.Checked;
        }

        private void txtMonthlyInterval_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                // A digit is refused once numDayOfMonth holds 2 characters, which keeps it to two
                // digits.
                if (Strings.Len(numDayOfMonth.Text) == 2 & char.IsNumber(e.KeyChar))
                    e.Handled = true;
            }
        }

        private void txtMOnthMinutes_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsNumber(e.KeyChar) & Strings.Asc(e.KeyChar) != 8)
            {
                e.Handled = true;
            }
            else
            {
                // A digit is refused once numDays holds 4 characters.
                if (Strings.Len(numDays.Text) == 4 & char.IsNumber(e.KeyChar))
                    e.Handled = true;
            }
        }

        #endregion
        #region Scheduler creation
        /// <summary>
        /// Either registers a scheduled task with user-supplied credentials, or validates the
        /// settings and starts TaskRunner.exe at once. Both paths go through TaskScheduler (which writes the task files), and an invalid
        /// result leaves the form open.
        /// </summary>
        private void TaskCreation()
        {
            try
            {
                // Cleared before CreateSchedule so that only that call can set it. When it is still false
                // after the call, or when editing, the form closes. Otherwise a duplicate-name
                // warning is shown and the form stays open.
                scheduleFailed = false;
                // Only an empty string falls back to SelectedFilterTemplate. A null
                // SearchQueryName is left as it is.
                if (SearchQueryName == string.Empty)
                {
                    SearchQueryName = SelectedFilterTemplate;
                }

                if (rdoSchedule.Checked == true)
                {
                    // The credentials dialog supplies taskUser and taskPass, which are passed to
                    // CreateSchedule only when the dialog returns OK.
                    ScheduleTaskCredentials objCred = new ScheduleTaskCredentials();
                    objCred.StartPosition = FormStartPosition.CenterScreen;
                    objCred.ShowDialog();

                    if (objCred.DialogResult == DialogResult.OK)
                    {
                        // Validation runs only after the credentials are confirmed. An invalid
                        // result leaves the form open with nothing created.
                        bool isValid = TaskScheduler();
                        if (isValid)
                        {
                            CreateSchedule(txtTaskName.Text.Trim(), objCred.taskUser, objCred.taskPass);

                            // In edit mode the form closes even when scheduleFailed is set.
                            if (!scheduleFailed || isEditMode)
                            {
                                Close();
                            }
                            else
                            {
                                MessageBox.Show("Scheduled task with the same already exists in Task Scheduler. Provide a different name to save this task.", "Task Scheduler", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            }
                        }
                    }
                    else if (objCred.DialogResult == DialogResult.Cancel)
                    {
                        // Any result other than OK or Cancel leaves the credentials dialog alone
                        // and the form open.
                        objCred.Close();
                    }
                }
                else
                {
                    bool isValid = TaskScheduler();
                    if (isValid)
                    {
                        if (isEditMode)
                        {
                            // When editing a run-now task, the old ScheduleDetails.xml and its
                            // scheduled task are removed before TaskRunner is started.
                            CheckScheduleExists();
                        }
                        // Run the task runner and close the form.
                        Process ps = Process.Start(Application.StartupPath + @"\TaskRunner.exe", txtTaskName.Text.Trim());
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailExport", "taskcreation", ex.Message);
            }
        }

        #region "Editmode file"
        /// <summary>
        /// Editmode file will be deleted and recreated. As new settings is file is created when edit mode is saved.
        /// </summary>
        private void CheckScheduleExists()
        {
            // Resolves the same Task Settings\Mail Export root as
            // bgdLoadFolders_RunWorkerCompleted, but without the task-specific file. The scheduled
            // task is deleted only when ScheduleDetails.xml exists, so a task with no details file
            // is left in place.
            string strFuncName = "CheckScheduleExists";
            try
            {
                string fileNotePath = string.Empty;
                //To read Export to path from xml file in appdata.
                string strAppdataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + "Pelvera" + @"\" + "Pelvera Office 365 Management Suite" + @"\" + "6x" + @"\" + "Config";


                if (!Directory.Exists(strAppdataPath))
                {
                    Directory.CreateDirectory(strAppdataPath);
                }

                string fileName = string.Format(@"{0}\settings.xml", strAppdataPath);
                if (!(File.Exists(fileName)))
                {
                    fileNotePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\" + "Pelvera Office 365 Management Suite" + @"\" + "Task Settings" + @"\" + "Mail Export";
                }

                else
                {
                    XDocument doc = XDocument.Load(fileName);
                    IEnumerable<XElement> AppdataFoldeElements = doc.Descendants("AppdataFolder");
                    foreach (var AppdataFoldElement in AppdataFoldeElements)
                    {
                        try
                        {
                            // With several AppdataFolder elements, the last one with a readable
                            // Location sets the root.
                            fileNotePath = AppdataFoldElement.Element("Location").Value + @"\" + "Task Settings" + @"\" + "Mail Export";
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "AppDataFolderRead", ex1.Message);

                        }
                    }

                }



                // Before saving, delete the previous schedule details and the scheduled task.
                string strTaskpath = fileNotePath + @"\" + txtTaskName.Text.Trim() + @"\ScheduleDetails.xml";

                if (File.Exists(strTaskpath))
                {
                    File.Delete(strTaskpath);

                    try
                    {
                        // If DeleteTask throws, the error is logged, but the details file has
                        // already been deleted by then.
                        ScheduleTaskSettings objTask1 = new ScheduleTaskSettings();
                        objTask1.DeleteTask(txtTaskName.Text.Trim());
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "avAddressCtrl_OnButtonClick", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, strFuncName, ex.Message);
            }
        }
        #endregion

        #region DailyProperties

        private void Rdo_Everyday_CheckedChanged(object sender, EventArgs e)
        {
            // The handler runs on every CheckedChanged, both when the option is checked and when
            // it is cleared, so rdoEveryNDays is disabled either way.
            rdoEveryNDays.Enabled = false;
        }

        private void Rdo_Weekday_CheckedChanged(object sender, EventArgs e)
        {
            // Like the Everyday handler, this runs on every CheckedChanged, so rdoEveryNDays is
            // enabled whether the option is being checked or cleared.
            rdoEveryNDays.Enabled = true;
        }

        #endregion

        #endregion
    }
}
