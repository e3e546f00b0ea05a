/*
 * Builds the "recently created" users and groups reports from a database that keeps one numbered
 * snapshot per collection run. FillRecentUserGrid and FillRecentGroupGrid first read the tenant's
 * ServerSettings XML to get a connection. They then take one past the highest stored session
 * index, create the snapshot table if it is missing, and call the matching Enumerate method to
 * collect and store a new snapshot. Next they read that session's rows into the shared reportTable
 * and keep those that pass a date filter based on today minus details.InactiveDays. Finally they
 * sort the rows by Created Date and pass them to DeliverReport. EnumerateRecentUser pages through
 * the Graph beta users endpoint, turns each user into a row tagged with the session index and run
 * time, and bulk-inserts the rows.
 */
using Newtonsoft.Json;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Web;
using static Pelvera.Office.Application.Logging.ErrorLog;
using IxneVio;

namespace Office365Reporting
{
    internal partial class AdminRoleReporter
    {
        /// <summary>
        /// Collects every user from Graph into GetUser_tbl_1 as a new session. It works out the
        /// session index by the same rule FillRecentUserGrid uses, so both arrive at the same
        /// number unless another writer adds a session in between. Every failure is caught and
        /// logged, so callers never see an exception; a failure before the insert leaves the table
        /// without a new session.
        /// </summary>
        public void EnumerateRecentUser(string UserName, string Password, ManagerXmlDetails xmlData)
        {
            try
            {
                int gridSessionid = -1;
                object sessionID = "";
                string getUserTableName = "GetUser_tbl_1";
                SPOnlineReporter.DatabaseSettings databaseSettings = new DatabaseSettings();
                string LogFOlder = MailSuite.Support.Common.getLogFOlder();
                string xmlFile = string.Format("{0}\\{1}\\{2}.XML", LogFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string userServerName = string.Empty;
                string userDatabaseName = string.Empty;
                string userTableName = string.Empty;
                short usDBAuthentication = 0;
                short usDataBaseType = 0;
                // The returned connection object's concrete type follows usDataBaseType, as the
                // casts below assume: OleDb for 0, SqlClient for 1 and SQLite for 2.
                var userObj = databaseSettings.GetSqlServerSettingsFromXML(xmlFile, ref usDBAuthentication,
                    ref userServerName, ref userDatabaseName, ref userTableName,
                    ref usDataBaseType, MailSuite.Support.Valuestore.TenantName);
                // Taken once, so every row written by this run carries the same Current Date.
                DateTime currentdate = DateTime.Now;
                var CurVal = MailSuite.Support.Common.ConvertValueToDbtype(currentdate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                    "System.DateTime",usDataBaseType);
                try
                {
                    // Asks for the highest stored session index on whichever provider the settings
                    // name. A table with no rows yields DBNull, whose text is empty. A failing
                    // query, such as one against a missing table, is logged and leaves sessionID
                    // as the empty string. Both cases lead to index 1 below.
                    if (usDataBaseType == 0)
                    {
                        OleDbConnection conn = (OleDbConnection)userObj;
                        SqlConnection conn1 = new SqlConnection();
                        using (OleDbCommand command = new OleDbCommand("select MAX([Session Index]) from " + getUserTableName, conn))
                        {
                            sessionID = command.ExecuteScalar();
                        }
                    }
                    else if (usDataBaseType == 1)
                    {
                        SqlConnection conn = (SqlConnection)userObj;
                        OleDbConnection conn1 = null;
                        using (SqlCommand command = new SqlCommand("select MAX([Session Index]) from " + getUserTableName, conn))
                        {
                            sessionID = command.ExecuteScalar();
                        }
                    }
                    else if (usDataBaseType == 2)
                    {
                        SQLiteConnection conn = (SQLiteConnection)userObj;
                        OleDbConnection conn1 = null;
                        using (SQLiteCommand command = new SQLiteCommand("select MAX([Session Index]) from " + getUserTableName, conn))
                        {
                            sessionID = command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception enumerateallusergroup0)
                {
                    ActiveErrorLogWriter.WriteToLog(logSource, "enumerategetuser", enumerateallusergroup0.Message);
                }
                // Example: a stored maximum of 7 gives session 8 for every row this run writes.
                if (!string.IsNullOrEmpty(sessionID.ToString()))
                {
                    gridSessionid = int.Parse(sessionID.ToString());
                    gridSessionid++;
                }
                else
                {
                    gridSessionid = 1;
                }
                var rootp = new MailSuite.Support.GraphProperties.RootObject();
                var olist = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                // Columns mirror the GetUser_tbl_1 layout that FillRecentUserGrid creates. Created
                // Date, Session Index and Current Date are typed so they are held as dates and an
                // integer; all other columns hold text.
                DataTable jjdrwj = new DataTable();
                jjdrwj.Columns.Add("Display Name");
                jjdrwj.Columns.Add("Mail Address");
                jjdrwj.Columns.Add("Mail");
                jjdrwj.Columns.Add("First Name");
                jjdrwj.Columns.Add("Last Name");
                jjdrwj.Columns.Add("User Enabled");
                jjdrwj.Columns.Add("User Type");
                jjdrwj.Columns.Add("Office");
                jjdrwj.Columns.Add("Department");
                jjdrwj.Columns.Add("Designation");
                jjdrwj.Columns.Add("Is Licensed");
                jjdrwj.Columns.Add("Mobile");
                jjdrwj.Columns.Add("City");
                jjdrwj.Columns.Add("Country");
                jjdrwj.Columns.Add("Usage Location");
                jjdrwj.Columns.Add("Created Date",typeof(DateTime));
                jjdrwj.Columns.Add("Deleted Date");
                jjdrwj.Columns.Add("Session Index",typeof(int));
                jjdrwj.Columns.Add("Current Date",typeof(DateTime));
                try
                {
                    // One token and one client serve every page request of this run; the Bearer
                    // header is set once on the client.
                    var accessToken = MailSuite.Support.Common.GetAuthResult();
                    HttpClient hhh = new HttpClient();
                    hhh.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
                    // No query options are added, so the page size and the properties returned are
                    // whatever the endpoint gives by default.
                    var ss = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users";
                    // Each pass fetches one page, blocking on .Result, and replaces rootp with it.
                    // The loop therefore follows the link that rootp.nextPage holds from the
                    // previous page and stops once a page leaves it null or empty.
                    do
                    {
                        if (!string.IsNullOrEmpty(rootp.nextPage))
                        {
                            ss = rootp.nextPage;
                        }
                        var result = hhh.GetAsync(ss, HttpCompletionOption.ResponseContentRead).Result;
                        var responseJson = result.Content.ReadAsStringAsync().Result;
                        try
                        {
                            // A non-success status is only logged, and the body is still parsed
                            // below. If the parsed page has no value list, the foreach throws and
                            // the catch at the end of this block ends the whole run with nothing
                            // inserted.
                            if (!result.IsSuccessStatusCode)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", result.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", responseJson);
                            }
                        }
                        catch { }
                        // The body is deserialized as returned, so escaped characters inside
                        // JSON strings keep their escape.
                        rootp = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(responseJson);
                        // All pages are gathered into olist before any row is built, so a failure
                        // on a later page stores none of the earlier pages either.
                        foreach (var jkl in rootp.value)
                        {
                            try
                            {
                                olist.Add(jkl);
                            }
                            catch (Exception recentuser3)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "enumerategetuser", recentuser3.Message);
                            }
                        }
                    }
                    while (!string.IsNullOrEmpty(rootp.nextPage));
                    if (olist.Count>0)
                    {
                        foreach (var ff1 in olist)
                        {
                            // Each user is converted inside its own try, so one bad record is
                            // logged and left out while the rest are still stored. For example, a
                            // missing or unparsable createdDateTime makes DateTime.Parse throw and
                            // drops only that user.
                            try
                            {
                                DataRow row = jjdrwj.NewRow();
                                row["Display Name"] = ff1.displayName;
                                row["Mail Address"] = ff1.userPrincipalName;
                                row["Mail"] = ff1.mail;
                                row["First Name"] = ff1.givenName;
                                row["Last Name"] = ff1.surname;
                                // accountEnabled goes into an untyped, and therefore string,
                                // column, so it is stored as text.
                                row["User Enabled"] = ff1.accountEnabled;
                                row["User Type"] = ff1.userType;
                                row["Office"] = ff1.officeLocation;
                                row["Department"] =ff1.department;
                                row["Designation"] = ff1.jobTitle;
                                // Licensed means at least one assigned license. A null list counts
                                // as none and gives "No".
                                if (ff1.assignedLicenses != null && ff1.assignedLicenses.Count>0)
                                {
                                    row["Is Licensed"] = "Yes";
                                }
                                else
                                {
                                    row["Is Licensed"] = "No";
                                }
                                row["Mobile"] = ff1.mobilePhone;
                                row["City"] = ff1.city;
                                row["Country"] = ff1.country;
                                row["Usage Location"] = ff1.usageLocation;
                                // RoundtripKind keeps the timestamp's kind, so a Graph value
                                // ending in Z becomes a UTC DateTime instead of being shifted to
                                // local time.
                                row["Created Date"] = DateTime.Parse(ff1.createdDateTime, null, DateTimeStyles.RoundtripKind);
                                row["Deleted Date"] = null;
                                try
                                {
                                    // A deletion time is parsed only when present. If parsing
                                    // fails, the error is swallowed and the field keeps the value
                                    // set just above.
                                    if (ff1.deletedDateTime!=null)
                                    {
                                        row["Deleted Date"] = DateTime.Parse(ff1.deletedDateTime, null, DateTimeStyles.RoundtripKind);
                                    }
                                }
                                catch { }
                                // Every row of the run shares this session index and the run time,
                                // which is how the Fill method picks out this run's snapshot.
                                row["Session Index"] = gridSessionid;
                                row["Current Date"] = currentdate;
                                jjdrwj.Rows.Add(row);
                            }
                            catch (Exception bhnmb)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser", bhnmb.Message);
                            }
                        }                        
                    }
                    // Nothing is written when no user row survived. An empty run therefore adds no
                    // session, and the next run computes the same index again.
                    if (jjdrwj.Rows.Count > 0)
                    {
                        InsertRowsIntoTable(userObj, jjdrwj, getUserTableName);
                    }
                }
                catch (Exception qqwwa)
                {
                    // Any failure while fetching, converting or storing ends here and leaves the
                    // table without a new session.
                    ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser - PsCredentials", qqwwa.Message);
                }                
            }
            catch (Exception dyimy3)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser", dyimy3.Message);
            }
            // Delivery happens here only when filledFromDatabase is false, and it sends the shared
            // reportTable rather than the rows just collected.
            if (!filledFromDatabase)
            {
                DeliverReport(xmlData, "Recently Created Users", reportTable);
            }
        }

        /// <summary>
        /// Builds the recently created users report from a fresh collection. It computes the index
        /// the new session will get, ensures GetUser_tbl_1 exists, runs EnumerateRecentUser, then
        /// reads back only that session's rows. The SessionID argument is overwritten before use.
        /// Only database types 1 and 2 create and read the table; with type 0, reportTable stays
        /// empty.
        /// </summary>
        public void FillRecentUserGrid(ManagerXmlDetails details, int SessionID)
        {
            try
            {
                var ssd = new CreatedSinceRangeFilter();
                string getUserTableName = "GetUser_tbl_1";
                // reportTable is shared by both report methods, so it is emptied before this run's
                // rows are loaded into it.
                reportTable.Rows.Clear();
                SPOnlineReporter.DatabaseSettings databaseSettings = new DatabaseSettings();
                string LogFOlder = MailSuite.Support.Common.getLogFOlder();
                string xmlFile = string.Format("{0}\\{1}\\{2}.XML", LogFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string userServerName = string.Empty;
                string userDatabaseName = string.Empty;
                string userTableName = string.Empty;
                short usDBAuthentication = 0;
                short usDataBaseType = 0;
                var userObj = databaseSettings.GetSqlServerSettingsFromXML(xmlFile, ref usDBAuthentication,
                        ref userServerName, ref userDatabaseName, ref userTableName,
                        ref usDataBaseType, MailSuite.Support.Valuestore.TenantName);
                // Same MAX query as in EnumerateRecentUser; an error is logged and leaves the
                // empty string, which leads to index 1.
                object sessionID = "";
                try
                {
                    if (usDataBaseType == 0)
                    {
                        OleDbConnection conn = (OleDbConnection)userObj;
                        SqlConnection conn1 = new SqlConnection();
                        using (OleDbCommand command = new OleDbCommand("select MAX([Session Index]) from " + getUserTableName, conn))
                        {
                            sessionID = command.ExecuteScalar();
                        }
                    }
                    else if (usDataBaseType == 1)
                    {
                        SqlConnection conn = (SqlConnection)userObj;
                        OleDbConnection conn1 = null;
                        using (SqlCommand command = new SqlCommand("select MAX([Session Index]) from " + getUserTableName, conn))
                        {
                            sessionID = command.ExecuteScalar();
                        }
                    }
                    else if (usDataBaseType == 2)
                    {
                        SQLiteConnection conn = (SQLiteConnection)userObj;
                        OleDbConnection conn1 = null;
                        using (SQLiteCommand command = new SQLiteCommand("select MAX([Session Index]) from " + getUserTableName, conn))
                        {
                            sessionID = command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception erhjnfg)
                {
                    ActiveErrorLogWriter.WriteToLog(logSource, "FillUserGrid", erhjnfg.Message);
                }
                // The session that the collection below adds: one past the highest stored index, or 1.
                SessionID = string.IsNullOrEmpty(sessionID.ToString()) ? 1 : int.Parse(sessionID.ToString()) + 1;
                // The table is created only if it is missing, so earlier sessions are kept. SQL
                // Server gets nvarchar(max) text columns, while SQLite, which does not enforce
                // lengths, gets plain nvarchar. Created Date is a datetime in both, which the
                // Field<DateTime> sort below relies on.
                if (usDataBaseType == 1)
                {
                    SqlConnection conn = (SqlConnection)userObj;
                    OleDbConnection conn1 = null;
                    SQLiteConnection conn2 = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(getUserTableName, conn, conn1, conn2, usDataBaseType))
                    {
                        using (SqlCommand command = new SqlCommand(string.Format("create table [{0}] ([Display Name] nvarchar(max), [Mail Address] nvarchar(max), [Mail] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [User Enabled] nvarchar(max), [User Type] nvarchar(max), [Office] nvarchar(max), [Department] nvarchar(max), [Designation] nvarchar(max), [Is Licensed] nvarchar(max), [Mobile] nvarchar(max), [City] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", getUserTableName), conn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }
                else if(usDataBaseType==2)
                {
                    SqlConnection conn = new SqlConnection();
                    OleDbConnection conn1=null;
                    SQLiteConnection conn2 = (SQLiteConnection)userObj;
                    if (!DoesTableExistInDatabase(getUserTableName, conn, conn1, conn2, usDataBaseType))
                    {
                        using (SQLiteCommand command = new SQLiteCommand(string.Format("create table [{0}] ([Display Name] nvarchar, [Mail Address] nvarchar, [Mail] nvarchar, [First Name] nvarchar, [Last Name] nvarchar, [User Enabled] nvarchar, [User Type] nvarchar, [Office] nvarchar, [Department] nvarchar, [Designation] nvarchar, [Is Licensed] nvarchar, [Mobile] nvarchar, [City] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", getUserTableName), conn2))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }
                // Must run after the table check, so the insert has a table, and before the
                // select, so the new session is there to read. Example: a stored maximum of 7 set
                // SessionID to 8 above, and EnumerateRecentUser tags its rows 8 by the same rule.
                EnumerateRecentUser(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, details);
                if (usDataBaseType == 1)
                {
                    SqlConnection conn = (SqlConnection)userObj;
                    // The session index is formatted straight into the SQL. The 15 columns chosen
                    // leave out Mail, Deleted Date and the two bookkeeping columns.
                    using (SqlCommand command = new SqlCommand(string.Format("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from {0} where [Session Index] = {1}", getUserTableName, SessionID), conn))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(command))
                        {
                            da.Fill(reportTable);
                        }
                    }
                }
                else if (usDataBaseType == 2)
                {
                    SQLiteConnection conn = (SQLiteConnection)userObj;
                    using (SQLiteCommand command = new SQLiteCommand(string.Format("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from {0} where [Session Index] = {1}", getUserTableName, SessionID), conn))
                    {
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(command))
                        {
                            da.Fill(reportTable);
                        }
                    }
                }
                // The cutoff is midnight today minus details.InactiveDays; for InactiveDays = 30
                // it is midnight 30 days ago. Rows are kept as
                // CreatedSinceRangeFilter.IsCreatedSince judges them against that cutoff.
                DateTime ddtt = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
                ssd.dtUserDefinedDate = ddtt.AddDays(-(details.InactiveDays));
                // Sorted oldest first by Created Date. CopyToDataTable throws when no row passes,
                // so a run with no qualifying users ends in the catch below and sends no report.
                var finalOne = reportTable.AsEnumerable().Where(ssd.IsCreatedSince).OrderBy(fg => fg.Field<DateTime>("Created Date")).CopyToDataTable();
                DeliverReport(details, "Recently created Users", finalOne);
            }
            catch(Exception hj)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "FillUserGrid - End", hj.Message);
            }
        }
        /// <summary>
        /// Same flow as FillRecentUserGrid, but for groups, using GetDistributionGroup_tbl_3,
        /// EnumerateRecentGroup and CreatedInRangeFilter. The SessionID argument is likewise
        /// replaced, and the select finds rows only if they were stored under that same index.
        /// </summary>
        public void FillRecentGroupGrid(ManagerXmlDetails details, int SessionID)
        {
            try
            {
                var sddk = new CreatedInRangeFilter();
                string getGroupTableName = "GetDistributionGroup_tbl_3";
                // Emptied first for the same reason as in the user report, since reportTable is
                // shared.
                reportTable.Rows.Clear();
                SPOnlineReporter.DatabaseSettings databaseSettings = new DatabaseSettings();
                string LogFOlder = MailSuite.Support.Common.getLogFOlder();
                string xmlFile = string.Format("{0}\\{1}\\{2}.XML", LogFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string userServerName = string.Empty;
                string userDatabaseName = string.Empty;
                string userTableName = string.Empty;
                short usDBAuthentication = 0;
                short usDataBaseType = 0;
                var userObj = databaseSettings.GetSqlServerSettingsFromXML(xmlFile, ref usDBAuthentication,
                        ref userServerName, ref userDatabaseName, ref userTableName,
                        ref usDataBaseType, MailSuite.Support.Valuestore.TenantName);
                object sessionID = "";
                try
                {
                    if (usDataBaseType == 0)
                    {
                        OleDbConnection conn = (OleDbConnection)userObj;
                        SqlConnection conn1 = new SqlConnection();
                        using (OleDbCommand command = new OleDbCommand("select MAX([Session Index]) from " + getGroupTableName, conn))
                        {
                            sessionID = command.ExecuteScalar();
                        }
                    }
                    else if (usDataBaseType == 1)
                    {
                        SqlConnection conn = (SqlConnection)userObj;
                        OleDbConnection conn1 = null;
                        using (SqlCommand command = new SqlCommand("select MAX([Session Index]) from " + getGroupTableName, conn))
                        {
                            sessionID = command.ExecuteScalar();
                        }
                    }
                    else if (usDataBaseType == 2)
                    {
                        SQLiteConnection conn = (SQLiteConnection)userObj;
                        OleDbConnection conn1 = null;
                        using (SQLiteCommand command = new SQLiteCommand("select MAX([Session Index]) from " + getGroupTableName, conn))
                        {
                            sessionID = command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception cbn)
                {
                    // A failing query, such as one against a missing table, is logged and leaves
                    // the empty string, which leads to index 1.
                    ActiveErrorLogWriter.WriteToLog(logSource, "FillRecentGroupGrid", cbn.Message);
                }
                // The session that the collection below adds: one past the highest stored index, or 1.
                SessionID = string.IsNullOrEmpty(sessionID.ToString()) ? 1 : int.Parse(sessionID.ToString()) + 1;
                // In the group table, Member Count is an int and Created Date a datetime, while
                // Deleted DateTime is kept as text. As with users, an existing table is left as it
                // is.
                if (usDataBaseType == 1)
                {
                    SqlConnection conn = (SqlConnection)userObj;
                    OleDbConnection conn1 = null;
                    SQLiteConnection conn2 = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(getGroupTableName, conn, conn1, conn2, usDataBaseType))
                    {
                        using (SqlCommand command = new SqlCommand(string.Format("create table [{0}] ([Id] nvarchar(max), [Deleted DateTime] nvarchar(max), [Classification] nvarchar(max), [Created Date] datetime, [Description] nvarchar(max), [Display Name] nvarchar(max), [Group Type] nvarchar(max), [Mail Address] nvarchar(max), [Mail Enabled] nvarchar(max), [Mail NickName] nvarchar(max), [Security Enabled] nvarchar(max), [Visibility] nvarchar(max), [Member Count] int, [Session Index] int, [Current Date] datetime)", getGroupTableName), conn))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }
                else if (usDataBaseType == 2)
                {
                    SqlConnection conn = new SqlConnection();
                    OleDbConnection conn1 = null;
                    SQLiteConnection conn2 = (SQLiteConnection)userObj;
                    if (!DoesTableExistInDatabase(getGroupTableName, conn, conn1, conn2, usDataBaseType))
                    {
                        using (SQLiteCommand command = new SQLiteCommand(string.Format("create table [{0}] ([Id] nvarchar, [Deleted DateTime] nvarchar, [Classification] nvarchar, [Created Date] datetime, [Description] nvarchar, [Display Name] nvarchar, [Group Type] nvarchar, [Mail Address] nvarchar, [Mail Enabled] nvarchar, [Mail NickName] nvarchar, [Security Enabled] nvarchar, [Visibility] nvarchar, [Member Count] int, [Session Index] int, [Current Date] datetime)", getGroupTableName), conn2))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                }
                // Runs between the table check and the read-back, as in the user report, so the
                // new session exists when it is selected.
                EnumerateRecentGroup(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, details);
                if (usDataBaseType == 1)
                {
                    SqlConnection conn = (SqlConnection)userObj;
                    // Only five columns reach the report, and the session filter limits them to
                    // the run just made.
                    using (SqlCommand command = new SqlCommand(string.Format("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from {0} where [Session Index] = {1}", getGroupTableName, SessionID), conn))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(command))
                        {
                            da.Fill(reportTable);
                        }
                    }
                }
                else if (usDataBaseType == 2)
                {
                    SQLiteConnection conn = (SQLiteConnection)userObj;
                    using (SQLiteCommand command = new SQLiteCommand(string.Format("select [Display Name], [Mail Address], [Group Type], [Created Date], [Member Count] from {0} where [Session Index] = {1}", getGroupTableName, SessionID), conn))
                    {
                        using (SQLiteDataAdapter da = new SQLiteDataAdapter(command))
                        {
                            da.Fill(reportTable);
                        }
                    }
                }
                // Same cutoff as the user report, today at midnight minus InactiveDays, applied
                // through CreatedInRangeFilter.IsCreatedInRange.
                DateTime ddtt = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
                sddk.dtUserDefinedDate = ddtt.AddDays(-(details.InactiveDays));
                // Sorted oldest first. If no group passes, CopyToDataTable throws, and the run
                // ends in the log below with no report.
                var finalOne = reportTable.AsEnumerable().Where(sddk.IsCreatedInRange).OrderBy(row => row.Field<DateTime>("Created Date")).CopyToDataTable();
                DeliverReport(details, "Recently created groups", finalOne);
            }
            catch(Exception hh36)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "FillRecentGroupGrid - End", hh36.Message);
            }
        }
    }
}
