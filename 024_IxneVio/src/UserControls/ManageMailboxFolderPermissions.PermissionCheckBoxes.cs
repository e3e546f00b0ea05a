/*
 * Keeps two sets of folder-access controls in step with named permission roles. For mailbox
 * folders, each Checked or UnChecked event on an access-right control first rebuilds a list of
 * right tokens from the radio buttons and checkboxes. It then builds a MailboxFolderPermissions
 * value from the same controls and looks it up in AllPermissionsList. CboPermission moves to the
 * matching role, or to the custom entry at index 9 with btnCustom shown. AllPermissionsList must
 * be filled by PreparePermissionList before those events fire, or every state counts as custom.
 * For public folders, the code fills per-role token lists and a list of PublicFolderPermissions
 * presets, and can clear the ten public-folder checkboxes.
 */
#pragma warning disable 1591

using System;
using System.Linq;

namespace IxneVio.UserControls
{
    public partial class ManageMailboxFolderPermissions
    {
        /// <summary>
        /// Sets each of the ten public-folder right checkboxes to false, so none is left checked or
        /// indeterminate. It does not touch ComboBoxPublicFolderPermission or any mailbox-folder
        /// control.
        /// </summary>
        public void Clearcheckbox()
        {
            checkboxCreateItems.IsChecked = false;
            checkboxCreateSubfolders.IsChecked = false;
            checkboxDeleteAll.IsChecked = false;
            checkboxDeleteOwn.IsChecked = false;
            checkboxEditall.IsChecked = false;
            checkboxFoldercontact.IsChecked = false;
            checkboxFoldervisible.IsChecked = false;
            checkboxReadItems.IsChecked = false;
            checkboxEditOwn.IsChecked = false;
            checkboxFolderOwner.IsChecked = false;
        }
        /// <summary>
        /// Rebuilds the public-folder role lists of right tokens. Each list is cleared before it is
        /// filled, so calling this again replaces the tokens instead of adding duplicates. The
        /// tokens mix lower case and mixed case ("CreateItems" beside "readitems"), so anything
        /// that compares against them has to use that exact spelling unless it ignores case. The
        /// sets grow from role to role: Author holds readitems, CreateItems, foldervisible,
        /// deleteown and editown, and Editor adds deleteall and editall to those five.
        /// </summary>
        public void ComboboxPermissionsCollection_PublicFolder()
        {
            try
            {

                // Reviewer can read items and see the folder but gets no create, edit or delete
                // token.
                Reviewer_Collections.Clear();
                Reviewer_Collections.Add("readitems");
                Reviewer_Collections.Add("foldervisible");
                Reviewer_Collections.Sort();
                // Contributor gets CreateItems and foldervisible but no readitems. It is the only
                // non-empty role list here without readitems.
                Contributor_Collections.Clear();
                Contributor_Collections.Add("CreateItems");
                Contributor_Collections.Add("foldervisible");
                Contributor_Collections.Sort();
                // Non-Editing Author is Reviewer plus CreateItems and deleteown, with no edit
                // token.
                NonEditingAuthor_Collections.Clear();
                NonEditingAuthor_Collections.Add("readitems");
                NonEditingAuthor_Collections.Add("CreateItems");
                NonEditingAuthor_Collections.Add("foldervisible");
                NonEditingAuthor_Collections.Add("deleteown");
                Contributor_Collections.Sort();
                Author_Collections.Clear();
                Author_Collections.Add("readitems");
                Author_Collections.Add("CreateItems");
                Author_Collections.Add("foldervisible");
                Author_Collections.Add("deleteown");
                Author_Collections.Add("editown");
                Author_Collections.Sort();
                // Editor has every token except subfolders, folderowner and foldercontact.
                Editor_Collections.Clear();
                Editor_Collections.Add("readitems");
                Editor_Collections.Add("CreateItems");
                Editor_Collections.Add("foldervisible");
                Editor_Collections.Add("deleteown");
                Editor_Collections.Add("editown");
                Editor_Collections.Add("deleteall");
                Editor_Collections.Add("editall");
                Editor_Collections.Sort();

                // Publishing Author has Author's five tokens plus deleteall and subfolders, but
                // not editall.
                PublishingAuthor_Collections.Clear();
                PublishingAuthor_Collections.Add("readitems");
                PublishingAuthor_Collections.Add("CreateItems");
                PublishingAuthor_Collections.Add("foldervisible");
                PublishingAuthor_Collections.Add("deleteown");
                PublishingAuthor_Collections.Add("editown");
                PublishingAuthor_Collections.Add("deleteall");
                PublishingAuthor_Collections.Add("subfolders");
                PublishingAuthor_Collections.Sort();

                // Publishing Editor holds every token Owner holds except folderowner and
                // foldercontact.
                PublishingEditor_collections.Clear();
                PublishingEditor_collections.Add("readitems");
                PublishingEditor_collections.Add("CreateItems");
                PublishingEditor_collections.Add("foldervisible");
                PublishingEditor_collections.Add("deleteown");
                PublishingEditor_collections.Add("editown");
                PublishingEditor_collections.Add("deleteall");
                PublishingEditor_collections.Add("editall");
                PublishingEditor_collections.Add("subfolders");
                PublishingAuthor_Collections.Sort();

                // Owner holds all ten tokens, one for each public-folder checkbox that
                // Clearcheckbox resets.
                Owner_Collections.Clear();
                Owner_Collections.Add("readitems");
                Owner_Collections.Add("CreateItems");
                Owner_Collections.Add("foldervisible");
                Owner_Collections.Add("deleteown");
                Owner_Collections.Add("editown");
                Owner_Collections.Add("deleteall");
                Owner_Collections.Add("editall");
                Owner_Collections.Add("subfolders");
                Owner_Collections.Add("folderowner");
                Owner_Collections.Add("foldercontact");
                Owner_Collections.Sort();
            }
            catch (Exception exception)
            {
                // A failure anywhere above is logged with the module and method name. Lists
                // already rebuilt before the failure keep their new contents, and the list being
                // filled at that moment may be left partly filled.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ComboboxPermissionsCollection_PublicFolder", exception.Message);
            }
        }
        public void Custom_permssion_ComboboxSelected()
        {

            if (ComboBoxPublicFolderPermission.Text == "Custom")
            {
                if (checkboxCreateItems.IsChecked == false && checkboxCreateSubfolders.IsChecked == false && checkboxDeleteAll.IsChecked == false && checkboxDeleteOwn.IsChecked == false && checkboxEditall.IsChecked == false && checkboxFoldercontact.IsChecked == false && checkboxFoldervisible.IsChecked == false && checkboxReadItems.IsChecked == false && checkboxEditOwn.IsChecked == false && checkboxFolderOwner.IsChecked == false)
                {

                }
            }
        }

        /// <summary>
        /// Runs when a mailbox-folder access-right control is checked and moves CboPermission to
        /// the preset that matches the new control state. For example, CreateItem and FoldVisible
        /// checked, everything else unchecked, and rdobtnDeleteNone and rdobtnReadNone selected
        /// gives a value equal only to ContributorPermissions. The combo box then moves to index 8
        /// and btnCustom stays hidden.
        /// </summary>
        private void CboBox_MBFolderAccessRights_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The flag stays raised while this handler changes CboPermission.SelectedIndex and
                // is lowered at the end. The reset is normally reached because each inner failure
                // is caught and logged first.
                disable_coboBox_selectionchanged = true;
                // While checkbox_Check_Uncheck_Disable is set, the handler only raises and lowers
                // the flag. The controls can then change without the token list or CboPermission
                // being updated.
                if (!checkbox_Check_Uncheck_Disable)
                {
                    try
                    {

                        // The token list is rebuilt first because that step also forces
                        // ChkbtnEditown to checked when EditAll is checked. The permission value
                        // built next reads ChkbtnEditown after that rule has been applied.
                        MailboxFolder_checked_Unchecked_Collection();
                        try
                        {
                            // Hidden first; only the custom branches below show it again, so a
                            // matched preset leaves it hidden.
                            btnCustom.Visibility = System.Windows.Visibility.Hidden;
                            MailboxFolderPermissions currentPermissions = new MailboxFolderPermissions();
                            // IsChecked is a nullable bool, so a checkbox in the indeterminate
                            // state makes this cast throw. The catch below then logs it, leaving
                            // CboPermission unchanged and btnCustom hidden.
                            currentPermissions.CreateItems = (bool)ChkbtnCreateItem.IsChecked;
                            currentPermissions.CreateSubFolders = (bool)ChkbtnCreateSubFold.IsChecked;
                            currentPermissions.EditAll = (bool)ChkbtnEditall.IsChecked;
                            currentPermissions.EditOwn = (bool)ChkbtnEditown.IsChecked;
                            currentPermissions.FolderContact = (bool)ChkbtnFoldContact.IsChecked;
                            currentPermissions.FolderOwner = (bool)ChkbtnFoldOwner.IsChecked;
                            currentPermissions.FolderVisible = (bool)ChkbtnFoldVisible.IsChecked;
                            // The delete radios map to one enum value. When neither Own nor All is
                            // selected the value is None, whether or not rdobtnDeleteNone is
                            // checked.
                            if (rdobtnDeleteown.IsChecked == true)
                            {
                                currentPermissions.DeleteAccess = MailboxFolderDeleteAccess.Own;
                            }
                            else if (rdobtnDeleteAll.IsChecked == true)
                            {
                                currentPermissions.DeleteAccess = MailboxFolderDeleteAccess.All;
                            }
                            else
                            {
                                currentPermissions.DeleteAccess = MailboxFolderDeleteAccess.None;
                            }
                            // The read radios are tested in this order. If none of the four is
                            // checked, ReadAccess keeps whatever default a new
                            // MailboxFolderPermissions has.
                            if (rdobtnReadFulldetails.IsChecked == true)
                            {
                                currentPermissions.ReadAccess = MailboxFolderReadAccess.FullDetails;
                            }
                            else if (rdobtnReadNone.IsChecked == true)
                            {
                                currentPermissions.ReadAccess = MailboxFolderReadAccess.None;
                            }
                            else if (rdobtnReadFreeBusy.IsChecked == true)
                            {
                                currentPermissions.ReadAccess = MailboxFolderReadAccess.FreeBusy;
                            }
                            else if (rdobtnReadFreeBusySubject.IsChecked == true)
                            {
                                currentPermissions.ReadAccess = MailboxFolderReadAccess.FreeBusySubject;
                            }
                            // Compares all nine access fields and ignores PermissionName. The
                            // eleven presets from PreparePermissionList each differ in at least
                            // one field, so while the list holds only those, at most one entry
                            // matches and taking the first match is unambiguous.
                            var query = AllPermissionsList.Cast<MailboxFolderPermissions>()
                                                          .Where(selectedPermission => ((selectedPermission.CreateItems == currentPermissions.CreateItems) &&
                                                                                        (selectedPermission.CreateSubFolders == currentPermissions.CreateSubFolders) &&
                                                                                        (selectedPermission.DeleteAccess == currentPermissions.DeleteAccess) &&
                                                                                        (selectedPermission.EditAll == currentPermissions.EditAll) &&
                                                                                        (selectedPermission.EditOwn == currentPermissions.EditOwn) &&
                                                                                          (selectedPermission.FolderContact == currentPermissions.FolderContact) &&
                                                                                          (selectedPermission.FolderOwner == currentPermissions.FolderOwner) &&
                                                                                          (selectedPermission.FolderVisible == currentPermissions.FolderVisible) &&
                                                                                          (selectedPermission.ReadAccess == currentPermissions.ReadAccess)));
                            // An empty AllPermissionsList also leads to the custom branch, because
                            // nothing can match.
                            if (query.ToList().Count > 0)
                            {

                                // Combo box positions are fixed by name here: 0 for none through 8
                                // for contributor, and 9 for custom. Reordering the items in
                                // CboPermission means changing these numbers too.
                                switch (query.ToList()[0].PermissionName)
                                {
                                    case "NonePermissions":
                                        CboPermission.SelectedIndex = 0;
                                        break;
                                    case "OwnerPermissions":
                                        CboPermission.SelectedIndex = 1;
                                        break;
                                    case "PublishingEditorPermissions":
                                        CboPermission.SelectedIndex = 2;
                                        break;
                                    case "EditorPermissions":
                                        CboPermission.SelectedIndex = 3;
                                        break;
                                    case "PublishingAuthorPermissions":
                                        CboPermission.SelectedIndex = 4;
                                        break;
                                    case "AuthorPermissions":
                                        CboPermission.SelectedIndex = 5;
                                        break;
                                    case "NonEditingAuthorPermissions":
                                        CboPermission.SelectedIndex = 6;
                                        break;
                                    case "ReviewerPermissions":
                                        CboPermission.SelectedIndex = 7;
                                        break;
                                    case "ContributorPermissions":
                                        CboPermission.SelectedIndex = 8;
                                        break;
                                    // FreeBusyPermissions and FreeBusySubjectPermissions have no
                                    // case of their own. A state matching either one lands here
                                    // and is shown as custom, with btnCustom visible.
                                    default:
                                        CboPermission.SelectedIndex = 9;
                                        btnCustom.Visibility = System.Windows.Visibility.Visible;
                                        break;
                                }
                            }
                            else
                            {
                                // No preset equals the current controls, so the combo box shows
                                // the custom entry and btnCustom becomes visible.
                                CboPermission.SelectedIndex = 9;
                                btnCustom.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                        catch (Exception ex)
                        {
                            // log write
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CboBox_MBFolderAccessRights_Checked", ex.Message);

                        }

                    }
                    catch (Exception ex)
                    {
                        // Catches failures from MailboxFolder_checked_Unchecked_Collection, which
                        // skip the preset lookup; the inner block logs its own failures.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CboBox_MBFolderAccessRights_Checked", ex.Message);
                    }
                }
                // Lowered on both paths, including when checkbox_Check_Uncheck_Disable skipped the
                // work.
                disable_coboBox_selectionchanged = false;
            }
            catch (Exception ex)
            {
                // log write
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CboBox_MBFolderAccessRights_Checked", ex.Message);
            }
        }


        /// <summary>
        /// Handles the unchecked event in the same way: it sets the same flag, rebuilds the tokens
        /// and looks up the preset. The difference is read access, which is taken only from
        /// rdobtnReadFulldetails, and any other read state counts as None. For example, unchecking
        /// EditOwn from Author's state (CreateItems, DeleteOwn, FullDetails, FolderVisible) leaves
        /// a value equal to NonEditingAuthorPermissions, so the combo box moves to index 6.
        /// </summary>
        private void CboBox_MBFolderAccessRights_UnChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Raised while CboPermission may be changed below and lowered at the end of the
                // handler.
                disable_coboBox_selectionchanged = true;
                // When checkbox_Check_Uncheck_Disable is set, no tokens are rebuilt and
                // CboPermission is left alone.
                if (!checkbox_Check_Uncheck_Disable)
                {
                    try
                    {

                        // Rebuilt before the value below is read, so the rule that EditAll forces
                        // EditOwn on is already reflected in ChkbtnEditown.
                        MailboxFolder_checked_Unchecked_Collection();
                        try
                        {
                            // Hidden first; only the custom branches show it again.
                            btnCustom.Visibility = System.Windows.Visibility.Hidden;
                            MailboxFolderPermissions currentPermissions = new MailboxFolderPermissions();
                            // An indeterminate checkbox makes this cast throw, and the failure is
                            // logged by the catch below.
                            currentPermissions.CreateItems = (bool)ChkbtnCreateItem.IsChecked;
                            currentPermissions.CreateSubFolders = (bool)ChkbtnCreateSubFold.IsChecked;
                            currentPermissions.EditAll = (bool)ChkbtnEditall.IsChecked;
                            currentPermissions.EditOwn = (bool)ChkbtnEditown.IsChecked;
                            currentPermissions.FolderContact = (bool)ChkbtnFoldContact.IsChecked;
                            currentPermissions.FolderOwner = (bool)ChkbtnFoldOwner.IsChecked;
                            currentPermissions.FolderVisible = (bool)ChkbtnFoldVisible.IsChecked;
                            // With neither Own nor All selected, the delete access falls back to
                            // None.
                            if (rdobtnDeleteown.IsChecked == true)
                            {
                                currentPermissions.DeleteAccess = MailboxFolderDeleteAccess.Own;
                            }
                            else if (rdobtnDeleteAll.IsChecked == true)
                            {
                                currentPermissions.DeleteAccess = MailboxFolderDeleteAccess.All;
                            }
                            else
                            {
                                currentPermissions.DeleteAccess = MailboxFolderDeleteAccess.None;
                            }
                            // A FreeBusy or FreeBusySubject selection gives None here. Such a
                            // state is then compared against presets whose ReadAccess is None, for
                            // example NonePermissions or ContributorPermissions.
                            if (rdobtnReadFulldetails.IsChecked == true)
                            {
                                currentPermissions.ReadAccess = MailboxFolderReadAccess.FullDetails;
                            }
                            else
                            {
                                currentPermissions.ReadAccess = MailboxFolderReadAccess.None;
                            }
                            // Same nine-field comparison as in the Checked handler; PermissionName
                            // takes no part in it.
                            var query = AllPermissionsList.Cast<MailboxFolderPermissions>()
                                                          .Where(selectedPermission => ((selectedPermission.CreateItems == currentPermissions.CreateItems) &&
                                                                                        (selectedPermission.CreateSubFolders == currentPermissions.CreateSubFolders) &&
                                                                                        (selectedPermission.DeleteAccess == currentPermissions.DeleteAccess) &&
                                                                                        (selectedPermission.EditAll == currentPermissions.EditAll) &&
                                                                                        (selectedPermission.EditOwn == currentPermissions.EditOwn) &&
                                                                                          (selectedPermission.FolderContact == currentPermissions.FolderContact) &&
                                                                                          (selectedPermission.FolderOwner == currentPermissions.FolderOwner) &&
                                                                                          (selectedPermission.FolderVisible == currentPermissions.FolderVisible) &&
                                                                                          (selectedPermission.ReadAccess == currentPermissions.ReadAccess)));
                            // No match, including when AllPermissionsList is empty, leads to the
                            // custom branch.
                            if (query.ToList().Count > 0)
                            {

                                // The indices here must stay in line with the Checked handler and
                                // with the item order in CboPermission.
                                switch (query.ToList()[0].PermissionName)
                                {
                                    case "NonePermissions":
                                        CboPermission.SelectedIndex = 0;
                                        break;
                                    case "OwnerPermissions":
                                        CboPermission.SelectedIndex = 1;
                                        break;
                                    case "PublishingEditorPermissions":
                                        CboPermission.SelectedIndex = 2;
                                        break;
                                    case "EditorPermissions":
                                        CboPermission.SelectedIndex = 3;
                                        break;
                                    case "PublishingAuthorPermissions":
                                        CboPermission.SelectedIndex = 4;
                                        break;
                                    case "AuthorPermissions":
                                        CboPermission.SelectedIndex = 5;
                                        break;
                                    case "NonEditingAuthorPermissions":
                                        CboPermission.SelectedIndex = 6;
                                        break;
                                    case "ReviewerPermissions":
                                        CboPermission.SelectedIndex = 7;
                                        break;
                                    case "ContributorPermissions":
                                        CboPermission.SelectedIndex = 8;
                                        break;
                                    // Any matched preset without a case of its own, such as
                                    // FreeBusyPermissions, is shown as custom.
                                    default:
                                        CboPermission.SelectedIndex = 9;
                                        btnCustom.Visibility = System.Windows.Visibility.Visible;
                                        break;
                                }
                            }
                            else
                            {
                                // Nothing matched, so the custom entry is selected and btnCustom
                                // is shown.
                                CboPermission.SelectedIndex = 9;
                                btnCustom.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                        catch (Exception ex)
                        {
                            // log write
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CboBox_MBFolderAccessRights_UnChecked", ex.Message);
                        }

                    }
                    catch (Exception ex)
                    {
                        // Logs a failure from MailboxFolder_checked_Unchecked_Collection; the
                        // lookup is then skipped.
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CboBox_MBFolderAccessRights_UnChecked", ex.Message);
                    }
                }
                // Lowered whether or not the lookup ran.
                disable_coboBox_selectionchanged = false;
            }
            catch (Exception ex)
            {
                // log write
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CboBox_MBFolderAccessRights_UnChecked", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds MBFolder_AccessWrites_Collections from scratch out of the mailbox-folder radios
        /// and checkboxes. It also keeps EditAll and EditOwn consistent on the controls themselves.
        /// Tokens are appended in a fixed order: read, delete, create items, create subfolder,
        /// edit, folder owner, folder contact, folder visible. For example, rdobtnReadFulldetails,
        /// rdobtnDeleteown, ChkbtnCreateItem and ChkbtnFoldVisible checked gives ReadFullDetails,
        /// DeleteOwn, CreateItems, FolderVisible.
        /// </summary>
        private void MailboxFolder_checked_Unchecked_Collection()
        {
            MBFolder_AccessWrites_Collections.Clear();
            bool isEditOwnChecked = false;
            // Only the None and FullDetails read radios add a token, so a FreeBusy or
            // FreeBusySubject selection leaves no read token in the list.
            if (rdobtnReadNone.IsChecked == true)
            {
                MBFolder_AccessWrites_Collections.Add("ReadNone");
            }
            if (rdobtnReadFulldetails.IsChecked == true)
            {
                MBFolder_AccessWrites_Collections.Add("ReadFullDetails");
            }
            // At most one delete token is expected, since the three delete radios are tested
            // separately and each adds its own token.
            if (rdobtnDeleteNone.IsChecked == true)
            {
                MBFolder_AccessWrites_Collections.Add("DeleteNone");
            }
            if (rdobtnDeleteown.IsChecked == true)
            {
                MBFolder_AccessWrites_Collections.Add("DeleteOwn");
            }
            if (rdobtnDeleteAll.IsChecked == true)
            {
                // The delete-all radio is recorded as "DeleteFullDetails", not as "DeleteAll".
                MBFolder_AccessWrites_Collections.Add("DeleteFullDetails");
            }
            if (ChkbtnCreateItem.IsChecked == true)
            {
                MBFolder_AccessWrites_Collections.Add("CreateItems");
            }
            if (ChkbtnCreateSubFold.IsChecked == true)
            {
                MBFolder_AccessWrites_Collections.Add("CreateSubfolder");
            }
            // A checked EditAll forces EditOwn checked and locks it, so the user cannot have
            // EditAll without EditOwn. EditOwn is added here and again below once ChkbtnEditown
            // reads as checked, so the list then holds "EditOwn" twice.
            if (ChkbtnEditall.IsChecked == true)
            {
                MBFolder_AccessWrites_Collections.Add("EditAll");
                MBFolder_AccessWrites_Collections.Add("EditOwn");
                ChkbtnEditown.IsEnabled = false;
                ChkbtnEditown.IsChecked = true;
            }
            // Unchecking EditAll unlocks EditOwn but does not change its checked state. If EditAll
            // had forced it on, it stays checked until the user clears it.
            if (ChkbtnEditall.IsChecked == false)
            {
                ChkbtnEditown.IsEnabled = true;

                isEditOwnChecked = false;
            }
            // ChkbtnEditown is read after the EditAll step, so a check forced there counts here.
            if (ChkbtnEditown.IsChecked == true)
            {
                isEditOwnChecked = true;
                MBFolder_AccessWrites_Collections.Add("EditOwn");
            }
            // Writes the value just read back to ChkbtnEditown. An indeterminate EditOwn becomes
            // unchecked; otherwise its state stays as it was.
            if (isEditOwnChecked)
            {
                ChkbtnEditown.IsChecked = true;
            }
            else
            {
                ChkbtnEditown.IsChecked = false;
            }
            // The folder flags each add one token on their own, independent of the other rights.
            if (ChkbtnFoldOwner.IsChecked == true)
            {
                MBFolder_AccessWrites_Collections.Add("FolderOwner");
            }
            if (ChkbtnFoldContact.IsChecked == true)
            {
                MBFolder_AccessWrites_Collections.Add("FolderContact");
            }
            if (ChkbtnFoldVisible.IsChecked == true)
            {
                MBFolder_AccessWrites_Collections.Add("FolderVisible");
            }
        }
        /// <summary>
        /// Refills AllPermissionsList with the eleven named mailbox-folder presets that the Checked
        /// and UnChecked handlers search. Clearing first keeps repeated calls from duplicating
        /// entries. Most later roles add rights to an earlier one: Author is NonEditingAuthor plus
        /// EditOwn, and PublishingEditor is Editor plus CreateSubFolders. The PermissionName
        /// strings must match the case labels in the handlers' switch statements for a match to
        /// reach its own combo box index.
        /// </summary>
        private void PreparePermissionList()
        {
            AllPermissionsList.Clear();

            // Every right off and ReadAccess None; this is the preset matched when all controls
            // are cleared and the None radios are selected.
            MailboxFolderPermissions nonePermissions = new MailboxFolderPermissions();
            nonePermissions.CreateItems = false;
            nonePermissions.CreateSubFolders = false;
            nonePermissions.DeleteAccess = MailboxFolderDeleteAccess.None;
            nonePermissions.EditAll = false;
            nonePermissions.EditOwn = false;
            nonePermissions.FolderContact = false;
            nonePermissions.FolderOwner = false;
            nonePermissions.FolderVisible = false;
            nonePermissions.ReadAccess = MailboxFolderReadAccess.None;
            nonePermissions.PermissionName = "NonePermissions";
            AllPermissionsList.Add(nonePermissions);

            // FreeBusy and FreeBusySubject below differ from the none preset only in ReadAccess.
            MailboxFolderPermissions FreeBusyPermissions = new MailboxFolderPermissions();
            FreeBusyPermissions.CreateItems = false;
            FreeBusyPermissions.CreateSubFolders = false;
            FreeBusyPermissions.EditAll = false;
            FreeBusyPermissions.EditOwn = false;
            FreeBusyPermissions.FolderContact = false;
            FreeBusyPermissions.FolderOwner = false;
            FreeBusyPermissions.FolderVisible = false;
            FreeBusyPermissions.DeleteAccess = MailboxFolderDeleteAccess.None;
            FreeBusyPermissions.ReadAccess = MailboxFolderReadAccess.FreeBusy;
            FreeBusyPermissions.PermissionName = "FreeBusyPermissions";
            AllPermissionsList.Add(FreeBusyPermissions);

            MailboxFolderPermissions FreeBusySubjectPermissions = new MailboxFolderPermissions();
            FreeBusySubjectPermissions.CreateItems = false;
            FreeBusySubjectPermissions.CreateSubFolders = false;
            FreeBusySubjectPermissions.EditAll = false;
            FreeBusySubjectPermissions.EditOwn = false;
            FreeBusySubjectPermissions.FolderContact = false;
            FreeBusySubjectPermissions.FolderOwner = false;
            FreeBusySubjectPermissions.FolderVisible = false;
            FreeBusySubjectPermissions.DeleteAccess = MailboxFolderDeleteAccess.None;
            FreeBusySubjectPermissions.ReadAccess = MailboxFolderReadAccess.FreeBusySubject;
            FreeBusySubjectPermissions.PermissionName = "FreeBusySubjectPermissions";
            AllPermissionsList.Add(FreeBusySubjectPermissions);

            // Contributor can create items and see the folder but has ReadAccess None.
            MailboxFolderPermissions ContributorPermissions = new MailboxFolderPermissions();
            ContributorPermissions.CreateItems = true;
            ContributorPermissions.CreateSubFolders = false;
            ContributorPermissions.DeleteAccess = MailboxFolderDeleteAccess.None;
            ContributorPermissions.EditAll = false;
            ContributorPermissions.EditOwn = false;
            ContributorPermissions.FolderContact = false;
            ContributorPermissions.FolderOwner = false;
            ContributorPermissions.FolderVisible = true;
            ContributorPermissions.ReadAccess = MailboxFolderReadAccess.None;
            ContributorPermissions.PermissionName = "ContributorPermissions";
            AllPermissionsList.Add(ContributorPermissions);

            // Reviewer reads full details and sees the folder, with nothing else granted.
            MailboxFolderPermissions ReviewerPermissions = new MailboxFolderPermissions();
            ReviewerPermissions.CreateItems = false;
            ReviewerPermissions.CreateSubFolders = false;
            ReviewerPermissions.DeleteAccess = MailboxFolderDeleteAccess.None;
            ReviewerPermissions.EditAll = false;
            ReviewerPermissions.EditOwn = false;
            ReviewerPermissions.FolderContact = false;
            ReviewerPermissions.FolderOwner = false;
            ReviewerPermissions.FolderVisible = true;
            ReviewerPermissions.ReadAccess = MailboxFolderReadAccess.FullDetails;
            ReviewerPermissions.PermissionName = "ReviewerPermissions";
            AllPermissionsList.Add(ReviewerPermissions);

            // Non-Editing Author is Reviewer plus CreateItems and DeleteAccess Own, still without
            // EditOwn.
            MailboxFolderPermissions NonEditingAuthorPermissions = new MailboxFolderPermissions();
            NonEditingAuthorPermissions.CreateItems = true;
            NonEditingAuthorPermissions.CreateSubFolders = false;
            NonEditingAuthorPermissions.DeleteAccess = MailboxFolderDeleteAccess.Own;
            NonEditingAuthorPermissions.EditAll = false;
            NonEditingAuthorPermissions.EditOwn = false;
            NonEditingAuthorPermissions.FolderContact = false;
            NonEditingAuthorPermissions.FolderOwner = false;
            NonEditingAuthorPermissions.FolderVisible = true;
            NonEditingAuthorPermissions.ReadAccess = MailboxFolderReadAccess.FullDetails;
            NonEditingAuthorPermissions.PermissionName = "NonEditingAuthorPermissions";
            AllPermissionsList.Add(NonEditingAuthorPermissions);

            MailboxFolderPermissions AuthorPermissions = new MailboxFolderPermissions();
            AuthorPermissions.CreateItems = true;
            AuthorPermissions.CreateSubFolders = false;
            AuthorPermissions.DeleteAccess = MailboxFolderDeleteAccess.Own;
            AuthorPermissions.EditAll = false;
            AuthorPermissions.EditOwn = true;
            AuthorPermissions.FolderContact = false;
            AuthorPermissions.FolderOwner = false;
            AuthorPermissions.FolderVisible = true;
            AuthorPermissions.ReadAccess = MailboxFolderReadAccess.FullDetails;
            AuthorPermissions.PermissionName = "AuthorPermissions";
            AllPermissionsList.Add(AuthorPermissions);

            // Publishing Author is Author plus CreateSubFolders; delete access stays Own.
            MailboxFolderPermissions PublishingAuthorPermissions = new MailboxFolderPermissions();
            PublishingAuthorPermissions.CreateItems = true;
            PublishingAuthorPermissions.CreateSubFolders = true;
            PublishingAuthorPermissions.DeleteAccess = MailboxFolderDeleteAccess.Own;
            PublishingAuthorPermissions.EditAll = false;
            PublishingAuthorPermissions.EditOwn = true;
            PublishingAuthorPermissions.FolderContact = false;
            PublishingAuthorPermissions.FolderOwner = false;
            PublishingAuthorPermissions.FolderVisible = true;
            PublishingAuthorPermissions.ReadAccess = MailboxFolderReadAccess.FullDetails;
            PublishingAuthorPermissions.PermissionName = "PublishingAuthorPermissions";
            AllPermissionsList.Add(PublishingAuthorPermissions);

            // Editor has DeleteAccess All and EditAll but no CreateSubFolders, so it is not a
            // superset of PublishingAuthor.
            MailboxFolderPermissions EditorPermissions = new MailboxFolderPermissions();
            EditorPermissions.CreateItems = true;
            EditorPermissions.CreateSubFolders = false;
            EditorPermissions.DeleteAccess = MailboxFolderDeleteAccess.All;
            EditorPermissions.EditAll = true;
            EditorPermissions.EditOwn = true;
            EditorPermissions.FolderContact = false;
            EditorPermissions.FolderOwner = false;
            EditorPermissions.FolderVisible = true;
            EditorPermissions.ReadAccess = MailboxFolderReadAccess.FullDetails;
            EditorPermissions.PermissionName = "EditorPermissions";
            AllPermissionsList.Add(EditorPermissions);

            MailboxFolderPermissions PublishingEditorPermissions = new MailboxFolderPermissions();
            PublishingEditorPermissions.CreateItems = true;
            PublishingEditorPermissions.CreateSubFolders = true;
            PublishingEditorPermissions.DeleteAccess = MailboxFolderDeleteAccess.All;
            PublishingEditorPermissions.EditAll = true;
            PublishingEditorPermissions.EditOwn = true;
            PublishingEditorPermissions.FolderContact = false;
            PublishingEditorPermissions.FolderOwner = false;
            PublishingEditorPermissions.FolderVisible = true;
            PublishingEditorPermissions.ReadAccess = MailboxFolderReadAccess.FullDetails;
            PublishingEditorPermissions.PermissionName = "PublishingEditorPermissions";
            AllPermissionsList.Add(PublishingEditorPermissions);

            // Owner is the only preset with FolderContact or FolderOwner set. Any state with
            // either one checked therefore matches Owner or no preset at all.
            MailboxFolderPermissions OwnerPermissions = new MailboxFolderPermissions();
            OwnerPermissions.CreateItems = true;
            OwnerPermissions.CreateSubFolders = true;
            OwnerPermissions.DeleteAccess = MailboxFolderDeleteAccess.All;
            OwnerPermissions.EditAll = true;
            OwnerPermissions.EditOwn = true;
            OwnerPermissions.FolderContact = true;
            OwnerPermissions.FolderOwner = true;
            OwnerPermissions.FolderVisible = true;
            OwnerPermissions.ReadAccess = MailboxFolderReadAccess.FullDetails;
            OwnerPermissions.PermissionName = "OwnerPermissions";
            AllPermissionsList.Add(OwnerPermissions);
        }

        /// <summary>
        /// Refills AllPublicPermissionsList with nine public-folder presets, clearing it first.
        /// Unlike the mailbox presets, delete rights are two separate booleans, DeleteAll and
        /// DeleteOwn, and read access is the single ReadItems boolean. Each preset's true fields
        /// line up with the token list of the same role built by
        /// ComboboxPermissionsCollection_PublicFolder.
        /// </summary>
        private void PreparePublicPermissionsList()
        {
            AllPublicPermissionsList.Clear();

            // All ten booleans false; the public-folder counterpart of a fully cleared checkbox
            // set.
            PublicFolderPermissions NonePublicFolderPermissions = new PublicFolderPermissions();
            NonePublicFolderPermissions.CreateItems = false;
            NonePublicFolderPermissions.CreateSubFolders = false;
            NonePublicFolderPermissions.DeleteAll = false;
            NonePublicFolderPermissions.DeleteOwn = false;
            NonePublicFolderPermissions.EditAll = false;
            NonePublicFolderPermissions.EditOwn = false;
            NonePublicFolderPermissions.FolderContact = false;
            NonePublicFolderPermissions.FolderOwner = false;
            NonePublicFolderPermissions.FolderVisible = false;
            NonePublicFolderPermissions.ReadItems = false;
            NonePublicFolderPermissions.PermissionName = "NonePermissions";
            AllPublicPermissionsList.Add(NonePublicFolderPermissions);

            // Reviewer sets only ReadItems and FolderVisible.
            PublicFolderPermissions ReviewerPublicFoderPermission = new PublicFolderPermissions();
            ReviewerPublicFoderPermission.CreateItems = false;
            ReviewerPublicFoderPermission.CreateSubFolders = false;
            ReviewerPublicFoderPermission.DeleteAll = false;
            ReviewerPublicFoderPermission.DeleteOwn = false;
            ReviewerPublicFoderPermission.EditAll = false;
            ReviewerPublicFoderPermission.EditOwn = false;
            ReviewerPublicFoderPermission.FolderContact = false;
            ReviewerPublicFoderPermission.FolderOwner = false;
            ReviewerPublicFoderPermission.FolderVisible = true;
            ReviewerPublicFoderPermission.ReadItems = true;
            ReviewerPublicFoderPermission.PermissionName = "ReviewerPermissions";
            AllPublicPermissionsList.Add(ReviewerPublicFoderPermission);

            // Contributor can create items and see the folder without ReadItems, matching its
            // token list.
            PublicFolderPermissions ContributorPermissions = new PublicFolderPermissions();
            ContributorPermissions.CreateItems = true;
            ContributorPermissions.CreateSubFolders = false;
            ContributorPermissions.DeleteAll = false;
            ContributorPermissions.DeleteOwn = false;
            ContributorPermissions.EditAll = false;
            ContributorPermissions.EditOwn = false;
            ContributorPermissions.FolderContact = false;
            ContributorPermissions.FolderOwner = false;
            ContributorPermissions.FolderVisible = true;
            ContributorPermissions.ReadItems = false;
            ContributorPermissions.PermissionName = "ContributorPermissions";
            AllPublicPermissionsList.Add(ContributorPermissions);

            // Non-Editing Author adds CreateItems and DeleteOwn to Reviewer's rights.
            PublicFolderPermissions NonEditingAuthorPermissions = new PublicFolderPermissions();
            NonEditingAuthorPermissions.CreateItems = true;
            NonEditingAuthorPermissions.CreateSubFolders = false;
            NonEditingAuthorPermissions.DeleteAll = false;
            NonEditingAuthorPermissions.DeleteOwn = true;
            NonEditingAuthorPermissions.EditAll = false;
            NonEditingAuthorPermissions.EditOwn = false;
            NonEditingAuthorPermissions.FolderContact = false;
            NonEditingAuthorPermissions.FolderOwner = false;
            NonEditingAuthorPermissions.FolderVisible = true;
            NonEditingAuthorPermissions.ReadItems = true;
            NonEditingAuthorPermissions.PermissionName = "NonEditingAuthorPermissions";
            AllPublicPermissionsList.Add(NonEditingAuthorPermissions);

            // Author is Non-Editing Author plus EditOwn.
            PublicFolderPermissions AuthorPublicFoder = new PublicFolderPermissions();
            AuthorPublicFoder.CreateItems = true;
            AuthorPublicFoder.CreateSubFolders = false;
            AuthorPublicFoder.DeleteAll = false;
            AuthorPublicFoder.DeleteOwn = true;
            AuthorPublicFoder.EditAll = false;
            AuthorPublicFoder.EditOwn = true;
            AuthorPublicFoder.FolderContact = false;
            AuthorPublicFoder.FolderOwner = false;
            AuthorPublicFoder.FolderVisible = true;
            AuthorPublicFoder.ReadItems = true;
            AuthorPublicFoder.PermissionName = "AuthorPermissions";
            AllPublicPermissionsList.Add(AuthorPublicFoder);

            // Editor sets both delete flags and both edit flags but not CreateSubFolders.
            PublicFolderPermissions EditorPublicFoder = new PublicFolderPermissions();
            EditorPublicFoder.CreateItems = true;
            EditorPublicFoder.CreateSubFolders = false;
            EditorPublicFoder.DeleteAll = true;
            EditorPublicFoder.DeleteOwn = true;
            EditorPublicFoder.EditAll = true;
            EditorPublicFoder.EditOwn = true;
            EditorPublicFoder.FolderContact = false;
            EditorPublicFoder.FolderOwner = false;
            EditorPublicFoder.FolderVisible = true;
            EditorPublicFoder.ReadItems = true;
            EditorPublicFoder.PermissionName = "EditorPermissions";
            AllPublicPermissionsList.Add(EditorPublicFoder);

            // Publishing Author sets both delete flags and CreateSubFolders but not EditAll.
            // Publishing Editor below differs from it only by EditAll.
            PublicFolderPermissions PublishingAuthorPublicFolder = new PublicFolderPermissions();
            PublishingAuthorPublicFolder.CreateItems = true;
            PublishingAuthorPublicFolder.CreateSubFolders = true;
            PublishingAuthorPublicFolder.DeleteAll = true;
            PublishingAuthorPublicFolder.DeleteOwn = true;
            PublishingAuthorPublicFolder.EditAll = false;
            PublishingAuthorPublicFolder.EditOwn = true;
            PublishingAuthorPublicFolder.FolderContact = false;
            PublishingAuthorPublicFolder.FolderOwner = false;
            PublishingAuthorPublicFolder.FolderVisible = true;
            PublishingAuthorPublicFolder.ReadItems = true;
            PublishingAuthorPublicFolder.PermissionName = "PublishingAuthorPermissions";
            AllPublicPermissionsList.Add(PublishingAuthorPublicFolder);

            PublicFolderPermissions PublishingEditorPublicFolder = new PublicFolderPermissions();
            PublishingEditorPublicFolder.CreateItems = true;
            PublishingEditorPublicFolder.CreateSubFolders = true;
            PublishingEditorPublicFolder.DeleteAll = true;
            PublishingEditorPublicFolder.DeleteOwn = true;
            PublishingEditorPublicFolder.EditAll = true;
            PublishingEditorPublicFolder.EditOwn = true;
            PublishingEditorPublicFolder.FolderContact = false;
            PublishingEditorPublicFolder.FolderOwner = false;
            PublishingEditorPublicFolder.FolderVisible = true;
            PublishingEditorPublicFolder.ReadItems = true;
            PublishingEditorPublicFolder.PermissionName = "PublishingEditorPermissions";
            AllPublicPermissionsList.Add(PublishingEditorPublicFolder);

            // Owner sets all ten booleans true, matching the ten tokens in the Owner list.
            PublicFolderPermissions OwnerPublicFolderPermissions = new PublicFolderPermissions();
            OwnerPublicFolderPermissions.CreateItems = true;
            OwnerPublicFolderPermissions.CreateSubFolders = true;
            OwnerPublicFolderPermissions.DeleteAll = true;
            OwnerPublicFolderPermissions.DeleteOwn = true;
            OwnerPublicFolderPermissions.EditAll = true;
            OwnerPublicFolderPermissions.EditOwn = true;
            OwnerPublicFolderPermissions.FolderContact = true;
            OwnerPublicFolderPermissions.FolderOwner = true;
            OwnerPublicFolderPermissions.FolderVisible = true;
            OwnerPublicFolderPermissions.ReadItems = true;
            OwnerPublicFolderPermissions.PermissionName = "OwnerPermissions";
            AllPublicPermissionsList.Add(OwnerPublicFolderPermissions);
        }
    }
}
#pragma warning restore 1591
