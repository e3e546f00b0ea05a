using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using ExchangeMailExtractor;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;

namespace IxneVio.UserControls
{
    public partial class ManageMailboxFolderPermissions
    {
        /// <summary>The system's default proxy (ChartingReportOne's, which also sets it as the process's default).</summary>
        private WebProxy setProxy()
        {
            return ChartingReportOne.setProxy();
        }

        /// <summary>
        /// Points the service at the mailbox and binds its Junk Email folder: true when the account
        /// may impersonate that mailbox.
        /// </summary>
        private bool CheckImpersonation(ExchangeService exchgService, string smtpAddress)
        {
            try
            {
                exchgService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
                try
                {
                    exchgService.HttpHeaders.Remove("X-AnchorMailbox");
                    exchgService.HttpHeaders.Add("X-AnchorMailbox", smtpAddress);
                }
                catch { }
                Folder.Bind(exchgService, WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation", ex.Message);
                return false;
            }
        }

        /// <summary>"5C00..." gives its bytes (ChartingReportOne's).</summary>
        private static byte[] HexStringToByteArray(string HexString)
        {
            return ChartingReportOne.HexStringToByteArray(HexString);
        }

        /// <summary>
        /// The top public folders become the tree's roots, each with a placeholder that loads its
        /// subfolders when it is expanded (through recordsTable, which maps a folder's name to its
        /// id). A root's tag is user|path|name|id|class, as the subfolders' are.
        /// </summary>
        private void EnumeratepublicFolders(ExchangeMail mailExtractor, ExchangeService Service)
        {
            try
            {
                DataTable folders = new DataTable();
                folders.Columns.Add("Folder Name");
                folders.Columns.Add("Folder Id");
                Dispatcher.Invoke(() => tvwMailboxFolders.Items.Clear());
                foreach (Folder folder in Service.FindFolders(WellKnownFolderName.PublicFoldersRoot, new FolderView(Int32.MaxValue)).Folders)
                {
                    folders.Rows.Add(folder.DisplayName, folder.Id.ToString());
                    Dispatcher.Invoke(() =>
                    {
                        TreeViewItem node = new TreeViewItem { Header = folder.DisplayName, Tag = string.Format("{0}|\\{1}|{1}|{2}|{3}", Valuestore.UserName, folder.DisplayName, folder.Id, folder.FolderClass) };
                        node.Expanded += tvwMailboxFolders_Expanded;
                        node.Items.Add(new TreeViewItem { Header = "   Collecting folders...", Tag = string.Format("rootnode|{0}|{0}", folder.DisplayName) });
                        tvwMailboxFolders.Items.Add(node);
                    });
                }
                recordsTable = folders;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumeratepublicFolders", ex.Message);
            }
        }

        private void tvwMailboxFolders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            LoadFolderPermissions();
        }

        private void btnRefreshPermission_Click(object sender, RoutedEventArgs e)
        {
            LoadFolderPermissions();
        }

        /// <summary>
        /// Lists the users who hold rights on the selected folder (Get-MailboxFolderPermission, or
        /// Get-PublicFolderClientPermission for a public folder) with their level as the
        /// permission list names it; rights that make no level are Custom. Nothing pending is
        /// kept: the list is the folder's as it stands.
        /// </summary>
        private void LoadFolderPermissions()
        {
            TreeViewItem item = tvwMailboxFolders.SelectedItem as TreeViewItem;
            if (item == null || item.Tag == null || item.Tag.ToString().StartsWith("rootnode|") || item.Tag.ToString().StartsWith("emptynode|"))
                return;
            bool publicFolder = ManagerModuleSelectedFeatureText == "Public Folder Permissions";
            string[] tag = item.Tag.ToString().Split('|');
            string identity = !publicFolder ? tag[0] : tag[1].Contains("\\") ? tag[1] : "\\" + tag[1];
            Runspace session = null;
            try
            {
                if (!Valuestore.UseMFA)
                {
                    Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, "https://outlook.office365.com/powershell-liveid/", out session, null, "");
                }
                else if (Valuestore.RegularRunspace == null || Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Broken || Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                {
                    string message = string.Empty;
                    Common.ConnectToMFA(ref message, out session, "");
                    Valuestore.RegularRunspace = session;
                }
                else
                {
                    session = Valuestore.RegularRunspace;
                }
                if (session.RunspaceStateInfo.State == RunspaceState.BeforeOpen)
                    session.Open();
                Pipeline pipeline = session.CreatePipeline();
                Command command = new Command(publicFolder ? "Get-PublicFolderClientPermission" : "Get-MailboxFolderPermission");
                command.Parameters.Add("Identity", identity);
                pipeline.Commands.Add(command);
                ComboBox levels = publicFolder ? ComboBoxPublicFolderPermission : CboPermission;
                Listviewcollection = new ObservableCollection<ListViewPermission>();
                foreach (PSObject permission in pipeline.Invoke())
                {
                    string user = permission.Properties["User"].Value.ToString();
                    object value = permission.Properties["AccessRights"].Value;
                    value = value is PSObject ? ((PSObject)value).BaseObject : value;
                    List<string> rights = value is string ? new List<string> { (string)value } : ((IEnumerable)value).Cast<object>().Select(right => right.ToString()).ToList();
                    string level = "Custom";
                    if (rights.Count == 1)
                    {
                        string right = rights[0] == "AvailabilityOnly" ? "Free/Busy time" : rights[0] == "LimitedDetails" ? "Free/Busy time, subject, location" : rights[0];
                        ComboBoxItem named = levels.Items.Cast<ComboBoxItem>().FirstOrDefault(entry => string.Equals(entry.Content.ToString().Replace(" ", string.Empty), right.Replace(" ", string.Empty), StringComparison.OrdinalIgnoreCase));
                        level = named != null ? named.Content.ToString() : level;
                    }
                    Listviewcollection.Add(new ListViewPermission { Tag = string.Format("{0} | {1}", user, level), MBName = user, MBPermissionLevel = level, SelectedPermissions = level == "Custom" ? rights : null });
                }
                PermissionsToRemove = new ObservableCollection<ListViewPermission>();
                lvwSelectedUsers.ItemsSource = Listviewcollection;
                GrdPermissions.IsEnabled = true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadFolderPermissions", ex.Message);
            }
            finally
            {
                if (!Valuestore.UseMFA && session != null)
                    session.Dispose();
            }
        }

        /// <summary>
        /// The chosen user's level is shown in the permission list (which ticks its rights).
        /// </summary>
        private void lvwSelectedUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListViewPermission selected = lvwSelectedUsers.SelectedItem as ListViewPermission;
            if (selected == null)
                return;
            lvselected = selected;
            CurrentSelectedName = lvselected.MBName;
            ComboBox levels = ManagerModuleSelectedFeatureText == "Public Folder Permissions" ? ComboBoxPublicFolderPermission : CboPermission;
            ComboBoxItem level = levels.Items.Cast<ComboBoxItem>().FirstOrDefault(entry => entry.Content.ToString() == lvselected.MBPermissionLevel);
            levels.SelectedItem = level;
        }

        /// <summary>
        /// A public folder level ticks its rights and becomes the chosen user's level.
        /// </summary>
        private void ComboBoxPublicFolderPermission_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selection = ComboBoxPublicFolderPermission.SelectedItem as ComboBoxItem;
            if (selection == null)
                return;
            PublicFolderPermissions role = AllPublicPermissionsList.FirstOrDefault(permission => string.Equals(permission.PermissionName, selection.Content.ToString().Replace(" ", string.Empty) + "Permissions", StringComparison.OrdinalIgnoreCase));
            if (role != null && !disable_coboBox_selectionchanged)
            {
                checkbox_Check_Uncheck_Disable = true;
                checkboxReadItems.IsChecked = role.ReadItems;
                checkboxCreateItems.IsChecked = role.CreateItems;
                checkboxCreateSubfolders.IsChecked = role.CreateSubFolders;
                checkboxEditOwn.IsChecked = role.EditOwn;
                checkboxEditall.IsChecked = role.EditAll;
                checkboxDeleteOwn.IsChecked = role.DeleteOwn;
                checkboxDeleteAll.IsChecked = role.DeleteAll;
                checkboxFolderOwner.IsChecked = role.FolderOwner;
                checkboxFoldercontact.IsChecked = role.FolderContact;
                checkboxFoldervisible.IsChecked = role.FolderVisible;
                checkbox_Check_Uncheck_Disable = false;
            }
            if (lvwSelectedUsers.SelectedItem is ListViewPermission)
            {
                ((ListViewPermission)lvwSelectedUsers.SelectedItem).MBPermissionLevel = selection.Content.ToString();
                blnIsApplyChanges = true;
            }
        }

        private void PublicFolder_ChkBox_Checked(object sender, RoutedEventArgs e)
        {
            MatchPublicFolderLevel();
        }

        private void PublicFolder_ChkBox_UnChecked(object sender, RoutedEventArgs e)
        {
            MatchPublicFolderLevel();
        }

        /// <summary>
        /// Ticked rights that make a standard public folder level select it; any other set is
        /// Custom.
        /// </summary>
        private void MatchPublicFolderLevel()
        {
            if (checkbox_Check_Uncheck_Disable)
                return;
            PublicFolderPermissions role = AllPublicPermissionsList.FirstOrDefault(permission => permission.ReadItems == (checkboxReadItems.IsChecked == true) && permission.CreateItems == (checkboxCreateItems.IsChecked == true)
                && permission.CreateSubFolders == (checkboxCreateSubfolders.IsChecked == true) && permission.EditOwn == (checkboxEditOwn.IsChecked == true) && permission.EditAll == (checkboxEditall.IsChecked == true)
                && permission.DeleteOwn == (checkboxDeleteOwn.IsChecked == true) && permission.DeleteAll == (checkboxDeleteAll.IsChecked == true) && permission.FolderOwner == (checkboxFolderOwner.IsChecked == true)
                && permission.FolderContact == (checkboxFoldercontact.IsChecked == true) && permission.FolderVisible == (checkboxFoldervisible.IsChecked == true));
            string level = role == null ? "Custom" : role.PermissionName.Substring(0, role.PermissionName.Length - "Permissions".Length);
            disable_coboBox_selectionchanged = true;
            ComboBoxPublicFolderPermission.SelectedItem = ComboBoxPublicFolderPermission.Items.Cast<ComboBoxItem>().FirstOrDefault(entry => string.Equals(entry.Content.ToString().Replace(" ", string.Empty), level, StringComparison.OrdinalIgnoreCase))
                ?? cboItemCustom;
            disable_coboBox_selectionchanged = false;
        }
    }
}
