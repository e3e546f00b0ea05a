/*
 * Turns the license-pack mappings for one rule guid into a per-user plan, then pushes that plan to
 * Azure AD one user at a time. PerformActions fills the shared bulkUsers list with one entry per
 * filtered user, one entry per license pack, and the service options split into checked and
 * unchecked groups. It then calls AssignLicensesInBulk, which walks bulkUsers on the background
 * worker until cancellation is requested. For each user it updates the form's labels, checks the
 * account limit, and builds AssignedLicense objects from the organizations SKU table. It calls
 * AssignLicenseAsync and records the result through the database and CSV writers. The "add" and
 * "replace" rules share one path; any other rule value takes the second path.
 */
using ManagerbyRules;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using LicenseManager;
using System.Linq;

namespace LicTaskRunner
{
    public partial class TaskRunner : Form
    {
        /// <summary>
        /// The PerformActions method.
        /// </summary>
        private void PerformActions(System.Management.Automation.Runspaces.Runspace runSpace, List<UsersInformation> filteredUser, string guid)
        {
            try
            {
                List<string> licensePlanCollection = new List<string>();
                string adminCenter = "https://outlook.office365.com/powershell-liveid/";

                // Logs only the count of users; the per-user plans are built below from
                // licenseMappings and the guid.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "PerformActions", string.Format("No. of filtered users: {0}", filteredUser.Count));

                // Collects each distinct LicensePack for this rule guid in first-seen order, so
                // that every user gets one BulkSelectedLicenses entry per pack. For example,
                // mappings with packs A, A and B give [A, B].
                foreach (LicenseItemMapping licItem in licenseMappings.Cast<LicenseItemMapping>().Where(x => x.guid == guid).ToList())
                {
                    if (!licensePlanCollection.Contains(licItem.LicensePack))
                    {
                        licensePlanCollection.Add(licItem.LicensePack);
                    }
                }

                // bulkUsers is a form field that AssignLicensesInBulk iterates. It is emptied here
                // so that each call starts from only the users passed in this time, and it must be
                // filled before AssignLicensesInBulk runs.
                bulkUsers.Clear();
                foreach (UsersInformation usrInfo in filteredUser)
                {
                    try
                    {
                        BulkUsersInformation bulkUserInfo = new BulkUsersInformation();
                        bulkUserInfo.ServiceInformation = new List<BulkSelectedLicenses>();
                        // The property named UserPrincipalName holds the user's ObjectId as a
                        // string. Every later lookup in userInfoColl and in the directory matches
                        // on ObjectId.ToString() against this value.
                        bulkUserInfo.UserPrincipalName = usrInfo.ObjectId.ToString();
                        // The rule is lowercased so that the comparisons with "add" and "replace"
                        // in AssignLicensesInBulk do not depend on the casing of the setting.
                        bulkUserInfo.SelectedLicenseRule = licenseSettings.LicenseAssignmentRule.ToLower();

                        // This inner catch means a failure while building packs still adds the
                        // user below, keeping whichever packs were built before the exception.
                        try
                        {
                            foreach (string licPlan in licensePlanCollection)
                            {
                                BulkSelectedLicenses selectLic = new BulkSelectedLicenses();
                                selectLic.ModifiedLicenseDetails = new List<ModifiedDetails>();

                                selectLic.LicensePlan = licPlan;
                                // Get selected licenses based on the checked value of each mapping
                                List<string> selectedPlans = new List<string>();
                                List<ModifiedDetails> modifiedPlanDetails = new List<ModifiedDetails>();
                                // Each mapping for this guid and pack is sorted by its Checked
                                // flag. Unchecked options go into SelectedPlans by their
                                // DisableOption name, and checked options become ModifiedDetails
                                // carrying the rule as the action.
                                foreach (LicenseItemMapping mappingItem in licenseMappings.Cast<LicenseItemMapping>().Where(x => x.guid == guid
                                    && x.LicensePack == licPlan).ToList())
                                {
                                    ModifiedDetails modifiedUser = new ModifiedDetails();

                                    if (mappingItem.Checked == false)
                                    {
                                        // SelectedPlans therefore holds the unchecked option
                                        // names. The add and replace path turns these names into
                                        // disabled service plans, while the other path reads them
                                        // the opposite way.
                                        selectedPlans.Add(mappingItem.DisableOption);
                                    }

                                    else
                                    {
                                        modifiedUser.PlanName = mappingItem.LicensePack;
                                        modifiedUser.Action = bulkUserInfo.SelectedLicenseRule;
                                        modifiedUser.ServiceName = mappingItem.DisableOption;
                                        modifiedPlanDetails.Add(modifiedUser);
                                    }
                                }

                                selectLic.SelectedPlans = selectedPlans;
                                selectLic.ModifiedLicenseDetails = modifiedPlanDetails;
                                bulkUserInfo.ServiceInformation.Add(selectLic);
                            }
                        }

                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "performactions()", ex.Message);
                        }
                        // The user is added even when the pack loop above threw, so bulkUsers
                        // keeps one entry per user that got this far.
                        bulkUsers.Add(bulkUserInfo);
                    }

                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "performactions()", ex.Message);
                    }
                }

                // The admin account name is used later as the profile key for the stored network
                // credentials.
                AssignLicensesInBulk(adminCredential.UserName, adminCenter, filteredUser);
            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "btnfinish_click", ex.Message);
            }
        }

        /// <summary>
        /// The AssignLicensesInBulk method.
        /// </summary>
        private void AssignLicensesInBulk(string emailAddress, string officeShellConsoleUrl, List<UsersInformation> userInfoColl)
        {
            try
            {
                NetworkCredential networkCredential = null;

                // The limit from Valuestore is read once. Its zero value is handled by the counter
                // logic below.
                int maxAccountAllowance = Valuestore.MgrUserAccountLimit;
                int actualAccountAllowance = 0;

                // Check whether the profile exist or not.
                if (ProfileManagerBase.IsProfileExist(emailAddress))
                {
                    // The credentials come from the profile stored for this admin address. The
                    // password is then copied into a SecureString and also passed as plain text to
                    // SetUsageLocationIfMissing.
                    networkCredential = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(emailAddress);
                }

                var securePassword = new SecureString();
                foreach (char c in networkCredential.Password)
                {
                    securePassword.AppendChar(c);
                }

                PSCredential psCredential = new PSCredential(emailAddress, securePassword);
                int currentCount = 0;

                // Users are processed in bulkUsers order. Once worker.CancellationPending becomes
                // true, each remaining user is skipped entirely, including its database and CSV
                // writes.
                foreach (BulkUsersInformation selectedUserInfo in bulkUsers)
                {
                    if (worker.CancellationPending == false)
                    {
                        try
                        {
                            // currentCount counts users attempted so far and feeds the "n of
                            // total" status text. It is incremented before any work, so a user
                            // that fails still counts.
                            currentCount++;
                            string userAuthToken = Common.GetAuthResult();
                            HttpClient client = new HttpClient();

                            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + userAuthToken);
                            ActiveDirectoryClient aadClient = Common.GetActiveDirectoryClient();
                            // Label updates are wrapped in a delegate because this loop runs off
                            // the UI thread. Invoke is synchronous, so currentCount is read with
                            // the value for this user.
                            MethodInvoker showAssignment = delegate
                            {
                                // The first pack's name is shown as the status. A user with no
                                // packs throws here, and the per-user catch logs it before the
                                // database and CSV writes run.
                                fetchStatusLabel.Text = selectedUserInfo.ServiceInformation[0].LicensePlan;
                                // The display name is looked up by ObjectId. The raw ObjectId
                                // string is shown when the user is not in userInfoColl.
                                IEnumerable<UsersInformation> users = userInfoColl.Where(userEntry => userEntry.ObjectId.ToString() == selectedUserInfo.UserPrincipalName);
                                if (users.ToList().Count > 0)
                                {
                                    fetchUsersLabel.Text = users.ToList()[0].DisplayName.ToString();
                                }
                                else
                                {
                                    fetchUsersLabel.Text = selectedUserInfo.UserPrincipalName;
                                }
                                statusLabel.Text = string.Format("Assigning license for users {0} of {1}", currentCount, bulkUsers.Count);
                            };
                            if (this.InvokeRequired)
                            {
                                this.Invoke(showAssignment);
                            }
                            else
                            {
                                showAssignment();
                            }

                            // The usage location step runs before any license change, using the
                            // directory client and the same stored password.
                            SetUsageLocationIfMissing(aadClient, selectedUserInfo, emailAddress, networkCredential.Password, userInfoColl);

                            // When the limit is zero the counter never moves, so 0 <= 0 lets every
                            // user through. With a limit of 5, users one to five are assigned and
                            // from the sixth on the assignment block is skipped.
                            if (Valuestore.MgrUserAccountLimit != 0)
                            {
                                actualAccountAllowance++;
                            }

                            if (actualAccountAllowance <= maxAccountAllowance)
                            {
                                IEnumerable<UsersInformation> users = userInfoColl.Where(userEntry => userEntry.ObjectId.ToString() == selectedUserInfo.UserPrincipalName);
                                if (users.ToList().Count > 0)
                                {
                                    users.ToList()[0].DisplayName.ToString();
                                }

                                List<IUser> userToAssignLicense = null;
                                try
                                {
                                    // The directory is queried through the Graph client, and only
                                    // CurrentPage of the result is searched for a matching
                                    // ObjectId. A failure is logged with its inner message and
                                    // leaves the list null.
                                    userToAssignLicense = aadClient.Users.ExecuteAsync().Result.CurrentPage.Where(data => data.ObjectId == selectedUserInfo.UserPrincipalName).ToList();
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AssignLicensesInBulk", ex.Message);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AssignLicensesInBulk", new object[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
                                }
                                // Without exactly one match, userToAssign stays a new User object
                                // that was not loaded from the directory. AssignLicenseAsync is
                                // still called on it below.
                                var userToAssign = new Microsoft.Azure.ActiveDirectory.GraphClient.User();
                                if (userToAssignLicense != null && userToAssignLicense.Count == 1)
                                {
                                    userToAssign = (Microsoft.Azure.ActiveDirectory.GraphClient.User)userToAssignLicense.First();
                                }

                                // For "add" the removal list stays empty. For "replace" it is
                                // filled with every SKU the user currently holds, so the call both
                                // strips the old licenses and grants the selected ones.
                                if (selectedUserInfo.SelectedLicenseRule == "add" || selectedUserInfo.SelectedLicenseRule == "replace")
                                {
                                    List<Guid> removeSkuId = new List<Guid>();
                                    if (selectedUserInfo.SelectedLicenseRule == "replace")
                                    {
                                        try
                                        {
                                            List<Guid> currSku = new List<Guid>();
                                            // Each of the user's current services is mapped to an
                                            // organization SKU by comparing its AccountSKUId with
                                            // the SKU's PartNumber. That SKU's AccountName is then
                                            // parsed as the SKU Guid.
                                            IEnumerable<UsersInformation> existingLicenseInfoColl = userInfoColl.Cast<UsersInformation>().Where(y => y.ObjectId.ToString() == selectedUserInfo.UserPrincipalName);
                                            if (existingLicenseInfoColl.ToList().Count > 0)
                                            {
                                                foreach (ServiceDetails licenseDetail in existingLicenseInfoColl.ToList()[0].ServiceInformation)
                                                {
                                                    IEnumerable<OrganizationInformation> currSkuColl = organizations.Cast<OrganizationInformation>().Where(z => z.PartNumber == licenseDetail.AccountSKUId);
                                                    if (currSkuColl.ToList().Count > 0)
                                                    {
                                                        currSku.Add(new Guid(currSkuColl.ToList()[0].AccountName));
                                                    }
                                                }
                                            }
                                            // Distinct matters because several of the user's
                                            // service entries can point to the same SKU. For
                                            // example, two services under one SKU yield one Guid
                                            // to remove.
                                            removeSkuId = currSku.Distinct().ToList();
                                        }
                                        catch (Exception exc)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "assignlicenceinbulk_replace", exc.Message);
                                        }
                                    }
                                    // One AssignedLicense is built per pack whose LicensePlan
                                    // matches an organization PartNumber. Packs with no match are
                                    // left out of the call.
                                    List<AssignedLicense> licenseInfo = new List<AssignedLicense>();
                                    foreach (var userServicePlan in selectedUserInfo.ServiceInformation)
                                    {
                                        AssignedLicense azureLicense = new AssignedLicense();
                                        IEnumerable<OrganizationInformation> currentSku = organizations.Cast<OrganizationInformation>().Where(x => x.PartNumber == userServicePlan.LicensePlan);
                                        if (currentSku.ToList().Count > 0)
                                        {

                                            azureLicense.SkuId = new Guid(currentSku.ToList()[0].AccountName);
                                            List<Guid> disablePlans = new List<Guid>();
                                            // Each unchecked option name is matched against the
                                            // SKU's service names. Each match adds that service's
                                            // AccountSKUId, parsed as a Guid, to the disabled
                                            // plans.
                                            foreach (string currentUserPlan in userServicePlan.SelectedPlans)
                                            {
                                                foreach (ServiceDetails plan in currentSku.ToList()[0].ServiceInformation)
                                                {
                                                    if (plan.ServiceName == currentUserPlan)
                                                    {
                                                        disablePlans.Add(new Guid(plan.AccountSKUId));

                                                    }
                                                }
                                            }

                                            // If the user already holds this SKU with a
                                            // "User"-class service, the SKU's first "User"-class
                                            // plan is taken out of the disabled list so that it
                                            // stays enabled. List.Remove drops only one
                                            // occurrence.
                                            IEnumerable<UsersInformation> existingLicenses = userInfoColl.Cast<UsersInformation>().Where(user => user.ObjectId.ToString() == selectedUserInfo.UserPrincipalName);
                                            if (existingLicenses.ToList().Count > 0)
                                            {
                                                IEnumerable<ServiceDetails> serviceMatching = existingLicenses.ToList()[0].ServiceInformation.Where(x => x.AccountSKUId == currentSku.ToList()[0].PartNumber);
                                                if (serviceMatching.ToList().Count > 0)
                                                {
                                                    foreach (ServiceDetails currentSkuDetail in serviceMatching.ToList())
                                                    {
                                                        if (currentSkuDetail.TargetClass == "User")
                                                        {
                                                            IEnumerable<ServiceDetails> matchingDetails = currentSku.ToList()[0].ServiceInformation.Cast<ServiceDetails>().Where(y => y.TargetClass == "User");
                                                            if ((currentSkuDetail.TargetClass == "User" && matchingDetails.ToList().Count > 0))
                                                            {
                                                                disablePlans.Remove(new Guid(matchingDetails.ToList()[0].AccountSKUId));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            azureLicense.DisabledPlans = disablePlans;
                                            licenseInfo.Add(azureLicense);
                                        }
                                    }

                                    try
                                    {
                                        // AssignLicenseAsync takes the licenses to add and the SKU
                                        // Guids to remove, and Wait blocks the worker until it
                                        // finishes. A failure is logged and the loop moves on to
                                        // the next user.
                                        userToAssign.AssignLicenseAsync(licenseInfo, removeSkuId).Wait();
                                    }

                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AssignLicensesInBulk", ex.Message);
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "AssignLicensesInBulk", new object[] { "License assingment failed {0} and {1}", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
                                    }
                                }

                                else
                                {
                                    // This path handles any rule other than add or replace. Only
                                    // packs that have at least one checked option are processed
                                    // here.
                                    List<AssignedLicense> licenseInfo = new List<AssignedLicense>();
                                    List<Guid> disableSkuId = new List<Guid>();
                                    foreach (var userServicePlan in selectedUserInfo.ServiceInformation)
                                    {
                                        if (userServicePlan.ModifiedLicenseDetails.Count > 0)
                                        {
                                            var currentSku = organizations.Cast<OrganizationInformation>().Where(x => x.PartNumber == userServicePlan.LicensePlan);
                                            if (currentSku.ToList().Count > 0)
                                            {
                                                IEnumerable<ServiceDetails> disableSkuInfo = currentSku.ToList()[0].ServiceInformation.Cast<ServiceDetails>().Where(y => y.TargetClass == "User");
                                                // With no unchecked options, the whole SKU's Guid
                                                // goes into the removal list instead of being
                                                // assigned with plans disabled.
                                                if (userServicePlan.SelectedPlans.Count == 0)
                                                {
                                                    disableSkuId.Add(new Guid(currentSku.ToList()[0].AccountName));
                                                }

                                                else
                                                {
                                                    // Otherwise each "User"-class service whose name is
                                                    // not among the unchecked options is disabled. For
                                                    // example, if unchecked holds only X and the User
                                                    // services are X, Y and Z, then Y and Z are
                                                    // disabled.
                                                    List<Guid> disablePlans = new List<Guid>();

                                                    foreach (ServiceDetails planDetail in disableSkuInfo.ToList())
                                                    {
                                                        if (userServicePlan.SelectedPlans.Contains(planDetail.ServiceName) == false)
                                                        {
                                                            disablePlans.Add(new Guid(planDetail.AccountSKUId));
                                                        }
                                                    }

                                                    // If the user already holds this SKU with a
                                                    // "User"-class service, the SKU's first "User"-class
                                                    // plan is added to the disabled list, which is the
                                                    // reverse of the add path.
                                                    IEnumerable<UsersInformation> existingLicenses = userInfoColl.Cast<UsersInformation>().Where(user => user.ObjectId.ToString() == selectedUserInfo.UserPrincipalName);
                                                    if (existingLicenses.ToList().Count > 0)
                                                    {
                                                        IEnumerable<ServiceDetails> serviceMatching = existingLicenses.ToList()[0].ServiceInformation.Cast<ServiceDetails>().Where(x => x.AccountSKUId == currentSku.ToList()[0].PartNumber);
                                                        if (serviceMatching.ToList().Count > 0)
                                                        {
                                                            foreach (ServiceDetails currentSkuDetail in serviceMatching.ToList())
                                                            {
                                                                if (currentSkuDetail.TargetClass == "User")
                                                                {
                                                                    IEnumerable<ServiceDetails> matchingDetails = currentSku.ToList()[0].ServiceInformation.Cast<ServiceDetails>().Where(y => y.TargetClass == "User");
                                                                    if ((currentSkuDetail.TargetClass == "User" && matchingDetails.ToList().Count > 0))
                                                                    {
                                                                        disablePlans.Add(new Guid(matchingDetails.ToList()[0].AccountSKUId));
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    AssignedLicense azureLicense = new AssignedLicense();
                                                    // Distinct removes the duplicate that occurs when
                                                    // the plan added just above was already disabled by
                                                    // the name check.
                                                    azureLicense.DisabledPlans = disablePlans.Distinct().ToList();
                                                    azureLicense.SkuId = new Guid(currentSku.ToList()[0].AccountName);
                                                    licenseInfo.Add(azureLicense);
                                                }
                                            }
                                        }
                                    }
                                    // Unlike the add path, this call has no catch of its own, so
                                    // an exception here goes to the per-user catch below.
                                    userToAssign.AssignLicenseAsync(licenseInfo, disableSkuId).Wait();
                                }
                            }
                        }

                        catch (Exception ex)
                        {
                            // Failures for one user are logged with the inner exception message,
                            // and processing continues to the next user.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "bgWorker_DoWork", ex.Message);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "bgWorker_DoWork", new object[] { ex.Message, ex.InnerException != null ? ex.InnerException.Message : "" });
                        }

                        // These three steps run after every attempted user, whether or not the
                        // assignment succeeded. They run before the next user's labels are
                        // updated.
                        ShowDatabaseWriteProgress();
                        WriteToDatabase2();
                        WriteToCsv();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "bgworker_dowork", ex.Message);
            }
        }

        /// <summary>
        /// The ShowDatabaseWriteProgress method.
        /// </summary>
        private void ShowDatabaseWriteProgress()
        {
            try
            {
                // The status text is set on the UI thread. Invoke is used when called from the
                // worker, and the text is set directly otherwise.
                if (statusLabel.InvokeRequired)
                {
                    statusLabel.Invoke(new MethodInvoker(delegate
                    {
                        statusLabel.Text = "Writing the license changes to database...";
                    }));
                }

                else
                {
                    statusLabel.Text = "Writing the license changes to database...";
                }
            }

            catch (Exception ex)
            {
                // A failure to update the label is only logged, so the database and CSV writes
                // that follow still run.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "DatabaseWriteProgress", ex.Message);
            }
        }
    }
}
