/*
 * Code-behind for a WPF page where the user picks whether to grant or remove folder permissions
 * and, when granting, picks a named permission level. Choosing a level in the combo box runs
 * permissionsChanged. It sets the detail check boxes and radio buttons to that level's fixed
 * pattern of rights, locks or unlocks those controls, and stores the level name in
 * FolderPermission. The grant and remove radio handlers keep GrantPermissions and
 * RemovePermissions mutually exclusive and switch the permission-level group on or off. The public
 * fields hold the page's choices as plain values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for PgMBFolderPermission.xaml
    /// </summary>
    public partial class PgMBFolderPermission : Page
    {
        const string pageCookieName = @"MBFolderPermissions";
        public List<string> SelectedFolders = new List<string>();
        /// <summary>
        /// Both flags start false, so until one of the radio handlers runs, neither grant nor
        /// remove is chosen.
        /// </summary>
        public bool GrantPermissions = false;
        public bool RemovePermissions = false;
        /// <summary>
        /// Stays empty until a level is picked; afterwards holds the picked level's text without
        /// spaces.
        /// </summary>
        public string FolderPermission = string.Empty;
        public PgMBFolderPermission()
        {
            // Builds the controls declared in the XAML; every named control used by the handlers
            // below exists only after this call.
            this.InitializeComponent();
        }

        /// <summary>
        /// Has the SelectionChanged signature. It compares the selected item's text
        /// case-insensitively against a fixed list of level names, and the first match decides the
        /// control pattern. Text matching no name leaves every control as it was, but
        /// FolderPermission is still updated below.
        /// </summary>
        void permissionsChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assumes the selection is a ComboBoxItem with non-null content; the cast or the
            // Content access throws otherwise.
            ComboBoxItem item=(ComboBoxItem)cbPermissions.SelectedItem;
            // "None" clears every right but, unlike all other levels, leaves the detail groups
            // enabled, so the user can build a custom set from scratch.
            if (string.Compare("None", item.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                rdoFolderVisible.IsChecked = true;
                rdoReadItems.IsChecked = false;
                rdoFolderVisibleOnly.IsChecked = true;
                rdoReadItemsOnly.IsChecked = false;
                rdoItemsOnlyCreateAllSubFolders.IsChecked = false;
                chkReadItems.IsChecked = false;
                chkCreateItems.IsChecked = false;
                chkEditOwned.IsChecked = false;
                chkDeleteOwned.IsChecked = false;
                chkDeleteAll.IsChecked = false;
                chkEditAll.IsChecked = false;
                chkCreateSubFolder.IsChecked = false;

                // These enables undo the disabling done by the named levels. Returning to "None"
                // is the only way back to editable detail controls.
                chkEditAll.IsEnabled = true;
                chkEditOwned.IsEnabled = true;
                gbItemPermissions.IsEnabled = true;
                gbFolderPermissions.IsEnabled = true;
                gbFolderContactPermissions.IsEnabled = true;
                gbTasks.IsEnabled = true;
            }
            else if (string.Compare("Owner", item.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // "Owner" checks every right check box and the read-items and
                // create-all-subfolders radio options.
                rdoFolderVisible.IsChecked = false;
                rdoReadItems.IsChecked = true;
                rdoFolderVisibleOnly.IsChecked = false;
                rdoReadItemsOnly.IsChecked = false;
                rdoItemsOnlyCreateAllSubFolders.IsChecked = true;
                rdoReadItems.IsChecked = true;
                rdoItemsOnlyCreateAllSubFolders.IsChecked = true;
                chkReadItems.IsChecked = true;
                chkCreateItems.IsChecked = true;
                chkEditOwned.IsChecked = true;
                chkDeleteOwned.IsChecked = true;
                chkDeleteAll.IsChecked = true;
                chkEditAll.IsChecked = true;
                chkCreateSubFolder.IsChecked = true;

                // Disabling the groups keeps the displayed pattern fixed while a named level is
                // selected.
                chkEditAll.IsEnabled = false;
                chkEditOwned.IsEnabled = false;
                gbItemPermissions.IsEnabled = false;
                gbFolderPermissions.IsEnabled = false;
                gbFolderContactPermissions.IsEnabled = false;
                gbTasks.IsEnabled = false;
            }
            else if (string.Compare("Publishing Editor", item.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // "Publishing Editor" matches Owner except that Delete All and Edit All are
                // unchecked.
                rdoFolderVisible.IsChecked = false;
                rdoReadItems.IsChecked = true;
                rdoFolderVisibleOnly.IsChecked = false;
                rdoReadItemsOnly.IsChecked = false;
                rdoItemsOnlyCreateAllSubFolders.IsChecked = true;
                chkReadItems.IsChecked = true;
                chkCreateItems.IsChecked = true;
                chkEditOwned.IsChecked = true;
                chkDeleteOwned.IsChecked = true;
                chkDeleteAll.IsChecked = false;
                chkEditAll.IsChecked = false;
                chkCreateSubFolder.IsChecked = true;

                // For the Owner, Publishing Editor and Editor levels, Edit Owned is disabled; the
                // later levels leave it enabled.
                chkEditAll.IsEnabled = false;
                chkEditOwned.IsEnabled = false;
                gbItemPermissions.IsEnabled = false;
                gbFolderPermissions.IsEnabled = false;
                gbFolderContactPermissions.IsEnabled = false;
                gbTasks.IsEnabled = false;
            }
            else if (string.Compare("Editor", item.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // "Editor" is Publishing Editor with Create Items also unchecked.
                rdoFolderVisible.IsChecked = false;
                rdoReadItems.IsChecked = true;
                rdoFolderVisibleOnly.IsChecked = false;
                rdoReadItemsOnly.IsChecked = false;
                rdoItemsOnlyCreateAllSubFolders.IsChecked = true;
                chkReadItems.IsChecked = true;
                chkCreateItems.IsChecked = false;
                chkEditOwned.IsChecked = true;
                chkDeleteOwned.IsChecked = true;
                chkDeleteAll.IsChecked = false;
                chkEditAll.IsChecked = false;
                chkCreateSubFolder.IsChecked = true;

                chkEditAll.IsEnabled = false;
                chkEditOwned.IsEnabled = false;
                gbItemPermissions.IsEnabled = false;
                gbFolderPermissions.IsEnabled = false;
                gbFolderContactPermissions.IsEnabled = false;
                gbTasks.IsEnabled = false;
            }
            else if (string.Compare("Publishing Author", item.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // "Publishing Author" switches to the read-items-only radio option and drops
                // Delete Owned, keeping Create Items and Edit Owned.
                rdoFolderVisible.IsChecked = false;
                rdoReadItems.IsChecked = true;
                rdoFolderVisibleOnly.IsChecked = false;
                rdoReadItemsOnly.IsChecked = true;
                rdoItemsOnlyCreateAllSubFolders.IsChecked = false;
                chkReadItems.IsChecked = true;
                chkCreateItems.IsChecked = true;
                chkEditOwned.IsChecked = true;
                chkDeleteOwned.IsChecked = false;
                chkDeleteAll.IsChecked = false;
                chkEditAll.IsChecked = false;
                chkCreateSubFolder.IsChecked = true;

                chkEditAll.IsEnabled = false;
                // Edit Owned stays enabled here and in the remaining levels, while Edit All and
                // the groups are disabled.
                chkEditOwned.IsEnabled = true;
                gbItemPermissions.IsEnabled = false;
                gbFolderPermissions.IsEnabled = false;
                gbFolderContactPermissions.IsEnabled = false;
                gbTasks.IsEnabled = false;
            }
            else if (string.Compare("Author", item.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // "Author" is Publishing Author with Create Items unchecked.
                rdoFolderVisible.IsChecked = false;
                rdoReadItems.IsChecked = true;
                rdoFolderVisibleOnly.IsChecked = false;
                rdoReadItemsOnly.IsChecked = true;
                rdoItemsOnlyCreateAllSubFolders.IsChecked = false;
                chkReadItems.IsChecked = true;
                chkCreateItems.IsChecked = false;
                chkEditOwned.IsChecked = true;
                chkDeleteOwned.IsChecked = false;
                chkDeleteAll.IsChecked = false;
                chkEditAll.IsChecked = false;
                chkCreateSubFolder.IsChecked = true;

                chkEditAll.IsEnabled = false;
                chkEditOwned.IsEnabled = true;
                gbItemPermissions.IsEnabled = false;
                gbFolderPermissions.IsEnabled = false;
                gbFolderContactPermissions.IsEnabled = false;
                gbTasks.IsEnabled = false;
            }
            else  if (string.Compare("Nonediting Author", item.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // "Nonediting Author" is Author with Edit Owned also unchecked; only Read Items
                // and Create Subfolder remain checked.
                rdoFolderVisible.IsChecked = false;
                rdoReadItems.IsChecked = true;
                rdoFolderVisibleOnly.IsChecked = false;
                rdoReadItemsOnly.IsChecked = true;
                rdoItemsOnlyCreateAllSubFolders.IsChecked = false;
                chkReadItems.IsChecked = true;
                chkCreateItems.IsChecked = false;
                chkEditOwned.IsChecked = false;
                chkDeleteOwned.IsChecked = false;
                chkDeleteAll.IsChecked = false;
                chkEditAll.IsChecked = false;
                chkCreateSubFolder.IsChecked = true;

                chkEditAll.IsEnabled = false;
                chkEditOwned.IsEnabled = true;
                gbItemPermissions.IsEnabled = false;
                gbFolderPermissions.IsEnabled = false;
                gbFolderContactPermissions.IsEnabled = false;
                gbTasks.IsEnabled = false;
            }
            else if(string.Compare("Reviewer", item.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // "Reviewer" checks the read-items and folder-visible-only radio options, but
                // among the check boxes only Create Subfolder stays checked.
                rdoFolderVisible.IsChecked = false;
                rdoReadItems.IsChecked = true;
                rdoFolderVisibleOnly.IsChecked = true;
                rdoReadItemsOnly.IsChecked = false;
                rdoItemsOnlyCreateAllSubFolders.IsChecked = false;
                chkReadItems.IsChecked = false;
                chkCreateItems.IsChecked = false;
                chkEditOwned.IsChecked = false;
                chkDeleteOwned.IsChecked = false;
                chkDeleteAll.IsChecked = false;
                chkEditAll.IsChecked = false;
                chkCreateSubFolder.IsChecked = true;

                chkEditAll.IsEnabled = false;
                chkEditOwned.IsEnabled = true;
                gbItemPermissions.IsEnabled = false;
                gbFolderPermissions.IsEnabled = false;
                gbFolderContactPermissions.IsEnabled = false;
                gbTasks.IsEnabled = false;
            }
            else if(string.Compare("Contributor", item.Content.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // "Contributor" checks the folder-visible radio options, with Read Items and
                // Create Subfolder as the checked boxes.
                rdoFolderVisible.IsChecked = true;
                rdoReadItems.IsChecked = false;
                rdoFolderVisibleOnly.IsChecked = true;
                rdoReadItemsOnly.IsChecked = false;
                rdoItemsOnlyCreateAllSubFolders.IsChecked = false;
                chkReadItems.IsChecked = true;
                chkCreateItems.IsChecked = false;
                chkEditOwned.IsChecked = false;
                chkDeleteOwned.IsChecked = false;
                chkDeleteAll.IsChecked = false;
                chkEditAll.IsChecked = false;
                chkCreateSubFolder.IsChecked = true;

                chkEditAll.IsEnabled = false;
                chkEditOwned.IsEnabled = true;
                gbItemPermissions.IsEnabled = false;
                gbFolderPermissions.IsEnabled = false;
                gbFolderContactPermissions.IsEnabled = false;
                gbTasks.IsEnabled = false;
            }
            // Runs after whichever branch matched, or after none, so the stored name always
            // follows the current selection.
            FolderPermission = item.Content.ToString();
            // Removes every space, e.g. "Publishing Editor" becomes "PublishingEditor" and
            // "Nonediting Author" becomes "NonEditingAuthor" only if the item text had that
            // casing; casing is kept as displayed.
            FolderPermission = FolderPermission.Replace(" ", string.Empty);
        }

        /// <summary>
        /// Handler for the grant choice. It clears the remove flag so that at most one flag is
        /// true, and enables the level group because granting needs a level.
        /// </summary>
        void grantPermissionsChecked(object sender, RoutedEventArgs e)
        {
            GrantPermissions = true;
            RemovePermissions = false;
            gbPermissionLevels.IsEnabled = true;
        }

        void removePermissionsChecked(object sender, RoutedEventArgs e)
        {
            // Removal needs no level, so the level group is disabled. FolderPermission and the
            // detail controls keep whatever the last level selection set.
            RemovePermissions = true;
            GrantPermissions = false;
            gbPermissionLevels.IsEnabled = false;
        }
    }
}
