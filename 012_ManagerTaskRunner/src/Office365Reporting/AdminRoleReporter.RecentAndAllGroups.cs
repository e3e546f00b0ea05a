/*
 * Takes snapshots of the tenant's groups into GetDistributionGroup_tbl_3 and reports the latest
 * one. EnumerateRecentGroup and EnumerateGroup each read the highest stored Session Index and page
 * through the groups with the Graph client. For each group they count members by following the
 * beta members endpoint page by page, then insert one row per group tagged with the next session
 * number and a single run timestamp. FillNumberOfGroup creates the table on SQL Server or SQLite
 * when it is absent, works out the session number the same way, calls EnumerateGroup, then reads
 * that session's rows back and delivers them. The database is reached through a connection object
 * chosen by databaseType (0 OleDb, 1 SqlClient, 2 SQLite), which is loaded from the ServerSettings
 * XML file, and errors are logged and swallowed at each level.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using Newtonsoft.Json;
using System.Web;
using Microsoft.Graph;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using System.Text.RegularExpressions;
using MailSuite.Support.GraphProperties;
using System.Net.Http;
using System.Net.Http.Headers;
using MailSuite.Support;
using IxneVio;

namespace Office365Reporting
{
    internal partial class AdminRoleReporter
    {
        /// <summary>
        /// Builds one row per group with name, mail, type, creation time and member count, and
        /// inserts them all under one new Session Index. Nested try blocks log at three levels: a
        /// single group's failure drops only that row, a failure while listing groups or inserting
        /// drops the whole snapshot, and the outermost catch covers the settings and session
        /// lookup.
        /// </summary>
        public void EnumerateRecentGroup(string UserName, string Password, ManagerXmlDetails xmlData)
        {
            try
            {
                // -1 is only a starting value; both branches of the session computation below
                // overwrite it before it is read.
                int SessionId = -1;
                // ob starts as an empty string so that a failed or skipped MAX query still leaves
                // something whose ToString() is empty, which selects session 1 below.
                object ob = "";
                string TableName = "GetDistributionGroup_tbl_3";
                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string logFolder = Common.getLogFOlder();
                // The settings path is composed as <log folder>\Pelvera Office 365 Management
                // Suite Settings\ServerSettings.XML.
                string strFile = string.Format(@"{0}\{1}\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string serverSetting = string.Empty, userSetting = string.Empty, passwordSetting = string.Empty; short settingsFlag = 0, databaseType = 0;
                // Despite its name, connectionString receives a connection object, and
                // databaseType is filled through ref; the branches below cast the object to the
                // connection type that matches databaseType.
                object connectionString = ds.GetSqlServerSettingsFromXML(strFile, ref settingsFlag, ref serverSetting, ref userSetting, ref passwordSetting, ref databaseType, Valuestore.TenantName);
                // Taken once before any Graph call, so every row of this run gets the same Current
                // Date, no matter how long the member paging takes.
                DateTime endDateTime = DateTime.Now;
                Common.ConvertValueToDbtype(endDateTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", databaseType);

                try
                {
                    // Reads the current highest Session Index. Each branch issues the same query
                    // through its own provider. If databaseType is none of 0, 1 or 2, no query
                    // runs and ob keeps its empty-string value.
                    if (databaseType == 0)
                    {
                        OleDbConnection myAccessConnection = (OleDbConnection)connectionString;
                        using (OleDbCommand db = new OleDbCommand("select MAX([Session Index]) from " + TableName, myAccessConnection))
                        {
                            ob = db.ExecuteScalar();
                        }
                    }
                    else if (databaseType == 1)
                    {
                        SqlConnection mySqlConnection = (SqlConnection)connectionString;
                        using (SqlCommand db = new SqlCommand("select MAX([Session Index]) from " + TableName, mySqlConnection))
                        {
                            ob = db.ExecuteScalar();
                        }
                    }
                    else if (databaseType == 2)
                    {
                        SQLiteConnection mySqliteConnection = (SQLiteConnection)connectionString;
                        using (SQLiteCommand db = new SQLiteCommand("select MAX([Session Index]) from " + TableName, mySqliteConnection))
                        {
                            ob = db.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If the query throws, for example because the table does not exist yet, only
                    // a log entry is written and ob stays "", so the run proceeds as session 1.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratetopdistributiongroup", ex.Message);
                }
                // An empty table makes MAX return DBNull, whose ToString() is "", giving session
                // 1. Otherwise the stored maximum plus one is used: with a highest index of 4, ob
                // is 4, "4" parses to 4 and SessionId becomes 5.
                if (!string.IsNullOrEmpty(ob.ToString()))
                {

                    SessionId = int.Parse(ob.ToString());
                    SessionId++;
                }
                else
                {
                    SessionId = 1;
                }
                // Repeats the computation above with the same ob, so SessionId ends with the same
                // value.
                if (!string.IsNullOrEmpty(ob.ToString()))
                {
                    SessionId = int.Parse(ob.ToString());
                    SessionId++;
                }
                else
                {
                    SessionId = 1;
                }
                // iterator collects every group from all pages before any member lookup starts.
                // root carries the member-paging state between requests, and graphPropertyBagList
                // gathers the members of the group currently being processed.
                List<Microsoft.Graph.Group> iterator = new List<Microsoft.Graph.Group>();
                RootObject root = new RootObject();
                List<PropertyBag> graphPropertyBagList = new List<PropertyBag>();
                // The row layout that InsertRowsIntoTable receives. Columns added without a type
                // are string columns, so Member Count holds text in this DataTable even though an
                // int is assigned to it.
                DataTable dt = new DataTable();
                dt.Columns.Add("Display Name");
                dt.Columns.Add("Mail Address");
                dt.Columns.Add("Group Type");
                dt.Columns.Add("Created Date", typeof(DateTime));
                dt.Columns.Add("Member Count");
                dt.Columns.Add("Session Index", typeof(int));
                dt.Columns.Add("Current Date", typeof(DateTime));

                try
                {
                    // The group listing uses the application-permission Graph client for
                    // Valuestore's tenant and application. .Result blocks this thread until the
                    // first page arrives.
                    var users = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;

                    bool exit = false;
                    // exit is reset at the top of each pass and set again only after a following
                    // page has been fetched, so the loop ends after the page whose NextPageRequest
                    // is null.
                    do
                    {
                        exit = false;
                        foreach (var item in users.CurrentPage.ToList())
                        {
                            iterator.Add(item);
                        }

                        if (users.NextPageRequest != null)
                        {
                            users = users.NextPageRequest.GetAsync().Result;
                            exit = true;
                        }
                    }
                    while (exit);

                    // With no groups there are no rows, and the insert step below is skipped as
                    // well.
                    if (iterator.Count > 0)
                    {
                        foreach (Microsoft.Graph.Group group in iterator)
                        {
                            try
                            {
                                // Cleared per group so that the count reflects only this group's
                                // members and not a running total across groups.
                                graphPropertyBagList.Clear();
                                DataRow row = dt.NewRow();

                                // CreatedDateTime.Value throws when the property is null; the
                                // per-group catch then logs it and this group gets no row. The UTC
                                // time is converted to local time and formatted with the invariant
                                // culture before ConvertObjectToDbValue turns it into the stored
                                // value.
                                DateTime createdDateTime = group.CreatedDateTime.Value.UtcDateTime.ToLocalTime();
                                row["Display Name"] = group.DisplayName;
                                row["Mail Address"] = group.Mail;
                                row["Created Date"] = ConvertObjectToDbValue(createdDateTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                string group_type = string.Empty;
                                // Classification by precedence: any group whose GroupTypes
                                // contains "Unified" is office365groups even if it is also
                                // security-enabled; otherwise SecurityEnabled true gives
                                // securitygroup, and false or null gives distributiongroups.
                                if (group.GroupTypes.ToList().Count > 0 && group.GroupTypes.Contains("Unified") == true)
                                {
                                    group_type = "office365groups";
                                }
                                else
                                {
                                    if (group.SecurityEnabled == true)
                                    {
                                        group_type = "securitygroup";
                                    }
                                    else
                                    {
                                        group_type = "distributiongroups";
                                    }
                                }
                                row["Group Type"] = group_type;

                                // Members are fetched only for groups with an Id; without one the
                                // count is recorded as 0 and no request is made.
                                if (group.Id != null)
                                {
                                    // A fresh token and HttpClient are obtained for each group,
                                    // and every members page request for that group carries this
                                    // bearer header.
                                    string authResult = Common.GetAuthResult();
                                    HttpClient httpClient = new HttpClient();
                                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                                    // The first request targets the group's members collection on
                                    // the beta endpoint, built from Valuestore.AzureResourceUrl
                                    // plus the group Id; later iterations replace it with
                                    // root.nextPage.
                                    string UrlNextLink = string.Format(Valuestore.AzureResourceUrl + "/beta/groups/{0}/members", group.Id);
                                    do
                                    {
                                        if (!string.IsNullOrEmpty(root.nextPage))
                                            UrlNextLink = root.nextPage;
                                        // Blocking GET. The body is read whatever the status code,
                                        // so a failure response is still handed to the
                                        // deserializer below.
                                        HttpResponseMessage response = httpClient.GetAsync(UrlNextLink, HttpCompletionOption.ResponseContentRead).Result;
                                        string json = response.Content.ReadAsStringAsync().Result;

                                        try
                                        {
                                            // A non-success status only produces log entries with
                                            // the reason phrase and the raw body; processing
                                            // continues with that body.
                                            if (!response.IsSuccessStatusCode)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemeraterecentgroup", response.ReasonPhrase);
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemeraterecentgroup", json);
                                            }
                                        }
                                        catch
                                        { }

                                        // The body is parsed as returned. root stays
                                        // shared across groups, but it is only reused while
                                        // nextPage is set, and the do-while exits only once
                                        // nextPage is empty. That means the next group always
                                        // starts from its own members URL.
                                        root = JsonConvert.DeserializeObject<RootObject>(json);
                                        // Each member object from this page is appended, so the
                                        // list grows across all pages of the group.
                                        foreach (PropertyBag value in root.value)
                                        {
                                            try
                                            {
                                                graphPropertyBagList.Add(value);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecentgroup", ex.Message);
                                            }
                                        }
                                    }
                                    while (!string.IsNullOrEmpty(root.nextPage));
                                    // The count covers every page that was fetched: pages of 100
                                    // and 37 members give 137.
                                    row["Member Count"] = graphPropertyBagList.Count;
                                }
                                else
                                {
                                    row["Member Count"] = 0;
                                }
                                // Every row of one run shares this SessionId, which is how a run's
                                // rows are selected together later.
                                row["Session Index"] = SessionId;
                                row["Current Date"] = endDateTime;
                                // AcceptChanges marks the added row Unchanged right after it is
                                // added.
                                dt.Rows.Add(row);
                                dt.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecentgroup", ex.Message);
                            }
                        }
                    }
                    // All rows go in with one call after every group has been processed, so a
                    // failure in the listing loop above means nothing from this run is inserted.
                    if (dt.Rows.Count > 0)
                    {
                        InsertRowsIntoTable(connectionString, dt, TableName);
                    }
                }
                catch (Exception exe)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecentgroup - PsCredentials", exe.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecentgroup", ex.Message);
            }

        }

        /// <summary>
        /// Produces the same kind of snapshot row as EnumerateRecentGroup into the same table,
        /// under the next Session Index. FillNumberOfGroup relies on it using the same MAX-plus-one
        /// rule, because it computes the session number independently and then queries for the rows
        /// written here.
        /// </summary>
        public void EnumerateGroup(string UserName, string Password, ManagerXmlDetails xmlData)
        {
            try
            {
                int SessionId;
                // As in EnumerateRecentGroup, the empty-string start makes a failed or skipped MAX
                // query lead to session 1.
                object ob = "";
                string TableName = "GetDistributionGroup_tbl_3";
                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string logFolder = Common.getLogFOlder();
                string strFile = string.Format(@"{0}\{1}\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string serverSetting = string.Empty, userSetting = string.Empty, passwordSetting = string.Empty; short databaseType = 0, settingsFlag = 0;
                object connectionString = ds.GetSqlServerSettingsFromXML(strFile, ref settingsFlag, ref serverSetting, ref userSetting, ref passwordSetting, ref databaseType, Valuestore.TenantName);
                // One timestamp for the whole run, stored as every row's Current Date.
                DateTime endDateTime = DateTime.Now;
                Common.ConvertValueToDbtype(endDateTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", databaseType);
                try
                {
                    if (databaseType == 0)
                    {
                        OleDbConnection myAccessConnection = (OleDbConnection)connectionString;
                        using (OleDbCommand db = new OleDbCommand("select MAX([Session Index]) from " + TableName, myAccessConnection))
                        {
                            ob = db.ExecuteScalar();
                        }
                    }
                    else if (databaseType == 1)
                    {
                        SqlConnection mySqlConnection = (SqlConnection)connectionString;
                        using (SqlCommand db = new SqlCommand("select MAX([Session Index]) from " + TableName, mySqlConnection))
                        {
                            ob = db.ExecuteScalar();
                        }
                    }
                    else if (databaseType == 2)
                    {
                        SQLiteConnection mySqliteConnection = (SQLiteConnection)connectionString;
                        using (SQLiteCommand db = new SQLiteCommand("select MAX([Session Index]) from " + TableName, mySqliteConnection))
                        {
                            ob = db.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed MAX query, such as when the table is missing, is only logged; ob
                    // stays "" and the session becomes 1.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGroup", ex.Message);
                }
                // DBNull from an empty table yields "" and session 1; a stored maximum of 7 yields
                // session 8.
                if (!string.IsNullOrEmpty(ob.ToString()))
                {
                    SessionId = int.Parse(ob.ToString());
                    SessionId++;
                }
                else
                {
                    SessionId = 1;
                }
                // All groups are gathered first, then each is processed. root holds the paging
                // state of the members request, and graphPropertyBagList holds the current group's
                // members.
                List<Microsoft.Graph.Group> iterator = new List<Microsoft.Graph.Group>();
                RootObject root = new RootObject();
                List<PropertyBag> graphPropertyBagList = new List<PropertyBag>();
                DataTable dt = new DataTable();
                dt.Columns.Add("Display Name");
                dt.Columns.Add("Mail Address");
                dt.Columns.Add("Group Type");
                dt.Columns.Add("Created Date", typeof(DateTime));
                dt.Columns.Add("Member Count");
                dt.Columns.Add("Session Index", typeof(int));
                dt.Columns.Add("Current Date", typeof(DateTime));
                try
                {
                    // Blocking call to list the first page of groups for Valuestore's tenant and
                    // application.
                    var users = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                    bool exit = false;
                    // Each pass copies the current page and fetches the next page only when
                    // NextPageRequest exists; exit stays false after the last page.
                    do
                    {
                        exit = false;
                        foreach (var item in users.CurrentPage.ToList())
                        {
                            iterator.Add(item);
                        }

                        if (users.NextPageRequest != null)
                        {
                            users = users.NextPageRequest.GetAsync().Result;
                            exit = true;
                        }
                    }
                    while (exit);

                    // No groups means no rows, and the insert below is then skipped.
                    if (iterator.Count > 0)
                    {
                        foreach (Microsoft.Graph.Group group in iterator)
                        {
                            try
                            {
                                // Cleared per group so each Member Count counts only that group's
                                // members.
                                graphPropertyBagList.Clear();
                                DataRow row = dt.NewRow();
                                row["Display Name"] = group.DisplayName;
                                row["Mail Address"] = group.Mail;
                                // A group without CreatedDateTime throws here, and the catch at
                                // the end of this iteration drops its row.
                                DateTime createdDateTime = group.CreatedDateTime.Value.UtcDateTime.ToLocalTime();
                                row["Created Date"] = ConvertObjectToDbValue(createdDateTime.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                if (group.Id != null)
                                {
                                    string UrlNextLink = string.Format(Valuestore.AzureResourceUrl + "/beta/groups/{0}/members", group.Id);
                                    // Each group gets its own token and HttpClient, which is used
                                    // for all of that group's member pages.
                                    string authResult = Common.GetAuthResult();
                                    HttpClient httpClient = new HttpClient();
                                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                                    do
                                    {
                                        // On the first pass the group's own members URL is used;
                                        // on later passes the next-page link from the previous
                                        // body is followed.
                                        if (!string.IsNullOrEmpty(root.nextPage))
                                            UrlNextLink = root.nextPage;
                                        // The body is read even for error statuses and is parsed
                                        // below.
                                        HttpResponseMessage response = httpClient.GetAsync(UrlNextLink, HttpCompletionOption.ResponseContentRead).Result;
                                        string json = response.Content.ReadAsStringAsync().Result;

                                        try
                                        {
                                            // Non-success responses are logged with their reason
                                            // phrase and body, and nothing else happens here.
                                            if (!response.IsSuccessStatusCode)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategroup", response.ReasonPhrase);
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategroup", json);
                                            }
                                        }
                                        catch
                                        { }

                                        // A failure body without value makes the foreach throw,
                                        // so that group is skipped.
                                        root = JsonConvert.DeserializeObject<RootObject>(json);
                                        foreach (var value in root.value)
                                        {
                                            try
                                            {
                                                graphPropertyBagList.Add(value);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerategroup", ex.Message);
                                            }
                                        }
                                    }
                                    while (!string.IsNullOrEmpty(root.nextPage));
                                    // Sum of members over all fetched pages, for example 100 + 100
                                    // + 12 = 212.
                                    row["Member Count"] = graphPropertyBagList.Count;
                                }
                                else
                                {
                                    row["Member Count"] = 0;
                                }
                                // The type is classified as in EnumerateRecentGroup.
                                row["Group Type"] = group.GroupTypes.Contains("Unified") ? "office365groups" : group.SecurityEnabled == true ? "securitygroup" : "distributiongroups";
                                // The same SessionId and timestamp go on every row, grouping this
                                // run's rows in the table.
                                row["Session Index"] = SessionId;
                                row["Current Date"] = endDateTime;
                                dt.Rows.Add(row);
                                // Accepting after each add leaves every row in the Unchanged
                                // state.
                                dt.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerategroup", ex.Message);
                            }
                        }
                    }
                    // One insert call for the whole run, made only when at least one group
                    // produced a row.
                    if (dt.Rows.Count > 0)
                    {
                        InsertRowsIntoTable(connectionString, dt, TableName);
                    }
                }
                catch (Exception exe)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerategroup - PsCredentials", exe.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message);
            }

        }

        /// <summary>
        /// Makes sure the table exists, runs a new snapshot, then reads the rows for SessionID into
        /// reportTable and sends them as "List of Groups". The SessionID argument is replaced by the
        /// session that the snapshot adds.
        /// </summary>
        public void FillNumberOfGroup(ManagerXmlDetails details, int SessionID)
        {
            try
            {
                string TableName = "GetDistributionGroup_tbl_3";
                // Cleared first so the delivered report holds only rows read in this call.
                reportTable.Rows.Clear();
                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string logFolder = Common.getLogFOlder();
                string strFile = string.Format(@"{0}\{1}\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string serverSetting = string.Empty, userSetting = string.Empty, passwordSetting = string.Empty; short settingsFlag = 0, databaseType = 0;
                object connectionString = ds.GetSqlServerSettingsFromXML(strFile, ref settingsFlag, ref serverSetting, ref userSetting, ref passwordSetting, ref databaseType, Valuestore.TenantName);
                object ob = "";
                // The MAX query runs before the table is checked or created. If the table is
                // missing, the query throws, the error is logged and ob stays "", giving session
                // 1. After the table is created, EnumerateGroup's own MAX query returns DBNull and
                // also yields 1, so the two session numbers agree.
                try
                {
                    if (databaseType == 0)
                    {
                        OleDbConnection myAccessConnection = (OleDbConnection)connectionString;
                        using (OleDbCommand db = new OleDbCommand("select MAX([Session Index]) from " + TableName, myAccessConnection))
                        {
                            ob = db.ExecuteScalar();
                        }

                    }
                    else if (databaseType == 1)
                    {
                        SqlConnection mySqlConnection = (SqlConnection)connectionString;
                        using (SqlCommand db = new SqlCommand("select MAX([Session Index]) from " + TableName, mySqlConnection))
                        {
                            ob = db.ExecuteScalar();
                        }

                    }
                    else if (databaseType == 2)
                    {
                        SQLiteConnection mySqliteConnection = (SQLiteConnection)connectionString;
                        using (SQLiteCommand db = new SQLiteCommand("select MAX([Session Index]) from " + TableName, mySqliteConnection))
                        {
                            ob = db.ExecuteScalar();
                        }

                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart", ex.Message);
                }
                // The session that the collection below adds: one past the highest stored index, or 1.
                SessionID = string.IsNullOrEmpty(ob.ToString()) ? 1 : int.Parse(ob.ToString()) + 1;
                // Table creation happens only for databaseType 1 and 2; for OleDb no existence
                // check or creation is done in this method.
                if (databaseType == 1)
                {
                    SqlConnection sqlConn = (SqlConnection)connectionString;
                    // sqlConn is the live connection here; the OleDb and SQLite arguments are
                    // built locally only to fill DoesTableExistInDatabase's other parameters.
                    OleDbConnection oleDbConn = null;
                    SQLiteConnection sqliteConn = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(TableName, sqlConn, oleDbConn, sqliteConn, databaseType))
                    {
                        // The SQL Server schema uses nvarchar(max) for the text columns and
                        // datetime and int for the typed ones.
                        using (SqlCommand createCmd = new SqlCommand(string.Format("create table [{0}] ([Id] nvarchar(max), [Deleted DateTime] nvarchar(max), [Classification] nvarchar(max), [Created Date] datetime, [Description] nvarchar(max), [Display Name] nvarchar(max), [Group Type] nvarchar(max), [Mail Address] nvarchar(max), [Mail Enabled] nvarchar(max), [Mail NickName] nvarchar(max), [Security Enabled] nvarchar(max), [Visibility] nvarchar(max), [Member Count] int, [Session Index] int, [Current Date] datetime)", TableName), sqlConn))
                        {
                            createCmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (databaseType == 2)
                {
                    // For SQLite the roles swap: sqliteConn is the live connection, and the
                    // SqlConnection and OleDb arguments are locally built fillers.
                    SqlConnection sqlConn = new SqlConnection();
                    OleDbConnection oleDbConn = null;
                    SQLiteConnection sqliteConn = (SQLiteConnection)connectionString;
                    if (!DoesTableExistInDatabase(TableName, sqlConn, oleDbConn, sqliteConn, databaseType))
                    {
                        // The SQLite version of the same schema, with nvarchar columns that have
                        // no length.
                        using (SQLiteCommand createCmd = new SQLiteCommand(string.Format("create table [{0}] ([Id] nvarchar, [Deleted DateTime] nvarchar, [Classification] nvarchar, [Created Date] datetime, [Description] nvarchar, [Display Name] nvarchar, [Group Type] nvarchar, [Mail Address] nvarchar, [Mail Enabled] nvarchar, [Mail NickName] nvarchar, [Security Enabled] nvarchar, [Visibility] nvarchar, [Member Count] int, [Session Index] int, [Current Date] datetime)", TableName), sqliteConn))
                        {
                            createCmd.ExecuteNonQuery();
                        }
                    }
                }
                // Runs the full group snapshot synchronously, so the rows for SessionID exist
                // before the select below. Failures inside it are only logged, and the select may
                // then find no rows.
                EnumerateGroup(Valuestore.UserName, Valuestore.Password, details);

                // Reads back only this run's rows: five columns, sorted by Display Name in
                // descending order. SessionID is an int, so it is concatenated into the query text
                // as digits.
                if (databaseType == 1)
                {
                    SqlConnection mySqlConnection = (SqlConnection)connectionString;
                    using (SqlCommand db = new SqlCommand("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from " + TableName + " where [Session Index] = " + SessionID + " order by [Display Name] desc ", mySqlConnection))
                    {
                        using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(db))
                        {
                            sqlAdapter.Fill(reportTable);
                        }
                    }
                }
                else if (databaseType == 2)
                {
                    // The SQLite branch issues the same query and fills reportTable through a
                    // SQLite adapter.
                    SQLiteConnection mySqliteConnection = (SQLiteConnection)connectionString;
                    using (SQLiteCommand db = new SQLiteCommand("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from " + TableName + " where [Session Index] = " + SessionID + " order by [Display Name] desc ", mySqliteConnection))
                    {
                        using (SQLiteDataAdapter sqliteAdapter = new SQLiteDataAdapter(db))
                        {
                            sqliteAdapter.Fill(reportTable);
                        }
                    }
                }
                // When databaseType is neither 1 nor 2, no read takes place and the cleared
                // reportTable is delivered empty.
                DeliverReport(details, "List of Groups", reportTable);
            }
            catch (Exception ex)
            {
                // Any exception from the table creation, the snapshot call, the read-back or
                // delivery ends here as a single log entry, and no report is sent.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart - End", ex.Message);
            }
        }
    }
}
