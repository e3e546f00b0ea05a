/*
 * Builds a per-user license report and stores it in the page's configured database. When
 * recordsTable is empty, it fetches every subscribed SKU with its service plans and every user
 * page from Microsoft Graph. It then joins each user's assigned plans to those SKUs to fill the
 * shared dbTableLicense. Any rows are then bulk-copied or inserted into tableName through the SQL
 * Server, OLE DB or SQLite connection held in Connection, and recordsTable is reloaded from that
 * table. Each path ends by stamping dateCollectionTime and re-enabling the page's buttons on the
 * UI thread through the Dispatcher.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Windows.Controls;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;
using System.Linq;
using Pelvera.Office.Application.Config;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Logging.UserLog;
using Pelvera.Office.Application.Logging.PerformanceLog;
using Pelvera.Office.Application.Util;
using Common = MailSuite.Support.Common;


namespace IxneVio
{
    public partial class PgUserConversation : Page
    {
        /// <summary>
        /// Runs blocking HTTP and database calls, so UI controls are reached only through
        /// Dispatcher.Invoke. It reads the shared fields recordsTable, Connection, Reports,
        /// sessionIndex, Count and tableName, and writes dbTableLicense, recordsTable, tableName
        /// and dateCollectionTime. Every failure ends in a log entry rather than an exception to
        /// the caller.
        /// </summary>
        private void GenerateUserAttributeData()
        {
            try
            {
                #region Initialize the temp memory table

                // These columns are added on every call, so dbTableLicense must arrive without
                // them. A repeated name throws, and the outer catch logs it and ends the method.
                // Their order is also the column order sent by SqlBulkCopy and the INSERT
                // statements below.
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

                // Bookkeeping columns that are not taken from Graph: the collection session and
                // the time of this run.
                dbTableLicense.Columns.Add("Context Login");
                dbTableLicense.Columns.Add("Session Index");
                dbTableLicense.Columns.Add("Current Date"); 

                // Stays null if formatting or conversion fails, and that null is then written to
                // every row's Current Date and to dateCollectionTime.
                object currdate = null;
                try
                {
                    DateTime date = DateTime.Now;
                    // The invariant culture pins the text to a month/day/year 24-hour form, so
                    // ConvertValueToDbtype gets the same input on any machine locale.
                    string DateString = date.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    currdate = ConvertValueToDbtype(DateString, "System.DateTime");
                }
                catch
                {

                }
                #endregion

                // Graph is queried only when no cached records were loaded. Otherwise
                // dbTableLicense stays empty and the method goes straight to the no-rows branch at
                // the end.
                if (recordsTable.Rows.Count == 0)
                {
                    // Puts the progress bar into determinate mode and relabels the report button
                    // before the long fetch starts. The same block runs again once the data is
                    // saved.
                    Dispatcher.Invoke((Action)(() =>
            {
                if (Count > 0)
                {
                    progBar.Maximum = Count; progBar.IsIndeterminate = false;
                    btnGenerateReport.Content = Common.GetResourceValue("Withdraw");

                }
                btnAction.IsEnabled = true;
            }));
                    // Fetched data always goes to this cache table. The persistence code below
                    // only overrides tableName when Reports is 5.
                    tableName = "Cache_UserAttributeMailbox";

                    #region HttpCall

                    // Every Graph request below reuses this one HttpClient and its bearer header.
                    string accesstoken = MailSuite.Support.Common.GetAuthResult();
                    var client = new HttpClient();

                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accesstoken);
                 
                    // Blocks on .Result. The body is read before the status check so a failed call
                    // can log both the reason phrase and the payload.
                    string url = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    var response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                    var result = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                    try
                    {
                        // A failed status is only logged. Parsing still runs on the error body,
                        // and a body without a "value" array throws, which the outer catch logs.
                        if (!response.IsSuccessStatusCode)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", response.ReasonPhrase);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", result);
                        }
                    }
                    catch { }

                    // The response is HTML-decoded before parsing. Its backslashes are kept, so
                    // any JSON escape inside a value stays intact.
                    dynamic GraphProperty = Newtonsoft.Json.Linq.JObject.Parse(result);

                    List<MailSuite.Support.GraphProperties.LicensePropertyBag> Licenselist = new List<MailSuite.Support.GraphProperties.LicensePropertyBag>();

                    // Flattens SKUs into one LicensePropertyBag per service plan. A SKU with three
                    // plans yields three entries that share its skuId, skuPartNumber, unit counts
                    // and prepaid flags.
                    foreach (var getvalue in GraphProperty["value"])
                    {
                        try
                        {
                            // A SKU without a servicePlans array throws here and is skipped as a
                            // whole. A single malformed plan is skipped by the inner catch.
                            foreach (var getservices in getvalue["servicePlans"])
                            {
                                try
                                {
                                    MailSuite.Support.GraphProperties.LicensePropertyBag licenseInfo = new MailSuite.Support.GraphProperties.LicensePropertyBag();
                                    {
                                        licenseInfo.appliesTo=getvalue["appliesTo"];
                                        licenseInfo.capabilityStatus=getvalue["capabilityStatus"];
                                        licenseInfo.consumedUnits=getvalue["consumedUnits"];
                                        licenseInfo.id=getvalue["id"];
                                        // Reads the nested prepaidUnits object. If that object is
                                        // missing, the entry is not added.
                                        licenseInfo.PrepaidUnitsEnabled=getvalue["prepaidUnits"]["enabled"];
                                        licenseInfo.PrepaidUnitsSuspended = getvalue["prepaidUnits"]["suspended"];
                                        licenseInfo.PrepaidUnitsWarning = getvalue["prepaidUnits"]["warning"];
                                        licenseInfo.provisioningStatus=getservices["provisioningStatus"];
                                        licenseInfo.serviceappliesTo = getservices["appliesTo"];
                                        licenseInfo.servicePlanId=getservices["servicePlanId"];
                                        licenseInfo.servicePlanName=getservices["servicePlanName"];
                                        licenseInfo.skuId=getvalue["skuId"];
                                        licenseInfo.skuPartNumber=getvalue["skuPartNumber"];
                                        Licenselist.Add(licenseInfo);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers - foreach", ex.Message);
                                }
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                        }
                        
                    }

                    // The beta endpoint is used for users. Unlike the SKU body, this response is
                    // deserialized without HTML-decoding.
                    string uri = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users";
                    var prop = new MailSuite.Support.GraphProperties.RootObject();
                    var PropertyList = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                    
                    // Follows Graph paging: each pass loads one page, and its nextPage link
                    // becomes the next request URI until a page comes back without one.
                    do
                    {
                        if (!string.IsNullOrEmpty(prop.nextPage))
                        {
                            uri = prop.nextPage;
                        }
                        var usersResponse = client.GetAsync(uri, HttpCompletionOption.ResponseContentRead).Result;
                        var usersBody = usersResponse.Content.ReadAsStringAsync().Result;
                       
                        try
                        {
                            if (!usersResponse.IsSuccessStatusCode)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", usersResponse.ReasonPhrase);
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", usersBody);
                            }
                        }
                        catch { }
                        
                        // Deserializing replaces prop, so the loop condition checks the nextPage
                        // of the page just read. A null or non-JSON body makes prop.value or
                        // prop.nextPage throw, which the outer catch logs, and the users are never
                        // written.
                        prop = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(usersBody);

                        foreach (var getvalue in prop.value)
                        {
                            try
                            {
                                PropertyList.Add(getvalue);
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                            }
                        }
                    }
                    while (!string.IsNullOrEmpty(prop.nextPage));
           
                    // Users with assigned plans add one row per matching plan and SKU pair. Users
                    // without any add a single unlicensed row.
                    foreach (MailSuite.Support.GraphProperties.PropertyBag user in PropertyList)
                    {
                        try
                        {
                            // A user whose assignedPlans is null throws here, and the catch at the
                            // end of this loop logs it and moves on to the next user.
                            if (user.assignedPlans.Count > 0)
                            {
                                // Holds the skuIds of the licenses the user actually owns, so
                                // plans reached through SKUs the user does not hold can be
                                // filtered out.
                                List<string> parentlicense = new List<string>();
                                try
                                {
                                    foreach (var licenses in user.assignedLicenses)
                                    {
                                        // Each license is round-tripped through its JSON text so
                                        // its skuId can be read dynamically. If one fails, the
                                        // skuIds collected so far are kept.
                                        dynamic assignedlicense = Newtonsoft.Json.Linq.JObject.Parse(licenses.ToString());
                                        parentlicense.Add(assignedlicense["skuId"].Value);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", ex.Message);
                                }
                                // The plan's servicePlanId is matched against every flattened SKU
                                // entry. The same plan can appear in several SKUs.
                                foreach (var plan in user.assignedPlans)
                                {
                                    try
                                    {
                                        dynamic assignedplans = Newtonsoft.Json.Linq.JObject.Parse(plan.ToString());
                                        string planId = assignedplans["servicePlanId"];
                                        foreach (MailSuite.Support.GraphProperties.LicensePropertyBag property in Licenselist.Cast<MailSuite.Support.GraphProperties.LicensePropertyBag>().Where(x => x.servicePlanId == planId).ToList())
                                        {
                                            try
                                            {
                                                // Keeps only the SKUs the user holds. Example: plan
                                                // P is part of SKUs A and B and the user owns only
                                                // A, so one row is written for A. If the user owns
                                                // both, P produces two rows.
                                                if (parentlicense.Contains(property.skuId))
                                                {
                                                    var dr = dbTableLicense.NewRow();
                                                    dr["Display name"] = user.displayName;
                                                    dr["E-mail address"] = user.userPrincipalName;
                                                    dr["Distinguished Name"] = "";
                                                    dr["Alias"] = user.displayName;
                                                    dr["Identity"]=user.id;
                                                    dr["ObjectType"] = user.userPrincipalName;
                                                    dr["Recipient Type"] = user.userType;
                                                    // DataRow lookups fall back to a case-insensitive
                                                    // match, so "First Name", "Last Name" and "Usage
                                                    // Location" reach the columns declared as "First
                                                    // name", "Last name" and "Usage location".
                                                    dr["First Name"] = user.givenName;
                                                    dr["Last Name"] = user.surname;
                                                    dr["Department"] = user.department;
                                                    dr["Title"] = user.jobTitle;
                                                    // Checks the user's license list, not the current
                                                    // SKU match. A row gets "Yes" whenever the user has
                                                    // at least one assigned license.
                                                    if (user.assignedLicenses.Count > 0)
                                                    {
                                                        dr["Is Licensed"] = "Yes";
                                                    }
                                                    else
                                                    {
                                                        dr["Is Licensed"] = "No";
                                                    }
                                                    dr["Licenses"] = property.skuPartNumber;
                                                    dr["Service Name"] = property.servicePlanName;
                                                    // The Service Type column receives the SKU id, and
                                                    // Licenses receives its part number.
                                                    dr["Service Type"] = property.skuId;
                                                    dr["Service Status"] = property.provisioningStatus;
                                                    dr["City"] = user.city;
                                                    dr["State"] = user.state;
                                                    dr["Country"] = user.country;
                                                    dr["Usage Location"] = user.usageLocation;
                                                    dr["Created Date"] = user.createdDateTime;
                                                    // Graph does not supply these values here, so they
                                                    // are stored as database nulls.
                                                    dr["Last Password Change"] = DBNull.Value;
                                                    dr["Last Logon"] = DBNull.Value;
                                                    // Rows are tagged with the session after
                                                    // sessionIndex, matching the unlicensed rows below.
                                                    dr["Session Index"] = sessionIndex + 1;
                                                    dr["Current Date"] = currdate;
                                                    dr["Context Login"] = "";
                                                    dbTableLicense.Rows.Add(dr);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 1", ex.Message);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 2", ex.Message);
                                    }
                                }
                            }
                            
                            else
                            {
                                // Unlicensed users get one row. Columns not set here stay null and
                                // are sent as DBNull by every insert path.
                                var drs = dbTableLicense.NewRow();
                                drs["Display name"] = user.displayName;
                                drs["First Name"] = user.givenName;
                                drs["Last name"] = user.surname;
                                drs["E-mail address"] = user.userPrincipalName;
                                drs["Department"] = user.department;
                                drs["Is Licensed"] = "No";
                                drs["Usage Location"] = user.usageLocation;
                                drs["Licenses"] = "";
                                drs["Service Type"] = "";
                                drs["Service Name"] = "";
                                drs["Service Status"] = "";
                                drs["Session Index"] = sessionIndex + 1;
                                drs["Current Date"] = currdate;
                                dbTableLicense.Rows.Add(drs);

                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);
                        }
                        
                    }

                    #endregion
                } 
                // Runs in both cases: after a fresh fetch, or with an empty table when cached
                // records already existed, in which case nothing is written.
                if (dbTableLicense.Rows.Count > 0)
                {
                    // Picks the provider from the text of the connection object, which for these
                    // classes includes the type name. Anything that is neither SQL Server nor OLE
                    // DB is cast to SQLiteConnection.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection con = (SqlConnection)Connection;
                        try
                        {
                            // Open errors are ignored, for example when the connection is already
                            // open. A connection that really failed then throws in the write step,
                            // and the outer catch logs it.
                            con.Open();
                        }
                        catch
                        {

                        }
                        // Without column mappings, SqlBulkCopy matches columns by position, so the
                        // destination table must list its columns in the order added above.
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(con))
                        {
                            // Sends rows in batches of 100. A timeout of zero removes the time
                            // limit for large tenants.
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;
                            // Report 5 always writes to the cache table. Other reports use
                            // tableName as it stands, which the fetch branch has already set to
                            // the same name.
                            if (Reports != 5)
                            {
                                bulkCopy.DestinationTableName = tableName;
                            }
                            else
                            {
                                tableName = "Cache_UserAttributeMailbox";
                                bulkCopy.DestinationTableName = tableName;
                            }
                            bulkCopy.WriteToServer(dbTableLicense);
                        }
                       
                        // Reloads the records from the table just written, schema-qualified as
                        // dbo, so the page shows what the server stored.
                        recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), con);
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        // OLE DB inserts row by row without a transaction, so rows that failed are
                        // logged and skipped while earlier rows remain.
                        OleDbConnection con = (OleDbConnection)Connection;
                        try
                        {
                            con.Open();
                        }
                        catch
                        {

                        }
                        // Each row gets its own INSERT. Its text is rebuilt from the column list
                        // every time, which keeps any Reports override in step with the current
                        // tableName.
                        foreach (DataRow row in dbTableLicense.Rows)
                        {
                            try
                            {
                                StringBuilder insertCmd = new StringBuilder();
                                if (Reports == 5)
                                {
                                    tableName = "Cache_UserAttributeMailbox";
                                }
                                // If tableName already has brackets, the result starts with "[[".
                                // The replacements further down collapse doubled brackets back to
                                // single ones.
                                insertCmd.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                insertCmd.Append("(");

                                foreach (DataColumn dc in dbTableLicense.Columns)
                                {
                                    try
                                    {
                                        insertCmd.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                // Removes the trailing comma and leaves the space. Example:
                                // "[Context Login], " becomes "[Context Login] " before the
                                // closing parenthesis.
                                insertCmd.Remove(insertCmd.Length - 2, 1);
                                insertCmd.Append(")");
                                insertCmd.Append(" VALUES (");

                                List<object> insertValues = new List<object>();
                                foreach (DataColumn dc in dbTableLicense.Columns)
                                {
                                    // Every value is sent as text. DBNull and empty strings both
                                    // become DBNull, and dates are converted to strings using the
                                    // current culture.
                                    string val = row[dc.ColumnName].ToString();
                                    if (val == "")
                                        val = null;
                                    insertValues.Add((object)val ?? DBNull.Value);
                                    insertCmd.Append("?, ");
                                }
                                insertCmd.Remove(insertCmd.Length - 2, 1);
                                insertCmd.Append(")");
                                string commandtext = insertCmd.ToString();
                                // Collapses brackets that tableName or a column name already
                                // carried. Example: a table named "[Cache]" gives "INSERT INTO
                                // [[Cache]] ", which becomes "[Cache]".
                                if (commandtext.ToLower().Contains("[["))
                                {
                                    commandtext = commandtext.Replace("[[", "[");
                                }
                                if (commandtext.ToLower().Contains("]]"))
                                {
                                    commandtext = commandtext.Replace("]]", "]");
                                }
                                // OLE DB binds "?" placeholders by position, so the @p names are
                                // only labels. The parameters must be added in the same column
                                // order used for the placeholders.
                                OleDbCommand cmdInsert = new OleDbCommand(commandtext, con);
                                for (int i = 0; i < insertValues.Count; i++)
                                {
                                    cmdInsert.Parameters.AddWithValue("@p" + i, insertValues[i]);
                                }
                                cmdInsert.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                            }
                        }
                        // Reloads from the same table through the OLE DB reader.
                        recordsTable = getRecordsFromMdb(tableName, con);
                    }
                    else //For sqlite
                    {
                        // The SQLite path mirrors the OLE DB one, but uses named parameters and
                        // one transaction around all rows.
                        SQLiteConnection con = (SQLiteConnection)Connection;
                        try
                        {
                            con.Open();
                        }
                        catch
                        {

                        }
                        // Wrapping every row in one transaction saves a disk commit per insert.
                        // Rows whose insert fails are logged and skipped, and the others are still
                        // committed.
                        SQLiteTransaction tr = con.BeginTransaction();
                        // A single command object is reused for every row, which is why its
                        // parameters are cleared for each one.
                        SQLiteCommand cmd = con.CreateCommand();
                        foreach (DataRow row in dbTableLicense.Rows)
                        {
                            try
                            {
                                StringBuilder insertCmd = new StringBuilder();
                                if (Reports == 5)
                                {
                                    tableName = "Cache_UserAttributeMailbox";
                                }
                                insertCmd.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                insertCmd.Append("(");

                                foreach (DataColumn dc in dbTableLicense.Columns)
                                {
                                    try
                                    {
                                        insertCmd.Append(string.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                insertCmd.Remove(insertCmd.Length - 2, 1);
                                insertCmd.Append(")");
                                insertCmd.Append(" VALUES (");

                                // Clears the previous row's parameters so the @p names can be
                                // reused without duplicates.
                                cmd.Parameters.Clear();
                                int paramIndex = 0;
                                foreach (DataColumn dc in dbTableLicense.Columns)
                                {
                                    string val = row[dc.ColumnName].ToString();
                                    if (val == "")
                                        val = null;
                                    // Example: the first column binds @p0, and the 26th binds
                                    // @p25. The same name is written into the VALUES list, so
                                    // names and values stay aligned.
                                    string paramName = "@p" + paramIndex++;
                                    cmd.Parameters.AddWithValue(paramName, (object)val ?? DBNull.Value);
                                    insertCmd.Append(string.Format("{0}, ", paramName));
                                }
                                insertCmd.Remove(insertCmd.Length - 2, 1);
                                insertCmd.Append(")");
                                string commandtext = insertCmd.ToString();
                                if (commandtext.ToLower().Contains("[["))
                                {
                                    commandtext = commandtext.Replace("[[", "[");
                                }
                                if (commandtext.ToLower().Contains("]]"))
                                {
                                    commandtext = commandtext.Replace("]]", "]");
                                }
                                cmd.CommandText = commandtext;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                            }
                        }
                        // Commits after the loop, so all inserted rows become visible at once.
                        tr.Commit();
                        cmd.Dispose();
                        recordsTable = getRecordsFromSQLite(tableName, con);
                    }
                    // Records when this data was collected. It is null if the date conversion at
                    // the start failed.
                    dateCollectionTime = currdate;
                    // Re-enables the action button on the UI thread once the records are saved and
                    // reloaded.
                    Dispatcher.Invoke((Action)(() =>
                    {
                        if (Count > 0)
                        {
                            progBar.Maximum = Count; progBar.IsIndeterminate = false;
                            btnGenerateReport.Content = Common.GetResourceValue("Withdraw");

                        }
                        btnAction.IsEnabled = true;
                    }));
                }
                else
                {
                    // No rows to write: either cached records were already present or no users
                    // produced rows. The UI is still released so the page does not stay locked.
                    dateCollectionTime = currdate;
                    Dispatcher.Invoke((Action)(() =>
                    {
                        if (Count > 0)
                        {
                            progBar.Maximum = Count; progBar.IsIndeterminate = false;
                            btnGenerateReport.Content = Common.GetResourceValue("Withdraw");
                        }
                        btnAction.IsEnabled = true;

                    }));
                }
            }
            catch (Exception ex)
            {
                // Catches anything the inner handlers let through, such as a column added twice, a
                // failed token request, an unreadable JSON body or a write to a closed connection.
                // The UI buttons are then left as they were before this call.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);
            }
        }
    }
}
