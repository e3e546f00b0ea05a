/*
 * Handles the permission editor of a WPF control for mailbox and public folder permissions, in one
 * of two modes picked by comparing ManagerModuleSelectedFeatureText with "Public Folder
 * Permissions". The user picker and the remove button edit Listviewcollection and
 * PermissionsToRemove and set blnIsApplyChanges. The apply button disables the UI and fills
 * SelectedFolderPath with the selected tree folder on the UI thread. When "apply to subfolders" is
 * checked, a background task connects to Exchange Web Services and adds every subfolder to the
 * same dictionary before the apply routine runs. Subfolder collection and the apply routine must
 * run in that order, because the apply step reads the filled dictionary.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Threading.Tasks;
using System.Net;
using System.Collections.Generic;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using System.DirectoryServices;
using System.Security.Principal;
using Microsoft.Exchange.WebServices.Data;
using System.Data;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Controls;
using System.Data.SQLite;
using Pelvera.Office.Application.Webcontrols;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using MigratePermission;

namespace IxneVio.UserControls
{
    /// <summary>
    /// Interaction logic for ManageMailboxFolderPermissions.xaml
    /// </summary>
    public partial class ManageMailboxFolderPermissions : UserControl
    {

        #region Methods
        /// <summary>
        /// Rebuilds lvselected.SelectedPermissions from scratch, so the last call reflects only the
        /// boxes ticked at that moment. IsChecked is a nullable bool, so an indeterminate (null)
        /// box counts as unticked. The FolderPermission argument is not read.
        /// </summary>
        private void CustomFolderPermissions(string FolderPermission)
        {
            try
            {
                lvselected.SelectedPermissions = new List<string>();
                // Mailbox mode reads the rdobtn/Chkbtn controls and public folder mode reads the
                // checkbox* controls, so each mode must keep its own set of controls in step with
                // its permission names.
                if (ManagerModuleSelectedFeatureText != "Public Folder Permissions")
                {
                    // The "None" read and delete radio buttons add nothing, so choosing them
                    // leaves ReadItems and the Delete* rights out of the list.
                    if (rdobtnReadFulldetails.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("ReadItems");
                    }
                    if (ChkbtnCreateItem.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("CreateItems");
                    }
                    if (ChkbtnCreateSubFold.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("CreateSubfolders");
                    }
                    if (ChkbtnEditown.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("EditOwnedItems");
                    }
                    if (ChkbtnEditall.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("EditAllItems");
                    }
                    if (rdobtnDeleteown.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("DeleteOwnedItems");
                    }
                    if (rdobtnDeleteAll.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("DeleteAllItems");
                    }
                    if (ChkbtnFoldOwner.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("FolderOwner");
                    }
                    if (ChkbtnFoldContact.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("FolderContact");
                    }
                    if (ChkbtnFoldVisible.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("FolderVisible");
                    }
                }
                else
                {
                    // Same ten right names as mailbox mode, but added in a different order, so the
                    // list order differs between modes for the same choices.
                    if (checkboxCreateItems.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("CreateItems");
                    }
                    if (checkboxReadItems.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("ReadItems");
                    }
                    if (checkboxCreateSubfolders.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("CreateSubfolders");
                    }
                    if (checkboxEditOwn.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("EditOwnedItems");
                    }
                    if (checkboxEditall.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("EditAllItems");
                    }
                    if (checkboxFolderOwner.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("FolderOwner");
                    }
                    if (checkboxFoldercontact.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("FolderContact");
                    }
                    if (checkboxFoldervisible.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("FolderVisible");
                    }
                    if (checkboxDeleteOwn.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("DeleteOwnedItems");
                    }
                    if (checkboxDeleteAll.IsChecked == true)
                    {
                        lvselected.SelectedPermissions.Add("DeleteAllItems");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CustomFolderPermissions", ex.Message);
            }
        }
        /// <summary>
        /// Only clears IsChecked on the mailbox-mode read, delete, write and other controls;
        /// enabling them is left to GroupBoxEnabledDisabledChange, and the public folder checkboxes
        /// are not touched.
        /// </summary>
        private void SetAllPermissionsDisabled()
        {
            try
            {
                rdobtnReadNone.IsChecked = false;
                rdobtnReadFulldetails.IsChecked = false;
                rdobtnDeleteNone.IsChecked = false;
                rdobtnDeleteown.IsChecked = false;
                rdobtnDeleteAll.IsChecked = false;
                ChkbtnCreateItem.IsChecked = false;
                ChkbtnCreateSubFold.IsChecked = false;
                ChkbtnEditown.IsChecked = false;
                ChkbtnEditall.IsChecked = false;
                ChkbtnFoldOwner.IsChecked = false;
                ChkbtnFoldContact.IsChecked = false;
                ChkbtnFoldVisible.IsChecked = false;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetAllPermissionsDisabled", ex.Message);
            }
        }
        /// <summary>
        /// Lets the user edit the four permission groups only for the "None" and "Custom" levels;
        /// any other level locks them.
        /// </summary>
        private void GroupBoxEnabledDisabledChange(string permission)
        {
            try
            {
                // The comparison ignores case, so "custom" also unlocks the groups; a null level
                // matches neither string and so disables the groups.
                if (string.Equals("None", permission, StringComparison.InvariantCultureIgnoreCase) || string.Equals("Custom", permission, StringComparison.InvariantCultureIgnoreCase))
                {
                    grpRead.IsEnabled = true;
                    grpDelete.IsEnabled = true;
                    grpWrite.IsEnabled = true;
                    grpOther.IsEnabled = true;
                }
                else
                {
                    grpRead.IsEnabled = false;
                    grpDelete.IsEnabled = false;
                    grpWrite.IsEnabled = false;
                    grpOther.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GroupBoxEnabledDisabledChange", ex.Message);
            }
        }

        #endregion Methods

        #region Userpicker

        /// <summary>
        /// Opens the recipient picker and adds each picked recipient that is not yet listed, with
        /// the "None" level.
        /// </summary>
        private void btnAddUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowDialog blocks until the picker closes, so Recipientcollection is read only
                // after the user finishes choosing.
                UserPickerMain userPicker = new UserPickerMain(false);
                userPicker.Reports = 0;
                userPicker.MailboxReport = true;
                userPicker.UseUsers = true;
                userPicker.Owner = System.Windows.Application.Current.MainWindow;
                userPicker.UserName = MailSuite.Support.Valuestore.UserName;
                userPicker.Password = MailSuite.Support.Valuestore.Password;
                userPicker.ShowDialog();
                // The shared RecipientCollection is reset before the result is read, so cancelling
                // the picker leaves it empty rather than holding the previous selection.
                MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
                int intPrivilege = 0;
                if (userPicker.Recipientcollection != null)
                {
                    if (userPicker.Recipientcollection.Count > 0)
                    {
                        MailSuite.Support.Valuestore.RecipientCollection = userPicker.Recipientcollection;
                        foreach (var selecteduser in userPicker.Recipientcollection)
                        {
                            // Value[0] of each recipient is used as the displayed name and in the
                            // tag, e.g. "Alex | None"; the tag is what btnRemoveUser_Click matches
                            // on later.
                            string tag = string.Format("{0} | {1}", selecteduser.Value[0], "None");
                            ListViewPermission listviewpremissions = new ListViewPermission { Tag = tag, MBName = selecteduser.Value[0], MBPermissionLevel = "None" };
                            // Duplicates are detected by MBName only, so a recipient already
                            // listed under any level is skipped and keeps its current level.
                            if (Listviewcollection.Cast<ListViewPermission>().Where(permission => permission.MBName == selecteduser.Value[0]).ToList().Count == 0)
                            {
                                intPrivilege++;
                                Listviewcollection.Add(listviewpremissions);
                                blnIsApplyChanges = true;
                            }
                            try
                            {
                                // A recipient removed earlier and then picked again is taken out
                                // of PermissionsToRemove, so applying does not delete the entry
                                // just restored; this runs even when the name was already in the
                                // list.
                                IEnumerable<ListViewPermission> usertodelete = PermissionsToRemove.Cast<ListViewPermission>().Where(permission => permission.MBName == selecteduser.Value[0]);
                                if (usertodelete.ToList().Count > 0)
                                {
                                    PermissionsToRemove.Remove(usertodelete.ToList()[0]);
                                    blnIsApplyChanges = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddUser_Click_remove", ex.Message);
                            }
                        }
                    }
                    // Selects the last row, which after an addition is the newest recipient.
                    if (lvwSelectedUsers.Items.Count > 0)
                    {
                        lvwSelectedUsers.SelectedIndex = lvwSelectedUsers.Items.Count - 1;
                    }
                }
                // intPrivilege counts only recipients actually added, so the checkboxes are reset
                // only when at least one new row appeared.
                if (intPrivilege != 0)
                {
                    Clearcheckbox();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddUser_Click", ex.Message);
            }
        }
        /// <summary>
        /// Moves the selected row from Listviewcollection to PermissionsToRemove so the removal
        /// happens on the next apply.
        /// </summary>
        private void btnRemoveUser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lvwSelectedUsers.Items.Count > 0)
                {
                    int selectedindex = 0;
                    // With nothing selected, no row is removed and selectedindex stays 0, so the
                    // rebinding below just selects the first row.
                    if (lvwSelectedUsers.SelectedItems.Count > 0)
                    {
                        selectedindex = lvwSelectedUsers.SelectedIndex;
                        ListViewPermission selectedperm = lvwSelectedUsers.SelectedItem as ListViewPermission;
                        // The row is found again by its Tag string, so two rows with equal tags
                        // resolve to the first one.
                        IEnumerable<ListViewPermission> toremoveItem = lvwSelectedUsers.Items.Cast<ListViewPermission>().Where(permission => permission.Tag.ToString() == selectedperm.Tag.ToString());
                        if (toremoveItem.ToList().Count > 0)
                        {
                            // The "Default" and "Anonymous" entries are refused with a message and
                            // the method returns before any list changes.
                            if (toremoveItem.ToList()[0].MBName == "Default" || toremoveItem.ToList()[0].MBName == "Anonymous")
                            {
                                MessageBox.Show("You can't remove permissions named Anonymous or Default.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                            // The row is recorded for removal before it leaves the visible list,
                            // so the apply step still knows which user to strip.
                            PermissionsToRemove.Add(toremoveItem.ToList()[0]);
                            Listviewcollection.Remove(toremoveItem.ToList()[0]);
                            blnIsApplyChanges = true;
                        }
                    }
                    // Setting ItemsSource to null and back forces the ListView to rebind and show
                    // the changed collection.
                    lvwSelectedUsers.ItemsSource = null;
                    lvwSelectedUsers.ItemsSource = Listviewcollection;
                    // Keeps the same index if a row still sits there, else the one before it; e.g.
                    // removing the 3rd of 3 rows leaves 2 rows, so index 1 is selected, and
                    // removing the only row gives -1, which clears the selection.
                    if (lvwSelectedUsers.Items.Count > selectedindex)
                    {
                        lvwSelectedUsers.SelectedIndex = selectedindex;
                    }
                    else
                    {
                        lvwSelectedUsers.SelectedIndex = selectedindex - 1;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRemoveUser_Click", ex.Message);
            }
        }
        #endregion Userpicker

        #region Buttons

        /// <summary>
        /// Applies the edited permissions to the selected folder and, if asked, to all its
        /// subfolders, with the UI locked while the Exchange work runs on a background task.
        /// </summary>
        private async void btnApplyPermissions_Click(object sender, RoutedEventArgs e)
        {
            // Runs before the try block, so an exception thrown here is not logged by this
            // handler's catch and the UI is never locked.
            Custom_permssion_ComboboxSelected();
            try
            {
                // The pending-change flag is cleared at the start, so it stays false even if the
                // apply later fails.
                blnIsApplyChanges = false;
                SetUIControlsVisibility(false);
                // The handler already runs on the UI thread, so this Invoke runs at once and the
                // controls, tree item and dictionary are all set before Task.Run starts.
                this.Dispatcher.Invoke(() =>
                {
                    if (chkApplytoSubfolders.IsChecked == true)
                    {
                        blnIsSubfolder = true;
                    }
                    else
                    {
                        blnIsSubfolder = false;
                    }
                    CircularProgressBar progressbar = new CircularProgressBar();
                    PnlApplyLoading.Children.Clear();
                    PnlApplyLoading.Children.Insert(0, progressbar);
                    // Set after SetUIControlsVisibility(false), which turns GrdPermissions back
                    // on, so the grid stays locked only because this line runs later.
                    GrdPermissions.IsEnabled = false;
                    var item = tvwMailboxFolders.SelectedItem as TreeViewItem;

                    string foldpath = string.Empty;
                    if (ManagerModuleSelectedFeatureText == "Public Folder Permissions")
                    {
                        // The tree item tag is a '|'-separated string; public folder mode uses
                        // parts 1 and 3 and needs at least four parts, or the index throws and the
                        // catch below logs it.
                        string[] tag = item.Tag.ToString().Split('|');
                        // A path with no backslash gets one in front; e.g. a tag "a|Projects|b|c"
                        // gives the key "\Projects" with values {"Projects", "c"}.
                        if (!tag[1].Contains("\\"))
                        {
                            foldpath = string.Format("{0}{1}", "\\", tag[1]);
                        }
                        else
                        {
                            foldpath = tag[1];
                        }
                        // A fresh dictionary per apply keeps folders from an earlier apply from
                        // being processed again.
                        SelectedFolderPath = new Dictionary<string, string[]>();
                        SelectedFolderPath.Add(foldpath, new string[] { tag[1], tag[3] });
                    }
                    else
                    {
                        // Mailbox mode keys the dictionary by part 0 and stores parts 1 and 2;
                        // GetAllSubfolders later reads value 0 as a folder id and value 1 as the
                        // mailbox name.
                        string[] tag = item.Tag.ToString().Split('|');
                        foldpath = tag[0];
                        SelectedFolderPath = new Dictionary<string, string[]>();
                        SelectedFolderPath.Add(foldpath, new string[] { tag[1], tag[2] });
                    }
                });
                // Exchange calls run off the UI thread; an exception thrown inside comes back
                // through await into the catch below, which re-enables the UI.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    if (ManagerModuleSelectedFeatureText == "Public Folder Permissions")
                    {
                        if (blnIsSubfolder)
                        {
                            // Subfolders are added to SelectedFolderPath before the apply routine
                            // runs; if collecting them throws, the apply routine is skipped for
                            // this click.
                            ConnecttoExchangeMailExtractor(SelectedFolderPath.ToList()[0]);
                        }
                        AddPublicFolderPermissions();
                    }
                    else
                    {
                        if (blnIsSubfolder)
                        {
                            ConnecttoExchangeMailExtractor(SelectedFolderPath.ToList()[0]);
                        }
                        SetMailboxFolderPermissions();
                    }
                });
                // Reached only on success; the failure path re-enables the controls in the catch.
                SetUIControlsVisibility(true);
                // The success message is shown only when e is non-null, so a call with a null e
                // applies silently.
                if (e != null)
                {
                    if (ManagerModuleSelectedFeatureText != "Public Folder Permissions")
                    {
                        MessageBox.Show("Mailbox Folder Permissions are modified successfully.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK);
                    }
                    else
                    {
                        MessageBox.Show("Public Folder Permissions are modified successfully.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnApplyPermissions_Click", ex.Message);
                SetUIControlsVisibility(true);
            }
            finally
            {
                try
                {
                    // The runspace is released after every apply unless MFA is in use; errors
                    // while releasing it are ignored.
                    if (!MailSuite.Support.Valuestore.UseMFA && runspace != null)
                    {
                        runspace.Dispose();
                        runspace.Close();
                        runspace = null;
                    }

                }
                catch { }
            }
        }
        /// <summary>
        /// Turns the tree and the action buttons on or off together and shows the loading panel
        /// only while they are off.
        /// </summary>
        private void SetUIControlsVisibility(bool IsChecked)
        {
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    tvwMailboxFolders.IsEnabled = IsChecked;
                    btnRefreshMailbox.IsEnabled = IsChecked;
                    btnAddUser.IsEnabled = IsChecked;
                    btnRemoveUser.IsEnabled = IsChecked;
                    btnRefreshPermission.IsEnabled = IsChecked;
                    btnApplyPermissions.IsEnabled = IsChecked;
                    // GrdPermissions is always turned on here, whatever the flag; callers that
                    // want the grid locked must disable it after this call.
                    GrdPermissions.IsEnabled = true;
                    if (IsChecked)
                    {
                        PnlApplyLoading.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        PnlApplyLoading.Visibility = Visibility.Visible;
                    }
                });
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SetUIControlsVisibility", ex.Message);
            }
        }
        #endregion Buttons

        #region PowerShell
        /// <summary>
        /// Builds an EWS connection with the stored credentials and collects the subfolders of the
        /// selected folder into SelectedFolderPath for the current mode.
        /// </summary>
        private void ConnecttoExchangeMailExtractor(KeyValuePair<string, string[]> selectedpath)
        {
            try
            {
                ExchangeMailExtractor.ExchangeMail mailExtractor = new ExchangeMailExtractor.ExchangeMail();
                ExchangeService Service = new ExchangeService();
                string Exchangeversion = string.Empty;
                string Servername = string.Empty;
                // Uses the same stored user name and password as the user picker, with the proxy
                // from setProxy.
                Service.Credentials = new WebCredentials(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
                Service.WebProxy = setProxy();
                Service.TraceEnabled = true;
                Service.EnableScpLookup = false;
                // The endpoint is fixed and SCP lookup is off, so no autodiscover lookup is used
                // to find the server.
                Service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                mailExtractor.Exchangeversion = Exchangeversion;
                mailExtractor.Username = MailSuite.Support.Valuestore.UserName;
                mailExtractor.Domainname = string.Empty;
                mailExtractor.password = MailSuite.Support.Valuestore.Password;
                mailExtractor.Servername = Servername;
                // The extractor gets empty version, domain and server values and is called with
                // GetInput and then Connect on the service built above.
                mailExtractor.GetInput();
                mailExtractor.Connect(Service);
                if (ManagerModuleSelectedFeatureText == "Public Folder Permissions")
                {
                    GetListofPublicfolders_Subfolder(mailExtractor, Service, selectedpath);
                }
                else
                {
                    GetAllSubfolders(mailExtractor, Service, selectedpath);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnecttoExchangeMailExtractor", ex.Message);
                // Rethrows after logging so the background task in btnApplyPermissions_Click stops
                // before the apply routine.
                throw;
            }
        }
        /// <summary>
        /// Adds every folder below the selected mailbox folder, or below the mailbox's message
        /// root, to SelectedFolderPath, with keys in the form "mailbox:path".
        /// </summary>
        private void GetAllSubfolders(ExchangeMailExtractor.ExchangeMail mailExtractor, ExchangeService Service, KeyValuePair<string, string[]> selectedpath)
        {
            try
            {
                string ExchangeMailboxname = selectedpath.Value[1];
                // When CheckImpersonation approves, the service acts as the target mailbox, found
                // by SMTP address, and the anchor header names that mailbox.
                if (CheckImpersonation(Service, ExchangeMailboxname))
                {
                    Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, ExchangeMailboxname);
                    try
                    {
                        // The header is removed before it is added so a second call does not hit
                        // an existing key; any error is ignored.
                        Service.HttpHeaders.Remove("X-AnchorMailbox");
                        Service.HttpHeaders.Add("X-AnchorMailbox", ExchangeMailboxname);
                    }
                    catch { }
                }
                else
                {
                    // Clears impersonation so calls run as the signed-in account.
                    Service.ImpersonatedUserId = null;
                }
                // The extended string property is added to the first-class set so each folder's
                // Load returns the value later turned into the path key.
                ExtendedPropertyDefinition testpropDef = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                PropertySet propset = new PropertySet(BasePropertySet.FirstClassProperties);
                propset.Add(testpropDef);
                FindFoldersResults findResults = null;
                // One page of Int32.MaxValue entries with deep traversal returns every nested
                // folder in a single FindFolders call, with no paging loop.
                FolderView fv = new FolderView(Int32.MaxValue);
                fv.Traversal = FolderTraversal.Deep;
                fv.PropertySet = propset;
                // A key equal to the trimmed mailbox name means the mailbox itself was picked, so
                // the search starts at the message folder root instead of at the folder id in
                // value 0.
                if (string.Equals(ExchangeMailboxname.Trim(), selectedpath.Key, StringComparison.InvariantCultureIgnoreCase))
                {
                    findResults = Service.FindFolders(WellKnownFolderName.MsgFolderRoot, fv);
                }
                else
                {
                    findResults = Service.FindFolders(new FolderId(selectedpath.Value[0]), fv);
                }
                // Errors are caught per folder, so one failed Load or duplicate key skips only
                // that folder.
                foreach (Folder folder in findResults.Folders)
                {
                    try
                    {
                        propset.Add(testpropDef);
                        object folderpath = null;
                        folder.Load(propset);
                        folder.TryGetProperty(testpropDef, out folderpath);
                        // The path string is turned into UTF-16 bytes, written as dashed hex,
                        // every "FE-FF" pair is replaced with "5C-00", and the dashes are removed;
                        // the hex is then turned back into bytes and decoded. If the property was
                        // missing, the null string throws and the folder is skipped.
                        string fpPathString = Encoding.Unicode.GetString(HexStringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)folderpath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                        // Value 0 is the EWS folder id and value 1 the mailbox, matching the entry
                        // for the selected folder; a key that is already present throws and is
                        // logged.
                        SelectedFolderPath.Add(ExchangeMailboxname + ":" + fpPathString, new string[] { folder.Id.ToString(), ExchangeMailboxname });
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAllSubfolders - FolderColl", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAllSubfolders", ex.Message);
                // Rethrown so ConnecttoExchangeMailExtractor and the apply task also stop.
                throw;
            }
        }
        /// <summary>
        /// Collects the public folders below the folder whose id is in value 1 of the selected
        /// entry, then walks each one's children through Subfolders_of_subfolders_Permissions.
        /// </summary>
        private void GetListofPublicfolders_Subfolder(ExchangeMailExtractor.ExchangeMail mailExtractor, ExchangeService Service, KeyValuePair<string, string[]> selectedpath)
        {
            try
            {
                string ExchangeMailboxname = selectedpath.Value[1];
                FindFoldersResults findResults = null;
                ExtendedPropertyDefinition testpropDef = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                PropertySet propset = new PropertySet(BasePropertySet.FirstClassProperties);
                propset.Add(testpropDef);
                FolderView fv = new FolderView(Int32.MaxValue);
                // No traversal is set, so this call returns only the direct children; deeper
                // levels come from the recursion below.
                findResults = Service.FindFolders(new FolderId(ExchangeMailboxname), fv);
                if (findResults != null)
                {
                    foreach (Folder folders in findResults.Folders)
                    {
                        try
                        {
                            propset.Add(testpropDef);
                            object folderpathup = null;
                            folders.Load(propset);
                            folders.TryGetProperty(testpropDef, out folderpathup);
                            string folderuploadpath = Encoding.Unicode.GetString(HexStringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)folderpathup)).Replace("FE-FF", "5C-00").Replace("-", "")));
                            // Public folder entries store the display name and folder id, in that
                            // order, keyed by the converted path alone.
                            SelectedFolderPath.Add(folderuploadpath, new string[] { folders.DisplayName, folders.Id.ToString() });
                            collectionofolderandid folderIDpath = new collectionofolderandid
                            {
                                Folderpath = folderuploadpath,
                                Folder = folders.DisplayName,
                                Folderid = folders.Id.ToString(),
                            };
                            // Each folder is also recorded in Listof_subfolders_Id_path so the
                            // recursive step can find its id again from its path.
                            Listof_subfolders_Id_path.Add(folderIDpath);
                            if (findResults.Folders != null)
                            {
                                // Recurses with this folder's path; the id lookup there depends on
                                // the entry added just above.
                                Subfolders_of_subfolders_Permissions(Service, folders, ref SelectedFolderPath, ref Listof_subfolders_Id_path, folderuploadpath);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetListofPublicfolders_Subfolder ", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetListofPublicfolders_Subfolder", ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Finds the id for a path in the recorded list, lists that folder's direct children,
        /// records each one and recurses into it, so the walk stops at folders without children.
        /// </summary>
        private void Subfolders_of_subfolders_Permissions(ExchangeService Service, Folder SubfolderName, ref Dictionary<string, string[]> SelectedFolderPath, ref List<collectionofolderandid> Listof_subfolders_Id_path, string fpPathString)
        {
            try
            {
                string selectedSubfolderpath = fpPathString;
                string ActualfolderId = string.Empty;
                // The whole list is scanned and the last entry with a matching path wins; with no
                // match ActualfolderId stays empty and the FindFolders call below fails into the
                // outer catch.
                foreach (collectionofolderandid folderpath in Listof_subfolders_Id_path)
                {
                    try
                    {
                        if (selectedSubfolderpath == folderpath.Folderpath)
                        {
                            ActualfolderId = folderpath.Folderid.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Subfolders_of_subfolders_Permissions", ex.Message);
                    }
                }
                ExtendedPropertyDefinition testpropDef = new ExtendedPropertyDefinition(0x66B5, MapiPropertyType.String);
                PropertySet propset = new PropertySet(BasePropertySet.FirstClassProperties);
                propset.Add(testpropDef);
                FindFoldersResults findResults = null;
                FolderView fv = new FolderView(Int32.MaxValue);
                // Default traversal returns only direct children, which is why each child is
                // visited through a recursive call.
                findResults = Service.FindFolders(new FolderId(ActualfolderId), fv);
                try
                {
                    foreach (Folder folder in findResults.Folders)
                    {
                        try
                        {
                            propset.Add(testpropDef);
                            object folderpath = null;
                            folder.Load(propset);
                            folder.TryGetProperty(testpropDef, out folderpath);
                            // Same hex conversion as in GetAllSubfolders, so keys from every level
                            // use the same path form.
                            string slashfolderpath = Encoding.Unicode.GetString(HexStringToByteArray(BitConverter.ToString(Encoding.Unicode.GetBytes((string)folderpath)).Replace("FE-FF", "5C-00").Replace("-", "")));
                            SelectedFolderPath.Add(slashfolderpath, new string[] { folder.DisplayName, folder.Id.ToString() });
                            collectionofolderandid folderIDpath = new collectionofolderandid
                            {
                                Folderpath = slashfolderpath,
                                Folder = folder.DisplayName,
                                Folderid = folder.Id.ToString(),
                            };
                            Listof_subfolders_Id_path.Add(folderIDpath);
                            // Each child is added to the list before this call, so the recursive
                            // lookup finds its id; a child whose key was already in the dictionary
                            // throws before this call and is not walked.
                            Subfolders_of_subfolders_Permissions(Service, SubfolderName, ref SelectedFolderPath, ref Listof_subfolders_Id_path, slashfolderpath);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Subfolders_of_subfolders_Permissions", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Subfolders_of_subfolders_Permissions", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Unlike the callers above, this method logs and does not rethrow, so a failure in
                // one branch still lets the rest of the walk and the apply step run.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Subfolders_of_subfolders_Permissions", ex.Message);
            }
        }
        #endregion PowerShell
    }
}
