/*
 * Reads the stored settings for the licensed tenant into the shared Valuestore, lists the tenant's
 * subscribed SKUs with their service plans from the Graph subscribedskus endpoint, and resolves a
 * directory group's members against a given user list. LoadTenantCredentials matches rows of
 * ServerSettings.XML against licenseSettings.TenantName and copies the user name, tenant and
 * application ids, redirect URL, MFA flag and stored password into Valuestore. The other two
 * methods get a token from Common.GetAuthResult for a bearer header, or a directory client from
 * Common.GetActiveDirectoryClient. All three catch their exceptions, log them through
 * ActiveErrorLogWriter and return what they have built so far instead of throwing. Group
 * resolution runs in include mode, keeping listed users who are members, or in exclude mode,
 * keeping listed users who are not; nested groups go to LoadUsersFromGroup with the same result
 * list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Management.Automation.Runspaces;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows.Forms;
using System.Web;
using MailSuite.Support;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;
using Newtonsoft.Json.Linq;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace LicTaskRunner
{

    public partial class TaskRunner : Form
    {
        #region "Tenant Creds"
        /// <summary>
        /// Tenant Credentails Get
        /// </summary>
        /// <returns></returns>
        private bool LoadTenantCredentials()
        {
            // Returns true once the settings file holds a non-empty tblExchServerSettings table,
            // whether or not any row matched the tenant. It returns false when the file is absent,
            // the table is missing or empty, or anything throws. When several rows match the
            // tenant name, each overwrites Valuestore in turn and the last one wins.
            bool result = false;
            try
            {
                string filePath = string.Empty;
                DataSet temporaryDataset = new DataSet();
                // These columns only describe the expected layout; when the file exists, the table
                // read from the XML takes this variable's place.
                DataTable serverSettingsTable = new DataTable("tblExchServerSettings");
                DataColumn tempColumn = new DataColumn("TenantName");

                //add tenant columns
                serverSettingsTable.Columns.Add(tempColumn);
                tempColumn = new DataColumn("UserName");
                serverSettingsTable.Columns.Add(tempColumn);
                tempColumn = new DataColumn("URL");
                serverSettingsTable.Columns.Add(tempColumn);
                tempColumn = new DataColumn("CredValues");
                serverSettingsTable.Columns.Add(tempColumn);
                tempColumn = new DataColumn("Description");
                serverSettingsTable.Columns.Add(tempColumn);
                // filePath starts empty, so the default ServerSettings.XML under the application
                // path is always the file used.
                if (string.IsNullOrEmpty(filePath))
                {
                    filePath = Common.ApplicationPath("ServerSettings.XML");
                }
                if (File.Exists(filePath))
                {
                    DataRow tempRow;
                    // ReadXml takes the table name and columns from the XML itself; a file without
                    // a tblExchServerSettings table gives null on the next line.
                    temporaryDataset.ReadXml(filePath);
                    serverSettingsTable = temporaryDataset.Tables["tblExchServerSettings"];
                    if (serverSettingsTable != null)
                    {
                        if (serverSettingsTable.Rows.Count > 0)
                        {
                            DataTable dataSource = new DataTable();
                            dataSource.Columns.Add("TenantName");
                            dataSource.Columns.Add("UserName");
                            dataSource.Columns.Add("Description");
                            dataSource.Columns.Add("Authentication");
                            dataSource.Columns.Add("TenantId");
                            dataSource.Columns.Add("ApplicationId");
                            dataSource.Columns.Add("RedirectUrl");

                            foreach (DataRow serverSetting in serverSettingsTable.Rows)
                            {
                                // Plain string equality, so the tenant name must match exactly,
                                // including case.
                                if (serverSetting["TenantName"].ToString() == licenseSettings.TenantName)
                                {
                                    // Only DBType 0, 1 and 2 are handled, and matching rows change
                                    // nothing for any other value. Convert.ToInt32 throws on a
                                    // non-numeric value, which lands in the outer catch and gives
                                    // false.
                                    if (Convert.ToInt32(Valuestore.DBType) == 0)
                                    {


                                        // Defaults are set first so that a settings file written
                                        // without the authentication columns still yields single
                                        // factor authentication and empty ids.
                                        tempRow = dataSource.NewRow();
                                        tempRow["TenantName"] = serverSetting["TenantName"].ToString();
                                        tempRow["UserName"] = serverSetting["UserName"].ToString();
                                        tempRow["Description"] = serverSetting["Description"].ToString();
                                        tempRow["Authentication"] = "Single Factor Authentication";
                                        tempRow["TenantId"] = string.Empty;
                                        tempRow["ApplicationId"] = string.Empty;
                                        tempRow["RedirectUrl"] = string.Empty;
                                        // Indexing a DataRow by a column its table lacks throws
                                        // ArgumentException, and the empty catch keeps the
                                        // defaults. The four reads run in order, so a file with
                                        // Authentication but no TenantId keeps the authentication
                                        // it read and empty ids.
                                        try
                                        {
                                            tempRow["Authentication"] = serverSetting["Authentication"].ToString();
                                            tempRow["TenantId"] = serverSetting["TenantId"].ToString();
                                            tempRow["ApplicationId"] = serverSetting["ApplicationId"].ToString();
                                            tempRow["RedirectUrl"] = serverSetting["RedirectUrl"].ToString();
                                        }
                                        catch
                                        {
                                        }
                                        Valuestore.TenantId = tempRow["TenantId"].ToString();
                                        Valuestore.ApplicationId = tempRow["ApplicationId"].ToString();
                                        Valuestore.RedirectUrl = tempRow["RedirectUrl"].ToString();
                                        Valuestore.UserName = tempRow["UserName"].ToString();



                                        // Only the exact text "Multi Factor Authentication" turns
                                        // MFA on; any other value, including different casing,
                                        // means single factor.
                                        if (tempRow["Authentication"].ToString() == "Multi Factor Authentication")
                                        {
                                            Valuestore.UseMFA = true;
                                        }
                                        else
                                        {
                                            Valuestore.UseMFA = false;
                                        }
                                        
                                        if (!string.IsNullOrEmpty(Valuestore.UserName))
                                        {
                                            if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                            {
                                                // The stored profile's password is copied into
                                                // Valuestore, then cleared on the returned
                                                // credential object.
                                                NetworkCredential networkcred = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                                Valuestore.Password = networkcred.Password;
                                                networkcred.Password = null;
                                            }
                                            else
                                            {
                                                // A missing profile leaves an empty password instead
                                                // of one kept from an earlier run.
                                                Valuestore.Password = string.Empty;
                                                ActiveErrorLogWriter.WriteToLog(logSource, "GetTenantDetails", "Stored profile for the username '" + Valuestore.UserName + "' not available.");
                                            }
                                        }
                                        else
                                        {
                                            // Reached when the row's UserName is empty;
                                            // Valuestore.Password is left as it was.
                                            ActiveErrorLogWriter.WriteToLog(logSource, "GetTenantDetails", "No Stored profile for the username '" + Valuestore.UserName + "' is not available.");
                                        }

                                        dataSource.Rows.Add(tempRow);
                                        dataSource.AcceptChanges();
                                    }
                                    else if (Convert.ToInt32(Valuestore.DBType) == 1 || Convert.ToInt32(Valuestore.DBType) == 2)
                                    {
                                        // Unlike the DBType 0 branch, this one also sets
                                        // TenantName and Url and writes the ids straight into
                                        // Valuestore.
                                        Valuestore.UserName = serverSetting["UserName"].ToString();
                                        Valuestore.TenantName = serverSetting["TenantName"].ToString();
                                        Valuestore.Url = serverSetting["URL"].ToString();

                                        string auth = "Single Factor Authentication";
                                        // If the authentication columns are missing, auth stays
                                        // single factor. TenantId, ApplicationId and RedirectUrl
                                        // then keep whatever Valuestore already held, since
                                        // nothing resets them in this branch.
                                        try
                                        {
                                            auth = serverSetting["Authentication"].ToString();

                                            Valuestore.TenantId = serverSetting["TenantId"].ToString();
                                            Valuestore.ApplicationId = serverSetting["ApplicationId"].ToString();
                                            Valuestore.RedirectUrl = serverSetting["RedirectUrl"].ToString();
                                        }
                                        catch
                                        {
                                        }

                                        if (auth == "Multi Factor Authentication")
                                        {
                                            Valuestore.UseMFA = true;
                                        }
                                        else
                                        {
                                            Valuestore.UseMFA = false;
                                        }
                                        if (!string.IsNullOrEmpty(Valuestore.UserName))
                                        {
                                            if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                            {
                                                NetworkCredential networkcred = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                                Valuestore.Password = networkcred.Password;
                                                networkcred.Password = null;
                                            }
                                            else
                                            {
                                                Valuestore.Password = string.Empty;
                                                ActiveErrorLogWriter.WriteToLog(logSource, "GetTenantDetails", "Stored profile for the username '" + Valuestore.UserName + "' not available.");
                                            }
                                        }
                                        else
                                        {
                                            ActiveErrorLogWriter.WriteToLog(logSource, "GetTenantDetails", "No Stored profile for the username '" + Valuestore.UserName + "' is not available.");
                                        }
                                    }

                                }
                            }
                            result = true;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Logged under the fixed source "TaskRunner" rather than logSource.
                ActiveErrorLogWriter.WriteToLog("TaskRunner", "ServiceTenantCredentials", exp.Message);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Builds one OrganizationInformation per subscribed SKU, each with a ServiceDetails entry
        /// per service plan. An SKU or plan whose fields cannot be read is logged and skipped while
        /// the rest are kept. Any other failure returns the list as built so far, which may be
        /// empty.
        /// </summary>
        public List<OrganizationInformation> GetLicenseInfoOrganization()
        {
            List<OrganizationInformation> OrganizationInformation = new List<OrganizationInformation>();
            try
            {
                OrganizationInformation OrganizationDetails = new OrganizationInformation();
                OrganizationDetails.ServiceInformation = new List<ServiceDetails>();
                OrganizationInformation.Clear();
                var authResult = Common.GetAuthResult();
                var httpClient = new HttpClient();
                // The value from Common.GetAuthResult is concatenated unchanged after "Bearer " in
                // the Authorization header.
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                var li1 = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                // .Result blocks the calling thread until the full response body has been read.
                var response = httpClient.GetAsync(li1, HttpCompletionOption.ResponseContentRead).Result;
                // HtmlDecode turns HTML entities such as &amp; back into their characters before
                // the JSON is parsed.
                String Res = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                try
                {
                    // A failed status is only logged, with its reason phrase and body. Parsing
                    // still goes ahead, and any exception it raises is caught by the outer
                    // handler.
                    if (!response.IsSuccessStatusCode)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoOrganization", response.ReasonPhrase);
                        ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoOrganization", Res);
                    }
                }
                catch
                {
                }

                // The body is parsed as it is, so escaped characters inside JSON strings are
                // decoded.
                dynamic json = JObject.Parse(Res);
                // Each element of "value" is one SKU. Dynamic access turns a missing or mistyped
                // property into a runtime exception, which the per-SKU catch logs before moving
                // on.
                foreach (var item in json["value"])
                {
                    try
                    {
                        OrganizationDetails = new OrganizationInformation();
                        OrganizationDetails.ServiceInformation = new List<ServiceDetails>();
                        // AccountName receives skuId, and both AccountId and PartNumber receive
                        // skuPartNumber; each JSON value is converted to the property type at run
                        // time.
                        OrganizationDetails.AccountName = item.skuId;
                        OrganizationDetails.AccountId = item.skuPartNumber;
                        foreach (var sitem in item["servicePlans"])
                        {
                            // A bad service plan is logged and skipped without dropping the SKU it
                            // belongs to.
                            try
                            {
                                ServiceDetails asd = new ServiceDetails();
                                asd.ServiceName = sitem.servicePlanName;
                                asd.AccountSKUId = sitem.servicePlanId;
                                // ServiceType is set to an empty string for every plan.
                                asd.ServiceType = "";
                                asd.ServiceStatus = sitem.provisioningStatus;
                                asd.TargetClass = sitem.appliesTo;
                                OrganizationDetails.ServiceInformation.Add(asd);
                            }
                            catch (Exception exc)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfoorganization - foreach", exc.Message);
                            }
                        }
                        OrganizationDetails.PartNumber = item.skuPartNumber;
                        OrganizationInformation.Add(OrganizationDetails);
                    }
                    catch (Exception exc)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfoorganization", exc.Message);
                    }
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoOrganization", exp.Message);
            }
            return OrganizationInformation;
        }

        /// <summary>
        /// Returns the UsersInformation entries that relate to the members of the group chosen by
        /// selectedValue. With IsGroupUsers true, it keeps entries whose DisplayName equals a user
        /// member's; otherwise it keeps entries matching no user member. Matching is by display
        /// name only, so users sharing a name are treated alike. runspace, SelectType and GrpId are
        /// only passed on to LoadUsersFromGroup for nested groups.
        /// </summary>
        private List<UsersInformation> LoadUsersInGroup(string GrpId, string SelectType, string selectedValue, Runspace runspace, List<UsersInformation> UsersInformation, bool IsGroupUsers)
        {
            var MemberListStorage = new List<UsersInformation>();
            try
            {
                string aduser = string.Empty;
                // Reverse lookup: the key of the first groupLookup entry whose value equals
                // selectedValue becomes the group object id. With no match, aduser stays empty and
                // the members request is made with an empty id.
                var listUserValues = groupLookup.Cast<KeyValuePair<string, string>>().Where(o => o.Value == selectedValue).Select(o => o.Key);
                if (listUserValues.ToList().Count > 0)
                {
                    aduser = listUserValues.ToList()[0];
                }

                var authResult = Common.GetAuthResult();
                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                ActiveDirectoryClient adClient = Common.GetActiveDirectoryClient();
                List<IDirectoryObject> dirObjects = new List<IDirectoryObject>();
                // Members arrive one page at a time. The loop below adds each page and follows
                // MorePagesAvailable until the last page, so large groups are read fully; each
                // .Result blocks the thread.
                IPagedCollection<IDirectoryObject> pagedCollection = adClient.Groups.GetByObjectId(aduser.ToString()).Members.ExecuteAsync().Result;
                Boolean MorePagesAvailable = false;
                do
                {
                    // Reset on every pass so the loop ends unless another page was actually
                    // fetched.
                    MorePagesAvailable = false;
                    foreach (IDirectoryObject dirObject in pagedCollection.CurrentPage.ToList())
                    {
                        dirObjects.Add(dirObject);
                    }

                    if (pagedCollection.MorePagesAvailable)
                    {
                        pagedCollection = pagedCollection.GetNextPageAsync().Result;
                        MorePagesAvailable = true;
                    }
                } while (MorePagesAvailable == true);
                if (dirObjects != null && dirObjects.Count > 0)
                {
                    // excludedNames grows over the whole member loop. In exclude mode the result
                    // is first filled when the first user member is met, so a group with no direct
                    // user members adds nothing through this branch.
                    var excludedNames = new HashSet<string>();
                    foreach (var Obj in dirObjects)
                    {

                        // Only user and group members are handled; directory objects of any other
                        // type are passed over.
                        if (Obj is Microsoft.Azure.ActiveDirectory.GraphClient.User)
                        {
                            var groupVal = ((Microsoft.Azure.ActiveDirectory.GraphClient.User)Obj).DisplayName;
                            //Filter the users from group members based on the selected users list.
                            if (IsGroupUsers)
                            {
                                // Every list entry with that display name is added, so duplicate
                                // names in UsersInformation are all kept.
                                var vListMembers = UsersInformation.Cast<UsersInformation>().Where(o => o.DisplayName == groupVal);
                                if (vListMembers.ToList().Count > 0)
                                {
                                    MemberListStorage.AddRange(vListMembers.ToList());
                                }
                            }
                            //Filter the users not available in the selected user list.
                            else
                            {
                                // In exclude mode, entries whose name matches any member seen so
                                // far are removed, and the remaining entries are added once each.
                                // For example, with list [A, B, C] and members A and B, the result
                                // is [C].
                                excludedNames.Add(groupVal);
                                MemberListStorage.RemoveAll(o => o.DisplayName == groupVal);
                                // Contains uses the entries' own equality, so an entry already in
                                // the result is not added a second time.
                                var vListMembers = UsersInformation.Cast<UsersInformation>().Where(o => !excludedNames.Contains(o.DisplayName) && !MemberListStorage.Contains(o));
                                if (vListMembers.ToList().Count > 0)
                                {
                                    MemberListStorage.AddRange(vListMembers.ToList());
                                }
                            }
                        }
                        else if (Obj is Microsoft.Azure.ActiveDirectory.GraphClient.Group)
                        {
                            string groupVal = ((Microsoft.Azure.ActiveDirectory.GraphClient.Group)Obj).DisplayName;
                            // MemberListStorage is passed by ref, so the nested call can extend,
                            // filter or replace the list this method returns; adClient is reused
                            // for its lookups.
                            LoadUsersFromGroup(runspace, ref MemberListStorage, UsersInformation, IsGroupUsers, SelectType, GrpId, groupVal, adClient);
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "LoadUsersInGroup", exp.Message);
                // The second entry adds the inner exception's message, or an empty string when
                // there is none. Whatever was collected before the failure is still returned.
                ActiveErrorLogWriter.WriteToLog(logSource, "LoadUsersInGroup", exp.Message, exp.InnerException != null ? exp.InnerException.Message : "");
            }
            return MemberListStorage;
        }
    }
}
