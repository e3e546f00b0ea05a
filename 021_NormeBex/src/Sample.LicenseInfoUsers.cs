/*
 * Builds a per-user license report from the service at Valuestore.AzureResourceUrl. Subscribed
 * SKUs are flattened into one entry per SKU and service plan, all user pages are fetched, and each
 * user's assigned plans are joined to those entries, giving a row only for plans under a SKU the
 * user holds. Users with no assigned plans get one row with empty license columns. Rows collect in
 * the shared reportTable field, which is replaced at the start and nulled at the end, so
 * overlapping calls on one instance would share it. Caught exceptions are logged and not rethrown,
 * so partial results still reach the store.
 */
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Data.SqlClient;
using System.Management.Automation.Runspaces;
using Pelvera.Office.Application.Logging;
using System.Data.SQLite;
using System.Globalization;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Collects every directory user with their subscribed SKUs and service plans into
        /// reportTable, then always writes that table to the store chosen by DBType in the finally
        /// block, even after a failure partway through.
        /// </summary>
        public void GetLicenseInfoUsers(string UserName, string Password, string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, Int16 DBType, string Timestamp, Dictionary<Int16, string[]> dicProxy)
        {
            try
            {

                // reportTable is an instance field, not a local, and the finally block reads it,
                // so it is assigned before any step that can fail.
                reportTable = new DataTable();
                AddReportColumns(reportTable, 22);
                // Stays null when the conversion below throws, and that null is then stored in the
                // CurrentDate column of every row. One value is computed per run, so all rows
                // carry the same date.
                object currentdate = null;
                try
                {
                    // Formats the local time with the invariant culture, so the month/day order
                    // does not depend on the machine's regional settings. The text is then passed
                    // to ConvertValueToDbType with the target type System.DateTime.
                    currentdate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                DataRow drlicenseinfousers;
                try
                {
                    // One token is fetched per run and reused for the SKU request and for every
                    // user page, including pages reached through nextPage links.
                    string AccessToken = MailSuite.Support.Common.GetAuthResult();
                    // The header is set on the client's defaults, so every request through this
                    // one client carries it.
                    var httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + AccessToken);
                    string requestUrl = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    // Blocks on .Result, so the request runs synchronously on the calling thread.
                    // A network failure here ends collection through the handler at the end of
                    // this try, before any row exists, and the finally block then runs with an
                    // empty table.
                    HttpResponseMessage response = httpClient.GetAsync(requestUrl, HttpCompletionOption.ResponseContentRead).Result;
                    string documentText = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                    try
                    {
                        // A failed status is only logged. The body is still parsed below.
                        if (!response.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", response.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", documentText);
                        }
                    }
                    catch { }
                    // The text is parsed as returned, so escaped quotes inside values are kept. A
                    // failed status is only logged above, and an error body without "value" throws
                    // here, which skips all remaining collection.
                    dynamic tempObj = JObject.Parse(documentText);
                    // Each entry copies the SKU-level fields next to one service plan. For
                    // example, a SKU with three plans and another with two give five entries, and
                    // a plan included in both SKUs appears twice, once per skuId.
                    List<LicensePropertyBag> Liclist = new List<LicensePropertyBag>();
                    foreach (var value in tempObj["value"])
                    {
                        // A SKU without a servicePlans array makes the inner loop throw. That SKU
                        // is then logged and skipped, and the next SKU is still read.
                        try
                        {
                            foreach (var servicePlans in value["servicePlans"])
                            {
                                // A single plan entry is dropped when any lookup fails, for
                                // example when prepaidUnits is absent and indexing into it throws.
                                // The other plans of the same SKU are still added.
                                try
                                {
                                    LicensePropertyBag lic = new LicensePropertyBag();
                                    lic.appliesTo = (string)(value["appliesTo"]);
                                    lic.capabilityStatus = (string)(value["capabilityStatus"]);
                                    lic.consumedUnits = (string)(value["consumedUnits"]);
                                    lic.id = (string)(value["id"]);
                                    lic.PrepaidUnitsEnabled = (string)(value["prepaidUnits"]["enabled"]);
                                    lic.PrepaidUnitsSuspended = (string)(value["prepaidUnits"]["suspended"]);
                                    lic.PrepaidUnitsWarning = (string)(value["prepaidUnits"]["warning"]);
                                    lic.provisioningStatus = (string)(servicePlans["provisioningStatus"]);
                                    lic.serviceappliesTo = (string)(servicePlans["appliesTo"]);
                                    lic.servicePlanId = (string)(servicePlans["servicePlanId"]);
                                    lic.servicePlanName = (string)(servicePlans["servicePlanName"]);
                                    lic.skuId = (string)(value["skuId"]);
                                    lic.skuPartNumber = (string)(value["skuPartNumber"]);
                                    Liclist.Add(lic);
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
                    string requestUrlUsers = Valuestore.AzureResourceUrl + "/beta/users";
                    RootObject tempObjUsers = new RootObject();
                    List<PropertyBag> PropertyBags = new List<PropertyBag>();
                    // The first pass uses the base URL while nextPage is empty. Each later pass
                    // follows the previous page's nextPage, and the loop stops after the first
                    // page whose nextPage is null or empty. All users are held in memory before
                    // any row is built.
                    do
                    {
                        if (!string.IsNullOrEmpty(tempObjUsers.nextPage))
                        {
                            requestUrlUsers = tempObjUsers.nextPage;
                        }
                        HttpResponseMessage Result = httpClient.GetAsync(requestUrlUsers, HttpCompletionOption.ResponseContentRead).Result;
                        string Userslist = Result.Content.ReadAsStringAsync().Result;
                        try
                        {
                            if (!Result.IsSuccessStatusCode)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", Result.ReasonPhrase);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", Userslist);
                            }
                        }
                        catch { }
                        // This page is parsed as returned, like the SKU response. If a page fails
                        // to deserialize, the loop ends with the users gathered so far discarded,
                        // because the exception leaves the whole try block.
                        tempObjUsers = Newtonsoft.Json.JsonConvert.DeserializeObject<RootObject>(Userslist);
                        foreach (var values in tempObjUsers.value)
                        {
                            try
                            {
                                PropertyBags.Add(values);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                            }
                        }
                    } while (!string.IsNullOrEmpty(tempObjUsers.nextPage));

                    // Each user has its own try, so a failure logs "getlicenseinfousers - 3" and
                    // moves to the next user. Rows already added for the failing user stay in the
                    // table.
                    foreach (var value in PropertyBags)
                    {
                        try
                        {
                            // A null assignedPlans throws here, and the user gets no row at all.
                            // Only an empty list takes the unlicensed branch below.
                            if (value.assignedPlans.Count > 0)
                            {
                                // Holds the skuIds of the licenses assigned to this user. The
                                // check below uses it so that a plan counts only under a SKU the
                                // user holds.
                                List<string> assignedLicense = new List<string>();
                                // If a license entry fails to parse or lacks skuId, the list keeps
                                // the ids read before it, and matching continues with that partial
                                // list.
                                try
                                {
                                    foreach (var license in value.assignedLicenses)
                                    {
                                        dynamic licenseObj = JObject.Parse(license.ToString());
                                        assignedLicense.Add(licenseObj["skuId"].Value);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", ex.Message);
                                }
                                // The lookup repeats for every entry in assignedPlans, so a
                                // servicePlanId listed twice for a user yields its rows twice.
                                foreach (var availableSkus in value.assignedPlans)
                                {
                                    try
                                    {
                                        dynamic planObj = JObject.Parse(availableSkus.ToString());
                                        string planId = (string)planObj["servicePlanId"];

                                        // Matching uses exact, case-sensitive string equality on
                                        // servicePlanId. Example: the user holds SKU A, and plan P
                                        // is included in SKUs A and B. Liclist has two entries for
                                        // P, but only the one whose skuId is A passes the check
                                        // below, so one row is added. A user whose plans match no
                                        // held SKU gets no row, unlike a user with no plans.
                                        foreach (var item in Liclist.Cast<LicensePropertyBag>().Where(u => u.servicePlanId == planId).ToList())
                                        {
                                            try
                                            {
                                                if (assignedLicense.Contains(item.skuId))
                                                {
                                                    drlicenseinfousers = reportTable.NewRow();
                                                    drlicenseinfousers["Display name"] = value.displayName;
                                                    drlicenseinfousers["First name"] = value.givenName;
                                                    drlicenseinfousers["Last name"] = value.surname;
                                                    drlicenseinfousers["E-mail address"] = value.userPrincipalName;
                                                    drlicenseinfousers["Mobile phone"] = value.mobilePhone;
                                                    drlicenseinfousers["Department"] = value.department;
                                                    if (value.assignedLicenses.Count > 0)
                                                    {
                                                        drlicenseinfousers["Licensed"] = "Yes";
                                                    }
                                                    else
                                                    {
                                                        drlicenseinfousers["Licensed"] = "No";
                                                    }
                                                    drlicenseinfousers["Usage location"] = value.usageLocation;
                                                    drlicenseinfousers["Sku Part Number"] = item.skuPartNumber;
                                                    drlicenseinfousers["Sku id"] = item.skuId;
                                                    drlicenseinfousers["Service Plan Name"] = item.servicePlanName;
                                                    drlicenseinfousers["Provisioning Status"] = item.provisioningStatus;
                                                    // These three values come from the parameter, the
                                                    // sessionIndex field and the date computed at the
                                                    // start. They are written identically into every row
                                                    // of the run.
                                                    drlicenseinfousers["Timestamp"] = Timestamp;
                                                    drlicenseinfousers["SessionIndex"] = sessionIndex;
                                                    drlicenseinfousers["CurrentDate"] = currentdate;
                                                    reportTable.Rows.Add(drlicenseinfousers);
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
                                // A user with an empty assignedPlans list appears once, marked
                                // unlicensed with empty SKU and plan columns, whatever
                                // assignedLicenses holds.
                                drlicenseinfousers = reportTable.NewRow();
                                drlicenseinfousers["Display name"] = value.displayName;
                                drlicenseinfousers["First name"] = value.givenName;
                                drlicenseinfousers["Last name"] = value.surname;
                                drlicenseinfousers["E-mail address"] = value.userPrincipalName;
                                drlicenseinfousers["Mobile phone"] = value.mobilePhone;
                                drlicenseinfousers["Department"] = value.department;
                                drlicenseinfousers["Licensed"] = "No";
                                drlicenseinfousers["Usage location"] = value.usageLocation;
                                drlicenseinfousers["Sku Part Number"] = "";
                                drlicenseinfousers["Sku id"] = "";
                                drlicenseinfousers["Service Plan Name"] = "";
                                drlicenseinfousers["Provisioning Status"] = "";
                                drlicenseinfousers["Timestamp"] = Timestamp;
                                drlicenseinfousers["SessionIndex"] = sessionIndex;
                                drlicenseinfousers["CurrentDate"] = currentdate;
                                reportTable.Rows.Add(drlicenseinfousers);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Catches request and parse failures. Rows added before the failure stay in
                    // reportTable and are still written by the finally block.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
            }
            finally
            {
                try
                {
                    // SQL Server and Access are matched explicitly, and any other DBType value
                    // goes to SQLite.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        // Only the SQL Server path skips writing when the table is empty. The
                        // Access and SQLite writers run even with zero rows and receive only the
                        // connection and table name, not reportTable.
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    // A write failure is logged with the SqlCopy-Method prefix and does not stop
                    // the cleanup below.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // The table is cleared and released after each run so that a later call starts
                    // with a fresh reportTable.
                    reportTable.Rows.Clear();
                    reportTable = null;

                }
                catch (Exception) { }
            }
        }
    }
}
