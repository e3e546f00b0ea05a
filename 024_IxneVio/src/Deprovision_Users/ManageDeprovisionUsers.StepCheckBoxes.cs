/*
 * Handles the checkbox, e-mail address and recipient-picker events of the user deprovisioning
 * control. One Unchecked handler serves the deprovisioning steps: it reads the step name from the
 * sender's Tag and clears that step's bln flag. It then collapses the step's expander, image and
 * link, and unchecks both checkboxes that stand for the step. It also keeps Delete User and the
 * Convert to Shared and Forward to Another Mailbox steps from being enabled together. The report
 * section builds a list of at most five recipient addresses, either typed and checked by
 * ValidInputs or picked in a dialog fed from the cached mailbox table.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvera.Office.Application;
using Pelvera.Office.Application.ExceptionHandling;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Xml;
using Pelvera.Office.Application.WindowsManagement;
using System.Management.Automation.Host;
using System.Management.Automation;
using System.Threading.Tasks.Dataflow;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;


namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// Interaction logic for ManageDeprovisionUsers.xaml
    /// </summary>
    public partial class ManageDeprovisionUsers : UserControl
    {

        /// <summary>
        /// Shared Unchecked handler for the step checkboxes. Each step has two boxes, a Chk box and
        /// a CheckBox box, and both route here with the same Tag text. The Tag picks the case. A
        /// Tag that matches no case does nothing. If the sender is not a CheckBox or its Tag is
        /// null, the resulting exception is caught and logged, and no state changes.
        /// </summary>
        public void ResetuserpasswordCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {

                // The case labels must match the Tag strings exactly, including case and spacing.
                // For example, a Tag of "Reset password" with a lower-case p would fall through
                // every case.
                switch ((sender as CheckBox).Tag.ToString())
                {
                    case "Reset Password":

                        // IsChecked is a nullable bool, so a box in the indeterminate (null) state
                        // does not equal false. The flag is cleared as soon as either box of the
                        // pair reads unchecked, but a pair holding true or null on both boxes
                        // keeps it.
                        if (ChkResetuserpassword.IsChecked == false || ResetuserpasswordCheckBox.IsChecked == false)
                        {
                            blnResetUserPassword = false;
                        }

                        // Disabling the grid and collapsing the expander stops the step's detail
                        // inputs from being edited while the step is off.
                        ResetuserpasswordGrid.IsEnabled = false;
                        ExpResetuserpassword.IsExpanded = false;

                        // Setting IsChecked to false on a checked box raises Unchecked again. The
                        // handler is detached from this box first so that clearing it does not
                        // re-enter this method, and it is reattached right after both boxes are
                        // cleared.
                        ResetuserpasswordCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        ResetuserpasswordCheckBox.IsChecked = false;
                        ChkResetuserpassword.IsChecked = false;
                        ResetuserpasswordCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        // Hiding the image and hyperlink removes the step's indicator from view
                        // until it is checked again.
                        ImgResetUserPassword.Visibility = Visibility.Collapsed;
                        HplinkResetUsers.Visibility = Visibility.Collapsed;

                        break;

                    // Unlike Reset Password, this step has no grid to disable here. Only its
                    // expander, boxes, image and link are reset.
                    case "Wipe Mobile Devices":

                        if (ChkRemovemobiledevices.IsChecked == false || RemovemobiledevicesCheckBox.IsChecked == false)
                        {
                            blnWipeMobileDevice = false;
                        }
                        ExpRemovemobiledevices.IsExpanded = false;

                        RemovemobiledevicesCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        RemovemobiledevicesCheckBox.IsChecked = false;
                        ChkRemovemobiledevices.IsChecked = false;
                        RemovemobiledevicesCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgRemoveMobileDevice.Visibility = Visibility.Collapsed;
                        HplinkRemoveMobile.Visibility = Visibility.Collapsed;


                        break;

                    // The Remove Licenses step resets its expander, boxes and image, but has no
                    // hyperlink to hide.
                    case "Remove Licenses":

                        if (ChkRemoveLicenses.IsChecked == false || RemoveLicensesCheckBox.IsChecked == false)
                        {
                            blnRemoveLicenses = false;
                        }
                        ExpRemoveLicenses.IsExpanded = false;

                        RemoveLicensesCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        RemoveLicensesCheckBox.IsChecked = false;
                        ChkRemoveLicenses.IsChecked = false;
                        RemoveLicensesCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgRemoveLicenses.Visibility = Visibility.Collapsed;

                        break;

                    case "Replace Account":

                        if (ChkReplacementAccount.IsChecked == false || ReplacementAccountCheckBox.IsChecked == false)
                        {
                            blnReplaceAccount = false;
                        }
                        ExpReplacementAccounts.IsExpanded = false;

                        ReplacementAccountGrid.IsEnabled = false;
                        ReplacementAccountCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        ReplacementAccountCheckBox.IsChecked = false;
                        ChkReplacementAccount.IsChecked = false;
                        ReplacementAccountCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgReplacementAccount.Visibility = Visibility.Collapsed;
                        HplinkReplaceAccount.Visibility = Visibility.Collapsed;

                        break;

                    case "Grant Access to Admin":

                        if (ChkGrantFullAccessforadmin.IsChecked == false || GrantFullAccessforadminCheckBox.IsChecked == false)
                        {
                            blnGrantUserAccesstoAdmin = false;
                        }

                        ExpGrantFullAccessforAdmin.IsExpanded = false;

                        GrantAccesstoUserforAdminGrid.IsEnabled = false;
                        GrantFullAccessforadminCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        GrantFullAccessforadminCheckBox.IsChecked = false;
                        ChkGrantFullAccessforadmin.IsChecked = false;
                        GrantFullAccessforadminCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgGrantFullAccessforAdmin.Visibility = Visibility.Collapsed;
                        HplinkGrantAccess.Visibility = Visibility.Collapsed;

                        break;

                    case "Archive User Mailbox":

                        if (ChkArchiveUserMailbox.IsChecked == false || ArchiveUserMailboxCheckBox.IsChecked == false)
                        {
                            blnArchiveMailbox = false;
                        }
                        ExpArchiveUserMailbox.IsExpanded = false;

                        ArchiveUserMailboxGrid.IsEnabled = false;
                        ArchiveUserMailboxCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        ArchiveUserMailboxCheckBox.IsChecked = false;
                        ChkArchiveUserMailbox.IsChecked = false;
                        ArchiveUserMailboxCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgArchiveUserMailbox.Visibility = Visibility.Collapsed;
                        HplinkArchiveMailbox.Visibility = Visibility.Collapsed;

                        break;

                    case "Grant Access to OneDrive":

                        if (ChkGrantAccesstoUserOnedrive.IsChecked == false || GrantAccesstoUserOnedriveCheckBox.IsChecked == false)
                        {
                            blnGrantAccesstoAdmintoUserOnedrive = false;
                        }

                        ExpGrantAccesstoUserOnedrive.IsExpanded = false;

                        GrantAccesstoUserOneDriveGrid.IsEnabled = false;
                        GrantAccesstoUserOnedriveCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        GrantAccesstoUserOnedriveCheckBox.IsChecked = false;
                        ChkGrantAccesstoUserOnedrive.IsChecked = false;
                        GrantAccesstoUserOnedriveCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgGrantAccesstoOneDrive.Visibility = Visibility.Collapsed;
                        HplinkGrantOneDrive.Visibility = Visibility.Collapsed;


                        break;

                    case "Archive OneDrive Content":

                        if (ChkArchiveOneDriveContent.IsChecked == false || ArchiveOneDriveContentCheckBox.IsChecked == false)
                        {
                            blnArchiveUserOneDrive = false;
                        }

                        ExpArchiveOneDriveContent.IsExpanded = false;

                        ArchiveOneDriveContentGrid.IsEnabled = false;
                        ArchiveOneDriveContentCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        ArchiveOneDriveContentCheckBox.IsChecked = false;
                        ChkArchiveOneDriveContent.IsChecked = false;
                        ArchiveOneDriveContentCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgArchiveOneDrive.Visibility = Visibility.Collapsed;
                        HplinkArchiveOneDrive.Visibility = Visibility.Collapsed;

                        break;

                    case "Copy Role Permissions":

                        if (ChkCopyRolePermissions.IsChecked == false || CopyRolePermissionsCheckBox.IsChecked == false)
                        {
                            blnCopyRolePermissions = false;
                        }

                        ExpCopyRolePermissions.IsExpanded = false;

                        CopyRolePermissionsGrid.IsEnabled = false;
                        CopyRolePermissionsCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        CopyRolePermissionsCheckBox.IsChecked = false;
                        ChkCopyRolePermissions.IsChecked = false;
                        CopyRolePermissionsCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgCopyRolePermissions.Visibility = Visibility.Collapsed;
                        HplinkCopyRolePerm.Visibility = Visibility.Collapsed;

                        break;

                    case "Copy Admin Role Permissions":

                        if (ChkCopyAdminRolePermissions.IsChecked == false || CopyAdminRolePermissionsCheckBox.IsChecked == false)
                        {
                            blnCopyAdminRolePermissions = false;
                        }

                        ExpCopyAdminRolePermissions.IsExpanded = false;

                        CopyAdminRolePermissionsGrid.IsEnabled = false;
                        CopyAdminRolePermissionsCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        CopyAdminRolePermissionsCheckBox.IsChecked = false;
                        ChkCopyAdminRolePermissions.IsChecked = false;
                        CopyAdminRolePermissionsCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgCopyAdminRolePermissions.Visibility = Visibility.Collapsed;
                        HplinkCopyAdminRolePerm.Visibility = Visibility.Collapsed;

                        break;

                    case "Copy Group Membership":

                        if (ChkCopyGroups.IsChecked == false || CopyGroupsCheckBox.IsChecked == false)
                        {
                            blnCopyGroupMembership = false;
                        }
                        ExpCopyAdminRolePermissions.IsExpanded = false;

                        CopyGroupsGrid.IsEnabled = false;
                        CopyGroupsCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        CopyGroupsCheckBox.IsChecked = false;
                        ChkCopyGroups.IsChecked = false;
                        CopyGroupsCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgCopyGroups.Visibility = Visibility.Collapsed;
                        HplinkCopyGroups.Visibility = Visibility.Collapsed;
                        break;

                    case "Forward to Another Mailbox":

                        // Forward to Another Mailbox and Convert to Shared both gate Delete User.
                        // Delete User becomes usable again only when neither of the two Chk boxes
                        // is still checked.
                        if (ChkForwardingEmailAddress.IsChecked == false || ForwardingEmailAddressCheckBox.IsChecked == false)
                        {
                            blnForwardAddresstoAnotherMailbox = false;

                            // For example, if Convert to Shared is still checked when Forward is
                            // unchecked, Delete User stays disabled. It is re-enabled only once
                            // Convert to Shared is cleared as well.
                            if (ChkConvertUsertoSharedMailbox.IsChecked == false && ChkForwardingEmailAddress.IsChecked == false)
                            {
                                ChkDeleteuser.IsEnabled = true;
                                DeleteuserCheckBox.IsEnabled = true;
                            }
                        }
                        else
                        {
                            // This branch is reached only when both Forward boxes still read true
                            // or null. In that case Delete User is kept disabled.
                            ChkDeleteuser.IsEnabled = false;
                            DeleteuserCheckBox.IsEnabled = false;
                        }
                        ExpForwardingEmailAddress.IsExpanded = false;

                        ForwardUsersEmails.IsEnabled = false;
                        ForwardingEmailAddressCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        ForwardingEmailAddressCheckBox.IsChecked = false;
                        ChkForwardingEmailAddress.IsChecked = false;

                        ForwardingEmailAddressCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgForwardEmail.Visibility = Visibility.Collapsed;
                        HplinkForwardEmail.Visibility = Visibility.Collapsed;
                        break;

                    case "Stop Email Forward":

                        if (ChkStopEmailForward.IsChecked == false || StopEmailForwardCheckBox.IsChecked == false)
                        {
                            blnStopEmailForward = false;
                        }

                        ExpStopEmailForwarding.IsExpanded = false;

                        // This step detaches and reattaches ResetuserpasswordCheckBox_Checked
                        // around the uncheck, not this Unchecked handler.
                        StopEmailForwardCheckBox.Checked -= ResetuserpasswordCheckBox_Checked;
                        StopEmailForwardCheckBox.IsChecked = false;
                        ChkStopEmailForward.IsChecked = false;

                        StopEmailForwardCheckBox.Checked += ResetuserpasswordCheckBox_Checked;
                        ImgStopEmail.Visibility = Visibility.Collapsed;
                        break;

                    // This case mirrors Forward to Another Mailbox. Delete User is re-enabled only
                    // when both the Convert to Shared and the Forward Chk boxes read false.
                    case "Convert to Shared":

                        if (ChkConvertUsertoSharedMailbox.IsChecked == false || ConvertUsertoSharedMailboxCheckBox.IsChecked == false)
                        {
                            blnConverttoSharedMailbox = false;

                            if (ChkConvertUsertoSharedMailbox.IsChecked == false && ChkForwardingEmailAddress.IsChecked == false)
                            {
                                ChkDeleteuser.IsEnabled = true;
                                DeleteuserCheckBox.IsEnabled = true;
                            }
                        }
                        else
                        {
                            ChkDeleteuser.IsEnabled = false;
                            DeleteuserCheckBox.IsEnabled = false;
                        }


                        ExpConvertUsertoSharedMailbox.IsExpanded = false;

                        // Unchecking Convert to Shared disables the same ForwardUsersEmails panel
                        // that the Forward step disables.
                        ForwardUsersEmails.IsEnabled = false;
                        ConvertUsertoSharedMailboxCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        ConvertUsertoSharedMailboxCheckBox.IsChecked = false;
                        ChkConvertUsertoSharedMailbox.IsChecked = false;

                        ConvertUsertoSharedMailboxCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgConvertShared.Visibility = Visibility.Collapsed;
                        HplinkConvertshared.Visibility = Visibility.Collapsed;
                        break;

                    case "Remove User from Groups":

                        if (ChkRemoveDistributionGroups.IsChecked == false || RemoveDistributionGroupsCheckBox.IsChecked == false)
                        {
                            blnRemoveUserfromDistributionGroups = false;
                        }

                        ExpRemoveDistributionGroups.IsExpanded = false;

                        RemoveDistributionGroupsCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        RemoveDistributionGroupsCheckBox.IsChecked = false;
                        ChkRemoveDistributionGroups.IsChecked = false;

                        RemoveDistributionGroupsCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgRemoveDistGroup.Visibility = Visibility.Collapsed;
                        HplinkRemoveGroups.Visibility = Visibility.Collapsed;
                        break;

                    case "Remove User from Administration Roles":

                        if (ChkRemoveADAdministrationRoles.IsChecked == false || RemoveADAdministrationRolesCheckBox.IsChecked == false)
                        {
                            blnRemoveUserfromADAdministrationRoles = false;
                        }

                        ExpRemoveADAdministrationRoles.IsExpanded = false;

                        RemoveADAdministrationRolesCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        RemoveADAdministrationRolesCheckBox.IsChecked = false;
                        ChkRemoveADAdministrationRoles.IsChecked = false;

                        RemoveADAdministrationRolesCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgRemoveADAdminRoles.Visibility = Visibility.Collapsed;
                        HplinkRemoveADRoles.Visibility = Visibility.Collapsed;
                        break;

                    case "Remove User from Exchange Roles":

                        if (ChkRemoveAdministrationRoles.IsChecked == false || RemoveAdministrationRolesCheckBox.IsChecked == false)
                        {
                            blnRemoveUserfromAdminRoles = false;
                        }
                        ExpRemoveAdministrationRoles.IsExpanded = false;

                        RemoveAdministrationRolesCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        RemoveAdministrationRolesCheckBox.IsChecked = false;
                        ChkRemoveAdministrationRoles.IsChecked = false;
                        RemoveAdministrationRolesCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgRemoveAdminRoles.Visibility = Visibility.Collapsed;
                        HplinkRemoveRoles.Visibility = Visibility.Collapsed;
                        break;

                    // Delete User is the other side of the exclusion. Clearing it re-enables both
                    // Convert to Shared and Forward to Another Mailbox, so either of them can then
                    // be chosen.
                    case "Delete User":

                        if (ChkDeleteuser.IsChecked == false || DeleteuserCheckBox.IsChecked == false)
                        {
                            blnDeleteUser = false;
                            ChkConvertUsertoSharedMailbox.IsEnabled = true;
                            ConvertUsertoSharedMailboxCheckBox.IsEnabled = true;
                            ChkForwardingEmailAddress.IsEnabled = true;
                            ForwardingEmailAddressCheckBox.IsEnabled = true;
                        }
                        else
                        {
                            // This branch is reached only when both Delete User boxes still read
                            // true or null, so Convert to Shared and Forward stay disabled.
                            ChkConvertUsertoSharedMailbox.IsEnabled = false;
                            ConvertUsertoSharedMailboxCheckBox.IsEnabled = false;
                            ChkForwardingEmailAddress.IsEnabled = false;
                            ForwardingEmailAddressCheckBox.IsEnabled = false;
                        }
                        ExpDeleteuser.IsExpanded = false;

                        DeleteUserGrid.IsEnabled = false;
                        // Delete from recycle bin is a sub-option of Delete User, so it is
                        // unchecked together with its parent step.
                        ChkDeleteUserfromRecycleBin.IsChecked = false;

                        DeleteuserCheckBox.Unchecked -= ResetuserpasswordCheckBox_Unchecked;
                        DeleteuserCheckBox.IsChecked = false;
                        ChkDeleteuser.IsChecked = false;

                        DeleteuserCheckBox.Unchecked += ResetuserpasswordCheckBox_Unchecked;
                        ImgDeleteUser.Visibility = Visibility.Collapsed;
                        HplinkDeleteUsers.Visibility = Visibility.Collapsed;
                        break;

                    // This sub-option has a single box and no expander or indicator. Only its flag
                    // is cleared, and only when the box reads false.
                    case "Delete User from Recyclebin":

                        if (ChkDeleteUserfromRecycleBin.IsChecked == false)
                        {
                            blnDeleteUserfromRecycleBin = false;
                        }

                        break;
                    // Restrict User also has a single box and resets nothing beyond its flag.
                    case "Restrict User":
                        if (ChkRestrictuser.IsChecked == false)
                        {
                            blnRestrictUser = false;
                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, under the handler's name. The user sees
                // nothing, and the steps already run before the throw stay applied.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetuserpasswordCheckbox_Unchecked", ex.Message);
            }
        }

        /// <summary>
        /// Click handler with an empty body. Checking and unchecking are handled by the Checked and
        /// Unchecked events instead.
        /// </summary>
        private void ResetuserpasswordCheckBox_Click(object sender, RoutedEventArgs e)
        {
           
        } //Reset User Password for Deprovision Users - End

        #region Send Reports
        /// <summary>
        /// The sender, subject and recipient inputs of the report panel can be edited only while
        /// Send Email is checked.
        /// </summary>
        private void ChkSendEmail_Checked(object sender, RoutedEventArgs e)
        {
            PnlSendEmailDetails.IsEnabled = true;
        }

        /// <summary>
        /// Disabling the panel leaves the entered addresses in place. Only their editing is
        /// blocked.
        /// </summary>
        private void ChkSendEmail_Unchecked(object sender, RoutedEventArgs e)
        {
            PnlSendEmailDetails.IsEnabled = false;
        }

        /// <summary>
        /// Adds the typed address to the report recipients after validation, the five-address limit
        /// and a case-insensitive duplicate check.
        /// </summary>
        private void btnAddEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The text is trimmed before validation, so input of only spaces becomes empty and
                // is rejected by ValidInputs with the empty-address message.
                string email = TxtEmailAddress.Text.Trim();

                if (ValidInputs(email))
                {
                    // iCount is set to the number of addresses now in the list. When it reaches 5,
                    // any further typed address is refused with a message.
                    iCount = lvwSelectedEmailAddress.Items.Count;
                    // Checked before the duplicate test. For example, with five addresses listed,
                    // the limit message is shown even if the typed address is already one of them.
                    if (iCount < 5)
                    {
                        string strEmailAddress = TxtEmailAddress.Text.Trim();
                        if (!lstEmailAddress.Contains(strEmailAddress.ToLower()))
                        {
                            // The three collections are kept in step: a lowercase copy for
                            // lookups, and the trimmed original casing for the list view and
                            // lstEmailAddrCol.
                            lstEmailAddress.Add(strEmailAddress.ToLower());
                            lvwSelectedEmailAddress.Items.Add(strEmailAddress.Trim());
                            lstEmailAddrCol.Add(strEmailAddress.Trim());
                            iCount++;
                            // After a successful add, the box is cleared and focused so the next
                            // address can be typed at once.
                            TxtEmailAddress.Clear();
                            TxtEmailAddress.Focus();
                        }
                        else
                        {
                            MessageBox.Show("Email address already exists in the list.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Send results only upto 5 email addresses.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                else
                {
                    // ValidInputs has already shown the reason for the rejection, so only focus is
                    // returned to the text box for correction.
                    TxtEmailAddress.Focus();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddEmail_Click", ex.Message);
            }
        }
        /// <summary>
        /// Returns false after showing one message for the first rule broken: the address is empty,
        /// has no dot, or has an empty piece between dots. The presence of an "@" is not checked.
        /// </summary>
        private bool ValidInputs(string EmailAddress)
        {
            bool isValid = true;
            try
            {
                // A null or empty string is rejected before any other check runs.
                if (string.IsNullOrEmpty(EmailAddress))
                {
                    MessageBox.Show("Email Address cannot be empty.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    isValid = false;
                    return isValid;
                }

                // For example, "user@domain" has no dot and is rejected here.
                if (!EmailAddress.Contains("."))
                {
                    MessageBox.Show("Enter Email Address in Username@domain.onmicrosoft.com format.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    isValid = false;
                    return isValid;
                }

                string[] strEmailAddress = EmailAddress.Split('.');
                bool blnEmailAddress = false;
                // The loop stops at the first empty piece. One empty piece is enough to reject the
                // address.
                foreach (string str in strEmailAddress)
                {
                    if (string.IsNullOrEmpty(str))
                    {
                        blnEmailAddress = true;
                        break;
                    }
                }
                if (blnEmailAddress)
                {
                    MessageBox.Show("Enter Email Address in Username@domain.onmicrosoft.com format.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    isValid = false;
                    return isValid;
                }
            }
            catch (Exception ex)
            {
                // If an exception is caught here, isValid still holds true, so the method returns
                // true.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ValidInputs()", ex.Message);
            }
            return isValid;
        }


        #endregion
        #region Email selection
        /// <summary>
        /// Opens the mailbox picker and replaces the recipient list with the picked addresses,
        /// keeping at most five of them.
        /// </summary>
        private void btnAddFrom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reports and tableName are set before EnumerateRecipients is called. After that
                // call, recordsTable is read for its row count.
                Reports = 1;
                tableName = "Cache_Mailbox";
                EnumerateRecipients();

                // When the table is empty, a status-updater process named GenerateEmailAddressData
                // is started, with its start and cancel handlers attached.
                if (recordsTable.Rows.Count == 0)
                {
                    objStatusUpdater = new Pelvera.Office.Application.UI.ProcessStatusUpdater(true);
                    objStatusUpdater.ProcessStart += objStatusUpdater_ProcessStart;
                    objStatusUpdater.ProcessCancel += objStatusUpdater_ProcessCancel;
                    objStatusUpdater.StartProcess(null, "GenerateEmailAddressData", null);

                }
                // The row count is tested again, separately from the first test, so the picker
                // opens only if recordsTable holds rows after the process call. If it is still
                // empty, nothing further happens.
                if (recordsTable.Rows.Count > 0)
                {
                    // Owning the dialog to the main window keeps it in front of that window while
                    // it is open.
                    WindowEmailAddress objWindowEmailAddress = new WindowEmailAddress();
                    objWindowEmailAddress.Owner = System.Windows.Application.Current.MainWindow;
                    objWindowEmailAddress.recordsTable = recordsTable;
                    // The current lowercase address list is handed to the dialog as its
                    // EmailCollection.
                    objWindowEmailAddress.EmailCollection = lstEmailAddress;

                    // ShowDialog blocks until the picker closes, so UserEmailAddrCollection is
                    // read only after the user has finished.
                    objWindowEmailAddress.ShowDialog();

                    // An empty selection leaves the existing recipient list untouched. A non-empty
                    // one replaces it entirely.
                    if (objWindowEmailAddress.UserEmailAddrCollection.Count > 0)
                    {
                        int iCountAdd = 0;
                        // All three collections are cleared together so the lowercase lookup list,
                        // the list view and lstEmailAddrCol stay in step.
                        lvwSelectedEmailAddress.Items.Clear();
                        lstEmailAddress.Clear();
                        lstEmailAddrCol.Clear();
                        foreach (KeyValuePair<string, string[]> item in objWindowEmailAddress.UserEmailAddrCollection)
                        {
                            // Only the keys of the selection are used as addresses. For example,
                            // with seven picked, the first five in the collection's enumeration
                            // order are added, the message is shown once, and the last two are
                            // dropped.
                            if (iCountAdd < 5)
                            {
                                string strEmailAddress = item.Key;
                                lstEmailAddress.Add(strEmailAddress.ToLower().Trim());
                                lvwSelectedEmailAddress.Items.Add(strEmailAddress.Trim());
                                lstEmailAddrCol.Add(strEmailAddress.Trim());
                                iCountAdd = iCountAdd + 1;
                                // The typed-address box is cleared and focused for each picked
                                // address. This is left over from manual entry and has no effect
                                // on which addresses are kept.
                                TxtEmailAddress.Clear();
                                TxtEmailAddress.Focus();
                            }
                            else
                            {
                                // The break ends the loop after a single message rather than
                                // showing one message for each address over the limit.
                                MessageBox.Show("Send results only upto 5 email addresses.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure here is logged by message only. If it occurs after the clears, the
                // recipient list may be left empty or partly filled.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddFrom_Click", ex.Message);
            }
        }
        #endregion      
    }
}
