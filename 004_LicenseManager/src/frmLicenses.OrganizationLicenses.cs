/*
 * Fetches the tenant's subscribed license SKUs from the "/v1.0/subscribedskus" endpoint with a
 * bearer token and rebuilds the shared organizations list, one OrganizationInformation per SKU
 * holding one ServiceDetails per service plan. The HTTP calls block on .Result, so the caller
 * waits until the whole response body is read. Failures are logged, never thrown, at three levels:
 * a bad plan is skipped, a bad SKU is skipped, and any other failure ends the call with whatever
 * was added so far.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Forms;
using System.Web;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Newtonsoft.Json.Linq;

namespace LicenseManager
{
    public partial class frmLicenses : Form
    {
        #region Organization

        /// <summary>
        /// Get the license info that comes under the organization.
        /// </summary>
        public void GetLicenseInfoOrganization()
        {
            
            try
            {
                OrganizationInformation organizationInfo = new OrganizationInformation();
                organizationInfo.ServiceInformation = new List<ServiceDetails>();
                // Cleared before any request, so a failed call leaves the list empty or partial
                // rather than holding the previous results.
                organizations.Clear();

                string accessToken = MailSuite.Support.Common.GetAuthResult();
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);

                string checkURI = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";

                var hc = httpClient.GetAsync(checkURI, HttpCompletionOption.ResponseContentRead).Result;

                string responseText = HttpUtility.HtmlDecode(hc.Content.ReadAsStringAsync().Result);
                try
                {
                    // A failed status is only logged; parsing still runs on the error body, and a
                    // body without a "value" array makes the outer catch log the failure.
                    if (!hc.IsSuccessStatusCode)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoOrganization", hc.ReasonPhrase);
                        ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoOrganization", responseText);
                    }
                }
                catch { }
                // The response is parsed as it is.
                dynamic responseJson = JObject.Parse(responseText);
                foreach (var node in responseJson["value"])
                {
                    try
                    {
                        // A new object per SKU, so each list entry owns its own plan list; the
                        // instance created before the loop is never added.
                        organizationInfo = new OrganizationInformation();
                        organizationInfo.ServiceInformation = new List<ServiceDetails>();
                        organizationInfo.AccountName = (string)node.skuId;
                        organizationInfo.AccountId = (string)node.skuPartNumber;

                        foreach (var node1 in node["servicePlans"]) 
                        {
                            try
                            {
                                ServiceDetails serviceInfo = new ServiceDetails();
                                serviceInfo.ServiceName = (string)node1.servicePlanName;
                                serviceInfo.AccountSKUId = (string)node1.servicePlanId;
                                // The response supplies no value for this field, so it is set to
                                // an empty string.
                                serviceInfo.ServiceType = "";
                                serviceInfo.ServiceStatus = (string)node1.provisioningStatus;
                                serviceInfo.TargetClass = (string)node1.appliesTo;

                                organizationInfo.ServiceInformation.Add(serviceInfo);
                            }
                            catch (Exception e5)
                            {
                                // Only this plan is dropped; the loop continues and its SKU is
                                // still added.
                                ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfoorganization - foreach", e5.Message);
                            }
                        }
                        organizationInfo.PartNumber = (string)node.skuPartNumber;
                        // Reached only after the plan loop completes, so an exception earlier in
                        // this SKU leaves it out of the list.
                        organizations.Add(organizationInfo);
                    }
                    catch (Exception e5)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, "getlicenseinfoorganization", e5.Message);
                    }
                }
            }
            catch (Exception e4)
            {
                // Catches token, network and top-level parse failures; the method then returns
                // normally with the list empty.
                ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoOrganization", e4.Message);
            }
        }

        #endregion
    }
}
