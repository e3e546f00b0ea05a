/*
 * Builds a flat table of users and their licence service plans from Microsoft Graph and stores it
 * in the window's cache database. GenerateUserAttributeData defines the columns on dbTableLicense.
 * Only when recordsTable is empty, it reads the tenant's subscribed SKUs and every page of users,
 * then joins each user's assigned plans to the SKU plans to add one row per plan and licence. It
 * then writes the rows to SQL Server by bulk copy, or row by row to an OLE DB or SQLite store
 * chosen from the type of Connection, and reloads recordsTable from the written table. The three
 * small handlers show progress and the collection time through Dispatcher.Invoke, and
 * dateCollectionTime is set before either completing handler is invoked.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Pelvera.ReportServices;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using System.Management.Automation;
using Microsoft.Exchange.WebServices.Data;
using System.Globalization;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.OleDb;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using Microsoft.SharePoint.Client.UserProfiles;
using System.Linq;
using System.Net;
using System.Windows.Forms.Integration;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ItemUserPicker.xaml
    /// </summary>
    public partial class ItemUserPicker : Window
    {
        /// <summary>
        /// Runs the whole collect-and-store pass. Failures in setup, the HTTP calls or the store
        /// branches fall to the outer catch, which logs them and returns. Failures for a single
        /// SKU, user, plan or row are logged and skipped, so one bad item does not stop the rest.
        /// </summary>
        private void GenerateUserAttributeData()
        {
            try
            {
                // The table must not already hold these columns: a duplicate name throws, and the
                // outer catch ends the method before anything is fetched. The order matters,
                // because SqlBulkCopy without mappings matches destination columns by position,
                // and the OLE DB and SQLite inserts list the columns in this order.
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

                // Stays null if the conversion throws. The timestamp is taken once, so every row
                // from this call carries the same Current Date.
                object DateCollectionDateTime = null;
                try
                {
                    DateTime date = DateTime.Now;
                    // The invariant MM/dd/yyyy HH:mm:ss text drops fractions of a second, so
                    // 14:05:09.734 becomes 14:05:09, before ConvertValueToDbtype turns it back
                    // into a DateTime-typed value.
                    DateCollectionDateTime = ConvertValueToDbtype(date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch
                {

                }
                // Graph is queried only when recordsTable holds no rows; otherwise no rows are
                // added here and the method goes straight to the row-count check below.
                if (recordsTable.Rows.Count == 0)
                {
                    // Invoke blocks until the window's dispatcher thread has shown the progress
                    // bar, since those controls belong to that thread.
                    Dispatcher.Invoke(new Action(ShowUserAttributeProgress));

                    // Sets the destination table for this fetch; the store branches below read
                    // tableName.
                    tableName = "Cache_UserAttributeMailbox";

                    var result = string.Empty;
                    RootObject rootobj = new RootObject();

                    // The token goes on the client's default headers, so the SKU request and every
                    // users page share it.
                    string AccesToken = MailSuite.Support.Common.GetAuthResult();

                    var client = new HttpClient();

                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AccesToken);
                    //GetLicense Info
                    string tenantName = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    // Blocking on .Result keeps the calls in sequence: the SKU list is complete
                    // before any user is matched against it.
                    HttpResponseMessage response = client.GetAsync(tenantName, HttpCompletionOption.ResponseContentRead).Result;

                    // A failed status is only logged, and the body is still parsed below, so a
                    // body that is not a JSON object makes JObject.Parse throw into the outer
                    // catch, and the method ends there.
                    var tempResult = System.Web.HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                    try
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", response.ReasonPhrase);
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", tempResult);
                        }
                    }
                    catch
                    {

                    }

                    // The body is parsed as it is, so any escaped character inside a JSON string
                    // value keeps its escape.
                    dynamic LicensObj = JObject.Parse(tempResult);
                    // Flattens the SKUs into one entry per SKU and service plan, with the SKU's
                    // fields copied onto each entry. For example, two SKUs with 3 and 5 plans give
                    // 8 entries. The same servicePlanId can appear under several SKUs.
                    List<LicensePropertyBag> LicenceList = new List<LicensePropertyBag>();
                    foreach (var Value in LicensObj["value"])
                    {
                        try
                        {
                            foreach (var items in Value["servicePlans"])
                            {
                                // A plan that fails to copy is logged and skipped, and the SKU's
                                // other plans are still added.
                                try
                                {
                                    LicensePropertyBag MobObj = new LicensePropertyBag();
                                    MobObj.appliesTo = Value.appliesTo;
                                    MobObj.capabilityStatus = Value.capabilityStatus;
                                    MobObj.consumedUnits = Value.consumedUnits;
                                    MobObj.id = Value.id;
                                    MobObj.PrepaidUnitsEnabled = Value.prepaidUnits.enabled;
                                    MobObj.PrepaidUnitsSuspended = Value.prepaidUnits.suspended;
                                    MobObj.PrepaidUnitsWarning = Value.prepaidUnits.warning;
                                    MobObj.provisioningStatus = items.provisioningStatus;
                                    MobObj.serviceappliesTo = items.appliesTo;
                                    MobObj.servicePlanId = items.servicePlanId;
                                    MobObj.servicePlanName = items.servicePlanName;
                                    MobObj.skuId = Value.skuId;
                                    MobObj.skuPartNumber = Value.skuPartNumber;
                                    LicenceList.Add(MobObj);
                                }
                                catch(Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers - foreach", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                        }
                    }


                    // Users are read from the beta endpoint, one page per request.
                    string url = Valuestore.AzureResourceUrl + "/beta/users";
                    RootObject rootobjt = new RootObject();

                    List<PropertyBag> AzureProperty = new List<PropertyBag>();
                    // The first pass uses url, because rootobjt starts with an empty nextPage.
                    // Each later pass follows the nextPage from the previous response, and the
                    // loop ends when a page comes back without one. With three pages, request 1
                    // goes to url, requests 2 and 3 go to the returned links, and the loop stops
                    // after page 3.
                    do
                    {
                        if (!string.IsNullOrEmpty(rootobjt.nextPage))
                            url = rootobjt.nextPage;
                        response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                        var tempResulttempResult = response.Content.ReadAsStringAsync().Result;

                        try
                        {
                            // A failed page is logged, but its body is still deserialized, and the
                            // loop then depends on that page's nextPage.
                            if (!response.IsSuccessStatusCode)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", response.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", tempResulttempResult);
                            }
                        }
                        catch
                        {

                        }

                        // Each page replaces rootobjt, so only the latest page's nextPage drives
                        // the loop, while its users are appended to AzureProperty.
                        rootobjt = JsonConvert.DeserializeObject<RootObject>(tempResulttempResult);
                        foreach (PropertyBag prop in rootobjt.value)
                        {
                            try
                            {
                                AzureProperty.Add(prop);
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                            }
                        }
                    } while (!string.IsNullOrEmpty(rootobjt.nextPage));


                    // Joins each user to the flattened SKU list. The casts to List<object> throw
                    // for any other runtime type, and that user is then logged under "- 3" and
                    // skipped.
                    foreach (PropertyBag prop in AzureProperty)
                    {
                        try
                        {
                            // Users with at least one assigned plan get one row per matched plan
                            // and SKU; users with none get a single unlicensed row in the else
                            // branch.
                            if (((List<object>)prop.assignedPlans).Count > 0)
                            {
                                // Collects the skuIds of the licences the user holds, used below
                                // to keep only SKU entries the user has. If parsing fails midway,
                                // the ids read so far are kept.
                                List<string> ParentLicence = new List<string>();
                                try
                                {
                                    foreach (object _license in ((List<object>)prop.assignedLicenses))
                                    {
                                        dynamic LicensObj1 = JObject.Parse(_license.ToString());
                                        // skuId.Value takes the raw string out of the JValue, so
                                        // ParentLicence holds plain ids that compare directly with
                                        // _lic.skuId.
                                        ParentLicence.Add(LicensObj1.skuId.Value);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", ex.Message);
                                }

                                foreach (var planes in ((List<object>)prop.assignedPlans))
                                {
                                    try
                                    {
                                        // Each plan object is parsed again from its JSON text, and
                                        // PlanId is compared exactly, case included.
                                        dynamic PlanObj = JObject.Parse(planes.ToString());
                                        string PlanId = PlanObj.servicePlanId;
                                        // Finds every SKU entry carrying this plan id and keeps
                                        // those whose SKU is in ParentLicence. Example: plan P
                                        // sits in SKUs A and B and the user holds only A, so one
                                        // row for A; if the user held both, P would give two rows.
                                        foreach (var _lic in LicenceList.Where(x => x.servicePlanId == PlanId).Cast<LicensePropertyBag>().ToList())
                                        {
                                            try
                                            {
                                                if (ParentLicence.Contains(_lic.skuId))
                                                {
                                                    // Lookups by column name fall back to a
                                                    // case-insensitive match, so "First Name", "Last
                                                    // Name" and "Usage Location" land in the "First
                                                    // name", "Last name" and "Usage location" columns
                                                    // defined above.
                                                    DataRow dr = dbTableLicense.NewRow();
                                                    dr["Display name"] = prop.displayName;
                                                    dr["E-mail address"] = prop.userPrincipalName;
                                                    dr["Distinguished Name"] = "";
                                                    // Alias repeats displayName and ObjectType repeats
                                                    // userPrincipalName; Distinguished Name is left
                                                    // empty.
                                                    dr["Alias"] = prop.displayName;
                                                    dr["Identity"] = prop.id;
                                                    dr["ObjectType"] = prop.userPrincipalName;
                                                    dr["Recipient Type"] = prop.userType;
                                                    dr["First Name"] = prop.givenName;
                                                    dr["Last Name"] = prop.surname;
                                                    dr["Department"] = prop.department;
                                                    dr["Title"] = prop.jobTitle;
                                                    // Is Licensed follows assignedLicenses, not
                                                    // assignedPlans.
                                                    if (((List<object>)prop.assignedLicenses).Count > 0)
                                                    {
                                                        dr["Is Licensed"] = "Yes";
                                                    }
                                                    else
                                                    {
                                                        dr["Is Licensed"] = "No";
                                                    }
                                                    dr["Licenses"] = _lic.skuPartNumber;
                                                    dr["Service Name"] = _lic.servicePlanName;
                                                    // Service Type holds the SKU id, next to the SKU
                                                    // part number in Licenses.
                                                    dr["Service Type"] = _lic.skuId;
                                                    dr["Service Status"] = _lic.provisioningStatus;
                                                    dr["City"] = prop.city;
                                                    dr["State"] = prop.state;
                                                    dr["Country"] = prop.country;
                                                    dr["Usage Location"] = prop.usageLocation;
                                                    dr["Created Date"] = prop.createdDateTime;
                                                    // Both columns get the local time at which the row
                                                    // is built, not a value read from the user.
                                                    dr["Last Password Change"] = DateTime.Now;
                                                    dr["Last Logon"] = DateTime.Now;
                                                    // Every row from this call gets the same
                                                    // sessionIndex + 1 and the timestamp taken at the
                                                    // start.
                                                    dr["Session Index"] = sessionIndex + 1;
                                                    dr["Current Date"] = DateCollectionDateTime;
                                                    dr["Context Login"] = "";
                                                    dbTableLicense.Rows.Add(dr);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 1", ex.Message);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 2", ex.Message);
                                    }
                                }
                            }
                            else
                            {
                                // Unlicensed users fill only name, mail, department, usage
                                // location and the session and date columns. Licenses and the
                                // service columns are set to empty strings, and the other columns
                                // stay null.
                                DataRow dr = dbTableLicense.NewRow();
                                dr["Display name"] = prop.displayName;
                                dr["First Name"] = prop.givenName;
                                dr["Last name"] = prop.surname;
                                dr["E-mail address"] = prop.userPrincipalName;
                                dr["Department"] = prop.department;
                                dr["Is Licensed"] = "No";
                                dr["Usage Location"] = prop.usageLocation;
                                dr["Licenses"] = "";
                                dr["Service Type"] = "";
                                dr["Service Name"] = "";
                                dr["Service Status"] = "";
                                dr["Session Index"] = sessionIndex + 1;
                                dr["Current Date"] = DateCollectionDateTime;
                                dbTableLicense.Rows.Add(dr);
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message);

                        }
                    }
                }
                // Storing runs whenever the table has rows, wherever they came from; with none,
                // only the collection time is shown.
                if (dbTableLicense.Rows.Count > 0)
                {
                    // The store is chosen from the connection's type name as ToString returns it,
                    // for example System.Data.SqlClient.SqlConnection. A SQLiteConnection's name
                    // does not contain "sqlconnection", so it falls to the last branch.
                    if (Connection.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection tempConnection = (SqlConnection)Connection;
                        try
                        {

                            // Open throws if the connection is already open. The empty catch lets
                            // either state continue, and a real failure to open surfaces at the
                            // first command.
                            tempConnection.Open();
                        }
                        catch
                        {

                        }

                        using (SqlBulkCopy s = new SqlBulkCopy(tempConnection))
                        {
                            // Sends rows in batches of 100, with no time limit (0 means no
                            // timeout). With no column mappings, columns are matched by position.
                            s.BatchSize = 100;
                            s.BulkCopyTimeout = 0;
                            // For the ExchangeMailboxSize report the destination is forced to the
                            // cache table; otherwise it is whatever tableName holds, which this
                            // method sets only in the fetch branch.
                            if (Reports != (int)ReportList.ExchangeMailboxSize)
                                s.DestinationTableName = tableName;
                            else
                            {
                                tableName = "Cache_UserAttributeMailbox";
                                s.DestinationTableName = tableName;
                            }
                            s.WriteToServer(dbTableLicense);
                        }
                        // Reloads recordsTable from the table just written, through the
                        // dbo-qualified name.
                        recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), tempConnection, "");
                    }
                    else if (Connection.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection tempConnection = (OleDbConnection)Connection;

                        try
                        {
                            tempConnection.Open();
                        }
                        catch
                        {


                        }

                        // Inserts one row per command, with no transaction around them; a failing
                        // row is logged and the rest continue.
                        foreach (DataRow drevents in dbTableLicense.Rows)
                        {
                            try
                            {
                                StringBuilder sqlTxt = new StringBuilder();
                                if (Reports == (int)ReportList.ExchangeMailboxSize)
                                {
                                    tableName = "Cache_UserAttributeMailbox";

                                }
                                sqlTxt.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sqlTxt.Append("(");
                                foreach (DataColumn drCol in dbTableLicense.Columns)
                                {
                                    try
                                    {
                                        sqlTxt.Append(string.Format("[{0}], ", drCol.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                // Removes the comma of the trailing ", " and leaves the space:
                                // "[a], [b], " becomes "[a], [b] " before ")" closes the list.
                                sqlTxt.Remove(sqlTxt.Length - 2, 1);
                                sqlTxt.Append(")");

                                sqlTxt.Append(" VALUES (");
                                List<object> fieldValues = new List<object>();
                                foreach (DataColumn drCol in dbTableLicense.Columns)
                                {
                                    // Every value is sent as text, and an empty string, which
                                    // includes a null cell's ToString, becomes DBNull.
                                    string tempValue = drevents[drCol.ColumnName].ToString();
                                    if (tempValue == "")
                                        tempValue = null;
                                    fieldValues.Add((object)tempValue ?? DBNull.Value);
                                    // OLE DB parameters are positional, so fieldValues must stay
                                    // in the same order as the column list above.
                                    sqlTxt.Append("?, ");
                                }
                                sqlTxt.Remove(sqlTxt.Length - 2, 1);
                                var strSql = sqlTxt.Append(")").ToString();
                                // Collapses doubled brackets, so a name already in brackets ends
                                // up single-bracketed: tableName "[Cache_X]" gives "[[Cache_X]]",
                                // which becomes "[Cache_X]". Only names are affected, because the
                                // values travel as parameters.
                                if (strSql.ToLower().Contains("[["))
                                {
                                    strSql = strSql.Replace("[[", "[");
                                }
                                if (strSql.ToLower().Contains("]]"))
                                {
                                    strSql = strSql.Replace("]]", "]");
                                }

                                OleDbCommand cmd = new OleDbCommand(strSql, tempConnection);
                                foreach (object fieldValue in fieldValues)
                                {
                                    // OLE DB ignores the "?" names; only the order of the Add
                                    // calls matters.
                                    cmd.Parameters.AddWithValue("?", fieldValue);
                                }

                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                            }
                        }
                        // Reloads recordsTable from the table just written.
                        recordsTable = getRecordsFromMdb(tableName, tempConnection, "");
                    }
                    else
                    {
                        SQLiteConnection tempConnection = (SQLiteConnection)Connection;
                        try
                        {

                            tempConnection.Open();
                        }
                        catch
                        {


                        }
                        // The inserts run between BeginTransaction and Commit on the same
                        // connection, so the rows that succeed are committed together.
                        SQLiteTransaction trans = tempConnection.BeginTransaction();
                        SQLiteCommand command = tempConnection.CreateCommand();
                        foreach (DataRow drevents in dbTableLicense.Rows)
                        {
                            try
                            {
                                StringBuilder sqlTxt = new StringBuilder();
                                if (Reports == (int)ReportList.ExchangeMailboxSize)
                                {
                                    tableName = "Cache_UserAttributeMailbox";

                                }
                                sqlTxt.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                sqlTxt.Append("(");
                                foreach (DataColumn drCol in dbTableLicense.Columns)
                                {
                                    try
                                    {
                                        sqlTxt.Append(string.Format("[{0}], ", drCol.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                sqlTxt.Remove(sqlTxt.Length - 2, 1);
                                sqlTxt.Append(")");

                                sqlTxt.Append(" VALUES (");
                                // One command is reused, so its parameters are cleared for each
                                // row and @p0, @p1 and so on restart at zero to match this row's
                                // columns. The 26 columns give @p0 to @p25.
                                command.Parameters.Clear();
                                int paramIndex = 0;
                                foreach (DataColumn drCol in dbTableLicense.Columns)
                                {
                                    string tempValue = drevents[drCol.ColumnName].ToString();
                                    if (tempValue == "")
                                        tempValue = null;
                                    string paramName = "@p" + paramIndex;
                                    command.Parameters.AddWithValue(paramName, (object)tempValue ?? DBNull.Value);
                                    sqlTxt.Append(string.Format("{0}, ", paramName));
                                    paramIndex++;
                                }
                                sqlTxt.Remove(sqlTxt.Length - 2, 1);
                                var strSql = sqlTxt.Append(")").ToString();
                                if (strSql.ToLower().Contains("[["))
                                {
                                    strSql = strSql.Replace("[[", "[");
                                }
                                if (strSql.ToLower().Contains("]]"))
                                {
                                    strSql = strSql.Replace("]]", "]");
                                }
                                command.CommandText = strSql;
                                command.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {

                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);

                            }
                        }
                        // Commits after the loop, including when some rows were skipped; the
                        // command is disposed only after all rows are written.
                        trans.Commit();
                        command.Dispose();
                        recordsTable = getRecordsFromSqlite(tableName, tempConnection, "");
                    }
                    // dateCollectionTime is set before Invoke, so the handler reads this call's
                    // timestamp.
                    dateCollectionTime = DateCollectionDateTime;
                    Dispatcher.Invoke(new Action(CompleteUserAttributeProgress));
                }
                else
                {
                    dateCollectionTime = DateCollectionDateTime;
                    Dispatcher.Invoke(new Action(CompleteUserAttributeProgressWithoutData));
                }

            }
            catch (Exception ex)
            {
                // Logs any failure not caught closer in; when the failure comes before them, the
                // completion handlers are skipped.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", ex.Message);

            }
        }

        /// <summary>
        /// The user attribute collection's progress: loading, then the collection time with or
        /// without data.
        /// </summary>
        private void ShowUserAttributeProgress()
        {
            // Indeterminate mode shows activity without a percentage, since no count is reported.
            Userprogrssbar.Visibility = Visibility.Visible;
            Userprogrssbar.IsIndeterminate = true;
            lblLoadingText.Visibility = Visibility.Visible;
            lblLoadingText.Content = "Loading user attributes...";
        }

        /// <summary>
        /// Neither completion handler hides the progress bar or the loading text; both only show
        /// the collection time.
        /// </summary>
        private void CompleteUserAttributeProgress()
        {
            // Reads dateCollectionTime, which the caller assigns just before invoking this
            // handler.
            lblDataCollectionTime.Content = dateCollectionTime.ToString();
        }

        private void CompleteUserAttributeProgressWithoutData()
        {
            // Shows the same text as the handler with data; only the branch that invokes it
            // differs.
            lblDataCollectionTime.Content = dateCollectionTime.ToString();
        }
    }
}
