/*
 * Restores a saved export task into the form, builds the tree of SharePoint sites, libraries,
 * folders and files that the user checks for export, and handles the schedule controls before
 * writing the schedule settings. Saved recipients and document selections are read from per-task
 * XML files. Their base folder comes from settings.xml when that file exists. Document entries
 * land in documentDetails, which edit-mode checking compares against node tags. Expanding a
 * placeholder node loads content over the shared context field, and pool threads add library and
 * folder nodes through Invoke. Authentication helpers keep their cookies in static fields.
 */
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
using PelveraTaskScheduler;
using SPOnlineReporter;

namespace MailExport
{
    public partial class FrmOneDriveExport : System.Windows.Forms.Form
    {
        /// <summary>
        /// Reads the saved recipients file for the task folder named by taskEditted and checks the matching
        /// rows in lvw_users. Every failure is logged and never raised.
        /// </summary>
        private void LoadTaskRecipients()
        {
            try
            {
                string ScheduledRecipients = String.Empty;

                // The Config folder under the common application data path is created if it is
                // missing, so the settings.xml check below always runs against an existing folder.
                string Appdatafolder = String.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(Appdatafolder))
                {
                    Directory.CreateDirectory(Appdatafolder);
                }
                string SettingsPath = String.Format("{0}\\settings.xml", Appdatafolder);
                // Without settings.xml the file sits under the common documents folder; for a task
                // named T the path ends in "Task Settings\Mail Export\T\Recipients.xml".
                if (!System.IO.File.Exists(SettingsPath))
                {
                    ScheduledRecipients = String.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", taskEditted, "Recipients", ".xml");
                }
                else
                {
                    // settings.xml is parsed outside any inner try, so a malformed file ends the
                    // method through the outer catch before any recipient is read.
                    System.Xml.Linq.XDocument appdataFolderLoadDoc = System.Xml.Linq.XDocument.Load(SettingsPath);
                    IEnumerable<System.Xml.Linq.XElement> appdataFolderLoadDes = appdataFolderLoadDoc.Descendants("AppdataFolder");
                    // Each AppdataFolder element rewrites the path, so the last element with a
                    // Location wins. An element without Location throws inside the inner try, is
                    // logged, and leaves the path from earlier elements.
                    foreach (System.Xml.Linq.XElement appdataFolderLoadEle in appdataFolderLoadDes)
                    {
                        try
                        {
                            // For example, Location "D:\Data" gives "D:\Data\Task Settings\Mail
                            // Export\<taskEditted>\Recipients.xml".
                            ScheduledRecipients = String.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", appdataFolderLoadEle.Element("Location").Value, "Task Settings", "Mail Export", taskEditted, "Recipients");
                        }
                        catch (Exception exApdat)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", exApdat.Message);

                        }
                    }
                }

                // Rows are collected first and matched against the list view only afterwards, so a
                // recipients file that fails to load leaves this list empty and no row in
                // lvw_users changes.
                List<RecipientDetails> recipientDetails = new List<RecipientDetails>();
                try
                {
                    System.Xml.Linq.XDocument SessionLoadDoc = System.Xml.Linq.XDocument.Load(ScheduledRecipients);
                    IEnumerable<System.Xml.Linq.XElement> schedulerSessionLoadDes = SessionLoadDoc.Descendants("User");

                    // Each User element needs both smtpAddress and displayName children; a missing
                    // one throws on .Value, is logged, and only that user is skipped.
                    foreach (System.Xml.Linq.XElement ScheduledElement in schedulerSessionLoadDes)
                    {
                        try
                        {
                            RecipientDetails details = new RecipientDetails();

                            details.smtpAddress = (string)ScheduledElement.Element("smtpAddress").Value;
                            details.displayName = (string)ScheduledElement.Element("displayName").Value;
                            recipientDetails.Add(details);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "Edittaskloadproperties_loadrecipients_mappedColumns", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "Edittaskloadproperties_loadrecipients", ex.Message);
                }


                if (recipientDetails.Count > 0)
                {
                    foreach (RecipientDetails recDetail in recipientDetails)
                    {
                        try
                        {
                            // The key is the display name and address joined with nothing between
                            // them, so display name "D" and address "S" give "DS". When an item
                            // with that key exists, nothing is changed for this recipient.
                            string SubItemname = String.Format("{0}{1}", recDetail.displayName, recDetail.smtpAddress);
                            if (!lvw_users.Items.ContainsKey(SubItemname))
                            {
                                // Otherwise the first item whose first column equals the display
                                // name and whose second column equals the address is checked. The
                                // comparisons are exact and case-sensitive, and items with no
                                // match keep their state.
                                var iteml = lvw_users.Items.Cast<ListViewItem>().Where(i => i.SubItems[0].Text == recDetail.displayName
                                 && i.SubItems[1].Text == recDetail.smtpAddress);
                                if (iteml.ToList().Count > 0)
                                {
                                    iteml.ToList()[0].Checked = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "Edittaskloadproperties_loadrecipientslstView", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "checkrecipients", ex.Message);
            }
        }

        /// <summary>
        /// Appends the DocumentName value of each DocumentIds element in the task's
        /// SelectedDocuments.xml to documentDetails, finding the base folder the same way as
        /// LoadTaskRecipients. Nothing is cleared first. AddTreeViewNodes compares these values
        /// with whole node Tag strings, so a stored name must equal a tag exactly, separators and
        /// spaces included.
        /// </summary>
        private void Edittaskloadproperties_GetSelectedDocuments()
        {
            try
            {

                string SelectedSharepointfolders = String.Empty;
                string Appdatafolder = String.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(Appdatafolder))
                {
                    Directory.CreateDirectory(Appdatafolder);
                }
                string SettingsPath = String.Format("{0}\\settings.xml", Appdatafolder);
                if (!System.IO.File.Exists(SettingsPath))
                {
                    SelectedSharepointfolders = String.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", taskEditted, "SelectedDocuments", ".xml");
                }
                else
                {
                    System.Xml.Linq.XDocument appdataFolderLoadDoc = System.Xml.Linq.XDocument.Load(SettingsPath);
                    IEnumerable<System.Xml.Linq.XElement> appdataFolderLoadDes = appdataFolderLoadDoc.Descendants("AppdataFolder");

                    foreach (System.Xml.Linq.XElement appdataFolderLoadEle in appdataFolderLoadDes)
                    {
                        try
                        {
                            // Same rule as for recipients: the last AppdataFolder that has a
                            // Location decides the path.
                            SelectedSharepointfolders = String.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml", appdataFolderLoadEle.Element("Location").Value, "Task Settings", "Mail Export", taskEditted, "SelectedDocuments");
                        }
                        catch (Exception exApdat)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "AppDataFolderRead", exApdat.Message);
                        }
                    }
                }


                try
                {
                    System.Xml.Linq.XDocument SessionLoadDoc = System.Xml.Linq.XDocument.Load(SelectedSharepointfolders);
                    IEnumerable<System.Xml.Linq.XElement> schedulerSessionLoadDes = SessionLoadDoc.Descendants("DocumentIds");

                    foreach (System.Xml.Linq.XElement ScheduledElement in schedulerSessionLoadDes)
                    {
                        try
                        {
                            // An element without a DocumentName child throws, is logged, and only
                            // that entry is skipped.
                            documentDetails.Add((string)ScheduledElement.Element("DocumentName").Value);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "Edittaskloadproperties_GetSelectedDocuments", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "Edittaskloadproperties_GetSelectedDocuments", ex.Message);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "Edittaskloadproperties_GetSelectedDocuments", ex.Message);
            }
        }

        /// <summary>
        /// Sets tree check states from documentDetails. Root nodes of trvw_clientUsers are left
        /// alone. Their direct children are checked when their tag is in documentDetails and
        /// unchecked otherwise, and deeper levels go to GetSubEditNodesTag. With an empty
        /// documentDetails nothing changes, so nodes keep the states they were created with.
        /// </summary>
        private void AddTreeViewNodes()
        {
            try
            {
                if (documentDetails.Count > 0)
                {
                    foreach (TreeNode Mainnodes in trvw_clientUsers.Nodes)
                    {
                        try
                        {
                            foreach (TreeNode subNodes in Mainnodes.Nodes)
                            {
                                try
                                {
                                    // A node without a tag keeps its state, but its children are
                                    // still visited below.
                                    if (subNodes.Tag != null)
                                    {
                                        if (documentDetails.Contains(subNodes.Tag.ToString()))
                                        {
                                            subNodes.Checked = true;
                                        }
                                        else
                                        {
                                            subNodes.Checked = false;
                                        }
                                    }

                                    if (subNodes.Nodes.Count > 0)
                                    {
                                        // checkedNodes is passed by reference, and
                                        // GetSubEditNodesTag only hands it on to its own recursive
                                        // calls.
                                        GetSubEditNodesTag(subNodes, ref checkedNodes);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "backgroundWorker1_Completed_tvExchangeStructure.Nodes", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "backgroundWorker1_Completed_tvExchangeStructure.Nodes", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "checkrecipients", ex.Message);
            }
        }

        /// <summary>
        /// Walks every descendant of rootNode depth first, and only in edit mode. A tagged node
        /// whose tag is in documentDetails is checked, and one whose tag is absent is unchecked
        /// together with its direct parent. An exception on one node is logged, and the loop moves
        /// to the next sibling.
        /// </summary>
        private void GetSubEditNodesTag(TreeNode rootNode, ref List<string> nodesList)
        {
            if (isEditMode)
            {
                foreach (TreeNode tNode in rootNode.Nodes)
                {
                    try
                    {
                        if (tNode.Tag != null)
                        {
                            if (documentDetails.Contains(tNode.Tag.ToString()))
                            {
                                tNode.Checked = true;
                            }
                            else
                            {
                                tNode.Checked = false;
                                // The parent was set before its children are visited, and no later
                                // sibling checks it again, so a single unselected tagged child
                                // leaves the parent unchecked.
                                tNode.Parent.Checked = false;
                            }
                        }

                        if (tNode.Nodes.Count > 0)
                        {
                            GetSubEditNodesTag(tNode, ref nodesList);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "GetSubEditNodesTag", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a node's children on expansion. Loading happens only when the first child is the
        /// "emptynode" placeholder and the tag's fourth field contains admin.sharepoint.com. When
        /// the placeholder is present but the tag is null or not an admin url, the placeholder is
        /// removed and the node stays empty. Subsites are read synchronously here, while libraries
        /// load in tasks that are started and not awaited.
        /// </summary>
        private async void tvExchangeStructure_AfterExpand(object sender, TreeViewEventArgs e)
        {
            try
            {
                string selectednode = e.Node.Text.Trim();
                // The same UI changes are made through Invoke or directly depending on the calling
                // thread; the end of the handler and its catch block follow the same pattern.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        pnl_wait.Visible = true;
                        btn_next.Enabled = false;
                        btn_back.Enabled = false;
                        progress_export.Style = ProgressBarStyle.Marquee;
                        lbl_waitText.Text = string.Format("Loading : '{0}' content...", selectednode);
                    }));
                }
                else
                {
                    pnl_wait.Visible = true;
                    btn_next.Enabled = false;
                    btn_back.Enabled = false;
                    progress_export.Style = ProgressBarStyle.Marquee;
                    lbl_waitText.Text = string.Format("Loading : '{0}' content...", selectednode);
                }
                // blnCancel is reset here, so a cancel from an earlier load does not stop this
                // one; gettreeview reads it before adding each folder or file node.
                this.blnCancel = false;

                // Only an expansion that still finds the placeholder loads anything. Once real
                // children replace it, later expansions go straight to the edit-mode and cleanup
                // steps.
                if (e.Node.Nodes[0].Text == "emptynode")
                {
                    if (e.Node.Tag != null)
                    {
                        // Tag fields are separated by " | ", so each field is trimmed after the
                        // split. The fourth field is also lower-cased, so the admin check passes
                        // whatever the case of admin.sharepoint.com in the tag.
                        string[] lsttagdetails = (e.Node.Tag.ToString()).Split('|');
                        string AdminUrl = lsttagdetails[3].Trim().ToLower();
                        // In the selected-users case the site url comes from the cmb_specificOD
                        // text, not from the node tag.
                        string enteredUrl = cmb_specificOD.Text.Trim();
                        if (AdminUrl.Contains(@"admin.sharepoint.com"))
                        {
                            if (this.blnCancel == false)
                            {
                                // With radSelectedUsers checked, the context is built for the
                                // entered url; otherwise GetUserContext supplies it. Either way
                                // the result replaces the shared context field.
                                if (radSelectedUsers.Checked == true)
                                {
                                    // The context is awaited, so the lines that follow read the
                                    // one made for this node.
                                    context = await GetContext(enteredUrl);
                                }
                                else
                                {
                                    context = await GetUserContext();
                                }
                                try
                                {
                                    // The placeholder is removed before any real children are
                                    // added below.
                                    e.Node.Nodes.Clear();

                                    // The subsites, with the titles and urls their nodes take, are
                                    // read before the task below starts on the same context.
                                    context.Load(context.Web.Webs, webs => webs.Include(web => web.Title, web => web.Url));
                                    // ExecuteQuery blocks this handler's thread until the subsite
                                    // titles and urls have arrived.
                                    context.ExecuteQuery();

                                    // The filter is only a query over the web's lists; it is
                                    // handed to ReseponseCall without being loaded here.
                                    var TmpListCollection = context.Web.Lists.Where(list => list.Hidden == false);

                                    // This task is also not awaited, and its callback is empty.
                                    // Library nodes are added to e.Node from that task, on the
                                    // tree's thread, while this handler goes on to add subsite
                                    // nodes to the same collection.
                                    Task.Run(async () => await ReseponseCall(TmpListCollection, e.Node, e.Node.Text.Trim(), delegate (List<MailAttachmentDetail> alist)
                                    { }));

                                    if (blnCancel == false)
                                    {
                                        if (context.Web.Webs.Count > 0)
                                        {

                                            // Each subsite node starts checked with image 0. Its
                                            // tag holds the parent text, the subsite title and the
                                            // subsite url twice, and field 2, the url, becomes the
                                            // name tag passed to ProcessLibraries.
                                            foreach (Web web in context.Web.Webs)
                                            {
                                                try
                                                {
                                                    string strURL = web.Url;

                                                    TreeNode treelistnode = e.Node.Nodes.Add((web.Title));

                                                    treelistnode.ImageIndex = 0;
                                                    treelistnode.SelectedImageIndex = 0;
                                                    treelistnode.Checked = true;

                                                    string Librarynametag = string.Format("{0} | {1} | {2} | {3}", e.Node.Text, (web.Title), strURL, web.Url);

                                                    treelistnode.Tag = (Librarynametag);
                                                    string[] lstSubSiteTag = treelistnode.Tag.ToString().Split('|');


                                                    // GetSubSiteContext replaces the shared context
                                                    // field once per subsite, and ProcessLibraries hands
                                                    // that field to gettreeview for every library it
                                                    // adds.
                                                    context = GetSubSiteContext(web);

                                                    var SubSiteListColl = web.Lists.Where(list => list.Hidden == false);

                                                    // Each subsite gets its own pool-thread task,
                                                    // started without waiting, so several subsites may
                                                    // load their libraries at the same time as each
                                                    // other and as this loop.
                                                    Task.Run(async () => await ProcessLibraries(SubSiteListColl, treelistnode, lstSubSiteTag[2].Trim()));

                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "tvwSpecificdocuments_AfterExpand - for_each", ex.Message);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "tvwSpecificdocuments_AfterExpand - after", ex.Message);
                                }

                            }
                        }
                        else
                        {
                            e.Node.Nodes.Clear();
                        }
                    }
                    else
                    {
                        e.Node.Nodes.Clear();
                    }
                }

                // In edit mode the saved selection is applied to the nodes that the tree holds
                // when this line runs.
                if (isEditMode == true)
                {
                    AddTreeViewNodes();
                }

                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        btn_next.Enabled = true;
                        btn_back.Enabled = true;
                        pnl_wait.Visible = false;
                    }));
                }
                else
                {
                    btn_next.Enabled = true;
                    btn_back.Enabled = true;
                    pnl_wait.Visible = false;
                }
            }
            catch (Exception ex)
            {
                // On any failure the controls are restored as on success, so the form is not left
                // with the wait panel shown and the buttons disabled.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "tvwSpecificdocuments_AfterExpand", ex.Message);
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(delegate ()
                    {
                        btn_next.Enabled = true;
                        btn_back.Enabled = true;
                        pnl_wait.Visible = false;
                    }));
                }
                else
                {
                    btn_next.Enabled = true;
                    btn_back.Enabled = true;
                    pnl_wait.Visible = false;
                }

            }

        }

        /// <summary>
        /// The method contains no await, so the returned task is already complete. It only
        /// constructs a ClientContext for the url and sets no credentials here.
        /// </summary>
        private async Task<ClientContext> GetContext(string enteredUrl)
        {
            ClientContext clientContext = new ClientContext(enteredUrl);
            return clientContext;

        }

        /// <summary>
        /// Unchecks nodes for the four library names Form Templates, Style Library, Site Assets and
        /// Site Pages and checks all others; the match is exact and case-sensitive.
        /// ProcessLibraries and gettreeview repeat the same rule inline.
        /// </summary>
        private void SetDefaultCheckState(TreeNode treenode, string libraryName)
        {
            if (libraryName == "Form Templates" || libraryName == "Style Library" || libraryName == "Site Assets" || libraryName == "Site Pages")
                treenode.Checked = false;
            else treenode.Checked = true;
        }

        /// <summary>
        /// Adds one node under treenode for each list in ListCollection, then loads that list's
        /// folders and files before moving to the next list. It runs on a pool thread, so tree
        /// changes go through Invoke. An exception raised outside gettreeview ends the loop and is
        /// logged, so lists after it get no node.
        /// </summary>
        private async Task ProcessLibraries(IQueryable<List> ListCollection, TreeNode treenode, string lstNametag)
        {
            try
            {
               
                    foreach (Microsoft.SharePoint.Client.List list in ListCollection)
                    {
                        TreeNode LibraryNode = new TreeNode();
                        LibraryNode.Text = list.Title;

                        // Tag fields are the parent text, list title, name tag, root folder
                        // server-relative url and list title again. gettreeview copies fields 1
                        // and 2 into every folder and file tag below this node.
                        LibraryNode.Tag = string.Format("{0} | {1} | {2} | {3} | {4}", treenode.Text.Trim(), list.Title, lstNametag, list.RootFolder.ServerRelativeUrl, list.Title);
                        string[] lsttag = LibraryNode.Tag.ToString().Split('|');

                        // The library's starting check state follows the same four-name rule as
                        // SetDefaultCheckState, applied to the trimmed title.
                        if (lsttag[1].Trim() == "Form Templates" || lsttag[1].Trim() == "Style Library" || lsttag[1].Trim() == "Site Assets" || lsttag[1].Trim() == "Site Pages")
                        {
                            LibraryNode.Checked = false;
                        }
                        else
                        {
                            LibraryNode.Checked = true;
                        }

                        LibraryNode.ImageIndex = 1;
                        LibraryNode.SelectedImageIndex = 1;

                        // This runs on a pool thread, so the node is added on the tree's thread.
                        if (InvokeRequired)
                            Invoke(new MethodInvoker(() => treenode.Nodes.Add(LibraryNode)));
                        else
                            treenode.Nodes.Add(LibraryNode);

                        // Awaiting keeps one subsite's libraries in sequence: the next list's node
                        // is added only after this list's folders and files are in place.
                        await gettreeview(list, context, LibraryNode, LibraryNode.Text.Trim());
                    }
              
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "ProcessLibraries", ex.Message);
            }
        }


        /// <summary>
        /// Fills treenode with the subfolders and files of its folder and recurses into each
        /// subfolder. Library calls pass folder as false and read the list root, and recursive
        /// calls pass true so the tag's folder path is used. Each level makes blocking ExecuteQuery
        /// round trips. A failure inside one subfolder's call is logged there and does not stop its
        /// siblings.
        /// </summary>
        private async Task gettreeview(List lstName, ClientContext context, System.Windows.Forms.TreeNode treenode, string SelectedUserName, bool folder = false, CamlQuery query = null)
        {
            try
            {
                // When no query is passed, all items are read. The folder and file queries read
                // only the node's own folder: the list's root for a library, and for a folder the
                // server-relative url that its tag holds as the fourth field.
                var items = (query == null) ? lstName.GetItems(CamlQuery.CreateAllItemsQuery()) : lstName.GetItems(query);
                string nodeFolder = folder ? treenode.Tag.ToString().Split('|')[3].Trim() : null;
                var subfolders = lstName.GetItems(new CamlQuery { ViewXml = "<View><Query><Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq></Where></Query></View>", FolderServerRelativeUrl = nodeFolder });
                var files = lstName.GetItems(new CamlQuery { ViewXml = "<View Scope=\"FilesOnly\"><Query></Query></View>", FolderServerRelativeUrl = nodeFolder });

                // The three queries are sent together in a single ExecuteQuery call.
                context.Load(items);
                context.Load(subfolders);
                context.Load(files);
                context.ExecuteQuery();

                // This node's tag is split once. Field 1, the library name, and field 2, the name
                // tag, are copied into every child tag built below.
                string[] lsttagdetails = (treenode.Tag.ToString()).Split('|');

                // The folder icon pair (2, 3) is used only when the node's folder holds at least
                // one folder. The node is already in the tree, so it is changed on the tree's
                // thread, as are the nodes added below.
                if (subfolders.Any())
                {
                    if (InvokeRequired)
                        Invoke(new MethodInvoker(() => { treenode.ImageIndex = 2; treenode.SelectedImageIndex = 3; }));
                    else
                    {
                        treenode.ImageIndex = 2; // Like use for folder icon
                        treenode.SelectedImageIndex = 3; // By using this we will get selected Folder Icon;
                    }
                }

                // Each folder row becomes a child node and is expanded fully before the next row,
                // so the first expansion reads the whole subtree below a library.
                foreach (Microsoft.SharePoint.Client.ListItem item in subfolders)
                {
                    if (blnCancel == false)
                    {
                        TreeNode childnodeitem = new TreeNode();
                        // FileLeafRef gives the folder's name and FileRef its server-relative url;
                        // the url becomes field 3 of the child tag, which the recursive call reads
                        // as its folder.
                        childnodeitem.Text = item["FileLeafRef"].ToString().Trim();

                        string serverRelFolder = item["FileRef"].ToString();
                        // The folder and its list item fields are loaded in a separate round trip
                        // before the child node is built.
                        Microsoft.SharePoint.Client.Folder folder2 = context.Web.GetFolderByServerRelativeUrl(serverRelFolder);

                        context.Load(folder2);
                        context.Load(folder2.ListItemAllFields);
                        context.ExecuteQuery();

                        childnodeitem.Tag = string.Format("{0} | {1} | {2} | {3}", treenode.Text.Trim(), lsttagdetails[1].Trim(), lsttagdetails[2].Trim(), serverRelFolder);
                        childnodeitem.SelectedImageIndex = 3;
                        childnodeitem.ImageIndex = 2;

                        // Folders take the library's starting state from field 1, so every folder
                        // under a library named Site Pages starts unchecked.
                        if (lsttagdetails[1].Trim() == "Form Templates" || lsttagdetails[1].Trim() == "Style Library" || lsttagdetails[1].Trim() == "Site Assets" || lsttagdetails[1].Trim() == "Site Pages")
                            childnodeitem.Checked = false;
                        else childnodeitem.Checked = true;

                        if (InvokeRequired)
                            Invoke(new MethodInvoker(() => treenode.Nodes.Add(childnodeitem)));
                        else
                            treenode.Nodes.Add(childnodeitem);

                        // The recursive call passes the same list and query, so each nested folder
                        // runs the list-wide items query again and its own folder and file queries.
                        // A set blnCancel stops new nodes at every level.
                        await gettreeview(lstName, context, childnodeitem, SelectedUserName, true, query);

                        try
                        {
                            // After the subtree is built, the folder's item fields and file
                            // collection are fetched again in three more round trips. A failure
                            // here is logged on its own and leaves the node already added in
                            // place.
                            folder2.ListItemAllFields.Retrieve();
                            context.ExecuteQuery();

                            var folder3 = folder2.ListItemAllFields;

                            context.Load(folder3);
                            context.ExecuteQuery();
                            FileCollection files2 = folder2.Files;
                            context.Load(files2);
                            context.ExecuteQuery();
                        }
                        catch (Exception exfil)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "ExportOneDriveCloudWorker-Files", exfil.Message);
                        }

                    }
                }


                // Files are listed only when the items query returned at least one row. The rows
                // come from the node's own folder's file query.
                if (items.Any())
                {
                    // Rows come from the FilesOnly query, so folders already added above are not
                    // listed again as files.
                    foreach (ListItem item in files)
                    {
                        // blnCancel is checked for each file, so setting it stops any further file
                        // nodes on this level.
                        if (blnCancel == false)
                        {
                            // OpenBinaryDirect requests the file by its server-relative url
                            // through the context; a node is added only when it returns a non-null
                            // result.
                            var fileRef = Microsoft.SharePoint.Client.File.OpenBinaryDirect(context, item["FileRef"].ToString());
                            if (fileRef != null)
                            {
                                try
                                {
                                    TreeNode childnodeitem = new TreeNode();
                                    childnodeitem.Text = item["FileLeafRef"].ToString().Trim();

                                    // The file tag reuses the library name and name tag from the
                                    // parent and puts the file's server-relative url in field 3,
                                    // the same layout as a folder tag.
                                    childnodeitem.Tag = string.Format("{0} | {1} | {2} | {3}", treenode.Text.Trim(), lsttagdetails[1].Trim(), lsttagdetails[2].Trim(), item["FileRef"]);

                                    // Only filenodeitem is added to the tree; childnodeitem just
                                    // supplies its text and tag and is given the same image index.
                                    TreeNode filenodeitem = new TreeNode();
                                    filenodeitem.Text = childnodeitem.Text;
                                    filenodeitem.Tag = childnodeitem.Tag;

                                    // The switch compares the extension exactly: "report.docx"
                                    // maps to 0 and ".xltm" to 8, while "report.DOCX" or a name
                                    // without an extension falls to 13.
                                    string fileExtension = Path.GetExtension(childnodeitem.Text.Trim());
                                    int fileIconResourceId;

                                    switch (fileExtension)
                                    {
                                        case ".doc":
                                        case ".docx":
                                            {
                                                fileIconResourceId = 0;
                                                break;
                                            }
                                        case ".docm":
                                            {
                                                fileIconResourceId = 1;
                                                break;
                                            }
                                        case ".dotm":
                                            {
                                                fileIconResourceId = 2;
                                                break;
                                            }
                                        case ".dotx":
                                            {
                                                fileIconResourceId = 3;
                                                break;
                                            }
                                        case ".xla":
                                        case ".xlam":
                                            {
                                                fileIconResourceId = 4;
                                                break;
                                            }
                                        case ".xls":
                                        case ".xlsx":
                                            {
                                                fileIconResourceId = 5;
                                                break;
                                            }
                                        case ".xlsb":
                                            {
                                                fileIconResourceId = 6;
                                                break;
                                            }
                                        case ".xlsm":
                                            {
                                                fileIconResourceId = 7;
                                                break;
                                            }
                                        case ".xlt":
                                        case ".xltx":
                                        case ".xltm":
                                            {
                                                fileIconResourceId = 8;
                                                break;
                                            }
                                        case ".pot":
                                        case ".potm":
                                        case ".potx":
                                            {
                                                fileIconResourceId = 9;
                                                break;
                                            }
                                        case ".ppa":
                                        case ".ppam":
                                            {
                                                fileIconResourceId = 10;
                                                break;
                                            }
                                        case ".pps":
                                        case ".ppsm":
                                        case ".ppsx":
                                            {
                                                fileIconResourceId = 11;
                                                break;
                                            }
                                        case ".ppt":
                                        case ".pptm":
                                        case ".pptx":
                                            {
                                                fileIconResourceId = 12;
                                                break;
                                            }
                                        default:
                                            { fileIconResourceId = 13; break; }
                                    }

                                    childnodeitem.SelectedImageIndex = fileIconResourceId;
                                    childnodeitem.ImageIndex = fileIconResourceId;

                                    filenodeitem.SelectedImageIndex = fileIconResourceId;
                                    filenodeitem.ImageIndex = fileIconResourceId;

                                    // Files start unchecked, and each added file unchecks its
                                    // parent. A folder or library that holds files is therefore
                                    // unchecked after loading, even when its name alone would
                                    // leave it checked.
                                    filenodeitem.Checked = false;

                                    if (InvokeRequired)
                                        Invoke(new MethodInvoker(() => { treenode.Nodes.Add(filenodeitem); treenode.Checked = false; }));
                                    else
                                    {
                                        treenode.Nodes.Add(filenodeitem);
                                        treenode.Checked = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one file is logged, and the loop goes on to the
                                    // next file.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "tvwSpecificdocuments_AfterExpand", ex.Message);
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "tvwSpecificdocuments_AfterExpand", ex.Message);
            }
        }

        #region Authentication and GetClientcontext

        /// <summary>
        /// Acts only when rbspecify is checked. If selectedusername equals the domain-qualified
        /// form of the txtspecify text, the context is made for SiteUrl; otherwise it comes from
        /// the selected user's personal site. In every case, including errors and an unchecked
        /// rbspecify, the current context field is returned, which may be one left by an earlier
        /// call.
        /// </summary>
        private async Task<ClientContext> GetUserContextFirstTimeAsync(string selectedusername, string SiteUrl)
        {
            try
            {
                if (rbspecify.Checked)
                {
                    if (selectedusername.Equals(GetSharePointUserWithDomainFromSam(txtspecify.Text)))
                    {
                        context = await GetContext(SiteUrl);
                    }
                    else
                    {
                        context = await GetSelectedUsersPersonalSiteUrl(selectedusername, SiteUrl);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "GetImpersonationUserContexFirstTimeAsync", ex.Message);
            }
            return context;
        }

        /// <summary>
        /// Returns the personal site url from the user's profile properties, or an empty string
        /// when the profile step fails. A login name that is not passed in is resolved through
        /// EnsureUser. If that fails or yields nothing, a claims login is built from the address,
        /// so "&lt;address&gt;" becomes "i:0#.f|membership|&lt;address&gt;".
        /// </summary>
        public string GetPersonalSiteUrlforUsers(ClientContext parentContext, string UserEmailAddr, string SpUserLoginName = "")
        {
            string PersonalSiteUrl = string.Empty;
            try
            {
                try
                {
                    // EnsureUser resolves the address against the site of parentContext and, as
                    // CSOM does, adds the user to that site when the user is not yet known there.
                    if (String.IsNullOrEmpty(SpUserLoginName))
                    {
                        var evpUser = parentContext.Web.EnsureUser(UserEmailAddr);
                        parentContext.Load(evpUser);
                        Common.ExecuteQueryWithIncrementalRetry(parentContext, 5, 500, "MailExport-GetPersonalSiteUrlforUsers");
                        SpUserLoginName = evpUser.LoginName;

                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "GetPersonalSiteUrlForUsers - not found", ex.Message);
                }
                try
                {
                    if (String.IsNullOrEmpty(SpUserLoginName))
                    {
                        SpUserLoginName = String.Format("i:0#.f|membership|{0}", UserEmailAddr);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "GetPersonalSiteUrlForUsers - login framed", SpUserLoginName);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "GetPersonalSiteUrlForUsers - login framed", ex.Message);
                }
                // Properties are read through parentContext; only Email, DisplayName and
                // PersonalUrl are loaded, and only PersonalUrl is returned.
                var peopleManager = new Microsoft.SharePoint.Client.UserProfiles.PeopleManager(parentContext);
                var personProperties = peopleManager.GetPropertiesFor(SpUserLoginName);
                parentContext.Load(personProperties, userName => userName.Email, userName => userName.DisplayName, userName => userName.PersonalUrl);
                Common.ExecuteQueryWithIncrementalRetry(parentContext, 5, 500, "MailExport-GetPersonalSiteUrlforUsers");
                PersonalSiteUrl = personProperties.PersonalUrl;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "GetPersonalSiteUrlForUsers - personal url", PersonalSiteUrl);

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "GetPersonalSiteUrlForUsers", ex.Message);
            }
            return PersonalSiteUrl;
        }

        /// <summary>
        /// Stores the result in the static fields authCookies and authCookieString and returns that same collection.
        /// Every call overwrites the values left by earlier calls.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string url)
        {
            using (ClaimsWebAuth webCookie = new ClaimsWebAuth())
            {
                authCookies = webCookie.ExtractAuthCookiesFromUrl(url);
                authCookieString = webCookie.CookieString;
            }
            return authCookies;
        }

        /// <summary>
        /// Shows the ClaimsWebAuth sign-in form for the target site and login page, owned by
        /// parentWindow when one is given, and passes isSecondAttempt on. It writes the same two
        /// static fields as the url-only overload, so whichever overload runs later decides what
        /// they hold.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string targetSiteUrl, string loginPageUrl, System.Windows.Forms.Form parentWindow, bool isSecondAttempt)
        {
            using (ClaimsWebAuth cookieForm = new ClaimsWebAuth(targetSiteUrl, loginPageUrl))
            {
                if (parentWindow == null)
                {
                    authCookies = cookieForm.Show(isSecondAttempt);
                }
                else
                {
                    authCookies = cookieForm.Show(parentWindow, isSecondAttempt);
                }

                authCookieString = cookieForm.CookieString;
            }
            return authCookies;
        }


        #endregion

        #region EventHandler

        /// <summary>
        /// Reacts only to checks made by mouse or keyboard. Code that sets Checked raises the event
        /// with TreeViewAction.Unknown, so restoring states from code changes neither
        /// documentDetails nor child nodes. In edit mode a user check adds the node's tag to
        /// documentDetails and an uncheck removes it. A node without a tag throws there, is logged,
        /// and skips the cascade.
        /// </summary>
        private void tvwSpecificdocuments_AfterCheck(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (e.Action != TreeViewAction.Unknown)
                {
                    if (isEditMode)
                    {
                        if (e.Node.Checked)
                            documentDetails.Add(e.Node.Tag.ToString());
                        else
                            documentDetails.Remove(e.Node.Tag.ToString());
                    }

                    if (e.Node.Nodes.Count > 0)
                    {
                        CheckAllChildNodes(e.Node, e.Node.Checked);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "tvwSpecificdocuments_AfterCheck", ex.Message);
            }
        }

        /// <summary>
        /// grpsche is disabled on the settings tab and enabled again on the scheduler tab.
        /// </summary>
        private void onedrivetab_settings_Click(object sender, EventArgs e)
        {
            grpsche.Enabled = false;
        }


        private void onedrivetab_task_Scheduler_Click(object sender, EventArgs e)
        {
            grpsche.Enabled = true;
        }

        /// <summary>
        /// Hides all five schedule panels, then shows and docks the one named by the selected text,
        /// so text other than the five names leaves all of them hidden. Refresh runs after the
        /// catch, so the form repaints even when a step fails.
        /// </summary>
        private void drpScheduleType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                pnl_scheduleDailyPanel.Visible = false;
                pnl_scheduleWeeklyPanel.Visible = false;
                pnl_scheduleMonthlyPanel.Visible = false;
                pnl_ScheduleOncePanel.Visible = false;
                pnl_AtWhenIdle.Visible = false;

                switch (cmb_scheduleType.Text)
                {
                    case "Daily":
                        pnl_scheduleDailyPanel.Visible = true;
                        pnl_scheduleDailyPanel.Dock = DockStyle.Fill;
                        pnl_scheduleDailyPanel.BringToFront();
                        break;
                    case "Weekly":
                        pnl_scheduleWeeklyPanel.Visible = true;
                        pnl_scheduleWeeklyPanel.Dock = DockStyle.Fill;
                        pnl_scheduleWeeklyPanel.BringToFront();
                        break;
                    case "Monthly":
                        pnl_scheduleMonthlyPanel.Visible = true;
                        pnl_scheduleMonthlyPanel.Dock = DockStyle.Fill;
                        pnl_scheduleMonthlyPanel.BringToFront();
                        break;
                    case "Once":
                        pnl_ScheduleOncePanel.Visible = true;
                        pnl_ScheduleOncePanel.Dock = DockStyle.Fill;
                        pnl_ScheduleOncePanel.BringToFront();
                        break;
                    case "When idle":
                        pnl_AtWhenIdle.Visible = true;
                        pnl_AtWhenIdle.Dock = DockStyle.Fill;
                        pnl_AtWhenIdle.BringToFront();
                        break;
                }
                // Indices 0 to 3 enable dt_start and 4 to 6 disable it. Any other index leaves its
                // state as it was.
                switch (cmb_scheduleType.SelectedIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        dt_start.Enabled = true;
                        break;
                    case 4:
                    case 5:
                    case 6:
                        dt_start.Enabled = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "drpScheduleType_SelectedIndexChanged", ex.Message);
            }
            this.Refresh();
        }

        /// <summary>
        /// Lets through only digits and backspace, char 8. A digit is also refused while the
        /// nmd_idleMinutes text is exactly 3 characters long, whichever control raised the event,
        /// so "120" still takes a backspace but no further digit. char.IsNumber also accepts
        /// non-ASCII numeric characters.
        /// </summary>
        private void txtMinutes_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((!(char.IsNumber(e.KeyChar))) & e.KeyChar != (char)8)
            {
                e.Handled = true;
            }
            else
            {
                if (nmd_idleMinutes.Text.Length == 3 & char.IsNumber(e.KeyChar))
                {
                    // entered text has exceeded the limit => ignore new character
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Same rule with a limit of 4 characters, read from nmd_weekWeekly: with "1234" entered,
        /// digits are refused and backspace still works.
        /// </summary>
        private void NumUpDownStartHour_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((!(char.IsNumber(e.KeyChar))) & e.KeyChar != (char)8)
            {
                e.Handled = true;
            }
            else
            {
                if (nmd_weekWeekly.Text.Length == 4 & char.IsNumber(e.KeyChar))
                {
                    // entered text has exceeded the limit => ignore new character
                    e.Handled = true;
                }
            }
        }

        private void cmdMonths_Click(object sender, EventArgs e)
        {
            // The dialog is shown before the using block starts. It is disposed only after its
            // result has been read, and selectedMonths changes only on OK.
            SelectMonths objfrm = new SelectMonths(selectedMonths);
            objfrm.StartPosition = FormStartPosition.CenterScreen;
            objfrm.ShowDialog();
            try
            {
                using (objfrm)
                {
                    if (objfrm.DialogResult == DialogResult.OK)
                    {
                        selectedMonths = objfrm._selectedMonths;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduleSettings", "cmdMonths_Click()", ex.Message);
            }
        }

        /// <summary>
        /// The day number box is usable only while rbtn_onDay is checked.
        /// </summary>
        private void optFirst_CheckedChanged(object sender, EventArgs e)
        {
            nmd_dayMonthly.Enabled = rbtn_onDay.Checked;
        }

        /// <summary>
        /// The weekday and month choosers are enabled together, only while rbtn_onDays is checked.
        /// </summary>
        private void optThe_CheckedChanged(object sender, EventArgs e)
        {
            cmb_dayInAweek.Enabled = rbtn_onDays.Checked;
            cmb_months.Enabled = rbtn_onDays.Checked;
        }


        /// <summary>
        /// Same rule with a limit of 2 characters on nmd_dayMonthly: after "31", another digit is
        /// refused.
        /// </summary>
        private void txtDays_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((!(char.IsNumber(e.KeyChar))) & e.KeyChar != (char)8)
            {
                e.Handled = true;
            }
            else
            {
                if (nmd_dayMonthly.Text.Length == 2 & char.IsNumber(e.KeyChar))
                {
                    // entered text has exceeded the limit => ignore new character
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Same rule with a limit of 4 characters, read from nmd_dayDaily.
        /// </summary>
        private void txtYear_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((!(char.IsNumber(e.KeyChar))) & e.KeyChar != (char)8)
            {
                e.Handled = true;
            }
            else
            {
                if (nmd_dayDaily.Text.Length == 4 & char.IsNumber(e.KeyChar))
                {
                    // entered text has exceeded the limit => ignore new character
                    e.Handled = true;
                }
            }
        }

        #endregion

        #region Task Scheduler Methods
        /// <summary>
        /// Writes the schedule settings to ScheduleDetails.xml. The base folder comes from
        /// settings.xml or the common documents default, as for the recipients file but without a
        /// task subfolder. The subfolder is added later from the txt_taskName text rather than from
        /// taskEditted. Errors are logged under a fixed class name and never raised.
        /// </summary>
        private void SaveScheduleSettingsXML(ScheduleTaskSettings schTask)
        {
            try
            {
                string ScheduledDetailsLocation = string.Empty;
                string Appdatafolder = String.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(Appdatafolder))
                {
                    Directory.CreateDirectory(Appdatafolder);
                }
                string SettingsPath = String.Format("{0}\\settings.xml", Appdatafolder);
                if (!System.IO.File.Exists(SettingsPath))
                {
                    ScheduledDetailsLocation = String.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export");
                }
                else
                {
                    System.Xml.Linq.XDocument appdataFolderLoadDoc = System.Xml.Linq.XDocument.Load(SettingsPath);
                    IEnumerable<System.Xml.Linq.XElement> appdataFolderLoadDes = appdataFolderLoadDoc.Descendants("AppdataFolder");
                    foreach (System.Xml.Linq.XElement appdataFolderLoadEle in appdataFolderLoadDes)
                    {
                        try
                        {
                            ScheduledDetailsLocation = String.Format("{0}\\{1}\\{2}", appdataFolderLoadEle.Element("Location").Value, "Task Settings", "Mail Export");
                        }
                        catch (Exception exApdat)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", exApdat.Message);

                        }
                    }
                }

                // The file goes to "<base>\<txt_taskName text>\ScheduleDetails.xml". The base is the common
                // documents default, or the last AppdataFolder Location as in LoadRecipients.
                schTask.SaveTaskSettingsToXMLFile(ScheduledDetailsLocation + "\\" + txt_taskName.Text.Trim() + "\\ScheduleDetails.xml");

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmmailexport", "ScheduleSettingsXml", ex.Message);
            }
        }

        /// <summary>
        /// Maps the schedule type text to a ScheduleTaskRunType, with Daily as the default. Text
        /// that matches no case, such as an empty box, returns Daily, and so does any exception.
        /// For example "At Logon" gives AtLogon, and "Monthly" gives MonthlyRelative or Monthly
        /// depending on rbtn_onDay.
        /// </summary>
        private ScheduleTaskRunType GetScheduleTaskType()
        {
            ScheduleTaskRunType schTaskRunType = ScheduleTaskRunType.Daily;
            try
            {
                switch (cmb_scheduleType.Text)
                {
                    case "Daily":
                        schTaskRunType = ScheduleTaskRunType.Daily;
                        break;
                    case "Once":
                        schTaskRunType = ScheduleTaskRunType.Once;
                        break;
                    case "Weekly":
                        schTaskRunType = ScheduleTaskRunType.Weekly;
                        break;
                    case "Monthly":
                        // A checked rbtn_onDay selects the relative monthly type; otherwise the plain
                        // monthly type is used.
                        if (rbtn_onDay.Checked)
                        {
                            schTaskRunType = ScheduleTaskRunType.MonthlyRelative;
                        }
                        else
                        {
                            schTaskRunType = ScheduleTaskRunType.Monthly;
                        }
                        break;
                    case "At System startup":
                        schTaskRunType = ScheduleTaskRunType.AtSystemStartup;
                        break;
                    case "At Logon":
                        schTaskRunType = ScheduleTaskRunType.AtLogon;
                        break;
                    case "When idle":
                        schTaskRunType = ScheduleTaskRunType.OnIdle;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(className, "GetScheduleTaskType", ex.Message);
            }
            return schTaskRunType;
        }


        #endregion
    }
}
