/*
 * Builds two tenant reports from Microsoft Graph data: recently created users and groups with
 * their member counts. Each enumerate method opens the configured store, where the type is 0 for
 * OleDb, 1 for SQL Server and 2 for SQLite. It picks a new session number one above the highest
 * stored "Session Index", pages through the Graph results, turns each item into a row stamped with
 * that session, and writes the rows to a fixed table. For users, FillRecentUserGrid then reads
 * that session back into the shared reportTable, keeps rows created inside the configured day
 * window, and passes them to DispatchExports. The methods share the partial class's logSource,
 * reportTable and reportDispatched members.
 */
using static Pelvera.Office.Application.Logging.ErrorLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SPOnlineReporter;
using System.Management.Automation;
using System.Windows.Forms;
using System.Globalization;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Graph;
using MailSuite.Support.GraphProperties;

using System.Net.Http;
using System.Security.Policy;
using System.Web;
using Newtonsoft.Json;
using Label = System.Windows.Forms.Label;

namespace ExchangeReports {
    internal partial class BounceMailReader {

        /// <summary>
        /// Stores one snapshot of all tenant users in GetUser_tbl_1, then builds the report from
        /// it. Most failures are logged rather than thrown: a failing MAX query still gives session
        /// 1, a bad user only loses its own row, and a failing Graph call skips the database write.
        /// </summary>
        public void EnumerateRecentUser(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {

            try
            {
                // The -1 is always replaced below, by 1 or by the stored maximum plus one.
                int SessionId = -1;

                object CalculateSessionIndex = "";
                // The same name is used in FillRecentUserGrid, and both methods have to agree on
                // it for the read-back to find the rows written here.
                string TableName = "GetUser_tbl_1";

                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();

                string strFolderPath = MailSuite.Support.Common.getLogFOlder();
                string settingsPath = string.Format("{0}\\{1}\\{2}.XML", strFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string serverName = string.Empty;
                string instanceName = string.Empty;
                string catalogName = string.Empty;

                Int16 trustedConn = 0;
                Int16 useAccessDB = 0;

                // The returned object is cast below according to useAccessDB, which this call sets
                // through its ref argument. 0 means an OleDb connection, 1 a SqlConnection and 2 a
                // SQLiteConnection.
                object connection = ds.GetSqlServerSettingsFromXML(settingsPath, ref trustedConn, ref serverName, ref instanceName, ref catalogName, ref useAccessDB, MailSuite.Support.Valuestore.TenantName);

                // Every row of this run gets the same local timestamp in "Current Date", so one
                // session's rows share one value.
                DateTime currentDateFromDb = System.DateTime.Now;

                MailSuite.Support.Common.ConvertValueToDbtype(currentDateFromDb.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString(), useAccessDB);



                try
                {
                    // For any useAccessDB value other than 0, 1 or 2, no query runs and
                    // CalculateSessionIndex stays "", so the session becomes 1.
                    if (useAccessDB == 0)
                    {
                        OleDbConnection oleDbConn = (OleDbConnection)connection;
                        SqlConnection sqlCon = new SqlConnection();
                        using (OleDbCommand CalSessionIndex = new OleDbCommand("select MAX([Session Index]) from " + TableName, oleDbConn))
                        {
                            CalculateSessionIndex = CalSessionIndex.ExecuteScalar();
                        }
                    }
                    else if (useAccessDB == 1)
                    {
                        SqlConnection sqlCon = (SqlConnection)connection;
                        OleDbConnection oleCon = new OleDbConnection();
                        using (SqlCommand CalSessionIndex = new SqlCommand("select MAX([Session Index]) from " + TableName, sqlCon))
                        {
                            CalculateSessionIndex = CalSessionIndex.ExecuteScalar();
                        }
                    }
                    else if (useAccessDB == 2)
                    {
                        SQLiteConnection sqlCon = (SQLiteConnection)connection;
                        OleDbConnection oleCon = new OleDbConnection();
                        using (SQLiteCommand CalSessionIndex = new SQLiteCommand("select MAX([Session Index]) from " + TableName, sqlCon))
                        {
                            CalculateSessionIndex = CalSessionIndex.ExecuteScalar();
                        }
                    }

                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerategetuser", ex.Message);
                }

                // An empty table makes MAX return DBNull, and DBNull's ToString() is empty, so
                // numbering starts at 1. For example, a stored maximum of 4 gives session 5. A
                // failed query leaves the initial "" in place and also gives 1.
                if (!string.IsNullOrEmpty(CalculateSessionIndex.ToString()))
                {
                    SessionId = int.Parse(CalculateSessionIndex.ToString());
                    SessionId++;
                }
                else
                {
                    SessionId = 1;
                }


                RootObject rootobj = new RootObject();
                List<MailSuite.Support.GraphProperties.PropertyBag> objUserBag = new List<MailSuite.Support.GraphProperties.PropertyBag>();


                // The 19 columns match, in order and by name, the table that FillRecentUserGrid
                // creates for SQL Server and SQLite. "Created Date", "Session Index" and "Current
                // Date" are typed so they are stored as dates and integers.
                DataTable dtUsers = new DataTable();
                dtUsers.Columns.Add("Display Name");
                dtUsers.Columns.Add("Mail Address");
                dtUsers.Columns.Add("Mail");
                dtUsers.Columns.Add("First Name");
                dtUsers.Columns.Add("Last Name");
                dtUsers.Columns.Add("User Enabled");
                dtUsers.Columns.Add("User Type");
                dtUsers.Columns.Add("Office");
                dtUsers.Columns.Add("Department");
                dtUsers.Columns.Add("Designation");
                dtUsers.Columns.Add("Is Licensed");
                dtUsers.Columns.Add("Mobile");
                dtUsers.Columns.Add("City");
                dtUsers.Columns.Add("Country");
                dtUsers.Columns.Add("Usage Location");
                dtUsers.Columns.Add("Created Date", typeof(DateTime));
                dtUsers.Columns.Add("Deleted Date");
                dtUsers.Columns.Add("Session Index", typeof(int));
                dtUsers.Columns.Add("Current Date", typeof(DateTime));

                try
                {

                    // The token from GetAuthResult is sent as a bearer header on every page
                    // request made by this client.
                    var authresult = MailSuite.Support.Common.GetAuthResult();
                    HttpClient client = new HttpClient();
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authresult);
                    var UsersList = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users";

                    // Follows the Graph paging link: the first pass uses the base /beta/users URL,
                    // and later passes use the nextPage value of the previous response. The loop
                    // stops after the first page that carries no nextPage.
                    do
                    {
                        if (!string.IsNullOrEmpty(rootobj.nextPage))
                        {
                            UsersList = rootobj.nextPage;
                        }

                        // The call blocks on .Result, so the whole enumeration runs synchronously
                        // on the calling thread.
                        HttpResponseMessage response = client.GetAsync(UsersList, HttpCompletionOption.ResponseContentRead).Result;
                        var jsonContent = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

                        try
                        {
                            // A failed status is only logged, and the body is still deserialized
                            // next. If that body has no user list, the foreach below throws to the
                            // outer catch and nothing is written.
                            if (!response.IsSuccessStatusCode)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", response.ReasonPhrase);
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", jsonContent);
                            }
                        }
                        catch { }

                        // The body is deserialized as returned, so JSON escapes in values are
                        // kept intact.
                        rootobj = JsonConvert.DeserializeObject<RootObject>(jsonContent);

                        // All pages are gathered into one list before any row is built, so rows
                        // are only created once paging has finished.
                        foreach (MailSuite.Support.GraphProperties.PropertyBag propertyBag in rootobj.value)
                        {
                            try
                            {
                                objUserBag.Add(propertyBag);
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerategetuser", ex.Message);
                            }
                        }

                    } while (!string.IsNullOrEmpty(rootobj.nextPage));


                    // Each user is converted inside its own try, so a user whose fields cannot be
                    // converted is logged and skipped while the rest are still added.
                    if (objUserBag.Count > 0)
                    {
                        foreach (MailSuite.Support.GraphProperties.PropertyBag usr in objUserBag)
                        {

                            try
                            {

                                DataRow drRow = dtUsers.NewRow();
                                drRow["Display Name"] = usr.displayName;
                                drRow["Mail Address"] = usr.userPrincipalName;
                                drRow["Mail"] = usr.mail;
                                drRow["First Name"] = usr.givenName;
                                drRow["Last Name"] = usr.surname;
                                drRow["User Enabled"] = usr.accountEnabled;
                                drRow["User Type"] = usr.userType;
                                drRow["Office"] = usr.officeLocation;
                                drRow["Department"] = usr.department;
                                drRow["Designation"] = usr.jobTitle;

                                // Any non-empty assignedLicenses list counts as licensed; a null
                                // or empty list gives "No".
                                if (usr.assignedLicenses != null && usr.assignedLicenses.Count > 0)
                                {
                                    drRow["Is Licensed"] = "Yes";
                                }
                                else
                                {
                                    drRow["Is Licensed"] = "No";
                                }

                                drRow["Mobile"] = usr.mobilePhone;
                                drRow["City"] = usr.city;
                                drRow["Country"] = usr.country;
                                drRow["Usage Location"] = usr.usageLocation;
                                // RoundtripKind keeps the offset kind of the ISO text, so a value
                                // ending in Z becomes a UTC DateTime. A null createdDateTime makes
                                // Parse throw, and the whole row is then skipped by the catch
                                // below.
                                drRow["Created Date"] = DateTime.Parse(usr.createdDateTime, null, DateTimeStyles.RoundtripKind);
                                drRow["Deleted Date"] = null;

                                // A deletion date that cannot be parsed is ignored, and the row is
                                // still added without it.
                                try
                                {
                                    if (usr.deletedDateTime != null)
                                    {
                                        drRow["Deleted Date"] = DateTime.Parse(usr.deletedDateTime, null, DateTimeStyles.RoundtripKind);
                                    }
                                }
                                catch { }



                                // Every row of this run carries the same session, which is how
                                // FillRecentUserGrid later picks out exactly this snapshot.
                                drRow["Session Index"] = SessionId;
                                drRow["Current Date"] = currentDateFromDb;

                                dtUsers.Rows.Add(drRow);

                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser", ex.Message);
                            }
                        }
                    }

                    // Nothing is written, and the report is not built, when no user produced a
                    // row.
                    if (dtUsers.Rows.Count > 0)
                    {
                        WriteToDatabase(connection, dtUsers, TableName);
                        // Passes the session computed here, but FillRecentUserGrid computes its
                        // own session number again from the table, after this write.
                        FillRecentUserGrid(xmlData, SessionId);
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser - PsCredentials", ex.Message);
                }


            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser", ex.Message); 
            }

            // reportDispatched and reportTable are shared class state. When the export has not
            // already been flagged as dispatched, the current contents of reportTable are exported
            // under the report title.
            if (!reportDispatched)
            {
                DispatchExports(xmlData, "Recently Created Users", reportTable);
            }

        }
        /// <summary>
        /// Prepares GetUser_tbl_1, calls EnumerateGetUser, then reads the newest session back into
        /// reportTable and exports only the users created within the last InactiveDays days. Only
        /// SQL Server (1) and SQLite (2) are handled for creating the table and reading it back, so
        /// with OleDb (0) reportTable stays empty.
        /// </summary>
        public void FillRecentUserGrid(ExchgTaskRunner.XmlDetails details, int SessionID)
        {

            try
            {
                // The filter object's cutoff date is set further down, before its predicate is
                // used in the Where clause.
                CreatedDateFilter r = new CreatedDateFilter();

                string TableName = "GetUser_tbl_1";

                // Clearing first keeps rows from an earlier run out of this report, because
                // adapter.Fill below appends to the existing rows.
                reportTable.Rows.Clear();

                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();

                string strFolderPath = MailSuite.Support.Common.getLogFOlder();

                string settingsPath = string.Format("{0}\\{1}\\{2}.XML", strFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string serverName = string.Empty;
                string instanceName = string.Empty;
                string catalogName = string.Empty;

                Int16 trustedConn = 0;
                Int16 useAccessDB = 0;

                // Reads the same settings file as the enumerate methods, so it reaches the same
                // store and the same table.
                object connection = ds.GetSqlServerSettingsFromXML(settingsPath, ref trustedConn, ref serverName, ref instanceName, ref catalogName, ref useAccessDB, MailSuite.Support.Valuestore.TenantName);

                object CalculateSessionIndex = "";

                try
                {
                    // This is the same MAX lookup as in EnumerateRecentUser. It runs before
                    // EnumerateGetUser adds rows, which is why the session read back later is one
                    // above this result.
                    if (useAccessDB == 0)
                    {
                        OleDbConnection oleDbConn = (OleDbConnection)connection;
                        SqlConnection sqlCon = new SqlConnection();
                        using (OleDbCommand CalSessionIndex = new OleDbCommand("select MAX([Session Index]) from " + TableName, oleDbConn))
                        {
                            CalculateSessionIndex = CalSessionIndex.ExecuteScalar();
                        }
                    }

                    else if (useAccessDB == 1)
                    {
                        SqlConnection sqlCon = (SqlConnection)connection;
                        OleDbConnection oleCon = new OleDbConnection();
                        using (SqlCommand CalSessionIndex = new SqlCommand("select MAX([Session Index]) from " + TableName, sqlCon))
                        {
                            CalculateSessionIndex = CalSessionIndex.ExecuteScalar();
                        }
                    }
                    else if (useAccessDB == 2)
                    {
                        SQLiteConnection sqlCon = (SQLiteConnection)connection;
                        OleDbConnection oleCon = new OleDbConnection();
                        using (SQLiteCommand CalSessionIndex = new SQLiteCommand("select MAX([Session Index]) from " + TableName, sqlCon))
                        {
                            CalculateSessionIndex = CalSessionIndex.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillUserGrid", ex.Message);
                }
                // The session that EnumerateGetUser below adds: one past the highest stored one,
                // or 1.
                SessionID = string.IsNullOrEmpty(CalculateSessionIndex.ToString()) ? 1 : int.Parse(CalculateSessionIndex.ToString()) + 1;

                // The table is created only when it is missing, with the 19 columns in the same
                // order as the row layout built in EnumerateRecentUser. Text columns are
                // nvarchar(max) and the date columns are datetime.
                if (useAccessDB == 1)
                {
                    SqlConnection sqlCon = (SqlConnection)connection;
                    OleDbConnection oleCon = new OleDbConnection();
                    SQLiteConnection sqliteCon = new SQLiteConnection();

                    // DoesTableExistInDatabase takes one connection of each kind. Only the one
                    // that matches useAccessDB is the real connection; the others are new, empty
                    // objects.
                    if (!DoesTableExistInDatabase(TableName, sqlCon, oleCon, sqliteCon, useAccessDB))
                    {
                        using (SqlCommand query2 = new SqlCommand(string.Format("create table [{0}] " +
                                                               "([Display Name] nvarchar(max), [Mail Address] nvarchar(max), [Mail] nvarchar(max), " +
                                                               "[First Name] nvarchar(max), [Last Name] nvarchar(max), [User Enabled] nvarchar(max)" +
                                                               ", [User Type] nvarchar(max), [Office] nvarchar(max), [Department] nvarchar(max), [Designation] nvarchar(max)" +
                                                               ", [Is Licensed] nvarchar(max), [Mobile] nvarchar(max), [City] nvarchar(max), [Country] nvarchar(max)" +
                                                               ", [Usage Location] nvarchar(max), [Created Date] datetime, [Deleted Date] datetime, " +
                                                               "[Session Index] int, " +
                                                               "[Current Date] datetime)", TableName), sqlCon))
                        {
                            query2.ExecuteNonQuery();
                        }
                    }
                }
                else if (useAccessDB == 2)
                {
                    SqlConnection sqlCon = new SqlConnection();
                    OleDbConnection oleCon = new OleDbConnection();
                    SQLiteConnection sqliteCon = (SQLiteConnection)connection;
                    if (!DoesTableExistInDatabase(TableName, sqlCon, oleCon, sqliteCon, useAccessDB))
                    {
                        // SQLite has no nvarchar(max), so plain nvarchar is used, which SQLite
                        // stores with text affinity.
                        using (SQLiteCommand query2 = new SQLiteCommand(string.Format("create table [{0}] " +
                                                              "([Display Name] nvarchar, [Mail Address] nvarchar, [Mail] nvarchar, " +
                                                              "[First Name] nvarchar, [Last Name] nvarchar, [User Enabled] nvarchar" +
                                                              ", [User Type] nvarchar, [Office] nvarchar, [Department] nvarchar, [Designation] nvarchar" +
                                                              ", [Is Licensed] nvarchar, [Mobile] nvarchar, [City] nvarchar, [Country] nvarchar" +
                                                              ", [Usage Location] nvarchar, [Created Date] datetime, [Deleted Date] datetime, " +
                                                              "[Session Index] int, " +
                                                              "[Current Date] datetime)", TableName), sqliteCon))
                        {
                            query2.ExecuteNonQuery();
                        }
                    }
                }



                // The stored credentials from Valuestore are passed here, not those of the caller.
                EnumerateGetUser(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, details);



                // The query selects 15 columns; it leaves out Mail, Deleted Date, Session Index
                // and Current Date. The integer session is placed straight into the WHERE clause,
                // so only that one snapshot's rows are read.
                if (useAccessDB == 1)
                {
                    SqlConnection sqlCon = (SqlConnection)connection;
                    using (SqlCommand selectcmd = new SqlCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled]" +
                                                                    ", [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date]" +
                                                                    " from " + TableName + " where [Session Index] = " + SessionID + "", sqlCon))
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter(selectcmd))
                        {
                            adapter.Fill(reportTable);
                        }
                    }
                }
                else if (useAccessDB == 2)
                {
                    SQLiteConnection sqlCon = (SQLiteConnection)connection;
                    using (SQLiteCommand selectcmd = new SQLiteCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled]" +
                                                                    ", [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date]" +
                                                                    " from " + TableName + " where [Session Index] = " + SessionID + "", sqlCon))
                    {
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(selectcmd))
                        {
                            adapter.Fill(reportTable);
                        }
                    }
                }


                // DateTime.Today is local midnight, and passing it through Convert.ToDateTime
                // leaves it unchanged.
                DateTime CurrentDateFromDb = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
                // The cutoff is midnight InactiveDays days ago. For example, with InactiveDays =
                // 30 the cutoff is midnight 30 days before today.
                r.dtUserDefinedDate = CurrentDateFromDb.AddDays(-details.InactiveDays);


                // Rows that pass the filter are sorted oldest first by "Created Date". If no row
                // passes, CopyToDataTable throws InvalidOperationException. The catch below then
                // logs it, and this method dispatches nothing.
                DataTable dd = reportTable.AsEnumerable().Where(new Func<DataRow, bool>(r.IsCreatedWithinRange)).OrderBy(row => row.Field<DateTime>("Created Date")).CopyToDataTable();

                // This export uses the filtered copy; the unfiltered reportTable is left as it is
                // for the caller's own dispatch.
                DispatchExports(details, "Recently created Users", dd);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillUserGrid - End", ex.Message);              
            }

        }

        /// <summary>
        /// Stores one snapshot of all tenant groups, with a type and a member count for each, in
        /// GetDistributionGroup_tbl_3. This path only writes to the database; it does not build a
        /// report or call DispatchExports.
        /// </summary>
        public void EnumerateRecentGroup(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {

            try
            {
                int SessionId = -1;

                object CalculateSessionIndex = "";
                // No table is created for this name here. If it does not exist, the MAX query
                // fails and is logged, and the session falls back to 1.
                string TableName = "GetDistributionGroup_tbl_3";

                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();

                string strFolderPath = MailSuite.Support.Common.getLogFOlder();
                string settingsPath = string.Format("{0}\\{1}\\{2}.XML", strFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");


                string serverName = string.Empty;
                string instanceName = string.Empty;
                string catalogName = string.Empty;

                Int16 trustedConn = 0;
                Int16 useAccessDB = 0;

                // The connection type is worked out the same way as in EnumerateRecentUser: 0 is
                // OleDb, 1 is SQL Server and 2 is SQLite.
                object connection = ds.GetSqlServerSettingsFromXML(settingsPath, ref trustedConn, ref serverName, ref instanceName, ref catalogName, ref useAccessDB, MailSuite.Support.Valuestore.TenantName);

                DateTime currentDateFromDb = System.DateTime.Now;

                MailSuite.Support.Common.ConvertValueToDbtype(currentDateFromDb.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString(), useAccessDB);


                try
                {
                    if (useAccessDB == 0)
                    {
                        OleDbConnection oleDbConn = (OleDbConnection)connection;
                        SqlConnection sqlCon = new SqlConnection();
                        using (OleDbCommand CalSessionIndex = new OleDbCommand("select MAX([Session Index]) from " + TableName, oleDbConn))
                        {
                            CalculateSessionIndex = CalSessionIndex.ExecuteScalar();
                        }
                    }
                    else if (useAccessDB == 1)
                    {
                        SqlConnection sqlCon = (SqlConnection)connection;
                        OleDbConnection oleCon = new OleDbConnection();
                        using (SqlCommand CalSessionIndex = new SqlCommand("select MAX([Session Index]) from " + TableName, sqlCon))
                        {
                            CalculateSessionIndex = CalSessionIndex.ExecuteScalar();
                        }
                    }
                    else if (useAccessDB == 2)
                    {
                        SQLiteConnection sqlCon = (SQLiteConnection)connection;
                        OleDbConnection oleCon = new OleDbConnection();
                        using (SQLiteCommand CalSessionIndex = new SQLiteCommand("select MAX([Session Index]) from " + TableName, sqlCon))
                        {
                            CalculateSessionIndex = CalSessionIndex.ExecuteScalar();
                        }
                    }

                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratetopdistributiongroup", ex.Message);
                }

                // An empty or failed MAX result gives 1; otherwise the stored maximum plus one is
                // used.
                if (!string.IsNullOrEmpty(CalculateSessionIndex.ToString()))
                {
                    SessionId = int.Parse(CalculateSessionIndex.ToString());
                    SessionId++;
                }
                else
                {
                    SessionId = 1;
                }
                // This repeats the same calculation on the same value, so SessionId ends up
                // unchanged.
                if (!string.IsNullOrEmpty(CalculateSessionIndex.ToString()))
                {
                    SessionId = int.Parse(CalculateSessionIndex.ToString());
                    SessionId++;
                }
                else
                {
                    SessionId = 1;
                }



                // Groups come from the Graph SDK client, while member counts come from raw HTTP
                // calls that share rootobj for paging.
                List<Group> groupList = new List<Group>();
                RootObject rootobj = new RootObject();


                List<MailSuite.Support.GraphProperties.PropertyBag> objUserBag = new List<MailSuite.Support.GraphProperties.PropertyBag>();


                // "Member Count" has no declared type, so the count is stored in the row as text.
                DataTable dtGroup = new DataTable();
                dtGroup.Columns.Add("Display Name");
                dtGroup.Columns.Add("Mail Address");
                dtGroup.Columns.Add("Group Type");
                dtGroup.Columns.Add("Created Date", typeof(DateTime));
                dtGroup.Columns.Add("Member Count");
                dtGroup.Columns.Add("Session Index", typeof(int));
                dtGroup.Columns.Add("Current Date", typeof(DateTime));

                try
                {
                    // Gets the first page of groups with the app-only client for the stored tenant
                    // and application IDs. The call blocks on .Result.
                    var groupListres = MailSuite.Support.Common.GetActiveDirectoryClientAsApplication(MailSuite.Support.Valuestore.TenantId, MailSuite.Support.Valuestore.ApplicationId).Groups.Request().GetAsync().Result;

                    // pagenext is reset at the start of each pass and set again only when another
                    // page has been fetched, so the loop ends after the last page.
                    bool pagenext = false;
                    do
                    {
                        pagenext = false;

                        foreach (Group graphGroup in groupListres.CurrentPage.ToList())
                        {
                            groupList.Add(graphGroup);
                        }

                        if (groupListres.NextPageRequest != null)
                        {
                            groupListres = groupListres.NextPageRequest.GetAsync().Result;
                            pagenext = true;
                        }

                    } while (pagenext);

                    if (groupList.Count > 0)
                    {
                        foreach (Group gs in groupList)
                        {
                            try
                            {
                                // The list is reused for each group and cleared first, so the
                                // count below covers only this group's members.
                                objUserBag.Clear();
                                DataRow dr = dtGroup.NewRow();
                                dr["Display Name"] = gs.DisplayName;
                                dr["Mail Address"] = gs.Mail;
                                // A group without CreatedDateTime makes .Value throw, and that
                                // group's row is then skipped by the catch below. Otherwise the
                                // UTC instant is stored in local time.
                                dr["Created Date"] = gs.CreatedDateTime.Value.UtcDateTime.ToLocalTime();

                                string gsType = string.Empty;
                                // "Unified" in GroupTypes wins over everything else. After that,
                                // SecurityEnabled == true gives securitygroup, and a false or null
                                // value gives distributiongroups. For example, a group with empty
                                // GroupTypes and SecurityEnabled true is a securitygroup.
                                if (gs.GroupTypes.ToList().Count > 0 && gs.GroupTypes.Contains("Unified"))
                                {
                                    gsType = "office365groups";
                                }
                                else if (gs.SecurityEnabled == true)
                                {
                                    gsType = "securitygroup";
                                }
                                else
                                {
                                    gsType = "distributiongroups";
                                }
                                dr["Group Type"] = gsType;

                                if (gs.Id != null)
                                {

                                    // Member pages are read from the beta /groups/{id}/members
                                    // endpoint. A new client and token are made for each group.
                                    var urltouse = string.Format(MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/groups/{0}/members", gs.Id);
                                    var authresult = MailSuite.Support.Common.GetAuthResult();
                                    HttpClient clientRes = new HttpClient();
                                    clientRes.DefaultRequestHeaders.Add("Authorization", "Bearer " + authresult);

                                    // rootobj is shared across groups. Each group's loop only ends
                                    // when nextPage is empty, so the next group starts from its
                                    // own members URL and not from a leftover link.
                                    do
                                    {
                                        if (!string.IsNullOrEmpty(rootobj.nextPage))
                                        {
                                            urltouse = rootobj.nextPage;
                                        }


                                        HttpResponseMessage response = clientRes.GetAsync(urltouse, HttpCompletionOption.ResponseContentRead).Result;
                                        var jsonContent = response.Content.ReadAsStringAsync().Result;

                                        try
                                        {
                                            if (!response.IsSuccessStatusCode)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemeraterecentgroup", response.ReasonPhrase);
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemeraterecentgroup", jsonContent);
                                            }
                                        }
                                        catch { }

                                        // Members are parsed as returned.
                                        rootobj = JsonConvert.DeserializeObject<RootObject>(jsonContent);

                                        foreach (MailSuite.Support.GraphProperties.PropertyBag propertyBag in rootobj.value)
                                        {
                                            try
                                            {
                                                objUserBag.Add(propertyBag);
                                            }
                                            catch (Exception ex)
                                            {
                                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecentgroup", ex.Message);
                                            }
                                        }

                                    } while (!string.IsNullOrEmpty(rootobj.nextPage));

                                    // The count covers every page gathered, including pages whose
                                    // request failed but whose body still had a value list.
                                    dr["Member Count"] = objUserBag.Count;
                                }
                                else
                                {
                                    // A group with no Id gets a count of 0, and no members request
                                    // is made for it.
                                    dr["Member Count"] = 0;
                                }



                                dr["Session Index"] = SessionId;
                                dr["Current Date"] = currentDateFromDb;

                                dtGroup.Rows.Add(dr);
                                // Each row is committed as soon as it is added, so the table holds
                                // no pending changes when it is passed to WriteToDatabase.
                                dtGroup.AcceptChanges();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecentgroup", ex.Message);
                            }
                        }
                    }

                    // Groups are written only when at least one row was built; if paging fails,
                    // the exception is logged below and nothing is stored.
                    if (dtGroup.Rows.Count > 0)
                    {
                        WriteToDatabase(connection, dtGroup, TableName);
                    }

                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecentgroup - PsCredentials", ex.Message);
                }

            }

            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateRecentgroup", ex.Message);              
            }
        }

    }
}
