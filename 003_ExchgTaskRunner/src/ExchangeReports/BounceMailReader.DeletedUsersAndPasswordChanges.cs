/*
 * Reads the tenant's users from Microsoft Graph and keeps them in a database. It then builds the
 * recently deleted users and recent password change reports from the stored rows.
 * EnumerateRecentDeletedUser picks the next session number and reads every Graph page. It saves
 * all users under that session and then calls FillRecentDeletedUserGrid, which reloads the latest
 * session and filters it by deletion date into the shared reportTable field. Both fill methods set
 * the shared reportDispatched flag, which decides whether EnumerateRecentDeletedUser calls
 * DispatchExports itself. Each method gets its own connection from the server settings file and
 * branches on the database type: 0 uses OleDb, 1 uses SQL Server and 2 uses SQLite.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Web;
using ExchgTaskRunner;
using Newtonsoft.Json;
using IxneVio;

namespace ExchangeReports
{
    internal partial class BounceMailReader
    {
        /// <summary>
        /// Reads the tenant's users, saves them as a new session and builds the recently deleted users report.
        /// </summary>
        /// <remarks>
        /// The users are read page by page from the Microsoft Graph endpoint (https://graph.microsoft.com/beta/users).
        /// For each user the display name, addresses, names, account state, user type, office, department,
        /// job title, license state, mobile, city, country, usage location, creation date and deletion date are stored.
        /// </remarks>
        /// <param name="UserName">
        /// The user principal name (UPN) of the account.
        /// </param>
        /// <param name="Password">
        /// The password of the account.
        /// </param>
        /// <param name="xmlData">
        /// The report and export settings.
        /// </param>
        public void EnumerateRecentDeletedUser(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {
            try
            {
                int SessionID = -1;
                // Starts as an empty string so that a failed MAX query or an unknown database type
                // falls through to session 1 below.
                object maxValueS = "";
                string tableName = "GetUser_tbl_1"; // Defines the name of the table

                // Creates a new instance of DatabaseSettings
                SPOnlineReporter.DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();

                // Returns the current log folder
                string applicationFolder = MailSuite.Support.Common.getLogFOlder();

                // Combines the application folder, Pelvera O365 tool settings, and the server setting into a string
                string xmlFilePath = string.Format("{0}\\{1}\\{2}.XML", applicationFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                /// Creates string variables that receive the server settings
                //// Represents the server name
                string sqlServerName = string.Empty;

                //// Represents the database name
                string SQLDatabaseName = string.Empty;

                string securityMode = string.Empty;

                short SecurityMode = 0;

                short currentDatabaseType = 0;

                // Fills the ref arguments from the settings file and returns the connection
                // object; the casts below expect its concrete type to match currentDatabaseType.
                object connection = databaseSettings.GetSqlServerSettingsFromXML(xmlFilePath, ref SecurityMode, ref sqlServerName, ref SQLDatabaseName, ref securityMode, ref currentDatabaseType, MailSuite.Support.Valuestore.TenantName);

                /// Gets the current date and time from the system 
                DateTime currentdatetime = DateTime.Now;

                /// Calls the method and sends the current date and time in string format 
                MailSuite.Support.Common.ConvertValueToDbtype(currentdatetime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", currentDatabaseType);

                try
                {
                    /// If the database option selected is MS Access
                    if (currentDatabaseType == 0)
                    {
                        /// OleDBConnection
                        var msaccessConnection = (OleDbConnection)connection;
                        var sqlconn = new SqlConnection();
                        // Reads the highest session number already stored, so that this run's rows
                        // can be told apart from earlier runs.
                        using var sqlCommands = new OleDbCommand("select MAX([Session Index]) from " + tableName, msaccessConnection);
                        maxValueS = sqlCommands.ExecuteScalar();
                    }
                    /// If the database option selected is MSSQL
                    else if (currentDatabaseType == 1)
                    {
                        /// SQLConnection
                        var sqlConnection = (SqlConnection)connection;
                        var msaccessConn = new OleDbConnection();
                        using var sqlCommand = new SqlCommand("select MAX([Session Index]) from " + tableName, sqlConnection);
                        maxValueS = sqlCommand.ExecuteScalar();
                    }
                    /// If the database option selected is SQLite
                    else if (currentDatabaseType == 2)
                    {
                        /// SQLiteConnection
                        var sqliteConnection = (SQLiteConnection)connection;
                        var msaccessconn = new OleDbConnection();
                        using var sqliteCommand = new SQLiteCommand("select MAX([Session Index]) from " + tableName, sqliteConnection);
                        maxValueS = sqliteCommand.ExecuteScalar();
                    }
                }

                /// Error was encountered
                catch (Exception ex)
                {
                    // A missing table or a failed query only gets logged; maxValueS keeps its
                    // empty value and numbering restarts at 1.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerategetuser", ex.Message);
                }

                /// Checks to see if the session id value is not empty
                if (!string.IsNullOrEmpty(maxValueS.ToString()))
                {
                    // An empty table makes MAX return a database null, whose text is empty, so
                    // that case goes to the else branch; with a stored maximum of 4 this run
                    // becomes session 5.
                    SessionID = int.Parse(maxValueS.ToString());
                    SessionID++;
                }

                /// Otherwise starts with the first session
                else
                {
                    SessionID = 1;
                }

                // Initializes the Graph response, the collected users and the table
                var daa = new MailSuite.Support.GraphProperties.RootObject();
                var respData = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                var RecentlyDeletedUsersGrid = new DataTable();

                // Column names must match the ones the fill step later selects from GetUser_tbl_1,
                // since the table is written straight to the database.
                RecentlyDeletedUsersGrid.Columns.Add("Display Name");
                RecentlyDeletedUsersGrid.Columns.Add("Mail Address");
                RecentlyDeletedUsersGrid.Columns.Add("Mail");
                RecentlyDeletedUsersGrid.Columns.Add("First Name");
                RecentlyDeletedUsersGrid.Columns.Add("Last Name");
                RecentlyDeletedUsersGrid.Columns.Add("User Enabled");
                RecentlyDeletedUsersGrid.Columns.Add("User Type");
                RecentlyDeletedUsersGrid.Columns.Add("Office");
                RecentlyDeletedUsersGrid.Columns.Add("Department");
                RecentlyDeletedUsersGrid.Columns.Add("Designation");
                RecentlyDeletedUsersGrid.Columns.Add("Is Licensed");
                RecentlyDeletedUsersGrid.Columns.Add("Mobile");
                RecentlyDeletedUsersGrid.Columns.Add("City");
                RecentlyDeletedUsersGrid.Columns.Add("Country");
                RecentlyDeletedUsersGrid.Columns.Add("Usage Location");
                // Only Created Date, Session Index and Current Date are typed; every other column,
                // Deleted Date included, defaults to string.
                RecentlyDeletedUsersGrid.Columns.Add("Created Date", typeof(DateTime));
                RecentlyDeletedUsersGrid.Columns.Add("Deleted Date");
                RecentlyDeletedUsersGrid.Columns.Add("Session Index", typeof(int));
                RecentlyDeletedUsersGrid.Columns.Add("Current Date", typeof(DateTime));

                try
                {
                    /// GetAuthResult(); gets the current authorization result
                    string psCredentials = MailSuite.Support.Common.GetAuthResult();

                    // Creates a new HttpClient
                    var httpClient = new HttpClient();
                    // The token from GetAuthResult is sent as a bearer token on every page request
                    // made by this client.
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + psCredentials);
                    var graphUrl = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users";

                    // After the first request, each pass follows the nextPage link from the
                    // previous response, until a response comes back without one.
                    do
                    {
                        /// Determines whether the string is null or empty.
                        if (!string.IsNullOrEmpty(daa.nextPage))
                        {
                            /// Sets the value of the variable graphUrl if the value in daa is not empty 
                            graphUrl = daa.nextPage;
                        }

                        /// Uses the response message and sends an HTTP GET to the graph URL from https://graph.microsoft.com/beta/users
                        var responseMessage = httpClient.GetAsync(graphUrl, HttpCompletionOption.ResponseContentRead).Result;

                        // Blocks on the async calls, then HTML-decodes the body before it is
                        // parsed as JSON.
                        string response = HttpUtility.HtmlDecode(responseMessage.Content.ReadAsStringAsync().Result);

                        // A failed status is only logged, and the body is still deserialized
                        // below; the empty catch keeps a logging failure from ending the loop.
                        try
                        {
                            /// If the graph failed to retrieve the data
                            if (!responseMessage.IsSuccessStatusCode)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", responseMessage.ReasonPhrase);
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", response);
                            }
                        }

                        /// Error occurred
                        catch
                        {
                        }

                        /// Deserializes the response
                        daa = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(response);
                        // If a response has no value list, for example an error body, this loop
                        // throws and the outer catch ends the whole run before anything is saved.
                        foreach (var usr in daa.value)
                        {
                            try
                            {
                                // All pages are collected first, so rows are built and written
                                // only after paging has finished.
                                respData.Add(usr);
                            }
                            /// Error occurred when trying to add the row
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerategetuser", ex.Message);
                            }
                        }
                    }

                    /// While loop to confirm that the string named daa.nextPage is not empty
                    while (!string.IsNullOrEmpty(daa.nextPage));

                    /// Evaluates the size of the respdata storage 
                    if (respData.Count > 0)
                    {
                        /// Each response message from the Graph should be added to the data table 
                        foreach (var UsersData in respData)
                        {
                            // Each user is converted on its own, so one bad record is logged and
                            // skipped while the rest are still added.
                            try
                            {
                                var dr = RecentlyDeletedUsersGrid.NewRow();
                                dr["Display Name"] = UsersData.displayName;
                                dr["Mail Address"] = UsersData.userPrincipalName;
                                dr["Mail"] = UsersData.mail;
                                dr["First Name"] = UsersData.givenName;
                                dr["Last Name"] = UsersData.surname;
                                dr["User Enabled"] = UsersData.accountEnabled;
                                dr["User Type"] = UsersData.userType;
                                dr["Office"] = UsersData.officeLocation;
                                dr["Department"] = UsersData.department;
                                dr["Designation"] = UsersData.jobTitle;
                                // A null or empty license list both count as unlicensed.
                                if (UsersData.assignedLicenses != null && UsersData.assignedLicenses.Count > 0)
                                {
                                    dr["Is Licensed"] = "Yes";
                                }
                                else
                                {
                                    dr["Is Licensed"] = "No";
                                }
                                dr["Mobile"] = UsersData.mobilePhone;
                                dr["City"] = UsersData.city;
                                dr["Country"] = UsersData.country;
                                dr["Usage Location"] = UsersData.usageLocation;
                                // RoundtripKind keeps the time zone that the text carries; a null
                                // or malformed createdDateTime throws here, and the catch below
                                // drops that user.
                                dr["Created Date"] = DateTime.Parse(UsersData.createdDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                // Resets the deletion date first, so that an absent or unparsable
                                // value leaves it unset.
                                dr["Deleted Date"] = null;
                                // A bad deletion date is swallowed, and the row is still added
                                // without one.
                                try
                                {
                                    // Sets the deletion date when one is given
                                    if (UsersData.deletedDateTime != null)
                                    {
                                        // The parsed date is stored in the untyped column, so it
                                        // is kept as text rather than as a DateTime.
                                        dr["Deleted Date"] = DateTime.Parse(UsersData.deletedDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                    }
                                }
                                catch
                                {
                                }
                                // Every row from this run shares one session number and one
                                // timestamp, which is what the fill step selects on.
                                dr["Session Index"] = SessionID;
                                dr["Current Date"] = currentdatetime;

                                /// Adds a new row of information to the RecentlyDeletedUserGrid
                                RecentlyDeletedUsersGrid.Rows.Add(dr);
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser", ex.Message);
                            }
                        }
                    }

                    /// Saves the rows when any users were read
                    if (RecentlyDeletedUsersGrid.Rows.Count > 0)
                    {
                        // The rows must be written before FillRecentDeletedUserGrid runs, because
                        // that method reads the report back from the database rather than from
                        // this table.
                        WriteToDatabase(connection, RecentlyDeletedUsersGrid, tableName);

                        /// Fills the table
                        FillRecentDeletedUserGrid(xmlData, SessionID);
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser - PsCredentials", ex.Message);
                }

            }

            // Error occurred, failed to enumerate the deleted user list
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser", ex.Message);
            }
            // Both fill methods set reportDispatched, so this export runs only when the fill step
            // was not reached during this call and the flag was not already set.
            if (!reportDispatched)
            {
                DispatchExports(xmlData, "Recently Deleted Users", reportTable);
            }
        }

        /// <summary>
        /// Handles the process of filling the data onto the data table of the recently deleted users report
        /// </summary>
        /// <param name="details">
        /// User Details
        /// </param>
        /// <param name="SessionID">
        /// The Session Identification number
        /// </param>
        public void FillRecentDeletedUserGrid(ExchgTaskRunner.XmlDetails details, int SessionID)
        {
            // The filter keeps rows whose deletion date falls within range of the cutoff set on
            // dtUserDefinedDate.
            DeletedUserFilter filter = new DeletedUserFilter();
            // Replaced up front, so a failed or empty run leaves an empty report instead of an
            // earlier one.
            reportTable = new DataTable();

            // With InactiveDays set to 30, the cutoff is today's midnight minus 30 days.
            DateTime UserDefinedDate = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
            filter.dtUserDefinedDate = UserDefinedDate.AddDays(-details.InactiveDays);
            // The flag is set before any work, so even if this method fails the caller skips
            // DispatchExports.
            reportDispatched = true;

            try
            {
                DataTable dtbl = new DataTable();
                string tableName = "GetUser_tbl_1";
                SPOnlineReporter.DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();
                string applicationFolder = MailSuite.Support.Common.getLogFOlder();
                string xmlFilePath = string.Format("{0}\\{1}\\{2}.XML", applicationFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string sqlServerName = string.Empty;
                string SQLDatabaseName = string.Empty;
                string securityMode = string.Empty;
                short SecurityMode = 0;
                short DatabaseType = 0;
                object connection = databaseSettings.GetSqlServerSettingsFromXML(xmlFilePath, ref SecurityMode, ref sqlServerName, ref SQLDatabaseName, ref securityMode, ref DatabaseType, MailSuite.Support.Valuestore.TenantName);

                object ses = "";
                try
                {
                    if (DatabaseType == 0)
                    {
                        var msaccessConnection = (OleDbConnection)connection;
                        var sqlCon = new SqlConnection();
                        // Repeats the MAX query, so the report always uses the newest session in
                        // the table.
                        using var command = new OleDbCommand("select MAX([Session Index]) from " + tableName, msaccessConnection);
                        ses = command.ExecuteScalar();
                    }
                    else if (DatabaseType == 1)
                    {
                        var msaccessCon = new OleDbConnection();
                        var sqlConnection = (SqlConnection)connection;
                        using var command = new SqlCommand("select MAX([Session Index]) from " + tableName, sqlConnection);
                        ses = command.ExecuteScalar();
                    }
                    else if (DatabaseType == 2)
                    {
                        var sqliteConnection = (SQLiteConnection)connection;
                        var msaccess = new OleDbConnection();
                        using var command = new SQLiteCommand("select MAX([Session Index]) from " + tableName, sqliteConnection);
                        ses = command.ExecuteScalar();
                    }

                    // The stored maximum overrides the SessionID argument; the argument is kept
                    // only when the table is empty or the query failed.
                    if (!string.IsNullOrEmpty(ses.ToString()))
                    {
                        SessionID = int.Parse(ses.ToString());
                    }

                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillRecentDeletedUserGrid", ex.Message);
                }

                // Creates the table only for SQL Server and SQLite, and only when it is missing;
                // the OleDb type has no create branch here.
                if (DatabaseType == 1)
                {
                    var sqlconnection = (SqlConnection)connection;
                    var msaccessConn = new OleDbConnection();
                    var sqliteConnection = new SQLiteConnection();

                    if (!DoesTableExistInDatabase(tableName, sqlconnection, msaccessConn, sqliteConnection, 1))
                    {
                        // The column list mirrors the DataTable built in
                        // EnumerateRecentDeletedUser, so that the two stay compatible.
                        using (var createtable = new SqlCommand($@"create table [{tableName}] ([Display Name] nvarchar(max), [Mail Address] nvarchar(max), [Mail] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [User Enabled] nvarchar(max), [User Type] nvarchar(max), [Office] nvarchar(max), [Department] nvarchar(max), [Designation] nvarchar(max), [Is Licensed] nvarchar(max), [Mobile] nvarchar(max), [City] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", sqlconnection))
                        {
                            createtable.ExecuteNonQuery();
                        }
                    }
                }
                else if (DatabaseType == 2)
                {
                    var sqlconnection = new SqlConnection();
                    var msaccessconn = new OleDbConnection();
                    var sqliteconn = (SQLiteConnection)connection;

                    if (!DoesTableExistInDatabase(tableName, sqlconnection, msaccessconn, sqliteconn, DatabaseType))
                    {
                        // Same layout for SQLite, with its own type names.
                        using (var createtable = new SQLiteCommand($@"create table [{tableName}] ([Display Name] nvarchar, [Mail Address] nvarchar, [Mail] nvarchar(max), [First Name] nvarchar, [Last Name] nvarchar, [User Enabled] nvarchar, [User Type] nvarchar, [Office] nvarchar, [Department] nvarchar, [Designation] nvarchar, [Is Licensed] nvarchar, [Mobile] nvarchar, [City] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", sqliteconn))
                        {
                            createtable.ExecuteNonQuery();
                        }
                    }
                }


                // Loads only rows from the chosen session; the OleDb type has no load branch, so
                // dtbl stays empty for it.
                if (SessionID != -1)
                {
                    if (DatabaseType == 1)
                    {
                        var sqlconnection = (SqlConnection)connection;
                        // Mail, Session Index and Current Date are left out, so the report carries
                        // only the 16 columns named here.
                        using (var command = new SqlCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date], [Deleted Date] from " + tableName + " where [Session Index] = " + SessionID, sqlconnection))
                        {
                            using (var adapter = new SqlDataAdapter(command))
                            {
                                adapter.Fill(dtbl);
                            }
                        }
                    }
                    else if (DatabaseType == 2)
                    {
                        var sqliteConnection = (SQLiteConnection)connection;
                        using (var command = new SQLiteCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date], [Deleted Date] from " + tableName + " where [Session Index] = " + SessionID, sqliteConnection))
                        {
                            using (var adapter = new SQLiteDataAdapter(command))
                            {
                                adapter.Fill(dtbl);
                            }
                        }
                    }
                }

                // Keeps rows that pass the deletion-date filter and sorts them by the deletion
                // date returned from the cached delegate.
                var results = dtbl.AsEnumerable()
                              .Where(filter.IsDeletedWithinRange)
                              .OrderBy(DelegateCache.Instance.GetDeletionDate);

                // CopyToDataTable throws when no row passes the filter; the catch logs it, and
                // reportTable stays the empty table set above.
                reportTable = results.CopyToDataTable();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillRecentDeletedUserGrid - End ", ex.Message);
            }
        }
        /// <summary>
        /// Builds the recent password change report from GetRecentPasswordChange_tbl rows stored
        /// under the given session. It keeps the rows that pass the password-change filter, ordered
        /// by change date. It then exports them locally and by email, as the flags in details ask.
        /// Unlike FillRecentDeletedUserGrid, it uses the SessionID argument as given and has no
        /// catch, so a database error reaches the caller.
        /// </summary>
        public void FillRecentPasswordChangeGrid(ExchgTaskRunner.XmlDetails details, int SessionID)
        {
            var filter = new PasswordChangeDateFilter();
            var dt = new DataTable();
            string tableName = "GetRecentPasswordChange_tbl";
            // Set before loading, so a caller that checks reportDispatched skips its own dispatch
            // even if this method exits early.
            reportDispatched = true;
            DateTime UserDefinedDate = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
            // Same cutoff rule as the deleted users report: today's midnight minus InactiveDays.
            filter.dtUserDefinedDate = UserDefinedDate.AddDays(-details.InactiveDays);
            var database = new SPOnlineReporter.DatabaseSettings();
            string applicationFolder = getLogFOlder();
            string xmlFilePath = string.Format("{0}\\{1}\\{2}.XML", applicationFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string sqlServerName = string.Empty;
            string SQLDatabaseName = string.Empty;
            string securityMode = string.Empty;
            short SecurityMode = 0;
            short DatabaseType = 0;
            object Connection = database.GetSqlServerSettingsFromXML(xmlFilePath, ref SecurityMode, ref sqlServerName, ref SQLDatabaseName, ref securityMode, ref DatabaseType, MailSuite.Support.Valuestore.TenantName);

            if (DatabaseType == 0)
            {
                var msaccessCon = (OleDbConnection)Connection;

                // The session number is concatenated into the query; all three database branches
                // select every column, including the session column [MSession IndexID].
                using (var command = new OleDbCommand("select * from " + tableName + " where [MSession IndexID] = " + SessionID, msaccessCon))
                {
                    using (var dataAdapter = new OleDbDataAdapter(command))
                    {
                        dataAdapter.Fill(dt);
                    }
                }
            }
            else if (DatabaseType == 1)
            {
                var sqlConnection = (SqlConnection)Connection;

                using (var command = new SqlCommand("select * from " + tableName + " where [MSession IndexID] = " + SessionID, sqlConnection))
                {
                    using (var dataAdapter = new SqlDataAdapter(command))
                    {
                        dataAdapter.Fill(dt);
                    }
                }
            }
            else if (DatabaseType == 2)
            {
                var sqliteConnection = (SQLiteConnection)Connection;

                using (var command = new SQLiteCommand("select * from " + tableName + " where [MSession IndexID] = " + SessionID, sqliteConnection))
                {
                    using (var dataAdapter = new SQLiteDataAdapter(command))
                    {
                        dataAdapter.Fill(dt);
                    }
                }
            }

            // Filtering and sorting are deferred, so they run again for each enumeration below.
            var results = dt.AsEnumerable()
                          .Where(filter.IsPasswordChangedWithinRange)
                          .OrderBy(DelegateCache.Instance.GetPasswordChangeDate);

            // The empty check comes first because CopyToDataTable throws on an empty sequence;
            // with no matching rows, nothing is exported.
            if (results.Count() != 0)
            {
                DataTable changedpasswords = results.CopyToDataTable();
                // The refresh and session columns are passed to RemoveColumns before the table is
                // exported.
                changedpasswords.Columns.RemoveColumns(new[] { "Refreshed On", "MSession IndexID" });

                // Local export and email export are checked separately, so either one, both or
                // neither may run.
                if (details.ExportChecked)
                {
                    ExportToLocal(details, changedpasswords, "Recent Password Changes", "");
                }
                if (details.EmailChecked)
                {
                    ExportByEmail(details, changedpasswords, "Recent Password Changes", "");
                }
            }
        }
    }
}
