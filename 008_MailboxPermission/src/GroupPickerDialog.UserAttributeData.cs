/*
 * Collects tenant users and their license service plans from Microsoft Graph into a DataTable,
 * saves the rows to a cache table, and reloads the dialog's record set from that table.
 * GenerateUserAttributeData shares dialog state through several fields. dt is the staging table,
 * and ds holds the cached rows; when ds has rows, Graph is not queried. The other shared fields
 * are strTableName, Reports, pid, DBConnectionString and curDTValue. Graph is read in two phases:
 * subscribed SKUs are flattened into one LicensePropertyBag per service plan, then users are paged
 * in and expanded into rows. The connection's runtime type selects SQL Server bulk copy, OLE DB
 * inserts or SQLite inserts, and UI updates go through Dispatcher.Invoke.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Net.Http;
using System.Text;
using System.Web;
using EWS = Microsoft.Exchange.WebServices.Data;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using GroupAttributes = IxneVio.GroupAttributesDialog;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using ServiceDetails = MailboxPermission.UserPickerWindow.ServiceDetails;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using Pelvera.Office.Application.Logging;
using System.Collections.Generic;
using System.Linq;

namespace MailboxPermission
{
    public partial class GroupPickerDialog
    {
        #region
        /// <summary>
        /// Builds the column set of dt, fills it from Microsoft Graph only when ds holds no cached
        /// rows, writes the rows to the cache table for whichever connection type DBConnectionString is, then
        /// reloads ds from that table and shows the collection time. Every failure is logged and
        /// swallowed, so the caller always returns normally.
        /// </summary>
        private void GenerateUserAttributeData()
        {
            try
            {
                // Precondition: dt must start with no columns. A second call on the same dt makes
                // Add throw DuplicateNameException, and the outer catch logs it and ends the
                // method before anything is fetched.
                dt.Columns.Add("Display name");
                dt.Columns.Add("E-mail address");
                dt.Columns.Add("Distinguished Name");
                dt.Columns.Add("Alias");
                dt.Columns.Add("Identity");
                dt.Columns.Add("ObjectType");
                dt.Columns.Add("Recipient Type");
                dt.Columns.Add("First name");
                dt.Columns.Add("Last name");
                dt.Columns.Add("Department");
                dt.Columns.Add("Title");
                dt.Columns.Add("Is Licensed");
                dt.Columns.Add("Licenses");
                dt.Columns.Add("Service Name");
                dt.Columns.Add("Service Type");
                dt.Columns.Add("Service Status");
                dt.Columns.Add("City");
                dt.Columns.Add("State");
                dt.Columns.Add("Country");
                dt.Columns.Add("Usage location");
                dt.Columns.Add("Created Date");
                dt.Columns.Add("Last Password Change");
                dt.Columns.Add("Last Logon");
                dt.Columns.Add("Context Login");
                dt.Columns.Add("Session Index");
                dt.Columns.Add("Current Date");
                // curDT stays null if the conversion throws, so every row's "Current Date" and the
                // displayed timestamp then come from a null value.
                object curDT = null;
                try
                {
                    DateTime now = DateTime.Now;
                    // The invariant culture keeps the month/day/year and 24-hour layout fixed
                    // regardless of the machine's locale, so Common.ConvertValueToDbtype always
                    // receives the same text shape for the configured database type.
                    curDT = Common.ConvertValueToDbtype(now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", (int)Valuestore.DBType);
                }
                catch { }

                // Graph is only called when ds holds no cached rows. Otherwise dt stays empty, the
                // write step below is skipped, and only the status and timestamp labels change.
                if (ds.Rows.Count == 0)
                {
                    this.Dispatcher.Invoke(new Action(() => { progressbar1.Visibility = Visibility.Visible; progressbar1.IsIndeterminate = true; lblStatus.Visibility = Visibility.Visible; lblStatus.Content = "Loading user attributes..."; }));
                    // The write step later reads strTableName as its destination and reload table.
                    strTableName = "Cache_UserAttributeMailbox";
                    string errorrCode = string.Empty;
                    RootObject@object = new RootObject();
                    string resultContent = Common.GetAuthResult();
                    HttpClient baseClient_ = new HttpClient();
                    // One bearer token is attached once and reused for the SKU request and for
                    // every user page below.
                    baseClient_.DefaultRequestHeaders.Add("Authorization", "Bearer " + resultContent);

                    // Gets client tenant license information and adds to LicensePropertyBag list.

                    string requestUrl = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    // .Result blocks this thread until the whole body is buffered, which is why
                    // the UI updates use Dispatcher.Invoke.
                    HttpResponseMessage responseMessage = baseClient_.GetAsync(requestUrl, HttpCompletionOption.ResponseContentRead).Result;
                    // HTML entities in the SKU body are decoded before JSON parsing; the user
                    // pages below are not decoded this way.
                    string data = HttpUtility.HtmlDecode(responseMessage.Content.ReadAsStringAsync().Result);
                    try
                    {
                        // A failed status is only logged and parsing still proceeds. An error body
                        // without "value" makes the foreach below throw, which the outer catch
                        // logs, ending the method.
                        if (!responseMessage.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", responseMessage.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", data);
                        }
                    }
                    catch { }

                    // The body is parsed as returned, so any escaped character inside a string
                    // value keeps its escape.
                    dynamic d = JObject.Parse(data);
                    // lsdl gets one entry per (SKU, service plan) pair, with the SKU-level fields
                    // copied into each. For example, a SKU listing 3 service plans yields 3 bags
                    // that share skuId and skuPartNumber but differ in servicePlanName.
                    List<LicensePropertyBag> lsdl = new List<LicensePropertyBag>();
                    foreach (var item in d["value"])
                    {
                        try
                        {
                            // A failure while building one plan's bag skips only that plan. A SKU
                            // without servicePlans fails at the outer try and skips only that SKU.
                            foreach (var item1 in item["servicePlans"])
                            {
                                try
                                {
                                    var planBag = new LicensePropertyBag()
                                    {
                                        appliesTo = (item.appliesTo),
                                        capabilityStatus = (item.capabilityStatus),
                                        consumedUnits = (item.consumedUnits),
                                        id = (item.id),
                                        PrepaidUnitsEnabled = ((item.prepaidUnits.enabled)),
                                        PrepaidUnitsSuspended = ((item.prepaidUnits.suspended)),
                                        PrepaidUnitsWarning = ((item.prepaidUnits.warning)),
                                        provisioningStatus = (item1.provisioningStatus),
                                        serviceappliesTo = (item1.appliesTo),
                                        servicePlanId = (item1.servicePlanId),
                                        servicePlanName = (item1.servicePlanName),
                                        skuId = (item.skuId),
                                        skuPartNumber = (item.skuPartNumber)
                                    };
                                    lsdl.Add(planBag);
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
                    // Gets all users in client tenant site.

                    string requestUrl1 = Valuestore.AzureResourceUrl + "/beta/users";
                    // re starts with an empty nextPage, so the first request goes to requestUrl1
                    // as built above.
                    RootObject re = new RootObject();
                    List<PropertyBag> pblist = new List<PropertyBag>();

                    do
                    {
                        // After the first page, the URL is replaced by the nextPage value that
                        // Graph returned, which is used as a complete URL.
                        if (!string.IsNullOrEmpty(re.nextPage))
                        {
                            requestUrl1 = re.nextPage;
                        }

                        HttpResponseMessage responseMessage1 = baseClient_.GetAsync(requestUrl1, HttpCompletionOption.ResponseContentRead).Result;
                        string data1 = responseMessage1.Content.ReadAsStringAsync().Result;
                        try
                        {
                            if (!responseMessage1.IsSuccessStatusCode)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", responseMessage1.ReasonPhrase);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", data1);
                            }
                        }
                        catch { }

                        // Each page overwrites re. The loop stops on the first page without
                        // nextPage, so three pages of users mean three requests, and pblist
                        // accumulates all of them.
                        re = JsonConvert.DeserializeObject<RootObject>(data1);
                        foreach (var item1 in re.value)
                        {
                            try
                            {
                                pblist.Add(item1);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                            }
                        }

                    } while (!string.IsNullOrEmpty(re.nextPage));


                    // Parse all users license
                    foreach (PropertyBag pb in pblist)
                    {
                        try
                        {
                            // The cast requires assignedPlans to be a List<object> at runtime. If
                            // it is not, InvalidCastException is caught below and that user gets
                            // no row.
                            if (((List<object>)pb.assignedPlans).Count > 0)
                            {
                                // plan collects the skuIds of the user's assigned licenses. A
                                // service plan produces a row only when its SKU is in this list.
                                List<string> plan = new List<string>();
                                try
                                {
                                    foreach (var licens1 in (List<object>)pb.assignedLicenses)
                                    {
                                        // Each license entry is turned back into JSON text and
                                        // reparsed to read skuId. If one entry fails, the
                                        // remaining licenses are not collected, but plan matching
                                        // still runs with the partial list.
                                        dynamic k11 = JObject.Parse(licens1.ToString());
                                        plan.Add(k11.skuId.Value);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", ex.Message);
                                }
                                // One row is added per assigned plan per matching lsdl entry,
                                // where a match means the entry's id equals the plan's
                                // servicePlanId. For example, a user with two assigned plans that
                                // each match one entry of a held SKU gets two rows with identical
                                // user fields and different Service Name values.
                                foreach (var plans in (List<object>)pb.assignedPlans)
                                {
                                    try
                                    {
                                        dynamic k1 = JObject.Parse(plans.ToString());
                                        string planId = k1.servicePlanId;
                                        foreach (LicensePropertyBag licens in lsdl.Cast<LicensePropertyBag>().Where(x => x.id == planId).ToList())
                                        {
                                            try
                                            {
                                                // Entries whose SKU is not among the user's assigned
                                                // licenses are skipped, so a plan left from a
                                                // removed license adds no row.
                                                if (plan.Contains(licens.skuId))
                                                {
                                                    DataRow drUA = dt.NewRow();
                                                    drUA["Display name"] = pb.displayName;
                                                    drUA["E-mail address"] = pb.userPrincipalName;
                                                    drUA["Distinguished Name"] = "";
                                                    drUA["Alias"] = pb.displayName;
                                                    drUA["Identity"] = pb.id;
                                                    drUA["ObjectType"] = pb.userPrincipalName;
                                                    drUA["Recipient Type"] = pb.userType;
                                                    // "First Name", "Last Name" and "Usage Location"
                                                    // differ in case from the declared columns. DataRow
                                                    // lookups fall back to a case-insensitive match when
                                                    // only one column fits, so these still fill the
                                                    // columns added above.
                                                    drUA["First Name"] = pb.givenName;
                                                    drUA["Last Name"] = pb.surname;
                                                    drUA["Department"] = pb.department;
                                                    drUA["Title"] = pb.jobTitle;
                                                    // Is Licensed depends only on whether
                                                    // assignedLicenses is non-empty, not on the plan
                                                    // being written.
                                                    if (((List<object>)pb.assignedLicenses).Count > 0)
                                                    {
                                                        drUA["Is Licensed"] = "Yes";
                                                    }
                                                    else
                                                    {
                                                        drUA["Is Licensed"] = "No";
                                                    }
                                                    drUA["Licenses"] = licens.skuPartNumber;
                                                    drUA["Service Name"] = licens.servicePlanName;
                                                    drUA["Service Type"] = licens.skuId;
                                                    drUA["Service Status"] = licens.provisioningStatus;
                                                    drUA["City"] = pb.city;
                                                    drUA["State"] = pb.state;
                                                    drUA["Country"] = pb.country;
                                                    drUA["Usage Location"] = pb.usageLocation;
                                                    drUA["Created Date"] = pb.createdDateTime;
                                                    DateTime dtPass = DateTime.Now;
                                                    drUA["Last Password Change"] = dtPass;
                                                    DateTime dtLogon = DateTime.Now;
                                                    drUA["Last Logon"] = dtLogon;
                                                    // Every row from this run gets the same Session
                                                    // Index, one more than pid.
                                                    drUA["Session Index"] = pid + 1;
                                                    drUA["Current Date"] = curDT;
                                                    drUA["Context Login"] = "";
                                                    dt.Rows.Add(drUA);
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
                                // A user with no assigned plans gets exactly one row. Columns not
                                // set here, such as Identity, Alias, Title and City, stay DBNull.
                                DataRow drUA = dt.NewRow();
                                drUA["Display name"] = pb.displayName;
                                drUA["First Name"] = pb.givenName;
                                drUA["Last name"] = pb.surname;
                                drUA["E-mail address"] = pb.userPrincipalName;
                                drUA["Department"] = pb.department;
                                drUA["Is Licensed"] = "No";
                                drUA["Usage Location"] = pb.usageLocation;
                                drUA["Licenses"] = "";
                                drUA["Service Type"] = "";
                                drUA["Service Name"] = "";
                                drUA["Service Status"] = "";
                                drUA["Session Index"] = pid + 1;
                                drUA["Current Date"] = curDT;
                                dt.Rows.Add(drUA);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);
                        }

                    }

                }
                // This status is shown on both the fetch path and the cached path.
                this.Dispatcher.Invoke(new Action(() => { progressbar1.Visibility = Visibility.Visible; progressbar1.IsIndeterminate = true; lblStatus.Visibility = Visibility.Visible; lblStatus.Content = string.Format("Displaying users..."); }));
                // With no rows there is nothing to write and ds is left as it was; only the
                // timestamp label is set.
                if (dt.Rows.Count > 0)
                {
                    // The branch is picked from the connection's type name.
                    // "system.data.sqlite.sqliteconnection" does not contain "sqlconnection", so
                    // SQLite connections reach the final else branch.
                    if (DBConnectionString.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection conn = (SqlConnection)DBConnectionString;
                        // Errors from Open are ignored, so a connection that is already open is
                        // used as is.
                        try { conn.Open(); }
                        catch { }
                        using (SqlBulkCopy objbulk = new SqlBulkCopy(conn))
                        {
                            // Rows are sent in batches of 100, and a timeout of 0 lets the copy
                            // run without a time limit.
                            objbulk.BatchSize = 100;
                            objbulk.BulkCopyTimeout = 0;
                            // With no column mappings, SqlBulkCopy matches columns by position, so
                            // the destination table's column order must follow the order of the
                            // Add calls above.
                            if (Reports == 5)
                            {
                                strTableName = "Cache_UserAttributeMailbox";
                                objbulk.DestinationTableName = strTableName;

                            }
                            else
                            {
                                objbulk.DestinationTableName = strTableName;
                            }
                            objbulk.WriteToServer(dt);
                        }
                        // ds is replaced with the full contents of the table, which includes any
                        // rows already stored there.
                        ds = getRecordsFromSql(string.Format("[dbo].[{0}]", strTableName), conn, "");
                    }
                    else if (DBConnectionString.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection conn = (OleDbConnection)DBConnectionString;
                        try { conn.Open(); }
                        catch { }
                        foreach (DataRow drRow in dt.Rows)
                        {
                            try
                            {
                                // Each row builds and runs its own INSERT. A row that fails is
                                // logged and skipped, and the rest continue.
                                StringBuilder strInsertQuery = new StringBuilder();
                                if (Reports == 5)
                                {
                                    strTableName = "Cache_UserAttributeMailbox";
                                }
                                strInsertQuery.Append(string.Format("INSERT INTO [{0}] ", strTableName));
                                strInsertQuery.Append("(");
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    try
                                    {
                                        strInsertQuery.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
                                    }
                                }
                                // This deletes the comma of the trailing ", " and leaves the
                                // space. For example, "[A], [B], " becomes "[A], [B] " before ")"
                                // is appended.
                                strInsertQuery.Remove(strInsertQuery.Length - 2, 1);
                                strInsertQuery.Append(")");
                                strInsertQuery.Append(" VALUES (");
                                OleDbCommand objCmd = new OleDbCommand();
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    string value = drRow[dc.ColumnName].ToString();
                                    if (value == "")
                                    { value = null; }
                                    strInsertQuery.Append("?, ");
                                    // OLE DB binds "?" markers by position, so the parameter order
                                    // must follow the column loop; the @p names play no part in
                                    // matching. Empty text and DBNull (whose ToString is empty)
                                    // are both stored as DBNull.
                                    objCmd.Parameters.AddWithValue("@p" + objCmd.Parameters.Count, (object)value ?? DBNull.Value);

                                }
                                strInsertQuery.Remove(strInsertQuery.Length - 2, 1);
                                string command = strInsertQuery.Append(")").ToString();
                                // Collapses doubled brackets, which would appear if a column name
                                // already carried its own brackets.
                                if (command.ToLower().Contains("[["))
                                {
                                    command = command.Replace("[[", "[");
                                }
                                if (command.ToLower().Contains("]]"))
                                {
                                    command = command.Replace("]]", "]");
                                }
                                objCmd.CommandText = command;
                                objCmd.Connection = conn;

                                objCmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
                            }
                        }
                        // ds is reloaded through the OLE DB reader from the same table.
                        ds = getRecordsFromMdb(strTableName, conn, "");
                    }
                    else
                    {
                        SQLiteConnection conn = (SQLiteConnection)DBConnectionString;
                        try { conn.Open(); }
                        catch { }
                        // All row inserts run inside one transaction that is committed after the
                        // loop. Rows that fail are only logged and do not stop the commit of the
                        // others.
                        SQLiteTransaction sqlTran = conn.BeginTransaction();
                        SQLiteCommand sqlComm = conn.CreateCommand();
                        foreach (DataRow drRow in dt.Rows)
                        {
                            try
                            {
                                StringBuilder strInsertQuery = new StringBuilder();
                                if (Reports == 5)
                                {
                                    strTableName = "Cache_UserAttributeMailbox";
                                }
                                strInsertQuery.Append(string.Format("INSERT INTO [{0}] ", strTableName));
                                strInsertQuery.Append("(");
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    try
                                    {
                                        strInsertQuery.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
                                    }
                                }
                                strInsertQuery.Remove(strInsertQuery.Length - 2, 1);
                                strInsertQuery.Append(")");
                                strInsertQuery.Append(" VALUES (");
                                // The same command is reused for every row, so clearing its
                                // parameters restarts the names at @p0 each time.
                                sqlComm.Parameters.Clear();
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    string value = drRow[dc.ColumnName].ToString();
                                    if (value == "")
                                    { value = null; }
                                    // The named markers follow column order, @p0 through @p25 for
                                    // the 26 columns, and each value is added under the same name
                                    // as its marker.
                                    string paramName = "@p" + sqlComm.Parameters.Count;
                                    strInsertQuery.Append(string.Format("{0}, ", paramName));
                                    sqlComm.Parameters.AddWithValue(paramName, (object)value ?? DBNull.Value);

                                }
                                strInsertQuery.Remove(strInsertQuery.Length - 2, 1);
                                string command = strInsertQuery.Append(")").ToString();
                                if (command.ToLower().Contains("[["))
                                {
                                    command = command.Replace("[[", "[");
                                }
                                if (command.ToLower().Contains("]]"))
                                {
                                    command = command.Replace("]]", "]");
                                }
                                sqlComm.CommandText = command;
                                sqlComm.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
                            }
                        }
                        sqlTran.Commit();
                        sqlComm.Dispose();
                        // The SQLite data is read back through getRecordsFromSql with the bare
                        // table name rather than the bracketed dbo form.
                        ds = getRecordsFromSql(strTableName, conn, "");
                    }
                    // curDTValue holds the collection time for the dispatcher lambda, which shows
                    // it in lblTimestamp.
                    curDTValue = curDT;
                    this.Dispatcher.Invoke(new Action(() => { lblTimestamp.Content = curDTValue.ToString(); }));
                }
                else
                {
                    // On the cached path the label shows this call's time, not the time the cached
                    // rows were collected.
                    curDTValue = curDT; ;
                    this.Dispatcher.Invoke(new Action(() => { lblTimestamp.Content = curDTValue.ToString(); }));
                }
            }
            catch (Exception ex)
            {
                // Any failure not caught earlier is logged by message only, and the method returns
                // normally.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
            }
            #endregion
        }
    }
}
