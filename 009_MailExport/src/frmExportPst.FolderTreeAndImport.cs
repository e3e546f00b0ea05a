/*
 * Loads each selected mailbox's folder tree over Exchange Web Services into a checkable tree view,
 * keeps check states consistent between parent and child nodes, switches the form between its
 * folder-selection and CSV-import modes, and reads a CSV file into lines. lodfolders_fordesktopapp
 * walks selectedMailboxes. For each one it calls CheckImpersonation, which changes the shared
 * _service, then asks the ExchangeMail object for the folder list and builds nodes, handing deeper
 * path segments to SubNodeAdd. Every tree or label change is marshalled with Invoke when called
 * off the UI thread. When the background worker finishes, every node in both trees is checked and
 * the controls disabled during loading are enabled again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Pelvera.Office.Application.Logging;
using Microsoft.Exchange.WebServices.Data;
using ExchangeMailExtractor;

namespace MailExport
{
    public partial class frmExportPst : Form
    {
        #region Fuction

        #region region EXCHANGE

        /// <summary>
        /// Clears the tree down to a single "Mailbox Folders" root. Under it, each loaded mailbox
        /// gets one child named by its display name, and folder nodes sit beneath that child, keyed
        /// by their path segment. Errors for a single folder are logged and the loop goes on; an
        /// error outside the folder loop is logged and ends the whole load.
        /// </summary>
        private void lodfolders_fordesktopapp(ExchangeMail emm)
        {
            try
            {
                // Only the message folder root is requested, so GetAllFolders lists the folders
                // below it for each mailbox.
                List<WellKnownFolderName> lstWKN = new List<WellKnownFolderName>();
                lstWKN.Add(WellKnownFolderName.MsgFolderRoot);
                // Each UI change is written twice: through a synchronous Invoke when running on a
                // worker thread, and directly when already on the UI thread.
                if (tvMailboxFolders.InvokeRequired)
                {
                    tvMailboxFolders.Invoke(new MethodInvoker(delegate()
                    {
                        tvMailboxFolders.Nodes.Clear(); // root
                        tvMailboxFolders.Nodes.Add("Mailbox Folders");
                        tvMailboxFolders.Nodes[0].Nodes.Clear();
                    }));
                }
                else
                {
                    tvMailboxFolders.Nodes.Clear(); // root
                    tvMailboxFolders.Nodes.Add("Mailbox Folders");
                    tvMailboxFolders.Nodes[0].Nodes.Clear();
                }
                if (lblMailFoldersList.InvokeRequired)
                {
                    lblMailFoldersList.Invoke(new MethodInvoker(delegate()
                    {
                        lblMailFoldersList.Text = "Loading mailbox folders...";
                    }));
                }
                else
                {
                    lblMailFoldersList.Text = "Loading mailbox folders...";
                }
                // Each entry's Key is the SMTP address and its Value the display name shown on the
                // mailbox node.
                foreach (var recipient in selectedMailboxes)
                {
                    // The loadingStopped flag is checked before each mailbox and each folder, so setting it
                    // stops loading part way through and keeps the nodes already added.
                    if (loadingStopped)
                        continue;
                    string smtpAddress = recipient.Key; string displayName = recipient.Value;

                    // CheckImpersonation sets the impersonated user and the anchor header on the
                    // shared service as a side effect. When it returns false, the impersonated
                    // user is cleared below, and a mailbox other than the signed-in account's own
                    // is skipped.
                    bool isImpersonation = CheckImpersonation(_service, smtpAddress);
                    // Removing the anchor header before adding it keeps one entry per request,
                    // since a dictionary Add with an existing key throws; any exception here is
                    // swallowed.
                    if (isImpersonation)
                    {
                        _service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
                        try
                        {
                            _service.HttpHeaders.Remove("X-AnchorMailbox");
                            _service.HttpHeaders.Add("X-AnchorMailbox", smtpAddress);
                        }
                        catch { }
                    }
                    else
                    {
                        _service.ImpersonatedUserId = null;
                        // Without impersonation, only the mailbox whose address matches
                        // onlineUsername, compared case-insensitively, is loaded with the plain
                        // credentials.
                        if (!string.Equals(smtpAddress, onlineUsername, StringComparison.OrdinalIgnoreCase))
                            continue;
                    }
                    List<folderCollection> folderCOll;

                    // The same ExchangeMail instance is reused for every mailbox. FolderCollection
                    // is read straight after GetAllFolders, and strError is checked once this
                    // mailbox's folders are added.
                    emm.GetAllFolders(lstWKN, _service);
                    folderCOll = emm.FolderCollection;
                    // These placeholder nodes are replaced inside the Invoke delegates; Invoke
                    // waits for the delegate, so the assigned nodes are ready before the next
                    // statement uses them.
                    TreeNode thismailboxnode = new TreeNode();
                    TreeNode PubFolder = new TreeNode();

                    if (tvMailboxFolders.InvokeRequired)
                    {
                        tvMailboxFolders.Invoke(new MethodInvoker(delegate()
                        {
                            thismailboxnode = tvMailboxFolders.Nodes[0];
                        }));
                    }
                    else
                    {
                        thismailboxnode = tvMailboxFolders.Nodes[0];
                    }
                    // Nodes[0] is always the "Mailbox Folders" root created above, so every
                    // mailbox node becomes a sibling under it.
                    if (tvMailboxFolders.InvokeRequired)
                    {
                        tvMailboxFolders.Invoke(new MethodInvoker(delegate()
                        {
                            PubFolder = thismailboxnode.Nodes.Add(displayName);
                        }));
                    }
                    else
                    {
                        PubFolder = thismailboxnode.Nodes.Add(displayName);
                    }
                    //Add a node for each user

                    int count = 0;
                    foreach (folderCollection folderName in folderCOll)
                    {
                        try
                        {
                            if (!loadingStopped)
                            {
                                count = count + 1;
                                // Example: "\Inbox\Projects\Alpha" splits into ["", "Inbox",
                                // "Projects", "Alpha"]. Index 1 is the top-level folder, and the
                                // deeper segments go to SubNodeAdd. A path with no backslash has
                                // no index 1, so it throws, is logged, and that folder is skipped.
                                string[] folderPath = folderName.FolderPath.Split('\\');

                                TreeNode publicFolderNode = new TreeNode();
                                // Nodes are added with the folder name as their key, so the string
                                // indexer finds an existing top-level node and returns null when
                                // there is none. A second folder under "Inbox" reuses the first
                                // one's node instead of adding a duplicate.
                                if (PubFolder.Nodes[folderPath[1]] == null)
                                {
                                    if (tvMailboxFolders.InvokeRequired)
                                    {
                                        tvMailboxFolders.Invoke(new MethodInvoker(delegate()
                                        {
                                            lblMailFoldersList.Text = string.Format("Loading {0} {1} of {2}", recipient.Key, count, folderCOll.Count);
                                            publicFolderNode = PubFolder.Nodes.Add(folderPath[1], folderPath[1]);
                                            // The tag "folderId|smtpAddress" stores both the
                                            // folder and the mailbox it belongs to on the node.
                                            publicFolderNode.Tag = string.Format("{0}|{1}", folderName.Id, recipient.Key);
                                        }));
                                    }
                                    else
                                    {
                                        lblMailFoldersList.Text = string.Format("Loading {0} {1} of {2}", recipient.Key, count, folderCOll.Count);
                                        publicFolderNode = PubFolder.Nodes.Add(folderPath[1], folderPath[1]);
                                        publicFolderNode.Tag = string.Format("{0}|{1}", folderName.Id, recipient.Key);
                                    }

                                }
                                else
                                {
                                    // When the top-level node already exists, only the progress
                                    // text changes, and that node's tag is left as it was.
                                    if (lblMailFoldersList.InvokeRequired)
                                    {
                                        lblMailFoldersList.Invoke(new MethodInvoker(delegate()
                                        {
                                            lblMailFoldersList.Text = string.Format("Loading {0} {1} of {2}", recipient.Key, count, folderCOll.Count);
                                        }));
                                    }
                                    else
                                    {
                                        lblMailFoldersList.Text = string.Format("Loading {0} {1} of {2}", recipient.Key, count, folderCOll.Count);
                                    }

                                    publicFolderNode = PubFolder.Nodes[folderPath[1]];
                                }

                                // Paths with only a top-level segment stop here; anything deeper
                                // is nested by SubNodeAdd beneath the node just found or added.
                                if (folderPath.Length > 2)
                                {
                                    SubNodeAdd(publicFolderNode, folderPath, folderName, recipient.Key, tvMailboxFolders);
                                }
                            }
                        }
                        catch (Exception ex4)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getmsgfolders_foldercoll", ex4.Message);
                        }
                    }

                    // strError is logged once per mailbox, after all its folders have been
                    // processed.
                    if (emm.strError != string.Empty && emm.strError != null)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getmsgfolders()", emm.strError);
                    }
                }
                // When every mailbox is done the label goes back to its starting text. The
                // completion handler is what hides it.
                if (lblMailFoldersList.InvokeRequired)
                {
                    lblMailFoldersList.Invoke(new MethodInvoker(delegate()
                    {
                        lblMailFoldersList.Text = "Loading mailbox folders...";
                    }));
                }
                else
                {
                    lblMailFoldersList.Text = "Loading mailbox folders...";
                }
            }
            catch (Exception ex3)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "getmsgfolders()", ex3.Message);
            }
        }

        /// <summary>
        /// Walks the path segments from index 2. Each intermediate segment is looked up as an
        /// existing child by key, and only the last segment adds a new node and tags it. Example:
        /// for ["", "Inbox", "Projects", "Alpha"] with publicNode set to the Inbox node, i=2 moves
        /// to "Projects" and i=3 adds "Alpha" under it. When an intermediate segment has no node
        /// yet, the lookup yields null, the next steps throw and are logged, and the folder is not
        /// added.
        /// </summary>
        private void SubNodeAdd(TreeNode publicNode, string[] folderPath, folderCollection folderName, string smtpAddress, TreeView trvEx)
        {
            // The loop variable i is captured by the delegates below; Invoke runs them before the
            // loop moves on, so they see the current segment.
            for (int i = 2; i <= (folderPath.Length - 1); i++)
            {
                try
                {
                    if (i == (folderPath.Length - 1))
                    {
                        if (trvEx.InvokeRequired)
                        {
                            // An empty smtpAddress tags the node with the bare folder Id. Any
                            // other value gives "folderId|smtpAddress", the same form used for
                            // top-level nodes.
                            if (smtpAddress == string.Empty)
                            {
                                trvEx.Invoke(new MethodInvoker(delegate()
                                {
                                    // publicNode is a captured local, so the node added in this
                                    // delegate is the one the next Invoke tags.
                                    publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);

                                }));
                                trvEx.Invoke(new MethodInvoker(delegate()
                                {
                                    publicNode.Tag = folderName.Id;
                                }));
                            }
                            else
                            {
                                trvEx.Invoke(new MethodInvoker(delegate()
                                {
                                    publicNode = publicNode.Nodes.Add(folderPath[i], folderPath[i]);

                                }));
                                trvEx.Invoke(new MethodInvoker(delegate()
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
                        // An intermediate step only moves publicNode down to the existing child;
                        // nothing is created for it.
                        if (trvEx.InvokeRequired)
                        {
                            trvEx.Invoke(new MethodInvoker(delegate()
                            {
                                publicNode = publicNode.Nodes[folderPath[i]];
                            }));
                        }
                        else
                        {
                            publicNode = publicNode.Nodes[folderPath[i]];
                        }
                    }
                }
                catch (Exception eAaa)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "subnodeadd", eAaa.Message);
                }
            }
        }

        /// <summary>
        /// Sets impersonation and the anchor header for the address on the shared service, then
        /// binds a folder as a probe: true if the bind succeeds, false if anything throws. On
        /// failure the service is still impersonating the address, which is why the caller clears
        /// ImpersonatedUserId when false is returned.
        /// </summary>
        private bool CheckImpersonation(ExchangeService service, string emailaddress)
        {
            try
            {
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, emailaddress);
                try
                {
                    service.HttpHeaders.Remove("X-AnchorMailbox");
                    service.HttpHeaders.Add("X-AnchorMailbox", emailaddress);
                }
                catch { }
                // The bound folder is never used; the call only tests whether impersonated access
                // to this mailbox works.
                Folder inbox = Folder.Bind(service, WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "CheckImpersonation", ex.Message);

                // A second entry records the configured user name alongside the exception message
                // so the failed access can be traced to an account.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "CheckImpersonation", string.Format("Application impersonation not assigned for the current user: {0}", MailSuite.Support.Valuestore.UserName));
                return false;
            }
        }

        /// <summary>
        /// Runs on the worker's thread; all the work is delegated to GetFolderByTypes.
        /// </summary>
        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            GetFolderByTypes();
        }

        /// <summary>
        /// Disables the folder tabs and the Next button; EnableControls sets both back to true.
        /// </summary>
        private void DisableControls() // added for progress
        {
            tabFolders.Enabled = false;
            btnNext.Enabled = false;
        }

        /// <summary>
        /// Hides the progress label and bar, enables the controls, then checks every root node of
        /// both trees. A programmatic Checked change raises AfterCheck with action Unknown, which
        /// the handler ignores, so descendants are checked here by calling checkParentNodes
        /// directly. A failure on one root is logged and the next root is still processed.
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lblMailFoldersList.Visible = false;
            prbList.Visible = false;
            EnableControls();
            foreach (TreeNode tn in tvMailboxFolders.Nodes)
            {
                try
                {
                    tn.Checked = true;
                    checkParentNodes(tn, true);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "backgroundWorker2_RunWorkerCompleted_msg", ex.Message);
                }
            }
            foreach (TreeNode tnp in tvPublicFolders.Nodes)
            {
                try
                {
                    tnp.Checked = true;
                    checkParentNodes(tnp, true);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "backgroundWorker2_RunWorkerCompleted_public", ex.Message);
                }
            }
            EnableControls();
        }

        private void EnableControls() // added for progress
        {

            tabFolders.Enabled = true;
            btnNext.Enabled = true;
        }

        #region TreeView Related Functionality

        /// <summary>
        /// Cascades only user-made check changes. Checks set in code, including those made by
        /// checkParentNodes, arrive with action Unknown, so they do not trigger another cascade for
        /// each child.
        /// </summary>
        private void tvExchangeStructure_AfterCheck(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (e.Action != TreeViewAction.Unknown)
                {
                    if (e.Node.Nodes.Count > 0)
                    {
                        /* Calls the function that checks or
                         * unchecks all the child nodes(treenodes)
                         */
                        checkParentNodes(e.Node, e.Node.Checked);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "tvexchangestructure_aftercheck", ex.Message);
            }
        }

        /// <summary>
        /// Sets every descendant of node, depth first, to checkstatus; node itself and its
        /// ancestors are left unchanged.
        /// </summary>
        private void checkParentNodes(TreeNode node, bool checkstatus)
        {
            foreach (TreeNode subNode in node.Nodes)
            {
                try
                {
                    subNode.Checked = checkstatus;
                    if (subNode.Nodes.Count > 0)
                    {
                        this.checkParentNodes(subNode, checkstatus);
                    }
                }
                catch (Exception eCpn)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "checkallchildnodes", eCpn.Message);
                }
            }
        }

        /// <summary>
        /// A checked box fills the other profile combo from adusers through LoadOutlookUsers and
        /// shows it; unchecking refills and shows the Exchange combo instead.
        /// </summary>
        private void chkAll_CheckedChanged(object sender, EventArgs e)
        {
            // Getting all users in domain
            try
            {
                if (chkAllUsers.Checked)
                {
                    LoadOutlookUsers(adusers);
                    cmbOutProfile.Visible = true;
                    cmbExchProfile.Visible = false;
                }
                else
                {
                    LoadAllUsersinCombo();
                }
            }
            catch (Exception ex) 
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "checkallchildnodes", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the Exchange profile combo from adusers, listing each user's email address.
        /// </summary>
        private void LoadAllUsersinCombo()
        {
            try
            {
                cmbExchProfile.Items.Clear();
                cmbOutProfile.Visible = false;
                cmbExchProfile.Visible = true;
                foreach (var usr in adusers)
                {
                    try
                    {
                        // Addresses containing "discoverysearch" in any letter case are left out.
                        // A user whose Email throws here is logged and skipped, and the remaining
                        // users are still added.
                        if (!usr.Email.ToLower().Contains("discoverysearch"))
                        {
                            cmbExchProfile.Items.Add(usr.Email);
                        }
                    }
                    catch (Exception exUsr1)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "LoadAllUsersinCombo", exUsr1.Message);
                    }
                }
                // Selects the first address only when at least one was added, so an empty list
                // leaves no selection.
                if (cmbExchProfile.Items.Count > 0)
                {
                    cmbExchProfile.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "LoadAllUsersinCombo", ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// The folder tabs are shown only in selected-folders mode, with the progress label and bar
        /// visible and the tabs and Next button disabled; any other choice hides the progress
        /// display and enables them.
        /// </summary>
        private void rbAllFolders_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                pnlFolderTabs.Visible = false;
                if (rdoSelectedFolders.Checked)
                {
                    pnlFolderTabs.Visible = true;
                    lblMailFoldersList.Visible = true;
                    prbList.Visible = true;
                    DisableControls();
                }
                else
                {
                    lblMailFoldersList.Visible = false;
                    prbList.Visible = false;
                    EnableControls();
                }
            }
            catch (Exception eBmf)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, "rdbAllFolders_CheckedChanged", eBmf.Message);
            }
        }

        private void btnBrowseImport_Click(object sender, EventArgs e)
        {
            string functionName = "btnBrowseImport_Click";
            try
            {
                // The dialog result is not checked, so the text box receives whatever FileName
                // holds after the dialog closes.
                ofdCsvFile.ShowDialog();
                txtCSVFileToImport.Text = ofdCsvFile.FileName;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, functionName, ex.Message);
            }
        }

        /// <summary>
        /// Switches between importing recipients from a CSV file and editing the recipient list by
        /// hand; each mode enables its own controls and hides or disables the other mode's.
        /// </summary>
        private void rdbImportMailboxes_CheckedChanged(object sender, EventArgs e)
        {
            string functionName = "rdbImportMailboxes_CheckedChanged";
            try
            {
                if (rdoImportCsv.Checked)
                {
                    pnlRecipientButtons.Enabled = false;
                    btnRecAdd.Visible = false;
                    btnRecRemove.Visible = false;
                    lvRecipients.Visible = false;
                    txtCSVFileToImport.Enabled = true;
                    btnBrowseCsv.Enabled = true;
                }
                else
                {
                    pnlRecipientButtons.Enabled = true;
                    btnRecAdd.Visible = true;
                    btnRecRemove.Visible = true;
                    lvRecipients.Visible = true;
                    txtCSVFileToImport.Enabled = false;
                    btnBrowseCsv.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, functionName, ex.Message);
            }
        }

        /// <summary>
        /// Returns the file's lines, or null if reading, writing or deleting throws. When the text
        /// starts with a quote it is first rewritten into unquoted comma-separated values, with
        /// commas inside fields replaced by "^^". The temp file is named from tempPath and the
        /// current time.
        /// </summary>
        private string[] ConvertCSVToDataTable(string fullPath, string tempPath)
        {
            string strLine = null;
            string[] srValue = null;
            string functionName = "ConvertCSVToDataTable";
            string strDateToTim = DateTime.Now.ToString("yyyyMMdd-hhmmss", System.Globalization.CultureInfo.InvariantCulture);
            string strfileName = string.Empty;
           
            try
            {
                using (FileStream objFileStream = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader objReader = new StreamReader(objFileStream))
                    {
                        objReader.DiscardBufferedData();
                        strLine = "";
                        strLine = objReader.ReadToEnd();
                        // Example: "a,b","c" becomes "a,b"|"c", then "a^^b"|"c", then "a^^b,"c",
                        // then "a^^b,c", and finally a^^b,c once the quotes are removed. Text that
                        // does not start with a quote is kept as read.
                        if (strLine.StartsWith("\""))
                        {
                            strLine = strLine.Replace("\",", "\"|");
                            strLine = strLine.Replace(",", "^^");
                            strLine = strLine.Replace("\"|", ",");
                            strLine = strLine.Replace(",\"", ",");
                            strLine = strLine.Replace("\"", "");
                            objReader.DiscardBufferedData();
                            objReader.Close();
                        }
                    }
                    objFileStream.Dispose();
                }

                strfileName = string.Format(@"{0}\{1}_{2}.csv", tempPath, "tempcsv", strDateToTim);
                // Writing the text to a temporary file and reading it back with ReadAllLines
                // splits it into lines; the file is then deleted.
                File.WriteAllText(strfileName, strLine);

                srValue = File.ReadAllLines(strfileName);

                if (File.Exists(strfileName))
                {
                    File.Delete(strfileName);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(Name, functionName, ex.Message);
            }

            return srValue;
        }

        /// <summary>
        /// Empty handler: it draws nothing itself.
        /// </summary>
        private void tvUsers_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {

        }

        /// <summary>
        /// Opens the CSV preview window modally and waits until it is closed.
        /// </summary>
        private void linkLabel5_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            CsvPreview cp = new CsvPreview();
            cp.ShowDialog();
        }

        #endregion



        #endregion



        #region FromCode

        /// <summary>
        /// Disposes the designer components container when disposing is true, then lets the base
        /// Form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
