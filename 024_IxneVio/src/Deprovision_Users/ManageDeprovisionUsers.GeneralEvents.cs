/*
 * Handles the button events of the user de-provisioning form: saving replacement-account details
 * for the user picked in lbxSelectedUsers, loading users from a picker dialog, resetting every
 * input, and validating before the task runs. The save handler builds a
 * UserDeprovisionReplaceDetails record from the name text boxes and the dctReplaceadditional
 * dictionary, and keeps it in UserReplaceAdditionalDetailsClass keyed by the selected user name.
 * ClearAllValues and the save handler both depend on the shared collections
 * UserReplaceAdditionalDetailsClass and dctReplaceadditional. The apply handler reads the shared
 * flags blnValidateChecked and blnValidate right after ValidatingAllInputs, and only then confirms
 * and calls TaskCreation. Exceptions caught here are written to the error log under ModuleName,
 * and the user gets no message for them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Management.Automation;
using Pelvera.Office.Application;
using Pelvera.Office.Application.WindowsManagement;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using Microsoft.Graph;
using System.Security.Cryptography;


namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// Interaction logic for ManageDeprovisionUsers.xaml
    /// </summary>

    public partial class ManageDeprovisionUsers : UserControl
    {
        #region General Events
        /// <summary>
        /// Mandatory fields Save details
        /// </summary>
        private void btnReplaceSaveDetails_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Boolean requiredFieldsGiven = true;
                // If nothing is selected, or the selected item is not a ListBoxItem, the
                // null-conditional gives null and Convert.ToString turns that null object into an
                // empty string. The record is then saved under an empty SelectedUserName instead
                // of throwing.
                string SelectedUser = Convert.ToString((lbxSelectedUsers.SelectedItem as ListBoxItem)?.Content);
                UserDeprovisionReplaceDetails userReplace = new UserDeprovisionReplaceDetails();
                userReplace.SelectedUserName = SelectedUser;
                userReplace.FirstName = txtFirstName.Text.Trim();
                userReplace.LastName = txtLastName.Text.Trim();
                userReplace.DisplayName = txtDisplayName.Text.Trim();
                userReplace.AliasUser = txtUserName.Text.Trim();
                userReplace.UserName = txtUserName.Text.Trim() + lblEmaildomainformat.Content + CboDomainName.Text;
                // Only display name and user name are required. First and last name may stay
                // empty. The record is still filled in below even when a required field is
                // missing.
                if ((string.IsNullOrEmpty(txtDisplayName.Text.Trim())) || (string.IsNullOrEmpty(txtUserName.Text.Trim())))
                {
                    MessageBox.Show("Enter the required field to proceed.", "Replace user account", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // A false requiredFieldsGiven only stops the final Add further down. The rest of the method
                    // still runs.
                    requiredFieldsGiven = false;

                }
                // Finds any earlier record for the same selected user so that saving again
                // replaces it instead of adding a second one. The query is deferred and is run
                // again by each ToList call.
                var remove = UserReplaceAdditionalDetailsClass.Cast<UserDeprovisionReplaceDetails>().Where(User => User.SelectedUserName == SelectedUser);
                // The earlier record is removed even when the required-field check above failed,
                // so a failed save leaves no record for this user.
                if (remove.ToList().Count > 0)

                {
                    // Only the first match is removed. If two records with the same name were ever
                    // in the collection, one would remain.
                    UserReplaceAdditionalDetailsClass.Remove(remove.ToList()[0]);
                }

                // Each entry maps a field caption to a string array, and only the first element is
                // used. Captions are matched case-insensitively with the invariant culture, so
                // "job title" also sets JobTitle. Captions that match no branch are skipped.
                foreach (KeyValuePair<string, string[]> kvp in dctReplaceadditional)
                {
                    // The per-entry try keeps one bad entry from stopping the rest. An empty
                    // array, a null array or a null first element throws here, is logged, and only
                    // that field stays unset.
                    try
                    {

                        if (String.Equals("Job title", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.JobTitle = kvp.Value[0].ToString();
                          
                        }
                        else if (String.Equals("Department", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.Department = kvp.Value[0].ToString();
                            
                        }
                        else if (String.Equals("Office", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.Office = kvp.Value[0].ToString();
                            
                        }
                        else if (String.Equals("Office phone", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.OfficePhone = kvp.Value[0].ToString();
                           
                        }
                        else if (String.Equals("Mobile phone", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.MobilePhone = kvp.Value[0].ToString();
                           
                        }
                        else if (String.Equals("Fax number", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.FaxNumber = kvp.Value[0].ToString();
                           
                        }
                        else if (String.Equals("Street address", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.StreetAddress = kvp.Value[0].ToString();
                           
                        }
                        else if (String.Equals("City", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.City = kvp.Value[0].ToString();
                           
                        }
                        else if (String.Equals("State or province", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.State = kvp.Value[0].ToString();
                            
                        }
                        else if (String.Equals("ZIP or postal", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.ZipCode = kvp.Value[0].ToString();
                            
                        }
                        else if (String.Equals("Country or region", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                        {
                            userReplace.Country = kvp.Value[0].ToString();
                           
                        }
                       
                    }
                    catch (Exception ex)
                    {

                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnReplaceSaveDetails_Click", ex.Message);
                    }

                }
               
                // The record is stored only when display name and user name were given. Otherwise
                // the user keeps no saved details until the next successful save.
                if (requiredFieldsGiven)
                {
                    UserReplaceAdditionalDetailsClass.Add(userReplace);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. A failure before the Add means nothing is
                // stored for this user.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnReplaceSaveDetails_Click", ex.Message);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// User Selection
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The procedure name is kept in a variable so that the catch block can log it.
            string strProcedureName = "btnRefresh_Click";
            try
            {

                UserPickerMain window = new UserPickerMain(false);
                window.Reports = 5;
                // Enables Windows Forms visual styles before the picker dialog is shown.
                System.Windows.Forms.Application.EnableVisualStyles();
                // Owning the picker to the application's main window keeps it in front of that
                // window while it is open.
                window.Owner = System.Windows.Application.Current.MainWindow;
                // The picker is given the stored credentials from Valuestore rather than asking
                // for them again.
                window.UserName = Valuestore.UserName;
                window.Password = Valuestore.Password;
                window.featurename = true;
                // ShowDialog blocks until the picker closes, so Recipientcollection is read only
                // after the user has finished choosing.
                window.ShowDialog();
                // A closed or cancelled picker with no recipients leaves the current user list
                // unchanged. UserLoadContent runs only when at least one recipient came back.
                if (window.Recipientcollection != null && window.Recipientcollection.Count > 0)
                {
                    UserLoadContent(window.Recipientcollection);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, strProcedureName, ex.Message);
            }

        }
        /// <summary>
        /// Hyperlink Event
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Canceling the Task
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

            // Answering No leaves every input as it was. Only Yes runs ClearAllValues.
            if (MessageBox.Show("Are you sure you want to reset all the inputs?", "De-provision Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ClearAllValues();
            }


        }

        /// <summary>
       /// To Clear all the values in the page
       /// </summary>
       private void ClearAllValues()
        {
            // One exception anywhere in this block stops the remaining resets. The form can then
            // be left partly reset, and the error is only logged.
            try
            {
                //Unchecking the Checkboxes

                ChkResetuserpassword.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkResetuserpassword.IsChecked = false;
                ChkResetuserpassword.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgResetUserPassword.Visibility = Visibility.Hidden;
                ResetuserpasswordGrid.IsEnabled = false;
                // The three email collections are emptied and then seeded with Username again.
                // After a reset, each holds one entry: the raw name in the list view, the
                // lower-cased name in lstEmailAddress and the trimmed name in lstEmailAddrCol.
                lstEmailAddrCol.Clear(); lstEmailAddress.Clear(); lvwSelectedEmailAddress.Items.Clear();
                lvwSelectedEmailAddress.Items.Add(Username);
                lstEmailAddress.Add(Username.ToLower());
                lstEmailAddrCol.Add(Username.Trim());

                ChkForceChangePassword.IsChecked = false;
                chkSaveTemplate.IsChecked = false; txtTemplateName.Text = string.Empty;
                

                ChkRemovemobiledevices.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkRemovemobiledevices.IsChecked = false;
                ChkRemovemobiledevices.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgRemoveMobileDevice.Visibility = Visibility.Hidden;

                ChkRemoveLicenses.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkRemoveLicenses.IsChecked = false;
                ChkRemoveLicenses.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgRemoveLicenses.Visibility = Visibility.Hidden;

                ChkReplacementAccount.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkReplacementAccount.IsChecked = false;
                ChkReplacementAccount.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgReplacementAccount.Visibility = Visibility.Hidden;
                ReplacementAccountGrid.IsEnabled = false;

                // Drops every replacement record saved with the save-details button, along with
                // the additional-field values, so a later apply sees none of them.
                UserReplaceAdditionalDetailsClass.Clear();
                dctReplaceadditional.Clear();
                txtFirstName.Clear();
                txtLastName.Clear();
                txtDisplayName.Clear();
                txtUserName.Clear();
                // Moves the selection back to the first user in the list.
                lbxSelectedUsers.SelectedIndex = 0;


                ChkArchiveOneDriveContent.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkArchiveOneDriveContent.IsChecked = false;
                ChkArchiveOneDriveContent.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgArchiveOneDrive.Visibility = Visibility.Hidden;
                ArchiveOneDriveContentGrid.IsEnabled = false;
                // Resets the OneDrive archive inputs together with the checkbox, so a later
                // re-check starts from empty fields.
                cboAdminUrlforODArchive.Text = ""; txtArchiveLocation.Text = "";


                ChkStopEmailForward.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkStopEmailForward.IsChecked = false;
                ChkStopEmailForward.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgStopEmail.Visibility = Visibility.Hidden;

                ChkForwardingEmailAddress.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkForwardingEmailAddress.IsChecked = false;
                ChkForwardingEmailAddress.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgForwardEmail.Visibility = Visibility.Hidden;
                ForwardUsersEmails.IsEnabled = false;
                // The forwarding address map is emptied along with the text box, so no forwarding
                // targets survive the reset.
                dctForwardEmailAddrCol.Clear();
                txtForwardAddress.Clear();
                lbxForwardMailbox.SelectedIndex = 0;


                ChkConvertUsertoSharedMailbox.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkConvertUsertoSharedMailbox.IsChecked = false;
                ChkConvertUsertoSharedMailbox.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgConvertShared.Visibility = Visibility.Hidden;

                ChkRemoveDistributionGroups.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkRemoveDistributionGroups.IsChecked = false;
                ChkRemoveDistributionGroups.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgRemoveDistGroup.Visibility = Visibility.Hidden;

                ChkRemoveAdministrationRoles.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkRemoveAdministrationRoles.IsChecked = false;
                ChkRemoveAdministrationRoles.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgRemoveAdminRoles.Visibility = Visibility.Hidden;

                ChkRemoveADAdministrationRoles.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkRemoveADAdministrationRoles.IsChecked = false;
                ChkRemoveADAdministrationRoles.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgRemoveADAdminRoles.Visibility = Visibility.Hidden;



                ChkDeleteuser.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkDeleteuser.IsChecked = false;
                ChkDeleteuser.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgDeleteUser.Visibility = Visibility.Hidden;

                ChkCopyRolePermissions.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkCopyRolePermissions.IsChecked = false;
                ChkCopyRolePermissions.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgCopyRolePermissions.Visibility = Visibility.Hidden;
                // The source-account address is cleared with its checkbox, so re-checking copy
                // role permissions starts with an empty address.
                txtCopyRoleEmailAddress.Text = string.Empty;

                ChkCopyAdminRolePermissions.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkCopyAdminRolePermissions.IsChecked = false;
                ChkCopyAdminRolePermissions.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgCopyAdminRolePermissions.Visibility = Visibility.Hidden;
                // The admin-role source address is cleared in the same way.
                txtCopyAdminRoleEmailAddress.Text = string.Empty;



                ChkCopyGroups.Unchecked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ChkCopyGroups.IsChecked = false;
                ChkCopyGroups.Unchecked += new RoutedEventHandler(ResetuserpasswordCheckBox_Unchecked);
                ImgCopyGroups.Visibility = Visibility.Hidden;
               
                // The group source address is cleared last. Any exception raised earlier would
                // leave this field and all later ones untouched.
                txtCopyGroupEmailAddress.Text = string.Empty;

            }
            catch (Exception ex)
            {

                // The method name is logged with parentheses, unlike the other handlers here.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearAllValues()", ex.Message);
            }
        }
        /// <summary>
        /// Apply the Task
        /// </summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Cursor.Current is the Windows Forms cursor. It shows a wait cursor while the
                // inputs are validated.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // blnValidateChecked and blnValidate are read right after this call, so their
                // values at this point decide whether the task can run.
                ValidatingAllInputs();
                // If no option is checked, blnValidate is forced to false. The confirmation and
                // the task are then skipped even when the other checks passed.
                if (!blnValidateChecked)
                {
                    MessageBox.Show("Select atleast one option to proceed", "De-provision users", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    blnValidate = false;

                }

                // The cursor is restored before the confirmation box, so the user does not see a
                // wait cursor while answering.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                if (blnValidate == true)
                {
                    if (MessageBox.Show("Are you sure you want to run the task now?", "De-provision Users", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // TaskCreation runs only after the inputs pass validation and the user
                        // confirms with Yes.
                        TaskCreation();
                    }

                }

            }


            catch (Exception ex)
            {
                // Exceptions from validation or task creation are logged without telling the user,
                // and the cursor may stay as the wait cursor.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnApply_Click", ex.Message);

            }

        }
        #endregion
    }
}
