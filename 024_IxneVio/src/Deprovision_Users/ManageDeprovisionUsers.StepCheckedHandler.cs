/*
 * Handles the Checked event for every deprovisioning step in the user control. Each step has two
 * checkboxes: a Chk* box and a *CheckBox box. Either one can raise this handler, and the handler
 * picks the step from the sender's Tag string. For most steps it sets a shared bln* field when
 * either box of the pair is checked. It then expands the step's expander, enables its grid if
 * there is one, forces both boxes checked and shows the step's status image. While it sets the
 * *CheckBox box, it detaches itself from that box so the change cannot re-enter through that
 * subscription. Delete User is kept exclusive of Replace Account, Convert to Shared and Forward to
 * Another Mailbox by unchecking or disabling the other controls, and any exception is written to
 * the error log instead of being rethrown.
 */
#region Using Directives
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Data.SQLite;
using System.Text.RegularExpressions;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Win32;
using Pelvera.Office.Application;
using System.Security.Cryptography;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantManagement;
using Microsoft.Exchange.WebServices.Data;
using System.Linq;
using Pelvera.Office.Application.ActivityLogging;
using Pelvera.Office.Application.Logging;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Microsoft.Graph;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Web;
#endregion

namespace IxneVio.Deprovision_Users
{
    public partial class ManageDeprovisionUsers : System.Windows.Controls.UserControl
    {
        #region "Methods"        

        /// <summary>
        /// Shared handler for all step checkboxes, so each case must finish with both boxes of its
        /// pair checked and this same handler re-attached. The bln* fields are only ever set to
        /// true here; nothing in this method sets one back to false.
        /// </summary>
        public void ResetuserpasswordCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Everything is inside the try, so a failure in any case stops that case partway
            // through. For example, an exception thrown by a Load call would leave the expander
            // unopened and the boxes out of sync.
            try
            {
                // If the sender is not a CheckBox, or its Tag is null, this throws a
                // NullReferenceException that the catch logs. A Tag that matches no case label
                // does nothing.
                switch ((sender as System.Windows.Controls.CheckBox).Tag.ToString())
                {
                    // Each label must match the Tag text set on the checkbox exactly, case
                    // included; a Tag of "reset password" would fall through every case silently.
                    case "Reset Password":
                        // The flag is set if either box of the pair is checked, so it does not
                        // matter which of the two raised the event.
                        if (ChkResetuserpassword.IsChecked == true || ResetuserpasswordCheckBox.IsChecked == true)
                        {
                            blnResetUserPassword = true;
                        }
                       
                        // The expander and grid are opened whether or not the flag was set above.
                        ExpResetuserpassword.IsExpanded = true;
                        ResetuserpasswordGrid.IsEnabled = true;
                        // Detaching first means that setting IsChecked on this box cannot raise
                        // Checked back into this handler through this subscription; the += two
                        // lines later restores it. The Chk* box is set without detaching anything.
                        ResetuserpasswordCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        // Setting IsChecked to true raises Checked only when the box was not
                        // already checked, so the box that sent the event causes no second call.
                        ResetuserpasswordCheckBox.IsChecked = true;
                        ChkResetuserpassword.IsChecked = true;
                        ResetuserpasswordCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        // The image is made visible only here; this handler never hides it again.
                        ImgResetUserPassword.Visibility = Visibility.Visible;
                        
                        break;
                    // Same pattern as Reset Password, but there is no grid to enable for this
                    // step.
                    case "Wipe Mobile Devices":
                        if (ChkRemovemobiledevices.IsChecked == true || RemovemobiledevicesCheckBox.IsChecked == true)
                        {
                            blnWipeMobileDevice = true;
                        }
                       
                        ExpRemovemobiledevices.IsExpanded = true;
                        // The handler detached and re-attached is this same shared method, not a
                        // step-specific one.
                        RemovemobiledevicesCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        RemovemobiledevicesCheckBox.IsChecked = true;
                        ChkRemovemobiledevices.IsChecked = true;
                        RemovemobiledevicesCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgRemoveMobileDevice.Visibility = Visibility.Visible;
                        
                        break;

                    // Same pattern, setting blnRemoveLicenses.
                    case "Remove Licenses":
                        if (ChkRemoveLicenses.IsChecked == true || RemoveLicensesCheckBox.IsChecked == true)
                        {
                            blnRemoveLicenses = true;
                        }
                       
                        ExpRemoveLicenses.IsExpanded = true;
                        RemoveLicensesCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        RemoveLicensesCheckBox.IsChecked = true;
                        ChkRemoveLicenses.IsChecked = true;
                        RemoveLicensesCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgRemoveLicenses.Visibility = Visibility.Visible;
                        
                        break;
                    // Replace Account and Delete User exclude each other.
                    case "Replace Account":
                        if (ChkReplacementAccount.IsChecked == true || ReplacementAccountCheckBox.IsChecked == true)
                        {
                            blnReplaceAccount = true;                         
                        }
                        // Unchecking the other step's *CheckBox here, and the same move in the
                        // Delete User case, keeps only one of the two selected. Only
                        // DeleteuserCheckBox is cleared; ChkDeleteuser is left as it is.
                        DeleteuserCheckBox.IsChecked = false;
                        ExpReplacementAccounts.IsExpanded = true;
                        ReplacementAccountGrid.IsEnabled = true;
                        ReplacementAccountCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ReplacementAccountCheckBox.IsChecked = true;
                        ChkReplacementAccount.IsChecked = true;
                        ReplacementAccountCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgReplacementAccount.Visibility = Visibility.Visible;
                        
                        break;
                    // This case, like Archive User Mailbox, also triggers loading work in addition
                    // to the UI changes.
                    case "Grant Access to Admin":
                        if (ChkGrantFullAccessforadmin.IsChecked == true || GrantFullAccessforadminCheckBox.IsChecked == true)
                        {
                            blnGrantUserAccesstoAdmin = true;                            
                        }

                        // Permissionstatus is assigned before LoadOutlookProcessing runs, so the
                        // load sees false here. Archive User Mailbox assigns true before its own
                        // loads.
                        Permissionstatus = false;
                        // The load runs every time this case is hit, even when the flag above was
                        // not set.
                        LoadOutlookProcessing();

                        ExpGrantFullAccessforAdmin.IsExpanded = true;
                        GrantAccesstoUserforAdminGrid.IsEnabled = true;
                        GrantFullAccessforadminCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        GrantFullAccessforadminCheckBox.IsChecked = true;
                        ChkGrantFullAccessforadmin.IsChecked = true;
                        GrantFullAccessforadminCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgGrantFullAccessforAdmin.Visibility = Visibility.Visible;
                        
                        break;
                    // Same pattern, but this case calls the prerequisite and Outlook loads first.
                    case "Archive User Mailbox":
                        if (ChkArchiveUserMailbox.IsChecked == true || ArchiveUserMailboxCheckBox.IsChecked == true)
                        {
                            blnArchiveMailbox = true;                           
                        }

                        // Set to true before both loads, which is the opposite of Grant Access to
                        // Admin.
                        Permissionstatus = true;
                        // LoadPrerequisite is called before LoadOutlookProcessing. Keep this order
                        // when editing, since both run after Permissionstatus is set.
                        LoadPrerequisite();
                        LoadOutlookProcessing();

                        ExpArchiveUserMailbox.IsExpanded = true;
                        ArchiveUserMailboxGrid.IsEnabled = true;
                        ArchiveUserMailboxCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ArchiveUserMailboxCheckBox.IsChecked = true;
                        ChkArchiveUserMailbox.IsChecked = true;
                        ArchiveUserMailboxCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgArchiveUserMailbox.Visibility = Visibility.Visible;
                        
                        break;
                    // Same pattern, setting blnGrantAccesstoAdmintoUserOnedrive and enabling the
                    // OneDrive access grid.
                    case "Grant Access to OneDrive":
                        if (ChkGrantAccesstoUserOnedrive.IsChecked == true || GrantAccesstoUserOnedriveCheckBox.IsChecked == true)
                        {
                            blnGrantAccesstoAdmintoUserOnedrive = true;                           
                        }

                        ExpGrantAccesstoUserOnedrive.IsExpanded = true;
                        GrantAccesstoUserOneDriveGrid.IsEnabled = true;
                        GrantAccesstoUserOnedriveCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        GrantAccesstoUserOnedriveCheckBox.IsChecked = true;
                        ChkGrantAccesstoUserOnedrive.IsChecked = true;
                        GrantAccesstoUserOnedriveCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgGrantAccesstoOneDrive.Visibility = Visibility.Visible;
                        
                        break;
                    // Same pattern, setting blnArchiveUserOneDrive.
                    case "Archive OneDrive Content":
                        if (ChkArchiveOneDriveContent.IsChecked == true || ArchiveOneDriveContentCheckBox.IsChecked == true)
                        {
                            blnArchiveUserOneDrive = true;                            
                        }

                        ExpArchiveOneDriveContent.IsExpanded = true;
                        ArchiveOneDriveContentGrid.IsEnabled = true;
                        ArchiveOneDriveContentCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ArchiveOneDriveContentCheckBox.IsChecked = true;
                        ChkArchiveOneDriveContent.IsChecked = true;
                        ArchiveOneDriveContentCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgArchiveOneDrive.Visibility = Visibility.Visible;
                        
                        break;
                    // Same pattern, setting blnCopyRolePermissions.
                    case "Copy Role Permissions":
                        if (ChkCopyRolePermissions.IsChecked == true || CopyRolePermissionsCheckBox.IsChecked == true)
                        {
                            blnCopyRolePermissions = true;                           
                        }

                        ExpCopyRolePermissions.IsExpanded = true;
                        CopyRolePermissionsGrid.IsEnabled = true;
                        CopyRolePermissionsCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        CopyRolePermissionsCheckBox.IsChecked = true;
                        ChkCopyRolePermissions.IsChecked = true;
                        CopyRolePermissionsCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgCopyRolePermissions.Visibility = Visibility.Visible;
                        
                        break;
                    // Same pattern, setting blnCopyAdminRolePermissions.
                    case "Copy Admin Role Permissions":
                        if (ChkCopyAdminRolePermissions.IsChecked == true || CopyAdminRolePermissionsCheckBox.IsChecked == true)
                        {
                            blnCopyAdminRolePermissions = true;                          
                        }
                        ExpCopyAdminRolePermissions.IsExpanded = true;
                        CopyAdminRolePermissionsGrid.IsEnabled = true;
                        CopyAdminRolePermissionsCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        CopyAdminRolePermissionsCheckBox.IsChecked = true;
                        ChkCopyAdminRolePermissions.IsChecked = true;
                        CopyAdminRolePermissionsCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgCopyAdminRolePermissions.Visibility = Visibility.Visible;
                        
                        break;
                    // Same pattern, setting blnCopyGroupMembership.
                    case "Copy Group Membership":
                        if (ChkCopyGroups.IsChecked == true || CopyGroupsCheckBox.IsChecked == true)
                        {
                            blnCopyGroupMembership = true;                         
                        }
                        ExpCopyGroups.IsExpanded = true;
                        CopyGroupsGrid.IsEnabled = true;
                        CopyGroupsCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        CopyGroupsCheckBox.IsChecked = true;
                        ChkCopyGroups.IsChecked = true;
                        CopyGroupsCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgCopyGroups.Visibility = Visibility.Visible;
                        
                        break;

                    // Forwarding and Delete User exclude each other through IsEnabled rather than
                    // by unchecking.
                    case "Forward to Another Mailbox":
                        if (ChkForwardingEmailAddress.IsChecked == true || ForwardingEmailAddressCheckBox.IsChecked == true)
                        {
                            blnForwardAddresstoAnotherMailbox = true;                            
                            // Both Delete User boxes are disabled so the user cannot be deleted
                            // while mail is forwarded.
                            ChkDeleteuser.IsEnabled = false;
                            DeleteuserCheckBox.IsEnabled = false;                                
                        }
                        else
                        {
                            // The Delete User boxes are re-enabled only if neither Convert to
                            // Shared nor Forwarding is checked, since either one alone blocks
                            // deletion. The test reads only the Chk* boxes. Example: Convert
                            // checked and Forwarding unchecked keeps Delete User disabled.
                            if (ChkConvertUsertoSharedMailbox.IsChecked == false && ChkForwardingEmailAddress.IsChecked == false)
                            {
                                ChkDeleteuser.IsEnabled = true;
                                DeleteuserCheckBox.IsEnabled = true;                              
                            }
                        }
                        ExpForwardingEmailAddress.IsExpanded = true;
                        // ForwardUsersEmails is the control enabled for this step, in place of a
                        // *Grid.
                        ForwardUsersEmails.IsEnabled = true;
                        ForwardingEmailAddressCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ForwardingEmailAddressCheckBox.IsChecked = true;
                        ChkForwardingEmailAddress.IsChecked = true;
                        ForwardingEmailAddressCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgForwardEmail.Visibility = Visibility.Visible;
                        
                        break;
                    // Same pattern, setting blnStopEmailForward; there is no grid to enable.
                    case "Stop Email Forward":
                        if (ChkStopEmailForward.IsChecked == true || StopEmailForwardCheckBox.IsChecked == true)
                        {
                            blnStopEmailForward = true;                            
                        }
                        ExpStopEmailForwarding.IsExpanded = true;
                        StopEmailForwardCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        StopEmailForwardCheckBox.IsChecked = true;
                        ChkStopEmailForward.IsChecked = true;
                        StopEmailForwardCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgStopEmail.Visibility = Visibility.Visible;
                        
                        break;
                    // Mirrors Forward to Another Mailbox: converting to a shared mailbox also
                    // disables both Delete User boxes.
                    case "Convert to Shared":
                        if (ChkConvertUsertoSharedMailbox.IsChecked == true || ConvertUsertoSharedMailboxCheckBox.IsChecked == true)
                        {
                            blnConverttoSharedMailbox = true;                           
                            ChkDeleteuser.IsEnabled = false;
                            DeleteuserCheckBox.IsEnabled = false;
                        }
                        else
                        {
                            // Same two-condition test as in the forwarding case, so turning one of
                            // them off leaves Delete User disabled while the other is still
                            // checked.
                            if (ChkConvertUsertoSharedMailbox.IsChecked == false && ChkForwardingEmailAddress.IsChecked == false)
                            {
                                ChkDeleteuser.IsEnabled = true;
                                DeleteuserCheckBox.IsEnabled = true;                              
                            }
                        }
                        ExpConvertUsertoSharedMailbox.IsExpanded = true;
                        ConvertUsertoSharedMailboxCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ConvertUsertoSharedMailboxCheckBox.IsChecked = true;
                        ChkConvertUsertoSharedMailbox.IsChecked = true;
                        ConvertUsertoSharedMailboxCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgConvertShared.Visibility = Visibility.Visible;
                        
                        break;
                    // Same pattern, and it also shows the step's hyperlink.
                    case "Remove User from Groups":
                        if (ChkRemoveDistributionGroups.IsChecked == true || RemoveDistributionGroupsCheckBox.IsChecked == true)
                        {
                            blnRemoveUserfromDistributionGroups = true;                            
                        }

                        ExpRemoveDistributionGroups.IsExpanded = true;
                        RemoveDistributionGroupsCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        RemoveDistributionGroupsCheckBox.IsChecked = true;
                        ChkRemoveDistributionGroups.IsChecked = true;
                        RemoveDistributionGroupsCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgRemoveDistGroup.Visibility = Visibility.Visible;
                        // HplinkRemoveGroups is shown only by this case, alongside the image.
                        HplinkRemoveGroups.Visibility = Visibility.Visible;
                        
                        break;
                    // Same pattern as Remove User from Groups, with its own hyperlink.
                    case "Remove User from Administration Roles":
                        if (ChkRemoveADAdministrationRoles.IsChecked == true || RemoveADAdministrationRolesCheckBox.IsChecked == true)
                        {
                            blnRemoveUserfromADAdministrationRoles = true;                           
                        }
                        ExpRemoveADAdministrationRoles.IsExpanded = true;
                        RemoveADAdministrationRolesCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        RemoveADAdministrationRolesCheckBox.IsChecked = true;
                        ChkRemoveADAdministrationRoles.IsChecked = true;
                        RemoveADAdministrationRolesCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgRemoveADAdminRoles.Visibility = Visibility.Visible;
                        HplinkRemoveADRoles.Visibility = Visibility.Visible;                        
                        break;
                    // Same pattern again, showing HplinkRemoveRoles.
                    case "Remove User from Exchange Roles":
                        if (ChkRemoveAdministrationRoles.IsChecked == true || RemoveAdministrationRolesCheckBox.IsChecked == true)
                        {
                            blnRemoveUserfromAdminRoles = true;                            
                        }
                        ExpRemoveAdministrationRoles.IsExpanded = true;
                        RemoveAdministrationRolesCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        RemoveAdministrationRolesCheckBox.IsChecked = true;
                        ChkRemoveAdministrationRoles.IsChecked = true;
                        RemoveAdministrationRolesCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgRemoveAdminRoles.Visibility = Visibility.Visible;
                        HplinkRemoveRoles.Visibility = Visibility.Visible;
                        break;
                    // The reverse side of the exclusions: choosing Delete User disables the
                    // Convert to Shared and Forwarding boxes.
                    case "Delete User":
                        if (ChkDeleteuser.IsChecked == true || DeleteuserCheckBox.IsChecked == true)
                        {
                            // All four boxes, both Chk* and *CheckBox for each step, are disabled
                            // so neither box of either pair can be chosen alongside deletion.
                            blnDeleteUser = true;  
                            ChkConvertUsertoSharedMailbox.IsEnabled = false;
                            ConvertUsertoSharedMailboxCheckBox.IsEnabled = false;
                            ChkForwardingEmailAddress.IsEnabled = false;
                            ForwardingEmailAddressCheckBox.IsEnabled = false;
                            
                        }
                        else
                        {
                            // Unlike the forwarding and convert cases, this re-enable has no
                            // further test. It runs whenever neither Delete User box is checked.
                            ChkConvertUsertoSharedMailbox.IsEnabled = true;
                            ConvertUsertoSharedMailboxCheckBox.IsEnabled = true;
                            ChkForwardingEmailAddress.IsEnabled = true;
                            ForwardingEmailAddressCheckBox.IsEnabled = true;
                        }

                        // Clears Replace Account, matching what the Replace Account case does to
                        // DeleteuserCheckBox.
                        ReplacementAccountCheckBox.IsChecked = false;
                        ExpDeleteuser.IsExpanded = true;
                        DeleteUserGrid.IsEnabled = true;
                        // Same detach, set and re-attach sequence as the other steps.
                        DeleteuserCheckBox.Checked -= new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        DeleteuserCheckBox.IsChecked = true;
                        ChkDeleteuser.IsChecked = true;
                        DeleteuserCheckBox.Checked += new RoutedEventHandler(ResetuserpasswordCheckBox_Checked);
                        ImgDeleteUser.Visibility = Visibility.Visible;
                        
                        break;
                    // This step only sets its flag. It has no paired *CheckBox to sync and no
                    // expander or image to update, and only ChkDeleteUserfromRecycleBin is read.
                    case "Delete User from Recyclebin":
                        if (ChkDeleteUserfromRecycleBin.IsChecked == true)
                        {
                            blnDeleteUserfromRecycleBin = true;                           
                        }
                        break;
                    // Like the recycle bin step, this sets blnRestrictUser from ChkRestrictuser
                    // alone and changes no UI.
                    case "Restrict User":
                        if (ChkRestrictuser.IsChecked == true)
                        {
                            blnRestrictUser = true;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, together with the module name and the
                // literal method name, so the stack trace is lost. The literal spells "Checkbox"
                // with a lower-case b and would need updating if the method is renamed.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ManageDeprovisionUsers.ModuleName, "ResetuserpasswordCheckbox_Checked", ex.Message);
            }
        }

        #endregion
    }
}
