/*
 * Checks the deprovisioning options ticked on the form, saves the chosen options as a template,
 * and creates or launches the deprovision task. ValidatingAllInputs goes through the options in a
 * fixed order and stops at the first failed check. It shows a message box, opens the failing
 * section and returns false through the shared blnValidate field. While it runs, it also writes
 * per-user entries into the replacement list and the address dictionaries, which later task saving
 * can read. TaskCreation then writes the template, builds the task XML and either asks for
 * schedule credentials or starts the runner executable. SaveTemplate uses the same template folder
 * and file-name rule that the validator checks against.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Windows;
using System.Data.SQLite;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MailSuite.Support;
using System.Collections.Generic;
using System.Threading.Tasks;

using SPOnlineReporter;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;

namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// Interaction logic for ManageDeprovisionUsers.xaml
    /// </summary>
    public partial class ManageDeprovisionUsers : System.Windows.Controls.UserControl
    {
        #region Functions

        /// <summary>
        /// Returns false at the first failed check and true when every ticked option passes. Only
        /// options whose checkbox IsChecked is exactly true are looked at, so an indeterminate
        /// (null) box counts as unticked. Each early return skips all later options, so a user who
        /// gets past one error may then meet the next.
        /// </summary>
        private bool ValidatingAllInputs()
        {
            // Both flags are fields and are reset on every call, so no result from an earlier run
            // carries over.
            blnValidate = true;
            // Becomes true as soon as any recognised option is ticked. The method's return value
            // does not depend on it; it only records that at least one option was chosen.
            blnValidateChecked = false;

            try
            {
                if (ChkResetuserpassword.IsChecked == true)
                {
                    blnValidateChecked = true;
                    if (blnValidate == false)
                        return blnValidate;
                }

                if (ChkRemovemobiledevices.IsChecked == true)
                {
                    blnValidateChecked = true;
                }

                if (ChkRemoveLicenses.IsChecked == true)
                {
                    blnValidateChecked = true;
                }

                // The template name is checked here, before any task work, because SaveTemplate
                // later writes to this same path without checking for an existing file.
                if (chkSaveTemplate.IsChecked == true)
                {
                    // The name is trimmed both here and in SaveTemplate. For example, "  Leavers "
                    // resolves to "<log folder>\DeprovisionTemplates\Leavers.xml" in both places.
                    if (txtTemplateName.Text.Trim() != "")
                    {
                        string LogDir = Common.getLogFOlder();

                        if (File.Exists($"{LogDir}\\{"DeprovisionTemplates"}\\{txtTemplateName.Text.Trim()}.xml"))
                        {
                            blnValidateChecked = true;
                            blnValidate = false;
                            MessageBox.Show("The entered template name already exists. Enter a new name and try again", "Create Template", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        else
                        {
                            blnValidateChecked = true;
                        }
                    }
                    else
                    {
                        blnValidateChecked = true;
                        blnValidate = false;
                        MessageBox.Show("Template name cannot be empty. Enter a name and try again", "Create Template", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                    // If saving the template fails, none of the later options are checked.
                    if (blnValidate == false)
                        return blnValidate;
                }

                // Unlike the checks above, this block reads and changes controls, so it runs
                // through the Dispatcher.
                if (ChkReplacementAccount.IsChecked == true)
                {
                    blnValidateChecked = true;

                    // Dispatcher.Invoke runs synchronously on the UI thread and waits until the
                    // lambda finishes. That is why blnValidate, which is set inside the lambda,
                    // can be read safely on the next lines.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (!string.IsNullOrEmpty(txtDisplayName.Text.Trim()) && !string.IsNullOrEmpty(txtUserName.Text.Trim()))
                        {
                            // Replacement details for the list's user are saved only when both the
                            // display name and the user name are filled in. The check below looks
                            // at every stored entry, not just this user's.
                            SaveReplaceDetails(ListUser(lbxSelectedUsers));
                        }
                        // This counts every stored replacement entry. If details were saved
                        // earlier for another user, the check passes even when the current boxes
                        // are empty.
                        if (UserReplaceAdditionalDetailsClass.Count == 0)
                        {
                            MessageBox.Show("Enter the required field to proceed.", "Replace user account", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            ReplacementAccountGrid.IsEnabled = true;
                            ExpReplacementAccounts.IsExpanded = true;
                            blnValidate = false;
                        }
                    }));

                    // Each option block follows the same pattern: set the flag inside the Invoke,
                    // then return from outside it, because a return inside the lambda would only
                    // leave the lambda.
                    if (blnValidate == false)
                        return blnValidate;

                }

                if (ChkGrantFullAccessforadmin.IsChecked == true)
                {
                    blnValidateChecked = true;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        // An empty profile text means no Run As profile is chosen. The item count
                        // then picks the message: "select one" when profiles exist, and "create
                        // one in Outlook" when the list is empty.
                        if (cboGrantaccesstoOutlookProfiles.Text == "")
                        {
                            if (cboGrantaccesstoOutlookProfiles.Items.Count > 0)
                            {
                                MessageBox.Show("Select an Outlook profile in Run As to perform export operation.", "Assign Permission", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                blnValidate = false;
                            }
                            else
                            {
                                MessageBox.Show("PST Export feature requires at least one Office 365 User/Profile to be configured in Microsoft Outlook. Create a profile and then proceed with the task creation", "Create Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                blnValidate = false;
                            }
                        }
                    }));

                    if (blnValidate == false)
                        return blnValidate;
                }

                if (ChkArchiveUserMailbox.IsChecked == true)
                {
                    blnValidateChecked = true;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Same profile rule as the full-access option. When a profile is chosen,
                        // the list of mailboxes that lack permission for it is checked as well.
                        if (cboArchiveUserOutlookProfiles.Text == "")
                        {
                            if (cboArchiveUserOutlookProfiles.Items.Count > 0)
                            {
                                MessageBox.Show("Select an Outlook profile in Run As to perform export operation.", "Archive User Mailbox", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                blnValidate = false;
                            }
                            else
                            {
                                MessageBox.Show("PST Export feature requires at least one Office 365 User/Profile to be configured in Microsoft Outlook. Create a profile and then proceed with the task creation", "Create Task", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                blnValidate = false;
                            }
                        }

                        else if (lstArchiveMissingUsers.Items.Count > 0)
                        {
                            // The task is blocked while any mailbox is still listed as lacking
                            // Full Access for the chosen Run As user.
                            MessageBox.Show("Assign Full Access Rights for the selected 'Run As' user in the listed mailboxes and run the task once the permissions are applied and takes effect in Office 365", "Add Permissions", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            blnValidate = false;
                        }

                        // The export path must be non-empty and must name an existing directory.
                        // The directory is only checked for existence, not for write access.
                        if (blnValidate == true && txtExportLocation.Text.Trim() == "")
                        {
                            MessageBox.Show("Export path cannot be empty", "Export Location", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            blnValidate = false;
                        }
                        else if (!System.IO.Directory.Exists(txtExportLocation.Text.Trim()))
                        {
                            MessageBox.Show("Please enter valid export path", "Export Location", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            blnValidate = false;
                        }

                        // On failure the archive section is enabled and expanded so the user lands
                        // on the field that needs fixing.
                        if (blnValidate == false)
                        {
                            ArchiveUserMailboxGrid.IsEnabled = true;
                            ExpArchiveUserMailbox.IsExpanded = true;
                        }
                    }));

                    if (blnValidate == false)
                        return blnValidate;
                }

                // The OneDrive admin URL must be non-empty and must contain "admin".
                if (ChkGrantAccesstoUserOnedrive.IsChecked == true)
                {
                    blnValidateChecked = true;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (cboAdminUrlforODAccess.Text.Trim() == "")
                        {
                            MessageBox.Show("Enter a valid admin URL.", "One Drive", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            blnValidate = false;
                        }

                        // Lowercasing makes the check case-insensitive, so "ADMIN" anywhere in the
                        // text passes. Only the substring is tested; the URL format is not.
                        string lowerurl = cboAdminUrlforODAccess.Text.ToLower();

                        // Only reached when the box was not empty, so the user sees only one of
                        // the two admin-URL messages.
                        if (blnValidate == true && !lowerurl.Contains("admin"))
                        {
                            if (blnValidate == true)
                            {
                                MessageBox.Show("Enter a valid admin URL.", "One Drive", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                blnValidate = false;
                            }
                        }

                        if (blnValidate == false)
                        {
                            ExpGrantAccesstoUserOnedrive.IsEnabled = true;
                            ExpGrantAccesstoUserOnedrive.IsExpanded = true;
                        }
                    }));

                    if (blnValidate == false)
                        return blnValidate;
                }

                // OneDrive archiving needs a non-empty site URL. The export path is checked only
                // after the URL passes, and it must exist as a directory.
                if (ChkArchiveOneDriveContent.IsChecked == true)
                {
                    blnValidateChecked = true;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (cboAdminUrlforODArchive.Text.Trim() == "")
                        {
                            MessageBox.Show("Enter a valid site URL.", "One Drive", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            blnValidate = false;
                        }
                        // Guarding on blnValidate means an empty URL produces one message, not a
                        // second one about the path.
                        if (blnValidate == true)
                        {
                            if (txtArchiveLocation.Text.Trim() == "")
                            {
                                MessageBox.Show("Export path cannot be empty", "Export Location", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                blnValidate = false;
                            }
                            else if (!System.IO.Directory.Exists(txtArchiveLocation.Text.Trim()))
                            {
                                MessageBox.Show("Please enter valid export path", "Export Location", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                blnValidate = false;
                            }
                        }

                        if (blnValidate == false)
                        {
                            ArchiveOneDriveContentGrid.IsEnabled = true;
                            ExpArchiveOneDriveContent.IsExpanded = true;
                        }
                    }));

                    if (blnValidate == false)
                        return blnValidate;
                }

                // The copy-role, copy-admin-role, copy-group and forwarding blocks share one
                // shape. A non-empty box is validated and stored under the user selected in that
                // section's list. Then the section fails if its dictionary ends up empty.
                if (ChkCopyRolePermissions.IsChecked == true)
                {
                    blnValidateChecked = true;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        // An empty box is not an error in itself. For example, if user A's
                        // addresses were stored earlier (Count 1) and the box is now empty, the
                        // check below still passes.
                        if (!string.IsNullOrEmpty(txtCopyRoleEmailAddress.Text.Trim()))
                        {
                            var Emails = txtCopyRoleEmailAddress.Text.Trim();

                            // ValidInputs decides whether the typed text is acceptable. This
                            // branch shows no message of its own when it fails; it only opens the
                            // section.
                            if (ValidInputs(Emails))
                            {
                                // The old entry for the list's user is removed first because
                                // Dictionary.Add throws on a duplicate key. This keeps one entry
                                // per user.
                                if (dctCopyPermEmailAddrCol.Keys.Contains(ListUser(lblCopyRolePerm)))
                                {
                                    dctCopyPermEmailAddrCol.Remove(ListUser(lblCopyRolePerm));
                                }
                                // The untrimmed box text is stored as a single-element array, so a
                                // list of several addresses is kept as one string. When nothing is
                                // selected, ListUser yields an empty string and that becomes the
                                // key.
                                dctCopyPermEmailAddrCol.Add(ListUser(lblCopyRolePerm), new string[] { txtCopyRoleEmailAddress.Text });
                            }
                            else
                            {
                                blnValidate = false;
                                CopyRolePermissionsGrid.IsEnabled = true;
                                ExpCopyRolePermissions.IsExpanded = true;
                            }
                        }

                        // Runs only if the address check passed, so the user never sees two
                        // messages for this section in one call.
                        if (blnValidate == true && dctCopyPermEmailAddrCol.Count == 0)
                        {
                            MessageBox.Show("Enter email address to proceed.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            CopyRolePermissionsGrid.IsEnabled = true;
                            ExpCopyRolePermissions.IsExpanded = true;
                            blnValidate = false;
                        }
                    }));
                    if (blnValidate == false)
                        return blnValidate;
                }

                // Same store-then-require-one-entry rule as the copy-role block, applied to the
                // admin-role addresses and their dictionary.
                if (ChkCopyAdminRolePermissions.IsChecked == true)
                {
                    blnValidateChecked = true;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (!string.IsNullOrEmpty(txtCopyAdminRoleEmailAddress.Text.Trim()))
                        {
                            var Emails = txtCopyAdminRoleEmailAddress.Text.Trim();

                            if (ValidInputs(Emails))
                            {
                                if (dctCopyAdminPermEmailAddrCol.Keys.Contains(ListUser(lblCopyAdminRolePerm)))
                                {
                                    dctCopyAdminPermEmailAddrCol.Remove(ListUser(lblCopyAdminRolePerm));
                                }
                                dctCopyAdminPermEmailAddrCol.Add(ListUser(lblCopyAdminRolePerm), new string[] { txtCopyAdminRoleEmailAddress.Text });
                            }
                            else
                            {
                                blnValidate = false;
                                CopyAdminRolePermissionsGrid.IsEnabled = true;
                                ExpCopyAdminRolePermissions.IsExpanded = true;
                            }
                        }

                        if (blnValidate == true && dctCopyAdminPermEmailAddrCol.Count == 0)
                        {
                            MessageBox.Show("Enter email address to proceed.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            CopyAdminRolePermissionsGrid.IsEnabled = true;
                            ExpCopyAdminRolePermissions.IsExpanded = true;
                            blnValidate = false;
                        }
                    }));
                    if (blnValidate == false)
                        return blnValidate;
                }

                // Same rule again, for group-membership addresses keyed by the user selected in
                // the group section.
                if (ChkCopyGroups.IsChecked == true)
                {
                    blnValidateChecked = true;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (!string.IsNullOrEmpty(txtCopyGroupEmailAddress.Text.Trim()))
                        {
                            var Emails = txtCopyGroupEmailAddress.Text.Trim();

                            if (ValidInputs(Emails))
                            {
                                if (dctCopyGroupMembershipAddrCol.Keys.Contains(ListUser(lblCopyGroup)))
                                {
                                    dctCopyGroupMembershipAddrCol.Remove(ListUser(lblCopyGroup));
                                }
                                dctCopyGroupMembershipAddrCol.Add(ListUser(lblCopyGroup), new string[] { txtCopyGroupEmailAddress.Text });
                            }
                            else
                            {
                                blnValidate = false;
                                CopyGroupsGrid.IsEnabled = true;
                                ExpCopyGroups.IsExpanded = true;
                            }
                        }

                        if (blnValidate == true && dctCopyGroupMembershipAddrCol.Count == 0)
                        {
                            MessageBox.Show("Enter email address to proceed.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            CopyGroupsGrid.IsEnabled = true;
                            ExpCopyGroups.IsExpanded = true;
                            blnValidate = false;
                        }
                    }));
                    if (blnValidate == false)
                        return blnValidate;
                }

                // Forwarding addresses follow the same rule. Forwarding stays blocked until at
                // least one user has a stored forwarding entry.
                if (ChkForwardingEmailAddress.IsChecked == true)
                {
                    blnValidateChecked = true;

                    Dispatcher.Invoke(new Action(() =>
                    {
                        if (!string.IsNullOrEmpty(txtForwardAddress.Text.Trim()))
                        {
                            var Emails = txtForwardAddress.Text.Trim();

                            if (ValidInputs(Emails))
                            {
                                if (dctForwardEmailAddrCol.Keys.Contains(ListUser(lbxForwardMailbox)))
                                {
                                    dctForwardEmailAddrCol.Remove(ListUser(lbxForwardMailbox));
                                }
                                dctForwardEmailAddrCol.Add(ListUser(lbxForwardMailbox), new string[] { txtForwardAddress.Text });
                            }
                            else
                            {
                                blnValidate = false;
                                ForwardingEmailAddressGrid.IsEnabled = true;
                                ExpForwardingEmailAddress.IsExpanded = true;
                            }
                        }

                        // The nested if means the empty-dictionary check runs only when the
                        // address itself was accepted.
                        if(blnValidate == true)
                        if (dctForwardEmailAddrCol.Count == 0)
                        {
                            MessageBox.Show("Enter email address to proceed.", "Forwarding Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            ForwardingEmailAddressGrid.IsEnabled = true;
                            ExpForwardingEmailAddress.IsExpanded = true;
                            blnValidate = false;
                        }
                    }));

                    if (blnValidate == false)
                        return blnValidate;
                }

                // These options need no input, so ticking them only marks that something was
                // chosen.
                if (ChkStopEmailForward.IsChecked == true)
                {
                    blnValidateChecked = true;
                }

                if (ChkConvertUsertoSharedMailbox.IsChecked == true)
                {
                    blnValidateChecked = true;
                }

                if (ChkRemoveDistributionGroups.IsChecked == true)
                {
                    blnValidateChecked = true;
                }

                if (ChkRemoveAdministrationRoles.IsChecked == true)
                {
                    blnValidateChecked = true;
                }

                if (ChkDeleteuser.IsChecked == true)
                {
                    blnValidateChecked = true;
                }

                if (ChkRestrictuser.IsChecked == true)
                {
                    blnValidateChecked = true;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged with its message only. The method then returns whatever
                // blnValidate held at that point.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidatingAllInputs", ex.Message);
            }
            // Reached only when no check failed, or after a logged exception.
            return blnValidate;
        }

        /// <summary>
        /// The user selected in one of the per-user lists, whose box holds that user's entry.
        /// </summary>
        private static string ListUser(ListBox list) => Convert.ToString((list.SelectedItem as ListBoxItem)?.Content);

        /// <summary>
        /// Saves the template if asked, then either takes the scheduled path or runs the task at
        /// once, and clears the form in both cases. The template is written first, so it is kept
        /// even if the user later cancels the schedule dialog.
        /// </summary>
        private void TaskCreation()
        {
            try
            {
                if (chkSaveTemplate.IsChecked == true)
                {
                    SaveTemplate();
                }

                // In scheduled mode the task is only saved as XML after the credentials dialog
                // returns OK. Nothing is launched from here.
                if (FrmDeprovisionInputSettings.ScheduleChecked == true)
                {
                    ScheduleTaskCredentials taskCredentials = new ScheduleTaskCredentials();
                    taskCredentials.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    // ShowDialog is modal, so DialogResult is read only after the credentials form
                    // closes.
                    taskCredentials.ShowDialog();

                    // The result of SaveTaskAsXml is not checked on this path. Any result other
                    // than OK or Cancel does nothing.
                    if (taskCredentials.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        SaveTaskAsXml();
                    }
                    else if (taskCredentials.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        taskCredentials.Close();
                    }
                }
                else
                {
                    // In immediate mode the runner starts only when SaveTaskAsXml reports success.
                    bool TaskCreated = SaveTaskAsXml();
                    if (TaskCreated)
                    {

                        // Process.Start returns right after the process starts and does not wait
                        // for it to exit. So the Apply button is disabled only for the moment of
                        // launching, not while the task runs.
                        btnApply.IsEnabled = false;
                        // The runner is expected in the application's startup directory. It gets
                        // TaskName as its only argument, which tells it which saved task to run.
                        System.Diagnostics.Process.Start(System.Windows.Forms.Application.StartupPath + "\\DeprovisionTaskRunner.exe", TaskName);
                        btnApply.IsEnabled = true;
                    }
                }

                // Runs whether or not a task was created or the dialog was cancelled. It is
                // skipped only if an exception was thrown earlier.
                ClearAllValues();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "taskcreation", ex.Message);
            }
        }

        /// <summary>
        /// Writes the current option checkboxes as a one-row XML table named after the trimmed
        /// template name. Errors are only logged, so a failed save still lets TaskCreation go on.
        /// </summary>
        private void SaveTemplate()
        {
            string LOGNAME = "SaveTemplate";

            try
            {
                string LogDir = Common.getLogFOlder();
                // Same folder that ValidatingAllInputs checks for duplicate names. Changing either
                // path breaks that duplicate check.
                string TemplateFolder = string.Format("{0}\\{1}", LogDir, "DeprovisionTemplates");

                // The folder is created on the first save, so the template folder can be missing
                // until then.
                if (!System.IO.Directory.Exists(TemplateFolder))
                {
                    System.IO.Directory.CreateDirectory(TemplateFolder);
                }

                // The columns are added by name only, so each one uses DataTable's default string
                // type. These column names form the file layout that any template loader must
                // match.
                DataTable dt = new DataTable("TemplateProperties")
                {
                    Columns = { "ResetPasswordChecked" ,"RemoveMobileChecked" ,"RemoveLicenseChecked", "ReplaceUserChecked",
                                "ArchiveOneDriveChecked","CopyExchangeChecked","CopyAdminChecked","CopyGroupChecked","RemoveMailForwardingChecked","ForwardMailsChecked",
                                "ConvertSharedChecked", "RemoveFromGroupsChecked", "RemoveFromExchangeRolesChecked","RemoveFromAdminRolesChecked",
                                "RestrictLoginChecked","DeleteUserChecked"                        
                        }
                };


                // One row holds the whole template. Each column is filled from the checkbox paired
                // with it on the following lines, and that pairing is the only mapping between the
                // file and the form.
                DataRow dr = dt.NewRow();
                dr["ResetPasswordChecked"] = ChkResetuserpassword.IsChecked;
                dr["RemoveMobileChecked"] = ChkRemovemobiledevices.IsChecked;
                dr["RemoveLicenseChecked"] = ChkRemoveLicenses.IsChecked;
                dr["ReplaceUserChecked"] = ChkReplacementAccount.IsChecked;
                dr["ArchiveOneDriveChecked"] = ChkArchiveOneDriveContent.IsChecked;
                dr["CopyExchangeChecked"] = ChkCopyRolePermissions.IsChecked;
                dr["CopyAdminChecked"] = ChkCopyAdminRolePermissions.IsChecked;
                dr["CopyGroupChecked"] = ChkCopyGroups.IsChecked;
                dr["RemoveMailForwardingChecked"] = ChkStopEmailForward.IsChecked;
                dr["ForwardMailsChecked"] = ChkForwardingEmailAddress.IsChecked;
                dr["ConvertSharedChecked"] = ChkConvertUsertoSharedMailbox.IsChecked;
                dr["RemoveFromGroupsChecked"] = ChkRemoveDistributionGroups.IsChecked;
                dr["RemoveFromExchangeRolesChecked"] = ChkRemoveAdministrationRoles.IsChecked;
                dr["RemoveFromAdminRolesChecked"] = ChkRemoveADAdministrationRoles.IsChecked;
                dr["RestrictLoginChecked"] = ChkRestrictuser.IsChecked;
                dr["DeleteUserChecked"] = ChkDeleteuser.IsChecked;

                dt.Rows.Add(dr);


                // The file name is the trimmed template name plus ".xml". The validator has
                // already refused a name whose file exists.
                dt.WriteXml(TemplateFolder + "\\" + txtTemplateName.Text.Trim() + ".xml");
            }
            catch (Exception ex)
            {
                // LOGNAME identifies this method in the log entry. Only the exception message is
                // recorded.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, LOGNAME, ex.Message);
            }
        }
        #endregion
    }
}
