/*
 * Builds per-user last-login reports from audit rows and stores audit rows in report tables in SQL
 * Server or a SQLite file. BuildLastLoginReport groups audit rows by user and keeps each user's
 * latest event. It then calls LoadGraphUsers, which pages through a users endpoint and appends
 * principal names to the shared emailAddresses list, so that users with no event still get a
 * placeholder row. GetAuditDataAsync fetches RowData through GetFromRestAPI. CreateReportTables
 * creates or widens a per-workload table, and WriteRowsToSql or WriteRowsToSqlite inserts each row
 * into a table named from its Workload, skipping identities already stored. Nearly every step logs
 * its exceptions and carries on, so callers get partial tables, false or empty results rather than
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using MailSuite.Support;
using GraphProperties = MailSuite.Support.GraphProperties;
using Newtonsoft.Json;
using AuditTaskRunner;
using static Pelvera.Office.Application.Logging.ErrorLog;
using IxneVio.Audit;
using System.Globalization;

namespace AuditTaskRunner
{
    public partial class AuditTaskRunner : Form
    {

        #region CRMX Reports Functionality

        #region Aggregated ReportData 
        /// <summary>
        /// Expects dt to have UserId, CreationTime and EventDetails columns. Groups are keyed on
        /// the lowercased UserId, so "Ann" and "ann" form one group, shown with the spelling of the
        /// group's first row. The date and time columns hold text taken from the largest
        /// CreationTime. An exception thrown while computing a group's values happens inside the
        /// foreach header, outside the per-row try, so it reaches the outer catch and ends the
        /// whole report there.
        /// </summary>
        internal DataTable BuildLastLoginReport(DataTable dt)
        {
            // Label written with every log entry this method makes, so its errors can be found in
            // the log.
            var ActiveStatus = "GetAggregatedLastLoginTable";
            List<string> users = new List<string>();
            var DataTable = new DataTable();
            try
            {
                // All four columns are untyped and hold strings; no date arithmetic is done on the
                // result table.
                DataTable.Columns.Add("User Name");
                DataTable.Columns.Add("Last Modified Date");
                DataTable.Columns.Add("Last Modified Time");
                DataTable.Columns.Add("EventDetails");
                // Max compares the raw cell objects, so DateTime cells compare chronologically but
                // string cells compare as text. The string form is split on spaces and only parts
                // 0 and 1 are kept: "d 9:00:00 AM" gives date "d" and time "9:00:00", and the
                // AM/PM part is dropped. EventDetails comes from the same latest row, reached by
                // sorting the group descending.
                foreach (var list in dt.AsEnumerable().GroupBy(x => x["UserId"].ToString().ToLower()).Select(g => new { UserName = g.First()["UserId"].ToString(), EventDate = (g.Max(x => x["CreationTime"]).ToString().Split(' '))[0], EventTime = (g.Max(x => x["CreationTime"]).ToString().Split(' '))[1], EventDetails = g.OrderByDescending(x => x["CreationTime"]).First()["EventDetails"].ToString() }))
                {
                    try
                    {
                        // Runs once per user group, so the report has one row for each distinct
                        // case-insensitive UserId before the directory users are added.
                        DataRow dr = DataTable.NewRow();
                        dr["User Name"] = list.UserName;
                        dr["Last Modified Date"] = list.EventDate;
                        dr["Last Modified Time"] = list.EventTime;
                        dr["EventDetails"] = list.EventDetails;
                        DataTable.Rows.Add(dr);
                        // Marks the row as unchanged right away; nothing in this method reads the
                        // table's row states.
                        DataTable.AcceptChanges();
                        // This stores the casing of the first row; the check below compares
                        // names ignoring case, so each user is listed once.
                        users.Add(list.UserName);
                    }
                    catch (Exception ex)
                    {
                        // A row that fails to fill is logged and skipped, and the remaining groups
                        // still go into the report.
                        ActiveErrorLogWriter.WriteToLog(logSource, ActiveStatus, ex.Message);
                    }
                }

                //Get all users and update the report datatable with no password changed recently
                LoadGraphUsers();
                foreach (var user in emailAddresses)
                {
                    try
                    {
                        // The comparison ignores case, so a directory name that differs only in
                        // case from an audit UserId gets no placeholder. A name missing from the
                        // audit rows gets the placeholder text in the date column and empty time
                        // and details.
                        if (!users.Contains(user, StringComparer.OrdinalIgnoreCase))
                        {
                            DataRow dr = DataTable.NewRow();
                            dr["User Name"] = user;
                            dr["Last Modified Date"] = "Password not changed Recently";
                            dr["Last Modified Time"] = "";
                            dr["EventDetails"] = "";
                            DataTable.Rows.Add(dr);
                            DataTable.AcceptChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, ActiveStatus, ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, ActiveStatus, ex.Message);
            }
            // Returned even after a logged failure, so it can hold only the rows built before the
            // exception.
            return DataTable;
        }
        #endregion


        #region Getting all Result

        /// <summary>
        /// Returns the text after the first "SiteUrl:" up to the next CRLF. For example,
        /// "A:1\r\nSiteUrl:abc\r\nB:2" gives "abc". No trimming is done, so "SiteUrl: abc" keeps
        /// the leading space. If the marker is missing, or no CRLF follows it, the input comes back
        /// unchanged. A null input throws in IndexOf, which is logged, and null is returned.
        /// </summary>
        private string ExtractSiteUrl(string result)
        {
            try
            {
                string Site = @"SiteUrl:";
                if (Site.Equals(@"SiteUrl:"))
                {
                    int Index = result.IndexOf(Site);
                    if (Index != -1)
                    {
                        string ChangedName = result.Substring(Index + Site.Length);
                        int EndIndex = ChangedName.IndexOf("\r\n");
                        if (EndIndex >= 0)
                        {
                            result = ChangedName.Substring(0, EndIndex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("NamedReports", "getclientcontext", ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Same extraction as ExtractSiteUrl, but for the "ObjectId:" marker. For example,
        /// "ObjectId:42\r\n" gives "42". A missing marker or a missing CRLF returns the input
        /// unchanged.
        /// </summary>
        private string ExtractObjectId(string result)
        {
            try
            {
                string Site = @"ObjectId:";
                if (Site.Equals(@"ObjectId:"))
                {
                    int Index = result.IndexOf(Site);
                    if (Index != -1)
                    {
                        string ChangedName = result.Substring(Index + Site.Length);
                        int EndIndex = ChangedName.IndexOf("\r\n");
                        if (EndIndex >= 0)
                        {
                            result = ChangedName.Substring(0, EndIndex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("NamedReports", "getclientcontext", ex.Message);
            }
            return result;
        }

        #endregion

        public void getAllWorkloads()
        {
        }

        #region Date Range Functionality
        /// <summary>
        /// Lazily yields midnight of every day from from.Date through thru.Date, both inclusive,
        /// ignoring the time parts. For example, day 3 at 18:00 through day 5 at 01:00 yields days
        /// 3, 4 and 5. If from falls after thru, nothing is yielded.
        /// </summary>
        public IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }
        #endregion

        #region Getting Users

        /// <summary>
        /// Fills emailAddresses with the userPrincipalName of every user returned by the paged
        /// users endpoint. The request carries a bearer token from Common.GetAuthResult.
        /// </summary>
        private void LoadGraphUsers()
        {
            try
            {
                // The task's user name and stored password are written into the shared Valuestore
                // before the token is requested. The cast requires the profile manager to hand
                // back a NetworkCredential.
                Valuestore.UserName = taskDetails.UserName;
                Valuestore.Password = ((NetworkCredential)ProfileManagerBase.GetNetworkCredentials(taskDetails.UserName)).Password;

                string scope = Common.GetAuthResult();
                HttpClient httpClient = new HttpClient();
                // Every request made through this client, including follow-up pages, sends this
                // Authorization header.
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + scope);
                var BaseUri = Valuestore.AzureResourceUrl + "/beta/users";
                var activitiesList = new GraphProperties.RootObject();
                var extractedProperties = new List<GraphProperties.PropertyBag>();
                // The first pass requests BaseUri, and each later pass requests the nextPage link
                // taken from the previous response. The loop stops at the first response without a
                // nextPage.
                do
                {
                    if (!string.IsNullOrEmpty(activitiesList.nextPage))
                    {
                        BaseUri = activitiesList.nextPage;
                    }
                    // Blocks on .Result until the whole body has been read, so the paging is fully
                    // synchronous.
                    HttpResponseMessage response = httpClient.GetAsync(BaseUri, HttpCompletionOption.ResponseContentRead).Result;
                    // The body is parsed as it is, so JSON escapes such as \" or \n are decoded
                    // into the parsed values.
                    string result = response.Content.ReadAsStringAsync().Result;
                    try
                    {
                        // A failed status is only logged. The body is still deserialized below,
                        // and a body without a value array makes the foreach throw into the outer
                        // catch.
                        if (!response.IsSuccessStatusCode)
                        {
                            ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", response.ReasonPhrase);
                            ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", result);
                        }
                    }
                    catch { }
                    activitiesList = JsonConvert.DeserializeObject<GraphProperties.RootObject>(result);
                    foreach (GraphProperties.PropertyBag principalData in activitiesList.value)
                    {
                        try
                        {
                            extractedProperties.Add(principalData);
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(logSource, "GetLicenseInfoUsers", ex.Message);
                        }
                    }
                }
                while (!string.IsNullOrEmpty(activitiesList.nextPage));
                // Addresses are only added after every page has been read, so a failure on any
                // page leaves emailAddresses unchanged. A null userPrincipalName throws at
                // ToString and stops the loop, keeping the addresses added before it.
                foreach (GraphProperties.PropertyBag usr in extractedProperties)
                {
                    // The object only carries the address to the list; it is not kept.
                    IxneVio.UsersInformation ctnUsers = new IxneVio.UsersInformation();
                    ctnUsers.EmailAddress = usr.userPrincipalName;
                    emailAddresses.Add(ctnUsers.EmailAddress.ToString());
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "Retrieve users", ex.Message);
            }
        }
        #endregion

        #region checkSubscription Start
        /// <summary>
        /// Posts a subscription start request for contentType through an OAuth handler built from
        /// Valuestore and the task credentials. Only status 200 returns true. Any non-success
        /// status makes EnsureSuccessStatusCode throw HttpRequestException, which returns false,
        /// and a 2xx other than 200, such as 201, also returns false. Exception types that are not
        /// caught here, for example from building the Uri, reach the caller.
        /// </summary>
        private Boolean StartAuditSubscription(string contentType, DateTime startTime, int mode, int flags)
        {
            try
            {
                using (var client = new HttpClient(new OAuthMessageHandler(Valuestore.TenantId, Valuestore.ApplicationId, Valuestore.RedirectUrl, taskDetails.UserName, securePassword, startTime, new HttpClientHandler())))
                {
                    try
                    {

                        client.BaseAddress = new Uri(Valuestore.ManagementResourceUrl);
                        // Two-minute timeout. A timeout surfaces through .Result as an
                        // AggregateException and so returns false.
                        client.Timeout = new TimeSpan(0, 2, 0);

                        // string.Format has no placeholders here and just returns the
                        // concatenation. contentType is appended without URL encoding, and the
                        // relative path is resolved against BaseAddress.
                        var action = string.Format("/api/v1.0/" + Valuestore.TenantId + "/activity/feed/subscriptions/start?contentType=" + contentType + "" + "");
                        var request = new HttpRequestMessage(new HttpMethod("POST"), action);

                        // ResponseHeadersRead returns once the headers arrive; only the status
                        // code is used and the body is never read.
                        var response = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result;
                        response.EnsureSuccessStatusCode();

                        var responseCode = (int)response.StatusCode;

                        var responseBody = response.Content;
                        if (responseCode == 200)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    catch (HttpRequestException)
                    {
                        return false;
                    }
                    catch (AggregateException)
                    {
                        return false;
                    }
                }
            }
            catch (WebException ex)
            {
                // Only WebException carries a response body to dispose; the log entry records the
                // exception message.
                if (ex.Response != null)
                {
                    using (var response = ex.Response)
                    {
                        using (var data = new System.IO.StreamReader(response.GetResponseStream()))
                        {
                            var text = data.ReadToEnd();
                            ActiveErrorLogWriter.WriteToLog(logSource, "checkSubscriptionStart", ex.Message);
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region Getting all the actions for creating tables in Database
        /// <summary>
        /// Runs one task factory and collects its rows into a ConcurrentBag. The factory resolves
        /// the log folder, makes sure it exists and then calls GetFromRestAPI with the given
        /// credentials, operation and date strings. ConcurrentBag does not keep insertion order, so
        /// the rows come out in no defined order.
        /// </summary>
        private async Task<ConcurrentBag<RowData>> GetAuditDataAsync(string fromDate, string endDate, string operation, string UserName, string Passwd)
        {
            var ActiveStatus = "BindData";
            var taskBag = new[]
            {
                    new Func<Task<List<RowData>>>(async () =>
                        {
                            try
                            {
                                string logPath="";
                                // The configured log file location is preferred;
                                // Common.getLogFOlder is the fallback when it is null or empty.
                                if(!string.IsNullOrEmpty(Common.GetlogFile("AuditTaskRunner")))
                                {
                                    logPath =Common.GetlogFile("AuditTaskRunner");
                                }
                                else
                                {
                                    logPath = Common.getLogFOlder();
                                }
                                var resultsa = new List<RowData>();
                                // With an empty path no fetch is made, and the empty list is
                                // returned.
                                if (logPath != string.Empty)
                                {
                                    try
                                    {
                                        var logfilepath = logPath;
                                        if (!Directory.Exists(logfilepath))
                                        {
                                            Directory.CreateDirectory(logfilepath);
                                        }
                                        List<RowData> resultas = new List<RowData>();
                                        // operation must be at least six characters long. A
                                        // shorter one makes Substring throw, the catch below logs
                                        // it, and the empty list is returned.
                                        var workload = operation.Substring(6, operation.Length - 6);
                                        string serverResponse = null;
                                        int totalcount = 0;
                                        resultas = (await GetFromRestAPI(UserName, Passwd, operation, fromDate, endDate)).ToList();
                                        resultsa.AddRange(resultas);
                                        await Task.Delay(0);
                                        return resultas.ToList();
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(logSource, "Console", "Exception :" + ex.Message);
                                    }
                                }
                                else
                                {

                                    ActiveErrorLogWriter.WriteToLog(logSource, "Get Audit Reports", "Log File Path is Empty");
                                }
                                return resultsa;

                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, ActiveStatus, ex.Message);
                                return null;
                            }
                        })

                };
            var results = new ConcurrentBag<RowData>();
            // AsParallel may invoke the factories on pool threads. Each returned task is then
            // awaited in array order, and its rows are added to the bag.
            foreach (var item in taskBag.AsParallel().Select(t => t()))
            {
                foreach (var res in await item)
                {
                    results.Add(res);
                }
            }
            return results;
        }
        #endregion

        #region Check the Selected DateRange Table is already Exist
        /// <summary>
        /// Reports whether a row already exists with the same collected date, operations text,
        /// tenant and user list. The flag picks the provider: 0 is OleDb, for which no query runs
        /// and the result stays false; 1 is SQL Server; any other value is SQLite. The table name
        /// is formatted into the SQL, while the four values are passed as parameters.
        /// </summary>
        private bool DateRangeExists(string StartDate, string tableName, object DbCon, int ReportResultsDataBase, string Operations)
        {
            var result = false;
            SqlConnection SqlDbCon = null;
            SQLiteConnection SqlliteDbCon = null;
            var ActiveStatus = "CheckDateRangeExists";
            try
            {
                // For example, selected ids {a, b} give "a,b", and an empty selection is stored
                // and matched as "all". This means the same literal must have been written into
                // UserArray when the rows were stored.
                var Userlist = string.Join(",", selectedUserids);
                if (Userlist == string.Empty)
                {
                    Userlist = "all";
                }
                // The cast only checks the connection type; the OleDb branch runs no query.
                if (ReportResultsDataBase == 0)
                {
                    var MsaDbCon = (OleDbConnection)DbCon;
                }
                else if (ReportResultsDataBase == 1)
                {
                    SqlDbCon = (SqlConnection)DbCon;
                }
                else
                {
                    SqlliteDbCon = (SQLiteConnection)DbCon;
                }
                if (SqlDbCon != null)
                {
                    using (var sqlCmd = new SqlCommand(string.Format("SELECT TOP 1 * FROM [dbo].[{0}] WHERE ([dbo].[{0}].[CollectedDate] = @CollectedDate AND [dbo].[{0}].[OperationsArray] = @OperationsArray AND [dbo].[{0}].[TenantName] = @TenantName AND [dbo].[{0}].[UserArray] = @UserArray)", tableName), SqlDbCon))
                    {
                        sqlCmd.Parameters.AddWithValue("@CollectedDate", StartDate ?? string.Empty);
                        sqlCmd.Parameters.AddWithValue("@OperationsArray", Operations ?? string.Empty);
                        sqlCmd.Parameters.AddWithValue("@TenantName", taskDetails.TenantName ?? string.Empty);
                        sqlCmd.Parameters.AddWithValue("@UserArray", Userlist);
                        try
                        {
                            // ExecuteScalar returns null when no row matches, giving false. When a
                            // row matches, its first column is cast to string, and a cast failure
                            // lands in the catch, which logs and reports false.
                            var RecordsCount = ((string)sqlCmd.ExecuteScalar());

                            if (RecordsCount != null)
                            {
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            result = false;
                            ActiveErrorLogWriter.WriteToLog(logSource, "CheckDateRangeExists", ex.Message);
                        }
                    }
                }
                else if (SqlliteDbCon != null)
                {
                    using (var sqlCmd = new SQLiteCommand(string.Format("SELECT [{0}].[CollectedDate] FROM [{0}] WHERE ([{0}].[CollectedDate] = @CollectedDate AND [{0}].[OperationsArray] = @OperationsArray AND [{0}].[TenantName] = @TenantName AND [{0}].[UserArray] = @UserArray) limit 1", tableName), SqlliteDbCon))
                    {
                        sqlCmd.Parameters.AddWithValue("@CollectedDate", StartDate ?? string.Empty);
                        sqlCmd.Parameters.AddWithValue("@OperationsArray", Operations ?? string.Empty);
                        sqlCmd.Parameters.AddWithValue("@TenantName", taskDetails.TenantName ?? string.Empty);
                        sqlCmd.Parameters.AddWithValue("@UserArray", Userlist);
                        try
                        {
                            // When no row matches, ExecuteScalar returns null and calling ToString
                            // on it throws. The no-match case therefore reaches the catch, which
                            // logs and returns false. A match gives a non-null string and returns
                            // true.
                            var RecordsCount = (sqlCmd.ExecuteScalar()).ToString();

                            if (RecordsCount != null)
                            {
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            result = false;
                            ActiveErrorLogWriter.WriteToLog(logSource, "CheckDateRangeExists", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, ActiveStatus, ex.Message);
            }
            return result;
        }
        #endregion

        #region Create Tables in Database
        /// <summary>
        /// PortNo 1 writes to the tenant's SQL Server report database; any other value writes to a
        /// SQLite file under the log folder. A missing table named WorkLoad is created with nine
        /// fixed columns plus one text column per SchemaList entry. An existing table only gets the
        /// schema columns it lacks. The fixed columns are never re-checked on an existing table.
        /// </summary>
        private void CreateReportTables(int PortNo, List<ColumnsToCreate> SchemaList, string WorkLoad)
        {
            try
            {
                try
                {
                    string tableName = WorkLoad;
                    if (PortNo == 1)
                    {
                        //CodeToStoreDataInSql 
                        SqlConnection SqlDbCon = null;
                        OleDbConnection MsaDbCon = null;
                        SQLiteConnection SqlliteConnection = null;
                        string TempDatabaseName = Common.GetReportDataBaseName(taskDetails.TenantName, "");
                        // The out parameters return all three connection kinds; with mode 1 only
                        // SqlDbCon is checked and used.
                        bool DbCon = Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, TempDatabaseName, out SqlDbCon, out MsaDbCon, out SqlliteConnection, 1, "", "");
                        if (DbCon && SqlDbCon != null && SqlDbCon.State == ConnectionState.Open)
                        {
                            List<string> ExistingTableNames = Common.GetAllTableNamesinDB(SqlDbCon, MsaDbCon, SqlliteConnection, 1);
                            try
                            {
                                // The table is looked up by exact name in the list of existing
                                // names; no escaping is applied to the name in the DDL below.
                                if (!ExistingTableNames.Contains(tableName))
                                {
                                    StringBuilder sqlCmd = new StringBuilder();
                                    // "Creation Date" and "Result Index" are the names the row
                                    // writers map the CreationDate and ResultIndex properties to,
                                    // so inserts line up with these columns.
                                    sqlCmd.Append("[Identity] nvarchar(max),[UserId] nvarchar(max),[Operations] nvarchar(max),[Workload] nvarchar(max),[CurrentDate] nvarchar(max),[CollectedDate] nvarchar(max),[Creation Date] DateTime,[Result Index] int,[EventDetails] nvarchar(max), ");
                                    foreach (ColumnsToCreate colmn in SchemaList)
                                    {
                                        sqlCmd.Append(string.Format("[{0}] nvarchar(max), ", colmn.ColumnName));
                                    }
                                    // Trim drops the trailing space and TrimEnd the comma, so "[A]
                                    // nvarchar(max), [B] nvarchar(max), " becomes "[A]
                                    // nvarchar(max), [B] nvarchar(max)".
                                    var CmdText = sqlCmd.ToString().Trim().TrimEnd(',');
                                    Common.ExecuteQuery(string.Format("create table {0}({1})", tableName, CmdText), SqlDbCon, MsaDbCon, SqlliteConnection, 1, "CreateAuditReportTables");
                                }
                                else
                                {
                                    // Each schema column is checked against the column names the
                                    // table already has; only the missing ones are collected into
                                    // a single ALTER TABLE ADD list.
                                    var columns = GetSqlColumnNames(SqlDbCon, tableName);
                                    StringBuilder sqlCmd = new StringBuilder();
                                    foreach (ColumnsToCreate colmn in SchemaList)
                                    {
                                        if (!columns.Contains(colmn.ColumnName))
                                        {
                                            sqlCmd.Append(string.Format("[{0}] nvarchar(max), ", colmn.ColumnName));
                                        }
                                    }
                                    var CmdText = sqlCmd.ToString().Trim().TrimEnd(',');
                                    // With no missing columns the text is empty and no ALTER
                                    // statement is sent.
                                    if (CmdText != "")
                                        Common.ExecuteQuery(string.Format("alter table {0} add {1}", tableName, CmdText), SqlDbCon, MsaDbCon, SqlliteConnection, 1, "CreateAuditReportTables");
                                }
                            }
                            catch (Exception exp)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "createcommontables", exp.Message);
                            }
                        }
                    }
                    else
                    {
                        //For storing in sql lite 
                        SqlConnection SqlDbCon = null;
                        OleDbConnection MsaDbCon = null;
                        SQLiteConnection SqlliteConnection = null;
                        string DataBasePath = Common.getLogFOlder();
                        try
                        {
                            // For tenant T this gives "<log
                            // folder>\DB\AuditDB\GetAllValues2_T.sqlite", one database file per
                            // tenant.
                            DataBasePath = DataBasePath + "\\DB" + "\\AuditDB" + "\\" + "GetAllValues2_" + taskDetails.TenantName + "" + ".sqlite";
                            bool DbCon = Common.OpenSQLConnection("", "", "", 0, "", out SqlDbCon, out MsaDbCon, out SqlliteConnection, 2, "CreateAuditReportTables", DataBasePath);
                            if (DbCon && SqlliteConnection != null && SqlliteConnection.State == ConnectionState.Open)
                            {
                                List<string> ExistingTableNames = Common.GetAllTableNamesinDB(SqlDbCon, MsaDbCon, SqlliteConnection, 2);
                                if (!ExistingTableNames.Contains(tableName))
                                {
                                    StringBuilder sqlCmd = new StringBuilder();
                                    // SQLite accepts these type names through type affinity:
                                    // nvarchar maps to TEXT affinity, and datetime to NUMERIC.
                                    sqlCmd.Append("[Identity] nvarchar,[UserId] nvarchar,[Operations] nvarchar,[Workload] nvarchar,[CurrentDate] nvarchar,[CollectedDate] nvarchar,[Creation Date] datetime,[Result Index] int,[EventDetails] nvarchar, ");
                                    foreach (ColumnsToCreate colmn in SchemaList)
                                    {
                                        sqlCmd.Append(string.Format("[{0}] nvarchar, ", colmn.ColumnName));
                                    }
                                    string CmdText = sqlCmd.ToString().Trim().TrimEnd(',');
                                    Common.ExecuteQuery(string.Format("create table {0}({1})", tableName, CmdText), SqlDbCon, MsaDbCon, SqlliteConnection, 2, "CreateAuditReportTables");
                                }
                                else
                                {
                                    // Same widening as the SQL Server branch, using the SQLite
                                    // column list of the existing table.
                                    var columns = GetSqliteColumnNames(SqlliteConnection, tableName);
                                    StringBuilder sqlCmd = new StringBuilder();
                                    foreach (ColumnsToCreate colmn in SchemaList)
                                    {
                                        if (!columns.Contains(colmn.ColumnName))
                                        {
                                            sqlCmd.Append(string.Format("[{0}] nvarchar, ", colmn.ColumnName));
                                        }
                                    }
                                    string CmdText = sqlCmd.ToString().Trim().TrimEnd(',');
                                    if (CmdText != "")
                                        Common.ExecuteQuery(string.Format("alter table {0} add {1}", tableName, CmdText), SqlDbCon, MsaDbCon, SqlliteConnection, 2, "CreateAuditReportTables");
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(logSource, "CreateAuditReportTables", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(logSource, "CreateAllRreportsTable", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "CreateTablesInDb", ex.Message);
            }
        }
        #endregion

        #region Write Rows to SQL Database
        /// <summary>
        /// Inserts each row, one statement at a time with no transaction, so rows written before a
        /// failure stay. A failing row is logged, and the loop goes on with the next one. Columns
        /// are the public properties of the row's runtime type, so the target table needs a column
        /// for every property.
        /// </summary>
        private void WriteRowsToSql(ConcurrentBag<RowData> ResultList, SqlConnection SqlCon, string StartDate)
        {
            string Query = string.Empty;
            try
            {
                foreach (RowData Result in ResultList)
                {
                    try
                    {
                        string tableName = Result.Workload;
                        // The workload is mapped to a table name: "SecurityComplianceCenter" goes
                        // to "Generaltbl", "OneDrive" to "SharePointtbl", and for example
                        // "Exchange" to "Exchangetbl".
                        if (tableName == "SecurityComplianceCenter") { tableName = "General"; }
                        else if (tableName == "OneDrive") { tableName = "SharePoint"; }
                        tableName = tableName + "tbl";
                        // A row whose Identity is already stored, as on a re-collected day, is skipped.
                        if (CheckWhetherItemExists(Result.Identity, tableName, null, SqlCon, null))
                        {
                            continue;
                        }
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("INSERT INTO [{0}] ", tableName));
                        sb.Append("(");
                        // The same array drives both the column list and the value list, so the
                        // columns and the @p parameters stay in matching order.
                        PropertyInfo[] PropertyList = Result.GetType().GetProperties();
                        foreach (PropertyInfo PropertyItem in PropertyList)
                        {
                            try
                            {
                                string columnName = string.Empty;
                                if (PropertyItem.Name == "CreationDate")
                                {
                                    columnName = "Creation Date";
                                }
                                else if (PropertyItem.Name == "ResultIndex")
                                {
                                    columnName = "Result Index";
                                }
                                else
                                {
                                    columnName = PropertyItem.Name;
                                }
                                sb.Append(string.Format("[{0}], ", columnName));
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                            }
                        }
                        // Removes the comma before the trailing space, turning "([A], [B], " into
                        // "([A], [B] ".
                        sb.Remove(sb.Length - 2, 1);
                        sb.Append(")");
                        sb.Append(" VALUES (");

                        List<object> values = new List<object>();
                        foreach (PropertyInfo PropertyItem in PropertyList)
                        {
                            object value = PropertyItem.GetValue(Result, null);
                            string tempValue = string.Empty;
                            // Null values and empty strings are both stored as DBNull.
                            if (value == null || value as string == "")
                            {
                                value = null;
                                tempValue = null;
                            }
                            else
                            {
                                tempValue = value.ToString();
                            }
                            if (PropertyItem.PropertyType.FullName == "System.DateTime")
                            {
                                // The value's text is parsed back under the current culture and
                                // rewritten month-first with a 24-hour clock. SQL Server converts
                                // this text into the DateTime column by the session's date format.
                                tempValue = Convert.ToDateTime(tempValue, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }

                            // Parameter names follow the value count, @p0, @p1 and so on, in
                            // property order.
                            sb.Append(string.Format("@p{0}, ", values.Count));
                            values.Add(tempValue != null ? (object)tempValue : DBNull.Value);
                        }
                        sb.Remove(sb.Length - 2, 1);
                        Query = sb.Append(")").ToString();

                        // Any "[[" or "]]" in the finished text is collapsed to a single bracket;
                        // the values are parameters and are not part of the text.
                        if (Query.ToLower().Contains("[["))
                        {
                            Query = Query.Replace("[[", "[");
                        }
                        if (Query.ToLower().Contains("]]"))
                        {
                            Query = Query.Replace("]]", "]");
                        }

                        var SqlCmd = new SqlCommand(Query, SqlCon);
                        for (int i = 0; i < values.Count; i++)
                        {
                            // Each value is bound by name; DBNull stands for the null and empty
                            // values set above.
                            SqlCmd.Parameters.AddWithValue("@p" + i, values[i]);
                        }
                        SqlCmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, "CreateSqlTable", ex.Message);
                        ActiveErrorLogWriter.WriteToLog(logSource, "CreateSqlTable", new[] { ex.Message, (ex.InnerException != null) ? ex.InnerException.Message : "" });
                    }
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "CreateSqlTable", ex.Message);
                ActiveErrorLogWriter.WriteToLog(logSource, "CreateSqlTable", new[] { ex.Message, (ex.InnerException != null) ? ex.InnerException.Message : "" });
            }
        }
        #endregion

        #region Write Rows to Sqllite Database
        /// <summary>
        /// Inserts every row through one reused command inside one transaction, committed after the
        /// loop. A row that throws is logged and skipped without undoing the others. If something
        /// fails outside the per-row try, the transaction is disposed without a commit, and the
        /// uncommitted inserts are rolled back. Rows with an empty Workload are skipped.
        /// </summary>
        private void WriteRowsToSqlite(ConcurrentBag<RowData> ResultList, SQLiteConnection Con)
        {
            var querydata = string.Empty;
            try
            {
                // Logs the total number of rows before writing, including rows that will later be
                // skipped.
                ActiveErrorLogWriter.WriteToLog(logSource, "binddata-Total-count", new object[] { ResultList.Count });
                using (var cmd = new SQLiteCommand(Con))
                {
                    using (var transaction = Con.BeginTransaction())
                    {
                        // The command is bound to the transaction once, and every insert below
                        // runs in it.
                        cmd.Transaction = transaction;
                        foreach (RowData Result in ResultList)
                        {
                            try
                            {
                                string tableName = Result.Workload;
                                if (tableName != string.Empty)
                                {
                                    // Same workload-to-table mapping as the SQL Server writer, so
                                    // both stores use the same table names.
                                    if (tableName == "SecurityComplianceCenter") { tableName = "General"; }
                                    else if (tableName == "OneDrive") { tableName = "SharePoint"; }
                                    tableName = tableName + "tbl";
                                    // A row whose Identity is already stored, as on a re-collected day, is skipped.
                                    if (CheckWhetherItemExists(Result.Identity, tableName, null, null, Con))
                                    {
                                        continue;
                                    }
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                    sb.Append("(");
                                    PropertyInfo[] PropertyList = Result.GetType().GetProperties();
                                    foreach (PropertyInfo PropertyItem in PropertyList)
                                    {
                                        try
                                        {
                                            string columnName = string.Empty;
                                            if (PropertyItem.Name == "CreationDate")
                                            {
                                                columnName = "Creation Date";
                                            }
                                            else if (PropertyItem.Name == "ResultIndex")
                                            {
                                                columnName = "Result Index";
                                            }
                                            else
                                            {
                                                columnName = PropertyItem.Name;
                                            }
                                            sb.Append(string.Format("[{0}], ", columnName));
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                        }
                                    }
                                    sb.Remove(sb.Length - 2, 1);
                                    sb.Append(")");
                                    sb.Append(" VALUES (");

                                    List<object> values = new List<object>();
                                    foreach (PropertyInfo PropertyItem in PropertyList)
                                    {
                                        object value = PropertyItem.GetValue(Result, null);
                                        string tempValue = string.Empty;
                                        if (value == null || value as string == "")
                                        {
                                            value = null;
                                            tempValue = null;
                                        }
                                        else
                                        {
                                            tempValue = value.ToString();
                                        }
                                        // SQLite keeps dates as text: sortable, as the reports compare them
                                        if (PropertyItem.PropertyType.FullName == "System.DateTime")
                                        {
                                            // Dates are written as "yyyy-MM-dd HH:mm:ss" with the
                                            // invariant culture, unlike the month-first text used
                                            // for SQL Server.
                                            tempValue = Convert.ToDateTime(tempValue, CultureInfo.CurrentCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                        }

                                        sb.Append(string.Format("@p{0}, ", values.Count));
                                        values.Add(tempValue != null ? (object)tempValue : DBNull.Value);
                                    }
                                    sb.Remove(sb.Length - 2, 1);
                                    var query = sb.Append(")").ToString();
                                    if (query.ToLower().Contains("[["))
                                    {
                                        query = query.Replace("[[", "[");
                                    }
                                    if (query.ToLower().Contains("]]"))
                                    {
                                        query = query.Replace("]]", "]");
                                    }
                                    cmd.CommandText = query;
                                    // The command is reused for each row, so the previous row's
                                    // parameters must be cleared before binding new ones.
                                    cmd.Parameters.Clear();
                                    for (int i = 0; i < values.Count; i++)
                                    {
                                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                                    }
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "CreateApplicationTable", ex.Message);
                                ActiveErrorLogWriter.WriteToLog(logSource, "CreateApplicationTable", new[] { ex.Message, (ex.InnerException != null) ? ex.InnerException.Message : "" });
                            }
                        }
                        Task.WhenAll();
                        // A single commit for the whole batch.
                        transaction.Commit();
                        cmd.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "Insertion-Query", querydata);
                ActiveErrorLogWriter.WriteToLog(logSource, "CreateApplicationTable", ex.Message);
                ActiveErrorLogWriter.WriteToLog(logSource, "CreateApplicationTable", new[] { ex.Message, (ex.InnerException != null) ? ex.InnerException.Message : "" });
            }
        }
        #endregion

        #endregion
    }
}
