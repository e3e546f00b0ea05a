/*
 * Provisions Office 365 access for a newly created user (strUserMailAddr) from the rows of the
 * shared RawTabl table, picking rows by their State and Activity columns. Group rows go through a
 * remote PowerShell runspace. "Old" rows copy memberships by finding every distribution group that
 * already holds a matching member and adding the new user to it. "New" rows add the user straight
 * to the named groups. Licence rows go through the Graph directory client: "New" builds SKU
 * assignments with disabled plans from the selected licence strings, and "Old" copies another
 * user's licences. Failures are logged per item and the method carries on instead of throwing.
 */
#region Namespace directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Collections.ObjectModel;
using System.Linq;
using Pelvera.Office.Application.Logging;
using System.Security;
using System.ComponentModel;
using MailSuite.Support;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Net.Http.Headers;

using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;
using System.Net.Http;
#endregion

namespace IxneVio.Provision_Users
{
    public partial class ManageProvision : System.Windows.Controls.UserControl 
    {
        #region Office 365
        /// <summary>
        /// Manage Office365 Group Members
        /// </summary>
        /// <returns></returns>
        private async Task Office365GroupMembership()
        {
            // WPF controls may only be touched on the dispatcher thread, so the label update is
            // queued there; awaiting it waits until it has run, and it is skipped once the user
            // has cancelled.
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsProgressCancel == false)
                {
                    lblProgress.Content = "Assigning group membership..";

                }

            }));

            // Declared outside the try so the finally block can close it; in MFA mode it refers to
            // the shared Valuestore.RegularRunspace, which must stay open for later calls.
            Runspace runspace = null;
            Command connectCommand = null;
            try
            {
                // Picks the Selection column of rows whose State is "Group Membership" and
                // Activity is "Old"; with no such rows the whole membership-copy step, including
                // the connection, is skipped.
                var lstNewAdminRoles = RawTabl.AsEnumerable().Where(x => x.Field<string>("State") == "Group Membership" && x.Field<string>("Activity") == "Old").Select(x => x.Field<string>("Selection")).ToList();
                if (lstNewAdminRoles.Count > 0)
                {
                    WSManConnectionInfo connectionParams = null;
                    // Without MFA a fresh runspace is opened with the stored credentials for this
                    // call and disposed in the finally block.
                    if (!Valuestore.UseMFA)
                    {
                        Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out runspace, connectionParams);
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Broken)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string exceptionMsg = string.Empty;

                        // The MFA runspace is created once and then shared. Later calls reuse it
                        // and replace it with a new connection only when it is Broken or Closed.
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref exceptionMsg, out runspace);
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Broken || runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                // A broken or closed runspace cannot be opened again, so it is replaced
                                // by a new connection, which is then shared for later calls.
                                Valuestore.RegularRunspace = null;
                                runspace.Dispose();
                                Common.ConnectToMFA(ref exceptionMsg, out runspace);
                                Valuestore.RegularRunspace = runspace;
                            }

                        }
                    }
                    // Lists every distribution group visible to the session; each one then costs
                    // its own member query below, so run time grows with the number of groups.
                    connectCommand = new Command("Get-DistributionGroup");
                    Pipeline pipeline = runspace.CreatePipeline();
                    pipeline.Commands.Add(connectCommand);
                    Collection<PSObject> results = pipeline.Invoke();
                    if (results.Count > 0)
                    {
                        foreach (PSObject ps in results)
                        {
                            try
                            {
                                Command result = new Command("Get-DistributionGroupMember");
                                // Groups are addressed by DisplayName, and the same value is used
                                // as Identity when adding the member.
                                result.Parameters.Add("Identity", ps.Properties["DisplayName"].Value.ToString());
                                Pipeline pipeline1 = runspace.CreatePipeline();
                                pipeline1.Commands.Add(result);
                                var output = pipeline1.Invoke();
                                if (output.AsEnumerable().Where(x => x.Properties["PrimarySmtpAddress"].Value.ToString().Contains(lstNewAdminRoles.AsEnumerable().FirstOrDefault())).Any())
                                {
                                    Command addGroupMember = new Command("Add-DistributionGroupMember");
                                    addGroupMember.Parameters.Add(new CommandParameter("Identity", ps.Properties["DisplayName"].Value.ToString()));
                                    addGroupMember.Parameters.Add(new CommandParameter("Member", strUserMailAddr));
                                    Pipeline pipeline2 = runspace.CreatePipeline();
                                    pipeline2.Commands.Add(addGroupMember);
                                    pipeline2.Invoke();

                                    // Cmdlet errors do not make Invoke throw, so HadErrors is
                                    // checked and only the first error record is logged.
                                    if (pipeline2.HadErrors)
                                    {
                                        string errorMeesage = pipeline2.Error.ReadToEnd()[0].ToString();
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365GroupMembership - pipe1", errorMeesage);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one group is logged and the loop moves on to the
                                // next group.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365GroupMembership - I", ex.Message);
                            }
                        }
                    }
                }
                #region O365 Group
                // "New" membership rows hold group identities directly, so no member lookup is
                // needed.
                var lstNewO365Grps = RawTabl.AsEnumerable().Where(x => x.Field<string>("State") == "Group Membership" && x.Field<string>("Activity") == "New").Select(x => x.Field<string>("Selection")).ToList();
                if (lstNewO365Grps.Count > 0)
                {
                    // The connection is set up again in the same way as above, so this block also
                    // works when there were no "Old" rows and no runspace exists yet.
                    WSManConnectionInfo connectionParams = null;
                    if (!Valuestore.UseMFA)
                    {
                        Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out runspace, connectionParams);
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Broken)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string exceptionMsg = string.Empty;
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref exceptionMsg, out runspace);
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Broken || runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Valuestore.RegularRunspace = null;
                                runspace.Dispose();
                                Common.ConnectToMFA(ref exceptionMsg, out runspace);
                                Valuestore.RegularRunspace = runspace;
                            }

                        }
                    }
                    foreach (string strVal in lstNewO365Grps)
                    {
                        try
                        {
                            Command command = new Command("Add-DistributionGroupMember");
                            // The selection text is passed to the cmdlet unchanged as the group
                            // Identity.
                            command.Parameters.Add(new CommandParameter("Identity", strVal));
                            command.Parameters.Add(new CommandParameter("Member", strUserMailAddr));
                            Pipeline pipeline = runspace.CreatePipeline();
                            pipeline.Commands.Add(command);
                            pipeline.Invoke();
                            if (pipeline.HadErrors)
                            {
                                string errorMeesage = pipeline.Error.ReadToEnd()[0].ToString();
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365GroupMembership - pipe2", errorMeesage);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365GroupMembership - II", ex.Message);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-group tries, such as a failed connection or
                // Get-DistributionGroup; the remaining membership work is then skipped.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365GroupMembership - III", ex.Message);
            }
            finally
            {
                try
                {
                    // Only non-MFA runspaces are closed here; the MFA runspace is left open in
                    // Valuestore for reuse.
                    if (!Valuestore.UseMFA && runspace != null)
                    {
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                    }
                }
                catch (Exception ex)
                {
                    // Errors while closing are logged so that the finally block itself never
                    // throws.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365GroupMembership - IV", ex.Message);
                }
            }
        }

        /// <summary>
        /// Manage license
        /// </summary>
        /// <returns></returns>
        private async Task Office365License()
        {
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsProgressCancel == false)
                {
                    lblProgress.Content = "Assigning license..";

                }

            }));
            // These rows only decide whether the block runs; the licences actually assigned come
            // from lstAllLicense and lstItems.
            var lstNewLics = RawTabl.AsEnumerable().Where(x => x.Field<string>("State") == "License" && x.Field<string>("Activity") == "New").Select(x => x.Field<string>("Selection")).ToList();
            // One directory client serves both the "New" and "Old" licence paths below.
            ActiveDirectoryClient activeDirectoryClient = Common.GetActiveDirectoryClient();

            if (lstNewLics.Count > 0)
            {
                try
                {
                    string accessToken = Common.GetAuthResult();
                    var client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                    // The new user is looked up by address; if FindUser returns null, the
                    // AssignLicenseAsync call below throws and the failure is logged by its catch.
                    var assignedLicense = FindUser(strUserMailAddr, activeDirectoryClient);
                    // Merges all known licence entries with the current selection, dropping
                    // duplicates, so SKU entries can be found even if they are missing from
                    // lstItems.
                    var lstSelectedLics = lstAllLicense.Union(lstItems).Distinct().ToList();
                    // Entries containing "parent" are SKU entries; the text before "||" in them is
                    // the SKU id used below.
                    var lstParentLics = lstSelectedLics.AsEnumerable().Where(x => x.Contains("parent")).Select(y => y).ToArray();
                    // Other entries have the form "ServiceName$SkuId", so the part after the last
                    // '$' is the SKU: "MAIL$S1" and "CHAT$S1" both give "S1", which Distinct then
                    // keeps once.
                    var lstChildLicswithparent = from x in lstSelectedLics.AsEnumerable()
                                                 where !x.Contains("parent")
                                                 select x.Split('$').LastOrDefault();


                    var lstChildLics = lstChildLicswithparent.Distinct();

                    List<AssignedLicense> lstAssignedLics = new List<AssignedLicense>();
                    List<Guid> removeLicense = new List<Guid>();
                    foreach (var strN in lstChildLics)
                    {
                        try
                        {
                            // A SKU is assigned only when the current selection (lstItems) holds
                            // at least one of its service entries; a SKU present only in
                            // lstAllLicense is skipped.
                            if (lstItems.AsEnumerable().Where(x => !x.Contains("parent") && x.Contains(strN)).Any())
                            {
                                // Takes the first parent entry containing the SKU and parses the
                                // text before "||" as a Guid; a missing entry or bad Guid throws,
                                // and only this SKU is skipped after logging.
                                string strSkuId = lstParentLics.Where(x => x.Contains(strN)).Select(y => y).FirstOrDefault().Split(new string[] { "||" }, StringSplitOptions.None).FirstOrDefault();
                                AssignedLicense assignedLicenseSelected = new AssignedLicense();
                                assignedLicenseSelected.SkuId = new Guid(strSkuId);

                                List<Guid> lstDisabledPlan = new List<Guid>();
                                // The SKU must also appear in orgInfoCOll by AccountName,
                                // otherwise it is not added at all.
                                var selectedLicense = orgInfoCOll.Where(orgInfo => orgInfo.AccountName == strSkuId);
                                if (selectedLicense.ToList().Count > 0)
                                {
                                    foreach (var service in selectedLicense.ToList()[0].ServiceInformation)
                                    {
                                        // A service stays enabled only if the selection holds
                                        // exactly "ServiceName$SkuId"; e.g. with "MAIL$S1"
                                        // selected and "CHAT$S1" not, CHAT's AccountSKUId goes
                                        // into DisabledPlans.
                                        var lstDetails = lstItems.Where(serDetail => serDetail == string.Format("{0}${1}", service.ServiceName, strSkuId)).ToList();
                                        if (lstDetails.Count == 0)
                                        {
                                            lstDisabledPlan.Add(new Guid(service.AccountSKUId));
                                        }

                                    }
                                    assignedLicenseSelected.DisabledPlans = lstDisabledPlan;
                                    lstAssignedLics.Add(assignedLicenseSelected);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365License - IA", ex.Message);
                        }
                    }
                    try
                    {
                        // All built SKUs go in one call with an empty removal list, so nothing is
                        // removed; Wait blocks and wraps failures in an AggregateException, which
                        // is why the inner message is logged too.
                        assignedLicense.AssignLicenseAsync(lstAssignedLics, removeLicense).Wait();
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgworker_dowork", ex.Message);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgworker_dowork", "License assingment failed {0} and {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365License - IA", ex.Message);
                }
            }
            // "Old" licence rows name an existing user whose licences are copied.
            var lstOldLics = RawTabl.AsEnumerable().Where(x => x.Field<string>("State") == "License" && x.Field<string>("Activity") == "Old").Select(x => x.Field<string>("Selection")).ToList();
            if (lstOldLics.Count > 0)
            {
                try
                {
                    // Copies the licences of the first "Old" licence selection, treated as a UPN,
                    // to the new user (strUserMailAddr).
                    var assignedLicense = FindUser(lstOldLics.FirstOrDefault(), activeDirectoryClient);
                    // Null when the source user is not found or the lookup failed; nothing is
                    // copied then.
                    if (assignedLicense != null)
                    {
                        var skuIds = assignedLicense.AssignedLicenses;
                        List<AssignedLicense> lstAssignedLics = new List<AssignedLicense>();
                        List<Guid> removeLicense = new List<Guid>();
                        // A source user without licences leads to no assignment call.
                        if (skuIds.Count > 0)
                        {
                            foreach (var skuId in skuIds)
                            {
                                try
                                {
                                    // SkuId and DisabledPlans are both copied so the new user gets
                                    // the same enabled service plans as the source user.
                                    AssignedLicense al = new AssignedLicense();
                                    al.SkuId = skuId.SkuId;
                                    al.DisabledPlans = skuId.DisabledPlans;
                                    lstAssignedLics.Add(al);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365License - II", ex.Message);
                                }

                            }
                            try
                            {
                                // The target user is looked up again here, which pages through the
                                // whole directory a second time.
                                FindUser(strUserMailAddr, activeDirectoryClient).AssignLicenseAsync(lstAssignedLics, removeLicense).Wait();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgworker_dowork", ex.Message);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bgworker_dowork", "License assingment failed {0} and {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Office365License - IIIA", ex.Message);
                }
            }
        }

        /// <summary>
        /// Loads every directory user page by page, then filters by exact UserPrincipalName and
        /// returns the first match as a User. It returns null when there is no match or when any
        /// error occurs. It blocks on each request through Result, so the caller's thread waits for
        /// the whole paging run.
        /// </summary>
        public User FindUser(string upn, ActiveDirectoryClient activeDirectoryClient)
        {
            try
            {
                var completeUsersList = new List<IUser>();

                // 1. Make initial API query request using the client
                var fetchUserPagedCollection = activeDirectoryClient.Users.ExecuteAsync().Result;

                // 2. Loop - keep requesting next sets of users whilst more exist
                bool hasMorePages;
                do
                {
                    // Reset on each pass so the loop stops after the first page that reports no
                    // further pages.
                    hasMorePages = false;
                    foreach (var user in fetchUserPagedCollection.CurrentPage.ToList())
                    {
                        completeUsersList.Add(user);
                    }

                    // 3. If we get the flag to let us know there are more
                    //    users, call .GetNextPageAsync() on the collection to
                    //    continue
                    if (fetchUserPagedCollection.MorePagesAvailable)
                    {
                        fetchUserPagedCollection = fetchUserPagedCollection.GetNextPageAsync().Result;
                        hasMorePages = true;
                    }
                } while (hasMorePages);

                var foundUsers = completeUsersList.Cast<IUser>().Where(userName => userName.UserPrincipalName == upn);
                if (foundUsers.ToList().Count > 0)
                {
                    // The as cast yields null if the matched object is not a concrete User.
                    return foundUsers.ToList()[0] as User;
                }
                else
                {
                    return null;
                }


            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "finduser", ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "finduser", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                // Callers cannot tell a failed lookup from a user that does not exist, since both
                // return null.
                return null;
            }
        }
        #endregion
    }
}
