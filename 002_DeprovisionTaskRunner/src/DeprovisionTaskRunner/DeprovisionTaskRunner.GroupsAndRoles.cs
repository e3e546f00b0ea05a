/*
 * Adds and removes one user's memberships in groups and admin role groups, deletes or disables the
 * user's account, and provides a proxy check and a log-folder lookup. Group changes try Microsoft
 * Graph first, using the cached allIndexUsers list to resolve the user. If Graph reports no
 * success, they fall back to Exchange Online cmdlets for unified groups and then for distribution
 * groups, and each step returns a bool that decides whether the next one runs. Every cmdlet runs
 * on the shared powerShellRunspace field, which must already be open with these cmdlets available.
 * Role-group removal is two calls: GetAllAdminRoles2 fetches the role groups, and
 * RemoveUsersFromAdminRoles walks them. Failures are written to the error log and never rethrown,
 * so callers see only a false result, a null result or no effect.
 */
using IxneVio;
using IxneVio.Deprovision_Users;
using Pelvera.Office.Application.Logging;

using Microsoft.Graph;
using Microsoft.Azure.ActiveDirectory.GraphClient;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Resources;
using System.Net;
using System.Security;
using System.Security.Principal;
using System.Net.Http;
using System.Net.Http.Headers;

using SP = Microsoft.SharePoint.Client;
using System.Xml.Linq;
using DirectoryModels;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client.UserProfiles;
using ZalvaVik;

namespace DeprovisionTaskRunner
{
    public partial class DeprovisionTaskRunner : Form
    {
        /// <summary>
        /// Despite its name, this method adds each record's member to its group, trying up to three
        /// paths in order: the Graph security-group add, then the unified-group cmdlet when
        /// GroupMail is set, then the distribution-group cmdlet. A null list does nothing. The
        /// helpers catch their own errors, so one failing group does not stop the others.
        /// </summary>
        private void RemoveUsersFromDistributionGroups(List<GroupRecord> Groups, GraphServiceClient graphclient, List<Microsoft.Graph.User> allIndexUsers)
        {
            try
            {
                bool actionStatus = false;

                if (Groups != null)
                {
                    foreach (var groupName in Groups)
                    {
                        // Graph is tried first and returns false without making any call when
                        // MemberIdToAdd matches no Id in allIndexUsers. For example, an id that is
                        // missing from the cache goes straight to the next path.
                        actionStatus = AddToSecurityGroup(groupName, graphclient, allIndexUsers);
                        // The unified path identifies the group by its mail, so it is skipped when
                        // GroupMail is null. A null record entry throws here, and the outer catch
                        // then ends the whole loop.
                        if (!actionStatus && groupName.GroupMail != null)
                        {
                            actionStatus = AddToOfficeGroup(groupName);
                        }
                        if (!actionStatus)
                        {
                            // This is the last resort, and it also runs for records with no
                            // GroupMail. Its result is not reported anywhere beyond the log.
                            actionStatus = AddToDistributionGroup(groupName);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveUsersFromDistributionGroups", ex.Message);
            }
        }

        /// <summary>
        /// Runs Add-DistributionGroupMember with the group's object id as Identity and
        /// MemberIdToAdd as Member. It returns true only when Invoke completes and the error stream
        /// is empty. Errors written to that stream are logged and give false, and thrown exceptions
        /// are logged and also give false.
        /// </summary>
        private bool AddToDistributionGroup(GroupRecord groupNames)
        {
            bool actionStatus = false;
            try
            {
                Command removeMemToDL = new Command("Add-DistributionGroupMember");
                removeMemToDL.Parameters.Add("Identity", groupNames.GroupObjectId);
                removeMemToDL.Parameters.Add("Member", groupNames.MemberIdToAdd);
                // Passing Confirm as false keeps the cmdlet from waiting for an interactive
                // answer, which nothing in this runspace could give.
                removeMemToDL.Parameters.Add("Confirm", false);

                Pipeline pipe3 = null;
                // A fresh pipeline is created on the shared runspace for each call. A runspace
                // runs one pipeline at a time, so these calls are made one after another.
                pipe3 = powerShellRunspace.CreatePipeline();
                pipe3.Commands.Add(removeMemToDL);
                try
                {
                    // The cmdlet output is ignored, and only the error stream decides the result.
                    var response = pipe3.Invoke();

                    if (pipe3.Error.Count > 0)
                    {
                        // Reads until the error stream reports its end, so every queued error
                        // record becomes its own log entry.
                        while (!pipe3.Error.EndOfPipeline)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddToDistributionGroup", pipe3.Error.Read().ToString());
                        }
                        actionStatus = false;
                    }
                    else
                    {
                        actionStatus = true;
                    }

                }
                catch (Exception Ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddToDistributionGroup", Ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddToDistributionGroup", ex.Message);
            }
            return actionStatus;
        }

        /// <summary>
        /// Runs Add-UnifiedGroupLinks, identifying the group by its mail text and passing
        /// EmailIdToAdd as the link. The distribution path uses the member's object id instead.
        /// Success and failure are decided exactly as in AddToDistributionGroup.
        /// </summary>
        private bool AddToOfficeGroup(GroupRecord groupNames)
        {
            bool actionStatus = false;
            try
            {
                Command removeMemToDL = new Command("Add-UnifiedGroupLinks");
                // If GroupMail is null, ToString throws here, and the outer catch returns false.
                // The caller only calls this method when GroupMail is set.
                removeMemToDL.Parameters.Add("Identity", groupNames.GroupMail.ToString());
                removeMemToDL.Parameters.Add("Links", groupNames.EmailIdToAdd);
                removeMemToDL.Parameters.Add("LinkType", "Members");

                Pipeline pipe3 = null;
                pipe3 = powerShellRunspace.CreatePipeline();
                pipe3.Commands.Add(removeMemToDL);
                try
                {
                    var response = pipe3.Invoke();

                    if (pipe3.Error.Count > 0)
                    {
                        while (!pipe3.Error.EndOfPipeline)
                        {
                            // Entries from this method are written under the
                            // AddToDistributionGroup label, so search for that label in the log.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddToDistributionGroup", pipe3.Error.Read().ToString());
                        }
                        actionStatus = false;
                    }
                    else
                    {
                        actionStatus = true;
                    }

                }
                catch (Exception Ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddToDistributionGroup", Ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddToDistributionGroup", ex.Message);
            }
            return actionStatus;
        }

        /// <summary>
        /// Adds the user to a group through Graph by posting a member reference to GroupObjectId.
        /// The user object is looked up in the cache by exact Id. The call blocks until Graph
        /// answers, and the method returns true once it completes.
        /// </summary>
        private bool AddToSecurityGroup(GroupRecord groupName, GraphServiceClient graphclient, List<Microsoft.Graph.User> allIndexUsers)
        {
            bool actionStatus = false;
            try
            {
                // Where is deferred, so each ToList below scans the cache again. Only the first
                // match is ever used, and duplicate ids are ignored.
                IEnumerable<Microsoft.Graph.User> Query = allIndexUsers.Cast<Microsoft.Graph.User>().Where(userNa => userNa.Id == groupName.MemberIdToAdd);
                if (Query.ToList().Count > 0)
                {
                    // Wait wraps service failures in an AggregateException. That is why the catch
                    // below also logs the inner message, which carries the Graph error text.
                    graphclient.Groups[groupName.GroupObjectId].Members.References.Request().AddAsync(Query.ToList()[0]).Wait();
                    actionStatus = true;
                }
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddToSecurityGroup", Ex.Message);
                // Writes a second entry that pairs the outer message with the inner one, or with
                // an empty string when there is no inner exception.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddToSecurityGroup", new object[] { Ex.Message, (Ex.InnerException != null ? Ex.InnerException.Message : "") });
            }
            return actionStatus;
        }


        /// <summary>
        /// Asks Graph for the id of every group the principal belongs to; passing false means the
        /// result is not limited to security groups. It handles only the ids that match an IGroup
        /// in the supplied list, and groups outside that list are left alone. If the Graph request
        /// fails, the whole method is logged and nothing is removed.
        /// </summary>
        private void RemoveUserFromGroups(List<IGroup> Groups, string PrincipalName, List<Microsoft.Graph.User> allIndexUsers, GraphServiceClient graphclient)
        {
            try
            {
                bool actionStatus = false;
                IDirectoryObjectGetMemberGroupsCollectionPage userGroups = graphclient.Users[PrincipalName].GetMemberGroups(false).Request().PostAsync().Result;
                // Each element of the page is a group object id string.
                foreach (string objectId in userGroups)
                {
                    // Each list entry with this ObjectId is processed, so duplicate entries lead
                    // to repeated removal attempts.
                    IEnumerable<IGroup> Query = Groups.Cast<IGroup>().Where(groupName => groupName.ObjectId == objectId);
                    if (Query.ToList().Count > 0)
                    {
                        foreach (var group in Query.ToList())
                        {
                            // The same fallback chain as the add path: Graph, then the
                            // unified-group cmdlets, then the distribution-group cmdlets. The
                            // Exchange steps match the user by DeprovisionUserEmailAddress, not by
                            // PrincipalName.
                            actionStatus = RemoveFromSecurityGroup(group, PrincipalName, allIndexUsers, graphclient);

                            if (!actionStatus)
                            {
                                actionStatus = RemoveFromOfficeGroup(group, PrincipalName);
                            }
                            if (!actionStatus)
                            {
                                actionStatus = RemoveFromDistributionGroup(group, PrincipalName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveUsersFromDistributionGroups", ex.Message);
            }
        }


        /// <summary>
        /// Removes the user from a unified group after first checking that the user is listed as a
        /// member. The group is identified by its mail when present, otherwise by its display name.
        /// A failed listing, an empty listing or a missing user leaves the result false, so the
        /// caller moves on to the distribution path.
        /// </summary>
        private bool RemoveFromOfficeGroup(IGroup groupName, string PrincipalName)
        {
            string strUserEmail = string.Empty;
            bool actionStatus = false;
            try
            {
                List<String> memberInfo = new List<String>();
                object Maps = groupName.Mail;
                string DisplayName = groupName.DisplayName;
                string grpName = string.Empty;
                // For example, a group whose Mail is null is looked up by its DisplayName text
                // instead.
                if (Maps != null)
                {
                    grpName = Maps.ToString();
                }
                else
                {
                    grpName = DisplayName;
                }

                // read group membership id
                PowerShell invokule = System.Management.Automation.PowerShell.Create().AddCommand("Get-UnifiedGroupLinks");
                invokule.AddParameter("-Identity", grpName);
                invokule.AddParameter("-LinkType", "Members");
                invokule.Runspace = powerShellRunspace;
                // Runs through the PowerShell API on the shared runspace. If the group is not a
                // unified group, an exception is logged or no rows come back, and either way the
                // result stays false.
                Collection<PSObject> DL2Members = invokule.Invoke();

                if (DL2Members.Count > 0)
                {
                    foreach (PSObject psobj in DL2Members)
                    {
                        // If a named property is missing or its value is null, the access throws
                        // and the whole method returns false. This means the WindowsLiveID
                        // fallback below only applies when the address text is empty.
                        string displayName = ((PSMemberInfo)psobj.Properties["DisplayName"]).Value.ToString();
                        string primarysmtpaddress = ((PSMemberInfo)psobj.Properties["PrimarySmtpAddress"]).Value.ToString();
                        if (string.IsNullOrEmpty(primarysmtpaddress))
                        {
                            primarysmtpaddress = ((PSMemberInfo)psobj.Properties["WindowsLiveID"]).Value.ToString();
                        }
                        // Members with no usable address are left out of the list used for the
                        // match.
                        if (!string.IsNullOrEmpty(primarysmtpaddress))
                        {
                            memberInfo.Add(primarysmtpaddress);
                        }
                    }
                }
                // Removal runs only if the user's address appears among the listed members. The
                // comparison against DeprovisionUserEmailAddress ignores letter case.
                if (memberInfo.Count > 0 && memberInfo.Contains(DeprovisionUserEmailAddress, StringComparer.OrdinalIgnoreCase))
                {
                    // The removal passes the user's address as the link, the same value that
                    // matched the member listing.
                    Command removeMemFromDL = new Command("Remove-UnifiedGroupLinks");
                    removeMemFromDL.Parameters.Add("Identity", grpName);
                    removeMemFromDL.Parameters.Add("Links", DeprovisionUserEmailAddress);
                    removeMemFromDL.Parameters.Add("LinkType", "Members");
                    removeMemFromDL.Parameters.Add("Confirm", false);
                    Pipeline pipe3 = null;
                    pipe3 = powerShellRunspace.CreatePipeline();
                    pipe3.Commands.Add(removeMemFromDL);
                    try
                    {
                        var response = pipe3.Invoke();

                        // An empty error stream means success. Otherwise every error record is
                        // logged and the result is false.
                        if (pipe3.Error.Count > 0)
                        {
                            while (!pipe3.Error.EndOfPipeline)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveFromOfficeGroup", pipe3.Error.Read().ToString());
                            }
                            actionStatus = false;
                        }
                        else
                        {
                            actionStatus = true;
                        }

                    }
                    catch (Exception Ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveFromOfficeGroup", Ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveFromOfficeGroup", ex.Message);
            }
            return actionStatus;
        }

        /// <summary>
        /// Mirrors RemoveFromOfficeGroup, using Get-DistributionGroupMember to list members and
        /// Remove-DistributionGroupMember to remove the user. It is the last step of the fallback
        /// chain, so a false result here means no path removed the user from that group.
        /// </summary>
        private bool RemoveFromDistributionGroup(IGroup groupName, string PrincipalName)
        {
            string strUserEmail = string.Empty;
            bool actionStatus = false;
            try
            {
                List<String> memberInfo = new List<String>();

                object Maps = groupName.Mail;
                string DisplayName = groupName.DisplayName;
                string grpName = string.Empty;
                // Mail is preferred over the display name as the group identity, exactly as on the
                // unified path.
                if (Maps != null)
                {
                    grpName = Maps.ToString();
                }
                else
                {
                    grpName = DisplayName;
                }


                // read group membership id
                PowerShell invokule = System.Management.Automation.PowerShell.Create().AddCommand("Get-DistributionGroupMember");
                invokule.AddParameter("-Identity", grpName);
                invokule.Runspace = powerShellRunspace;
                Collection<PSObject> DL2Members = invokule.Invoke();
                if (DL2Members.Count > 0)
                {
                    foreach (PSObject psobj in DL2Members)
                    {
                        string displayName = ((PSMemberInfo)psobj.Properties["DisplayName"]).Value.ToString();
                        // A missing property or a null value throws and returns false. An empty
                        // address falls back to WindowsLiveID.
                        string primarysmtpaddress = ((PSMemberInfo)psobj.Properties["PrimarySmtpAddress"]).Value.ToString();
                        if (string.IsNullOrEmpty(primarysmtpaddress))
                        {
                            primarysmtpaddress = ((PSMemberInfo)psobj.Properties["WindowsLiveID"]).Value.ToString();
                        }
                        if (!string.IsNullOrEmpty(primarysmtpaddress))
                        {
                            memberInfo.Add(primarysmtpaddress);
                        }
                    }
                }
                // This uses the same case-insensitive membership test as the unified group
                // path. A user who is not listed leaves the result false.
                if (memberInfo.Count > 0 && memberInfo.Contains(DeprovisionUserEmailAddress, StringComparer.OrdinalIgnoreCase))
                {
                    Command removeMemFromDL = new Command("Remove-DistributionGroupMember");
                    removeMemFromDL.Parameters.Add("Identity", grpName);
                    removeMemFromDL.Parameters.Add("Member", DeprovisionUserEmailAddress);
                    removeMemFromDL.Parameters.Add("Confirm", false);
                    Pipeline pipe3 = null;
                    pipe3 = powerShellRunspace.CreatePipeline();
                    pipe3.Commands.Add(removeMemFromDL);
                    try
                    {
                        var response = pipe3.Invoke();

                        if (pipe3.Error.Count > 0)
                        {
                            while (!pipe3.Error.EndOfPipeline)
                            {
                                // Error records from this removal are logged under the
                                // AddToDistributionGroup label.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddToDistributionGroup", pipe3.Error.Read().ToString());
                            }
                            actionStatus = false;
                        }
                        else
                        {
                            actionStatus = true;
                        }

                    }
                    catch (Exception Ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveFromDistributionGroup", Ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveFromDistributionGroup", ex.Message);
            }
            return actionStatus;
        }

        /// <summary>
        /// Removes the user's member reference from the group through Graph. The user is found by
        /// an exact, case-sensitive UPN match in the cache. No match returns false without a call,
        /// and a Graph error also returns false, so the caller then tries the Exchange cmdlets.
        /// </summary>
        private bool RemoveFromSecurityGroup(IGroup groupName, string PrincipalName, List<Microsoft.Graph.User> allIndexUsers, GraphServiceClient graphclient)
        {
            string strUserEmail = string.Empty;
            bool actionStatus = false;
            try
            {
                IEnumerable<Microsoft.Graph.User> Query = allIndexUsers.Cast<Microsoft.Graph.User>().Where(userNa => userNa.UserPrincipalName == PrincipalName);
                if (Query.ToList().Count > 0)
                {
                    // Only the first cached match is used. Wait blocks until Graph confirms the
                    // delete or throws.
                    graphclient.Groups[groupName.ObjectId].Members[Query.ToList()[0].Id].Reference.Request().DeleteAsync().Wait();
                    actionStatus = true;
                }
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveFromSecurityGroup", Ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveFromSecurityGroup", new object[] { Ex.Message, (Ex.InnerException != null ? Ex.InnerException.Message : "") });
            }
            return actionStatus;
        }


        /// <summary>
        /// Removes the user from a directory role by deleting the member reference from the role
        /// identified by directoryRoleObjId. The user is resolved from the cache by a UPN match
        /// that ignores letter case. No match does nothing, and the method never reports whether
        /// anything was removed.
        /// </summary>
        private void RemoveFromAdministrationRoles(string departmentRole, string directoryRoleObjId, string userObjId, string strUserEmail, GraphServiceClient graphclient, List<Microsoft.Graph.User> allIndexUsers)
        {
            try
            {
                // ToLower on both sides makes UPNs that differ only in letter case match. A cached
                // user with a null UPN, or a null strUserEmail, throws here, and the catch then
                // removes nothing.
                IEnumerable<Microsoft.Graph.User> Query = allIndexUsers.Cast<Microsoft.Graph.User>().Where(userNa => userNa.UserPrincipalName.ToLower() == strUserEmail.ToLower());
                if (Query.ToList().Count > 0)
                {
                    graphclient.DirectoryRoles[directoryRoleObjId].Members[
                        Query.ToList()[0].Id].Reference.Request().DeleteAsync().Wait();
                }
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveUsersFromAdministrationRoles", Ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveUsersFromAdministrationRoles", new object[] { Ex.Message, (Ex.InnerException != null ? Ex.InnerException.Message : "") });
            }
        }

        /// <summary>
        /// Fetches every Exchange role group through GetAdminRoles on the shared runspace and
        /// returns null if anything fails. A null return makes RemoveUsersFromAdminRoles do
        /// nothing.
        /// </summary>
        private Collection<PSObject> GetAllAdminRoles2()
        {
            Collection<PSObject> roleobprl = null;
            try
            {
                SecureString passWord = new SecureString();
                // PSCredential accepts only a SecureString, so the password is copied in one
                // character at a time. A null LogonPassword throws here, and the method then
                // returns null.
                foreach (char c in LogonPassword)
                {
                    passWord.AppendChar(c);
                }
                PSCredential credential = new PSCredential(LogonUsername, passWord);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new System.Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                String connectionUri = "https://outlook.office365.com/powershell-liveid/";
                // The ref argument receives the collection, and it stays null when the cmdlet call
                // fails.
                GetAdminRoles(LogonUsername, LogonPassword, connectionUri, connectionInfo, ref roleobprl, powerShellRunspace);
            }
            catch (Exception Ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAllAdminRoles()", Ex.Message);
            }
            return roleobprl;
        }

        /// <summary>
        /// Runs Get-RoleGroup on the given runspace and stores the result through the ref
        /// parameter. The other parameters are not referenced in this body.
        /// </summary>
        private void GetAdminRoles(string username, string pwd, string connectionUri, WSManConnectionInfo connectionInfo, ref Collection<PSObject> roleobprl, Runspace runspace)
        {            
            
                try
                {
                    PowerShell commandt = null;
                    try
                    {
                        commandt = PowerShell.Create().AddCommand("Get-RoleGroup");
                        // An unlimited ResultSize makes the cmdlet return every role group instead
                        // of stopping at its default result count.
                        commandt.AddParameter("-ResultSize", "unlimited");
                        commandt.Runspace = runspace;
                        roleobprl = commandt.Invoke();
                    }
                    catch (Exception error)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoles", error.Message);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoles", ex.Message);
                }           
        }

        /// <summary>
        /// For each role group, lists its members and removes the user when the user's address is
        /// among them. A null collection does nothing. A failure while listing or reading one role
        /// group is caught by the outer catch and ends the loop for all the remaining role groups.
        /// </summary>
        private void RemoveUsersFromAdminRoles(Collection<PSObject> rolegrps, string strUserEmail)
        {
            try
            {
                if (rolegrps != null)
                {
                    foreach (PSObject psobj in rolegrps)
                    {
                        List<String> memberInfo = new List<String>();
                        // The role group's string form serves as its identity for the member
                        // cmdlets.
                        string identitiyroles = psobj.ToString();
                        // read role membership id
                        PowerShell invokule = System.Management.Automation.PowerShell.Create().AddCommand("Get-RoleGroupMember");
                        invokule.AddParameter("-Identity", identitiyroles);
                        invokule.Runspace = powerShellRunspace;
                        Collection<PSObject> roleObj = invokule.Invoke();
                        if (roleObj.Count > 0)
                        {
                            foreach (PSObject roleMember in roleObj)
                            {
                                string displayName = ((PSMemberInfo)roleMember.Properties["DisplayName"]).Value.ToString();
                                // PowerShell property lookups ignore case, so these lowercase
                                // names find the same properties as on the group paths. A missing
                                // property or a null value throws.
                                string MemberPrimaryAddress = ((PSMemberInfo)roleMember.Properties["primarysmtpaddress"]).Value.ToString();
                                if (string.IsNullOrEmpty(MemberPrimaryAddress))
                                {
                                    MemberPrimaryAddress = ((PSMemberInfo)roleMember.Properties["WindowsLiveId"]).Value.ToString();
                                }
                                // Unlike the group paths, this step also keeps empty addresses.
                                memberInfo.Add(MemberPrimaryAddress);
                            }
                        }
                        // The match ignores letter case. Role groups without the user are
                        // skipped.
                        if (memberInfo.Count > 0 && memberInfo.Contains(strUserEmail, StringComparer.OrdinalIgnoreCase))
                        {
                            Command invokurm = new Command("Remove-RoleGroupMember");
                            invokurm.Parameters.Add("Identity", identitiyroles);
                            invokurm.Parameters.Add("Member", strUserEmail);
                            invokurm.Parameters.Add("Confirm", false);
                            Pipeline pipe3 = null;
                            pipe3 = powerShellRunspace.CreatePipeline();
                            pipe3.Commands.Add(invokurm);
                            try
                            {
                                // Only thrown exceptions are logged here, and the error stream is
                                // not read after this removal.
                                var response = pipe3.Invoke();
                            }
                            catch (Exception Ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveUsersFromAdminRoles", Ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveUsersFromAdminRoles", ex.Message);
            }
        }

        /// <summary>
        /// Deletes the user's account through Graph, but only when
        /// taskDetails.DeleteUserAccountChecked is set. The user is found by a UPN match against
        /// DeprovisionUserEmailAddress that ignores letter case. No match does nothing, and a
        /// failure is logged with its inner message.
        /// </summary>
        private void RemoveUserAccount(List<Microsoft.Graph.User> allIndexUsers, GraphServiceClient graphclient)
        {
            try
            {
                if (taskDetails.DeleteUserAccountChecked)
                {
                    try
                    {
                        IEnumerable<Microsoft.Graph.User> Query = allIndexUsers.Cast<Microsoft.Graph.User>().Where(userName => userName.UserPrincipalName.ToLower() == DeprovisionUserEmailAddress.ToLower());
                        if (Query.ToList().Count > 0)
                        {
                            // Only the first cached match is deleted, and Wait blocks until Graph
                            // answers.
                            graphclient.Users[
                                Query.ToList()[0].Id].Request().DeleteAsync().Wait();
                        }
                    }
                    catch (Exception Ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveUserAccount", Ex.Message);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveUserAccount", new object[] { Ex.Message, (Ex.InnerException != null ? Ex.InnerException.Message : "") });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RemoveUserAccount", ex.Message);
            }
        }

        void RestrictUserAccess(List<Microsoft.Graph.User> allIndexUsers, GraphServiceClient graphclient)// this metohod finally it disable the account so user will not able to login.
        {
            try
            {
                // Nothing happens unless taskDetails.RestrictUser is set.
                if (taskDetails.RestrictUser)
                {
                    try
                    {
                        // Uses the same case-insensitive UPN lookup against
                        // DeprovisionUserEmailAddress as RemoveUserAccount.
                        IEnumerable<Microsoft.Graph.User> Query = allIndexUsers.Cast<Microsoft.Graph.User>().Where(userName => userName.UserPrincipalName.ToLower() == DeprovisionUserEmailAddress.ToLower());
                        if (Query.ToList().Count > 0)
                        {
                            // The flag is set on the cached user object, and only that flag is
                            // sent as the update.
                            Query.ToList()[0].AccountEnabled = false;
                            graphclient.Users[
                                Query.ToList()[0].Id].Request().UpdateAsync(new Microsoft.Graph.User { AccountEnabled = false }).Wait();
                        }
                    }
                    catch (Exception Ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RestrictUser", Ex.Message);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RestrictUser", new object[] { Ex.Message, (Ex.InnerException != null ? Ex.InnerException.Message : "") });
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RestrictUserAccess", ex.Message);
            }
        }
        /// <summary>
        /// Returns true only when the system's default proxy reports an address. When no proxy is
        /// set, Address is null and the access throws, and the catch turns that into false.
        /// </summary>
        private bool HasDefaultProxy()
        {
            bool proxyStatus = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    proxyStatus = true;
                }
            }
            catch (Exception)
            {
                proxyStatus = false;
            }
            return proxyStatus;
        }
        /// <summary>
        /// Returns the folder used for logs, creating both the config folder and the log folder
        /// when they are missing. With no settings.xml, it uses a fixed folder under the common
        /// Documents path. Any failure is logged and the method returns whatever path it had
        /// reached, which may be empty.
        /// </summary>
        public static string getLogFOlder()
        {
            string logFOlderPath = string.Empty;
            try
            {
                // Builds the config path from the common application-data folder plus four fixed
                // segments, the last one being Config.
                string appPath = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(appPath))
                {
                    System.IO.Directory.CreateDirectory(appPath);
                }
                string setFile = string.Format(@"{0}\settings.xml", appPath);
                if (!System.IO.File.Exists(setFile))
                {
                    // This fixed folder is used only when the settings file does not exist.
                    logFOlderPath = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Every AppdataFolder element is visited, so the last Location read wins. A
                    // malformed settings file throws in Load, and the method then returns an empty
                    // string.
                    foreach (XElement wsPath in XDocument.Load(setFile).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // An element without Location throws here. That failure is logged, and
                            // the value read before it is kept.
                            logFOlderPath = wsPath.Element("Location").Value;

                        }
                        catch (Exception Ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EvalSiteRead", Ex.Message);
                        }
                    }
                }
                // If no Location was found the path is still empty, and CreateDirectory rejects
                // it. The outer catch then logs the error and an empty string is returned.
                if (!System.IO.Directory.Exists(logFOlderPath))
                {
                    System.IO.Directory.CreateDirectory(logFOlderPath);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
            }
            return logFOlderPath;
        }
    }
}
