/*
 * Applies bulk license changes to directory users through the Azure AD Graph client and then
 * records what was changed. A background-worker handler walks the bulk user list and looks up each
 * user's cached entry in allUsers. It fetches the live Graph user by paging through the directory
 * and builds add, disable and remove lists from the organization SKU catalogue in organizations.
 * One AssignLicenseAsync call is made per user. The per-user work stays inside a per-user try
 * block, so one failure is logged and the loop moves on. The status label, the database write and
 * the CSV export follow in that order once every user has been processed. Label updates are
 * marshalled onto the UI thread.
 */
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Graph = Microsoft.Azure.ActiveDirectory.GraphClient;

namespace LicenseManager
{
    public partial class frmLicenses : System.Windows.Forms.Form
    {
        #region generic methods

        /// <summary>
        /// DoWork handler that processes every entry of bulkUsers in order. For each user it may
        /// set the usage location, enforces the account limit, resolves the Graph user, and then
        /// either adds or replaces licenses or removes or trims plans, depending on
        /// SelectedLicenseRule. After the loop it reports and persists the changes.
        /// </summary>
        private void AssignLicensesInBackground(object sendr, DoWorkEventArgs e)
        {
            try
            {
                // The limit is read once here; a value of 0 means there is no limit. The check
                // further down reads the setting again when deciding whether to count.
                int accountsLimit = Valuestore.MgrUserAccountLimit;
                int counterValue = 0;
                foreach (BulkUsersInformation bulkuserinfo in bulkUsers)
                {
                    try
                    {

                        // A fresh token and HttpClient are created for each user instead of once
                        // for the whole batch.
                        string authcode = MailSuite.Support.Common.GetAuthResult();
                        HttpClient httpclient = new HttpClient();
                        httpclient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authcode);

                        Microsoft.Azure.ActiveDirectory.GraphClient.ActiveDirectoryClient activeDirectoryClient = MailSuite.Support.Common.GetActiveDirectoryClient();
                        // Runs before the limit check, so a usage location can be written even for
                        // users that the limit skips afterwards.
                        SetUsageLocationIfMissing(activeDirectoryClient, bulkuserinfo, Valuestore.UserName, Valuestore.Password);
                        // The counter only moves when a limit is set. With a limit of 2, the third
                        // user brings it to 3 and is skipped, and so is every user after that.
                        if (Valuestore.MgrUserAccountLimit != 0)
                        {
                            counterValue++;
                        }
                        if (counterValue <= accountsLimit || accountsLimit == 0)
                        {
                            // The display name comes from the cached allUsers list rather than
                            // from Graph. It stays empty when the user principal name is not
                            // cached there.
                            IEnumerable<UsersInformation> selectedusersinfo = from p in allUsers.Cast<UsersInformation>().Where(p => p.UserPrincipalName == bulkuserinfo.UserPrincipalName) select p;
                            String upnDisplayName = string.Empty;
                            if (selectedusersinfo.ToList().Count > 0)
                            {
                                upnDisplayName = selectedusersinfo.ToList()[0].DisplayName.ToString();
                            }
                            List<Graph.IUser> AllUser = null;
                            Graph.User UserObject;
                            try
                            {
                                // The first page is filtered with a case-insensitive name match.
                                // Only when it holds no match and more pages exist are the later
                                // pages searched. Each ExecuteAsync call issues its own query, and
                                // a failure here leaves AllUser null.
                                AllUser = activeDirectoryClient.Users.ExecuteAsync().Result.CurrentPage.Where(p => p.UserPrincipalName.Equals(bulkuserinfo.UserPrincipalName, StringComparison.OrdinalIgnoreCase)).ToList();
                                if (AllUser.Count == 0 && activeDirectoryClient.Users.ExecuteAsync().Result.MorePagesAvailable == true)
                                {
                                    GetRecursiveUser(ref AllUser, activeDirectoryClient.Users.ExecuteAsync().Result, bulkuserinfo.UserPrincipalName);
                                }
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "bgworker_dowork", ex.Message);
                                ActiveErrorLogWriter.WriteToLog(logSource, "bgworker_dowork", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                            }
                            // When the user is not found, or the name matches more than one user,
                            // the license call further down runs against an empty new User object.
                            UserObject = new Graph.User();
                            if (AllUser != null && AllUser.Count == 1)
                            {
                                UserObject = (Graph.User)AllUser.First();
                            }
                            ChangeImage(upnDisplayName);
                            // "add" and "replace" share the path that builds the add list. Any
                            // other rule value falls through to the plan-removal path.
                            if (bulkuserinfo.SelectedLicenseRule == "add" || bulkuserinfo.SelectedLicenseRule == "replace")
                            {
                                List<Guid> sdisabledLicense = new List<Guid>();
                                // For "replace", every SKU the user currently holds according to
                                // the cache goes into the removal list. The Graph call can then
                                // drop the old SKUs and add the new ones in a single request.
                                if (bulkuserinfo.SelectedLicenseRule == "replace")
                                {
                                    try
                                    {
                                        List<Guid> dremoveLicense = new List<Guid>();
                                        var result = from p in allUsers.Cast<UsersInformation>().Where(p => p.UserPrincipalName == bulkuserinfo.UserPrincipalName) select p;
                                        if (result.ToList().Count > 0)
                                        {
                                            foreach (var sv in result.ToList()[0].ServiceInformation)
                                            {
                                                // The user's cached entries carry a part number in
                                                // AccountSKUId. That part number is matched against
                                                // PartNumber in the organization catalogue, whose
                                                // AccountName holds the SKU GUID.
                                                IEnumerable<OrganizationInformation> currskuinfo = from p in organizations.Cast<OrganizationInformation>().Where(p => p.PartNumber == sv.AccountSKUId) select p;
                                                if (currskuinfo.ToList().Count > 0)
                                                {
                                                    dremoveLicense.Add(new Guid(currskuinfo.ToList()[0].AccountName));
                                                }
                                            }
                                        }
                                        // Distinct removes repeated SKUs when the user has several
                                        // service entries under the same part number. If this
                                        // block throws, the removal list stays empty and "replace"
                                        // then behaves like "add".
                                        sdisabledLicense = dremoveLicense.ToList().Distinct().ToList();

                                    }
                                    catch (Exception replaceException)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(logSource, "bgWorker_DoWork_replace", replaceException.Message);
                                    }
                                }

                                // One AssignedLicense is built per selected plan whose part number
                                // exists in organizations. Plans with no match in the catalogue
                                // are silently left out.
                                List<Graph.AssignedLicense> usrLicense = new List<Graph.AssignedLicense>();
                                foreach (BulkSelectedLicenses userServicePlan in bulkuserinfo.ServiceInformation)
                                {
                                    Graph.AssignedLicense addLicense = new Graph.AssignedLicense();
                                    IEnumerable<OrganizationInformation> currentSku = from p in organizations.Cast<OrganizationInformation>().Where(p => p.PartNumber == userServicePlan.LicensePlan) select p;
                                    if (currentSku.ToList().Count > 0)
                                    {
                                        addLicense.SkuId = new Guid(currentSku.ToList()[0].AccountName);
                                        List<Guid> disabledPlans = new List<Guid>();
                                        // On this path SelectedPlans names the service plans to
                                        // disable. Each name is turned into its plan GUID from the
                                        // SKU's own service list.
                                        foreach (string selectedPlan in userServicePlan.SelectedPlans)
                                        {
                                            foreach (ServiceDetails skuService in currentSku.ToList()[0].ServiceInformation)
                                            {
                                                if (skuService.ServiceName == selectedPlan)
                                                {
                                                    disabledPlans.Add(new Guid(skuService.AccountSKUId));
                                                }
                                            }
                                        }
                                        // Plans the user already has in this SKU, with TargetClass
                                        // "User", are taken back out of the disabled list so that
                                        // an add does not switch them off. For example, if A and B
                                        // are selected and the user already has A, only B is
                                        // disabled.
                                        IEnumerable<UsersInformation> selectedUser = from p in allUsers.Cast<UsersInformation>().Where(p => p.UserPrincipalName == bulkuserinfo.UserPrincipalName) select p;
                                        if (selectedUser.ToList().Count > 0)
                                        {
                                            IEnumerable<ServiceDetails> SkuUnAssignedPlan = from p in selectedUser.ToList()[0].ServiceInformation.Cast<ServiceDetails>().Where(p => p.AccountSKUId == currentSku.ToList()[0].PartNumber) select p;
                                            if (SkuUnAssignedPlan.ToList().Count > 0)
                                            {
                                                foreach (var currentSkuDetail in SkuUnAssignedPlan.ToList())
                                                {
                                                    if (currentSkuDetail.TargetClass == "User")
                                                    {
                                                        IEnumerable<ServiceDetails> UserServiceplans = from p in currentSku.ToList()[0].ServiceInformation.Cast<ServiceDetails>().Where(p => p.ServiceName == currentSkuDetail.ServiceName) select p;
                                                        if (UserServiceplans.ToList().Count > 0)
                                                        {
                                                            disabledPlans.Remove(new Guid(UserServiceplans.ToList()[0].AccountSKUId));
                                                        }

                                                    }
                                                }

                                            }
                                        }
                                        addLicense.DisabledPlans = disabledPlans;
                                        usrLicense.Add(addLicense);
                                    }
                                }
                                try
                                {
                                    // For "add", the second argument is an empty list, so nothing
                                    // is removed. Failures are logged here and the loop goes on to
                                    // the next user.
                                    UserObject.AssignLicenseAsync(usrLicense, sdisabledLicense).Wait();

                                }
                                catch (Exception assignException)
                                {
                                    ActiveErrorLogWriter.WriteToLog(logSource, "bgworker_dowork", assignException.Message);
                                    ActiveErrorLogWriter.WriteToLog(logSource, "bgworker_dowork", "License assingment failed {0} and {1}", assignException.Message, assignException.InnerException != null ? assignException.InnerException.Message : "");
                                }
                            }
                            else
                            {
                                // Removal path. Each selected plan either removes the whole SKU,
                                // by way of nolicenseList, or is re-sent as an assigned license
                                // whose disabled list shrinks its active plans.
                                List<Graph.AssignedLicense> removeLicense = new List<Graph.AssignedLicense>();
                                List<Guid> nolicenseList = new List<Guid>();
                                foreach (BulkSelectedLicenses userServicePlan in bulkuserinfo.ServiceInformation)
                                {
                                    // Entries with no recorded modifications are skipped. Such
                                    // SKUs are neither removed nor changed.
                                    if (userServicePlan.ModifiedLicenseDetails.Count > 0)
                                    { 
                                    IEnumerable<OrganizationInformation> currentSku = from p in organizations.Cast<OrganizationInformation>().Where(p => p.PartNumber == userServicePlan.LicensePlan) select p;
                                    IEnumerable<ServiceDetails> SkuAssignedPlan;


                                    if (currentSku.ToList().Count > 0)
                                    {
                                        // These two named plans are filtered out, so the
                                        // SelectedPlans comparison below can never disable them.
                                        SkuAssignedPlan = from p in currentSku.ToList()[0].ServiceInformation.Cast<ServiceDetails>().Where(x => x.ServiceName != "FLOW_O365_P1" && x.ServiceName != "POWER_VIRTUAL_AGENTS_O365_P1") select p;
                                        // An empty SelectedPlans means no plan is kept, so the
                                        // entire SKU GUID is queued for removal.
                                        if (userServicePlan.SelectedPlans.Count == 0)
                                        {
                                            nolicenseList.Add(new Guid(currentSku.ToList()[0].AccountName));
                                        }
                                        else
                                        {
                                            List<Guid> removedPlan = new List<Guid>();
                                            // Here SelectedPlans names the plans to keep. With
                                            // plans A, B and C and SelectedPlans = {A}, both B and
                                            // C are disabled.
                                            foreach (ServiceDetails UPInfo in SkuAssignedPlan.ToList())
                                            {
                                                if (!userServicePlan.SelectedPlans.Contains(UPInfo.ServiceName))
                                                {
                                                    removedPlan.Add(new Guid(UPInfo.AccountSKUId));
                                                }
                                            }
                                            IEnumerable<UsersInformation> selectedUser = from p in allUsers.Cast<UsersInformation>().Where(p => p.UserPrincipalName == bulkuserinfo.UserPrincipalName) select p;
                                            if (selectedUser.ToList().Count > 0)
                                            {
                                                // Plans the user currently has in this SKU with
                                                // TargetClass "User" are also added to the disabled
                                                // list, on top of those missing from SelectedPlans.
                                                IEnumerable<ServiceDetails> SkuUnAssignedPlan = from p in selectedUser.ToList()[0].ServiceInformation.Cast<ServiceDetails>().Where(p => p.AccountSKUId == currentSku.ToList()[0].PartNumber) select p;
                                                if (SkuUnAssignedPlan.ToList().Count > 0)
                                                {
                                                    foreach (var currentSkuDetail in SkuUnAssignedPlan.ToList())
                                                    {
                                                        if (currentSkuDetail.TargetClass == "User")
                                                        {
                                                            IEnumerable<ServiceDetails> UserServiceplans = from p in currentSku.ToList()[0].ServiceInformation.Cast<ServiceDetails>().Where(p => p.ServiceName == currentSkuDetail.ServiceName) select p;
                                                            if (UserServiceplans.ToList().Count > 0)
                                                            {
                                                                removedPlan.Add(new Guid(UserServiceplans.ToList()[0].AccountSKUId));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Distinct removes the duplicates that arise when a
                                            // plan is both unselected and already held by the
                                            // user.
                                            List<Guid> newplanlist = removedPlan.Distinct().ToList();

                                            Graph.AssignedLicense unAssign = new Graph.AssignedLicense();
                                            unAssign.DisabledPlans = newplanlist.ToList();
                                            unAssign.SkuId = new Guid(currentSku.ToList()[0].AccountName);
                                            removeLicense.Add(unAssign);
                                        }
                                    }
                                    }
                                }
                                // Unlike the add path, this call has no local try block, so a
                                // failure is caught by the per-user handler below.
                                UserObject.AssignLicenseAsync(removeLicense, nolicenseList).Wait();
                            }
                        }

                    }
                    catch (Exception replaceException)
                    {
                        // Catching per user keeps the batch going. A lookup, usage-location or
                        // removal error stops only this user.
                        ActiveErrorLogWriter.WriteToLog(logSource, "bgWorker_DoWork", replaceException.Message);
                        ActiveErrorLogWriter.WriteToLog(logSource, "bgworker_dowork", "License assingment failed {0} and {1}", replaceException.Message, replaceException.InnerException != null ? replaceException.InnerException.Message : "");
                    }
                }
                // The label is changed before the database write and the CSV export start. Both of
                // those read bulkUsers again, including users that the account limit skipped.
                ReportDatabaseWriteStatus();
                WriteToDatabase2();
                ExportLicenseChangesToCsv();


            }
            catch (Exception generalException)
            {
                ActiveErrorLogWriter.WriteToLog("frmlicenses", "bgworker_dowork", generalException.Message);
            }
        }
        /// <summary>
        /// Walks the following pages of a paged user query one at a time. UserData is overwritten
        /// with the matches on each page, and the recursion stops at the first page with a match or
        /// when no pages remain. If a page fetch throws, UserData keeps whatever the previous page
        /// left in it.
        /// </summary>
        private void GetRecursiveUser(ref List<Graph.IUser> UserData, Microsoft.Azure.ActiveDirectory.GraphClient.Extensions.IPagedCollection<Graph.IUser> LogData, string upn)
        {
            try
            {
                Microsoft.Azure.ActiveDirectory.GraphClient.Extensions.IPagedCollection<Graph.IUser> nextPage = LogData.GetNextPageAsync().Result;
                UserData = nextPage.CurrentPage.Where(p => p.UserPrincipalName.ToString().Equals(upn, StringComparison.OrdinalIgnoreCase)).ToList();
                if (UserData.Count == 0 && nextPage.MorePagesAvailable == true)
                {
                    GetRecursiveUser(ref UserData, nextPage, upn);
                }
            }
            catch (Exception innerExc)
            {
                ActiveErrorLogWriter.WriteToLog("frmlicenses", "GetRecursiveUser", innerExc.Message);
                ActiveErrorLogWriter.WriteToLog(logSource, "GetRecursiveUser", innerExc.Message, innerExc.InnerException != null ? innerExc.InnerException.Message : "");
            }
        }
        /// <summary>
        /// Writes one CSV row per modified plan, or one row per license when no plan detail exists,
        /// for every bulk user. Identical rows are collapsed before the table is appended to a
        /// per-tenant file in the log folder.
        /// </summary>
        private void ExportLicenseChangesToCsv()
        {
            string callingMethod = "WriteToCsv";
            try
            {
                string logFolder = getLogFOlder();
                // The file name depends only on the tenant, so every run for the same tenant
                // writes to the same file.
                string summaryFile = string.Format("{0}\\LicenseChanges_{1}.csv", logFolder, Valuestore.TenantName);
                // A single timestamp is taken before the loop, so every row of one export carries
                // the same time.
                object perfdDate = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());
                DataTable refDt = new DataTable();
                refDt.Columns.Add("User Name");
                refDt.Columns.Add("License Plan");
                refDt.Columns.Add("Service Name");
                refDt.Columns.Add("Action");
                refDt.Columns.Add("Used Login");
                refDt.Columns.Add("Machine name and login used");
                refDt.Columns.Add("Performed DateTime");
                refDt.Columns.Add("Action Feature");
                foreach (BulkUsersInformation userinfo in bulkUsers)
                {
                    // The user name column comes from the cache. A bulk user missing from allUsers
                    // is written with an empty name.
                    IEnumerable<object> sqlObject = from p in allUsers.Cast<UsersInformation>().Where(p => p.UserPrincipalName == userinfo.UserPrincipalName) select p.UserPrincipalName;
                    string upn = string.Empty;
                    if (sqlObject.ToList().Count > 0)
                    {
                        upn = sqlObject.ToList()[0].ToString();
                    }
                    // Users with no selected licenses add no rows at all.
                    if (userinfo.ServiceInformation.Count > 0)
                    {
                        foreach (BulkSelectedLicenses subSkuNames in userinfo.ServiceInformation)
                        {
                            // The plan name and action of each recorded modification are trimmed
                            // before they are stored.
                            if (subSkuNames.ModifiedLicenseDetails.Count > 0)                        
                            {
                                foreach (var subPlans in subSkuNames.ModifiedLicenseDetails)
                                {
                                    DataRow rtRowOne = refDt.NewRow();
                                    rtRowOne["User Name"] = upn;
                                    rtRowOne["License Plan"] = subSkuNames.LicensePlan;
                                    rtRowOne["Service Name"] = subPlans.PlanName.Trim();
                                    rtRowOne["Action"] = subPlans.Action.Trim();
                                    rtRowOne["Used Login"] = Valuestore.UserName;
                                    rtRowOne["Machine name and login used"] = string.Format("{0}, {1}", Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName);
                                    rtRowOne["Performed DateTime"] = perfdDate;
                                    rtRowOne["Action Feature"] = "Manage licenses";
                                    // Rows whose license plan is null or empty are built but never
                                    // added. The same rule applies in the branch below.
                                    if (!string.IsNullOrEmpty(subSkuNames.LicensePlan))
                                    {
                                        refDt.Rows.Add(rtRowOne);
                                    }
                                }
                            }
                            
                            else
                            {
                                // With no plan-level details, the license rule chosen for the user
                                // is written as the action, and the service name is left empty.
                                DataRow rtRowOne = refDt.NewRow();
                                rtRowOne["User Name"] = upn;
                                rtRowOne["License Plan"] = subSkuNames.LicensePlan;
                                rtRowOne["Service Name"] = "";
                                rtRowOne["Action"] = userinfo.SelectedLicenseRule;
                                rtRowOne["Used Login"] = Valuestore.UserName;
                                rtRowOne["Machine name and login used"] = string.Format("{0}, {1}", Environment.MachineName, Environment.UserDomainName + "\\" + Environment.UserName);
                                rtRowOne["Performed DateTime"] = perfdDate;
                                rtRowOne["Action Feature"] = "Manage licenses";
                                if (!string.IsNullOrEmpty(subSkuNames.LicensePlan))
                                {
                                    refDt.Rows.Add(rtRowOne);
                                }
                            }
                        }
                    }
                }
                // Passing true makes ToTable keep only distinct rows across all eight columns.
                DataTable exDt = refDt.DefaultView.ToTable(true, new string[]{"User Name" ,"License Plan",
                "Service Name","Action","Used Login","Machine name and login used", 
                "Performed DateTime","Action Feature" });
                ModifiedCSVExport csvExport = new ModifiedCSVExport();
                csvExport.Productname = "Pelvera Office 365 Management Suite";
                csvExport.ProductVersion = "6.3";
                // The flag is true exactly when the CSV file already exists.
                if (File.Exists(summaryFile))
                {
                    csvExport.AppendDataFromDataTable(summaryFile, exDt, true);
                }
                else
                {
                    csvExport.AppendDataFromDataTable(summaryFile, exDt, false);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, callingMethod, ex.Message);
            }
        }
        #endregion

        #region other methods

        /// <summary>
        /// Writes a usage location to a directory user when the cached entry has none. This only
        /// happens when selectAllCheck is checked and the user is in allUsers. Any error is logged
        /// and does not stop the license work that follows.
        /// </summary>
        private void SetUsageLocationIfMissing(Microsoft.Azure.ActiveDirectory.GraphClient.ActiveDirectoryClient activeDirectoryClient, BulkUsersInformation bulkuserinfo, string userName, string password)
        {
            try
            {
                IEnumerable<UsersInformation> selectedUser = from p in allUsers.Cast<UsersInformation>().Where(p => p.UserPrincipalName == bulkuserinfo.UserPrincipalName) select p;
                if (selectedUser.ToList().Count > 0 && selectedUser.ToList()[0].UsageLocation == null && selectAllCheck.Checked)
                {
                    Graph.User aduserInfo = FindUser(bulkuserinfo.UserPrincipalName, activeDirectoryClient);
                    // The country name in LocationSet is turned into a two-letter code. When no
                    // region matches, the code is an empty string, and that empty string is what
                    // gets assigned and saved.
                    aduserInfo.UsageLocation = GetTwoLetterCountryCode(LocationSet);
                    aduserInfo.UpdateAsync(false).Wait();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("frmlicenses", "CheckforLocationSet", ex.Message);
                ActiveErrorLogWriter.WriteToLog(logSource, "CheckforLocationSet", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Resolves a user by principal name with the same paged search used in the background
        /// loop. It returns the single match, or an empty new User when there are zero or several
        /// matches, and logs that case as not found.
        /// </summary>
        public Microsoft.Azure.ActiveDirectory.GraphClient.User FindUser(string upn,Microsoft.Azure.ActiveDirectory.GraphClient.ActiveDirectoryClient activeDirectoryClient)
        {
            Graph.User aduserInfo = new Graph.User();
            List<Graph.IUser> AllUser = null;
            try
            {
                // The name comparison ignores case. Later pages are only fetched when the first
                // page has no match.
                AllUser = activeDirectoryClient.Users.ExecuteAsync().Result.CurrentPage.Where(p => p.UserPrincipalName.ToString().Equals(upn, StringComparison.OrdinalIgnoreCase)).ToList();
                if (AllUser.Count == 0 && activeDirectoryClient.Users.ExecuteAsync().Result.MorePagesAvailable == true)
                {
                    GetRecursiveUser(ref AllUser, activeDirectoryClient.Users.ExecuteAsync().Result, upn);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("frmlicenses", "FindUser", ex.Message);
                ActiveErrorLogWriter.WriteToLog(logSource, "FindUser", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
            // The object from the declaration is replaced again here, so the value assigned before
            // the try block never reaches the caller.
            aduserInfo = new Graph.User();
            if (AllUser != null && AllUser.Count == 1)
            {
                aduserInfo = (Graph.User)AllUser.First();
            }
            else
            {
                ActiveErrorLogWriter.WriteToLog("frmlicenses", "FindUser", string.Format("User {0} not found in AD", upn));
            }

            return aduserInfo;
        }

        /// <summary>
        /// Maps an English country name to its two-letter ISO region code by scanning the cultures
        /// on the machine and returning the first region whose EnglishName matches exactly and with
        /// the same case. For example, "Germany" gives "DE". Anything unmatched gives an empty
        /// string.
        /// </summary>
        private string GetTwoLetterCountryCode(string getFilterName)
        {
            string fStateName = string.Empty;
            try
            {
                // Each culture is tried on its own, so an LCID that cannot build a RegionInfo is
                // skipped instead of ending the scan.
                foreach (System.Globalization.CultureInfo cultureInfo in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        RegionInfo regionInfo = new RegionInfo(cultureInfo.LCID);
                        if (regionInfo.EnglishName == getFilterName)
                        {
                            fStateName = regionInfo.TwoLetterISORegionName;
                            break;
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }
            return fStateName;
        }
        #region assignment process

        /// <summary>
        /// Sets the progress label from the display name and action. An empty display name shows
        /// the connecting message, "assign" shows an assigning message, and any other action is
        /// worded as a removal. For example, ("Ann", "E3", "ENTERPRISEPACK", "remove") shows
        /// "Removing license E3:ENTERPRISEPACK for Ann".
        /// </summary>
        private void ReportLicenseProgress(string displayname, string skuname, string skupart, string action)
        {
            try
            {
                string labelText = string.Empty;
                if (displayname == "")
                {
                    labelText = "Connecting Microsoft Online Service...";
                }
                else if (action == "assign")
                {
                    labelText = string.Format("Assigning license {0}:{1} for {2}", skuname, skupart, displayname);
                }
                else
                {
                    labelText = string.Format("Removing license {0}:{1} for {2}", skuname, skupart, displayname);
                }

                // The label belongs to the UI thread. When this is called from the background
                // worker, the update is sent there through Invoke.
                if (progressLabel.InvokeRequired)
                {
                    progressLabel.Invoke(new MethodInvoker(() => progressLabel.Text = labelText));
                }
                else
                {
                    progressLabel.Text = labelText;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("frmlicense", "reportprogress", ex.Message);
            }
        }
        /// <summary>
        /// Shows the database-write message using the same UI-thread marshalling. It has no try
        /// block of its own, so a failure here surfaces in the caller's general catch and the
        /// database write and CSV export after it do not run.
        /// </summary>
        private void ReportDatabaseWriteStatus()
        {
            #region manageLicensesWrite
            string labelText = "Writing the license changes to database...";
            if (progressLabel.InvokeRequired)
            {
                progressLabel.Invoke(new MethodInvoker(() => progressLabel.Text = labelText));
            }
            else
            {
                progressLabel.Text = labelText;
            }
            #endregion
        }


        #endregion
        #endregion
    }
}
