/*
 * Runs the checked deprovisioning steps for every address in lstUserDeprovsion on a
 * BackgroundWorker thread, and exports a mailbox or online archive to PST on request.
 * bgWorker_DoWork first opens or reuses an Exchange Online PowerShell runspace. It prefetches
 * admin roles, mailbox roles and distribution groups as the task flags require, and pages in all
 * directory users from both an Azure AD Graph client and a Microsoft Graph client. It then handles
 * one user at a time, setting DeprovisionUserEmailAddress and running each checked step in a fixed
 * order that ends with license removal, access restriction and deletion. The export methods read
 * that same field and block until the export session call returns.
 */
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;
using Microsoft.Graph;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.VisualBasic;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using DataTable = System.Data.DataTable;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using Group = Microsoft.Graph.Group;
using Task = System.Threading.Tasks.Task;
using User = Microsoft.Graph.User;
namespace DeprovisionTaskRunner
{
    /// <summary>
    /// Deprovison Task Runner
    /// </summary>
    public partial class DeprovisionTaskRunner : Form
    {
        /// <summary>
        /// DoWork handler for the background worker. The body contains no await, so it runs start
        /// to finish on the thread that raised DoWork. All UI updates therefore go through Invoke
        /// whenever InvokeRequired is true.
        /// </summary>
        public async void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The outer try covers connection setup and prefetching. A failure there is logged and
            // skips every user. The finally block still closes a non-MFA runspace.
            try
            {
                // The progress bar is switched to marquee because the loop reports no step counts,
                // so the bar only shows that work is running. ShowMarqueeStyle and SetMarqueeSpeed
                // are marshalled to the UI thread when needed.
                if (progressBar.InvokeRequired)
                {
                    progressBar.Invoke(new MethodInvoker(ShowMarqueeStyle));
                    progressBar.Invoke(new MethodInvoker(SetMarqueeSpeed));
                }
                else
                {
                    // Same settings as the invoked path: marquee style with an animation speed of
                    // 30 ms.
                    progressBar.Style = ProgressBarStyle.Marquee;
                    progressBar.MarqueeAnimationSpeed = 30;
                }

                // A stored profile for the run-as account, when one exists, replaces
                // adminCredential. Otherwise the value already held in the field is used.
                if (ProfileManagerBase.IsProfileExist(taskDetails.OnlineUserName))
                {
                    adminCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(taskDetails.OnlineUserName);
                }

                // The logon name and password are copied into fields so that later steps can read
                // them without the credential object.
                LogonUsername = adminCredential.UserName;
                LogonPassword = adminCredential.Password;

                SecureString securestring = new SecureString();
                string logonUserpwd = adminCredential.Password;
                // The password is copied one character at a time, because SecureString offers no
                // constructor that takes a plain string.
                foreach (char c in logonUserpwd)
                {
                    securestring.AppendChar(c);
                }

                PSCredential cred = new PSCredential(taskDetails.OnlineUserName, securestring);

                // Remote PowerShell endpoint of Exchange Online that the non-MFA runspace connects
                // to.
                string exchgcConstr = "https://outlook.office365.com/powershell-liveid/";
                // Without MFA, a new runspace is opened from the user name and password on every
                // run. It is opened explicitly if OpenRunspace returns it in the Closed state. The
                // finally block disposes it at the end.
                if (!Valuestore.UseMFA)
                {
                    Common.OpenRunspace(adminCredential.UserName,
                                        adminCredential.Password, exchgcConstr, out powerShellRunspace, RunspaceConnectionInfo, "");
                    if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        powerShellRunspace.Open();
                    }
                }
                else
                {
                    // With MFA, the runspace is cached in Valuestore.RegularRunspace and reused
                    // across runs. A new MFA connection is made only when nothing is cached yet or
                    // the cached one has closed. This runspace is not disposed in the finally
                    // block.
                    string connectMessage = string.Empty;
                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref connectMessage, out powerShellRunspace, "");
                        Valuestore.RegularRunspace = powerShellRunspace;
                    }
                    else
                    {
                        powerShellRunspace = Valuestore.RegularRunspace;
                        if (powerShellRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref connectMessage, out powerShellRunspace, "");
                            Valuestore.RegularRunspace = powerShellRunspace;
                        }
                    }
                }

                // Defaults for the prefetch. If a fetch below is not needed or fails, dtAdminRoles
                // stays an empty table, while resultObjMailboxRoles and lstGroups stay null.
                DataTable dtAdminRoles = new DataTable();
                Collection<PSObject> resultObjMailboxRoles = null;
                List<IGroup> lstGroups = null;

                // Azure AD Graph client. Its IUser objects, with ObjectId and UserPrincipalName,
                // feed the password reset, account replacement and group-copy lookups.
                var groupClient = Common.GetActiveDirectoryClient();
                try
                {
                    // Mailbox role data is fetched once for all users when any of the three
                    // role-related steps is checked. The admin role table is fetched only for the
                    // two steps that read it.
                    if (taskDetails.CopyPermissionsChecked ||
                        taskDetails.RemoveUserFromAdministrationRolesChecked ||
                        taskDetails.RemoveUserFromAdminRoleChecked)
                    {
                        if (taskDetails.CopyPermissionsChecked ||
                            taskDetails.RemoveUserFromAdministrationRolesChecked)
                        {
                            dtAdminRoles = _GetAdministrationRoles();
                        }

                        resultObjMailboxRoles = GetAllAdminRoles2();
                    }

                    // Fetches the admin role table if the copy-roles step needs it and it has not
                    // been loaded yet. It is also fetched again when an earlier fetch returned
                    // zero rows.
                    if (taskDetails.CopyAdministrationRolesChecked && dtAdminRoles.Rows.Count == 0)
                    {
                        dtAdminRoles = _GetAdministrationRoles();
                    }

                    // The group list is shared by the remove-from-groups step and the
                    // copy-membership step, so it is loaded once for both.
                    if (taskDetails.RemoveUserFromDistributionGroupChecked ||
                        taskDetails.CopyGroupMembershipChecked)
                    {
                        lstGroups = _GetDistributionGroups();
                    }
                }
                catch { }

                // Reads every directory user page by page. CurrentPage holds one page, and
                // MorePagesAvailable together with GetNextPageAsync give the next one. Example:
                // with three pages, the loop body runs three times and the flag stays false only
                // after the last page.
                List<IUser> lstAllUsers = new List<IUser>();
                // .Result blocks the worker thread until the first page arrives. An error surfaces
                // as an AggregateException that the outer catch logs.
                var adUsers = groupClient.Users.ExecuteAsync().Result;
                bool morepages = false;
                do
                {
                    morepages = false;
                    foreach (var we in adUsers.CurrentPage.ToList())
                    {

                        lstAllUsers.Add(we);
                    }

                    if (adUsers.MorePagesAvailable)
                    {
                        adUsers = adUsers.GetNextPageAsync().Result;
                        morepages = true;
                    }
                } while (morepages);

                // Microsoft Graph client acting as the application for the stored tenant and
                // application id. Its users feed the role, group, restriction and deletion steps.
                var graphClient = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);

                List<Microsoft.Graph.User> lstAllGraphUsers = new List<Microsoft.Graph.User>();
                // Microsoft Graph paging: NextPageRequest is null on the last page, which ends the
                // do/while loop. Until then, each page's users are appended to lstAllGraphUsers.
                var graphusers = graphClient.Users
                .Request().GetAsync().Result;
                bool morePages = false;
                do
                {
                    morePages = false;
                    foreach (var we in graphusers.CurrentPage.ToList())
                    {

                        lstAllGraphUsers.Add(we);
                    }

                    if (graphusers.NextPageRequest != null)
                    {
                        graphusers = graphusers.NextPageRequest.GetAsync().Result;
                        morePages = true;
                    }
                } while (morePages);


                // Each user gets its own try/catch, so one user's failure is logged and the loop
                // moves on to the next address.
                foreach (string lstUser in lstUserDeprovsion)
                {
                    try
                    {
                        // Shared field that helpers read as the address of the user being
                        // deprovisioned. It is set before any step runs for this user.
                        DeprovisionUserEmailAddress = lstUser;
                        string UserName = string.Empty;
                        string UserObjId = string.Empty;

                        try
                        {
                            // Finds the directory entry for the current user through the
                            // IsSelectedUser predicate. If several entries match, the last one's
                            // UPN and object id are kept. If none match, or the query throws, both
                            // stay empty.
                            List<IUser> UserArr = lstAllUsers.Cast<IUser>().Where(IsSelectedUser).ToList();
                            if (UserArr.ToList().Count > 0)
                            {
                                foreach (var usr in UserArr.ToList())
                                {
                                    UserName = usr.UserPrincipalName;
                                    UserObjId = usr.ObjectId;
                                }
                            }
                        }
                        catch (Exception) { }

                        // The InvokeRequired check is made on progressBar, and its result decides
                        // how both labels are updated.
                        if (progressBar.InvokeRequired)
                        {
                            featureNameLabel.Invoke(new MethodInvoker(ShowFeatureName));
                            emailLabel.Invoke(new MethodInvoker(ShowUserEmail));
                        }
                        else
                        {
                            featureNameLabel.Text = taskDetails.FeatureName;
                            emailLabel.Text = DeprovisionUserEmailAddress;
                        }

                        #region ResetUserPassword
                        // Each step below follows the same pattern: check the task flag, show its
                        // status text on the UI thread, then call the helper. Steps run in the
                        // order written, so account deletion comes after every step that still
                        // reads the user.
                        if (taskDetails.ResetUserPasswordChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowResettingPassword));
                            }
                            else
                            {
                                statusLabel.Text = "Resetting user password...";
                            }
                            // Gets the Azure AD user list and client rather than the Microsoft
                            // Graph ones.
                            ResetUserPasswords(lstAllUsers, groupClient);
                        }
                        #endregion
                        #region WipeMobileDevices

                        if (taskDetails.WipeMobileDevicesChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowRemovingMobileAccess));
                            }
                            else
                            {
                                statusLabel.Text = "Removing user mobile device access...";
                            }
                            _wipeMobiles();
                        }
                        #endregion
                        #region ReplaceAccount

                        if (taskDetails.ReplaceAccountChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowReplacingUserAccount));
                            }
                            else
                            {
                                statusLabel.Text = "Replacing user account with another account...";
                            }
                            // Only replacement entries whose SelectedUserName matches the resolved
                            // UPN, ignoring case, are applied. If the UPN was not resolved,
                            // UserName is empty and a non-empty SelectedUserName never matches.
                            foreach (UserReplaceDeprovsionDetails userreplacedet in Userreplacedeprovisiondetails)
                            {
                                if (string.Equals(userreplacedet.SelectedUserName.ToString(), UserName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    _ReplaceUserAccount(userreplacedet, lstAllUsers, groupClient);
                                }
                            }
                        }
                        #endregion

                        #region GrantFullMailboxAccess

                        if (taskDetails.GrantFullAccessToUserForAdminChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowGrantingFullMailboxAccess));
                            }
                            else
                            {
                                statusLabel.Text = "Granting full access permissions to the user account for administrator account...";
                            }
                            // The run-as account setting from the task is passed on to decide how
                            // full mailbox access is granted.
                            var grantfulltrust = taskDetails.GrantFullAccesstoRunAsAccount;
                            _GrantAccessToUserMailboxForAdmin(grantfulltrust);
                        }
                        #endregion
                        #region ArchiveUserMailbox

                        if (taskDetails.ArchiveUserMailboxChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowArchivingMailbox));
                            }
                            else
                            {
                                statusLabel.Text = "Archiving user mailbox to PST file...";
                            }
                            // Display name and primary SMTP address start empty. If Get-Mailbox
                            // fails or a property is missing, the archive call receives empty
                            // strings.
                            string displayName = string.Empty;
                            string UPN = string.Empty;
                            Collection<PSObject> psObjects = null;
                            try
                            {
                                // Runs Get-Mailbox for the current address inside the shared
                                // runspace, which holds the Exchange session opened above.
                                var cmd = PowerShell.Create().AddCommand("Get-Mailbox");
                                cmd.AddParameter("Identity", DeprovisionUserEmailAddress);
                                cmd.AddParameter("-ResultSize", "unlimited");
                                cmd.Runspace = powerShellRunspace;
                                psObjects = cmd.Invoke();
                            }
                            catch (Exception) { }
                            if (psObjects != null)
                            {
                                if (psObjects.Count > 0)
                                {
                                    // With several results, the values of the last mailbox read
                                    // win. A mailbox that lacks a property is skipped by the inner
                                    // catch.
                                    foreach (PSObject psobj in psObjects)
                                    {
                                        try
                                        {
                                            displayName = psobj.Properties["DisplayName"].Value.ToString();
                                            UPN = psobj.Properties["PrimarySmtpAddress"].Value.ToString();
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                            // Called even when the lookup found nothing, using the values gathered
                            // above and false as the third argument.
                            _ArchiveUserMailbox(UPN, displayName, false);
                        }
                        #endregion
                        #region GrantAccessToUserOnedrive

                        if (taskDetails.GrantAccessToUserOneDriveChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowGrantingOneDriveAccess));
                            }
                            else
                            {
                                statusLabel.Text = "Granting admin access permissions to user one drive...";
                            }
                            _GrantAccessToUserOneDrive();
                        }
                        #endregion
                        #region ArchiveUserOneDrive

                        if (taskDetails.ArchiveUserOneDriveChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowArchivingOneDrive));
                            }
                            else
                            {
                                statusLabel.Text = "Archiving user one drive content...";
                            }
                            // The archive is waited on here, so the handler does not return
                            // before every later step for this user, and all remaining users, has run.
                            _ArchiveUserOneDrive(UserName).GetAwaiter().GetResult();
                        }
                        #endregion
                        #region CopyPermissions

                        if (taskDetails.CopyPermissionsChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowCopyingAdminRolePermissions));
                            }
                            else
                            {
                                statusLabel.Text = "Copying Admin Role Permissions for Users...";
                            }
                            // Entries are matched to the current user by exact, case-sensitive key
                            // equality. Only the first array element is used, after trimming.
                            // Example: key a@x with value [" b@x "] gives valueList b@x, while a
                            // blank first element skips the entry.
                            var CopyPermissionsCollFound = CopyPermissionsColl.Cast<KeyValuePair<string, string[]>>().Where(p => p.Key == lstUser);
                            if (CopyPermissionsCollFound.ToList().Count > 0)
                            {
                                foreach (var keyValuePairUpn in CopyPermissionsCollFound)
                                {
                                    string keyUPN = keyValuePairUpn.Key;
                                    string valueList = keyValuePairUpn.Value[0].Trim();
                                    if (!string.IsNullOrEmpty(valueList))
                                    {
                                        // Uses the mailbox role results prefetched before the
                                        // loop, which may be null if that fetch failed.
                                        _CopyUserPermissions(resultObjMailboxRoles, valueList);
                                    }
                                }
                            }
                        }
                        #endregion
                        #region CopyAdminRolePermissions

                        if (taskDetails.CopyAdministrationRolesChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowCopyingAdminRolePermissionsStatus));
                            }
                            else
                            {
                                statusLabel.Text = "Copying Admin Role Permissions for Users...";
                            }
                            // Same key lookup as the copy-permissions step, but run against
                            // CopyAdminPermissionsColl.
                            var CopyAdminPermissionsCollFound = CopyAdminPermissionsColl.Cast<KeyValuePair<string, string[]>>().Where(p => p.Key == lstUser);
                            if (CopyAdminPermissionsCollFound.ToList().Count > 0)
                            {
                                foreach (var keyValuePairUpn in CopyAdminPermissionsCollFound)
                                {
                                    string CopyAdminUserEmail = keyValuePairUpn.Key;
                                    string valueList = keyValuePairUpn.Value[0].Trim();
                                    if (!string.IsNullOrEmpty(valueList) && taskDetails.CopyAdministrationRolesChecked)
                                    {
                                        // Picks admin-role rows whose CopytoAnotherUser column
                                        // equals the entry's key. Each row's first four columns
                                        // are read as display name, email, UPN and role name.
                                        var administrationCopyPermissionRolesRows = dtAdminRoles.Rows.Cast<DataRow>().Where(p => p["CopytoAnotherUser"].ToString() == CopyAdminUserEmail);
                                        if (administrationCopyPermissionRolesRows.ToList().Count > 0)
                                        {
                                            foreach (DataRow dr in administrationCopyPermissionRolesRows)
                                            {
                                                try
                                                {
                                                    string _displayName = dr.ItemArray[0].ToString();
                                                    string _email = dr.ItemArray[1].ToString();
                                                    string _userprincipalName = dr.ItemArray[2].ToString();
                                                    string _adminrolename = dr.ItemArray[3].ToString();
                                                    // A row is copied only when the key equals the
                                                    // current address, ignoring case. Failures are
                                                    // caught for each row, so one bad row does not stop
                                                    // the rest.
                                                    if (string.Equals(CopyAdminUserEmail, DeprovisionUserEmailAddress, StringComparison.InvariantCultureIgnoreCase))
                                                    {
                                                        _CopyUserAdministrationRoles(_displayName, _email, _userprincipalName, valueList, CopyAdminUserEmail, lstAllGraphUsers, graphClient);
                                                    }

                                                }
                                                catch (Exception) { }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                        #endregion
                        #region CopyGroupMembership

                        if (taskDetails.CopyGroupMembershipChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowCopyingGroupMembership));
                            }
                            else
                            {
                                statusLabel.Text = "Copying group membership for Users...";
                            }
                            // For each matching entry, the first value is the address of the
                            // account to copy membership to. It is resolved below to a UPN and
                            // object id.
                            var CopyGroupMembershipCollFound = CopyGroupMembershipColl.Cast<KeyValuePair<string, string[]>>().Where(p => p.Key == lstUser);
                            if (CopyGroupMembershipCollFound.ToList().Count > 0)
                            {
                                foreach (var keyValue in CopyGroupMembershipCollFound)
                                {
                                    string CopyGroupMembershipupn = keyValue.Key;
                                    string CopytoAnotherUserupn = keyValue.Value[0].Trim();
                                    string CopytoAnotherUser = string.Empty;
                                    string CopyUserObjId = string.Empty;
                                    try
                                    {
                                        // Only enabled accounts whose Mail matches the target
                                        // address, ignoring case, qualify. An account with a null
                                        // Mail makes the query throw, and the catch leaves both
                                        // values empty.
                                        List<IUser> CopyUserArr = lstAllUsers.Cast<IUser>().Where(p => p.Mail.ToLower() == CopytoAnotherUserupn.ToLower() && p.AccountEnabled == true).ToList();
                                        if (CopyUserArr.ToList().Count > 0)
                                        {
                                            foreach (var usr in CopyUserArr.ToList())
                                            {
                                                CopytoAnotherUser = usr.UserPrincipalName;
                                                CopyUserObjId = usr.ObjectId;
                                            }
                                        }
                                    }
                                    catch (Exception) { }
                                    if (!string.IsNullOrEmpty(CopytoAnotherUserupn) && taskDetails.CopyGroupMembershipChecked)
                                    {
                                        // Gathers group memberships from the deprovisioned
                                        // address, the resolved target and the prefetched group
                                        // list. The resulting list is then passed to
                                        // RemoveUsersFromDistributionGroups with the Graph client
                                        // and user list.
                                        var lstDistGroups = GetUserGroupMemberships(DeprovisionUserEmailAddress, CopyUserObjId,
                                            CopytoAnotherUser, lstAllGraphUsers, graphClient, lstGroups);

                                        RemoveUsersFromDistributionGroups(lstDistGroups, graphClient, lstAllGraphUsers);

                                    }
                                }
                            }
                        }
                        #endregion
                        #region StopMailForwadAdrress

                        if (taskDetails.StopEmailForwardAddress)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowRemovingForwardingAddress));
                            }
                            else
                            {
                                statusLabel.Text = "Removing user email forwarding address...";
                            }
                            _stopForwardAddress();

                        }
                        #endregion
                        #region ForwardEmailAddress

                        if (taskDetails.ForwardEmailAddressChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowForwardingIncomingEmail));
                            }
                            else
                            {
                                statusLabel.Text = "Forwarding user incoming emails to another recipient...";
                            }
                            // A forward is configured only when the first address is non-blank and
                            // the key equals the current address, ignoring case. Only
                            // forwardlistarr[0] is used, even if more addresses are present.
                            var ForwardColl1 = ForwardColl.Cast<KeyValuePair<string, string[]>>().Where(p => p.Key == lstUser);
                            if (ForwardColl1.ToList().Count > 0)
                            {
                                foreach (KeyValuePair<string, string[]> keyValuePair in ForwardColl1)
                                {
                                    string[] forwardlistarr = keyValuePair.Value;
                                    if (!string.IsNullOrEmpty(forwardlistarr[0].Trim()) && string.Equals(keyValuePair.Key, DeprovisionUserEmailAddress, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        _ConfigureExchangeForward(forwardlistarr[0]);
                                    }
                                }
                            }
                        }
                        #endregion
                        #region ConvertMailboxType

                        if (taskDetails.ConvertUsertoSharedMailboxChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowConvertingToSharedMailbox));
                            }
                            else
                            {
                                statusLabel.Text = "Converting user mailbox to a shared mailbox...";
                            }
                            _ConvertMailboxType();

                        }
                        #endregion
                        #region RemoveFromDistributionGroup

                        if (taskDetails.RemoveUserFromDistributionGroupChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowRemovingFromDistributionGroups));
                            }
                            else
                            {
                                statusLabel.Text = "Removing user from distribution groups...";
                            }
                            // Passes the resolved UPN and the prefetched group list, which is null
                            // if group loading was skipped or failed.
                            RemoveUserFromGroups(lstGroups, UserName, lstAllGraphUsers, graphClient);

                        }
                        #endregion
                        #region RemoveFromAdministrationRoles

                        if (taskDetails.RemoveUserFromAdministrationRolesChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowRemovingFromAdminRoles));
                            }
                            else
                            {
                                statusLabel.Text = "Removing user from administrator roles...";
                            }
                            // Rows are selected by exact equality of the DeprovisionedUser column
                            // with the current address. Each one is then checked again against
                            // that address using the role-name column, ignoring case.
                            var administrationRolesRows = dtAdminRoles.Rows.Cast<DataRow>().Where(p => p["DeprovisionedUser"].ToString() == lstUser);
                            if (administrationRolesRows.ToList().Count > 0)
                            {
                                foreach (DataRow dr in administrationRolesRows)
                                {
                                    try
                                    {
                                        string _displayName = dr.ItemArray[0].ToString();
                                        string _email = dr.ItemArray[1].ToString();
                                        string _userprincipalName = dr.ItemArray[2].ToString();
                                        string _adminrolename = dr.ItemArray[3].ToString();
                                        if (string.Equals(_adminrolename, DeprovisionUserEmailAddress, StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            RemoveFromAdministrationRoles(_displayName, _email, _userprincipalName, _adminrolename, graphClient, lstAllGraphUsers);
                                        }
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        #endregion
                        #region RemoveFromUserRole

                        if (taskDetails.RemoveUserFromAdminRoleChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowRemovingExchangeRolePermissions));
                            }
                            else
                            {
                                statusLabel.Text = "Removing user from exchange role permissions...";
                            }
                            // Removes the current address from Exchange roles, using the mailbox
                            // role results fetched once before the loop.
                            RemoveUsersFromAdminRoles(resultObjMailboxRoles, DeprovisionUserEmailAddress);
                        }
                        #endregion
                        #region RemoveLicense

                        if (taskDetails.RemoveLicenseChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowRemovingLicenses));
                            }
                            else
                            {
                                statusLabel.Text = "Removing user licenses...";
                            }
                            RemoveUserLicenses();
                        }
                        #endregion
                        #region RestrictUser

                        if (taskDetails.RestrictUser)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowRestrictingAccess));
                            }
                            else
                            {
                                statusLabel.Text = "Restricting user access...";
                            }
                            RestrictUserAccess(lstAllGraphUsers, graphClient);
                        }
                        #endregion
                        #region DeleteUserAccount

                        // Deletion runs last among the steps, so every earlier step still finds
                        // the account.
                        if (taskDetails.DeleteUserAccountChecked)
                        {
                            if (progressBar.InvokeRequired)
                            {
                                statusLabel.Invoke(new MethodInvoker(ShowDeletingUserAccount));
                            }
                            else
                            {
                                statusLabel.Text = "Deleting user account...";
                            }
                            RemoveUserAccount(lstAllGraphUsers, graphClient);
                        }
                        #endregion

                        UserName = null;
                    }
                    catch (Exception ex)
                    {
                        // The message is logged once on its own and once with the inner
                        // exception's message, or an empty string if there is none.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_DoWork", ex.Message);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_DoWork",
                            new object[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_DoWork", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgWorker_DoWork",
                         new object[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
            }
            finally
            {
                // Only the per-run runspace is closed and disposed. The MFA runspace stays open in
                // Valuestore.RegularRunspace for the next run.
                if (!Valuestore.UseMFA)
                {
                    powerShellRunspace.Close();
                    powerShellRunspace.Dispose();
                }
            }
        }
        /// <summary>
        /// Exports one mailbox to PST. It shows the address on the status label, records on the
        /// settings XML which user the export belongs to and which address was exported, then
        /// blocks until the export session call finishes. Errors are logged and not rethrown.
        /// </summary>
        private void _ExportPst(string smtpAddress)
        {
            try
            {

                if (progressBar.InvokeRequired)
                {
                    statusLabel.Invoke(new MethodInvoker(() => statusLabel.Text = string.Format("Exporting mailbox: {0}", smtpAddress)));
                }
                else
                {
                    statusLabel.Text = string.Format("Exporting mailbox: {0}", smtpAddress);
                }
                // The leading // makes the XPath search the whole document that DeleteNode belongs
                // to, not only DeleteNode's own children. If no such element exists, nothing is
                // recorded and the export still runs.
                var root = (XmlElement)taskDetails.DeleteNode.SelectSingleNode("//Deprovisionsettings/ExportMailboxToPST");
                if (root != null)
                {
                    var addAttributes = taskDetails.DeprovisionDoc.CreateAttribute("Name");
                    XmlAttribute exportAttribute = taskDetails.DeprovisionDoc.CreateAttribute("ExportedFor");
                    addAttributes.Value = DeprovisionUserEmailAddress;
                    exportAttribute.Value = smtpAddress;
                    // SetNamedItem replaces an attribute that has the same name. After several
                    // exports, the element holds only the last Name and ExportedFor values.
                    root.Attributes.SetNamedItem(addAttributes);
                    root.Attributes.SetNamedItem(exportAttribute);
                }
                // The export call runs on a pool thread, and Wait blocks until it returns. A
                // failure inside it arrives as an AggregateException, so the logged inner message
                // carries the actual cause.
                Task task = Task.Factory.StartNew(() => _exchangeManager.BeginExportSessionForSpecificUserMailbox(taskDetails.OnlineUserName, taskDetails.AzurePwd, taskDetails.ExportUriLink, smtpAddress, resultsMessage));
                task.Wait();
            }
            catch (Exception exo)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, exo.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name,
                         new object[] { exo.Message, exo.InnerException != null ? exo.InnerException.Message : "" });
            }
        }
        /// <summary>
        /// Same steps as _ExportPst, but for the user's online archive. The details are recorded on
        /// the ExportOnlineArchivePST element and the export goes through the archive export
        /// session call.
        /// </summary>
        private void _ExportOnlineArchivePST(string smtpAddress)
        {
            try
            {
                if (progressBar.InvokeRequired)
                {
                    statusLabel.Invoke(new MethodInvoker(() => statusLabel.Text = string.Format("Exporting Online Archive: {0}", smtpAddress)));
                }
                else
                {
                    statusLabel.Text = string.Format("Exporting Online Archive: {0}", smtpAddress);
                }
                var root = (XmlElement)taskDetails.DeleteNode.SelectSingleNode("//Deprovisionsettings/ExportOnlineArchivePST");
                if (root != null)
                {
                    var addAttributes = taskDetails.DeprovisionDoc.CreateAttribute("Name");
                    XmlAttribute exportAttribute = taskDetails.DeprovisionDoc.CreateAttribute("ExportedFor");
                    addAttributes.Value = DeprovisionUserEmailAddress;
                    exportAttribute.Value = smtpAddress;
                    root.Attributes.SetNamedItem(addAttributes);
                    root.Attributes.SetNamedItem(exportAttribute);
                }
                // Blocks like the mailbox export, so archive exports run one at a time on the
                // calling thread.
                Task task = Task.Factory.StartNew(() => _exchangeManager.BeginExportSessionForSpecificUserOnlineArchive(taskDetails.OnlineUserName, taskDetails.AzurePwd, taskDetails.ExportUriLink, smtpAddress, resultsMessage));
                task.Wait();
            }
            catch (Exception exo)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name, exo.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, System.Reflection.MethodBase.GetCurrentMethod().Name,
                         new object[] { exo.Message, exo.InnerException != null ? exo.InnerException.Message : "" });
            }
        }
    }
}
