/*
 * Pulls tenant licence and user data from the Graph API, flattens it into rows of user and
 * licensed service plan, and stores those rows in a cache table through SQL Server, OLE DB or
 * SQLite. The subscribed SKUs are fetched first and expanded into SKU and service-plan pairs. User
 * pages are then followed until no next page remains, and each user's assigned plans are matched
 * against those pairs. The method shares window state: dtLicenseUsers collects rows,
 * dtGetAttribute both gates the fetch and receives the reloaded cache table, and TblAdName,
 * Reports, SessionIndex and _connectionstring decide where and how rows are written.
 */
using System;
using System.Windows;
using System.Data.SqlClient;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Net.Http;
using Newtonsoft.Json;
using MailSuite.Support.GraphProperties;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Web;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the license-per-user table and writes it to the cache table in whichever database
        /// _connectionstring points at. Each user gets one row per assigned service plan, or one
        /// unlicensed row if they have no plans. The fetch from Graph runs only while
        /// dtGetAttribute is empty. Otherwise no rows are built, and only StartDate and the
        /// processing-date label are refreshed.
        /// </summary>
        private void GetLicenseInfoUsers()
        {
            // Any exception that escapes the inner handlers lands in the outer catch at the end,
            // which logs it and abandons the rest of the method, including the database write and
            // the StartDate update.
            try
            {
                // These 26 columns define the row shape for every writer below. SqlBulkCopy with
                // no column mappings matches columns by position, so the destination table must
                // list its columns in this same order.
                dtLicenseUsers.Columns.Add("Display name");
                dtLicenseUsers.Columns.Add("E-mail address");
                dtLicenseUsers.Columns.Add("Distinguished Name");
                dtLicenseUsers.Columns.Add("Alias");
                dtLicenseUsers.Columns.Add("Identity");
                dtLicenseUsers.Columns.Add("ObjectType");
                dtLicenseUsers.Columns.Add("Recipient Type");
                dtLicenseUsers.Columns.Add("First name");
                dtLicenseUsers.Columns.Add("Last name");
                dtLicenseUsers.Columns.Add("Department");
                dtLicenseUsers.Columns.Add("Title");
                dtLicenseUsers.Columns.Add("Is Licensed");
                dtLicenseUsers.Columns.Add("Licenses");
                dtLicenseUsers.Columns.Add("Service Name");
                dtLicenseUsers.Columns.Add("Service Type");
                dtLicenseUsers.Columns.Add("Service Status");
                dtLicenseUsers.Columns.Add("City");
                dtLicenseUsers.Columns.Add("State");
                dtLicenseUsers.Columns.Add("Country");
                dtLicenseUsers.Columns.Add("Usage location");
                dtLicenseUsers.Columns.Add("Created Date");
                dtLicenseUsers.Columns.Add("Last Password Change");
                dtLicenseUsers.Columns.Add("Last Logon");
                dtLicenseUsers.Columns.Add("Context Login");
                dtLicenseUsers.Columns.Add("Session Index");
                dtLicenseUsers.Columns.Add("Current Date");
                // If the conversion throws, the empty catch leaves dt null, and every row's
                // Current Date and StartDate then carry that null.
                object dt = null;
                try
                {
                    var datetime = DateTime.Now;
                    // The timestamp is formatted month first with a 24-hour clock under the
                    // invariant culture, so the text passed to convertvaluetodbtype does not
                    // depend on the machine's regional settings.
                    dt = convertvaluetodbtype(datetime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }
                // A loaded dtGetAttribute means the cache is already filled. Because
                // dtGetAttribute is reloaded from the cache table after a successful write, later
                // calls skip the network work.
                if (dtGetAttribute.Rows.Count == 0)
                {
                    // Dispatcher.Invoke runs the progress-bar and label changes synchronously on
                    // the window's thread, so this method can run on a worker thread without
                    // touching WPF controls directly.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        pbStatus.Visibility = Visibility.Visible; pbStatus.IsIndeterminate = true; lblStatus.Visibility = Visibility.Visible;
                        lblStatus.Content = "Loading user attributes...";
                    }));

                    // The cache table name is fixed here before any writer runs. The Reports != 5
                    // branch of the bulk copy below then uses this value unchanged.
                    TblAdName = "Cache_UserAttributeMailbox";
                    string accessToken = MailSuite.Support.Common.GetAuthResult();
                    // One client carries the bearer token for both the SKU request and every user
                    // page request. Each call blocks on .Result until the whole body has been
                    // read.
                    var client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                    string requestString = MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";

                    // The body is HTML-decoded before parsing, so entity text such as &amp; inside
                    // the payload becomes the literal character.
                    var response = client.GetAsync(requestString, HttpCompletionOption.ResponseContentRead).Result;
                    string json = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                    try
                    {
                        // A failed status is only logged, and parsing goes ahead on the error
                        // body. If that body has no "value" array, the foreach below throws and
                        // the outer catch ends the method.
                        if (!response.IsSuccessStatusCode)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", response.ReasonPhrase);
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", json);
                        }
                    }
                    catch { }
                    // The whole body is parsed as it is, so an escaped character inside a JSON
                    // string value is decoded.
                    dynamic graphdata = JObject.Parse(json);
                    // lstLicense holds one entry for each pair of SKU and service plan. For
                    // example, 2 SKUs with 3 plans each give 6 entries, and each entry repeats its
                    // SKU's id, part number and prepaid unit counts.
                    List<MailSuite.Support.GraphProperties.LicensePropertyBag> lstLicense = new List<MailSuite.Support.GraphProperties.LicensePropertyBag>();
                    foreach (var graph in graphdata["value"])
                    {
                        // A SKU whose servicePlans cannot be read is logged and skipped. Its plans
                        // then never match any user below, so users holding it get fewer rows.
                        try
                        {
                            foreach (var graphserivce in graph["servicePlans"])
                            {
                                // A failure on a single plan is logged and only that pair is
                                // dropped. The other plans of the same SKU are still added.
                                try
                                {
                                    MailSuite.Support.GraphProperties.LicensePropertyBag AddLicense = new MailSuite.Support.GraphProperties.LicensePropertyBag();
                                    AddLicense.appliesTo = graph.appliesTo;
                                    AddLicense.capabilityStatus = graph.capabilityStatus;
                                    AddLicense.consumedUnits = graph.consumedUnits;
                                    AddLicense.id = graph.id;
                                    AddLicense.PrepaidUnitsEnabled = graph.prepaidUnits.enabled;
                                    AddLicense.PrepaidUnitsSuspended = graph.prepaidUnits.suspended;
                                    AddLicense.PrepaidUnitsWarning = graph.prepaidUnits.warning;
                                    AddLicense.provisioningStatus = graphserivce.provisioningStatus;
                                    AddLicense.serviceappliesTo = graphserivce.appliesTo;
                                    AddLicense.servicePlanId = graphserivce.servicePlanId;
                                    AddLicense.servicePlanName = graphserivce.servicePlanName;
                                    AddLicense.skuId = graph.skuId;
                                    AddLicense.skuPartNumber = graph.skuPartNumber;
                                    lstLicense.Add(AddLicense);
                                }
                                catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers - foreach", ex.Message); }
                            }
                        }
                        catch (Exception err) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", err.Message); }
                    }
                    // The first pass uses the base users URL because finaloutput.nextPage starts
                    // empty. Each later pass follows the next-page link from the previous
                    // response, and the loop ends on the first page that returns no link.
                    string url = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users";
                    var finaloutput = new RootObject();
                    var lstpropertyBag = new List<PropertyBag>();
                    do
                    {
                        if (!string.IsNullOrEmpty(finaloutput.nextPage)) { url = finaloutput.nextPage; }
                        response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                        var result = response.Content.ReadAsStringAsync().Result;
                        string text = result;
                        try
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", response.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", text);
                            }
                        }
                        catch { }
                        // Each user page is deserialized with its escape sequences left intact.
                        finaloutput = JsonConvert.DeserializeObject<RootObject>(text);
                        // Users from every page are gathered into lstpropertyBag before any row is
                        // built, so all pages are fetched even when later row building fails.
                        foreach (var item in finaloutput.value)
                        {

                            try
                            {
                                lstpropertyBag.Add(item);
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                            }
                        }

                    } while (!string.IsNullOrEmpty(finaloutput.nextPage));
                    foreach (var item in lstpropertyBag)
                    {
                        try
                        {
                            // If assignedPlans is not a List<Object>, the as-cast yields null and
                            // .Count throws. The catch at the end of this user logs it, and no row
                            // is written for that user.
                            if ((item.assignedPlans as List<Object>).Count > 0)
                            {
                                // parentAssignedLicense collects the skuIds the user actually
                                // holds. A plan is reported only through a SKU in this list.
                                var parentAssignedLicense = new List<string>();
                                try
                                {
                                    // Each licence object is re-serialized and parsed as JSON to
                                    // read its skuId. If one fails, the skuIds read before it are
                                    // kept and the rest are lost.
                                    foreach (var license in (item.assignedLicenses as List<Object>))
                                    {
                                        dynamic parentlicense = JObject.Parse(license.ToString());
                                        parentAssignedLicense.Add(parentlicense.skuId.Value);
                                    }
                                }
                                catch (Exception err) { ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfouser - getparentlicense", err.Message); }
                                foreach (var plans in (item.assignedPlans as List<Object>))
                                {
                                    try
                                    {
                                        dynamic timeslot = JObject.Parse(plans.ToString());
                                        string planId = timeslot.servicePlanId;
                                        // The same servicePlanId can appear under several SKUs, so
                                        // this filter can return several pairs. For example, plan
                                        // P sits in SKUs A and B but the user holds only A: both
                                        // pairs match here, but only the A pair passes the check
                                        // below and produces a row.
                                        var filterservice = lstLicense.Cast<LicensePropertyBag>().Where(a => a.servicePlanId == planId).ToList();
                                        foreach (var service in filterservice)
                                        {
                                            try
                                            {
                                                if (parentAssignedLicense.Contains(service.skuId))
                                                {
                                                    // The DataTable resolves "First Name", "Last Name"
                                                    // and "Usage Location" to the columns added as
                                                    // "First name", "Last name" and "Usage location",
                                                    // because a column lookup falls back to a
                                                    // case-insensitive match when only one column fits.
                                                    var data = dtLicenseUsers.NewRow();
                                                    data["Display name"] = item.displayName;
                                                    data["E-mail address"] = item.userPrincipalName;
                                                    data["Distinguished Name"] = "";
                                                    data["Alias"] = item.displayName;
                                                    data["Identity"] = item.id;
                                                    data["ObjectType"] = item.userPrincipalName;
                                                    data["Recipient Type"] = item.userType;
                                                    data["First Name"] = item.givenName;
                                                    data["Last Name"] = item.surname;
                                                    data["Department"] = item.department;
                                                    data["Title"] = item.jobTitle;
                                                    if ((item.assignedLicenses as List<Object>).Count > 0)
                                                    {
                                                        data["Is Licensed"] = "Yes";
                                                    }
                                                    else
                                                    {
                                                        data["Is Licensed"] = "No";
                                                    }
                                                    data["Licenses"] = service.skuPartNumber;
                                                    data["Service Name"] = service.servicePlanName;
                                                    data["Service Type"] = service.skuId;
                                                    data["Service Status"] = service.provisioningStatus;
                                                    data["City"] = item.city;
                                                    data["State"] = item.state;
                                                    data["Country"] = item.country;
                                                    data["Usage Location"] = item.usageLocation;
                                                    data["Created Date"] = item.createdDateTime;
                                                    data["Last Password Change"] = DBNull.Value;
                                                    data["Last Logon"] = DBNull.Value;
                                                    // Every row built in this run carries SessionIndex +
                                                    // 1. SessionIndex itself is not changed in this
                                                    // method.
                                                    data["Session Index"] = SessionIndex + 1;
                                                    data["Current Date"] = dt;
                                                    data["Context Login"] = "";
                                                    dtLicenseUsers.Rows.Add(data);
                                                }
                                            }
                                            catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 1", ex.Message); }
                                        }
                                    }
                                    catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 2", ex.Message); }
                                }
                            }
                            else
                            {
                                // A user with no assigned plans gets exactly one row, with blank
                                // licence and service columns. Columns not set here, such as
                                // Identity, Title and City, stay DBNull.
                                var data = dtLicenseUsers.NewRow();
                                data["Display name"] = item.displayName;
                                data["First Name"] = item.givenName;
                                data["Last name"] = item.surname;
                                data["E-mail address"] = item.userPrincipalName;
                                data["Department"] = item.department;
                                data["Is Licensed"] = "No";
                                data["Usage Location"] = item.usageLocation;
                                data["Licenses"] = "";
                                data["Service Type"] = "";
                                data["Service Name"] = "";
                                data["Service Status"] = "";
                                data["Session Index"] = SessionIndex + 1;
                                data["Current Date"] = dt;
                                dtLicenseUsers.Rows.Add(data);

                            }
                        }
                        catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, "getlicenseinfousers - 3", ex.Message); }
                    }
                }
                // When no rows were built, the write is skipped but StartDate is still refreshed
                // in the else branch.
                if (dtLicenseUsers.Rows.Count > 0)
                {
                    // The provider is chosen from the connection object's ToString text, which for
                    // these ADO.NET connections is the type name. Anything that is neither
                    // SqlConnection nor OleDbConnection is cast to SQLiteConnection, and an
                    // InvalidCastException ends in the outer catch.
                    if (_connectionstring.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection con = (SqlConnection)_connectionstring;
                        try
                        {
                            // Open errors are swallowed, so a connection that is already open is
                            // reused as it is. A connection that truly cannot open fails later, at
                            // the first write.
                            con.Open();
                        }
                        catch { }
                        using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(con))
                        {
                            // Rows go to the server in batches of 100, and a timeout of 0 lets the
                            // bulk copy run with no time limit.
                            sqlBulkCopy.BatchSize = 100;
                            sqlBulkCopy.BulkCopyTimeout = 0;
                            if (Reports != 5)
                            {
                                sqlBulkCopy.DestinationTableName = TblAdName;
                            }
                            else
                            {
                                TblAdName = "Cache_UserAttributeMailbox";
                                sqlBulkCopy.DestinationTableName = TblAdName;
                            }
                            sqlBulkCopy.WriteToServer(dtLicenseUsers);
                        }
                        // Reloading dtGetAttribute from the table just written makes the gate at
                        // the top skip the Graph fetch on the next call.
                        dtGetAttribute = GetRecordsFromSQL(String.Format("[dbo].[{0}]", TblAdName), con, "");
                    }
                    else if (_connectionstring.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection con = (OleDbConnection)_connectionstring;
                        try
                        {
                            con.Open();
                        }
                        catch { }
                        foreach (DataRow dr in dtLicenseUsers.Rows)
                        {
                            try
                            {
                                StringBuilder sbInsertQuery = new StringBuilder();
                                // Reports == 5 forces the cache table name again for every row,
                                // overriding any other value TblAdName may hold.
                                if (Reports == 5)
                                {
                                    TblAdName = "Cache_UserAttributeMailbox";
                                }
                                sbInsertQuery.Append(String.Format("INSERT INTO [{0}] ", TblAdName));
                                sbInsertQuery.Append("(");
                                foreach (DataColumn dc in dtLicenseUsers.Columns)
                                {
                                    try
                                    {
                                        sbInsertQuery.Append(String.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                                }
                                // This strips the trailing comma but keeps the space: "[a], [b], "
                                // becomes "[a], [b] " before ")" is appended.
                                sbInsertQuery.Remove(sbInsertQuery.Length - 2, 1);
                                sbInsertQuery.Append(")");
                                sbInsertQuery.Append(" VALUES (");
                                List<object> values = new List<object>();
                                foreach (DataColumn dc in dtLicenseUsers.Columns)
                                {
                                    // Both empty strings and DBNull cells, whose ToString is "",
                                    // are stored as NULL. Every other value is sent as its string
                                    // form and left to the database to convert.
                                    string temp = dr[dc.ColumnName].ToString();
                                    if (temp == "")
                                    {
                                        temp = null;
                                    }
                                    values.Add((object)temp ?? DBNull.Value);
                                    // OLE DB binds "?" placeholders by position, not by name, so
                                    // the values list must stay in the same column order as the
                                    // column list built above.
                                    sbInsertQuery.Append("?, ");
                                }
                                sbInsertQuery.Remove(sbInsertQuery.Length - 2, 1);
                                sbInsertQuery.Append(")");

                                string insertQuery = sbInsertQuery.ToString();
                                // Doubled brackets are collapsed so that an already bracketed name
                                // still yields valid SQL. For example, a TblAdName of "[T]" wraps
                                // to "[[T]]" and is reduced back to "[T]".
                                if (insertQuery.ToLower().Contains("[["))
                                {
                                    insertQuery = insertQuery.Replace("[[", "[");
                                }
                                if (insertQuery.ToLower().Contains("]]"))
                                {
                                    insertQuery = insertQuery.Replace("]]", "]");
                                }
                                OleDbCommand cmd = new OleDbCommand(insertQuery, con);
                                for (int i = 0; i < values.Count; i++)
                                {
                                    // The names "@p0", "@p1" and so on only label the parameters.
                                    // Their order in the collection is what fills the "?" markers.
                                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                        }
                        dtGetAttribute = GetRecordsFromMDB(TblAdName, con, "");
                    }
                    else
                    {
                        SQLiteConnection con = (SQLiteConnection)_connectionstring;
                        try
                        {
                            con.Open();
                        }
                        catch { }
                        // All inserts run inside a single transaction that is committed once after
                        // the loop. Rows whose insert threw are logged and left out, and the
                        // successful rows are still committed.
                        SQLiteTransaction transaction = con.BeginTransaction();
                        // One command is reused for every row. Its parameters are cleared at the
                        // start of each row so the @p names can be bound again.
                        SQLiteCommand cmd = con.CreateCommand();
                        foreach (DataRow dr in dtLicenseUsers.Rows)
                        {
                            try
                            {
                                StringBuilder sbInsertQuery = new StringBuilder();
                                if (Reports == 5)
                                {
                                    TblAdName = "Cache_UserAttributeMailbox";
                                }
                                sbInsertQuery.Append(String.Format("INSERT INTO [{0}] ", TblAdName));
                                sbInsertQuery.Append("(");
                                foreach (DataColumn dc in dtLicenseUsers.Columns)
                                {
                                    try
                                    {
                                        sbInsertQuery.Append(String.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                                }
                                sbInsertQuery.Remove(sbInsertQuery.Length - 2, 1);
                                sbInsertQuery.Append(")");
                                sbInsertQuery.Append(" VALUES (");
                                cmd.Parameters.Clear();
                                int paramIndex = 0;
                                foreach (DataColumn dc in dtLicenseUsers.Columns)
                                {
                                    string temp = dr[dc.ColumnName].ToString();
                                    if (temp == "")
                                    {
                                        temp = null;
                                    }
                                    // Unlike the OLE DB path, SQLite binds by name, so each @pN
                                    // placeholder in the text is paired with the parameter of the
                                    // same name added here.
                                    string paramName = "@p" + paramIndex++;
                                    cmd.Parameters.AddWithValue(paramName, (object)temp ?? DBNull.Value);
                                    sbInsertQuery.Append(String.Format("{0}, ", paramName));
                                }
                                sbInsertQuery.Remove(sbInsertQuery.Length - 2, 1);
                                sbInsertQuery.Append(")");
                                string insertQuery = sbInsertQuery.ToString();
                                if (insertQuery.ToLower().Contains("[["))
                                {
                                    insertQuery = insertQuery.Replace("[[", "[");
                                }
                                if (insertQuery.ToLower().Contains("]]"))
                                {
                                    insertQuery = insertQuery.Replace("]]", "]");
                                }
                                cmd.CommandText = insertQuery;
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message); }
                        }
                        transaction.Commit();
                        cmd.Dispose();
                        // The cache is reloaded here as in the other two branches, so the next
                        // call skips the fetch.
                        dtGetAttribute = GetRecordsFromSQLite(TblAdName, con, "");
                    }
                    // StartDate takes the timestamp stamped on the rows, and the last-updated
                    // label is refreshed on the window's thread.
                    StartDate = dt;
                    Dispatcher.Invoke(new Action(() => { lblLastUpdatedTime.Content = StartDate.ToString(); }));
                }
                else
                {
                    // On this path no rows were written, yet StartDate and the label still move to
                    // the current time.
                    StartDate = dt;
                    Dispatcher.Invoke(new Action(() => { lblLastUpdatedTime.Content = StartDate.ToString(); }));
                }
            }
            catch (Exception err) { ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateUserAttributeData()", err.Message); }
        }
    }
}
