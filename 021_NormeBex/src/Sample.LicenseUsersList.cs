/*
 * Builds a per-user report of tenant licences and service plans from Microsoft Graph, with the
 * user's profile details on each entry. The subscribed SKUs are read first and flattened into one
 * entry per SKU and service plan. All user pages are then collected by following the nextPage
 * link. Each user's assigned plans are then matched against the flattened list, keeping only plans
 * whose SKU the user actually holds. Errors are logged and skip the failing item, while a failure
 * outside the per-item handlers ends the method with what has been gathered so far.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Management.Automation.Runspaces;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Collections.Generic;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;


namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Returns the class field users, filled in here; the result may be partial or empty when a
        /// request or parse step fails, because every exception is logged rather than rethrown.
        /// </summary>
        public List<UsersInformation> GetLicenseInfoUsers(string UserName, string Password, Runspace runspace)
        {
            // The shared field is replaced on every call, so results of an earlier call are
            // discarded and the list returned at the end is always this new one.
            users = new List<UsersInformation>();
            try
            {
                string graphEndPoints = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";

                string token = Common.GetAuthResult();

                HttpClient task = new HttpClient();
                // The bearer header is set once on this client, which is reused for the SKU
                // request and for every users page below.
                task.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                HttpResponseMessage httpResponse = task.GetAsync(graphEndPoints, HttpCompletionOption.ResponseContentRead).Result;
                // Only this SKU response is HTML-decoded; the users pages below are parsed exactly
                // as received.
                string responsecontent = HttpUtility.HtmlDecode(httpResponse.Content.ReadAsStringAsync().Result);
                try
                {
                    // A failed status is only logged: the body is still parsed, and an error body
                    // without a value array throws into the outer catch, returning an empty list.
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", httpResponse.ReasonPhrase);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", responsecontent);
                    }
                }
                catch { }
                // The response text is parsed as returned, so escaped characters inside string
                // values keep their escape.
                dynamic responseJson = JObject.Parse(responsecontent);
                // Flattened list with one entry per (SKU, service plan) pair; for example, two
                // SKUs that both contain the same plan yield two entries that differ only in their
                // SKU fields.
                List<MailSuite.Support.GraphProperties.LicensePropertyBag> licenseList = new List<MailSuite.Support.GraphProperties.LicensePropertyBag>();

                foreach (var parentplans in responseJson.value)
                {
                    try
                    {
                        foreach (var plans in parentplans.servicePlans)
                        {
                            try
                            {
                                // A plan entry with a missing field, such as absent prepaidUnits,
                                // throws here and only that entry is skipped.
                                LicensePropertyBag objLicense = new LicensePropertyBag();
                                objLicense.appliesTo = parentplans.appliesTo;

                                objLicense.capabilityStatus = parentplans.capabilityStatus;
                                objLicense.consumedUnits = parentplans.consumedUnits;
                                objLicense.id = parentplans.id;
                                objLicense.PrepaidUnitsEnabled = parentplans.prepaidUnits.enabled;
                                objLicense.PrepaidUnitsSuspended = parentplans.prepaidUnits.suspended;
                                objLicense.PrepaidUnitsWarning = parentplans.prepaidUnits.warning;

                                objLicense.provisioningStatus = plans.provisioningStatus;
                                objLicense.serviceappliesTo = plans.appliesTo;
                                objLicense.servicePlanId = plans.servicePlanId;
                                objLicense.servicePlanName = plans.servicePlanName;
                                objLicense.skuId = parentplans.skuId;
                                objLicense.skuPartNumber = parentplans.skuPartNumber;
                                licenseList.Add(objLicense);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers - foreach", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                    }


                }


                string graphEndPoints1 = Valuestore.AzureResourceUrl + "/beta/users";

                RootObject userslist = new RootObject();
                List<PropertyBag> usersinfo = new List<PropertyBag>();

                // The do-while guarantees one request even before any nextPage is known; each
                // later pass requests the link returned by the previous page, and paging stops at
                // a page without one.
                do
                {

                    if (!string.IsNullOrEmpty(userslist.nextPage))
                    {
                        graphEndPoints1 = userslist.nextPage;
                    }
                    HttpResponseMessage httpResponse1 = task.GetAsync(graphEndPoints1, HttpCompletionOption.ResponseContentRead).Result;

                    string responsecontent1 = httpResponse1.Content.ReadAsStringAsync().Result;
                    try
                    {
                        if (!httpResponse1.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", httpResponse1.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", responsecontent1);
                        }
                    }
                    catch { }
                    // If this deserialization fails or value is missing, control leaves the paging
                    // loop for the outer catch, and no users are returned because the report is
                    // only built after paging completes.
                    userslist = JsonConvert.DeserializeObject<RootObject>(responsecontent1);


                    foreach (var users in userslist.value)
                    {
                        try
                        {
                            usersinfo.Add(users);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                        }
                    }


                } while (!string.IsNullOrEmpty(userslist.nextPage));

                foreach (var usersinfolist in usersinfo)
                {
                    try
                    {
                        UsersInformation userInfo = new UsersInformation();
                        userInfo.ServiceInformation = new List<ServiceDetails>();
                        userInfo.City = usersinfolist.city;
                        userInfo.Country = usersinfolist.country;
                        userInfo.Department = usersinfolist.department;
                        userInfo.DisplayName = usersinfolist.displayName;
                        userInfo.EmailAddress = usersinfolist.userPrincipalName;
                        userInfo.FirstName = usersinfolist.givenName;
                        userInfo.LastName = usersinfolist.surname;
                        // A null or non-list assignedLicenses makes this cast or Count throw, and
                        // the catch at the end of the loop body drops the whole user.
                        if (((List<object>)usersinfolist.assignedLicenses).Count > 0)
                        {
                            userInfo.Licensed = "Yes";
                        }
                        else
                        {
                            userInfo.Licensed = "No";
                        }
                        userInfo.MobilePhone = usersinfolist.mobilePhone;
                        userInfo.ObjectId = usersinfolist.id;
                        userInfo.Office = usersinfolist.officeLocation;
                        userInfo.PostalCode = usersinfolist.postalCode;
                        userInfo.State = usersinfolist.state;
                        userInfo.StreetAddress = usersinfolist.streetAddress;
                        userInfo.UsageLocation = usersinfolist.usageLocation;



                        // The branch depends on assignedPlans, not assignedLicenses, so a user
                        // with licences but no plans still gets only the empty placeholder row.
                        if (((List<object>)usersinfolist.assignedPlans).Count > 0)
                        {
                            List<string> parentLicense = new List<string>();
                            try
                            {
                                // Collects the SKU ids the user holds; if one entry fails to
                                // parse, collection stops and only the ids read before it are used
                                // for matching.
                                foreach (var parentLicenseInfo in (List<object>)usersinfolist.assignedLicenses)
                                {
                                    dynamic parentInfo = JObject.Parse(parentLicenseInfo.ToString());
                                    parentLicense.Add(parentInfo.skuId.Value);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", ex.Message);
                            }

                            foreach (var assignPlans in (List<object>)usersinfolist.assignedPlans)
                            {
                                try
                                {
                                    ServicePlanFilter servicesInfo = new ServicePlanFilter();
                                    dynamic plansInfo = JObject.Parse(assignPlans.ToString());
                                    servicesInfo.planId = plansInfo.servicePlanId;
                                    string status = plansInfo.capabilityStatus;
                                    // Graph capability status is mapped to the report's wording:
                                    // Enabled becomes Success, Deleted becomes Disabled, and
                                    // anything else, including Suspended or null, becomes
                                    // PendingActivation.
                                    if (status == "Enabled")
                                    {
                                        status = "Success";
                                    }
                                    else if (status == "Deleted")
                                    {
                                        status = "Disabled";
                                    }
                                    else
                                    {
                                        status = "PendingActivation";
                                    }

                                    // Each flattened entry that servicesInfo.MatchesServicePlanId
                                    // accepts is checked; since one plan can appear under several
                                    // SKUs, a user holding two such SKUs gets two rows with the
                                    // same status.
                                    foreach (MailSuite.Support.GraphProperties.LicensePropertyBag licenses in licenseList.Where(servicesInfo.MatchesServicePlanId).ToList())
                                    {
                                        try
                                        {
                                            // The SKU check keeps plan entries from SKUs the user
                                            // is not assigned out of the report.
                                            if (parentLicense.Contains(licenses.skuId))
                                            {
                                                ServiceDetails serviceDetail = new ServiceDetails();
                                                serviceDetail.ServiceName = licenses.servicePlanName;
                                                serviceDetail.ServiceStatus = status;
                                                serviceDetail.TargetClass = licenses.appliesTo;
                                                serviceDetail.AccountSKUId = licenses.skuPartNumber;
                                                userInfo.ServiceInformation.Add(serviceDetail);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 1", ex.Message);
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 2", ex.Message);
                                }
                            }
                        }
                        else
                        {
                            // A single blank row keeps users without plans in the report with at
                            // least one service entry.
                            ServiceDetails serviceDetail = new ServiceDetails();
                            serviceDetail.ServiceName = "";
                            serviceDetail.ServiceStatus = "";
                            serviceDetail.TargetClass = "";
                            serviceDetail.AccountSKUId = "";
                            userInfo.ServiceInformation.Add(serviceDetail);
                        }
                        // The user is added only after all details are built, so an exception
                        // earlier in this body leaves the user out entirely.
                        users.Add(userInfo);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);
                    }

                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
            }

            // Users whose processing failed are missing from this list and appear only in the log.
            return users;
        }
    }
}
