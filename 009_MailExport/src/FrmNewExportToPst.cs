/*
 * Restores a saved mail-export task into this form for editing, checks the user's folder
 * selection, and fills the mailbox folder tree on a background thread.
 * LoadEditFolderItemConditions works out where the task's XML files live, either under the common
 * documents folder or under a Location read from settings.xml. It then sets the folder-type
 * checkboxes from SelectedFolders.xml and fills four condition grids from ItemConditions.xml.
 * ValidateFolderSelection turns the checkboxes or the checked tree nodes into folderTypesSelected
 * or checkedNodes, with GetSubNodesTag walking deeper tree levels. backgroundWorker1_DoWork calls
 * GetFolderByTypes, which connects through ExchangeMail and builds the tree, marshalling control
 * updates onto the UI thread with Invoke. isCancelled is shared: btnStop sets it, GetFolderByTypes
 * clears it, and the public-folder loop reads it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using System.IO;
using Pelvera.Office.Application.Logging;
using System.Runtime.ExceptionServices;

namespace MailExport
{
    public partial class FrmNewExportToPst : Form
    {
        /// <summary>
        /// Does nothing unless isEditMode is set. The task folder is named by
        /// strMailBoxHashKeyName. A failure while reading one XML entry is logged and skips only
        /// that entry; any other failure ends up in the outer catch, is logged, and is not
        /// rethrown.
        /// </summary>
        private void LoadEditFolderItemConditions()
        {
            try
            {
                if (isEditMode)
                {
                    // The paths start empty. If resolving them throws before they are assigned,
                    // they stay empty and the File.Exists checks further down skip their loads.
                    string outputPath = string.Empty;
                    string fileOperationSettingsPath = string.Empty;
                    string folderDetailsPath = string.Empty;
                    string itemConditionsPath = string.Empty;
                    string selectedFoldersPath = string.Empty;
                    string scheduledetailsPath = string.Empty;

                    try
                    {
                        // Builds the shared config folder under CommonApplicationData and creates
                        // it when absent. Creating the folder does not create settings.xml, so a
                        // fresh install still takes the CommonDocuments branch below.
                        string appDataTaskPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera",
                                           "Pelvera Office 365 Management Suite", "6x", "Config");
                        if (!Directory.Exists(appDataTaskPath))
                        {
                            Directory.CreateDirectory(appDataTaskPath);
                        }
                        string appDataPath = string.Format("{0}\\settings.xml", appDataTaskPath);
                        // Without settings.xml, the task files are looked up under the common
                        // documents folder in a subfolder named by strMailBoxHashKeyName. Otherwise the root
                        // location comes from settings.xml.
                        if (!File.Exists(appDataPath))
                        {
                            // Example: with the key "abc", the task folder ends in ...\Task
                            // Settings\Mail Export\abc. The settings file is abc\abc.xml, and the
                            // other files use fixed names inside that folder, such as
                            // abc\SelectedFolders.xml.
                            outputPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                           "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", strMailBoxHashKeyName);

                            fileOperationSettingsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                           "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", strMailBoxHashKeyName, strMailBoxHashKeyName);

                            scheduledetailsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                           "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", strMailBoxHashKeyName, "ScheduleDetails");

                            folderDetailsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                           "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", strMailBoxHashKeyName, "FolderConditions");

                            itemConditionsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                           "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", strMailBoxHashKeyName, "ItemConditions");

                            selectedFoldersPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                           "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", strMailBoxHashKeyName, "SelectedFolders");
                        }
                        else
                        {
                            // Each AppdataFolder element overwrites every path, so when there are
                            // several elements the last one with a readable Location wins.
                            XDocument loadAppdata = XDocument.Load(appDataPath);
                            IEnumerable<XElement> query = loadAppdata.Descendants("AppdataFolder");

                            foreach (XElement appdataFolderEntry in query)
                            {
                                try
                                {
                                    // Here the base is the Location text exactly as stored, giving
                                    // Location\Task Settings\Mail Export\<key>\... with no further
                                    // folder segment inserted ahead of Task Settings. If the
                                    // Location child is missing, this first access throws, and the
                                    // catch leaves all paths as an earlier entry set them.
                                    outputPath = string.Format("{0}\\{1}\\{2}\\{3}", appdataFolderEntry.Element("Location").Value,
                                           "Task Settings", "Mail Export", strMailBoxHashKeyName);

                                    fileOperationSettingsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", appdataFolderEntry.Element("Location").Value,
                                           "Task Settings", "Mail Export", strMailBoxHashKeyName, strMailBoxHashKeyName);

                                    scheduledetailsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", appdataFolderEntry.Element("Location").Value,
                                           "Task Settings", "Mail Export", strMailBoxHashKeyName, "ScheduleDetails");

                                    folderDetailsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", appdataFolderEntry.Element("Location").Value,
                                           "Task Settings", "Mail Export", strMailBoxHashKeyName, "FolderConditions");

                                    itemConditionsPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", appdataFolderEntry.Element("Location").Value,
                                           "Task Settings", "Mail Export", strMailBoxHashKeyName, "ItemConditions");

                                    selectedFoldersPath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", appdataFolderEntry.Element("Location").Value,
                                           "Task Settings", "Mail Export", strMailBoxHashKeyName, "SelectedFolders");
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "LoadEditFolderItemCOnditions", ex.Message);
                    }

                    // SelectedFolders.xml holds FolderIds elements, each with one FolderId token.
                    // Each known token checks one box, and tokens not listed below are ignored.
                    if (File.Exists(selectedFoldersPath))
                    {
                        XDocument groupsSelectedFolders = XDocument.Load(selectedFoldersPath);
                        IEnumerable<XElement> foldersQuery = groupsSelectedFolders.Descendants("FolderIds");
                        List<ExchangeFolderMapping> oFolderMap = new List<ExchangeFolderMapping>();
                        #region Mark checkboxes

                        // These boxes are cleared first so that only the saved tokens end up
                        // checked. chkRecoverableItems is not in this list; it changes only when a
                        // "dumpster" token is read.
                        chkPublicFolders.Checked = false;
                        chkPublicFoldersRecursive.Checked = false;
                        chkAllMessageFolders.Checked = false;
                        chkInbox.Checked = false;
                        chkDrafts.Checked = false;
                        chkSentItems.Checked = false;
                        chkDeletedItems.Checked = false;
                        chkAllFolderTypes.Checked = false;
                        chkContacts.Checked = false;
                        chkTasks.Checked = false;
                        chkCalendar.Checked = false;
                        chkOnlineArchive.Checked = false;
                        chkOtherFolders.Checked = false;
                        #endregion

                        foreach (XElement folderEntry in foldersQuery)
                        {
                            try
                            {
                                // An entry without a FolderId child throws here; the catch logs it
                                // and the loop moves on. The comparisons are ordinal and
                                // case-sensitive, so tokens must match these lowercase strings
                                // exactly.
                                string folderId = folderEntry.Element("FolderId").Value;
                                if (folderId == "publicfolders")
                                {
                                    chkPublicFolders.Checked = true;
                                }
                                else if (folderId == "publicfoldersrecursive")
                                {
                                    chkPublicFoldersRecursive.Checked = true;
                                }
                                else if (folderId == "messagefoldersrecursive")
                                {
                                    chkAllMessageFolders.Checked = true;
                                }
                                else if (folderId == "inbox")
                                {
                                    chkInbox.Checked = true;
                                }
                                else if (folderId == "drafts")
                                {
                                    chkDrafts.Checked = true;
                                }
                                else if (folderId == "contacts")
                                {
                                    chkContacts.Checked = true;
                                }
                                else if (folderId == "tasks")
                                {
                                    chkTasks.Checked = true;
                                }
                                else if (folderId == "calendar")
                                {
                                    chkCalendar.Checked = true;
                                }
                                else if (folderId == "sentitems")
                                {
                                    chkSentItems.Checked = true;
                                }
                                else if (folderId == "deleteditems")
                                {
                                    chkDeletedItems.Checked = true;
                                }
                                else if (folderId == "dumpster")
                                {
                                    // The "dumpster" token is the one that maps to
                                    // chkRecoverableItems.
                                    chkRecoverableItems.Checked = true;
                                }
                                else if (folderId == "onlinearchive")
                                {
                                    chkOnlineArchive.Checked = true;
                                }
                                else if (folderId == "custom")
                                {
                                    chkOtherFolders.Checked = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "Loadeditfolderitemconditions()", ex.Message);
                            }
                        }
                    }
                    // ItemConditions.xml holds Join elements, each with property, condition, value
                    // and exclude children. A missing child, or an exclude text that bool.Parse
                    // rejects, throws and skips only that Join.
                    if (File.Exists(itemConditionsPath))
                    {
                        XDocument foldercondition_join = XDocument.Load(itemConditionsPath);
                        IEnumerable<XElement> foldercondition_joinQuery = foldercondition_join.Descendants("Join");
                        foreach (XElement _joinConditionQuery in foldercondition_joinQuery)
                        {
                            try
                            {
                                IEnumerable<System.Windows.Forms.DataGridViewRow> drcheckRecbeforeItem;
                                IEnumerable<System.Windows.Forms.DataGridViewRow> drcheckBodyItem;
                                IEnumerable<System.Windows.Forms.DataGridViewRow> drcheckSndritem;
                                IEnumerable<System.Windows.Forms.DataGridViewRow> drcheckCategoriesItem;
                                string propertyName = _joinConditionQuery.Element("property").Value;
                                string conditionName = _joinConditionQuery.Element("condition").Value;
                                string value = _joinConditionQuery.Element("value").Value;
                                bool isExclude = bool.Parse(_joinConditionQuery.Element("exclude").Value);
                                // The key joins the three texts with no separator. For example,
                                // property "subject", condition "contains" and value "report" give
                                // "subjectcontainsreport". The key is stored in each new row's
                                // Tag, and the lookups below compare row Tags against it with ==
                                // before adding a row.
                                string key = string.Format("{0}{1}{2}", propertyName, conditionName, value);
                                // Because of ToLower, "Incremental" in any casing lands in the
                                // else branch. Incremental conditions never become grid rows; they
                                // only set chkCreated or chkLastModified.
                                if (conditionName.ToLower() != "incremental")
                                {
                                    // The property name is lowercased before matching, so saved
                                    // casing does not matter. Any property not listed here falls
                                    // to default and is dropped without a log entry.
                                    switch (propertyName.ToLower())
                                    {
                                        case "received":
                                        case "sent":
                                        case "created":
                                        case "modified":
                                            // Date properties go to the Nemgf grid. The other
                                            // cases route subject and body to dataGridViewX2, sender and
                                            // recipient fields to dataGridViewX3, and the remaining flags
                                            // to dataGridViewX4.
                                            drcheckRecbeforeItem = Nemgf.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Where(x => x.Tag == key);
                                            if (drcheckRecbeforeItem.ToList().Count == 0)
                                            {
                                                // The cells are added in column order: property,
                                                // condition, value, exclude flag, then the image at
                                                // index 1 of folderImages.
                                                int newRowIdx_P1 = Nemgf.Rows.Add(propertyName, conditionName, value, isExclude, folderImages.Images[1]);
                                                Nemgf.Rows[newRowIdx_P1].Tag = key;
                                            }
                                            break;
                                        case "subject":
                                        case "body":
                                            drcheckSndritem = dataGridViewX2.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Where(x => x.Tag == key);
                                            if (drcheckSndritem.ToList().Count == 0)
                                            {
                                                int newRowIdx_P2 = dataGridViewX2.Rows.Add(propertyName, conditionName, value, isExclude, folderImages.Images[1]);
                                                dataGridViewX2.Rows[newRowIdx_P2].Tag = key;
                                            }
                                            break;
                                        case "from":
                                        case "to":
                                        case "cc":
                                            drcheckBodyItem = dataGridViewX3.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Where(x => x.Tag == key);
                                            if (drcheckBodyItem.ToList().Count == 0)
                                            {
                                                int newRowIdx_P3 = dataGridViewX3.Rows.Add(propertyName, conditionName, value, isExclude, folderImages.Images[1]);
                                                dataGridViewX3.Rows[newRowIdx_P3].Tag = key;
                                            }
                                            break;
                                        case "categories":
                                        case "read or unread":
                                        case "hasattachments":
                                        case "importance":
                                        case "size":
                                            drcheckCategoriesItem = dataGridViewX4.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Where(x => x.Tag == key);
                                            if (drcheckCategoriesItem.ToList().Count == 0)
                                            {
                                                int newRowIdx_P4 = dataGridViewX4.Rows.Add(propertyName, conditionName, value, isExclude, folderImages.Images[1]);
                                                dataGridViewX4.Rows[newRowIdx_P4].Tag = key;
                                            }
                                            break;
                                        default: break;
                                    }
                                }
                                else
                                {
                                    // Both incremental boxes are cleared on every incremental
                                    // Join, so only the last such Join decides the result. For
                                    // example, a "created" Join followed by a "modified" one
                                    // leaves only chkLastModified checked, and a property other
                                    // than these two leaves both unchecked.
                                    chkCreated.Checked = false;
                                    chkLastModified.Checked = false;
                                    switch (propertyName.ToLower())
                                    {
                                        case "created":
                                            chkCreated.Checked = true;
                                            break;
                                        case "modified":
                                            chkLastModified.Checked = true;
                                            break;
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeCOnnector", "LoadEditFolderItemCOnditions_itemconditionspath()", ex.Message);
                            }
                        }
                    }
                }

            }
            catch (Exception exx)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeCOnnector", "LoadEditFolderItemCOnditions_itemconditionspath()", exx.Message);
            }
        }

        #region Custom Operations

        /// <summary>
        /// Returns false after showing a warning when nothing is selected in the active mode. If
        /// neither radio button is checked, it returns true and builds neither list.
        /// </summary>
        private bool ValidateFolderSelection()
        {
            bool returnVal = true;
            if (rdofoldertypes.Checked)
            {
                int folderCount = 0;
                // folderTypesSelected is rebuilt on every call from the checked boxes' Tag
                // strings. The order follows this if chain, not the order of clicks. Every box
                // that can be checked needs a non-null Tag, because ToString is called on it with
                // no catch here.
                folderTypesSelected = new List<string>();
                if (chkPublicFolders.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkPublicFolders.Tag.ToString());
                }
                if (chkPublicFoldersRecursive.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkPublicFoldersRecursive.Tag.ToString());
                }
                if (chkRecoverableItems.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkRecoverableItems.Tag.ToString());
                }
                if (chkAllMessageFolders.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkAllMessageFolders.Tag.ToString());
                }
                if (chkInbox.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkInbox.Tag.ToString());
                }
                if (chkContacts.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkContacts.Tag.ToString());
                }
                if (chkTasks.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkTasks.Tag.ToString());
                }
                if (chkCalendar.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkCalendar.Tag.ToString());
                }
                if (chkDrafts.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkDrafts.Tag.ToString());
                }
                if (chkSentItems.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkSentItems.Tag.ToString());
                }
                if (chkDeletedItems.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkDeletedItems.Tag.ToString());
                }
                if (chkOtherFolders.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkOtherFolders.Tag.ToString());
                }
                if (chkOnlineArchive.Checked)
                {
                    folderCount = folderCount + 1;
                    folderTypesSelected.Add(chkOnlineArchive.Tag.ToString());
                }
                // The warning is shown but the method does not return early, so chkAllFolderTypes
                // below is still updated, cleared for a count of zero.
                if (folderCount == 0)
                {
                    MessageBox.Show("Select atleast one folder type to proceed", "Folder Type", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    returnVal = false;
                }

                // chkAllFolderTypes is checked only when exactly ten folder types were counted, and is cleared
                // for any other count.
                if (folderCount == 10)
                {
                    chkAllFolderTypes.Checked = true;
                }
                else
                {
                    chkAllFolderTypes.Checked = false;
                }
            }
            else if (rdoavfolders.Checked)
            {
                // checkedNodes is rebuilt from the tree on every call. Root nodes are never added
                // themselves; only their descendants are. A failure on one first-level node is
                // logged and the loop continues with the next node.
                checkedNodes = new List<string>();
                foreach (TreeNode rootnode in tvExchangeStructure.Nodes)
                {
                    try
                    {
                        foreach (TreeNode _folderNode in rootnode.Nodes)
                        {
                            try
                            {
                                // The null-Tag guard applies only at this first level;
                                // GetSubNodesTag has no such check.
                                if (_folderNode.Checked && _folderNode.Tag != null)
                                {
                                    checkedNodes.Add(_folderNode.Tag.ToString());
                                }
                                if (_folderNode.Nodes.Count > 0)
                                {
                                    // The walk goes into children whether or not the parent is
                                    // checked, so a checked folder under an unchecked one is still
                                    // collected.
                                    GetSubNodesTag(_folderNode, ref checkedNodes);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "fldsvalidation_listItem.Nodes", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "fldsvalidation_tvExchangeStructure.Nodes", ex.Message);
                    }
                }
                if (checkedNodes.Count == 0)
                {
                    returnVal = false;
                    MessageBox.Show("Select atleast one folder to continue", "Available Folders", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Walks the tree depth-first, adding a node's Tag before its children's, and every level
        /// appends to the same list. For example, checked A with checked child B gives [A, B]. If a
        /// checked node has a null Tag, ToString throws and the error is logged, and that node's
        /// children are then skipped because the recursive call comes after the add.
        /// </summary>
        private void GetSubNodesTag(TreeNode parentNode, ref List<string> NodesTag)
        {
            foreach (TreeNode treeNode in parentNode.Nodes)
            {
                try
                {
                    if (treeNode.Checked)
                    {
                        NodesTag.Add(treeNode.Tag.ToString());
                    }
                    if (treeNode.Nodes.Count > 0)
                    {
                        GetSubNodesTag(treeNode, ref NodesTag);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("Exchangeconnector", "GetSubNodesTag", ex.Message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Keeps the folderTabs tab in step with the chosen radio button: index 0 for folder types.
        /// </summary>
        private void rbSelectfromEXCH_Click(object sender, EventArgs e)
        {
            if (rdofoldertypes.Checked)
            {
                folderTabs.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Mirrors rbSelectfromEXCH_Click: the available-folders mode shows tab index 1.
        /// </summary>
        private void rbAvailableFoldersf_Click(object sender, EventArgs e)
        {
            if (rdoavfolders.Checked)
            {
                folderTabs.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Only sets isCancelled, which only the public-folder loop reads. A second click while the
        /// flag is already set shows a wait message. GetFolderByTypes resets the flag when it
        /// starts, so a click before loading begins is overwritten.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            if (isCancelled == true)
            {
                MessageBox.Show("Cancellation is in progress. Please wait...", "Load Mailboxes", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            isCancelled = true;
        }

        /// <summary>
        /// Runs on the worker thread and does nothing if cancellation is already pending on
        /// folderLoader. Exceptions are logged here and not passed to the worker's completion
        /// result.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (!folderLoader.CancellationPending)
                {
                    // Off the UI thread, the panel change is marshalled through
                    // tvExchangeStructure.Invoke, which runs the delegate on the thread that owns
                    // that control.
                    if (pnlLoading.InvokeRequired)
                    {
                        tvExchangeStructure.Invoke((MethodInvoker)delegate
                        {
                            pnlLoading.Visible = true;
                        });
                    }
                    else
                    {
                        pnlLoading.Visible = true;
                    }
                    GetFolderByTypes();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "backgroundWorker1_DoWork", ex.Message);
            }

        }

        /// <summary>
        /// Connects to Exchange Online and fills tvExchangeStructure, then expands its first node.
        /// Any failure, including a tree with no root node, is logged and leaves the tree as it was
        /// at that point.
        /// </summary>
        private void GetFolderByTypes()
        {
            try
            {
                // Clears any stop request from an earlier load so it cannot cut this run short.
                isCancelled = false;
                // The callback is set on ServicePointManager, so it applies to every HTTPS
                // connection made through that stack in the process, not only this one.
                ServicePointManager.ServerCertificateValidationCallback = myRemoteCertificateValidationCallback;
                string exchVersion = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                string domain = string.Empty;
                // The credentials come from onlineUsername and onlinePassword. exchVersion and
                // domain stay empty and are passed on as empty strings.
                username = onlineUsername;
                password = onlinePassword;

                ExchangeMail _isolatedPstMail = new ExchangeMail();
                ServicePointManager.ServerCertificateValidationCallback = myRemoteCertificateValidationCallback;

                // The service is given WebCredentials, the proxy from setProxy, tracing on and SCP
                // lookup off. Its Url is set to the fixed Exchange Online EWS endpoint, so no
                // Autodiscover lookup is made here.
                OnlineService.Credentials = new WebCredentials(username, password);
                OnlineService.WebProxy = setProxy();
                OnlineService.TraceEnabled = true;
                OnlineService.EnableScpLookup = false;
                OnlineService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                _isolatedPstMail.Exchangeversion = exchVersion;
                _isolatedPstMail.Username = username;
                _isolatedPstMail.Domainname = domain;
                _isolatedPstMail.password = password;
                _isolatedPstMail.Servername = string.Empty;
                // ExchangeMail receives the same username and password as the service, then
                // Connect is handed the configured OnlineService.
                _isolatedPstMail.GetInput();

                _isolatedPstMail.Connect(OnlineService);

                if (lblLoading.InvokeRequired)
                {
                    lblLoading.Invoke((MethodInvoker)delegate
                    {
                        lblLoading.Text = "Loading folders...";
                    });
                }
                else
                {
                    lblLoading.Text = "Loading folders...";
                }

                // Only the exact lowercase value "publicfolders" builds the public-folder tree.
                // Every other value of exchgConnType goes to SearchFolderRecursive.
                if (exchgConnType == "publicfolders")
                {
                    GetPublicFoldersStructure(_isolatedPstMail);
                }
                else
                {
                    SearchFolderRecursive(_isolatedPstMail);
                }

                // Requires the tree to have at least one root node; without one, Nodes[0] throws
                // and the error is logged by the catch below.
                if (tvExchangeStructure.InvokeRequired)
                {
                    tvExchangeStructure.Invoke((MethodInvoker)delegate
                    {
                        tvExchangeStructure.Nodes[0].Expand();
                    });
                }
                else
                {
                    tvExchangeStructure.Nodes[0].Expand();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "getfolderbytypes()", ex.Message);
            }

        }
        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None. A name mismatch, a chain
        /// error or a missing certificate each make it return false, and the connection is refused.
        /// </summary>
        private static bool myRemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            bool isOk = sslPolicyErrors == SslPolicyErrors.None;
            return isOk;
        }
        /// <summary>
        /// Reads the system default proxy. When it has an address, the proxy is given the current
        /// user's default network credentials, and WebRequest.DefaultWebProxy is replaced with a
        /// new proxy built from the same settings. The original object is returned either way, so
        /// when there is no address it comes back with no credentials set here.
        /// </summary>
        private static WebProxy setProxy()
        {
            var myProxy = WebProxy.GetDefaultProxy();
            try
            {
                if (myProxy.Address != null)
                {
                    myProxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                    WebRequest.DefaultWebProxy = new WebProxy(myProxy.Address, myProxy.BypassProxyOnLocal,
                                                              myProxy.BypassList, myProxy.Credentials);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeCOnnector", "setProxy()", ex.Message);
            }
            return myProxy;
        }
        /// <summary>
        /// Fetches every folder under PublicFoldersRoot into _exchangeMail.FolderCollection, clears
        /// the children of the tree's first node, and rebuilds them from each folder's path.
        /// Failures for single folders are logged and skipped; the label reset and the strError
        /// check at the end still run.
        /// </summary>
        private void GetPublicFoldersStructure(ExchangeMail _exchangeMail)
        {
            try
            {
                List<WellKnownFolderName> folderNameList = new List<WellKnownFolderName>();
                folderNameList.Add(WellKnownFolderName.PublicFoldersRoot);

                _exchangeMail.GetAllFolders(folderNameList, OnlineService);

                List<folderCollection> folderCOll = _exchangeMail.FolderCollection;

                if (tvExchangeStructure.InvokeRequired)
                {
                    tvExchangeStructure.Invoke((MethodInvoker)delegate
                    {
                        tvExchangeStructure.Nodes[0].Nodes.Clear();
                    });
                }
                else
                {
                    tvExchangeStructure.Nodes[0].Nodes.Clear();
                }

                TreeNode parentNode = new TreeNode();
                if (tvExchangeStructure.InvokeRequired)
                {
                    tvExchangeStructure.Invoke((MethodInvoker)delegate
                    {
                        parentNode = tvExchangeStructure.Nodes[0];
                    });
                }
                else
                {
                    parentNode = tvExchangeStructure.Nodes[0];
                }
                // Control.Invoke is synchronous, so topNode already holds the root node when the
                // loop starts, even when this runs on the worker thread.
                TreeNode topNode = new TreeNode();
                if (tvExchangeStructure.InvokeRequired)
                {
                    tvExchangeStructure.Invoke((MethodInvoker)delegate
                    {
                        topNode = tvExchangeStructure.Nodes[0];
                    });
                }
                else
                {
                    topNode = tvExchangeStructure.Nodes[0];
                }
                int currentCOunt = 0;
                // currentCOunt drives the "n of total" progress label and rises only for folders
                // processed before cancellation.
                foreach (folderCollection folderName in folderCOll)
                {
                    try
                    {
                        // Once isCancelled is set, the loop keeps iterating but skips every
                        // remaining folder, leaving the tree partly built.
                        if (!isCancelled)
                        {
                            currentCOunt = currentCOunt + 1;
                            // Index 0 is skipped, so paths are expected to start with a backslash.
                            // For example, "\Sales\EMEA" splits into "", "Sales" and "EMEA":
                            // "Sales" becomes the top-level node key, and because the length is 3,
                            // AddSubNode handles "EMEA". A path with no backslash has length 1, so
                            // [1] throws and that folder is logged and skipped.
                            string[] folderPath = folderName.FolderPath.Split('\\');
                            TreeNode folderNode = new TreeNode();
                            // The top-level segment is used as both node key and text, so folders
                            // that share it reuse one node. That node's Tag gets a folder Id only
                            // when the node is first created; later folders with the same top
                            // segment do not change it.
                            if (topNode.Nodes[folderPath[1]] == null)
                            {
                                if (tvExchangeStructure.InvokeRequired)
                                {
                                    lblLoading.Invoke((MethodInvoker)delegate
                                    {
                                        lblLoading.Text = string.Format("Loading Public Folders {0} of {1}", currentCOunt, folderCOll.Count);
                                    });
                                    tvExchangeStructure.Invoke((MethodInvoker)delegate
                                    {
                                        folderNode = topNode.Nodes.Add(folderPath[1], folderPath[1]);
                                        folderNode.Tag = folderName.Id;
                                    });
                                }
                                else
                                {
                                    lblLoading.Text = string.Format("Loading Public Folders {0} of {1}", currentCOunt, folderCOll.Count);
                                    folderNode = topNode.Nodes.Add(folderPath[1], folderPath[1]);
                                    folderNode.Tag = folderName.Id;
                                }
                            }
                            else
                            {
                                if (lblLoading.InvokeRequired)
                                {
                                    lblLoading.Invoke((MethodInvoker)delegate
                                    {
                                        lblLoading.Text = string.Format("Loading Public Folders {0} of {1}", currentCOunt, folderCOll.Count);
                                    });
                                }
                                else
                                {
                                    lblLoading.Text = string.Format("Loading Public Folders {0} of {1}", currentCOunt, folderCOll.Count);
                                }
                                folderNode = topNode.Nodes[folderPath[1]];
                            }

                            // Only deeper segments go to AddSubNode with the matched top-level
                            // node as the parent. A two-segment path is fully covered by the
                            // top-level node alone.
                            if (folderPath.Length > 2)
                            {
                                AddSubNode(folderNode, folderPath, folderName, "");
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "getpublicfolders_foldercoll", ex.Message);
                    }
                }
                // Resets the label to the general loading text once the public-folder pass ends,
                // whether it finished or was cancelled.
                if (lblLoading.InvokeRequired)
                {
                    lblLoading.Invoke((MethodInvoker)delegate
                    {
                        lblLoading.Text = "Loading folders...";
                    });
                }
                else
                {
                    lblLoading.Text = "Loading folders...";
                }
                // An error text collected by ExchangeMail is only logged after the tree is built;
                // it does not stop the build or reach the user.
                if (_exchangeMail.strError != string.Empty && _exchangeMail.strError != null)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "getpublicfolders()", _exchangeMail.strError);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "getpublicfolders", ex.Message);
            }

        }
    }
}
