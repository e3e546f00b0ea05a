/*
 * Builds a per-user licence and attribute report from the directory service and caches it through
 * the window's database connection. It fetches the subscribed SKUs and flattens every
 * SKU/service-plan pair into LicensePropertyBag entries. It then pages through all users and joins
 * each user's assigned plans against those pairs, giving one row per matching plan, or one bare
 * row for a user with no assigned plans. The rows go to Cache_UserAttributeMailbox by SqlBulkCopy,
 * per-row OleDb inserts or per-row SQLite inserts, depending on the connection type, and
 * recordsTable is then reloaded from that table. Progress goes through Dispatcher.Invoke and, on
 * normal completion, ends in CompleteUserAttributeProgress when rows exist or
 * CompleteUserAttributeProgressWithoutData when none do.
 */
using System;
using System.Data;
using System.Windows;
using Pelvera.Office.Application.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Globalization;
using Microsoft.Exchange.WebServices.Data;
using System.Windows.Interop;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pelvera.Office.Application.Logging;
using MailSuite.Support.GraphProperties;
using MailSuite.Support;

namespace IxneVio
{
    public partial class UserPickerMain : Window
    {
        /// <summary>
        /// The column set must not already exist on dbTableLicense, because DataTable rejects a
        /// duplicate column name. If that or anything else throws, the outer catch logs it and none
        /// of the later work or progress signals run.
        /// </summary>
        private void GenerateUserAttributeData()
        {
            try
            {
                // This column order is the order every INSERT statement uses. SqlBulkCopy without
                // column mappings matches columns by position, so the destination table must list
                // its columns in this same order. The OleDb and SQLite paths name their columns,
                // so there only the names must match.
                dbTableLicense.Columns.Add("Display name");
                dbTableLicense.Columns.Add("E-mail address");
                dbTableLicense.Columns.Add("Distinguished Name");
                dbTableLicense.Columns.Add("Alias");
                dbTableLicense.Columns.Add("Identity");
                dbTableLicense.Columns.Add("ObjectType");
                dbTableLicense.Columns.Add("Recipient Type");
              
                dbTableLicense.Columns.Add("First name");
                dbTableLicense.Columns.Add("Last name");
                dbTableLicense.Columns.Add("Department");
                dbTableLicense.Columns.Add("Title");
                dbTableLicense.Columns.Add("Is Licensed");
                dbTableLicense.Columns.Add("Licenses");
                dbTableLicense.Columns.Add("Service Name");
                dbTableLicense.Columns.Add("Service Type");
                dbTableLicense.Columns.Add("Service Status");             
                dbTableLicense.Columns.Add("City");
                dbTableLicense.Columns.Add("State");
                dbTableLicense.Columns.Add("Country");
                dbTableLicense.Columns.Add("Usage location");
                dbTableLicense.Columns.Add("Created Date");
                dbTableLicense.Columns.Add("Last Password Change");
                dbTableLicense.Columns.Add("Last Logon");
                dbTableLicense.Columns.Add("Context Login");
                dbTableLicense.Columns.Add("Session Index");
                dbTableLicense.Columns.Add("Current Date");

                // InsertList stays null if the conversion throws. The one timestamp is stamped on
                // every row as "Current Date" and later stored in dateCollectionTime, so all rows
                // of a run share one collection time.
                object InsertList = null;
                try
                {
                    DateTime collectionDate = DateTime.Now;
                    // The time is rendered month first with the invariant culture, whatever the
                    // machine's culture is, and then handed to ConvertValueToDbtype with the
                    // DateTime type name.
                    InsertList = ConvertValueToDbtype(collectionDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                // Data is fetched only when recordsTable is empty. When cached records are present
                // the method goes straight to storage, where an empty dbTableLicense leads to the
                // without-data signal.
                if (recordsTable.Rows.Count == 0)
                {
                    // Dispatcher.Invoke runs the progress handler on the window's thread and waits
                    // for it to finish.
                    Dispatcher.Invoke(ShowUserAttributeProgress);
                    tableName = "Cache_UserAttributeMailbox";

                    string usrname = string.Empty;

                    var rootObject = new RootObject();

                    // The token goes into the client's default Authorization header as a bearer
                    // token, so the SKU request and every user page request reuse it.
                    var authResult = Common.GetAuthResult();
                    
                    var http = new System.Net.Http.HttpClient();
                    http.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                    var url = $"{Valuestore.AzureResourceUrl}/v1.0/subscribedskus";

                    // .Result blocks this thread, and ResponseContentRead makes the call wait
                    // until the whole body has been read before it returns.
                    var skuResponse = http.GetAsync(url, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                    // The SKU body is HTML-decoded before parsing, while the user pages below are
                    // deserialized as they arrive.
                    var skuContent = System.Web.HttpUtility.HtmlDecode(skuResponse.Content.ReadAsStringAsync().Result);

                    try
                    {
                        // A failed status is only logged, and parsing still goes ahead on whatever
                        // body came back.
                        if (!skuResponse.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", skuResponse.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", skuContent);
                        }
                    }
                    catch { }

                    // The body is parsed as a dynamic JObject, so value, servicePlans and
                    // prepaidUnits are read by name at run time rather than through typed classes.
                    dynamic dResult = Newtonsoft.Json.Linq.JObject.Parse(skuContent);

                    var ApiResultLicense = new List<LicensePropertyBag>();

                    // Each SKU becomes one entry per service plan. A SKU with three servicePlans
                    // adds three LicensePropertyBag entries, each repeating the SKU's skuId,
                    // skuPartNumber, unit counts and status beside that plan's own id, name,
                    // appliesTo and provisioningStatus.
                    foreach (dynamic dRes in dResult.value)
                    {
                        try
                        {
                            foreach (dynamic dataToken in dRes.servicePlans)
                            {
                                // A bad plan entry is logged and skipped without dropping the
                                // other plans of the same SKU. The outer catch covers a SKU whose
                                // servicePlans cannot be enumerated at all.
                                try
                                {
                                    var li = new LicensePropertyBag();
                                   
                                    li.appliesTo = dRes.appliesTo;

                                    li.capabilityStatus = dRes.capabilityStatus;
                                    
                                    li.consumedUnits = dRes.consumedUnits;
                                    
                                    li.id = dRes.id;
                                    
                                    li.PrepaidUnitsEnabled = dRes.prepaidUnits.enabled;
                                    
                                    li.PrepaidUnitsSuspended = dRes.prepaidUnits.suspended;
                                    
                                    li.PrepaidUnitsWarning = dRes.prepaidUnits.warning;

                                    li.provisioningStatus = dataToken.provisioningStatus;
                                    
                                    li.serviceappliesTo = dataToken.appliesTo;
                                    
                                    li.servicePlanId = dataToken.servicePlanId;
                                    
                                    li.servicePlanName = dataToken.servicePlanName;
                                    
                                    li.skuId = dRes.skuId;
                                   
                                    li.skuPartNumber = dRes.skuPartNumber;
                                   
                                    ApiResultLicense.Add(li);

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

                    // User listing starts at the first page of the beta users endpoint, and each
                    // later page address comes from the nextPage value of the page before it.
                    var usersUrl = $"{Valuestore.AzureResourceUrl}/beta/users";

                    var usersPage = new RootObject();

                    var result = new List<PropertyBag>();

                    // On the first pass usersPage is the freshly created RootObject, so the
                    // request goes to the base users address as long as that object's nextPage is
                    // empty.
                    do
                    {
                        if (!string.IsNullOrEmpty(usersPage.nextPage))
                        {
                            usersUrl = usersPage.nextPage;
                        }

                        // Each page blocks on .Result like the SKU request, and a failed status is
                        // logged while the body is still deserialized.
                        var response = http.GetAsync(usersUrl, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                        var content = response.Content.ReadAsStringAsync().Result;
                        try
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", response.ReasonPhrase);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", content);
                            }
                        }
                        catch { }
                        // Each page replaces usersPage, so the loop condition always reads the
                        // nextPage of the latest page.
                        usersPage = JsonConvert.DeserializeObject<RootObject>(content);

                        // Pages are appended in order, so result holds every user from every page
                        // before any row is built. For example, pages of 100, 100 and 37 users
                        // give 237 entries.
                        foreach (var source in usersPage.value)
                        {
                            try
                            {
                                result.Add(source);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                            }
                        }
                    } while (!(string.IsNullOrEmpty(usersPage.nextPage)));


                    // Each user yields either rows for matched licence plans or one bare row. If
                    // processing a user throws, the error is logged and any rows already added for
                    // that user remain.
                    foreach (var ApiRes in result)
                    {
                        try
                        {
                            if (ApiRes.assignedPlans.Count > 0)
                            {

                                // slicense collects the skuId of every licence the user holds,
                                // read from each assignedLicenses entry's JSON text. If one entry
                                // fails, the rest of the list is abandoned, but the plans below
                                // are still checked against whatever was gathered.
                                List<string> slicense = new List<string>();

                                try
                                {
                                    foreach (var ApiLicenseRes in ApiRes.assignedLicenses)
                                    {
                                        dynamic restLicense = JObject.Parse(ApiLicenseRes.ToString());
                                        slicense.Add(restLicense.Value.skuId);
                                    }

                                }
                                catch(Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", ex.Message);
                                }

                                // For each assigned plan, every flattened pair with the same
                                // servicePlanId is considered, and a row is written only when that
                                // pair's SKU is one the user holds. For example, if plan P appears
                                // in SKUs A and B and the user holds A only, one row with A's part
                                // number results; a user holding both gets two rows.
                                foreach (var ApiPlan in ApiRes.assignedPlans)
                                {
                                    try
                                    {
                                        dynamic res = JObject.Parse(ApiPlan.ToString());
                                        string planId = res.servicePlanId;
                                        // The flattened list is copied for filtering, and the
                                        // Where scans every SKU/plan pair for each assigned plan.
                                        List<LicensePropertyBag> rrPropertyBags = ApiResultLicense.Cast<LicensePropertyBag>().ToList();

                                        foreach (var ap in rrPropertyBags.Where(xx => xx.servicePlanId == planId))
                                        {
                                            try
                                            {
                                                if (slicense.Contains(ap.skuId))
                                                {
                                                    DataRow _dr = dbTableLicense.NewRow();

                                                    // "Alias" repeats the display name and "ObjectType"
                                                    // repeats the user principal name. "Distinguished
                                                    // Name" and "Context Login" are set to empty text,
                                                    // while "Last Password Change" and "Last Logon" are
                                                    // DBNull.
                                                    _dr["Display name"] = ApiRes.displayName;
                                                    _dr["E-mail address"] = ApiRes.userPrincipalName;
                                                    _dr["Distinguished Name"] = "";
                                                    _dr["Alias"] = ApiRes.displayName;
                                                    _dr["Identity"] = ApiRes.id;
                                                    _dr["ObjectType"] = ApiRes.userPrincipalName;
                                                    _dr["Recipient Type"] = ApiRes.userType;
                                                    
                                                    // When the exact spelling is absent, the row indexer
                                                    // finds columns by name regardless of case. So
                                                    // "First Name", "Last Name" and "Usage Location"
                                                    // land in the "First name", "Last name" and "Usage
                                                    // location" columns.
                                                    _dr["First Name"] = ApiRes.givenName;
                                                    _dr["Last Name"] = ApiRes.surname;
                                                    _dr["Department"] = ApiRes.department;
                                                    _dr["Title"] = ApiRes.jobTitle;
                                                    if (ApiRes.assignedLicenses.Count > 0)
                                                    {
                                                        _dr["Is Licensed"] = "Yes";
                                                    }
                                                    else
                                                    {
                                                        _dr["Is Licensed"] = "No";
                                                    }
                                                    // The licence columns come from the matched pair:
                                                    // "Licenses" holds the SKU part number, "Service
                                                    // Name" the plan name, "Service Type" the skuId and
                                                    // "Service Status" the plan's provisioning status.
                                                    _dr["Licenses"] = ap.skuPartNumber;
                                                    _dr["Service Name"] = ap.servicePlanName;
                                                    _dr["Service Type"] = ap.skuId;
                                                    _dr["Service Status"] = ap.provisioningStatus;                                                    
                                                    _dr["City"] = ApiRes.city;
                                                    _dr["State"] = ApiRes.state;
                                                    _dr["Country"] = ApiRes.country;
                                                    _dr["Usage Location"] = ApiRes.usageLocation;                                                    
                                                    _dr["Created Date"] = ApiRes.createdDateTime;
                                                    _dr["Last Password Change"] = DBNull.Value;
                                                    _dr["Last Logon"] = DBNull.Value;

                                                    // Every row of this run carries sessionIndex + 1,
                                                    // and sessionIndex itself is not changed here.
                                                    _dr["Session Index"] = sessionIndex + 1;
                                                    _dr["Current Date"] = InsertList;
                                                    _dr["Context Login"] = "";

                                                    dbTableLicense.Rows.Add(_dr);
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
                                // The unlicensed row fills only the basic identity fields and
                                // blanks the licence columns. Columns not set here, such as Title,
                                // City or Created Date, stay DBNull.
                                var user_dr = dbTableLicense.NewRow();
                                user_dr["Display name"] = ApiRes.displayName;
                                user_dr["First Name"] = ApiRes.givenName;
                                user_dr["Last name"] = ApiRes.surname;
                                user_dr["E-mail address"] = ApiRes.userPrincipalName;
                                user_dr["Department"] = ApiRes.department;
                                user_dr["Is Licensed"] = "No";
                                user_dr["Usage Location"] = ApiRes.usageLocation;
                                user_dr["Licenses"] = "";
                                user_dr["Service Type"] = "";

                                user_dr["Service Name"] = "";
                                user_dr["Service Status"] = "";

                                user_dr["Session Index"] = sessionIndex + 1;
                                user_dr["Current Date"] = InsertList;
                                dbTableLicense.Rows.Add(user_dr);
                            }

                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);
                        }
                    }
                }

                // The display stage is signalled whether or not any rows were built.
                Dispatcher.Invoke(ShowDisplayingUsers);

                // No rows means nothing is written, and CompleteUserAttributeProgressWithoutData is
                // signalled instead of CompleteUserAttributeProgress.
                if(dbTableLicense.Rows.Count > 0)
                {
                    // tableName is set again here because the fetch branch, which also sets it,
                    // may have been skipped.
                    tableName = "Cache_UserAttributeMailbox";
                    // The provider is chosen from the connection object's ToString text, which by
                    // default is its full type name. Anything that is neither a SqlConnection nor
                    // an OleDbConnection is cast to SQLiteConnection.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection sqlConnection = (SqlConnection)Connection;
                        try
                        {
                            // Open failures are swallowed, including the one raised when the
                            // connection is already open, so the write below runs on whatever
                            // state the connection is in.
                            sqlConnection.Open();
                        }
                        catch { }

                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnection))
                        {
                            // A timeout of 0 lets the copy run without a time limit.
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;
                            if (Reports != 5)
                            {
                                bulkCopy.DestinationTableName = tableName;
                            }
                            else
                            {
                                tableName = "Cache_UserAttributeMailbox";
                                bulkCopy.DestinationTableName = tableName;
                            }
                            // WriteToServer sends every row of dbTableLicense in one call, split
                            // into round trips of 100 rows. For example, 250 rows go in three
                            // batches.
                            bulkCopy.WriteToServer(dbTableLicense);
                        }
                        // After the copy, recordsTable is reloaded from the schema-qualified
                        // table, so it holds the stored rows rather than the in-memory ones.
                        recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), sqlConnection, "");
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection oleDbConnection = (OleDbConnection)Connection;
                        try
                        {
                            oleDbConnection.Open();
                        }
                        catch { }

                        // The OleDb path sends one parameterised INSERT per row. A row that fails
                        // is logged and skipped, and later rows continue.
                        foreach (DataRow dbRow in dbTableLicense.Rows)
                        {
                            try
                            {
                                StringBuilder sqlQuery = new StringBuilder();
                                if (Reports == 5)
                                {
                                    tableName = "Cache_UserAttributeMailbox";
                                }
                                sqlQuery.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sqlQuery.Append("(");
                                foreach (DataColumn column in dbTableLicense.Columns)
                                {
                                    try
                                    {
                                        sqlQuery.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                // Removes the comma from the trailing ", " left by the last
                                // column, so "[Current Date], " becomes "[Current Date] " before
                                // the closing parenthesis.
                                sqlQuery.Remove(sqlQuery.Length - 2, 1);
                                sqlQuery.Append(")");
                                sqlQuery.Append(" VALUES (");
                                List<object> rowValues = new List<object>();
                                foreach (DataColumn column in dbTableLicense.Columns)
                                {
                                    // Each value goes through ToString, so an empty string and
                                    // DBNull (whose text is empty) both end up as DBNull, and
                                    // non-string values such as the timestamp are stored as text.
                                    string val = dbRow[column.ColumnName].ToString();
                                    if (val == "")
                                    {
                                        val = null;
                                    }
                                    rowValues.Add((object)val ?? DBNull.Value);
                                    // OleDb placeholders are positional, so rowValues must be
                                    // added in exactly the column order of the column list; the 26
                                    // columns give 26 question marks.
                                    sqlQuery.Append("?, ");
                                }
                                sqlQuery.Remove(sqlQuery.Length - 2, 1);
                                sqlQuery.Append(")");
                                string query = sqlQuery.ToString();
                                // Doubled opening or closing brackets in the statement text are
                                // collapsed to single ones, so [[X]] becomes [X].
                                if (query.ToLower().Contains("[["))
                                {
                                    query = query.Replace("[[", "[");
                                }
                                if (query.ToLower().Contains("]]"))
                                {
                                    query = query.Replace("]]", "]");
                                }
                                // Each row gets its own command, and its parameters are bound in
                                // list order to the question marks.
                                OleDbCommand cmd = new OleDbCommand(query, oleDbConnection);
                                foreach (object rowValue in rowValues)
                                {
                                    cmd.Parameters.AddWithValue("?", rowValue);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                            }
                        }
                        // recordsTable is reloaded from the same table once every row has been
                        // tried.
                        recordsTable = getRecordsFromMdb(tableName, oleDbConnection, "");
                    }
                    else
                    {
                        System.Data.SQLite.SQLiteConnection sqlcon = (System.Data.SQLite.SQLiteConnection)Connection;

                        try
                        {
                            sqlcon.Open();
                        }
                        catch { }

                        // All SQLite inserts run between one BeginTransaction and one Commit, and
                        // one command is reused for every row.
                        System.Data.SQLite.SQLiteTransaction trans = sqlcon.BeginTransaction();
                        System.Data.SQLite.SQLiteCommand cmd = sqlcon.CreateCommand();

                        foreach (DataRow dbRow in dbTableLicense.Rows)
                        {
                            try
                            {
                                StringBuilder sqlQuery = new StringBuilder();
                                if (Reports == 5)
                                {
                                    tableName = "Cache_UserAttributeMailbox";
                                }
                                sqlQuery.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sqlQuery.Append("(");
                                foreach (DataColumn column in dbTableLicense.Columns)
                                {
                                    try
                                    {
                                        sqlQuery.Append(string.Format("[{0}], ", column.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                sqlQuery.Remove(sqlQuery.Length - 2, 1);
                                sqlQuery.Append(")");
                                sqlQuery.Append(" VALUES (");
                                // Clearing first is needed because the command is shared. Without
                                // it, each row would add another 26 parameters on top of the
                                // previous row's.
                                cmd.Parameters.Clear();
                                int paramIndex = 0;
                                foreach (DataColumn column in dbTableLicense.Columns)
                                {
                                    string val = dbRow[column.ColumnName].ToString();
                                    if (val == "")
                                    {
                                        val = null;
                                    }
                                    // The named parameters @p0 to @p25 follow the column order, so
                                    // each value binds to the column at the same position.
                                    string paramName = "@p" + paramIndex.ToString(CultureInfo.InvariantCulture);
                                    cmd.Parameters.AddWithValue(paramName, (object)val ?? DBNull.Value);
                                    sqlQuery.Append(string.Format("{0}, ", paramName));
                                    paramIndex++;
                                }
                                sqlQuery.Remove(sqlQuery.Length - 2, 1);
                                sqlQuery.Append(")");
                                string query = sqlQuery.ToString();
                                if (query.ToLower().Contains("[["))
                                {
                                    query = query.Replace("[[", "[");
                                }
                                if (query.ToLower().Contains("]]"))
                                {
                                    query = query.Replace("]]", "]");
                                }
                                cmd.CommandText = query;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                            }
                        }
                        // Failures are caught per row, so Commit runs even when some rows failed,
                        // and the rows that did insert are kept.
                        trans.Commit();
                        cmd.Dispose();
                        // The command is disposed before recordsTable is reloaded from the SQLite
                        // table.
                        recordsTable = getRecordsFromSqlite(tableName, sqlcon, "");
                    }
                    // The collection time is recorded only after the rows are saved and reloaded.
                    // CompleteUserAttributeProgress then tells the window that data was found.
                    dateCollectionTime = InsertList;
                    Dispatcher.Invoke(CompleteUserAttributeProgress);
                }
                else
                {
                    // CompleteUserAttributeProgressWithoutData is the signal for when no rows were produced.
                    dateCollectionTime = InsertList;
                    Dispatcher.Invoke(CompleteUserAttributeProgressWithoutData);
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught further in, such as a parse failure, a bulk copy error
                // or a failed reload, ends up here, and then neither completion signal is sent.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
            }
            finally
            {
                try
                {
                    bool MFA = Valuestore.UseMFA;
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
                }
            }
        }
    }
}
