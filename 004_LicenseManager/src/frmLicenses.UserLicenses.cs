/*
 * Builds a per-user license report from Microsoft Graph into the form's allUsers list. It fetches
 * the tenant's subscribed SKUs once and flattens them into one record per SKU and service plan. It
 * then pages through the users endpoint and, for each user, joins the assigned plans against those
 * records by service plan ID, keeping only SKUs the user holds. The results replace whatever
 * allUsers held before. Failures are logged rather than thrown, so callers may get a partial or
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using ZalvaVik;
using Pelvera.Office.Application;
using System.Management.Automation;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.Principal;
using Microsoft.Graph;
using System.Net.Http;
using System.Net;
using System.Linq;
using Newtonsoft.Json.Linq;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using MailSuite.Support.GraphProperties;
using Microsoft.Azure.ActiveDirectory.GraphClient;
using System.Xml.Linq;
using Newtonsoft.Json;
using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;
using Application = System.Windows.Forms.Application;
using System.Web;
using Microsoft.VisualBasic;


namespace LicenseManager
{
    public partial class frmLicenses : Form
    {

        #region GETLICENSEINFORMATIONFROMGRAPHAPI

        /// <summary>
        /// Runs synchronously: each HTTP call waits on .Result, so the calling thread blocks until
        /// every page has been fetched. Errors at every level go to the error log under logSource
        /// and never reach the caller.
        /// </summary>
        public void GetLicenseInfoUsers()
        {
            try
            {
                // Cleared first so a rerun doesn't append duplicates. Users are added only in the
                // final per-user loop, so a failure before that loop leaves allUsers empty.
                allUsers.Clear();
                try
                {
                    // One bearer token and one HttpClient serve both the SKU request and every
                    // users page, so the token must stay valid for the whole run.
                    string Token = MailSuite.Support.Common.GetAuthResult();
                    var client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + Token);

                    string Url = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    // The body is read and HTML-decoded even when the status is an error, and
                    // parsing below proceeds anyway. A non-JSON error body makes JObject.Parse
                    // throw into the catch around the whole fetch, which skips the user fetch
                    // entirely.
                    var result1 = client.GetAsync(Url, HttpCompletionOption.ResponseContentRead).Result;
                    var responseBody1 = HttpUtility.HtmlDecode(result1.Content.ReadAsStringAsync().Result);
                    try
                    {
                        // A non-success response logs both the reason phrase and the raw body but
                        // does not stop processing.
                        if (result1.IsSuccessStatusCode == false)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", result1.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", responseBody1);
                        }
                    }
                    catch { }

                    // The body is parsed as it is, so JSON escapes such as an escaped quote inside
                    // a string value are decoded.
                    var root = JObject.Parse(responseBody1); ;
                    // Flattened lookup with one entry per SKU-plan pair, repeating the SKU fields
                    // on each entry. For example, a tenant with two SKUs of 3 and 4 plans yields 7
                    // entries.
                    List<LicensePropertyBag> LicenseInformation = new List<LicensePropertyBag>();
                    foreach (var value in root["value"])
                    {
                        try
                        {
                            // A SKU whose servicePlans can't be enumerated lands in the outer
                            // catch and is skipped as a whole. A single bad plan is skipped by the
                            // inner catch.
                            foreach (var planDetail in value["servicePlans"])
                            {
                                try
                                {

                                    // TargetClass is later taken from the SKU-level appliesTo set
                                    // here, not from the plan-level serviceappliesTo.
                                    LicensePropertyBag newItem = new LicensePropertyBag();
                                    newItem.appliesTo = (string)value["appliesTo"];
                                    newItem.capabilityStatus = (string)value["capabilityStatus"];
                                    newItem.consumedUnits = (string)value["consumedUnits"];
                                    newItem.id = (string)value["id"];
                                    newItem.PrepaidUnitsEnabled = (string)value["prepaidUnits"]["enabled"];
                                    newItem.PrepaidUnitsSuspended = (string)value["prepaidUnits"]["suspended"];
                                    newItem.PrepaidUnitsWarning = (string)value["prepaidUnits"]["warning"];
                                    newItem.provisioningStatus = (string)planDetail["provisioningStatus"];
                                    newItem.serviceappliesTo = (string)planDetail["appliesTo"];
                                    newItem.servicePlanId = (string)planDetail["servicePlanId"];
                                    newItem.servicePlanName = (string)planDetail["servicePlanName"];
                                    newItem.skuId = (string)value["skuId"];
                                    newItem.skuPartNumber = (string)value["skuPartNumber"];
                                    LicenseInformation.Add(newItem);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers - foreach", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", ex.Message);
                        }
                    }
                    

                    // Users come from the beta endpoint while SKUs come from v1.0. The loop starts
                    // from this URL and then follows whatever nextPage the last response carried,
                    // stopping when it is empty.
                    string url = Valuestore.AzureResourceUrl + "/beta/users";
                    RootObject rootObject = new RootObject();
                    List<PropertyBag> lstUsers = new List<PropertyBag>();

                    do
                    {
                        // On the first pass rootObject is freshly constructed, so the initial URL
                        // is used unless its nextPage starts out non-empty.
                        if (!string.IsNullOrEmpty(rootObject.nextPage))
                        {
                            url = rootObject.nextPage;
                        }
                        var result = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                        var responseBody = result.Content.ReadAsStringAsync().Result;
                        try
                        {
                            if (result.IsSuccessStatusCode == false)
                            {
                               ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", result.ReasonPhrase);
                               ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", responseBody);
                            }
                        }
                        catch { }

                        // If a page fails to deserialize or has no value list, the exception
                        // escapes to the catch around the whole fetch. Users gathered from earlier
                        // pages are then dropped as well.
                        rootObject = JsonConvert.DeserializeObject<RootObject>(responseBody);

                        foreach (PropertyBag pb in rootObject.value)
                        {

                            try
                            {
                                lstUsers.Add(pb);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", ex.Message);
                            }
                        }

                       
                    }
                    while (!string.IsNullOrEmpty(rootObject.nextPage));

                    // Each user becomes one UsersInformation. A failure on one user logs it and
                    // omits only that user.
                    foreach (PropertyBag u in lstUsers)
                    {
                        try
                        {
                            UsersInformation objusers = new UsersInformation();
                            objusers.ServiceInformation = new List<ServiceDetails>();
                            objusers.City = u.city;
                            objusers.Country = u.country;
                            objusers.Department = u.department;
                            objusers.DisplayName = u.displayName;
                            objusers.EmailAddress = u.userPrincipalName;
                            objusers.UserPrincipalName = u.userPrincipalName;
                            objusers.FirstName = u.givenName;
                            objusers.LastName = u.surname;
                            // Licensed reflects assignedLicenses only, while the service rows
                            // below depend on assignedPlans, so the two can disagree.
                            if (u.assignedLicenses.Count > 0)
                            {
                                objusers.Licensed = "Yes";
                            }
                            else
                            {
                                objusers.Licensed = "No";
                            }
                            objusers.MobilePhone = u.mobilePhone;
                            objusers.ObjectId = u.id;
                            objusers.Office = u.officeLocation;
                            objusers.PostalCode = u.postalCode;
                            objusers.State = u.state;
                            objusers.StreetAddress = u.streetAddress;
                            objusers.UsageLocation = u.usageLocation;
                            if (u.assignedPlans.Count > 0)
                            {
                                List<string> SubscribedSkus = new List<string>();
                                try
                                {
                                    // Collects the SKU IDs the user holds. If one entry lacks
                                    // skuId, the loop stops there, and the later SKUs are missing
                                    // from the filter, which hides their plans.
                                    foreach (var value in u.assignedLicenses)
                                    {
                                        dynamic root2 = JObject.Parse(value.ToString()); ;
                                        SubscribedSkus.Add(root2.skuId.Value);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfouser - getparentlicense", ex.Message);
                                }

                                foreach (var planDetail in u.assignedPlans)
                                {
                                    try
                                    {
                                        var plan = JObject.Parse(planDetail.ToString());
                                        // Graph capability status is mapped to the report's
                                        // vocabulary: Enabled becomes Success, Deleted becomes
                                        // Disabled, and anything else, such as Suspended, becomes
                                        // PendingActivation.
                                        string ServiceStatus = (string)plan["capabilityStatus"];
                                        if (ServiceStatus == "Enabled") { ServiceStatus = "Success"; }
                                        else if (ServiceStatus == "Deleted") { ServiceStatus = "Disabled"; }
                                        else { ServiceStatus = "PendingActivation"; }
                                        // A service plan ID can occur in several SKUs, so one
                                        // assigned plan can match several lookup entries.
                                        foreach (LicensePropertyBag lic in LicenseInformation.Cast<LicensePropertyBag>().Where(X => X.servicePlanId == (string)plan["servicePlanId"]).ToList())
                                        {
                                            try
                                            {
                                                // Only entries from SKUs the user actually holds
                                                // produce a row. For example, a plan found in SKUs A
                                                // and B, with the user holding both, gives two rows,
                                                // one per SKU part number.
                                                if (SubscribedSkus.Contains(lic.skuId))
                                                {
                                                    ServiceDetails objService = new ServiceDetails();
                                                    objService.ServiceName = lic.servicePlanName;
                                                    objService.ServiceStatus = ServiceStatus;
                                                    objService.TargetClass = lic.appliesTo;
                                                    objService.AccountSKUId = lic.skuPartNumber;
                                                    objusers.ServiceInformation.Add(objService);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfousers - 1", ex.Message);
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfousers - 2", ex.Message);
                                    }
                                }
                            }
                            else
                            {
                                // A user with no assigned plans gets one blank row, so
                                // ServiceInformation is never empty in this branch. By contrast, a
                                // user whose plans all fail to match keeps an empty list.
                                ServiceDetails objService = new ServiceDetails();
                                objService.ServiceName = "";
                                objService.ServiceStatus = "";
                                objService.TargetClass = "";
                                objService.AccountSKUId = "";
                                objusers.ServiceInformation.Add(objService);
                            }

                            // Added only after all of this user's rows are built, so a user that
                            // throws partway is never added half-filled.
                            allUsers.Add(objusers);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfousers - 3", ex.Message);
                        }
                    }


                }
                catch (Exception ex)
                {

                    // Catches token, request, parse and paging failures. allUsers then holds only
                    // the users the per-user loop had already added, usually none.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", ex.Message);
                }

               
            }
            catch (Exception ex)
            {
                // Reached only by failures outside the inner block, such as allUsers being null at
                // Clear.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", ex.Message);
            }
        }




        #endregion
    }

}
