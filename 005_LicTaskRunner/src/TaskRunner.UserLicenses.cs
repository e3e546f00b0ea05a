/*
 * Builds a per-user license report from Microsoft Graph. It first reads the tenant's subscribed
 * SKUs and flattens every SKU's service plans into a lookup list. It then pages through all users,
 * following each response's next-page value until it is empty. For each user it copies directory
 * attributes and joins each assigned plan against the lookup list, keeping only rows whose SKU is
 * among that user's assigned licenses. Results go into the shared userInformation field, which is
 * cleared at the start and returned even when a failure ends the run early; errors are logged
 * rather than thrown.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.SQLite;
using System.Data;
using System.Security.Cryptography;
using System.Management.Automation;
using System.Data.SqlClient;
using System.Net;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using ZalvaVik;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using System.Collections.Generic;
using MailSuite.Support.GraphProperties;
using System.Web;

namespace LicTaskRunner
{
    public partial class TaskRunner : Form
    {
        #region GetLicenseInfoUsers

        /// <summary>
        /// Every HTTP call blocks on .Result, so the calling thread waits until the SKU list and
        /// every user page are read. The returned list is the userInformation field itself, so a
        /// caller still holding an earlier result sees it cleared and refilled.
        /// </summary>
        public List<UsersInformation> GetLicenseInfoUsers()
        {
            try
            {
                // Clearing first keeps rows from a previous call from piling up in the shared
                // list.
                userInformation.Clear();
                try
                {
                    var token = MailSuite.Support.Common.GetAuthResult();

                    // One client carrying the bearer header serves both the SKU request and every
                    // user page below.
                    HttpClient httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);

                    var nextPageLink = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    var response = httpClient.GetAsync(nextPageLink, HttpCompletionOption.ResponseContentRead).Result;
                    var content = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                    try
                    {
                        // A failed status is only logged and the body is still parsed. An error
                        // body has no value array, so the loop below throws into the outer catch,
                        // and the user stage never runs, leaving the list empty.
                        if (!response.IsSuccessStatusCode)
                        {
                            ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", response.ReasonPhrase);
                            ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", content);
                        }
                    }
                    catch
                    {
                    }

                    // The body is parsed as it is, so JSON escape sequences in string values are
                    // decoded.
                    dynamic jsonobj = Newtonsoft.Json.Linq.JObject.Parse(content);
                    // Holds one entry per SKU and service plan pair, with the SKU fields repeated
                    // on each. For example, SKUs with 3 and 5 plans give 8 entries. A plan id that
                    // appears under two SKUs gives two entries.
                    List<LicensePropertyBag> lic = new List<LicensePropertyBag>();

                    foreach (var sku in jsonobj["value"])
                    {
                        // A SKU whose servicePlans are missing is logged here, and the other SKUs
                        // still load.
                        try
                        {
                            foreach (var serviceplane in sku["servicePlans"])
                            {
                                try
                                {
                                    LicensePropertyBag lpb = new LicensePropertyBag();
                                    lpb.appliesTo = sku["appliesTo"];
                                    lpb.capabilityStatus = sku["capabilityStatus"];
                                    lpb.consumedUnits = sku["consumedUnits"];
                                    lpb.id = sku["id"];
                                    // If prepaidUnits is absent, indexing into it throws, and that
                                    // plan's entry is logged and skipped by the inner catch.
                                    lpb.PrepaidUnitsEnabled = sku["prepaidUnits"]["enabled"];
                                    lpb.PrepaidUnitsSuspended = sku["prepaidUnits"]["suspended"];
                                    lpb.PrepaidUnitsWarning = sku["prepaidUnits"]["warning"];
                                    lpb.provisioningStatus = serviceplane["provisioningStatus"];
                                    lpb.serviceappliesTo = serviceplane["appliesTo"];
                                    lpb.servicePlanId = serviceplane["servicePlanId"];
                                    lpb.servicePlanName = serviceplane["servicePlanName"];
                                    lpb.skuId = sku["skuId"];
                                    lpb.skuPartNumber = sku["skuPartNumber"];
                                    
                                    lic.Add(lpb);
                                }
                                catch (Exception exp)
                                {
                                    ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers - foreach", exp.Message);
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", exp.Message);
                        }
                    }

                    var nextPageLink1 = Valuestore.AzureResourceUrl + "/beta/users";
                    // Starts with an empty page so the first pass uses the initial users link.
                    // After that, each response's nextPage replaces the link.
                    RootObject usersPage = new RootObject();
                    List<PropertyBag> bag = new List<PropertyBag>();
                    do
                    {
                        if (!string.IsNullOrEmpty(usersPage.nextPage))
                        {
                            nextPageLink1 = usersPage.nextPage;
                        }
                        var clientResponse = httpClient.GetAsync(nextPageLink1, HttpCompletionOption.ResponseContentRead).Result;
                        var content1 = clientResponse.Content.ReadAsStringAsync().Result;
                        try
                        {
                            if (!clientResponse.IsSuccessStatusCode)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", clientResponse.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", content1);
                            }
                        }
                        catch
                        {
                        }

                        // A null result or a missing value array makes the next loop throw
                        // straight to the outer catch. Pages already collected are then lost too,
                        // because users are converted only after paging ends.
                        usersPage = JsonConvert.DeserializeObject<RootObject>(content1);

                        foreach (var objProperty in usersPage.value)
                        {
                            try
                            {
                                bag.Add(objProperty);
                            }
                            catch (Exception exp)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", exp.Message);
                            }
                        }
                    } while (!string.IsNullOrEmpty(usersPage.nextPage));


                    // Second pass: turns each collected user into a report row. A failure here
                    // drops only that user and logs it as "- 3".
                    foreach (var objPropertyBag in bag)
                    {
                        try
                        {
                            UsersInformation user = new UsersInformation();
                            user.ServiceInformation = new List<ServiceDetails>();
                            user.City = objPropertyBag.city;
                            user.Country = objPropertyBag.country;
                            user.Department = objPropertyBag.department;
                            user.DisplayName = objPropertyBag.displayName;
                            user.EmailAddress = objPropertyBag.userPrincipalName;
                            user.FirstName = objPropertyBag.givenName;
                            user.LastName = objPropertyBag.surname;
                            // A null assignedLicenses throws here and drops the user. An empty one
                            // marks the user as not licensed.
                            if (objPropertyBag.assignedLicenses.Count > 0)
                            {
                                user.Licensed = "Yes";
                            }
                            else
                            {
                                user.Licensed = "No";
                            }
                            user.MobilePhone = objPropertyBag.mobilePhone;
                            user.ObjectId = objPropertyBag.id;
                            user.Office = objPropertyBag.officeLocation;
                            user.PostalCode = objPropertyBag.postalCode;
                            user.State = objPropertyBag.state;
                            user.StreetAddress = objPropertyBag.streetAddress;
                            user.UsageLocation = objPropertyBag.usageLocation;
                            // The branch depends on assignedPlans, not assignedLicenses. A user
                            // with plans but no licenses gets an empty lstlic, so no services are
                            // added and ServiceInformation stays empty. A user with no plans gets
                            // one blank service so they still appear as a row.
                            if (objPropertyBag.assignedPlans.Count > 0)
                            {
                                List<string> lstlic = new List<string>();
                                // The try wraps the whole loop, so one unreadable license stops
                                // collection of the rest. Plans under the skipped SKUs are then
                                // filtered out below.
                                try
                                {
                                    foreach (var parentlicense in objPropertyBag.assignedLicenses)
                                    {
                                        dynamic parent = Newtonsoft.Json.Linq.JObject.Parse(parentlicense.ToString());
                                        lstlic.Add(parent["skuId"].Value);
                                    }
                                }
                                catch (Exception exp)
                                {
                                    ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfouser - getparentlicense", exp.Message);
                                }
                                foreach (var plan in objPropertyBag.assignedPlans)
                                {
                                    try
                                    {
                                        string licensetype = "";
                                        // Each plan is parsed again from its string form to read
                                        // servicePlanId and capabilityStatus.
                                        dynamic data = Newtonsoft.Json.Linq.JObject.Parse(plan.ToString());
                                        string plaid = data["servicePlanId"];
                                        licensetype = data["capabilityStatus"];
                                        // Maps the status: Enabled becomes Success, Deleted
                                        // becomes Disabled, and any other value, including a
                                        // missing one, becomes PendingActivation.
                                        if (licensetype == "Enabled")
                                        {
                                            licensetype = "Success";
                                        }
                                        else if (licensetype == "Deleted")
                                        {
                                            licensetype = "Disabled";
                                        }
                                        else
                                        {
                                            licensetype = "PendingActivation";
                                        }
                                        // Finds every SKU row in the lookup list that carries this
                                        // plan id.
                                        foreach (LicensePropertyBag lpb in lic.Cast<LicensePropertyBag>().Where(x => x.servicePlanId == plaid).ToList())
                                        {
                                            try
                                            {
                                                // For example, if plan P exists under SKUs A and B
                                                // and the user holds only A, one row for A is added.
                                                // If the user holds both, the same plan appears
                                                // twice, once per SKU.
                                                if (lstlic.Contains(lpb.skuId))
                                                {
                                                    ServiceDetails service = new ServiceDetails();
                                                    service.ServiceName = lpb.servicePlanName;
                                                    service.ServiceStatus = licensetype;
                                                    service.TargetClass = lpb.appliesTo;

                                                    // AccountSKUId takes the SKU part number, not the
                                                    // skuId GUID used for matching above.
                                                    service.AccountSKUId = lpb.skuPartNumber;
                                                    user.ServiceInformation.Add(service);
                                                }
                                            }
                                            catch (Exception exp)
                                            {
                                                ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfousers - 1", exp.Message);
                                            }
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfousers - 2", exp.Message);
                                    }
                                }
                            }
                            else
                            {
                                // This placeholder row has empty strings in every field.
                                ServiceDetails service = new ServiceDetails();
                                service.ServiceName = "";
                                service.ServiceStatus = "";
                                service.TargetClass = "";
                                service.AccountSKUId = "";
                                user.ServiceInformation.Add(service);
                            }
                            // A user is added only after all the steps above finish without an
                            // exception escaping to the catch below.
                            userInformation.Add(user);
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfousers - 3", exp.Message);
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Catches failures in the token, the requests, the parsing or the paging.
                    // Whatever users were added before the failure stay in the list.
                    ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", exp.Message);
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", exp.Message);
            }
            // The same list is returned on success and on any caught failure, so an empty list can
            // also mean the run failed.
            return userInformation;
        }

        #endregion
    }
}
