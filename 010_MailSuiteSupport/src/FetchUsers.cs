/*
 * Fetches the tenant's users with their licence and service-plan details, and the group display
 * names, on a background worker while a borderless marquee dialog is shown, then closes the dialog
 * when the work ends. Results go into public static lists that outlive the form, and several Get
 * methods skip their fetch while the matching list already has entries. Users, groups and
 * subscribed SKUs come from Microsoft Graph with a bearer token from Common.GetAuthResult,
 * following nextPage links until a page has none. Each user's services come from matching the
 * user's assigned plans against the tenant's SKU rows. Mailbox custom attributes are read through
 * a remote PowerShell runspace, which is closed after use outside MFA and kept in
 * Valuestore.RegularRunspace for reuse under MFA.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Web;
using System.Windows.Forms;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Net.Mail;
using System.Security;
using System.Net;
using System.ComponentModel;
using System.IO;

namespace MailSuite.Support
{
    public partial class FetchUsers : Form
    {
        /// <summary>
        /// Shared result of the user fetch; GetLicenseInfoUsers clears and refills this same
        /// instance and returns it.
        /// </summary>
        public static List<UsersInformation> userInfoColl = new List<UsersInformation>();
        /// <summary>
        /// Mailbox custom attributes; GetCustomAttributes fetches only while this is empty, and
        /// GetCustomProperties appends to it.
        /// </summary>
        public static List<CustomAttributeInformation> customAttColl = new List<CustomAttributeInformation>();
        /// <summary>
        /// SKU rows from GetSubscribedLicenses, one per SKU and service plan pair; rows are
        /// appended, not replaced.
        /// </summary>
        public static List<FetchLicense.OrganizationInformation> orgInfoColl = new List<FetchLicense.OrganizationInformation>();
        /// <summary>
        /// Group display names assigned by backgroundWorker_DoWork; GetAvailableGroups requests
        /// groups only while this is empty.
        /// </summary>
        public static List<string> GroupNames = new List<string>();
        /// <summary>
        /// Holds the group display names returned by GetGroupNames, and is what GetAvailableGroups
        /// returns; it is separate from orgInfoColl, which holds SKU rows.
        /// </summary>
        public static List<string> orgInfoCOll = new List<string>();

        /// <summary>
        /// Built in GetCustomAttributes from the stored profile password; its UserName is passed to
        /// Common.OpenRunspace.
        /// </summary>
        static PSCredential userCredentials = null;
        /// <summary>
        /// Static, so it is reset in the constructor for each new dialog and raised by the Cancel
        /// button.
        /// </summary>
        static bool ExitFlag = false;
        /// <summary>
        /// Remote PowerShell endpoint handed to Common.OpenRunspace in the non-MFA path.
        /// </summary>
        static string PowershellURL = "https://outlook.office365.com/powershell-liveid/";

        /// <summary>
        /// Runspace shared by GetCustomAttributes and backgroundWorker_DoWork; under MFA it is the
        /// same object as Valuestore.RegularRunspace.
        /// </summary>
        static Runspace runspace = null;

        /// <summary>
        /// Passed through unchanged to Common.OpenRunspace.
        /// </summary>
        private WSManConnectionInfo connectionInfo;
        private string FormName = "FetchUsers";
        private string ClassName = "FetchUsers";

        public FetchUsers()
        {
            InitializeComponent();
            // The flag is static, so a cancel from an earlier dialog would otherwise carry over to
            // this one.
            ExitFlag = false;
        }

        /// <summary>
        /// Function to fetch user and group informations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Resetting the shared list makes the emptiness check in GetAvailableUsers pass,
                // so every run fetches users afresh.
                userInfoColl = new List<UsersInformation>();
                userInfoColl = GetAvailableUsers();

                // Runs after the users fetch; GetGroupNames first reloads the SKU rows and then
                // pages through the groups.
                GroupNames = GetAvailableGroups();

                try
                {
                    // Outside MFA the static runspace is closed and released here; under MFA it
                    // stays open so Valuestore.RegularRunspace can be reused.
                    if (Valuestore.UseMFA == false)
                    {
                        // Kept in its own try so a failure here is logged as a cleanup error.
                        runspace.Close();
                        runspace.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(FormName, "backgroundWorker_DoWork", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Every error is caught here, so RunWorkerCompleted always sees a normal finish
                // and closes the form.
                ActiveErrorLogWriter.WriteToLog(FormName, "backgroundWorker_DoWork", ex.Message);
            }
        }

        /// <summary>
        /// Function to get all custom attributes
        /// </summary>
        /// <returns></returns>
        List<CustomAttributeInformation> GetCustomAttributes()
        {
            try
            {
                // The PowerShell call is made once; later calls return the list already held.
                if (customAttColl.Count == 0)
                {
                    // Stays null when no profile exists for Valuestore.UserName; the non-MFA path
                    // below needs it, and without it the call throws and the catch logs the error.
                    NetworkCredential loginfo = null;

                    if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                    {
                        loginfo = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);

                        // PSCredential takes the password only as a SecureString, so the stored
                        // plain password is copied in one character at a time.
                        System.Security.SecureString sPassword = new System.Security.SecureString();
                        string strPassword = loginfo.Password;

                        for (int i = 0; i < strPassword.Length; i++)
                        {
                            char passwordChar = strPassword[i];
                            sPassword.AppendChar(passwordChar);
                        }

                        userCredentials = new PSCredential(loginfo.UserName, sPassword);
                    }

                    if (Valuestore.UseMFA == false)
                    {                        
                        // Connects with the profile user name and password; the out parameter
                        // replaces the shared runspace.
                        Common.OpenRunspace(userCredentials.UserName, loginfo.Password, PowershellURL, out runspace, connectionInfo, "");

                        // A runspace reporting Closed is opened here before the mailbox query.
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            runspace.Open();
                        }
                    }
                    else
                    {
                        string authHtmlSource = string.Empty;

                        // In the MFA path the first connection is stored and reused. A closed
                        // stored runspace cannot be opened again, so it is replaced by a new
                        // connection.
                        if (Valuestore.RegularRunspace==null)
                        {
                            // First MFA connection of the session; storing it lets later fetches
                            // skip a new sign-in.
                            Common.ConnectToMFA(ref authHtmlSource, out runspace,"");
                            Valuestore.RegularRunspace = runspace;
                        }
                        else
                        {
                            runspace = Valuestore.RegularRunspace;

                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                // The stored runspace has been closed, so a fresh MFA connection
                                // replaces both the shared field and the stored one.
                                Common.ConnectToMFA(ref authHtmlSource, out runspace,"");
                                Valuestore.RegularRunspace = runspace;
                            }
                        }

                        
                    }

                    // Both paths leave an open runspace in the static field, which the query runs
                    // on.
                    customAttColl = GetCustomProperties(runspace);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(FormName, "GetCustomAttributes", ex.Message);
            }
            finally
            {
                // Runs on success and on failure, so the non-MFA connection is released each time;
                // under MFA it is left open for reuse.
                if (Valuestore.UseMFA == false)
                {
                    runspace.Close();
                    runspace.Dispose();
                }
            }

            // Returns the shared list, which is empty if the first fetch failed before any mailbox
            // was added.
            return customAttColl;
        }

        /// <summary>
        /// Function to get custom propertie using powershell
        /// </summary>
        /// <param name="rs"></param>
        /// <returns></returns>
        List<CustomAttributeInformation> GetCustomProperties(Runspace rs)
        {
            try
            {
                // The command list and runspace are set before Invoke; the command runs remotely
                // on the runspace passed in.
                System.Management.Automation.PowerShell ps = System.Management.Automation.PowerShell.Create();

                PSCommand cmd = new PSCommand();
                cmd.AddCommand("Get-Mailbox");
                // Without "Unlimited" the cmdlet returns only its default page of mailboxes.
                cmd.AddParameter("ResultSize", "Unlimited");
                ps.Commands = cmd;
                ps.Runspace = rs;

                System.Collections.ObjectModel.Collection<PSObject> OutputColl = ps.Invoke();

                if (OutputColl.Count > 0)
                {
                    List<dynamic> resultCollection = new List<dynamic>();

                    // Each returned mailbox becomes one CustomAttributeInformation, read by
                    // property name from the PSObject.
                    foreach (PSObject row in OutputColl)
                    {
                        CustomAttributeInformation custAtt = new CustomAttributeInformation();

                        custAtt.Alias = row.Properties["Alias"].Value;
                        custAtt.DisplayName = row.Properties["DisplayName"].Value;
                        // The SMTP address field is filled from UserPrincipalName, not from a mail
                        // address property.
                        custAtt.SmtpAddress = row.Properties["UserPrincipalName"].Value;
                        custAtt.CustomAttributes1 = row.Properties["CustomAttribute1"].Value;
                        custAtt.CustomAttributes2 = row.Properties["CustomAttribute2"].Value;
                        custAtt.CustomAttributes3 = row.Properties["CustomAttribute3"].Value;
                        custAtt.CustomAttributes4 = row.Properties["CustomAttribute4"].Value;
                        custAtt.CustomAttributes5 = row.Properties["CustomAttribute5"].Value;
                        custAtt.CustomAttributes6 = row.Properties["CustomAttribute6"].Value;
                        custAtt.CustomAttributes7 = row.Properties["CustomAttribute7"].Value;
                        custAtt.CustomAttributes8 = row.Properties["CustomAttribute8"].Value;
                        custAtt.CustomAttributes9 = row.Properties["CustomAttribute9"].Value;
                        custAtt.CustomAttributes10 = row.Properties["CustomAttribute10"].Value;
                        custAtt.CustomAttributes11 = row.Properties["CustomAttribute11"].Value;
                        custAtt.CustomAttributes12 = row.Properties["CustomAttribute12"].Value;
                        custAtt.CustomAttributes13 = row.Properties["CustomAttribute13"].Value;
                        custAtt.CustomAttributes14 = row.Properties["CustomAttribute14"].Value;
                        custAtt.CustomAttributes15 = row.Properties["CustomAttribute15"].Value;

                        // Appends to the shared list without clearing it first.
                        customAttColl.Add(custAtt);
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure part way through keeps the mailboxes already added.
                ActiveErrorLogWriter.WriteToLog(FormName, "GetCustomProperties", ex.Message);
            }

            return customAttColl;
        }

        /// <summary>
        /// Function to get available group names
        /// </summary>
        public List<string> GetAvailableGroups()
        {
            try
            {
                // Groups are requested only while GroupNames is empty; otherwise the names held in
                // orgInfoCOll from the earlier call are returned with no request.
                if (GroupNames.Count == 0)
                {
                    orgInfoCOll = GetGroupNames();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(FormName, "GetAvailableLicenses", ex.Message);
            }

            return orgInfoCOll;
        }

        private List<string> GetGroupNames()
        {
            // Declared outside the try, so names gathered from earlier pages are still returned if
            // a later page fails.
            List<string> groupDisplayNames = new List<string>();
            try
            {
                // Refreshes orgInfoColl first; an exception there skips the groups request, and
                // the method returns an empty list.
                GetSubscribedLicenses();

                string requestURL = Valuestore.AzureResourceUrl + "/beta/groups";

                string access_Token = Common.GetAuthResult();

                HttpClient hc = new HttpClient();
                // One client carries the bearer token for every page of the loop.
                hc.DefaultRequestHeaders.Add("Authorization", "Bearer" + " " + access_Token);

                GraphProperties.RootObject RootObj = new GraphProperties.RootObject();

                List<GraphProperties.PropertyBag> propertyBags = new List<GraphProperties.PropertyBag>();

                do
                {
                    // After a page that carries a nextPage link, the next pass requests that link
                    // in place of the base groups address.
                    if (string.IsNullOrEmpty(RootObj.nextPage) == false)
                        requestURL = RootObj.nextPage;

                    HttpResponseMessage hrm = hc.GetAsync(requestURL, HttpCompletionOption.ResponseContentRead).Result;
                    string jsonresult = hrm.Content.ReadAsStringAsync().Result;
                    // HTML entities are decoded before the body is deserialized.
                    jsonresult = HttpUtility.HtmlDecode(jsonresult);

                    try
                    {
                        // A failed status is only logged; the body is still deserialized below.
                        if (!hrm.IsSuccessStatusCode)
                        {
                            ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", hrm.ReasonPhrase);
                            ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", jsonresult);
                        }
                    }
                    catch
                    {

                    }

                    // The body is deserialized as it is, the same as the other Graph reads.
                    RootObj = Newtonsoft.Json.JsonConvert.DeserializeObject<GraphProperties.RootObject>(jsonresult);

                    // If a page has no value list the exception reaches the outer catch, which
                    // ends paging and keeps the names already added.
                    foreach (GraphProperties.PropertyBag ob in RootObj.value)
                    {
                        try
                        {
                            propertyBags.Add(ob);

                            // Only the display name goes into the result; propertyBags is filled
                            // alongside.
                            groupDisplayNames.Add(ob.displayName);
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", ex.Message);
                        }
                    }

                } while (string.IsNullOrEmpty(RootObj.nextPage) == false);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("frmlicenses", "getgroups", ex.Message);
            }

            return groupDisplayNames;
        }


        /// <summary>
        /// Function to get all available users
        /// </summary>
        /// <returns></returns>
        public List<UsersInformation> GetAvailableUsers()
        {
            // Returned when the fetch is skipped or fails; on success it becomes the shared
            // userInfoColl instance.
            List<UsersInformation> usersCollection = new List<UsersInformation>();

            try
            {
                if (userInfoColl.Count == 0)
                {
                    NetworkCredential loginfo = null;

                    if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                    {
                        loginfo = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);

                        System.Security.SecureString sPassword = new System.Security.SecureString();
                        string strPassword = loginfo.Password;

                        for (int i = 0; i < strPassword.Length; i++)
                        {
                            char passwordChar = strPassword[i];
                            sPassword.AppendChar(passwordChar);
                        }
                    }

                    // The stored profile is read first, and an exception there skips this call;
                    // the fetch itself authenticates through Common.GetAuthResult.
                    usersCollection = GetLicenseInfoUsers();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(FormName, "GetAvailableLicenses", ex.Message);
            }

            return usersCollection;
        }

        /// <summary>
        /// Returns true only when the default proxy has an address with a non-empty URI.
        /// </summary>
        private bool CheckForProxy()
        {
            bool proxy = false;
            
            try
            {
                if(WebProxy.GetDefaultProxy().Address.AbsoluteUri!=string.Empty)
                {
                    proxy = true;
                }
            }
            catch(Exception ex)
            {
                // An exception, for example when the default proxy has no address, counts as no
                // proxy.
                proxy = false;
            }
            return proxy;
        }

        /// <summary>
        /// Function to close the form once fetching is completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the UI thread after DoWork returns, so closing the form here is allowed.
            this.Close();
        }

        /// <summary>
        /// Function to get the subscribed licenses of the organization
        /// </summary>
        private void GetSubscribedLicenses()
        {
            dynamic json = null;

            // Lists the tenant's subscribed SKUs, each with its service plans.
            string requestURL = string.Format(Valuestore.AzureResourceUrl + "/v1.0/subscribedskus");

            string access_Token = Common.GetAuthResult();

            HttpWebRequest request = WebRequest.Create(requestURL) as HttpWebRequest;
            request.Headers.Add("Authorization", "Bearer" + " " + access_Token);

            // HttpWebRequest.GetResponse throws on an error status, so a failed request ends this
            // method and, through the caller, the group fetch.
            json = JObject.Parse(new StreamReader(request.GetResponse().GetResponseStream()).ReadToEnd().ToString());

            // Flattens the nested JSON into one row per SKU and service plan pair; for example,
            // two SKUs with three and four plans give seven rows.
            foreach (dynamic res in json["value"])
            {
                // A SKU without servicePlans fails alone and is logged; the remaining SKUs still
                // run.
                try
                {
                    foreach (dynamic data in res["servicePlans"])
                    {
                        try
                        {
                            FetchLicense.OrganizationInformation orgInfo = new FetchLicense.OrganizationInformation();

                            orgInfo.appliesTo = res.appliesTo;
                            orgInfo.capabilityStatus = res.capabilityStatus;
                            orgInfo.consumedUnits = res.consumedUnits;
                            orgInfo.id = res.id;
                            orgInfo.PrepaidUnitsEnabled = res.prepaidUnits.enabled;
                            orgInfo.PrepaidUnitsSuspended = res.prepaidUnits.suspended;
                            orgInfo.PrepaidUnitsWarning = res.prepaidUnits.warning;
                            orgInfo.provisioningStatus = data.provisioningStatus;
                            // The plan's appliesTo replaces the SKU-level value set above.
                            orgInfo.appliesTo = data.appliesTo;
                            orgInfo.servicePlanId = data.servicePlanId;
                            orgInfo.servicePlanName = data.servicePlanName;
                            orgInfo.skuId = res.skuId;
                            orgInfo.skuPartNumber = res.skuPartNumber;

                            orgInfoColl.Add(orgInfo);
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", ex.Message);
                }
            }
        }

        public List<UsersInformation> GetLicenseInfoUsers()
        {
            

            try
            {
                // Clears the shared list in place, so callers holding this instance see it
                // refilled.
                userInfoColl.Clear();
                try
                {
                    // Acquire the access token. 
                    string access_token = Common.GetAuthResult();

                    // Prepare an HTTP request to the Microsoft Graph API. 
                    HttpClient http = new HttpClient();

                    // Add a bearer token to the Authorization header. 
                    http.DefaultRequestHeaders.Add("Authorization", "Bearer" + " " + access_token);

                    // Same SKU endpoint as GetSubscribedLicenses, but the rows go into a local
                    // list used only to match user plans below.
                    string requestURL = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";


                    HttpResponseMessage hrm = http.GetAsync(requestURL, HttpCompletionOption.ResponseContentRead).Result;
                    string jsonresult = hrm.Content.ReadAsStringAsync().Result;
                    jsonresult = HttpUtility.HtmlDecode(jsonresult);

                    try
                    {
                        if (!hrm.IsSuccessStatusCode)
                        {
                            ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", hrm.ReasonPhrase);
                            ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", jsonresult);
                        }
                    }
                    catch
                    {

                    }
                    // HTML entities are decoded before parsing; backslashes are kept, so JSON
                    // escapes are decoded by the parser.
                    dynamic json = JObject.Parse(jsonresult);

                    List<GraphProperties.LicensePropertyBag> license = new List<GraphProperties.LicensePropertyBag>();

                    // One license row per SKU and service plan pair; a SKU that fails is logged
                    // and skipped.
                    foreach (dynamic res in json["value"])
                    {
                        try
                        {
                            foreach (dynamic data in res["servicePlans"])
                            {
                                try
                                {

                                    GraphProperties.LicensePropertyBag obj = new GraphProperties.LicensePropertyBag();

                                    obj.appliesTo = res.appliesTo;
                                    obj.capabilityStatus = res.capabilityStatus;
                                    obj.consumedUnits = res.consumedUnits;
                                    obj.id = res.id;
                                    obj.PrepaidUnitsEnabled = res.prepaidUnits.enabled;
                                    obj.PrepaidUnitsSuspended = res.prepaidUnits.suspended;
                                    obj.PrepaidUnitsWarning = res.prepaidUnits.warning;
                                    obj.provisioningStatus = data.provisioningStatus;
                                    // The plan's appliesTo goes to serviceappliesTo, so the
                                    // SKU-level appliesTo set above is kept for TargetClass.
                                    obj.serviceappliesTo = data.appliesTo;
                                    obj.servicePlanId = data.servicePlanId;
                                    obj.servicePlanName = data.servicePlanName;
                                    obj.skuId = res.skuId;
                                    obj.skuPartNumber = res.skuPartNumber;

                                    license.Add(obj);
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers - foreach", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", ex.Message);
                        }

                    }

                    // Every page of users is gathered before any UsersInformation is built.
                    string usersURL = Valuestore.AzureResourceUrl + "/beta/users";

                    GraphProperties.RootObject RootObj = new GraphProperties.RootObject();

                    List<GraphProperties.PropertyBag> propertyBags = new List<GraphProperties.PropertyBag>();

                    do
                    {
                        // After a page that carries a nextPage link, the next pass requests that
                        // link in place of the base users address.
                        if (string.IsNullOrEmpty(RootObj.nextPage) == false)
                            usersURL = RootObj.nextPage;

                        HttpResponseMessage hrm1 = http.GetAsync(usersURL, HttpCompletionOption.ResponseContentRead).Result;
                        // Unlike the SKU body, the users pages are deserialized without HTML
                        // decoding.
                        string jsonresult1 = hrm1.Content.ReadAsStringAsync().Result;

                        try
                        {
                            // A failed status is only logged; the body is still deserialized
                            // below.
                            if (!hrm1.IsSuccessStatusCode)
                            {
                                ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", hrm1.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", jsonresult1);
                            }
                        }
                        catch
                        {

                        }

                        RootObj = Newtonsoft.Json.JsonConvert.DeserializeObject<GraphProperties.RootObject>(jsonresult1);

                        foreach (GraphProperties.PropertyBag ob in RootObj.value)
                        {
                            try
                            {
                                propertyBags.Add(ob);
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", ex.Message);
                            }
                        }

                    } while (string.IsNullOrEmpty(RootObj.nextPage) == false);

                    foreach (GraphProperties.PropertyBag ob in propertyBags)
                    {
                        // Each user has its own try, so a user whose data fails to map is logged
                        // and left out while the rest continue.
                        try
                        {
                            UsersInformation usersInfo = new UsersInformation();

                            usersInfo.ServiceInformation = new List<ServiceDetails>();

                            usersInfo.City = ob.city;
                            usersInfo.Country = ob.country;
                            usersInfo.Department = ob.department;
                            usersInfo.DisplayName = ob.displayName;
                            usersInfo.EmailAddress = ob.userPrincipalName;
                            usersInfo.FirstName = ob.givenName;
                            usersInfo.LastName = ob.surname;

                            // Licensed is the text "Yes" or "No", based only on whether any
                            // license is assigned; a null list throws and drops the user.
                            if (ob.assignedLicenses.Count > 0)
                                usersInfo.Licensed = "Yes";
                            else
                                usersInfo.Licensed = "No";

                            usersInfo.MobilePhone = ob.mobilePhone;
                            usersInfo.ObjectId = ob.id;
                            usersInfo.Office = ob.officeLocation;
                            usersInfo.PostalCode = ob.postalCode;
                            usersInfo.State = ob.state;
                            usersInfo.StreetAddress = ob.streetAddress;
                            usersInfo.UsageLocation = ob.usageLocation;

                            // Service rows are built only for users with assigned plans; the rest
                            // get the single blank row below.
                            if (ob.assignedPlans.Count > 0)
                            {
                                // SKU ids of the user's assigned licenses; a plan row is kept only
                                // if its SKU is in this list.
                                List<string> parentLicenseId = new List<string>();

                                try
                                {
                                    foreach (dynamic res in ob.assignedLicenses)
                                    {
                                        // Each entry is reparsed from its string form so skuId can
                                        // be read as a JObject value.
                                        dynamic servicePlans = JObject.Parse(res.ToString());
                                        parentLicenseId.Add(servicePlans.skuId.Value);
                                    }
                                }
                                catch(Exception ex)
                                {
                                    // A failure here keeps the SKU ids gathered so far and still
                                    // processes the plans.
                                    ActiveErrorLogWriter.WriteToLog(ClassName, "getlicenseinfouser - getparentlicense", ex.Message);
                                }

                                foreach (dynamic res in ob.assignedPlans)
                                {
                                    try
                                    {
                                        string planId ;

                                        dynamic servicePlans = JObject.Parse(res.ToString());

                                        // The plan id is the key matched against the SKU rows from
                                        // the first request.
                                        planId = servicePlans.servicePlanId;

                                        string ServiceStatus = servicePlans.capabilityStatus;

                                        // Maps the Graph status onto the labels used in the
                                        // service rows: "Enabled" becomes "Success", "Deleted"
                                        // becomes "Disabled", and any other value, such as
                                        // "Suspended", becomes "PendingActivation".
                                        if (ServiceStatus == "Enabled")
                                        {
                                            ServiceStatus = "Success";
                                        }
                                        else if (ServiceStatus == "Deleted")
                                        {
                                            ServiceStatus = "Disabled";
                                        }
                                        else
                                        {
                                            ServiceStatus = "PendingActivation";
                                        }

                                        // Finds every SKU row that holds this plan; one plan id
                                        // can appear under several SKUs.
                                        foreach (GraphProperties.LicensePropertyBag row in license.Cast<GraphProperties.LicensePropertyBag>().Where(n => n.servicePlanId == planId).ToList())
                                        {
                                            try
                                            {
                                                // Keeps only rows from SKUs the user holds; for
                                                // example, a plan found under SKUs A and B gives one
                                                // row when the user holds only A.
                                                if (parentLicenseId.Contains(row.skuId))
                                                {
                                                    ServiceDetails serviceRow = new ServiceDetails();

                                                    serviceRow.ServiceName = row.servicePlanName;
                                                    serviceRow.ServiceStatus = ServiceStatus;
                                                    // TargetClass takes the SKU-level appliesTo and
                                                    // AccountSKUId takes the SKU part number.
                                                    serviceRow.TargetClass = row.appliesTo;
                                                    serviceRow.AccountSKUId = row.skuPartNumber;
                                                    usersInfo.ServiceInformation.Add(serviceRow);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                ActiveErrorLogWriter.WriteToLog(ClassName, "getlicenseinfousers - 1", ex.Message);
                                            }

                                        }
                                    }
                                   catch(Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ClassName, "getlicenseinfousers - 2", ex.Message);
                                    }
                                  
                                }
                            }
                            else
                            {
                                // A user with no assigned plans gets exactly one service row whose
                                // fields are all empty strings.
                                ServiceDetails serviceRow = new ServiceDetails();

                                serviceRow.ServiceName = "";
                                serviceRow.ServiceStatus = "";
                                serviceRow.TargetClass = "";
                                serviceRow.AccountSKUId = "";
                                usersInfo.ServiceInformation.Add(serviceRow);
                            }

                            // Only users mapped without an exception are added to the shared list.
                            userInfoColl.Add(usersInfo);

                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ClassName, "getlicenseinfousers - 3", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ClassName, "GetLicenseInfoUsers", ex.Message);
            }

            // Returns the shared instance, holding whatever users were added before any failure.
            return userInfoColl;

        }

        #region Control Events

        /// <summary>
        /// Handler to start fetching the user information
        /// when the form is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void form_Load(object sender, EventArgs e)
        {
            try
            {
                // Starts DoWork on a worker thread once the dialog is shown; RunWorkerCompleted
                // then closes the dialog.
                backgroundWorker.RunWorkerAsync();

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(FormName, "bgWorker_DoWork", ex.Message);
            }
        }

        /// <summary>
        /// Handler to flag the cancellation requested by the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only raises the static flag; the click by itself does not stop the worker or close
            // the form.
            ExitFlag = true;
        }

        #endregion
    }

    /// <summary>
    /// One Graph user as shown to the rest of the program; dynamic members hold the raw values read
    /// from Graph, and Licensed holds "Yes" or "No".
    /// </summary>
    public class UsersInformation
    {
        public dynamic DisplayName { get; set; }
        public dynamic ObjectId { get; set; }
        public dynamic FirstName { get; set; }
        public dynamic LastName { get; set; }
        public dynamic EmailAddress { get; set; }
        public dynamic MobilePhone { get; set; }
        public dynamic Fax { get; set; }
        public dynamic Office { get; set; }
        public dynamic Department { get; set; }
        public dynamic StreetAddress { get; set; }
        public dynamic PostalCode { get; set; }
        public dynamic City { get; set; }
        public dynamic State { get; set; }
        public dynamic Country { get; set; }
        public dynamic Title { get; set; }
        public dynamic BlackberryUser { get; set; }
        public dynamic AccountSKUId { get; set; }
        public dynamic Licensed { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastPasswordChange { get; set; }
        /// <summary>
        /// Service rows built from the user's assigned plans, or a single blank row when the user
        /// has none.
        /// </summary>
        public List<ServiceDetails> ServiceInformation { get; set; }
        public dynamic UsageLocation { get; set; }
    }

    /// <summary>
    /// One mailbox from Get-Mailbox, holding its alias, display name, UserPrincipalName and the
    /// fifteen custom attribute values.
    /// </summary>
    public class CustomAttributeInformation
    {
        public dynamic SmtpAddress { get; set; }
        public dynamic Alias { get; set; }
        public dynamic DisplayName { get; set; }
        public dynamic CustomAttributes1 { get; set; }
        public dynamic CustomAttributes2 { get; set; }
        public dynamic CustomAttributes3 { get; set; }
        public dynamic CustomAttributes4 { get; set; }
        public dynamic CustomAttributes5 { get; set; }
        public dynamic CustomAttributes6 { get; set; }
        public dynamic CustomAttributes7 { get; set; }
        public dynamic CustomAttributes8 { get; set; }
        public dynamic CustomAttributes9 { get; set; }
        public dynamic CustomAttributes10 { get; set; }
        public dynamic CustomAttributes11 { get; set; }
        public dynamic CustomAttributes12 { get; set; }
        public dynamic CustomAttributes13 { get; set; }
        public dynamic CustomAttributes14 { get; set; }
        public dynamic CustomAttributes15 { get; set; }

        /// <summary>The values of the fifteen slots, each once, with the slot that holds it (the licence rules of 005 look a value up).</summary>
        public Dictionary<string, string> customAttributeColl
        {
            get
            {
                // Built anew on each read, so changes to the slots show up on the next get.
                Dictionary<string, string> values = new Dictionary<string, string>();
                object[] slots = { CustomAttributes1, CustomAttributes2, CustomAttributes3, CustomAttributes4, CustomAttributes5, CustomAttributes6, CustomAttributes7, CustomAttributes8,
                    CustomAttributes9, CustomAttributes10, CustomAttributes11, CustomAttributes12, CustomAttributes13, CustomAttributes14, CustomAttributes15 };
                // Keys are the slot values as text and values are slot names; null slots are
                // skipped and the lowest slot wins on a repeat, so "Sales" in slots 3 and 7 gives
                // one entry mapped to "CustomAttribute3".
                for (int i = 0; i < slots.Length; i++)
                    if (slots[i] != null && !values.ContainsKey(slots[i].ToString()))
                        values.Add(slots[i].ToString(), "CustomAttribute" + (i + 1));
                return values;
            }
        }
    }

    /// <summary>
    /// One service of a user; GetLicenseInfoUsers fills ServiceName, ServiceStatus, TargetClass and
    /// AccountSKUId.
    /// </summary>
    public class ServiceDetails
    {
        public string ServiceName { get; set; }
        public string ServiceType { get; set; }
        public string ServiceStatus { get; set; }
        public string TargetClass { get; set; }
        public string AccountSKUId { get; set; }

        public string servicePlanId { get; set; }

        public string servicePlanName { get; set; }

        public string provisioningStatus { get; set; }

        public string appliesServiceTo { get; set; }
    }
}
