/*
 * Takes a snapshot of the user list from the /beta/users endpoint under AzureResourceUrl, stores
 * it as a numbered session in a database table, and reads the newest session back for export.
 * EnumerateMailbox and EnumerateExternalUser open the configured connection and set the session
 * number to one past the highest stored [Session Index]. They then fetch every page of users with
 * a bearer token, stamp each row with that session and one capture time, and pass the table to
 * WriteToDatabase. EnumerateExternalUser keeps only users whose principal name contains #ext#.
 * FillMailboxGrid makes sure the mailbox table exists, runs EnumerateMailbox, then loads that
 * session into the shared reportTable and hands it to DispatchExports. Failures are written to
 * ErrorLog and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Net.Http;
using System.Dynamic;
using Newtonsoft.Json;
using MailSuite.Support.GraphProperties;
using Pelvera.Office.Application.Logging;
using System.Net.Http.Headers;
using System.Web;
using ExchgTaskRunner;

namespace ExchangeReports
{
    internal partial class BounceMailReader
    {
        /// <summary>
        /// Collects every user into GetUser_tbl_1 under a new session number. The connection, the
        /// session lookup and the upload all use the database format read from the settings XML.
        /// Any exception ends up in one of the catch blocks below, so the caller never sees a
        /// failure.
        /// </summary>
        public void EnumerateMailbox(string UserName, string Password, XmlDetails xmlData)
        {
            try
            {
                int sessionID = 0;

                // Starts as a string, not null, so the ToString check further down still works
                // when the lookup throws or no format branch runs. Either way numbering falls back
                // to 1.
                object LastSessionID = "";

                string tableName = "GetUser_tbl_1";

                SPOnlineReporter.DatabaseSettings settings = new SPOnlineReporter.DatabaseSettings();

                // The settings file sits in a fixed subfolder of the log folder, and its path is
                // joined with backslashes.
                string strXmlFile = String.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string server = string.Empty;
                string database = string.Empty;
                string username = string.Empty;
                short encrypt = 0;
                short databaseFormat = 0;
                // The returned object's real type depends on databaseFormat: 0 is OleDbConnection,
                // 1 is SqlConnection and 2 is SQLiteConnection. That is why it is held as dynamic
                // and cast in each branch. Commands run on it without calling Open, so the
                // connection must come back already open.
                dynamic conn = settings.GetSqlServerSettingsFromXML(strXmlFile, ref encrypt, ref server, ref database, ref username, ref databaseFormat, MailSuite.Support.Valuestore.TenantName);

                // One timestamp is shared by every row of this run. It fills Current Date and is
                // the default for Deleted Date.
                DateTime captureThrough = DateTime.Now;

                MailSuite.Support.Common.ConvertValueToDbtype(captureThrough.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", databaseFormat);

                //Get the Session ID if already exist
                try
                {
                    // Formats 0, 1 and 2 run the same MAX query through different ADO.NET
                    // providers. Any other format skips the lookup and leaves the session at 1.
                    if (databaseFormat == 0)
                    {
                        OleDbConnection MyConnection = (OleDbConnection)conn;

                        SqlConnection MyConnection1 = new SqlConnection();

                        // On an empty table MAX yields DBNull, whose ToString is empty, so the
                        // check below treats it the same as a missing value.
                        using (OleDbCommand command = new OleDbCommand("select MAX([Session Index]) from " + tableName, MyConnection))
                        {
                            LastSessionID = command.ExecuteScalar();
                        }
                    }

                    else if (databaseFormat == 1)
                    {
                        SqlConnection MyConnection1 = (SqlConnection)conn;

                        OleDbConnection MyConnection = new OleDbConnection();

                        using (SqlCommand command1 = new SqlCommand("select MAX([Session Index]) from " + tableName, MyConnection1))
                        {
                            LastSessionID = command1.ExecuteScalar();
                        }
                    }

                    else if (databaseFormat == 2)
                    {
                        SQLiteConnection MyConnection = (SQLiteConnection)conn;

                        OleDbConnection MyConnection1 = new OleDbConnection();

                        using (SQLiteCommand command1 = new SQLiteCommand("select MAX([Session Index]) from " + tableName, MyConnection))
                        {
                            LastSessionID = command1.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A missing table lands here. After logging, the method carries on with
                    // session 1 rather than stopping.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerategetuser", ex.Message);
                }

                // Worked example: a stored maximum of 7 gives "7", then 8. DBNull gives an empty
                // string and so 1. A value that is not an integer makes int.Parse throw, and the
                // outer catch then ends the whole run.
                if (!string.IsNullOrEmpty(LastSessionID.ToString()))
                {
                    sessionID = int.Parse(LastSessionID.ToString());

                    sessionID = sessionID + 1;
                }

                else
                {
                    sessionID = 1;
                }

                // Placeholder until the first page arrives. Each response replaces it, and its
                // nextPage drives the loop.
                RootObject rootObject = new RootObject();

                // All pages are gathered before any row is built. If paging fails partway, the
                // outer catch is reached and nothing is written.
                List<PropertyBag> propertyBags = new List<PropertyBag>();

                // These column names and their order match the CREATE TABLE statements in
                // FillMailboxGrid. Columns added without a type default to string.
                DataTable dt = new DataTable();

                dt.Columns.Add("Display Name");
                dt.Columns.Add("Mail Address");
                dt.Columns.Add("Mail");
                dt.Columns.Add("First Name");
                dt.Columns.Add("Last Name");
                dt.Columns.Add("User Enabled");
                dt.Columns.Add("User Type");
                dt.Columns.Add("Office");
                dt.Columns.Add("Department");
                dt.Columns.Add("Designation");
                dt.Columns.Add("Is Licensed");
                dt.Columns.Add("Mobile");
                dt.Columns.Add("City");
                dt.Columns.Add("Country");
                dt.Columns.Add("Usage Location");
                // Only the date and session columns are typed. A value that cannot convert makes
                // the row assignment throw, and that one user is skipped.
                dt.Columns.Add("Created Date", typeof(DateTime));
                dt.Columns.Add("Deleted Date", typeof(DateTime));
                dt.Columns.Add("Session Index", typeof(Int32));
                dt.Columns.Add("Current Date", typeof(DateTime));

                    try
                    {
                    string authResult = MailSuite.Support.Common.GetAuthResult();

                    var client = new HttpClient();
                    // The header is set once on the client, so it goes out with every page
                    // request, including the nextPage links.
                    client.DefaultRequestHeaders.Add("Authorization","Bearer " + authResult);

                    string url = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users";

                        // A do-while, so at least one request is made even before any next-page
                        // link is known.
                        do
                        {
                            // Once a page has been read, its nextPage link replaces the starting
                            // URL for the following request.
                            if (!string.IsNullOrEmpty(rootObject.nextPage))
                            {
                                url = rootObject.nextPage;
                            }

                            // Blocks on the async call. A network failure throws an exception that
                            // the catch at the end of this block logs, and no rows are written.
                            var response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;

                            string responseContentString = response.Content.ReadAsStringAsync().Result;

                            try
                            {
                                // A failed status is only logged, and its body is still parsed
                                // below. If that body has no value list, the foreach throws and
                                // the run ends at the outer catch.
                                if (!response.IsSuccessStatusCode)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemeratemailbox", response.ReasonPhrase);

                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratemailbox", responseContentString);
                                }
                            }
                            catch { }

                            // The body is parsed as returned, so escape sequences inside string
                            // values are kept.
                            rootObject = JsonConvert.DeserializeObject<RootObject>(responseContentString);

                            // If value comes back null, or the body parses to null, this line
                            // throws and the outer catch logs it.
                            foreach (PropertyBag propertyBag in rootObject.value)
                            {
                                try
                                {
                                    propertyBags.Add(propertyBag);
                                }

                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailbox", ex.Message);
                                }
                            }
                        }

                        while (!string.IsNullOrEmpty(rootObject.nextPage));

                        if (propertyBags.Count > 0)
                        {
                            foreach (PropertyBag graph in propertyBags)
                            {
                                try
                                {
                                    // Each user has its own try, so one record that fails to
                                    // convert is logged and skipped while the rest are still
                                    // stored.
                                    DataRow dr = dt.NewRow();

                                    dr["Display Name"] = graph.displayName;
                                    dr["Mail Address"] = graph.userPrincipalName;
                                    dr["Mail"] = graph.mail;
                                    dr["First Name"] = graph.givenName;
                                    dr["Last Name"] = graph.surname;
                                    dr["User Enabled"] = graph.accountEnabled;
                                    dr["User Type"] = graph.userType;
                                    dr["Office"] = graph.officeLocation;
                                    dr["Department"] = graph.department;
                                    dr["Designation"] = graph.jobTitle;
                                    // Any assigned licence counts. A list with two entries gives
                                    // "Yes", and a null or empty list gives "No".
                                    if (graph.assignedLicenses != null && graph.assignedLicenses.Count > 0)
                                    {
                                        dr["Is Licensed"] = "Yes";
                                    }
                                    else
                                    {
                                        dr["Is Licensed"] = "No";
                                    }
                                    dr["Mobile"] = graph.mobilePhone;
                                    dr["City"] = graph.city;
                                    dr["Country"] = graph.country;
                                    dr["Usage Location"] = graph.usageLocation;
                                    // RoundtripKind keeps the offset kind of the text, so a value
                                    // ending in Z is read as a UTC DateTime and not shifted. A
                                    // null or unparsable value throws, and the user is skipped.
                                    dr["Created Date"] = DateTime.Parse(graph.createdDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                    // Deleted Date is first set to the capture time. A user with
                                    // no deletedDateTime is therefore stored with this run's
                                    // timestamp, not left empty.
                                    dr["Deleted Date"] = captureThrough;
                                    // A deletion date that fails to parse is ignored silently and
                                    // the default from the line above stays in place.
                                    try
                                    {
                                        if (graph.deletedDateTime != null)
                                        {
                                            dr["Deleted Date"] = DateTime.Parse(graph.deletedDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                        }
                                    }
                                    catch { }

                                    // Every row of this run carries the same session number.
                                    // FillMailboxGrid later selects by that number to get exactly
                                    // this snapshot.
                                    dr["Session Index"] = sessionID;

                                    dr["Current Date"] = captureThrough;

                                    dt.Rows.Add(dr);
                                }
                                catch (Exception ex)
                                {

                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailbox", ex.Message);
                                }
                            }
                        }
                        
                        // WriteToDatabase gets the same dynamic connection and table name. It is
                        // skipped when no user produced a row.
                        if (dt.Rows.Count > 0)
                        {
                            WriteToDatabase(conn, dt, tableName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Token, HTTP, parsing and upload failures all end here, with whatever was
                        // collected so far discarded.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailbox - PsCredentials", ex.Message);
                    }               
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message);
            }
        }

        /// <summary>
        /// Same flow as EnumerateMailbox, but it writes to GetExternalUser_tbl_1 and keeps only
        /// users whose principal name carries the #ext# marker. It requests the same full user
        /// list, so the filtering happens locally after every page has been read.
        /// </summary>
        public void EnumerateExternalUser(string UserName, string Password, XmlDetails xmlData)
        {
            try
            {
                int sessionID = 0;

                object LastSessionID = "";

                // This method keeps its own session numbering, separate from the mailbox table.
                string tableName = "GetExternalUser_tbl_1";

                SPOnlineReporter.DatabaseSettings settings = new SPOnlineReporter.DatabaseSettings();

                string strXmlFile = String.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string server = string.Empty;
                string database = string.Empty;
                string username = string.Empty;
                short encrypt = 0;
                short databaseFormat = 0;
                dynamic conn = settings.GetSqlServerSettingsFromXML(strXmlFile, ref encrypt, ref server, ref database, ref username, ref databaseFormat, MailSuite.Support.Valuestore.TenantName);

                DateTime captureThrough = DateTime.Now;

                MailSuite.Support.Common.ConvertValueToDbtype(captureThrough.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", databaseFormat);

                //Get the Session ID if already exist
                try
                {
                    if (databaseFormat == 0)
                    {
                        OleDbConnection MyConnection = (OleDbConnection)conn;

                        SqlConnection MyConnection1 = new SqlConnection();

                        using (OleDbCommand command = new OleDbCommand("select MAX([Session Index]) from " + tableName, MyConnection))
                        {
                            LastSessionID = command.ExecuteScalar();
                        }
                    }

                    else if (databaseFormat == 1)
                    {
                        SqlConnection MyConnection1 = (SqlConnection)conn;

                        OleDbConnection MyConnection = new OleDbConnection();

                        using (SqlCommand command1 = new SqlCommand("select MAX([Session Index]) from " + tableName, MyConnection1))
                        {
                            LastSessionID = command1.ExecuteScalar();
                        }
                    }

                    else if (databaseFormat == 2)
                    {
                        SQLiteConnection MyConnection = (SQLiteConnection)conn;

                        OleDbConnection MyConnection1 = new OleDbConnection();

                        using (SQLiteCommand command1 = new SQLiteCommand("select MAX([Session Index]) from " + tableName, MyConnection))
                        {
                            LastSessionID = command1.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed lookup, for example a missing table, is logged and numbering falls
                    // back to 1.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateExternalUser", ex.Message);
                }

                // Same derivation as in EnumerateMailbox: a maximum of 3 gives 4, and an empty or
                // DBNull result gives 1.
                if (!string.IsNullOrEmpty(LastSessionID.ToString()))
                {
                    sessionID = int.Parse(LastSessionID.ToString());

                    sessionID = sessionID + 1;
                }

                else
                {
                    sessionID = 1;
                }

                RootObject rootObject = new RootObject();

                List<PropertyBag> propertyBags = new List<PropertyBag>();

                DataTable dt = new DataTable();

                dt.Columns.Add("Display Name");
                dt.Columns.Add("Mail Address");
                dt.Columns.Add("Mail");
                dt.Columns.Add("First Name");
                dt.Columns.Add("Last Name");
                dt.Columns.Add("User Enabled");
                dt.Columns.Add("User Type");
                dt.Columns.Add("Office");
                dt.Columns.Add("Department");
                dt.Columns.Add("Designation");
                dt.Columns.Add("Is Licensed");
                dt.Columns.Add("Mobile");
                dt.Columns.Add("City");
                dt.Columns.Add("Country");
                dt.Columns.Add("Usage Location");
                dt.Columns.Add("Created Date", typeof(DateTime));
                // Unlike EnumerateMailbox, Deleted Date has no type here, so it is a string
                // column.
                dt.Columns.Add("Deleted Date");
                dt.Columns.Add("Session Index", typeof(Int32));
                dt.Columns.Add("Current Date", typeof(DateTime));

                    try
                    {
                        string authResult = MailSuite.Support.Common.GetAuthResult();

                        var client = new HttpClient();
                        client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);

                        // Same starting endpoint as EnumerateMailbox. External users are not
                        // filtered on the request.
                        string url = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users";

                        do
                        {
                            if (!string.IsNullOrEmpty(rootObject.nextPage))
                            {
                                url = rootObject.nextPage;
                            }

                            var response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;

                            string responseContentString = response.Content.ReadAsStringAsync().Result;

                            try
                            {
                                if (!response.IsSuccessStatusCode)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", response.ReasonPhrase);

                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", responseContentString);
                                }
                            }
                            catch { }

                            // Parsed the same way as in EnumerateMailbox. A null body or null
                            // value list stops the run at the outer catch.
                            rootObject = JsonConvert.DeserializeObject<RootObject>(responseContentString);

                            foreach (PropertyBag propertyBag in rootObject.value)
                            {
                                try
                                {
                                    propertyBags.Add(propertyBag);
                                }

                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerategetuser", ex.Message);
                                }
                            }
                        }

                        while (!string.IsNullOrEmpty(rootObject.nextPage));

                        if (propertyBags.Count > 0)
                        {
                            foreach (PropertyBag graph in propertyBags)
                            {
                                try
                                {
                                    // Lower-casing first makes the match case-insensitive, so
                                    // #EXT# is caught as well. A user with no principal name
                                    // throws here and is logged and skipped.
                                    if (graph.userPrincipalName.ToLower().Contains("#ext#"))
                                    {
                                        DataRow dr = dt.NewRow();

                                        dr["Display Name"] = graph.displayName;
                                        dr["Mail Address"] = graph.userPrincipalName;
                                        dr["Mail"] = graph.mail;
                                        dr["First Name"] = graph.givenName;
                                        dr["Last Name"] = graph.surname;
                                        dr["User Enabled"] = graph.accountEnabled;
                                        dr["User Type"] = graph.userType;
                                        dr["Office"] = graph.officeLocation;
                                        dr["Department"] = graph.department;
                                        dr["Designation"] = graph.jobTitle;
                                        // Same licence rule as for mailboxes: at least one
                                        // assigned licence gives "Yes".
                                        if (graph.assignedLicenses != null && graph.assignedLicenses.Count > 0)
                                        {
                                            dr["Is Licensed"] = "Yes";
                                        }
                                        else
                                        {
                                            dr["Is Licensed"] = "No";
                                        }
                                        dr["Mobile"] = graph.mobilePhone;
                                        dr["City"] = graph.city;
                                        dr["Country"] = graph.country;
                                        dr["Usage Location"] = graph.usageLocation;
                                        // A null or unparsable creation time throws and drops this
                                        // user only.
                                        dr["Created Date"] = DateTime.Parse(graph.createdDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                        dr["Deleted Date"] = null;
                                        try
                                        {
                                            // When a deletion time parses, it replaces the empty
                                            // value set just above. A parse failure is ignored
                                            // silently.
                                            if (graph.deletedDateTime != null)
                                            {
                                                dr["Deleted Date"] = DateTime.Parse(graph.deletedDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                            }
                                        }
                                        catch { }

                                        // Rows share this run's session number and capture time,
                                        // as in EnumerateMailbox.
                                        dr["Session Index"] = sessionID;

                                        dr["Current Date"] = captureThrough;

                                        dt.Rows.Add(dr);
                                    }
                                }
                                catch (Exception ex)
                                {

                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser", ex.Message);
                                }
                            }
                        }
                        // Nothing is written when no external user was found.
                        if (dt.Rows.Count > 0)
                        {
                            WriteToDatabase(conn, dt, tableName);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser - PsCredentials", ex.Message);
                    }             
            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message);
            }
        }

        /// <summary>
        /// Refreshes reportTable with the mailbox snapshot this call creates, then exports it. For
        /// SQL Server and SQLite it creates GetUser_tbl_1 if needed before EnumerateMailbox writes
        /// to it. The value passed as SessionID is replaced by the computed number before it is
        /// read.
        /// </summary>
        public void FillMailboxGrid(XmlDetails details, int SessionID)
        {
            try
            {
                string tableName = "GetUser_tbl_1";

                // Clearing first means the export holds only this run. For format 0 no query fills
                // the table, so it is exported empty.
                reportTable.Rows.Clear();

                SPOnlineReporter.DatabaseSettings settings = new SPOnlineReporter.DatabaseSettings();

                string xmlfileLocation = MailSuite.Support.Common.getLogFOlder();

                string strXmlFile = String.Format("{0}\\{1}\\{2}.XML", xmlfileLocation, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string server = string.Empty;
                string database = string.Empty;
                string username = string.Empty;
                short encrypt = 0;
                short databaseFormat = 0;
                // Same settings file and connection as EnumerateMailbox uses, read again here.
                dynamic conn = settings.GetSqlServerSettingsFromXML(strXmlFile, ref encrypt, ref server, ref database, ref username, ref databaseFormat, MailSuite.Support.Valuestore.TenantName);
               
                // Keeps a string value when the query fails, so the session derivation below still
                // has something to test.
                object lastsessionid = "";

                //Get the Session ID if already exist
                try
                {
                    // Same MAX lookup as in EnumerateMailbox. It runs before the table is created,
                    // so on first use it throws, logs, and yields session 1.
                    if (databaseFormat == 0)
                    {
                        OleDbConnection conn1 = (OleDbConnection)conn;

                        SqlConnection MyConnection1 = new SqlConnection();

                        using (OleDbCommand command = new OleDbCommand("select MAX([Session Index]) from " + tableName, conn1))
                        {
                            lastsessionid = command.ExecuteScalar();
                        }
                    }

                    else if (databaseFormat == 1)
                    {
                        SqlConnection conn1 = (SqlConnection)conn;

                        OleDbConnection MyConnection = new OleDbConnection();

                        using (SqlCommand command1 = new SqlCommand("select MAX([Session Index]) from " + tableName, conn1))
                        {
                            lastsessionid = command1.ExecuteScalar();
                        }
                    }

                    else if (databaseFormat == 2)
                    {
                        SQLiteConnection conn1 = (SQLiteConnection)conn;

                        OleDbConnection MyConnection = new OleDbConnection();

                        using (SQLiteCommand command1 = new SQLiteCommand("select MAX([Session Index]) from " + tableName, conn1))
                        {
                            lastsessionid = command1.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart", ex.Message);
                }
                // The session that EnumerateMailbox below adds: one past the highest stored one, or
                // 1 when the table is empty or missing.
                SessionID = string.IsNullOrEmpty(lastsessionid.ToString()) ? 1 : int.Parse(lastsessionid.ToString()) + 1;

                //check whether given table exists in database
                if (databaseFormat == 1)
                {
                    // DoesTableExistInDatabase takes one connection of each kind plus the format.
                    // The unused slots get fresh, unopened placeholder connections.
                    SqlConnection conn1 = (SqlConnection)conn;

                    OleDbConnection MyConnection = new OleDbConnection();

                    SQLiteConnection MyConnection1 = new SQLiteConnection();

                    if (!DoesTableExistInDatabase(tableName, conn1, MyConnection, MyConnection1, databaseFormat))
                    {
                        // Column names and order match the DataTable built in EnumerateMailbox,
                        // with text columns as nvarchar(max) and the timestamps as datetime.
                        using (SqlCommand command3 = new SqlCommand(string.Format("create table [{0}] ([Display Name] nvarchar(max), [Mail Address] nvarchar(max), [Mail] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [User Enabled] nvarchar(max), [User Type] nvarchar(max), [Office] nvarchar(max), [Department] nvarchar(max), [Designation] nvarchar(max), [Is Licensed] nvarchar(max), [Mobile] nvarchar(max), [City] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", tableName), conn1))
                        {
                            command3.ExecuteNonQuery();
                        }
                    }
                }
                // SQLite counterpart of the branch above, with plain nvarchar columns. No table is
                // created for format 0.
                if (databaseFormat == 2)
                {
                    SqlConnection MyConnection = new SqlConnection();

                    OleDbConnection conn1 = new OleDbConnection();

                    SQLiteConnection sqliteConn = (SQLiteConnection)conn;

                    if (!DoesTableExistInDatabase(tableName, MyConnection, conn1, sqliteConn, databaseFormat))
                    {
                        // Same 19 columns as the SQL Server schema.
                        using (SQLiteCommand command3 = new SQLiteCommand(string.Format("create table [{0}] ([Display Name] nvarchar, [Mail Address] nvarchar, [Mail] nvarchar, [First Name] nvarchar, [Last Name] nvarchar, [User Enabled] nvarchar, [User Type] nvarchar, [Office] nvarchar, [Department] nvarchar, [Designation] nvarchar, [Is Licensed] nvarchar, [Mobile] nvarchar, [City] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", tableName), sqliteConn))
                        {
                            command3.ExecuteNonQuery();
                        }
                    }
                }

                // Collection and storage happen here, under the session number worked out above.
                EnumerateMailbox(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, details);

                // Only formats 1 and 2 read the snapshot back.
                if (databaseFormat == 1)
                {
                    SqlConnection conn1 = (SqlConnection)conn;

                    // This number is the same one EnumerateMailbox wrote with, because both take
                    // MAX plus one from the same table. They would differ only if something else
                    // writes to the table between the two lookups. Rows without a Mail value are
                    // left out, and Mail itself, Deleted Date, Session Index and Current Date are
                    // not selected.
                    using (SqlCommand command1 = new SqlCommand(string.Format("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from {0} where [Session Index] = {1} and [Mail] Is Not NULL", tableName, SessionID), conn1))
                    {
                        using (SqlDataAdapter adapter1 = new SqlDataAdapter(command1))
                        {
                            // Fill adds any missing columns to reportTable, then appends this
                            // session's rows to it.
                            adapter1.Fill(reportTable);
                        }

                    }
                }

                else if (databaseFormat == 2)
                {
                    SQLiteConnection conn1 = (SQLiteConnection)conn;

                    using (SQLiteCommand command1 = new SQLiteCommand(string.Format("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from {0} where [Session Index] = {1} and [Mail] Is Not NULL", tableName, SessionID), conn1))
                    {
                        using (SQLiteDataAdapter adapter1 = new SQLiteDataAdapter(command1))
                        {
                            adapter1.Fill(reportTable);
                        }

                    }
                }

                // The export receives the filled table under the title "List of Mailboxes", or an
                // empty table when nothing was read back.
                DispatchExports(details, "List of Mailboxes", reportTable);
            }

            catch (Exception ex)
            {
                // Failures from table creation, the enumeration call's setup, the read-back or the
                // export are logged here, and the export is skipped when they happen before it.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart - End", ex.Message);
            }
        }
    }
}
