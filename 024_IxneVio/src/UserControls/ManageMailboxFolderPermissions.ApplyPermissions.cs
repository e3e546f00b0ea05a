/*
 * Applies mailbox-folder and public-folder permissions in Exchange Online through remote
 * PowerShell, and fills the folder tree on demand from EWS. Both permission methods first get a
 * PowerShell runspace, held in the shared runspace field and, under MFA, kept in
 * Valuestore.RegularRunspace for reuse. For each selected folder they remove and re-add every
 * entry in Listviewcollection, then remove every entry in PermissionsToRemove. The tree loads one
 * level at a time: expanding a node that still holds a placeholder child runs
 * GetSelectedMailboxFolders on a worker thread, which connects an ExchangeService and passes it to
 * getmsgmailboxFoldersandSubfolders. That method adds the child folders through the Dispatcher,
 * each with a new placeholder, and the '|'-separated Tag strings carry the user and folder id from
 * one level to the next.
 */
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;
using MigratePermission;
using O365Planning.Collection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Status;
using System.Security.AccessControl;

namespace IxneVio.UserControls
{
    public partial class ManageMailboxFolderPermissions : UserControl
    {
        #region Apply Mailbox folder permissions

        /// <summary>
        /// This method used to set mailbox folder permissions.
        /// </summary>
        void SetMailboxFolderPermissions()
        {
            try
            {
                // PSCredential accepts a password only as a SecureString, so the stored password
                // is copied into one a character at a time.
                SecureString securePassword = new SecureString();
                foreach (char c in MailSuite.Support.Valuestore.Password)
                    securePassword.AppendChar(c);
                PSCredential credential = new PSCredential(MailSuite.Support.Valuestore.UserName, securePassword);

                WSManConnectionInfo connectionInfo = null;
                var sessiontimestamp = DateTime.Now;

                // This is the Exchange Online remote PowerShell endpoint that OpenRunspace
                // connects to when MFA is off.
                String onlineUrl = "https://outlook.office365.com/powershell-liveid/";
                // The combo box is a UI object, so it is read inside Dispatcher.Invoke, which lets
                // this method run on a worker thread. CustomFolderPermissions runs before any
                // runspace work starts.
                Dispatcher.Invoke(() =>
                {
                    if (CboPermission.Text == "None" || CboPermission.Text == "Custom")
                    {
                        CustomFolderPermissions(CboPermission.Text);
                    }
                });

                if (!MailSuite.Support.Valuestore.UseMFA)
                {
                    // Without MFA, a new runspace is requested on every call from the stored user
                    // name and password. It is disposed in the finally block below, so it is never
                    // reused.
                    MailSuite.Support.Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, onlineUrl, out runspace, connectionInfo, "");
                    // If OpenRunspace hands back a runspace that has not been opened yet, it is
                    // opened here so that CreatePipeline below can be used.
                    if (runspace.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                    {
                        runspace.Open();
                    }
                }
                else
                {
                    var plainResponse = string.Empty;
                    // Only the first MFA call, or one that finds the stored runspace broken or
                    // closed, connects. Later calls reuse it and skip the interactive sign-in.
                    if (MailSuite.Support.Valuestore.RegularRunspace == null || MailSuite.Support.Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Broken || MailSuite.Support.Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        MailSuite.Support.Common.ConnectToMFA(ref plainResponse, out runspace, "");
                        MailSuite.Support.Valuestore.RegularRunspace = runspace;
                    }
                    else
                    {
                        runspace = MailSuite.Support.Valuestore.RegularRunspace;
                        // A reused MFA runspace that was never opened is opened here. An Open
                        // failure is swallowed, and the loop below still runs against this
                        // runspace.
                        if (runspace.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                        {
                            try
                            {
                                runspace.Open();
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // The outer loop runs once per selected folder, and only the dictionary key is
                // used, as the Identity of every cmdlet. With two folders and three list entries,
                // this makes six Remove/Add pairs, followed by the removals for each folder.
                foreach (KeyValuePair<string, string[]> keyValuePair in SelectedFolderPath)
                {
                    foreach (ListViewPermission MBPermissions in Listviewcollection)
                    {
                        // Each entry has its own try block, so one failing user is logged and the
                        // remaining users and folders are still processed.
                        try
                        {
                            // To remove existing Mailbox folder permissions 
                            Command command = new Command("Remove-MailboxFolderPermission");
                            command.Parameters.Add("Identity", keyValuePair.Key);
                            command.Parameters.Add("User", MBPermissions.MBName);
                            // Confirm false stops the cmdlet from prompting, which a
                            // non-interactive pipeline could not answer.
                            command.Parameters.Add("Confirm", false);
                            // SilentlyContinue keeps a non-terminating error, such as the user
                            // having no entry on the folder yet, from turning into an exception.
                            command.Parameters.Add("ErrorAction", "SilentlyContinue");
                            Pipeline pipeLine = null;
                            pipeLine = runspace.CreatePipeline();
                            pipeLine.Commands.Add(command);
                            try
                            {
                                // Removing the existing entry first lets the Add below create it
                                // again with the new rights, so applying the same list twice gives
                                // the same result. Any exception from this removal is ignored on
                                // purpose.
                                pipeLine.Invoke();
                            }
                            catch (Exception)
                            {
                            }
                            Command command1 = null;

                            // Default and Anonymous are built-in entries on every mailbox folder,
                            // so they are changed in place with Set. Every other user is added
                            // with Add, after the removal above.
                            if (MBPermissions.MBName == "Default" || MBPermissions.MBName == "Anonymous")
                            {
                                command1 = new Command("Set-MailboxFolderPermission");
                            }
                            else
                            {
                                command1 = new Command("Add-MailboxFolderPermission"); 
                            }
                            //Set a mailbox folder's permissions
                            //Sets permissions for a mailbox folder. Mailbox folder permissions control what users can view, change, create, and delete the contents of a folder.
                            String MBFolderPermission = (string)MBPermissions.MBPermissionLevel;

                            // None and Custom send either the individual rights the user picked or
                            // the level name itself. Any other level is sent with its spaces
                            // removed, for example "Publishing Editor" becomes "PublishingEditor".
                            switch (MBFolderPermission)
                            {
                                case "None":
                                case "Custom":
                                    // A non-empty SelectedPermissions collection is passed as the
                                    // AccessRights value, so each chosen right reaches the cmdlet
                                    // as a separate value.
                                    if (MBPermissions.SelectedPermissions != null && MBPermissions.SelectedPermissions.Count > 0)
                                    {
                                        command1.Parameters.Add("AccessRights",  MBPermissions.SelectedPermissions);
                                    }
                                    else
                                    {
                                        command1.Parameters.Add("AccessRights", MBFolderPermission);
                                    }
                                break;
                                default:
                                    // Example: "Free/Busy time" loses its spaces to become
                                    // "Free/Busytime". Lower-cased, that matches the first test
                                    // and is sent as AvailabilityOnly.
                                    string permissionLevel = MBFolderPermission.Replace(" ", string.Empty);
                                    if (permissionLevel.ToLower() == "free/busytime" || permissionLevel.ToLower() == "free/busy time")
                                    {
                                        permissionLevel = "AvailabilityOnly";
                                    }
                                    else if (permissionLevel.ToLower() == "free/busytime,subject,location" || permissionLevel.ToLower() == "free/busy time, subject, location")
                                    {
                                        permissionLevel = "LimitedDetails";
                                    }
                                    command1.Parameters.Add("AccessRights", permissionLevel);
                                    break;
                            }
                            command1.Parameters.Add("Identity", keyValuePair.Key);
                            command1.Parameters.Add("User", MBPermissions.MBName);
                            command1.Parameters.Add("Confirm", false);
                            command1.Parameters.Add("ErrorAction", "SilentlyContinue");
                            Pipeline pipeLine1 = null;
                            pipeLine1 = runspace.CreatePipeline();
                            pipeLine1.Commands.Add(command1);
                            try
                            {
                                // A failed Add or Set is logged with its own label, and processing
                                // moves on to the next user.
                                pipeLine1.Invoke();
                            }
                            catch (Exception e)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxFolderPermissions - Apply Permissions", e.Message);
                            }
                        }
                        catch (Exception e)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxFolderPermissions - Permission Collection", e.Message);
                        }
                    }
                    // The removals run after the adds for the same folder. If a user appears in
                    // both lists, that user ends up with no entry on the folder.
                    foreach (ListViewPermission MBPermissions in PermissionsToRemove)
                    {
                        try
                        {
                            // To remove existing Mailbox folder permissions 
                            Command command = new Command("Remove-MailboxFolderPermission");
                            command.Parameters.Add("Identity", keyValuePair.Key);
                            command.Parameters.Add("User", MBPermissions.MBName);
                            command.Parameters.Add("Confirm", false);
                            command.Parameters.Add("ErrorAction", "SilentlyContinue");
                            Pipeline pipeLine = null;
                            pipeLine = runspace.CreatePipeline();
                            pipeLine.Commands.Add(command);
                            try
                            {
                                pipeLine.Invoke();
                            }
                            catch (Exception e)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxFolderPermissions", e.Message);
                            }

                        }
                        catch (Exception e)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxFolderPermissions", e.Message);
                        }
                    }
                }

                // The list is cleared only after every folder has been processed, so each selected
                // folder gets the same removals. A later call then does not repeat them.
                if (PermissionsToRemove.Count > 0)
                {
                    PermissionsToRemove = new ObservableCollection<ListViewPermission>();
                }
            }
            catch (Exception e)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxFolderPermissions", e.Message);
            }
            finally
            {
                // Only the runspace opened without MFA is released here. The MFA runspace stays in
                // Valuestore.RegularRunspace so that later calls can reuse it without signing in
                // again.
                if (!MailSuite.Support.Valuestore.UseMFA)
                {
                    if (runspace != null)
                    {
                        runspace.Dispose();
                        runspace.Close();
                    }
                }
                
            }
        }

        /// <summary>
        /// This method used to apply public folder permissions
        /// </summary>
        void AddPublicFolderPermissions()
        {
            try
            {
                SecureString securePassword = new SecureString();
                foreach (char c in MailSuite.Support.Valuestore.Password)
                    securePassword.AppendChar(c);
                PSCredential credential = new PSCredential(MailSuite.Support.Valuestore.UserName, securePassword);

                WSManConnectionInfo connectionInfo = null;
                var sessiontimestamp = DateTime.Now;

                String onlineUrl = "https://outlook.office365.com/powershell-liveid/";
                // Public folders accept only Custom as the special case. Unlike the mailbox path,
                // None is not passed to CustomFolderPermissions.
                Dispatcher.Invoke(() =>
                {
                    if (ComboBoxPublicFolderPermission.Text == "Custom")
                    {
                        CustomFolderPermissions(ComboBoxPublicFolderPermission.Text);
                    }
                });
                if (!MailSuite.Support.Valuestore.UseMFA)
                {
                    // Without MFA, the runspace field is reused while it is not null, Closed or
                    // Broken. This method has no finally block that closes it, so it can outlive
                    // the call.
                    if (runspace == null || runspace.RunspaceStateInfo.State == RunspaceState.Closed || runspace.RunspaceStateInfo.State == RunspaceState.Broken)
                    {
                        MailSuite.Support.Common.OpenRunspace(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, onlineUrl, out runspace, connectionInfo, "");
                    }
                    if (runspace.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                    {
                        runspace.Open();
                    }
                }
                else
                {
                    var plainResponse = string.Empty;
                    // The MFA branch follows the same rule as the mailbox method: connect
                    // interactively only when the stored runspace is missing, Broken or Closed,
                    // and otherwise reuse it.
                    if (MailSuite.Support.Valuestore.RegularRunspace == null || MailSuite.Support.Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Broken || MailSuite.Support.Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        MailSuite.Support.Common.ConnectToMFA(ref plainResponse, out runspace, "");
                        MailSuite.Support.Valuestore.RegularRunspace = runspace;
                    }
                    else
                    {
                        runspace = MailSuite.Support.Valuestore.RegularRunspace;
                        if (runspace.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                        {
                            try
                            {
                                runspace.Open();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                foreach (KeyValuePair<string, string[]> keyValuePair in SelectedFolderPath)
                {
                    // Each entry gets a Remove and then an Add of public folder client permission,
                    // in separate try blocks. A failed removal still lets the Add be attempted.
                    foreach (ListViewPermission MBPermissions in Listviewcollection)
                    {
                        #region Remove Client Permissions
                        try
                        {
                            // To remove existing Mailbox folder permissions 
                            Command command = new Command("Remove-PublicFolderClientPermission");
                            command.Parameters.Add("Identity", keyValuePair.Key);
                            command.Parameters.Add("User", MBPermissions.MBName);
                            // No ErrorAction is passed to the public folder cmdlets, so they run
                            // with the session's default error handling.
                            command.Parameters.Add("Confirm", false);
                            Pipeline pipeLine = null;
                            pipeLine = runspace.CreatePipeline();
                            pipeLine.Commands.Add(command);
                            try
                            {
                                pipeLine.Invoke();
                            }
                            catch (Exception e)
                            { ActiveErrorLogWriter.WriteToLog(ModuleName, "AddPublicFolderPermissions", e.Message); }
                        }
                        catch (Exception e)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "AddPublicFolderPermissions - Remove Client permissions", e.Message);
                        }
                        #endregion

                        #region Add Client Permissions
                        try
                        {
                            //Set a mailbox folder's permissions
                            //Sets permissions for a mailbox folder. Mailbox folder permissions control what users can view, change, create, and delete the contents of a folder.
                            Command command1 = null;
                            command1 = new Command("Add-PublicFolderClientPermission");
                            // There is no Default or Anonymous special case here. Every user,
                            // including those two, is sent through
                            // Add-PublicFolderClientPermission.
                            string MBFolderPermission = (string)MBPermissions.MBPermissionLevel;

                            switch (MBFolderPermission)
                            {
                                case "Custom":
                                    if (MBPermissions.SelectedPermissions != null && MBPermissions.SelectedPermissions.Count > 0)
                                    {
                                        command1.Parameters.Add("AccessRights", MBPermissions.SelectedPermissions);
                                    }
                                    else
                                    {
                                        command1.Parameters.Add("AccessRights", MBFolderPermission);
                                    }
                                    break;
                                // Apart from Custom, the level is sent with its spaces removed.
                                // Unlike the mailbox path, there is no free/busy mapping, so for
                                // example "Publishing Editor" becomes "PublishingEditor".
                                default:
                                    string permissionLevel = MBFolderPermission.Replace(" ", string.Empty);
                                    command1.Parameters.Add("AccessRights", permissionLevel);
                                    break;
                            }
                            command1.Parameters.Add("Identity", keyValuePair.Key);
                            command1.Parameters.Add("User", MBPermissions.MBName);
                            command1.Parameters.Add("Confirm", false);
                            Pipeline pipeLine1 = null;
                            pipeLine1 = runspace.CreatePipeline();
                            pipeLine1.Commands.Add(command1);
                            try
                            {
                                pipeLine1.Invoke();
                            }
                            catch (Exception e)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "SetMailboxFolderPermissions - Apply Permissions", e.Message);
                            }
                        }
                        catch (Exception e)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "AddPublicFolderPermissions - Adding Permissions", e.Message);
                        }
                        #endregion
                    }
                    #region Remove Client Permissions
                    // For each folder, the removals run after all the adds, inside an outer try so
                    // that a failure while enumerating the collection is also logged.
                    // PermissionsToRemove is not cleared by this method.
                    try
                    {
                        foreach (ListViewPermission MBPermissions in PermissionsToRemove)
                        {
                            try
                            {
                                // To remove existing Mailbox folder permissions 
                                Command command = new Command("Remove-PublicFolderClientPermission");
                                command.Parameters.Add("Identity", keyValuePair.Key);
                                command.Parameters.Add("User", MBPermissions.MBName);
                                command.Parameters.Add("Confirm", false);
                                Pipeline pipeLine = null;
                                pipeLine = runspace.CreatePipeline();
                                pipeLine.Commands.Add(command);
                                try
                                {
                                    pipeLine.Invoke();
                                }
                                catch (Exception e)
                                { ActiveErrorLogWriter.WriteToLog(ModuleName, "AddPublicFolderPermissions", e.Message); }
                            }
                            catch (Exception e)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "AddPublicFolderPermissions", e.Message);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "AddPublicFolderPermissions - Permissions to remove", e.Message);
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "AddPublicFolderPermissions", e.Message);
            }
        }

        #endregion

        #region Get Mailbox Folders

        /// <summary>
        /// Mail box and its folders expanded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void tvwMailboxFolders_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Expanded bubbles up the tree, so OriginalSource is used to get the item that was
                // actually expanded, not an ancestor that handles the event.
                TreeViewItem treeviewitemnode = e.OriginalSource as TreeViewItem;
                string selectednode = treeviewitemnode.Header.ToString();
                // A node that has not loaded yet holds one placeholder child at index 0. Its Tag
                // says whether this is a root or an unloaded folder. An item with no children
                // makes this indexer throw, and the error is logged below.
                TreeViewItem dummy = treeviewitemnode.Items[0] as TreeViewItem;
                string folderidcollection = string.Empty;
                string[] strtreenodetag = null;

                if (dummy != null)
                {
                    // For public folders, the folder id is found by matching the node header
                    // against the "Folder Name" column of recordsTable. If several rows match, the
                    // last one wins. If none match, the id stays empty.
                    if (ManagerModuleSelectedFeatureText == "Public Folder Permissions")
                    {
                        foreach (var mailfolder in recordsTable.AsEnumerable().Select(datarow => new
                        {
                            allfolderidlist = datarow["Folder Id"].ToString(),
                            foldernamecollectionlist = datarow["Folder Name"].ToString()
                        }).ToList())
                        {
                            if (mailfolder.foldernamecollectionlist == selectednode)
                            {
                                folderidcollection = mailfolder.allfolderidlist;
                            }
                        }
                    }
                    // Example: a placeholder tag "emptynode|F1|user1|IPF.Note" splits into four
                    // parts. The first part decides whether to load, and the whole array is passed
                    // on as treenodetag.
                    strtreenodetag = dummy.Tag.ToString().Split('|');
                    // After loading, the placeholder is removed and the first child becomes a real
                    // folder node, whose tag does not start with either marker. Expanding the node
                    // again therefore does not fetch its folders a second time.
                    if (strtreenodetag[0].ToString() == "rootnode" || strtreenodetag[0].ToString() == "emptynode")
                    {
                        // The EWS calls run on a worker thread to keep the UI responsive. The
                        // worker adds children through the Dispatcher, appending them after the
                        // placeholder.
                        await System.Threading.Tasks.Task.Run(() => GetSelectedMailboxFolders(treeviewitemnode, selectednode, strtreenodetag, folderidcollection));
                        // The code resumes on the UI thread once the load finishes. New children
                        // were appended after the placeholder, so index 0 is still the placeholder
                        // and removing it leaves only real folders.
                        treeviewitemnode.Items.RemoveAt(0);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "tvwMailboxFolders_Expanded", ex.Message);
            }
        }

        /// <summary>
        /// This method used to get the msg mailbox folder
        /// </summary>
        /// <param name="treeviewitem"></param>
        /// <param name="selecteduser"></param>
        /// <param name="treenodetag"></param>
        /// <param name="folderidcollection"></param>
        void GetSelectedMailboxFolders(TreeViewItem treeviewitem, string selecteduser, string[] treenodetag, string folderidcollection)
        {

            try
            {

                // Create an instance for ExchangeMail class
                ExchangeMail mailExtractor = new ExchangeMail();

                // Create an instance for ExchangeService class
                ExchangeService Service = new ExchangeService();

                //Getting Input                                
                string Exchangeversion = string.Empty;
                string MailboxAssociationType = string.Empty;

                // Each expansion builds a new ExchangeService that signs in with the stored user
                // name and password. The service uses the proxy from setProxy and sends requests
                // to the fixed Exchange Online EWS URL.
                Service.Credentials = new WebCredentials(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
                Service.WebProxy = ((IWebProxy)(this.setProxy()));
                Service.TraceEnabled = true;
                // SCP lookup is the Active Directory part of autodiscover. It is turned off
                // because the EWS URL is set directly on the next line.
                Service.EnableScpLookup = false;
                Service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

                // The version, domain and server are left empty. Only the user name and password
                // are supplied before GetInput and Connect run against the service.
                mailExtractor.Exchangeversion = Exchangeversion;
                mailExtractor.Username = MailSuite.Support.Valuestore.UserName;
                mailExtractor.Domainname = string.Empty;
                mailExtractor.password = MailSuite.Support.Valuestore.Password;
                mailExtractor.Servername = string.Empty;

                // Getting input as native domain account or alias name
                mailExtractor.GetInput();

                // Connecting to the exchange server environment              
                mailExtractor.Connect(Service);

                // The connected service and the expanded node are passed on. The folder query and
                // the tree updates happen in getmsgmailboxFoldersandSubfolders.
                getmsgmailboxFoldersandSubfolders(mailExtractor, Service, treeviewitem, selecteduser, treenodetag, folderidcollection);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedMailboxFolders", ex.Message);
            }
        }

        /// <summary>
        /// This method used to get mailbox folder and sub mailbox folder list
        /// </summary>
        /// <param name="mailExtractor"></param>
        /// <param name="Service"></param>
        /// <param name="treeviewitemnode"></param>
        /// <param name="selectedusername"></param>
        /// <param name="treenodetag"></param>
        /// <param name="folderidcollection"></param>
        void getmsgmailboxFoldersandSubfolders(ExchangeMail mailExtractor, ExchangeService Service, TreeViewItem treeviewitemnode, string selectedusername,
            string[] treenodetag, string folderidcollection)
        {
            try
            {
                string[] selectnode = null;
                this.Dispatcher.Invoke(() =>
                {
                    // The expanded node's own Tag belongs to the UI thread, so it is read through
                    // the Dispatcher. The selectedusername argument is then replaced by the tag's
                    // third field.
                    selectnode = treeviewitemnode.Tag.ToString().Split('|');
                });
                selectedusername = selectnode[2].Trim();
                var userFolderListCollection = new List<WellKnownFolderName>();

                if (ManagerModuleSelectedFeatureText != "Public Folder Permissions")
                {
                    // When impersonation is allowed, the request runs as the mailbox owner.
                    // X-AnchorMailbox sends it to that mailbox's server, and Remove comes before
                    // Add so the header is not added twice. Otherwise the root node of another
                    // mailbox gets no folders, rather than the signed-in account's own.
                    if (CheckImpersonation(Service, selectedusername))
                    {
                        Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, selectedusername);
                        try
                        {
                            Service.HttpHeaders.Remove("X-AnchorMailbox");
                            Service.HttpHeaders.Add("X-AnchorMailbox", selectedusername);
                        }
                        catch
                        { }
                    }
                    else
                    {
                        // Without impersonation, the service runs as the signed-in account. The
                        // early return fires only when the selected user is someone else and this
                        // is their root node, because treenodetag[1] then equals the user.
                        Service.ImpersonatedUserId = null;
                        if (!string.Equals(selectedusername, MailSuite.Support.Valuestore.UserName, StringComparison.OrdinalIgnoreCase) && String.Equals(selectedusername.Trim(), treenodetag[1].Trim(), StringComparison.InvariantCultureIgnoreCase))
                            return;
                    }
                }

                // A page size of Int32.MaxValue asks for all child folders in one call, and no
                // paging loop follows. FindFolders uses shallow traversal by default, so only
                // direct children are returned. Deeper levels load when those children are
                // expanded.
                FolderView folderView = new FolderView(Int32.MaxValue);
                Microsoft.Exchange.WebServices.Data.FindFoldersResults findResults = null;
                // A root placeholder carries the user in its second field, which selects the root
                // search. An unloaded folder placeholder carries a folder id there instead. For
                // example, with F1 against user1, the children of FolderId("F1") are listed.
                if (String.Equals(selectedusername.Trim(), treenodetag[1].Trim(), StringComparison.InvariantCultureIgnoreCase))
                {
                    if (ManagerModuleSelectedFeatureText == "Public Folder Permissions")
                    {
                        // The root of the public folder tree is searched from the id found in
                        // recordsTable by the Expanded handler.
                        findResults = Service.FindFolders(new FolderId(folderidcollection), folderView);
                    }
                    else
                    {
                        findResults = Service.FindFolders(WellKnownFolderName.MsgFolderRoot, folderView);
                    }
                }
                else
                {
                    findResults = Service.FindFolders(new FolderId(treenodetag[1]), folderView);
                }
                var intMailCounter = 0;
                TreeViewItem foldernode = null;
                TreeViewItem subnode = null;
                foreach (Folder folderName in findResults.Folders)
                {
                    try
                    {
                        (intMailCounter)++;
                        // The extended property 0x66B5 is requested as a string together with the
                        // first-class properties. This costs one extra Load call per folder. Its
                        // value becomes the path stored in the node tag.
                        ExtendedPropertyDefinition PR_FOLDER_PATH = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                        PropertySet psPropSetFolderPath = new PropertySet(BasePropertySet.FirstClassProperties);
                        psPropSetFolderPath.Add(PR_FOLDER_PATH);
                        object sPath = null;
                        folderName.Load(psPropSetFolderPath);
                        // If the folder lacks the property, sPath stays null and GetBytes throws.
                        // The catch below logs the error, and that folder is left out of the tree.
                        folderName.TryGetProperty(PR_FOLDER_PATH, out sPath);
                        string fpPathString = string.Empty;
                        string pathHex = "";
                        string[] folderpath = null;

                        byte[] pathBytes = System.Text.Encoding.Unicode.GetBytes((string)sPath);
                        // The path is encoded as UTF-16 bytes and written as dash-joined hex pairs
                        // so that byte sequences can be replaced as text.
                        pathHex = BitConverter.ToString(pathBytes);
                        // Each FE-FF pair becomes 5C-00, the little-endian UTF-16 backslash. This
                        // gives the path separators the later split on '\\' relies on.
                        pathHex = pathHex.Replace("FE-FF", "5C-00");
                        pathHex = pathHex.Replace("-", "");
                        // With the dashes removed, the hex string is passed to
                        // HexStringToByteArray, and the result is decoded again as UTF-16 to give
                        // the folder path text.
                        fpPathString = System.Text.Encoding.Unicode.GetString(HexStringToByteArray(pathHex));
                        folderpath = fpPathString.ToString().Split('\\');

                        this.Dispatcher.Invoke(() =>
                        {
                            // To avoid duplicate folder listing.
                            if (treeviewitemnode.Items.Cast<TreeViewItem>().Where(item => item.Tag.ToString() == selectedusername + ":" + fpPathString).ToList().Count == 0)
                            {
                                if (ManagerModuleSelectedFeatureText == "Public Folder Permissions")
                                {
                                    foldernode = new TreeViewItem();
                                    foldernode.Header = folderName.DisplayName;
                                    // A public folder node's tag is user|path|display
                                    // name|id|class. When this node is expanded later, its third
                                    // field is the display name, and its placeholder's second
                                    // field is the id used for the search.
                                    foldernode.Tag = selectedusername + "|" + fpPathString + "|" + folderName.DisplayName + "|" + folderName.Id.ToString() + "|" + folderName.FolderClass;
                                }
                                else
                                {
                                    // A mailbox folder node's tag is user:path|id|user|class. Its
                                    // third field stays the mailbox user, so impersonation keeps
                                    // targeting the same mailbox at deeper levels.
                                    foldernode = new TreeViewItem
                                    {
                                        Header = folderName.DisplayName,
                                        Tag = (selectnode[2] + ":" + fpPathString + "|" + folderName.Id + "|" + selectnode[2] + "|" + folderName.FolderClass)
                                    };
                                }
                                treeviewitemnode.Items.Add(foldernode);

                                // The empty node created to provide expandable symbol on all available tree nodes.
                                StackPanel stackPanel = new StackPanel() { Orientation = Orientation.Horizontal };

                                CircularProgressBar progressBar = new CircularProgressBar();
                                TextBlock lbl = new TextBlock();
                                lbl.Text = "   Collecting folders...";

                                stackPanel.Children.Add(progressBar);
                                stackPanel.Children.Add(lbl);

                                // The placeholder tag starts with "emptynode" and carries the
                                // folder id second. This is the shape the Expanded handler and the
                                // search above expect. The spinner and "Collecting folders..."
                                // text show until it is removed.
                                subnode = new TreeViewItem { Header = stackPanel, Tag = ("emptynode|" + folderName.Id + "|" + selectnode[2] + "|" + folderName.FolderClass) };
                                foldernode.Items.Add(subnode);
                            }
                        });

                    }
                    catch (Exception e)
                    {
                        // A failure here affects only the one folder. The loop continues with the
                        // next folder in the results.
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "getmsgfolders_foldercoll", e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "getmsgfolders()", e.Message);
            }
        }


        /// <summary>
        /// This method used to get the public folder structure
        /// </summary>
        void GetPublicFoldersList()
        {
            try
            {
                // Create an instance for ExchangeMail class
                ExchangeMail mailExtractor = new ExchangeMail();

                // Create an instance for ExchangeService class
                ExchangeService Service = new ExchangeService();

                //Getting Input                
                string Exchangeversion = string.Empty;
                string MailboxAssociationType = string.Empty;

                // The ExchangeService is set up the same way as for mailbox folders: stored
                // credentials, proxy, tracing, SCP lookup off and the fixed EWS URL.
                Service.Credentials = new WebCredentials(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
                Service.WebProxy = ((IWebProxy)(this.setProxy()));
                Service.TraceEnabled = true;
                Service.EnableScpLookup = false;
                Service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

                mailExtractor.Exchangeversion = Exchangeversion;
                mailExtractor.Username = MailSuite.Support.Valuestore.UserName;
                mailExtractor.Domainname = string.Empty;
                mailExtractor.password = MailSuite.Support.Valuestore.Password;
                mailExtractor.Servername = string.Empty;

                // Getting input as native domain account or alias name
                mailExtractor.GetInput();

                // Connecting to the exchange server environment              
                mailExtractor.Connect(Service);

                // After Connect, the service and extractor are handed to EnumeratepublicFolders.
                // Any exception from the setup or that call is logged, not rethrown.
                EnumeratepublicFolders(mailExtractor, Service);
            }
            catch (Exception e)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetPublicFoldersList", e.Message);
            }
        }

        #endregion
    }
}
