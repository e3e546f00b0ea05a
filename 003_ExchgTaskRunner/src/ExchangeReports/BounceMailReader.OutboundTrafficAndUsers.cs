/*
 * Collects tenant mail-traffic and user data, stores each run in the database chosen by the
 * settings XML, and exports reports from it. The connection object is an OLE DB (Access), SQL
 * Server or SQLite connection for dbtype 0, 1 or 2. Each run's rows are tagged with a session
 * number, which is one more than the table's highest stored number, or 1 when there is none; the
 * readers filter on it. EnumerateTrafficOutbound runs Get-MailTrafficReport over remote
 * PowerShell, inserts the records and calls FillOutboundChart to export the newest outgoing rows.
 * FillUserGrid works out the next user session, calls EnumerateGetUser to page through the users
 * endpoint and write one row per user, then loads that session into the shared reportTable for
 * DispatchExports.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Pelvera.Office.Application.Logging;
using ExchgTaskRunner;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json;
using IxneVio;

namespace ExchangeReports
{
    internal partial class BounceMailReader
    {
        /// <summary>
        /// Fetches the mail traffic report and stores it as a new session, then hands that session
        /// to FillOutboundChart for export. Database and remote-session failures are logged, not
        /// thrown, so the caller gets no failure signal. When no records arrive or the connection
        /// fails, the reportDispatched check at the end decides whether reportTable is exported
        /// instead.
        /// </summary>
        public void EnumerateTrafficOutbound(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {
            // Assigned once, before any record is read, so every row inserted by this call shares
            // the same session number.
            int sessionID;
            // Starts as an empty string, so a freshly created table, or a dbtype outside 0 to 2,
            // leaves it empty and the session becomes 1.
            object maxval = "";
            string tablename = "GetMailTraffic_tbl";
            string logfolder = getLogFOlder();

            // One refresh timestamp is taken per call, so all rows of this run get the same
            // [Refreshed On] value.
            object currdate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
            SPOnlineReporter.DatabaseSettings DatabaseSettings = new SPOnlineReporter.DatabaseSettings();
            // The settings file sits in a fixed subfolder of the log folder and is read again by
            // each method in this file.
            var settingspath = string.Format("{0}\\{1}\\{2}.XML", logfolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string servername = string.Empty;
            string username = string.Empty;
            string password = string.Empty;
            short auth = 0;
            short dbtype = 0;

            // Fills the ref variables from the XML and returns a connection whose concrete type
            // matches dbtype; the casts in the branches below depend on that match.
            object dbconnection = DatabaseSettings.GetSqlServerSettingsFromXML(settingspath, ref auth, ref servername, ref username, ref password, ref dbtype, MailSuite.Support.Valuestore.TenantName);
            if (dbtype == 0)
            {
                OleDbConnection accessconn = (OleDbConnection)dbconnection;
                // DoesTableExistInDatabase takes one connection of each kind plus dbtype, so the
                // two unused kinds are passed as new, empty connections.
                SqlConnection sqlconn = new SqlConnection();
                SQLiteConnection sqlite = new SQLiteConnection();
                if (!DoesTableExistInDatabase(tablename, sqlconn, accessconn, sqlite, dbtype))
                {

                    // The column order here is the order the positional INSERT further down relies
                    // on; adding or moving a column would shift every inserted value.
                    using (OleDbCommand cmd = new OleDbCommand("CREATE TABLE " + tablename + " ([Organization] LONGTEXT, [Domain] LONGTEXT, [Received Date] datetime, [Event Type] LONGTEXT, [MDirection] LONGTEXT, [Mail Count] integer, [MSession IndexID] integer, [Refreshed On] datetime )", accessconn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    // On an existing but empty table MAX returns DBNull, whose ToString is empty,
                    // which later yields session 1.
                    using (OleDbCommand getmaxcmd = new OleDbCommand("select MAX([MSession IndexID]) from " + tablename, accessconn))
                    {

                        maxval = getmaxcmd.ExecuteScalar();
                    }
                }
            }
            else if (dbtype == 1)
            {

                SqlConnection sqlconn = (SqlConnection)dbconnection;
                OleDbConnection accessconn = new OleDbConnection();
                SQLiteConnection sqlite = new SQLiteConnection();
                if (!DoesTableExistInDatabase(tablename, sqlconn, accessconn, sqlite, dbtype))
                {
                    // On SQL Server [Received Date] is a date column, so the time of day in the
                    // inserted value is not kept there, unlike the Access datetime column.
                    using (SqlCommand cmd = new SqlCommand("CREATE TABLE " + tablename + " ([Organization] [nvarchar](max) NULL, [Domain] [nvarchar](max) NULL, [Received Date] [date] NULL, [Event Type] [nvarchar](max) NULL, [MDirection] [nvarchar](max) NULL, [Mail Count] [int] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL )", sqlconn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqlCommand getmaxcmd = new SqlCommand("select MAX([MSession IndexID]) from " + tablename, sqlconn))
                    {

                        maxval = getmaxcmd.ExecuteScalar();
                    }
                }
            }
            else if (dbtype == 2)
            {
                SQLiteConnection sqlite = (SQLiteConnection)dbconnection;
                OleDbConnection accessconn = new OleDbConnection();
                SqlConnection sqlconn = new SqlConnection();
                if (!DoesTableExistInDatabase(tablename, sqlconn, accessconn, sqlite, dbtype))
                {
                    // SQLite keeps the same column names and order as the other two schemas, so
                    // the same INSERT text fits all three.
                    using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE " + tablename + " ([Organization] [nvarchar] NULL, [Domain] [nvarchar] NULL, [Received Date] [date] NULL, [Event Type] [nvarchar] NULL, [MDirection] [nvarchar] NULL, [Mail Count] [int] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL )", sqlite))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand getmaxcmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + tablename, sqlite))
                    {

                        maxval = getmaxcmd.ExecuteScalar();
                    }
                }
            }
            // Example: a stored maximum of 7 gives session 8; an empty table (DBNull) or a new
            // table ("") gives 1. A value that is not an integer makes int.Parse throw, and that
            // exception is not caught in this method.
            if (!string.IsNullOrEmpty(maxval.ToString()))
            {
                sessionID = int.Parse(maxval.ToString());
                sessionID++;

            }
            else
            {
                sessionID = 1;
            }

            try
            {

                // PSCredential needs a SecureString, so the plain password is copied into one
                // character by character.
                SecureString Spwd = new SecureString();

                foreach (char c in Password)
                {
                    Spwd.AppendChar(c);
                }
                // A null Password makes the loop above throw, which lands in the outer catch, so
                // no remote session is attempted.
                PSCredential Pscreds = new PSCredential(UserName, Spwd);
                // Remote PowerShell endpoint of Exchange Online with the Microsoft.Exchange
                // configuration; the credential travels with the connection info.
                WSManConnectionInfo connect = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", Pscreds);
                // Basic authentication sends the user name and password given by the caller; no
                // token is used on this path.
                connect.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;
                // Uses the system (Internet Explorer) proxy settings only when HasDefaultProxy
                // reports one; otherwise the WSMan default applies.
                if (HasDefaultProxy())
                {
                    connect.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;

                }
                connect.SkipRevocationCheck = true;
                connect.SkipCACheck = false;
                connect.SkipCNCheck = false;
                // Allows up to four redirects, which the endpoint may issue to route the session
                // to another server.
                connect.MaximumConnectionRedirectionCount = 4;
                // Both timeouts are in milliseconds, so opening the session and each operation may
                // take up to 50 seconds.
                connect.OpenTimeout = 50000;
                connect.OperationTimeout = 50000;
                // Creating the runspace does not connect; the connection is made by Rs.Open inside
                // the try, so its failures reach the catch blocks below.
                Runspace Rs = RunspaceFactory.CreateRunspace(connect);
                PowerShell power_shell = null;
                try
                {

                    Rs.Open();
                    power_shell = PowerShell.Create();
                    PSCommand command = new PSCommand();
                    // The cmdlet runs without parameters, so the range and detail of the returned
                    // records are whatever it returns by default.
                    command.AddCommand("Get-MailTrafficReport");
                    power_shell.Commands = command;
                    power_shell.Runspace = Rs;


                    // Invoke blocks until the remote cmdlet completes and returns all records at
                    // once.
                    System.Collections.ObjectModel.Collection<PSObject> results = power_shell.Invoke();

                    // With no records, nothing is inserted and FillOutboundChart is not called, so
                    // reportDispatched stays as it was.
                    if (results.Count > 0)
                    {
                        // One list is reused for every record and cleared at the start of each
                        // pass, so its indexes 0 to 5 always refer to the current record.
                        List<object> values = new List<object>();

                        foreach (PSObject Rec in results)
                        {
                            try
                            {

                                values.Clear();
                                values.Add(ConvertValueToDbType(Rec.Properties["Organization"].Value, "System.String"));
                                values.Add(ConvertValueToDbType(Rec.Properties["Domain"].Value, "System.String"));
                                // Date is kept raw here and converted separately below.
                                values.Add(Rec.Properties["Date"].Value);
                                values.Add(ConvertValueToDbType(Rec.Properties["EventType"].Value, "System.String"));
                                values.Add(ConvertValueToDbType(Rec.Properties["Direction"].Value, "System.String"));
                                values.Add(Rec.Properties["MessageCount"].Value);

                                // The date is parsed with invariant culture, reformatted as
                                // MM/dd/yyyy HH:mm:ss and passed through ConvertValueToDbType, the
                                // same route used for currdate.
                                object received = ConvertValueToDbType(Convert.ToDateTime(values[2], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

                                // Any direction other than exactly "Inbound" is stored as
                                // "Outgoing", so FillOutboundChart's 'Outgoing' filter picks up
                                // every non-inbound record.
                                if (values[4].ToString() == "Inbound")
                                {
                                    values[4] = "Incoming";
                                }
                                else
                                {
                                    values[4] = "Outgoing";
                                }
                                // The INSERT has no column list, so @p0 to @p7 fill the table
                                // columns in schema order.
                                string insertquery = "Insert into " + tablename + " Values(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)";
                                // Order matches the CREATE TABLE columns: organization, domain,
                                // received date, event type, direction, count, session number,
                                // refresh time.
                                object[] insertvalues = { values[0], values[1], received, values[3], values[4], values[5], sessionID, currdate };

                                // dbtype picks the command class; the parameters are added the
                                // same way for each through AddInsertParameters.
                                if (dbtype == 0)
                                {
                                    OleDbConnection accessconn = (OleDbConnection)dbconnection;

                                    using (OleDbCommand cmd = new OleDbCommand(insertquery, accessconn))
                                    {
                                        AddInsertParameters(cmd, insertvalues);
                                        cmd.ExecuteNonQuery();
                                    }

                                    continue;
                                }
                                if (dbtype == 1)
                                {
                                    SqlConnection sqlconn = (SqlConnection)dbconnection;

                                    using (SqlCommand cmd = new SqlCommand(insertquery, sqlconn))
                                    {
                                        AddInsertParameters(cmd, insertvalues);
                                        cmd.ExecuteNonQuery();
                                    }
                                    continue;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing record is logged and skipped; the loop goes on with
                                // the next record under the same session number.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTrafficOutbound - Foreach ", ex.Message);
                            }

                        }
                        // FillOutboundChart sets reportDispatched, which stops the fallback export at
                        // the end of this method.
                        FillOutboundChart(xmlData, sessionID);

                    }
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException PSEx)
                {
                    // Raised when the remote session cannot be reached or authenticated; the
                    // report is skipped and only logged.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTrafficOutbound - ConnectionNotAvailable ", PSEx.Message);
                }
                catch (Exception ex)
                {

                    // Any other failure while opening or invoking ends the fetch here; records
                    // already inserted stay in the table.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTrafficOutbound - RunspaceOpen ", ex.Message);
                }
                finally
                {
                    try
                    {
                        // The runspace is local to this call, so it is always closed and disposed
                        // here.
                        if (Rs != null)
                        {
                            Rs.Close();
                            Rs.Dispose();
                            Rs = null;
                        }
                        // Disposing the PowerShell object ends its pipeline; the credential
                        // reference is cleared with it.
                        power_shell.Dispose();
                        power_shell = null;
                        Pscreds = null;

                    }
                    catch (Exception Ex)
                    {
                        // A failure while closing is logged so that it does not hide the result of
                        // the fetch.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTrafficOutbound - RunspaceClose ", Ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from building the credential or connection info, before any
                // runspace exists.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateTrafficOutbound - PsCredentials ", ex.Message);
            }
            // reportDispatched is a class member, so its value can also come from an earlier call on
            // the same instance.
            if (!reportDispatched)
            {
                // Fallback export of whatever reportTable currently holds under this title; it
                // runs only when FillOutboundChart was not reached in this call or an earlier one.
                DispatchExports(xmlData, "Top Senders by Attachment Size", reportTable);
            }

        }

        private static void AddInsertParameters(DbCommand command, object[] parameterValues)
        {
            for (int index = 0; index < parameterValues.Length; index++)
            {
                // CreateParameter comes from the provider of the command, so the same helper works
                // for OLE DB and SQL Server commands.
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + index;
                // A null value becomes DBNull.Value, because ADO.NET treats a null parameter value
                // as not supplied instead of as SQL NULL.
                parameter.Value = parameterValues[index] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Reads back the outgoing rows of one session and exports them as the outbound traffic
        /// report. SessionID must be the number the rows were inserted under, as
        /// EnumerateTrafficOutbound passes it.
        /// </summary>
        public void FillOutboundChart(ExchgTaskRunner.XmlDetails details, int SessionID)
        {
            try
            {

                string Tablename = "GetMailTraffic_tbl";
                SPOnlineReporter.DatabaseSettings DatabaseSettings = new SPOnlineReporter.DatabaseSettings();
                // Set before any query runs, so even an empty result or a failed read stops the
                // fallback export in EnumerateTrafficOutbound.
                reportDispatched = true;
                string logfolder = getLogFOlder();

                DataTable mailTraffictable = new DataTable();
                // Settings are loaded again here, giving this method its own connection object of
                // the same type as in the caller.
                string path = string.Format("{0}\\{1}\\{2}.XML", logfolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string servername = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                short auth = 0;
                short dbtype = 0;
                object dbconnection = DatabaseSettings.GetSqlServerSettingsFromXML(path, ref auth, ref servername, ref username, ref password, ref dbtype, MailSuite.Support.Valuestore.TenantName);
                if (dbtype == 0)
                {
                    OleDbConnection accessconn = (OleDbConnection)dbconnection;
                    // Example: SessionID 8 returns at most ten rows of session 8 with direction
                    // Outgoing, newest received date first.
                    using (OleDbCommand myCommand = new OleDbCommand("select Top 10 * from " + Tablename + "  where [MDirection] = 'Outgoing' and [MSession IndexID] = " + SessionID + " order by [Received Date] desc", accessconn))
                    {
                        using (OleDbDataAdapter da = new OleDbDataAdapter(myCommand))
                        {
                            da.Fill(mailTraffictable);
                        }
                    }
                }
                else if (dbtype == 1)
                {
                    SqlConnection sqlconn = (SqlConnection)dbconnection;
                    using (SqlCommand myCommand = new SqlCommand("select Top 10 * from " + Tablename + "  where [MDirection] = 'Outgoing' and [MSession IndexID] = " + SessionID + " order by [Received Date] desc", sqlconn))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(myCommand))
                        {
                            da.Fill(mailTraffictable);
                        }

                    }
                }
                else if (dbtype == 2)
                {
                    SQLiteConnection accessconn = (SQLiteConnection)dbconnection;
                    // SQLite has no TOP keyword, so the same ten-row limit is written as LIMIT 10
                    // at the end.
                    using (SQLiteCommand myCommand = new SQLiteCommand("select * from " + Tablename + "  where [MDirection] = 'Outgoing' and [MSession IndexID] = " + SessionID + " order by [Received Date] desc limit 10", accessconn))
                    {
                        using (var da = new SQLiteDataAdapter(myCommand))
                        {
                            da.Fill(mailTraffictable);
                        }
                    }
                }
                // With no matching rows nothing is exported, and since reportDispatched is already
                // true, no fallback export follows either.
                if (mailTraffictable.Rows.Count != 0)
                {
                    // The export works on a copy, and the direction, session and refresh columns
                    // are dropped from it through RemoveColumns, leaving the report columns.
                    DataTable mailTraffic = mailTraffictable.Copy();
                    mailTraffic.Columns.RemoveColumns(new string[] { "MDirection", "MSession IndexID", "Refreshed On" });
                    // Local export and email are independent flags; both, one or neither may run
                    // for the same table.
                    if (details.ExportChecked)
                    {
                        ExportToLocal(details, mailTraffic, "Outbound Mail Traffic by Event Type", "");
                    }
                    if (details.EmailChecked)
                    {
                        ExportByEmail(details, mailTraffic, "Outbound Mail Traffic by Event Type", "");
                    }
                }
            }

            catch (Exception ex)
            {
                // Any failure, including a cast that does not match dbtype, is logged and the
                // report is skipped.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillOutboundChart - Start of Method ", ex.Message);

            }

        }

        /// <summary>
        /// Lists all users from the users endpoint and stores them as a new session in
        /// GetUser_tbl_1. UserName and Password are not read; the request is authorized with a
        /// bearer token from GetAuthResult. Nothing is written when no user row could be built.
        /// </summary>
        public void EnumerateGetUser(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {
            try
            {
                int sessionID;
                object maxval = "";
                // Must stay the same table name that FillUserGrid creates and reads from.
                string tablename = "GetUser_tbl_1";
                SPOnlineReporter.DatabaseSettings DatabaseSettings = new SPOnlineReporter.DatabaseSettings();

                var settingspath = string.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string servername = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                short auth = 0;
                short dbtype = 0;

                object dbconnection = DatabaseSettings.GetSqlServerSettingsFromXML(settingspath, ref auth, ref servername, ref username, ref password, ref dbtype, MailSuite.Support.Valuestore.TenantName);
                DateTime currdatevar = DateTime.Now;
                MailSuite.Support.Common.ConvertValueToDbtype(currdatevar.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", dbtype);
                // If the MAX query fails, for example because the table does not exist yet, the
                // error is logged and maxval keeps "", so the session becomes 1.
                try
                {
                    if (dbtype == 0)
                    {
                        OleDbConnection accessconn = (OleDbConnection)dbconnection;
                        SqlConnection sqlconn = new SqlConnection();
                        using (OleDbCommand getmaxcmd = new OleDbCommand("select MAX([Session Index]) from " + tablename, accessconn))
                        {

                            maxval = getmaxcmd.ExecuteScalar();


                        }
                    }
                    else if (dbtype == 1)
                    {
                        SqlConnection sqlconn = (SqlConnection)dbconnection;
                        OleDbConnection accessconn = new OleDbConnection();
                        using (SqlCommand getmaxcmd = new SqlCommand("select MAX([Session Index]) from " + tablename, sqlconn))
                        {

                            maxval = getmaxcmd.ExecuteScalar();

                        }
                    }
                    else if (dbtype == 2)
                    {
                        SQLiteConnection accessconn = (SQLiteConnection)dbconnection;
                        OleDbConnection sqlconn = new OleDbConnection();
                        using (SQLiteCommand getmaxcmd = new SQLiteCommand("select MAX([Session Index]) from " + tablename, accessconn))
                        {

                            maxval = getmaxcmd.ExecuteScalar();

                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumerategetuser", ex.Message);
                }
                // Same rule as in FillUserGrid, so as long as nothing else writes to the table in
                // between, both compute the same session number.
                if (!string.IsNullOrEmpty(maxval.ToString()))
                {
                    sessionID = int.Parse(maxval.ToString());
                    sessionID++;
                }
                else
                {
                    sessionID = 1;

                }
                MailSuite.Support.GraphProperties.RootObject val = new MailSuite.Support.GraphProperties.RootObject();
                List<MailSuite.Support.GraphProperties.PropertyBag> results = new List<MailSuite.Support.GraphProperties.PropertyBag>();
                // Columns are untyped strings except Created Date, Session Index and Current Date;
                // WriteToDatabase receives the table in this column order, which matches the
                // CREATE TABLE in FillUserGrid.
                DataTable emailidtable = new DataTable();
                emailidtable.Columns.Add("Display Name");
                emailidtable.Columns.Add("Mail Address");
                emailidtable.Columns.Add("Mail");

                emailidtable.Columns.Add("First Name");
                emailidtable.Columns.Add("Last Name");
                emailidtable.Columns.Add("User Enabled");
                emailidtable.Columns.Add("User Type");
                emailidtable.Columns.Add("Office");
                emailidtable.Columns.Add("Department");
                emailidtable.Columns.Add("Designation");
                emailidtable.Columns.Add("Is Licensed");
                emailidtable.Columns.Add("Mobile");
                emailidtable.Columns.Add("City");
                emailidtable.Columns.Add("Country");
                emailidtable.Columns.Add("Usage Location");                
                emailidtable.Columns.Add("Created Date", typeof(DateTime));
                emailidtable.Columns.Add("Deleted Date");
                emailidtable.Columns.Add("Session Index", typeof(int));
                emailidtable.Columns.Add("Current Date", typeof(DateTime));


                try
                {


                    // The token is fetched once and used for every page request in the loop below.
                    string authResult = MailSuite.Support.Common.GetAuthResult();

                    HttpClient client = new HttpClient();

                    // The bearer token goes in the default headers, so each page request carries
                    // it.
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + authResult);
                    // The beta users endpoint under AzureResourceUrl is the first page; later
                    // pages come from nextPage.
                    string url = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users";
                    // Pages are fetched until a response has no nextPage, and the users of every
                    // page are collected in results before any row is built.
                    do
                    {
                        // url is replaced by the nextPage link whenever the previous response gave
                        // one.
                        if (!string.IsNullOrEmpty(val.nextPage))
                        {
                            url = val.nextPage;
                        }
                        // Blocks on the async call with .Result, so a network failure surfaces as
                        // an AggregateException caught by the catch that logs "EnumerateGetUser -
                        // PsCredentials".
                        HttpResponseMessage response = client.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;

                        string Resultval = response.Content.ReadAsStringAsync().Result;
                        try
                        {
                            // A failed status is only logged with its reason and body; the body is
                            // still parsed below.
                            if (!response.IsSuccessStatusCode)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", response.ReasonPhrase);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemerategetuser", Resultval);
                            }
                        }
                        catch { }
                        // The response text is parsed as returned, so escape sequences in values
                        // reach the JSON parser.
                        val = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(Resultval);
                        // Each page's users are appended in the order received; an exception here
                        // leaves the loop and nothing is written.
                        foreach (MailSuite.Support.GraphProperties.PropertyBag usermail in val.value)
                        {
                            try
                            {
                                results.Add(usermail);

                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerategetuser", ex.Message);
                            }



                        }

                    } while (!string.IsNullOrEmpty(val.nextPage));


                    // Rows are built only after all pages are in, so a failure on a later page
                    // discards the earlier pages as well.
                    if (results.Count > 0)
                    {

                        foreach (MailSuite.Support.GraphProperties.PropertyBag psresults in results)
                        {
                            try
                            {
                                var row = emailidtable.NewRow();

                                // Mail Address holds the user principal name and Mail the mail
                                // attribute; both columns are kept.
                                row["Display Name"] = psresults.displayName;
                                row["Mail Address"] = psresults.userPrincipalName;
                                row["Mail"] = psresults.mail;
                                row["First Name"] = psresults.givenName;
                                row["Last Name"] = psresults.surname;

                                // accountEnabled is stored in an untyped (string) column, so it is
                                // written as its text form.
                                row["User Enabled"] = psresults.accountEnabled;
                                row["User Type"] = psresults.userType;
                                row["Office"] = psresults.officeLocation;
                                row["Department"] = psresults.department;
                                row["Designation"] = psresults.jobTitle;
                                // A user counts as licensed when assignedLicenses is non-null and
                                // has at least one entry, otherwise "No".
                                if (psresults.assignedLicenses != null && psresults.assignedLicenses.Count > 0)
                                {
                                    row["Is Licensed"] = "Yes";
                                }
                                else
                                {
                                    row["Is Licensed"] = "No";
                                }
                                row["Mobile"] = psresults.mobilePhone;
                                row["City"] = psresults.city;
                                row["Country"] = psresults.country;
                                row["Usage Location"] = psresults.usageLocation;
                                // RoundtripKind keeps the offset marker of the text, so a value
                                // ending in Z is parsed with DateTimeKind.Utc. A missing or
                                // invalid value throws, and the user is logged and left out of the
                                // table.
                                row["Created Date"] = DateTime.Parse(psresults.createdDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                row["Deleted Date"] = null;
                                try
                                {
                                    // A deleted date that fails to parse is ignored, and the row
                                    // keeps the value set just above.
                                    if (psresults.deletedDateTime != null)
                                        row["Deleted Date"] = DateTime.Parse(psresults.deletedDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
                                }
                                catch
                                {

                                }
                                // All rows of this call get the same session number and the same
                                // Current Date taken before the paging began.
                                row["Session Index"] = sessionID;
                                row["Current Date"] = currdatevar;

                                emailidtable.Rows.Add(row);

                            }
                            catch (Exception ex)
                            {
                                // One bad user is logged and skipped; the other rows are still
                                // written.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser", ex.Message);
                            }


                        }


                    }

                    // With no rows nothing is written, and a later read for this session returns
                    // nothing.
                    if (emailidtable.Rows.Count > 0)
                    {
                        // The whole table goes to WriteToDatabase with the connection from the
                        // settings file.
                        WriteToDatabase(dbconnection, emailidtable, tablename);
                    }

                }
                catch (Exception ex)
                {
                    // Covers token, HTTP and JSON failures as well as WriteToDatabase errors;
                    // users gathered before the failure are not written.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateGetUser - PsCredentials", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from reading the settings or building the table before the user
                // fetch starts.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message);
            }
        }

        /// <summary>
        /// Produces the user list report: works out the next session number, makes sure the table
        /// exists, runs EnumerateGetUser, then loads that session into reportTable and passes it to
        /// DispatchExports. The SessionID argument is overwritten, so the value the caller passes
        /// has no effect.
        /// </summary>
        public void FillUserGrid(ExchgTaskRunner.XmlDetails details, int SessionID)
        {
            try
            {


                string tablename = "GetUser_tbl_1";

                // reportTable is instance state shared with other reports, so earlier rows are
                // cleared before this session is loaded into it.
                reportTable.Rows.Clear();

                SPOnlineReporter.DatabaseSettings DatabaseSettings = new SPOnlineReporter.DatabaseSettings();
                string logfolder = MailSuite.Support.Common.getLogFOlder();
                var settingspath = string.Format("{0}\\{1}\\{2}.XML", logfolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string servername = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                short auth = 0;
                short dbtype = 0;

                object dbconnection = DatabaseSettings.GetSqlServerSettingsFromXML(settingspath, ref auth, ref servername, ref username, ref password, ref dbtype, MailSuite.Support.Valuestore.TenantName);
                // Starts as "", so a failed MAX query, for example on a missing table, leads to
                // session 1.
                object maxval = "";
                try
                {
                    if (dbtype == 0)
                    {
                        OleDbConnection accessconn = (OleDbConnection)dbconnection;
                        SqlConnection sqlconn = new SqlConnection();
                        using (OleDbCommand getmaxcmd = new OleDbCommand("select MAX([Session Index]) from " + tablename, accessconn))
                        {

                            maxval = getmaxcmd.ExecuteScalar();


                        }
                    }
                    else if (dbtype == 1)
                    {
                        SqlConnection sqlconn = (SqlConnection)dbconnection;
                        OleDbConnection accessconn = new OleDbConnection();
                        using (SqlCommand getmaxcmd = new SqlCommand("select MAX([Session Index]) from " + tablename, sqlconn))
                        {

                            maxval = getmaxcmd.ExecuteScalar();

                        }
                    }
                    else if (dbtype == 2)
                    {
                        SQLiteConnection accessconn = (SQLiteConnection)dbconnection;
                        OleDbConnection sqlconn = new OleDbConnection();
                        using (SQLiteCommand getmaxcmd = new SQLiteCommand("select MAX([Session Index]) from " + tablename, accessconn))
                        {

                            maxval = getmaxcmd.ExecuteScalar();

                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is only logged; the method continues, using session 1.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillUserGrid", ex.Message);
                }
                // The session that EnumerateGetUser below adds: one past the highest stored one,
                // or 1.
                SessionID = string.IsNullOrEmpty(maxval.ToString()) ? 1 : int.Parse(maxval.ToString()) + 1;



                // The table is created here before EnumerateGetUser runs, because that method
                // queries MAX and writes to the table without creating it.
                if (dbtype == 1)
                {
                    SqlConnection sqlconn = (SqlConnection)dbconnection;
                    OleDbConnection accessconn = new OleDbConnection();
                    SQLiteConnection sqlite = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tablename, sqlconn, accessconn, sqlite, 1))
                    {

                        // Column names and order match the DataTable built in EnumerateGetUser,
                        // which WriteToDatabase writes into this table.
                        using (SqlCommand cmd0 = new SqlCommand(string.Format("create table [{0}] ([Display Name] nvarchar(max), [Mail Address] nvarchar(max), [Mail] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [User Enabled] nvarchar(max), [User Type] nvarchar(max), [Office] nvarchar(max), [Department] nvarchar(max), [Designation] nvarchar(max), [Is Licensed] nvarchar(max), [Mobile] nvarchar(max), [City] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Deleted Date] datetime,  [Session Index] int, [Current Date] datetime)", tablename), sqlconn))
                        {
                            cmd0.ExecuteNonQuery();
                        }
                    }

                }
                else if (dbtype == 2)
                {
                    SqlConnection sqlconn = new SqlConnection();
                    OleDbConnection accessconn = new OleDbConnection();
                    SQLiteConnection sqlite = (SQLiteConnection)dbconnection;
                    if (!DoesTableExistInDatabase(tablename, sqlconn, accessconn, sqlite, dbtype))
                    {

                        // SQLite version of the same schema, with nvarchar and datetime named the
                        // same way.
                        using (SQLiteCommand cmd0 = new SQLiteCommand(string.Format("create table [{0}] ([Display Name] nvarchar, [Mail Address] nvarchar, [Mail] nvarchar, [First Name] nvarchar, [Last Name] nvarchar, [User Enabled] nvarchar, [User Type] nvarchar, [Office] nvarchar, [Department] nvarchar, [Designation] nvarchar, [Is Licensed] nvarchar, [Mobile] nvarchar, [City] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Deleted Date] datetime, [Session Index] int, [Current Date] datetime)", tablename), sqlite))
                        {
                            cmd0.ExecuteNonQuery();
                        }
                    }

                }


                // Writes the users under the session number computed the same way as above, so the
                // select below finds exactly those rows.
                EnumerateGetUser(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, details);

                if (dbtype == 1)
                {
                    SqlConnection sqlconn = (SqlConnection)dbconnection;
                    // Reads only the report columns of the new session; Mail, Deleted Date,
                    // Session Index and Current Date are not exported.
                    using (SqlCommand myCommand = new SqlCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from " + tablename + " where [Session Index] = " + SessionID + "", sqlconn))
                    {
                        using (SqlDataAdapter da = new SqlDataAdapter(myCommand))
                        {
                            da.Fill(reportTable);
                        }
                    }
                }
                else if (dbtype == 2)
                {
                    SQLiteConnection accessconn = (SQLiteConnection)dbconnection;
                    // Same query for SQLite; rows are appended to the cleared reportTable through
                    // the adapter.
                    using (SQLiteCommand myCommand = new SQLiteCommand("select [Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date] from " + tablename + " where [Session Index] = " + SessionID + "", accessconn))
                    {
                        using (var da = new SQLiteDataAdapter(myCommand))
                        {
                            da.Fill(reportTable);
                        }
                    }
                }

                // Exports reportTable as "List of Users"; with no rows for the session, it is
                // passed on empty.
                DispatchExports(details, "List of Users", reportTable);

            }
            catch (Exception ex)
            {
                // Any failure is logged; an exception thrown before DispatchExports means this
                // report is not exported.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillUserGrid - End", ex.Message);
            }
        }

    }
}
