/*
 * Builds a licence report for the tenant from Microsoft Graph: one row per service plan of each
 * subscribed SKU, with the number of users who hold it. It fetches the subscribed SKUs and
 * flattens each SKU's service plans into one LicensePropertyBag each, then pages through all
 * users. Each user's assigned plans are matched against those bags to fill a per-user working
 * table, and the per-user rows are then counted per plan into the shared reportTable field. In the
 * finally block that table is written to SQL Server, Access or SQLite according to DBType, then
 * cleared and set to null.
 */
using Microsoft.Graph;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security;
using System.Globalization;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using MailSuite.Support.GraphProperties;
using Pelvera.Office.Application.Logging;
using Microsoft.Exchange.WebServices.Data;
using System.Management.Automation.Runspaces;
using MailSuite.Support;

namespace NormeBex
{
    public partial class Sample {
        /// <summary>
        /// Errors at each level are logged and the item skipped, so one bad SKU, plan or user does
        /// not stop the report; any failure that escapes still reaches the finally block, which
        /// writes whatever reportTable holds at that point.
        /// </summary>
        public void GetLicensebyCount(string UserName, string Password,string TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, Int16 DBType, string Timestamp, Dictionary<Int16, string[]> dicProxy) {
            try
            {
                DataRow dr;
                reportTable = new DataTable();
                DataTable dtusers = new DataTable();
                // reportTable receives the final counts and dtusers the per-user rows; the column
                // names assigned below must exist in the column sets these calls add.
                AddReportColumns(reportTable, 23);
                AddReportColumns(dtusers, 22);
                object CurrentDate = null;
                try
                {
                    // get currentdate
                    System.DateTime dt = DateTime.Now;
                    // The time is formatted with the invariant culture before conversion; if
                    // conversion throws, CurrentDate stays null and every row stores null in its
                    // CurrentDate column.
                    CurrentDate = ConvertValueToDbType(dt.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                // get auth token
                string authtoken = Common.GetAuthResult();
                // One client carrying the bearer token serves both the SKU request and every user
                // page request below.
                HttpClient hc = new HttpClient();
                hc.DefaultRequestHeaders.Add("Authorization", "Bearer " + authtoken);
                string apirequest = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                // send request to get subscribed sku
                HttpResponseMessage response = hc.GetAsync(apirequest, HttpCompletionOption.ResponseContentRead).Result;
                // Only the SKU response is HTML-decoded; the user pages at the later request are
                // read as returned.
                string json = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                try {
                    // A failed status is only logged; parsing still goes ahead on the error body,
                    // and if that fails the outer catch ends the data gathering.
                    if (!response.IsSuccessStatusCode)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getlicensebycount", response.ReasonPhrase);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getlicensebycount", json);
                    }
                } catch { }
                // The text is parsed as returned, so escaped quotes inside string values are
                // kept.
                dynamic reqcontent = JObject.Parse(json);
                // Holds one bag per pair of SKU and service plan, so a plan included in two SKUs
                // yields two bags with different skuId values.
                List<LicensePropertyBag> lstsvc = new List<LicensePropertyBag>();
                //convert the licencesku servicelan to object
                foreach (var licensesku in reqcontent["value"])
                {
                    try
                    {
                        foreach (var svc in licensesku["servicePlans"])
                        {
                            try
                            {
                                // SKU-level fields are copied into each plan's bag so later
                                // matching needs no lookup back to the SKU.
                                LicensePropertyBag bag = new LicensePropertyBag();
                                bag.appliesTo = licensesku.appliesTo;
                                bag.capabilityStatus = licensesku.capabilityStatus;
                                bag.consumedUnits = licensesku.consumedUnits;
                                bag.id = licensesku.id;
                                bag.PrepaidUnitsEnabled = licensesku.prepaidUnits.enabled;
                                bag.PrepaidUnitsSuspended = licensesku.prepaidUnits.suspended;
                                bag.PrepaidUnitsWarning = licensesku.prepaidUnits.warning;
                                bag.provisioningStatus = svc.provisioningStatus;
                                bag.serviceappliesTo = svc.appliesTo;
                                bag.servicePlanId = svc.servicePlanId;
                                bag.servicePlanName = svc.servicePlanName;
                                bag.skuId = licensesku.skuId;
                                bag.skuPartNumber = licensesku.skuPartNumber;
                                lstsvc.Add(bag);
                            }
                            catch (Exception innerex)
                            {
                                // A plan that cannot be read is logged and skipped, while the
                                // SKU's other plans are still added.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getlicensebycount - foreach", innerex.Message);
                            }
                        }
                    }
                    catch (Exception ex) {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getlicensebycount", ex.Message);
                    }                   
                }
                // get users in azure ad
                string requestUrl = Valuestore.AzureResourceUrl + "/beta/users";
                RootObject RO = new RootObject();
                List<PropertyBag> userlist = new List<PropertyBag>();
                // RO starts with an empty nextPage, so the first pass requests the base users URL;
                // later passes follow the next-page link until a page returns none.
                do
                {
                    if (!string.IsNullOrEmpty(RO.nextPage))
                    {
                        requestUrl = RO.nextPage;
                    }
                    HttpResponseMessage response2 = hc.GetAsync(requestUrl, HttpCompletionOption.ResponseContentRead).Result;
                    string json2 = response2.Content.ReadAsStringAsync().Result;
                    try
                    {
                        if (!response2.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getlicensebycount", response2.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getlicensebycount", json2);
                        }
                    }
                    catch { }
                    // Every page's users are appended to userlist before any user is processed, so
                    // all pages are held in memory at once.
                    RO = JsonConvert.DeserializeObject<RootObject>(json2);
                    foreach (PropertyBag user in RO.value)
                    {
                        try
                        {
                            userlist.Add(user);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getlicensebycount", ex.Message);
                        }
                    }
                } while (!string.IsNullOrEmpty(RO.nextPage));
                //check the user licesed or not
                foreach (var user in userlist)
                {
                    try
                    {
                        // Users with no assigned plans go to the else branch and get a single
                        // unlicensed row with blank SKU fields.
                        if (((List<object>)user.assignedPlans).Count > 0)
                        {
                            List<string> skulist = new List<string>();
                            try
                            {
                                // Collects the skuId of every licence the user holds; if one entry
                                // fails to parse, the remaining entries are not read and the plans
                                // are matched against the partial list.
                                foreach (object lic in (List<object>)user.assignedLicenses)
                                {
                                    dynamic reqcontent2 = JObject.Parse(lic.ToString());
                                    skulist.Add(reqcontent2.skuId.Value);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicensecount - getparentlicense", ex.Message);
                            }
                            foreach (object len in (List<object>)user.assignedPlans)
                            {
                                try
                                {
                                    dynamic reqcontent2 = JObject.Parse(len.ToString());
                                    string planid = reqcontent2.servicePlanId;
                                    // Finds every bag with this plan's id; the skuList check then
                                    // keeps only bags from SKUs the user actually holds. Example:
                                    // plan P belongs to SKUs A and B, the user holds only A, so
                                    // one row is added, for A.
                                    foreach (LicensePropertyBag svc in lstsvc.Cast<LicensePropertyBag>().Where(a => a.servicePlanId == planid).ToList())
                                    {
                                        try
                                        {
                                            if (skulist.Contains(svc.skuId))
                                            {
                                                dr = dtusers.NewRow();
                                                dr["Display name"] = user.displayName;
                                                dr["First name"] = user.givenName;
                                                dr["Last name"] = user.surname;
                                                dr["E-mail address"] = user.userPrincipalName;
                                                dr["Mobile phone"] = user.mobilePhone;
                                                dr["Department"] = user.department;
                                                // Licensed is Yes when the user has at least one
                                                // assigned licence, otherwise No.
                                                if (((List<object>)user.assignedLicenses).Count > 0)
                                                {
                                                    dr["Licensed"] = "Yes";
                                                }
                                                else
                                                {
                                                    dr["Licensed"] = "No";
                                                }
                                                dr["Usage location"] = user.usageLocation;
                                                dr["Sku Part Number"] = svc.skuPartNumber;
                                                dr["Sku id"] = svc.skuId;
                                                dr["Service Plan Name"] = svc.servicePlanName;
                                                dr["Provisioning Status"] = svc.provisioningStatus;
                                                // Timestamp comes from the caller, while
                                                // SessionIndex comes from the shared field.
                                                dr["Timestamp"] = Timestamp;
                                                dr["SessionIndex"] = sessionIndex;
                                                dr["CurrentDate"] = CurrentDate;
                                                dtusers.Rows.Add(dr);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicensebycount - 1", ex.Message);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicensebycount - 2", ex.Message);
                                }
                            }
                        }
                        else
                        {
                            // Blank strings rather than nulls keep these columns castable to
                            // string in the later count query, and they match no real plan.
                            dr = dtusers.NewRow();
                            dr["Display name"] = user.displayName;
                            dr["First name"] = user.givenName;
                            dr["Last name"] = user.surname;
                            dr["E-mail address"] = user.userPrincipalName;
                            dr["Mobile phone"] = user.mobilePhone;
                            dr["Department"] = user.department;
                            dr["Licensed"] = "No";
                            dr["Usage location"] = user.usageLocation;
                            dr["Sku Part Number"] = "";
                            dr["Sku id"] = "";
                            dr["Service Plan Name"] = "";
                            dr["Provisioning Status"] = "";
                            dr["Timestamp"] = Timestamp;
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = CurrentDate;
                            dtusers.Rows.Add(dr);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicensebycount - 3", ex.Message);
                    }
                }
                // If no bags were built, reportTable stays empty and the SQL Server write below is
                // skipped.
                if (lstsvc.Count > 0)
                {
                    foreach (LicensePropertyBag SvcSts in lstsvc)
                    {
                        // Rows are matched by service plan name and SKU id, not plan id. Example:
                        // three users holding plan X under SKU S give three per-user rows, so the
                        // report row for X under S gets a count of 3.
                        var assignedRows = dtusers.Rows.Cast<DataRow>().Where(a => (string)a["Service Plan Name"] == SvcSts.servicePlanName && (string)a["Sku id"] == SvcSts.skuId).ToList();
                        if (assignedRows.ToList().Count > 0)
                        {
                            dr = reportTable.NewRow();
                            dr["Sku Part Number"] = SvcSts.skuPartNumber;
                            dr["Service name"] = SvcSts.servicePlanName;
                            dr["Service status"] = SvcSts.provisioningStatus;
                            dr["Assigned License Count"] = assignedRows.ToList().Count;
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = CurrentDate;
                            reportTable.Rows.Add(dr);
                        }
                        else
                        {
                            // A plan with no matching users still gets a report row, with a count
                            // of zero.
                            dr = reportTable.NewRow();
                            dr["Sku Part Number"] = SvcSts.skuPartNumber;
                            dr["Service name"] = SvcSts.servicePlanName;
                            dr["Service status"] = SvcSts.provisioningStatus;
                            dr["Assigned License Count"] = 0;
                            dr["SessionIndex"] = sessionIndex;
                            dr["CurrentDate"] = CurrentDate;
                            reportTable.Rows.Add(dr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is logged; the database write in the finally block still
                // runs.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getlicensebycount", ex.Message);
            }

            finally
            {
                try
                {
                    // DBType is compared with the library enum cast to short; any value other than
                    // SQL Server or Access falls through to SQLite.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        // If reportTable was never assigned, this throws and the catch below logs
                        // it.
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // The Access and SQLite writers receive only the connection and table
                        // name, and unlike the SQL Server branch they are called even when
                        // reportTable has no rows.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        // Insert into Sqlite
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex) {
                    // A failed database write is logged with a prefix that separates it from
                    // data-gathering errors.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Getlicensebycount", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Clearing and nulling the shared field releases the rows after each run; the
                    // next call creates a new table, and an exception here is ignored.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception) { }
            }
        }
    }
}
