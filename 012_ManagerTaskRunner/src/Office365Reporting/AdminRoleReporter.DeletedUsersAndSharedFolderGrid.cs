/*
 * Builds two Office 365 reports, recently deleted users and shared mailboxes, by storing a fresh
 * snapshot in a local report table and then reading that snapshot back. Settings come from a
 * ServerSettings XML file in the log folder, which yields one open connection object and a
 * Database code: 0 for OleDb, 1 for SQL Server, 2 for SQLite. Each snapshot is tagged with a
 * session number one past the highest already stored, so a run can select only its own rows. The
 * user report pulls every page of the Graph beta users list into GetUser_tbl_1 and then keeps the
 * deleted users inside the InactiveDays window. The shared-mailbox report fills GetMailbox_tbl and
 * keeps the rows marked IsShared = 'Yes'.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;


namespace Office365Reporting
{
    partial class AdminRoleReporter
    {
        /// <summary>
        /// Fetches every user from Graph and appends them to GetUser_tbl_1 as one new session. It
        /// delivers reportTable itself only when filledFromDatabase is false; when
        /// FillRecentDeletedUserGrid calls it, that caller delivers the filtered result instead.
        /// </summary>
        public void EnumerateRecentDeletedUser(string UserName, string Password, IxneVio.ManagerXmlDetails xmlData)
        {
            try
            {
                // The value -1 is replaced before use, because both branches of the session check
                // below assign a number of 1 or more.
                int SessionID = -1;
                object SessionaIndex = "";
                // This must be the same table name that FillRecentDeletedUserGrid creates and
                // reads, or the session read back there finds no rows.
                string TableName = "GetUser_tbl_1";
                SPOnlineReporter.DatabaseSettings db = new SPOnlineReporter.DatabaseSettings();
                string logFolder = Common.getLogFOlder();
                // The result has the form "<log folder>\Pelvera Office 365 Management Suite
                // Settings\ServerSettings.XML".
                string FilePath = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string Server = string.Empty;
                string Catalog = string.Empty;
                string integratedSecurity = string.Empty;
                short authen = 0;
                short Database = 0;
                // The ref arguments are filled from the XML. Database selects which cast and
                // command type every branch below uses, so a mismatch between the code and the
                // real connection type fails at the cast.
                object connection = db.GetSqlServerSettingsFromXML(FilePath, ref authen, ref Server, ref Catalog, ref integratedSecurity, ref Database, Valuestore.TenantName);
                // One timestamp is taken for the whole run, so every row of this session carries
                // the same Current Date.
                DateTime dtcurrentcreateddate = DateTime.Now;
                Common.ConvertValueToDbtype(dtcurrentcreateddate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", Database);
                try
                {
                    // If the table does not exist yet, or the query fails, the error is logged and
                    // SessionaIndex stays "", which leads to session 1 below.
                    if (Database == 0)
                    {
                        OleDbConnection connections = (OleDbConnection)connection;
                        using (OleDbCommand command = new OleDbCommand(@"select MAX([Session Index]) from " + TableName, connections))
                        {
                            SessionaIndex = command.ExecuteScalar();
                        }
                    }
                    else if (Database == 1)
                    {
                        SqlConnection connections = (SqlConnection)connection;
                        using (SqlCommand command = new SqlCommand(@"select MAX([Session Index]) from " + TableName, connections))
                        {
                            SessionaIndex = command.ExecuteScalar();
                        }
                    }
                    else if (Database == 2)
                    {
                        System.Data.SQLite.SQLiteConnection connections = (System.Data.SQLite.SQLiteConnection)connection;
                        using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(@"select MAX([Session Index]) from " + TableName, connections))
                        {
                            SessionaIndex = command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception exp)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerategetuser", exp.Message);
                }
                // MAX over an empty table returns DBNull, whose ToString is empty, so the first
                // run gets session 1. If the stored maximum is 7, this run writes session 8.
                if (!string.IsNullOrEmpty(SessionaIndex.ToString()))
                {
                    SessionID = int.Parse(SessionaIndex.ToString());
                    SessionID = SessionID + 1;
                }
                else
                    SessionID = 1;
                RootObject rtobject = new RootObject();
                List<PropertyBag> userHolder = new List<PropertyBag>();
                // The column names match the GetUser_tbl_1 schema, so InsertRowsIntoTable can map
                // rows by name. Only Created Date, Session Index and Current Date are typed; the
                // rest hold strings.
                DataTable enumeratedata = new DataTable();
                enumeratedata.Columns.Add("Display Name");
                enumeratedata.Columns.Add("Mail Address");
                enumeratedata.Columns.Add("Mail");
                enumeratedata.Columns.Add("First Name");
                enumeratedata.Columns.Add("Last Name");
                enumeratedata.Columns.Add("User Enabled");
                enumeratedata.Columns.Add("User Type");
                enumeratedata.Columns.Add("Office");
                enumeratedata.Columns.Add("Department");
                enumeratedata.Columns.Add("Designation");
                enumeratedata.Columns.Add("Is Licensed");
                enumeratedata.Columns.Add("Mobile");
                enumeratedata.Columns.Add("City");
                enumeratedata.Columns.Add("Country");
                enumeratedata.Columns.Add("Usage Location");
                enumeratedata.Columns.Add("Created Date",typeof(DateTime));
                enumeratedata.Columns.Add("Deleted Date");
                enumeratedata.Columns.Add("Session Index",typeof(int));
                enumeratedata.Columns.Add("Current Date",typeof(DateTime));
                try
                {

                    // The token goes on every request of the paging loop through the client's
                    // default headers.
                    string AuthResult = Common.GetAuthResult();
                    HttpClient httpClient = new HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthResult);
                    // The first request goes to the users collection. Later requests replace this
                    // with the next-page link from each response.
                    string baseuri = Valuestore.AzureResourceUrl + "/beta/users";
                    
                    // Each pass fetches one page. The loop ends when the deserialized page carries
                    // no nextPage value.
                    do
                    {
                        if (!string.IsNullOrEmpty(rtobject.nextPage))
                        {
                            baseuri = rtobject.nextPage;
                        }

                        // The call blocks on .Result. Any HTTP or transport exception skips the
                        // rest of the try, so users from earlier pages are never inserted.
                        HttpResponseMessage httpResponse = httpClient.GetAsync(baseuri, HttpCompletionOption.ResponseContentRead).Result;

                        string responsestring = httpResponse.Content.ReadAsStringAsync().Result;
                        try
                        {
                            // A failed status is only logged. The body is still deserialized
                            // below, so an error response reaches the JSON parser.
                            if (!httpResponse.IsSuccessStatusCode)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", httpResponse.ReasonPhrase);
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", responsestring);
                            }
                        }
                        catch { }
                        // The body is parsed as returned, so JSON escape sequences reach the
                        // deserializer.
                        rtobject = JsonConvert.DeserializeObject<RootObject>(responsestring);
                        // Users from all pages are gathered before any row is built, so the table
                        // is written once, after paging finishes.
                        foreach (PropertyBag user in rtobject.value)
                        {
                            try
                            {
                                userHolder.Add(user);
                            }
                            catch (Exception exp)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerategetuser", exp.Message);
                            }
                        }
                    }
                    while (!string.IsNullOrEmpty(rtobject.nextPage));
                    if (userHolder.Count > 0)
                    {
                        // Each user is converted in its own try. One user that fails, for example
                        // with an unparsable createdDateTime, is logged and left out while the
                        // others still get rows.
                        foreach (PropertyBag user in userHolder)
                        {
                            try
                            {
                                DataRow newrow = enumeratedata.NewRow();
                                newrow["Display Name"] = user.displayName;
                                newrow["Mail Address"] = user.userPrincipalName;
                                newrow["Mail"] = user.mail;
                                newrow["First Name"] = user.givenName;
                                newrow["Last Name"] = user.surname;
                                newrow["User Enabled"] = user.accountEnabled;
                                newrow["User Type"] = user.userType;
                                newrow["Office"] = user.officeLocation;
                                newrow["Department"] = user.department;
                                newrow["Designation"] = user.jobTitle;
                                // Is Licensed is "Yes" when the user has at least one assigned
                                // license. A null or empty license list gives "No".
                                if (user.assignedLicenses != null && user.assignedLicenses.Count > 0)
                                {
                                    newrow["Is Licensed"] = "Yes";
                                }
                                else
                                {
                                    newrow["Is Licensed"] = "No";
                                }
                                newrow["Mobile"] = user.mobilePhone;
                                newrow["City"] = user.city;
                                newrow["Country"] = user.country;
                                newrow["Usage Location"] = user.usageLocation;
                                // RoundtripKind keeps the offset or UTC marker of the Graph
                                // timestamp, so a value ending in Z is parsed as a UTC DateTime
                                // and is not shifted to local time.
                                newrow["Created Date"] = DateTime.Parse(user.createdDateTime,null,DateTimeStyles.RoundtripKind);
                                newrow["Deleted Date"] = null;
                              // A deleted date that fails to parse is ignored, and the row is
                              // still added. FillRecentDeletedUserGrid later drops rows with no
                              // Deleted Date.
                              try
                              {
                                  if (user.deletedDateTime != null)
                                  {
                                      newrow["Deleted Date"] = DateTime.Parse(user.deletedDateTime, null, DateTimeStyles.RoundtripKind);
                                  }
                              }
                              catch { }
                                // Every row of this run shares one session number. That number is
                                // how FillRecentDeletedUserGrid reads back exactly this snapshot.
                                newrow["Session Index"] = SessionID;
                                newrow["Current Date"] = dtcurrentcreateddate;
                                enumeratedata.Rows.Add(newrow);
                            }
                            catch (Exception exp)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser", exp.Message);
                            }
                        }
                    }

                    // A run that yields no rows inserts nothing, so no session number is stored.
                    // The next run then computes the same number again.
                    if (enumeratedata.Rows.Count > 0)
                    {
                        InsertRowsIntoTable(connection, enumeratedata, TableName);
                    }
                }
                catch (Exception exp)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser - PsCredentials", exp.Message);
                }
                
            }
            catch (Exception exp)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser", exp.Message);
            }
            // reportTable is the shared class field, not enumeratedata. A standalone call
            // therefore delivers whatever that field currently holds.
            if (filledFromDatabase == false)
            {
                DeliverReport(xmlData, "Recently Deleted Users", reportTable);
            }
        }
        /// <summary>
        /// Collects the users into a new session of GetUser_tbl_1, keeps those whose Deleted Date is
        /// on or after today minus details.InactiveDays, oldest deletion first, and delivers them.
        /// </summary>
        public void FillRecentDeletedUserGrid(IxneVio.ManagerXmlDetails details, int SessionID)
        {
            var t = new { dtUserDefinedDate = default(DateTime) };
            // A fresh table is set up front. If any later step throws, an empty report is still
            // delivered at the end.
            reportTable = new DataTable();
            // DateTime.Today is midnight of the local day, so the cutoff is also a midnight value.
            DateTime todaysdate = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
            // With InactiveDays = 30, the cutoff is midnight 30 days before today, and a user
            // deleted on that day at any hour still passes the filter.
            t = new { dtUserDefinedDate = todaysdate.AddDays(-details.InactiveDays) };
            // This flag must be set before EnumerateRecentDeletedUser runs, so that method skips
            // its own delivery and only this method delivers.
            filledFromDatabase = true;
            try
            {
                DataTable recentsusers = new DataTable();
                string TableName = "GetUser_tbl_1";
                SPOnlineReporter.DatabaseSettings db = new SPOnlineReporter.DatabaseSettings();
                string logFolder = Common.getLogFOlder();
                string FilePath = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string Server = string.Empty;
                string Catalog = string.Empty;
                string integratedSecurity = string.Empty;
                short authen = 0;
                short Database = 0;
                object connection = db.GetSqlServerSettingsFromXML(FilePath, ref authen, ref Server, ref Catalog, ref integratedSecurity, ref Database, Valuestore.TenantName);
                object SessionaIndex = "";
                // This is the same MAX query that EnumerateRecentDeletedUser runs. Both compute
                // the same next session as long as the table does not change between the two
                // reads.
                try
                {
                    if (Database == 0)
                    {
                        OleDbConnection connections = (OleDbConnection)connection;
                        using (OleDbCommand command = new OleDbCommand(@"select MAX([Session Index]) from " + TableName, connections))
                        {
                            SessionaIndex = command.ExecuteScalar();
                        }
                    }
                    else if (Database == 1)
                    {
                        SqlConnection connections = (SqlConnection)connection;
                        using (SqlCommand command = new SqlCommand(@"select MAX([Session Index]) from " + TableName, connections))
                        {
                            SessionaIndex = command.ExecuteScalar();
                        }
                    }
                    else if (Database == 2)
                    {
                        System.Data.SQLite.SQLiteConnection connections = (System.Data.SQLite.SQLiteConnection)connection;
                        using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(@"select MAX([Session Index]) from " + TableName, connections))
                        {
                            SessionaIndex = command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception exp)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillRecentDeletedUserGrid", exp.Message);
                }
                // The session that the collection below adds: one past the highest stored index, or 1.
                SessionID = string.IsNullOrEmpty(SessionaIndex.ToString()) ? 1 : int.Parse(SessionaIndex.ToString()) + 1;
                // The table is created here only for SQL Server and SQLite. The unused connection
                // slots of DoesTableExistInDatabase get placeholder objects.
                if (Database == 1)
                {
                    SqlConnection connections = (SqlConnection)connection;
                    OleDbConnection connectiontobeused = null;
                    System.Data.SQLite.SQLiteConnection connectiontobeused1 = new System.Data.SQLite.SQLiteConnection();
                    if (!DoesTableExistInDatabase(TableName, connections, connectiontobeused, connectiontobeused1, 1))
                    {
                        // The column types match what EnumerateRecentDeletedUser produces: text
                        // columns are nvarchar(max), and the date columns and Session Index are
                        // typed.
                        using (SqlCommand createcmd = new SqlCommand(@"create table [" + TableName + @"] ([Display Name] nvarchar(max), [Mail Address] nvarchar(max), [Mail] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [User Enabled] nvarchar(max), [User Type] nvarchar(max), [Office] nvarchar(max), [Department] nvarchar(max), [Designation] nvarchar(max), [Is Licensed] nvarchar(max), [Mobile] nvarchar(max), [City] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", connections))
                        {
                            createcmd.ExecuteNonQuery();
                        }
                    }


                }
                else if (Database == 2)
                {
                    SqlConnection connectiontobeused = new SqlConnection();
                    OleDbConnection connectiontobeused1 = null;
                    System.Data.SQLite.SQLiteConnection connections = (System.Data.SQLite.SQLiteConnection)connection;
                    // For SQLite, Database is passed, and it equals 2 inside this branch.
                    if (!DoesTableExistInDatabase(TableName, connectiontobeused, connectiontobeused1, connections, Database))
                    {
                        using (System.Data.SQLite.SQLiteCommand createcmd = new System.Data.SQLite.SQLiteCommand(@"create table [" + TableName + @"] ([Display Name] nvarchar, [Mail Address] nvarchar, [Mail] nvarchar, [First Name] nvarchar, [Last Name] nvarchar, [User Enabled] nvarchar, [User Type] nvarchar, [Office] nvarchar, [Department] nvarchar, [Designation] nvarchar, [Is Licensed] nvarchar, [Mobile] nvarchar, [City] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", connections))
                        {
                            createcmd.ExecuteNonQuery();
                        }
                    }
                }
                // The users are collected into the session read back below.
                EnumerateRecentDeletedUser(Valuestore.UserName, Valuestore.Password, details);
                if (SessionID != -1)
                {
                    // Rows are read back only for SQL Server and SQLite. With OleDb, recentsusers
                    // stays empty and the report comes out empty.
                    if (Database == 1)
                    {
                        SqlConnection sqlConn = (SqlConnection)connection;
                        // The session number is an int concatenated into the SQL, so only this
                        // run's snapshot is selected.
                        using (SqlCommand DisCom = new SqlCommand(
                            @"select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date], [Deleted Date] from " + TableName + " where [Session Index] = " + SessionID + ""
                            , sqlConn))
                        {
                            using (SqlDataAdapter DisAdap = new SqlDataAdapter(DisCom)) // dis- display adapter
                            {
                                DisAdap.Fill(recentsusers);
                            }
                        }
                    }
                    else if (Database == 2)
                    {
                        System.Data.SQLite.SQLiteConnection sqlConn = (System.Data.SQLite.SQLiteConnection)connection;
                        using (System.Data.SQLite.SQLiteCommand DisCom = new System.Data.SQLite.SQLiteCommand(
                            @"select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date], [Deleted Date] from " + TableName + " where [Session Index] = " + SessionID + ""
                            , sqlConn))
                        {
                            using (System.Data.SQLite.SQLiteDataAdapter DisAdap = new System.Data.SQLite.SQLiteDataAdapter(DisCom)) // dis- display adapter
                            {
                                DisAdap.Fill(recentsusers);
                            }
                        }
                    }
                }

                // Users without a Deleted Date (not deleted) are left out.
                var temp1 = recentsusers.AsEnumerable().Where(p => p.Field<DateTime?>("Deleted Date") != null && p.Field<DateTime?>("Deleted Date").Value.Date >= t.dtUserDefinedDate).OrderBy(p => p.Field<DateTime?>("Deleted Date"));
                // CopyToDataTable throws when no row passes the filter. The catch logs it, and
                // reportTable stays the empty table set at the start.
                DataTable result = temp1.CopyToDataTable<DataRow>();
                reportTable = result;
            }
            catch (Exception exp)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillRecentDeletedUserGrid - End ", exp.Message);
            }
            // Delivery happens whether or not the steps above succeeded, so a failure produces an
            // empty report rather than none.
            DeliverReport(details, "Recently Deleted Users", reportTable);
        }
        /// <summary>
        /// Refreshes GetMailbox_tbl through EnumerateSharedFolder, reads back this session's shared
        /// mailboxes, and delivers them sorted by user name. Nothing is delivered when no row
        /// matches.
        /// </summary>
        public void FillSharedFolderGrid(IxneVio.ManagerXmlDetails details, int SessionID)
        {
            try
            {
                string TableName = "GetMailbox_tbl";
                // Only the rows are cleared; existing columns stay. reportTable must already
                // exist, because a null field throws here, and the catch below only logs it.
                reportTable.Rows.Clear();
                SPOnlineReporter.DatabaseSettings db = new SPOnlineReporter.DatabaseSettings();
                string logFolder = Common.getLogFOlder();
                string FilePath = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string Server = string.Empty;
                string Catalog = string.Empty;
                string integratedSecurity = string.Empty;
                short authen = 0;
                short Database = 0;
                object connection = db.GetSqlServerSettingsFromXML(FilePath, ref authen, ref Server, ref Catalog, ref integratedSecurity, ref Database, Valuestore.TenantName);
                object SessionaIndex = "";
                try
                {
                    // Each branch reads MAX of [MSession IndexID], the column created below.
                    if (Database == 0)
                    {
                        OleDbConnection connections = (OleDbConnection)connection;
                        using (OleDbCommand command = new OleDbCommand(@"select MAX([MSession IndexID]) from " + TableName, connections))
                        {
                            SessionaIndex = command.ExecuteScalar();
                        }
                    }
                    else if (Database == 1)
                    {
                        SqlConnection connections = (SqlConnection)connection;
                        using (SqlCommand command = new SqlCommand(@"select MAX([MSession IndexID]) from " + TableName, connections))
                        {
                            SessionaIndex = command.ExecuteScalar();
                        }
                    }
                    else if (Database == 2)
                    {
                        System.Data.SQLite.SQLiteConnection connections = (System.Data.SQLite.SQLiteConnection)connection;
                        using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(@"select MAX([MSession IndexID]) from " + TableName, connections))
                        {
                            SessionaIndex = command.ExecuteScalar();
                        }
                    }
                }
                catch (Exception exp)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillSharedFolderGrid", exp.Message);
                }
                // The session that the collection below adds: one past the highest stored index, or 1.
                SessionID = string.IsNullOrEmpty(SessionaIndex.ToString()) ? 1 : int.Parse(SessionaIndex.ToString()) + 1;
                // As in FillRecentDeletedUserGrid, the table is created only for SQL Server and
                // SQLite. Placeholders fill the unused connection slots.
                if (Database == 1)
                {
                    SqlConnection connections = (SqlConnection)connection;
                    OleDbConnection connectiontobeused = null;
                    System.Data.SQLite.SQLiteConnection connectiontobeused1 = new System.Data.SQLite.SQLiteConnection();
                    if (!DoesTableExistInDatabase(TableName, connections, connectiontobeused, connectiontobeused1, 1))
                    {
                        // MSession IndexID is the column that the session query above and the read
                        // below both depend on.
                        using (SqlCommand createcmd = new SqlCommand(@"CREATE TABLE " + TableName + @" ([User Name] [nvarchar](max) NULL, [Display Name][nvarchar](max) NULL, [Identity][nvarchar](max) NULL, [Alias] [nvarchar](max)  NULL, [Location] [nvarchar](max) NULL, [Mail Address] [nvarchar](max) NULL, [Account Disabled] [nvarchar](max) NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", connections))
                        {
                            createcmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (Database == 2)
                {
                    SqlConnection connectiontobeused = new SqlConnection();
                    OleDbConnection connectiontobeused1 = null;
                    System.Data.SQLite.SQLiteConnection connections = (System.Data.SQLite.SQLiteConnection)connection;
                    if (!DoesTableExistInDatabase(TableName, connectiontobeused, connectiontobeused1, connections, Database))
                    {
                        using (System.Data.SQLite.SQLiteCommand createcmd = new System.Data.SQLite.SQLiteCommand(@"CREATE TABLE " + TableName + @" ([User Name] [nvarchar] NULL, [Display Name][nvarchar] NULL, [Identity][nvarchar] NULL, [Alias] [nvarchar]  NULL, [Location] [nvarchar] NULL, [Mail Address] [nvarchar] NULL, [Account Disabled] [nvarchar] NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", connections))
                        {
                            createcmd.ExecuteNonQuery();
                        }
                    }
                }
                EnumerateSharedFolder(Valuestore.UserName, Valuestore.Password, details);
                // As an example, session 5 yields "select * from [GetMailbox_tbl] where [MSession
                // IndexID] = 5 and [IsShared] = 'Yes'". The match on 'Yes' is an exact string
                // comparison.
                string displaysql = string.Format(@"select * from [{0}] where [MSession IndexID] = {1} and [IsShared] = 'Yes'", TableName, SessionID);
                // Unlike the user report, the read-back here covers all three database types and
                // fills reportTable directly.
                if (Database == 0)
                {
                    OleDbConnection connections = (OleDbConnection)connection;
                    using (OleDbCommand command = new OleDbCommand(displaysql, connections))
                    {
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
                        {
                            adapter.Fill(reportTable);
                        }
                    }
                }
                else if (Database == 1)
                {
                    SqlConnection connections = (SqlConnection)connection;
                    using (SqlCommand command = new SqlCommand(displaysql, connections))
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(reportTable);
                        }
                    }
                }
                else if (Database == 2)
                {
                    System.Data.SQLite.SQLiteConnection connections = (System.Data.SQLite.SQLiteConnection)connection;
                    using (System.Data.SQLite.SQLiteCommand command = new System.Data.SQLite.SQLiteCommand(displaysql, connections))
                    {
                        using (System.Data.SQLite.SQLiteDataAdapter adapter = new System.Data.SQLite.SQLiteDataAdapter(command))
                        {
                            adapter.Fill(reportTable);
                        }
                    }
                }

                // When nothing matches, no report is delivered at all, which differs from
                // FillRecentDeletedUserGrid, which always delivers.
                if (reportTable.Rows.Count != 0)
                {
                    // The sort is applied through DefaultView, and ToTable copies the rows in that
                    // order. reportTable itself keeps its unsorted row order.
                    DataView view2 = reportTable.DefaultView;
                    view2.Sort = "User Name asc";
                    DataTable data = view2.ToTable();
                    DeliverReport(details, "List of Shared Mailboxes", data);
                    
                }
            }
            catch (Exception exp)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillSharedFolderGrid - End", exp.Message);
            }
        }




    }
}
