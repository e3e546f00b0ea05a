/*
 * Builds group and external-user reports from per-tenant database tables and passes each one to
 * DispatchExports. Each Fill method reads the connection and database kind from the server
 * settings XML and finds the highest stored Session Index of its table. On SQL Server or SQLite it
 * then creates the table if it is missing, calls an enumerate method, and reads back the rows of
 * the session it settled on into the shared reportTable. EnumerateGroup is the group enumerator:
 * it pages through all groups from Microsoft Graph, counts each group's members through the Graph
 * members endpoint, and writes one row per group tagged with one past the highest stored index.
 * Failures at each stage are logged to ErrorLog and are not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client;
using SPOnlineReporter;
using System.Net;
using Pelvera.Office.Application.Logging;
using Newtonsoft.Json;
using System.Net.Http;
using System.Web;
using ExchgTaskRunner;
using MailSuite.Support;

namespace ExchangeReports
{
    internal partial class BounceMailReader
    {
        /// <summary>
        /// Reports the groups that bll.IsCreatedWithinRange accepts against a cutoff InactiveDays
        /// before today, taken from the session computed below. SessionID is reassigned here
        /// whatever the caller passes. Only SQL Server (dbType 1) and SQLite (dbType 2) get table
        /// creation and the report query. With dbType 0, reportTable stays empty after the clear.
        /// </summary>
        public void FillRecentGroupGrid(XmlDetails details, int SessionID)
        {
            try
            {
                // Carries the cutoff date that its IsCreatedWithinRange predicate reads when
                // filtering rows at the end.
                CreatedDateFilter2 bll = new CreatedDateFilter2();
                // FillNumberOfGroup and EnumerateGroup use this same table, so all three share one
                // sequence of session indexes.
                string tableName = "GetDistributionGroup_tbl_3";
                // Only rows are removed. Columns already on the shared reportTable stay, and the
                // adapter Fill below adds any columns it lacks, matched by name.
                reportTable.Rows.Clear();

                DatabaseSettings databaseSettings = new DatabaseSettings();
                string applicationDataStorageLocationPath = MailSuite.Support.Common.getLogFOlder();
                // The settings file is ServerSettings.XML in a fixed subfolder of the folder that
                // getLogFOlder returns.
                string settingsPath = String.Format(@"{0}\{1}\{2}.XML", applicationDataStorageLocationPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string WinUsername = String.Empty;
                string WinPassword = String.Empty;
                string instanceName = String.Empty;
                short WinAuthVal = 0;
                short dbType = 0;
                // Returns the connection as an object and sets dbType through ref. Each branch
                // below casts conn to the provider type for that dbType: 0 OleDb, 1 SqlClient, 2
                // SQLite.
                object conn = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref WinAuthVal, ref WinUsername, ref WinPassword, ref instanceName, ref dbType, Valuestore.TenantName);

                // Starts as an empty string so that a lookup that throws leaves the ToString test
                // below empty. A DBNull result also prints as an empty string.
                object MaxDate = "";
                try
                {
                    if (dbType == 0)
                    {
                        OleDbConnection ecoOleDbConnection1 = (OleDbConnection)conn;
                        SqlConnection EFOSqlConnection = new SqlConnection();
                        // MAX over an empty table returns one row holding DBNull, which the
                        // session computation treats the same as a failed lookup.
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (OleDbCommand Cmd = new OleDbCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = Cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection ecoOleDbConnection1 = (SqlConnection)conn;
                        OleDbConnection EFOSqlConnection = new OleDbConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (SqlCommand SqlCommandObj = new SqlCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = SqlCommandObj.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection ecoOleDbConnection1 = (SQLiteConnection)conn;
                        OleDbConnection EFOSqlConnection = new OleDbConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (SQLiteCommand Cmd = new SQLiteCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = Cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed lookup, for example when the table does not exist yet, is only
                    // logged. The session then starts at 1.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillRecentGroupGrid", ex.Message);
                }
                // The session that EnumerateRecentGroup below adds: one past the highest stored one,
                // or 1.
                SessionID = string.IsNullOrEmpty(MaxDate.ToString()) ? 1 : int.Parse(MaxDate.ToString()) + 1;

                // Creates the table with the full group schema on first use, so the select further
                // down has a table to read even before any rows exist. OleDb has no create branch.
                if (dbType == 1)
                {
                    SqlConnection EFOSqlConnection = (SqlConnection)conn;
                    OleDbConnection ecoOleDbConnection1 = new OleDbConnection();
                    SQLiteConnection sqliteConnection = new SQLiteConnection();
                    // Only the connection for the active provider is the configured one; the other
                    // two arguments are new, unconnected objects.
                    if (!DoesTableExistInDatabase(tableName, EFOSqlConnection, ecoOleDbConnection1, sqliteConnection, dbType))
                    {
                        // Most columns are nvarchar(max). Created Date and Current Date are
                        // datetime, and Member Count and Session Index are int, which the date
                        // filter and the session filter rely on.
                        using (SqlCommand SqlCommandObj = new SqlCommand(string.Format("create table [{0}] ([Id] nvarchar(max), [Deleted DateTime] nvarchar(max), [Classification] nvarchar(max), [Created Date] datetime, [Description] nvarchar(max), [Display Name] nvarchar(max), [Group Type] nvarchar(max), [Mail Address] nvarchar(max), [Mail Enabled] nvarchar(max), [Mail NickName] nvarchar(max), [Security Enabled] nvarchar(max), [Visibility] nvarchar(max), [Member Count] int, [Session Index] int, [Current Date] datetime)", tableName), EFOSqlConnection))
                        {
                            SqlCommandObj.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection EFOSqlConnection = new SqlConnection();
                    OleDbConnection ecoOleDbConnection1 = new OleDbConnection();
                    SQLiteConnection sqliteConnection = (SQLiteConnection)conn;
                    if (!DoesTableExistInDatabase(tableName, EFOSqlConnection, ecoOleDbConnection1, sqliteConnection, dbType))
                    {
                        // SQLite form of the same schema. SQLite accepts nvarchar and datetime as
                        // declared type names.
                        using (SQLiteCommand SqlCommandObj = new SQLiteCommand(string.Format("create table [{0}] ([Id] nvarchar, [Deleted DateTime] nvarchar, [Classification] nvarchar, [Created Date] datetime, [Description] nvarchar, [Display Name] nvarchar, [Group Type] nvarchar, [Mail Address] nvarchar, [Mail Enabled] nvarchar, [Mail NickName] nvarchar, [Security Enabled] nvarchar, [Visibility] nvarchar, [Member Count] int, [Session Index] int, [Current Date] datetime)", tableName), sqliteConnection))
                        {
                            SqlCommandObj.ExecuteNonQuery();
                        }
                    }
                }

                // Must run after the session index is computed and the table exists, because the
                // select that follows reads only rows carrying that SessionID.
                EnumerateRecentGroup(Valuestore.UserName, Valuestore.Password, details);
                if (dbType == 1)
                {
                    SqlConnection EFOSqlConnection = (SqlConnection)conn;
                    // Loads the five report columns of the computed session only. Example: a
                    // stored maximum of 7 gives SessionID 8, so only rows tagged 8 are loaded.
                    using (SqlCommand SqlCommandObj = new SqlCommand("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from " + tableName + " where [Session Index] = " + SessionID, EFOSqlConnection))
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(SqlCommandObj))
                        {
                            // Appends the matching rows to reportTable and adds any of the five
                            // selected columns it does not have yet.
                            dataAdapter.Fill(reportTable);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SQLiteConnection sqliteConnection = (SQLiteConnection)conn;
                    using (SQLiteCommand SqlCommandObj = new SQLiteCommand("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from " + tableName + " where [Session Index] = " + SessionID, sqliteConnection))
                    {
                        using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(SqlCommandObj))
                        {
                            dataAdapter.Fill(reportTable);
                        }
                    }
                }

                // Midnight of today; the conversion returns the same DateTime value.
                DateTime CurrentDate = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);

                // The cutoff is today's midnight minus InactiveDays. For example, InactiveDays 30
                // gives midnight 30 days back.
                bll.dtUserDefinedDate = CurrentDate.AddDays(-(details.InactiveDays));
                // Keeps the rows the predicate accepts, with the oldest Created Date first.
                // CopyToDataTable throws when no row remains; the outer catch then logs it, and no
                // export is dispatched.
                DataTable recentGroups = reportTable.AsEnumerable().Where(bll.IsCreatedWithinRange).OrderBy(row => row.Field<DateTime>("Created Date")).CopyToDataTable(); ;

                // Exports the filtered copy, not reportTable, under this title.
                DispatchExports(details, "Recently created groups", recentGroups);
            }
            catch (Exception ex)
            {
                // A failure anywhere after the settings load ends the report here; the method
                // still returns normally.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillRecentGroupGrid - End", ex.Message);
            }
        }

        /// <summary>
        /// Same flow as FillRecentGroupGrid, but over GetExternalUser_tbl_1 with
        /// EnumerateExternalUser. The rows of the computed session go to the export unfiltered and
        /// with no ordering clause.
        /// </summary>
        public void FillExternalUser(XmlDetails details, int SessionID)
        {
            try
            {
                // Uses a separate table, and so a separate session sequence, from the group
                // reports.
                string tableName = "GetExternalUser_tbl_1";
                reportTable.Rows.Clear();

                DatabaseSettings databaseSettings = new DatabaseSettings();
                string applicationDataStorageLocationPath = MailSuite.Support.Common.getLogFOlder();
                string settingsPath = String.Format(@"{0}\{1}\{2}.XML", applicationDataStorageLocationPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string WinUsername = String.Empty;
                string WinPassword = String.Empty;
                string instanceName = String.Empty;
                short WinAuthVal = 0;
                short dbType = 0;
                object conn = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref WinAuthVal, ref WinUsername, ref WinPassword, ref instanceName, ref dbType, Valuestore.TenantName);
                // Starting empty means a lookup that fails, or returns DBNull from an empty table,
                // yields session 1.
                object MaxDate = "";

                try
                {
                    if (dbType == 0)
                    {
                        OleDbConnection ecoOleDbConnection1 = (OleDbConnection)conn;
                        SqlConnection EFOSqlConnection = new SqlConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (OleDbCommand Cmd = new OleDbCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = Cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection ecoOleDbConnection1 = (SqlConnection)conn;
                        OleDbConnection EFOSqlConnection = new OleDbConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (SqlCommand SqlCommandObj = new SqlCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = SqlCommandObj.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection ecoOleDbConnection1 = (SQLiteConnection)conn;
                        OleDbConnection EFOSqlConnection = new OleDbConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (SQLiteCommand Cmd = new SQLiteCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = Cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Fillexternaluser", ex.Message);
                }
                // The session that EnumerateExternalUser below adds: one past the highest stored one,
                // or 1.
                SessionID = string.IsNullOrEmpty(MaxDate.ToString()) ? 1 : int.Parse(MaxDate.ToString()) + 1;

                // Creates the external-user table on first use, for SQL Server and SQLite only.
                if (dbType == 1)
                {
                    SqlConnection EFOSqlConnection = (SqlConnection)conn;
                    OleDbConnection ecoOleDbConnection1 = new OleDbConnection();
                    SQLiteConnection sqliteConnection = new SQLiteConnection();
                    // The literal 1 equals dbType inside this branch.
                    if (!DoesTableExistInDatabase(tableName, EFOSqlConnection, ecoOleDbConnection1, sqliteConnection, 1))
                    {
                        // The fifteen text columns are nvarchar(max). Created Date, Deleted Date
                        // and Current Date are datetime, and Session Index is int.
                        using (SqlCommand SqlCommandObj = new SqlCommand(string.Format("create table [{0}] ([Display Name] nvarchar(max), [Mail Address] nvarchar(max), [Mail] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [User Enabled] nvarchar(max), [User Type] nvarchar(max), [Office] nvarchar(max), [Department] nvarchar(max), [Designation] nvarchar(max), [Is Licensed] nvarchar(max), [Mobile] nvarchar(max), [City] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Deleted Date] datetime,  [Session Index] int, [Current Date] datetime)", tableName), EFOSqlConnection))
                        {
                            SqlCommandObj.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection EFOSqlConnection = new SqlConnection();
                    OleDbConnection ecoOleDbConnection1 = new OleDbConnection();
                    SQLiteConnection sqliteConnection = (SQLiteConnection)conn;
                    if (!DoesTableExistInDatabase(tableName, EFOSqlConnection, ecoOleDbConnection1, sqliteConnection, dbType))
                    {
                        using (SQLiteCommand SqlCommandObj = new SQLiteCommand(string.Format("create table [{0}] ([Display Name] nvarchar, [Mail Address] nvarchar, [Mail] nvarchar, [First Name] nvarchar, [Last Name] nvarchar, [User Enabled] nvarchar, [User Type] nvarchar, [Office] nvarchar, [Department] nvarchar, [Designation] nvarchar, [Is Licensed] nvarchar, [Mobile] nvarchar, [City] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", tableName), sqliteConnection))
                        {
                            SqlCommandObj.ExecuteNonQuery();
                        }
                    }
                }

                // Runs after table creation so the select below has a table to read, and the
                // select picks up only rows tagged with the SessionID computed above.
                EnumerateExternalUser(Valuestore.UserName, Valuestore.Password, details);
                if (dbType == 1)
                {
                    SqlConnection EFOSqlConnection = (SqlConnection)conn;
                    // Selects fifteen of the nineteen columns, leaving out Mail, Deleted Date,
                    // Session Index and Current Date.
                    using (SqlCommand SqlCommandObj = new SqlCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from " + tableName + " where [Session Index] = " + SessionID, EFOSqlConnection))
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(SqlCommandObj))
                        {
                            dataAdapter.Fill(reportTable);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SQLiteConnection sqliteConnection = (SQLiteConnection)conn;
                    using (SQLiteCommand SqlCommandObj = new SQLiteCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from " + tableName + " where [Session Index] = " + SessionID, sqliteConnection))
                    {
                        using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(SqlCommandObj))
                        {
                            dataAdapter.Fill(reportTable);
                        }
                    }
                }

                // Exports reportTable itself. With dbType 0 it is still empty from the clear.
                DispatchExports(details, "List of External Users", reportTable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Fillexternaluser - End", ex.Message);
            }
        }

        /// <summary>
        /// Takes a snapshot of all tenant groups from Microsoft Graph and appends it to
        /// GetDistributionGroup_tbl_3 under one new session index. Graph access uses the tenant and
        /// application ids from Valuestore and the token that GetAuthResult returns.
        /// </summary>
        public void EnumerateGroup(string UserName, string Password, XmlDetails xmlData)
        {
            try
            {
                // Set below to one past the stored maximum, so this run's rows get an index no
                // earlier run used.
                int SessionID;
                object MaxDate = "";
                string tableName = "GetDistributionGroup_tbl_3";
                DatabaseSettings databaseSettings = new DatabaseSettings();
                string applicationDataStorageLocationPath = MailSuite.Support.Common.getLogFOlder();
                string settingsPath = String.Format(@"{0}\{1}\{2}.XML", applicationDataStorageLocationPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string WinUsername = String.Empty;
                string WinPassword = String.Empty;
                string instanceName = String.Empty;
                short WinAuthVal = 0;
                short dbType = 0;
                object conn = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref WinAuthVal, ref WinUsername, ref WinPassword, ref instanceName, ref dbType, Valuestore.TenantName);

                // One timestamp for the whole run, written to the Current Date of every row.
                DateTime CurrentDate = DateTime.Now;
                string formattedDateCD = MailSuite.Support.Common.ConvertValueToDbtype(CurrentDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", dbType);

                try
                {
                    if (dbType == 0)
                    {
                        OleDbConnection ecoOleDbConnection1 = (OleDbConnection)conn;
                        SqlConnection EFOSqlConnection = new SqlConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (OleDbCommand Cmd = new OleDbCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = Cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection ecoOleDbConnection1 = (SqlConnection)conn;
                        OleDbConnection EFOSqlConnection = new OleDbConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (SqlCommand SqlCommandObj = new SqlCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = SqlCommandObj.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection ecoOleDbConnection1 = (SQLiteConnection)conn;
                        OleDbConnection EFOSqlConnection = new OleDbConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (SQLiteCommand Cmd = new SQLiteCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = Cmd.ExecuteScalar();
                        }
                    }
   
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGroup", ex.Message);
                }

                // An empty result, from a failed lookup or a DBNull on an empty table, starts at
                // 1. Otherwise a stored 4 becomes 5.
                if (!string.IsNullOrEmpty(MaxDate.ToString()))
                {
                    SessionID = int.Parse(MaxDate.ToString());
                    SessionID++;
                }
                else
                {
                    SessionID = 1;
                }

                // Collects the groups of every page before any row is built.
                List<Microsoft.Graph.Group> graphGroupList = new List<Microsoft.Graph.Group>();
                // Shared across all groups, so its nextPage must be empty when a group's member
                // loop starts, or that group would read another group's next page. The member loop
                // only exits once nextPage is empty, which keeps this true.
                MailSuite.Support.GraphProperties.RootObject groupMemberObject = new MailSuite.Support.GraphProperties.RootObject();
                // Reused for every group and cleared before each one, so its Count is that group's
                // member total.
                List<MailSuite.Support.GraphProperties.PropertyBag> groupMembers = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                // Holds seven of the fifteen columns created for this table; this method gives the
                // other eight no values.
                DataTable groupTable = new DataTable();
                groupTable.Columns.Add("Display Name");
                groupTable.Columns.Add("Mail Address");
                groupTable.Columns.Add("Group Type");
                groupTable.Columns.Add("Created Date", typeof(DateTime));
                groupTable.Columns.Add("Member Count");
                groupTable.Columns.Add("Session Index", typeof(int));
                groupTable.Columns.Add("Current Date", typeof(DateTime));

                try
                {
                    // Blocks on the first page of groups through an application-authenticated
                    // Graph client. Using .Result wraps any failure in an AggregateException,
                    // which the matching catch below logs.
                    Microsoft.Graph.IGraphServiceGroupsCollectionPage graphGroup = MailSuite.Support.Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                    bool more = false;
                    // Adds the current page, then follows NextPageRequest until the service
                    // returns none. The flag more is reset on each pass so that the loop ends
                    // after the last page.
                    do
                    {
                        more = false;
                        foreach (Microsoft.Graph.Group gr in graphGroup.CurrentPage.ToList())
                        {
                            graphGroupList.Add(gr);
                        }
                        if (graphGroup.NextPageRequest != null)
                        {
                            graphGroup = graphGroup.NextPageRequest.GetAsync().Result;
                            more = true;
                        }
                    } while (more == true);

                    if (graphGroupList.Count > 0)
                    {
                        foreach (var graphGroups in graphGroupList)
                        {
                            // A failure for one group is logged and only that group's row is
                            // dropped; the loop continues with the next group.
                            try
                            {
                                groupMembers.Clear();

                                // The row takes groupTable's schema but is added only at the end,
                                // so a failure midway leaves no partial row.
                                DataRow dr = groupTable.NewRow();
                                dr["Display Name"] = graphGroups.DisplayName;
                                dr["Mail Address"] = graphGroups.Mail;
                                // CreatedDateTime is a DateTimeOffset; its UTC value is converted
                                // to the machine's local time. A null value throws and drops the
                                // group.
                                dr["Created Date"] = graphGroups.CreatedDateTime.Value.UtcDateTime.ToLocalTime();

                                string grouType = string.Empty;
                                // If GroupTypes contains Unified, the type is office365groups.
                                // Otherwise SecurityEnabled true gives securitygroup, and false or
                                // null gives distributiongroups.
                                if (graphGroups.GroupTypes.ToList().Count > 0 && graphGroups.GroupTypes.Contains("Unified"))
                                {
                                    grouType = "office365groups";
                                }
                                else
                                {
                                    if (graphGroups.SecurityEnabled == true)
                                    {
                                        grouType = "securitygroup";
                                    }
                                    else
                                    {
                                        grouType = "distributiongroups";
                                    }
                                }

                                dr["Group Type"] = grouType;

                                string graphUrl = string.Empty;
                                // A group without an Id skips the member calls and records 0
                                // members.
                                if (graphGroups.Id != null)
                                {
                                    // The first request goes to the beta members endpoint under
                                    // the configured resource URL; later pages use the nextPage
                                    // link instead.
                                    graphUrl = $"{Valuestore.AzureResourceUrl}/beta/groups/{graphGroups.Id}/members";
                                    #region Calling to get Microsoft Graph token
                                    // Each group gets a fresh token and a new HttpClient, and the
                                    // bearer header set here is reused for every page of that
                                    // group.
                                    string authHeader = MailSuite.Support.Common.GetAuthResult();
                                    HttpClient httpClient = new HttpClient();

                                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + authHeader);
                                    #endregion
                                    do
                                    {
                                        // After the first page, the next-page link from the
                                        // previous response replaces the URL.
                                        if (!string.IsNullOrEmpty(groupMemberObject.nextPage))
                                        {
                                            graphUrl = groupMemberObject.nextPage;
                                        }

                                        // Blocking calls. The body is read whatever the status
                                        // code.
                                        HttpResponseMessage responseGraph = httpClient.GetAsync(graphUrl, HttpCompletionOption.ResponseContentRead).Result;
                                        string jsonStringGraph = responseGraph.Content.ReadAsStringAsync().Result;
                                        try
                                        {
                                            // A failed status is logged with its reason and body,
                                            // but that does not stop the loop.
                                            if (!responseGraph.IsSuccessStatusCode)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategroup", responseGraph.ReasonPhrase);
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategroup", jsonStringGraph);
                                            }
                                        }
                                        catch
                                        {

                                        }

                                        // The body is deserialized as returned. The loop
                                        // continues while the response supplies a next-page link.
                                        groupMemberObject = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(jsonStringGraph);
                                        // Every entry in value is counted, with no filtering by
                                        // its kind.
                                        foreach (MailSuite.Support.GraphProperties.PropertyBag propBag in groupMemberObject.value)
                                        {
                                            try
                                            {
                                                groupMembers.Add(propBag);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerategroup", ex.Message);
                                            }
                                        }
                                    } while (!string.IsNullOrEmpty(groupMemberObject.nextPage));
                                    // The total over all pages: for example, pages of 100 and 37
                                    // entries give 137.
                                    dr["Member Count"] = groupMembers.Count;
                                }
                                else
                                {
                                    dr["Member Count"] = 0;
                                }

                                // All rows of one run share SessionID and CurrentDate, which is
                                // how readers select a single snapshot.
                                dr["Session Index"] = SessionID;
                                dr["Current Date"] = CurrentDate;

                                groupTable.Rows.Add(dr);
                                // Marks the new row as Unchanged straight after it is added.
                                groupTable.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerategroup", ex.Message);
                            }
                        }
                    }
                    // With no rows nothing is written, so the stored maximum stays the same and
                    // later readers see the previous snapshot.
                    if (groupTable.Rows.Count > 0)
                    {
                        // Appends this snapshot to the table over the configured connection.
                        WriteToDatabase(conn, groupTable, tableName);
                    }
                }
                catch (Exception ex)
                {
                    // Failures in listing groups land here, and no new session is stored when the
                    // listing fails.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerategroup - PsCredentials", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message);
            }
        }

        /// <summary>
        /// Lists all groups of the newest stored snapshot, by Display Name descending, after asking
        /// EnumerateGroup for a fresh one. Unlike the other Fill methods it takes the stored
        /// maximum as it is and does not add one, because EnumerateGroup assigns the new index
        /// itself.
        /// </summary>
        public void FillNumberOfGroup(XmlDetails details, int SessionID)
        {
            try
            {
                string tableName = "GetDistributionGroup_tbl_3";
                reportTable.Rows.Clear();

                DatabaseSettings databaseSettings = new DatabaseSettings();
                string applicationDataStorageLocationPath = MailSuite.Support.Common.getLogFOlder();
                string settingsPath = String.Format(@"{0}\{1}\{2}.XML", applicationDataStorageLocationPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string WinUsername = String.Empty;
                string WinPassword = String.Empty;
                string instanceName = String.Empty;
                short WinAuthVal = 0;
                short dbType = 0;
                object conn = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref WinAuthVal, ref WinUsername, ref WinPassword, ref instanceName, ref dbType, Valuestore.TenantName);
                object MaxDate = "";

                try
                {
                    if (dbType == 0)
                    {
                        OleDbConnection ecoOleDbConnection1 = (OleDbConnection)conn;
                        SqlConnection EFOSqlConnection = new SqlConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (OleDbCommand Cmd = new OleDbCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = Cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection ecoOleDbConnection1 = (SqlConnection)conn;
                        OleDbConnection EFOSqlConnection = new OleDbConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (SqlCommand SqlCommandObj = new SqlCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = SqlCommandObj.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection ecoOleDbConnection1 = (SQLiteConnection)conn;
                        OleDbConnection EFOSqlConnection = new OleDbConnection();
                        string selectquery = "select MAX([Session Index]) from " + tableName;
                        using (SQLiteCommand Cmd = new SQLiteCommand(selectquery, ecoOleDbConnection1))
                        {
                            MaxDate = Cmd.ExecuteScalar();
                        }
                    }
                    // Keeps the stored maximum without adding one. When the table is empty or the
                    // lookup fails, the caller's SessionID stays.
                    if (!string.IsNullOrEmpty(MaxDate.ToString()))
                    {
                        SessionID = int.Parse(MaxDate.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart", ex.Message);
                }

                // The table must exist before EnumerateGroup writes to it and before the reads
                // below. The schema matches the one in FillRecentGroupGrid.
                if (dbType == 1)
                {
                    SqlConnection EFOSqlConnection = (SqlConnection)conn;
                    OleDbConnection ecoOleDbConnection1 = new OleDbConnection();
                    SQLiteConnection sqliteConnection = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tableName, EFOSqlConnection, ecoOleDbConnection1, sqliteConnection, dbType))
                    {
                        using (SqlCommand SqlCommandObj = new SqlCommand(string.Format("create table [{0}] ([Id] nvarchar(max), [Deleted DateTime] nvarchar(max), [Classification] nvarchar(max), [Created Date] datetime, [Description] nvarchar(max), [Display Name] nvarchar(max), [Group Type] nvarchar(max), [Mail Address] nvarchar(max), [Mail Enabled] nvarchar(max), [Mail NickName] nvarchar(max), [Security Enabled] nvarchar(max), [Visibility] nvarchar(max), [Member Count] int, [Session Index] int, [Current Date] datetime)", tableName), EFOSqlConnection))
                        {
                            SqlCommandObj.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection EFOSqlConnection = new SqlConnection();
                    OleDbConnection ecoOleDbConnection1 = new OleDbConnection();
                    SQLiteConnection sqliteConnection = (SQLiteConnection)conn;
                    if (!DoesTableExistInDatabase(tableName, EFOSqlConnection, ecoOleDbConnection1, sqliteConnection, dbType))
                    {
                        using (SQLiteCommand SqlCommandObj = new SQLiteCommand(string.Format("create table [{0}] ([Id] nvarchar, [Deleted DateTime] nvarchar, [Classification] nvarchar, [Created Date] datetime, [Description] nvarchar, [Display Name] nvarchar, [Group Type] nvarchar, [Mail Address] nvarchar, [Mail Enabled] nvarchar, [Mail NickName] nvarchar, [Security Enabled] nvarchar, [Visibility] nvarchar, [Member Count] int, [Session Index] int, [Current Date] datetime)", tableName), sqliteConnection))
                        {
                            SqlCommandObj.ExecuteNonQuery();
                        }
                    }
                }

                // Writes a new session if Graph returned any groups; the maximum is read again
                // afterwards to pick that session up.
                EnumerateGroup(Valuestore.UserName, Valuestore.Password, details);
                if (dbType == 1)
                {
                    SqlConnection EFOSqlConnection = (SqlConnection)conn;
                    // Re-reads the maximum after the snapshot. Example: if 4 was stored and
                    // EnumerateGroup wrote 5, then 5 is read; if it wrote nothing, 4 remains and
                    // the previous snapshot is reported.
                    using (SqlCommand maxCmd = new SqlCommand("select MAX([Session Index]) from " + tableName, EFOSqlConnection))
                    {
                        object latestSession = maxCmd.ExecuteScalar();
                        // Null or DBNull from an empty table keeps the earlier SessionID, and the
                        // select then finds no rows.
                        if (latestSession != null && !string.IsNullOrEmpty(latestSession.ToString()))
                        {
                            SessionID = int.Parse(latestSession.ToString());
                        }
                    }
                    // Loads only the newest session's rows, ordered by Display Name descending.
                    using (SqlCommand SqlCommandObj = new SqlCommand("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from " + tableName + " where [Session Index] = " + SessionID + " order by [Display Name] desc ", EFOSqlConnection))
                    {
                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(SqlCommandObj))
                        {
                            dataAdapter.Fill(reportTable);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SQLiteConnection sqliteConnection = (SQLiteConnection)conn;
                    // SQLite re-read of the maximum, with the same fallback as the SQL Server
                    // branch.
                    using (SQLiteCommand maxCmd = new SQLiteCommand("select MAX([Session Index]) from " + tableName, sqliteConnection))
                    {
                        object latestSession = maxCmd.ExecuteScalar();
                        if (latestSession != null && !string.IsNullOrEmpty(latestSession.ToString()))
                        {
                            SessionID = int.Parse(latestSession.ToString());
                        }
                    }
                    using (SQLiteCommand SqlCommandObj = new SQLiteCommand("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from " + tableName + " where [Session Index] = " + SessionID + " order by [Display Name] desc ", sqliteConnection))
                    {
                        using (SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter(SqlCommandObj))
                        {
                            dataAdapter.Fill(reportTable);
                        }
                    }
                }

                // Exports reportTable as loaded. With dbType 0, no rows were loaded after the
                // clear.
                DispatchExports(details, "List of Groups", reportTable);
            }
            catch (Exception ex)
            {
                // Failures in table creation, the snapshot read or the export end here and are
                // only logged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart - End", ex.Message);
            }
        }
    }
}
