/*
 * Builds a per-group license report from Microsoft Graph and saves it to whichever database the
 * caller selects. It reads the tenant's subscribed SKUs and flattens them into one entry per SKU
 * and service plan. It then pages through every group, asks for each group's assigned licenses and
 * adds one report row per enabled service plan, or a single placeholder row for a group with none.
 * The rows collect in the shared reportTable field. The finally block writes that table to SQL
 * Server, Access or SQLite and then releases it, even when an earlier step has thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Management.Automation.Runspaces;
using MailSuite.Support.GraphProperties;
using MailSuite.Support;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Data.SqlClient;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        ///    Getting License info by groups
        /// </summary>
        /// <param name="UserName">username</param>
        /// <param name="Password">password</param>
        /// <param name="TableName">SQL table name</param>
        /// <param name="runspace">powershell runspace</param>
        /// <param name="Connection">SQL connection</param>
        /// <param name="oledbconn">oledb connection</param>
        /// <param name="sqliteConn">sqlite connection</param>
        /// <param name="DBType">DB Type</param>
        /// <param name="Timestamp">Timestamp</param>
        public void GetLicenseCountbyGroups(string UserName, string Password, String TableName, Runspace runspace, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, Int16 DBType, string Timestamp, Dictionary<Int16, string[]> dicProxy)
        {
            // The outer try has a finally, so the rows gathered so far are written out on every
            // exit path, whether or not an exception was thrown.
            try
            {
                
                // reportTable is a field rather than a local, so the finally block can still reach
                // it; it is set to null there and rebuilt here on the next call.
                reportTable = new DataTable();
                AddReportColumns(reportTable, 47);
                object CurentDate = null;
                List<string> LicenseName = new List<string>();
                // GetOrginalLicenseName fills the list in place; the list was just created, so
                // only the empty case can happen, and that case is only logged, after which every
                // row falls back to the raw skuPartNumber.
                GetOrginalLicenseName(LicenseName);
                if (LicenseName == null || LicenseName.Count == 0)
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", "LicenseName variable value empty or null");
                try
                {
                    // The timestamp is formatted with the invariant culture so the text does not
                    // depend on the machine locale; if the conversion throws, CurentDate stays
                    // null and every row stores null in CurrentDate.
                    CurentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                DataRow Row;
                try
                {
                     
                    // The token from Common.GetAuthResult is used as a bearer token for all Graph
                    // requests below, including every group page and every per-group call.
                    var accessToken = Common.GetAuthResult();
               
                    // A single HttpClient with the Authorization header already set is reused for
                    // the SKU request, the group pages and each group's license request.
                    HttpClient httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                    string skusUrl = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    // .Result blocks the calling thread until the whole response body has been
                    // buffered, so the method runs fully synchronously.
                    HttpResponseMessage licenseInfo = httpClient.GetAsync(skusUrl, HttpCompletionOption.ResponseContentRead).Result;
                    // The body is HTML-decoded before it is parsed as JSON, and the same is done
                    // for every later response.
                    string resultlicenseInfo = HttpUtility.HtmlDecode(licenseInfo.Content.ReadAsStringAsync().Result);
                    try
                    {
                        // A non-success status is only logged; the body is still parsed, and if it
                        // has no "value" array, the foreach over it throws and the catch near the
                        // end stops the whole collection.
                        if (!licenseInfo.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", licenseInfo.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", resultlicenseInfo);
                        }
                    }
                    catch { }
                    // The text is parsed as returned; if that fails, it is parsed once more, and a
                    // failure there ends the whole collection.
                    dynamic licenseJson = null;
                    try
                    {
                        licenseJson = JObject.Parse(resultlicenseInfo);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo-jsonText", ex.Message);
                        licenseJson = JObject.Parse(resultlicenseInfo);
                    }
                    // Holds one entry per SKU per service plan; for example, two SKUs with 3 and 5
                    // plans give 8 entries. The group rows below are built from these entries.
                    List<LicensePropertyBag> LicenseResult = new List<LicensePropertyBag>();

                    foreach (var LicensesValue in licenseJson["value"])
                    {
                        // If a SKU fails as a whole, for example because it has no servicePlans,
                        // it is logged and skipped while the other SKUs still load.
                        try
                        {
                            foreach (var serviceplans in LicensesValue["servicePlans"])
                            {
                                // A single failing plan is logged and dropped without losing the
                                // other plans of the same SKU.
                                try
                                {
                                    LicensePropertyBag licenseinfo = new LicensePropertyBag();

                                    // SKU-level fields are copied onto every plan entry, so each
                                    // entry carries its skuId for matching against group licenses
                                    // later.
                                    licenseinfo.appliesTo = LicensesValue.appliesTo;
                                    licenseinfo.capabilityStatus = LicensesValue.capabilityStatus;
                                    licenseinfo.consumedUnits = LicensesValue.consumedUnits;
                                    licenseinfo.id = LicensesValue.id;
                                    // prepaidUnits is a nested object; if it is missing, this
                                    // access throws and only this plan entry is lost.
                                    licenseinfo.PrepaidUnitsEnabled = LicensesValue.prepaidUnits.enabled;
                                    licenseinfo.PrepaidUnitsSuspended = LicensesValue.prepaidUnits.suspended;
                                    licenseinfo.PrepaidUnitsWarning = LicensesValue.prepaidUnits.warning;
                                    // These four fields come from the plan itself; servicePlanId
                                    // is the value compared with a group's disabledPlans list.
                                    licenseinfo.provisioningStatus = serviceplans.provisioningStatus;
                                    licenseinfo.serviceappliesTo = serviceplans.appliesTo;
                                    licenseinfo.servicePlanId = serviceplans.servicePlanId;
                                    licenseinfo.servicePlanName = serviceplans.servicePlanName;
                                    licenseinfo.skuId = LicensesValue.skuId;
                                    licenseinfo.skuPartNumber = LicensesValue.skuPartNumber;
                                    LicenseResult.Add(licenseinfo);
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
                    // The beta groups endpoint is the starting URL; after the first page it is
                    // replaced by each page's nextPage link.
                    string groupListUrl = Valuestore.AzureResourceUrl + "/beta/groups";
                    RootObject groupgetValues = new RootObject();
                    // Groups gathers every group from every page before any license request is
                    // sent.
                    List<PropertyBag> Groups = new List<PropertyBag>();
                    do
                    {
                        try
                        {
                            // The first request uses the base groups URL; later requests follow
                            // nextPage until it is empty. If a page fails before it is read,
                            // nextPage stays empty and paging stops.
                            if (!string.IsNullOrEmpty(groupgetValues.nextPage))
                            {
                                groupListUrl = groupgetValues.nextPage;
                            }
                            groupgetValues = new RootObject();
                            HttpResponseMessage groupsPageResponse = httpClient.GetAsync(groupListUrl, HttpCompletionOption.ResponseContentRead).Result;
                            string groupsPageText = HttpUtility.HtmlDecode(groupsPageResponse.Content.ReadAsStringAsync().Result);
                            try
                            {
                                if (!groupsPageResponse.IsSuccessStatusCode)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", groupsPageResponse.ReasonPhrase);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", groupsPageText);
                                }
                            }
                            catch { }
                            try
                            {
                                // The same text is the fallback here too, used only when the
                                // first attempt fails to deserialize.
                                groupgetValues = JsonConvert.DeserializeObject<RootObject>(groupsPageText);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo-jsonText", ex.Message);
                                groupgetValues = JsonConvert.DeserializeObject<RootObject>(groupsPageText);
                            }
                            // An exception while adding to the list or reading the page is logged
                            // per item or per page, and the do-while condition then decides
                            // whether paging goes on.
                            foreach (PropertyBag item in groupgetValues.value)
                            {
                                try
                                {
                                    Groups.Add(item);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", ex.Message);
                        }
                    }
                    while (!string.IsNullOrEmpty(groupgetValues.nextPage));
                    // Each group costs one more Graph request, so the run time grows with the
                    // number of groups.
                    foreach (var groupEntry in Groups)
                    {
                        try
                        { 
                            // The group id is placed straight into the path to reach that group's
                            // assigned licenses.
                            string groupLicensesUrl = Valuestore.AzureResourceUrl + "/beta/groups/" + (groupEntry.id).ToString() + "/assignedLicenses";
                            HttpResponseMessage groupLicensesResponse = httpClient.GetAsync(groupLicensesUrl, HttpCompletionOption.ResponseContentRead).Result;
                            string groupLicensesText = HttpUtility.HtmlDecode(groupLicensesResponse.Content.ReadAsStringAsync().Result);
                            dynamic groupLicenseJson = null;
                            try
                            {
                                groupLicenseJson = JObject.Parse(groupLicensesText);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetTeamsDeletedInfo-jsonText", ex.Message);
                                groupLicenseJson = JObject.Parse(groupLicensesText);
                            }
                            // TotalCount is the number of license entries assigned to the group,
                            // not a unit count. It is written to every row of that group; for
                            // example, a group with two SKUs gets 2 on each row.
                            var TotalCount = groupLicenseJson["value"].Count;
                            if (TotalCount != 0)
                            {
                                 
                                // Each assigned license is expanded into one row per service plan
                                // of its SKU that is not listed as disabled.
                                foreach (var LicensesValue in groupLicenseJson["value"])
                                {
                                    List<string> refnames = new
                                             List<string>();
                                    // disabledPlans may be absent; in that case refnames stays
                                    // empty and every plan of the SKU is reported.
                                    if (LicensesValue["disabledPlans"] != null)
                                    {
                                        foreach (var serviceplans in LicensesValue["disabledPlans"])
                                        {
                                            // Plan ids are kept as strings so they can be compared
                                            // directly with servicePlanId.
                                            refnames.Add((serviceplans.Value).ToString());
                                        }
                                    }
                                    foreach (var curentLicensepkg in LicenseResult)
                                    {
                                        // For example, a SKU with 5 plans, 2 of them disabled for
                                        // this group, yields 3 rows. A SKU that is not among the
                                        // subscribed SKUs yields no rows.
                                        if (curentLicensepkg.skuId == (LicensesValue.skuId).ToString() && !refnames.Contains(curentLicensepkg.servicePlanId))
                                        {
                                            try
                                            {
                                                string LicensePackage = string.Empty;
                                                // FindIndex needs an exact, case-sensitive match on
                                                // skuPartNumber; -1 means no display name is known.
                                                int Id = LicenseName.FindIndex(x => x == curentLicensepkg.skuPartNumber);
                                                if (Id != -1)
                                                {
                                                    // When a match is found, the display name is read at
                                                    // a fixed offset from the matched index; if that
                                                    // read throws, the catch below logs it and this
                                                    // plan's row is skipped.
                                                    LicensePackage = LicenseName[Id + 86];
                                                }
                                                else
                                                {
                                                    // Without a match, the raw SKU part number is stored
                                                    // as the package name.
                                                    LicensePackage = curentLicensepkg.skuPartNumber;
                                                }
                                                // Row is one variable shared by both branches; each
                                                // row is created from reportTable so it has the
                                                // columns that AddReportColumns added.
                                                Row = reportTable.NewRow();
                                                Row["Group Name"] = groupEntry.displayName;
                                                Row["Group Address"] = groupEntry.mail;
                                                Row["Service Plan Name"] = curentLicensepkg.servicePlanName;
                                                Row["Sku Part Number"] = LicensePackage;
                                                Row["Total Count"] = TotalCount;
                                                Row["Timestamp"] = Timestamp;
                                                // sessionIndex and the shared CurentDate tie every
                                                // row of this run together.
                                                Row["SessionIndex"] = sessionIndex;
                                                Row["CurrentDate"] = CurentDate;
                                                reportTable.Rows.Add(Row);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", ex.Message);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //Getting the group name 
                                try
                                {
                                    // A group with no assigned licenses still gets one row, so it
                                    // appears in the report with blank SKU and plan and a count of
                                    // "0".
                                    Row = reportTable.NewRow();
                                    Row["Group name"] = groupEntry.displayName;
                                    Row["Group Address"] = groupEntry.mail;
                                    Row["Sku Part Number"] = "";
                                    Row["Service Plan Name"] = "";
                                    // The count is given as the string "0", and DataTable converts
                                    // it to the column's type when the value is set.
                                    Row["Total Count"] = "0";
                                    Row["Timestamp"] = Timestamp;
                                    Row["SessionIndex"] = sessionIndex;
                                    Row["CurrentDate"] = CurentDate;
                                    reportTable.Rows.Add(Row);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure anywhere in one group, such as a failed request or an
                            // unparsable body, is logged and the loop moves on to the next group.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", ex.Message);
                } 
                // Both return statements still pass through the finally block, so the save happens
                // on success and on failure alike.
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", ex.Message);
                return;
            }
            finally
            {
                try
                {
                    // DBType picks the target database; any value other than SQLServer or Access
                    // goes to SQLite.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        // Only the SQL Server path checks for an empty table; Access and SQLite
                        // are called even when no rows were gathered.
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // The Access and SQLite writers get only the connection and table name,
                        // not reportTable itself.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    // The "SqlCopy-Method" prefix marks save failures in the log, apart from
                    // collection failures, whichever database was used.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseCountbyGroups", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Clearing the rows and then nulling the field releases the report data; the
                    // next call starts again with a fresh table.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception) { }
            }
        }
    }
}
