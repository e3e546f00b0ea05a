/*
 * Builds the OneDrive storage report and the inactive OneDrive users report from a database
 * reached through OLE DB, SQL Server or SQLite, as chosen by the dbtype code that comes back with
 * the connection. The storage path pages through the tenant's user list over HTTP and keeps
 * licensed users found in RecipientCollection. It reads each user's personal site usage through
 * the SharePoint client object model, saves the rows as a new session, and reloads the newest
 * session into the shared reportTable. The inactive-user methods only read an existing table and
 * export it, and they set reportDispatched so that the storage method skips its own export.
 */
using ExchgTaskRunner;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using SqlServer = System.Data.SqlClient;
using System.Data.SQLite;
using System.Dynamic;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading.Tasks;
using System.Web;
using Microsoft.SharePoint.Client.UserProfiles;
using Pelvera.Office.Application;
using Logging = Pelvera.Office.Application.Logging;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using static MailSuite.Support.Common;
using static MailSuite.Support.Valuestore;
using static IxneVio.ManagerUsersReport;
using IxneVio;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        /// <summary>
        /// Collects storage for every licensed user who is also in RecipientCollection and saves
        /// the rows as one new snapshot under the next session index. It then reloads the latest
        /// snapshot into reportTable and exports it, unless reportDispatched was set by another
        /// report.
        /// </summary>
        public async Task EnumerateOneDriveStorage(string UserName, string Password, XmlDetails xmlData)
        {
            // Starts as an empty string so that, when no branch runs or the query throws, the
            // check below sees an empty value and falls back to session 1.
            object maxID = "";
            // reportTable is shared with the export at the end, so it is cleared first. If no rows
            // are collected, an empty table is dispatched.
            reportTable.Rows.Clear();
            // Same table name as in FillOneDriveStorage; the two methods must agree on it for the
            // reload to find the rows written here.
            string tblName = "GetOneDriveStorage_tbl_1";
            // Holds the session number for this run. -1 is never kept, because both branches of
            // the check below assign it.
            int sesID = -1;
            var sql = new SPOnlineReporter.DatabaseSettings();
            var app = MailSuite.Support.Common.getLogFOlder();
            // The settings file path is built from the log folder, and the same path is used by
            // every method here. The returned connection comes with dbtype set: 0 is OLE DB, 1 is
            // SQL Server and 2 is SQLite.
            string path = string.Format("{0}\\{1}\\{2}.XML", app, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string server = string.Empty;
            string database = string.Empty;
            string user = string.Empty;
            short encrypt = 0;
            short dbtype = 0;

            var connection = sql.GetSqlServerSettingsFromXML(path, ref encrypt, ref server, ref database, ref user, ref dbtype, TenantName);


            // Read once, so every row written in this run carries the same timestamp in "Current
            // Date".
            DateTime currentDate = DateTime.Now;
            string currentDateValue = MailSuite.Support.Common.ConvertValueToDbtype(currentDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", dbtype);
            try
            {
                // Each branch casts the shared connection to the provider type that matches dbtype
                // and asks for the highest session index. A failed cast or query is logged and
                // leaves maxID empty.
                if (dbtype == 0)
                {
                    OleDbConnection con = (OleDbConnection)connection;
                    SqlServer.SqlConnection con1 = new SqlServer.SqlConnection();
                    using (OleDbCommand getmaxSessionIDCmd = new OleDbCommand("select MAX([Session Index]) from " + tblName, con))
                    {
                        maxID = getmaxSessionIDCmd.ExecuteScalar();
                    }
                }
                else if (dbtype == 1)
                {
                    SqlServer.SqlConnection con1 = (SqlServer.SqlConnection)connection;
                    OleDbConnection con = new OleDbConnection();
                    using (SqlServer.SqlCommand getmaxSessionIDCmd = new SqlServer.SqlCommand("select MAX([Session Index]) from " + tblName, con1))
                    {
                        maxID = getmaxSessionIDCmd.ExecuteScalar();
                    }
                }
                else if (dbtype == 2)
                {
                    SQLiteConnection con1 = (SQLiteConnection)connection;
                    OleDbConnection con = new OleDbConnection();
                    using (SQLiteCommand getmaxSessionIDCmd = new SQLiteCommand("select MAX([Session Index]) from " + tblName, con1))
                    {
                        maxID = getmaxSessionIDCmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "enumerateonedrivestorage", ex.Message);
            }
            // MAX over an empty table yields DBNull, whose string form is empty, so a first run
            // gets session 1. Otherwise the next number is used: a stored maximum of 7 gives sesID
            // 8.
            if (!string.IsNullOrEmpty(maxID.ToString()))
            {
                int ID1 = int.Parse(maxID.ToString());
                sesID = ID1;
                int ID = sesID + 1;
                sesID = ID;
            }
            else
            {
                sesID = 1;
            }
            try
            {
                // Column names and types match the table that FillOneDriveStorage creates and
                // reads back, so WriteToDatabase can store these rows and the later select can
                // find them.
                DataTable onedriveTable = new DataTable();
                onedriveTable.Columns.Add("User Name");
                onedriveTable.Columns.Add("Mail Address");
                onedriveTable.Columns.Add("URL");
                // Float columns take the rounded doubles assigned below. "Allocated(MB)" may also
                // take DBNull when the computed size is not finite.
                onedriveTable.Columns.Add("Allocated(MB)", typeof(float));
                onedriveTable.Columns.Add("Used(MB)", typeof(float));
                onedriveTable.Columns.Add("Usage %", typeof(float));
                onedriveTable.Columns.Add("Session Index", typeof(int));
                onedriveTable.Columns.Add("Current Date", typeof(DateTime));

                MailSuite.Support.GraphProperties.RootObject rootObject = new MailSuite.Support.GraphProperties.RootObject();
                List<MailSuite.Support.GraphProperties.PropertyBag> userCollection = new List<MailSuite.Support.GraphProperties.PropertyBag>();

                SecureString secPassword = new SecureString();
                foreach (char c in Password)
                    secPassword.AppendChar(c);
                // The bearer token goes on the client's default headers, so every page request in
                // the loop below carries it.
                string token = MailSuite.Support.Common.GetAuthResult();
                HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                string url = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/users";
                // Paging loop: the first pass uses the base users URL, and each later pass follows
                // nextPage from the previous response. It ends when a page returns no nextPage. If
                // a page has no value list, the foreach throws and the outer catch ends the whole
                // run.
                do
                {
                    // On the first pass rootObject is freshly constructed, so nextPage is empty
                    // and the base URL is kept.
                    if (!string.IsNullOrEmpty(rootObject.nextPage))
                    {
                        url = rootObject.nextPage;
                    }
                    HttpResponseMessage response = httpClient.GetAsync(url, HttpCompletionOption.ResponseContentRead).Result;
                    // A failed response is logged here and still passed to the deserializer.
                    string content = response.Content.ReadAsStringAsync().Result;
                    try
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "enemerateonedrivestorage", response.ReasonPhrase);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "enemerateonedrivestorage", content);
                        }
                    }
                    catch
                    {
                    }
                    // Replaces rootObject on each page. Its nextPage decides both the next URL and
                    // whether the loop continues.
                    rootObject = JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(content);
                    foreach (MailSuite.Support.GraphProperties.PropertyBag Obj in rootObject.value)
                    {
                        try
                        {
                            userCollection.Add(Obj);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "enumerateonedriveusers", ex.Message);
                        }

                    }
                } while (!string.IsNullOrEmpty(rootObject.nextPage));

                List<string> adminMailIds = new List<string>();
                DataTable enabledLicenses = new DataTable();

                // The admin site URL comes from the static context held by ManagerUsersReport, so
                // that context must already be set up before this method runs.
                var spurl = IxneVio.ManagerUsersReport.context.Url;
                string UserProfileUrl = string.Empty;

                try
                {

                    // This admin context is used for user resolution and profile reads, and it is
                    // passed to TurnOn_Off_O365SA for each user.
                    var pResult = await GetClientContext(ODAuthenticationComboBox, spurl, UserName, Password, 0);
                    var admincontext = pResult;
                    List<PSObject> results = new List<PSObject>();
                    if (userCollection != null)
                    {
                        foreach (MailSuite.Support.GraphProperties.PropertyBag psobj in userCollection)
                        {
                            // Only users whose user principal name is a key in RecipientCollection
                            // are measured. Everyone else returned by the user list is skipped
                            // silently.
                            if (MailSuite.Support.Valuestore.RecipientCollection.Keys.Contains(psobj.userPrincipalName))
                            {
                                try
                                {
                                    string User = psobj.userPrincipalName;

                                    double userAllocation = 0;

                                    string displayname = psobj.displayName;
                                    string CheckLicense = "true";
                                    // A user counts as licensed only if assignedLicenses is
                                    // non-null and has at least one entry. Unlicensed users
                                    // produce no row.
                                    if (psobj.assignedLicenses != null && psobj.assignedLicenses.Count > 0)
                                        CheckLicense = "true";
                                    else
                                        CheckLicense = "false";
                                    if (CheckLicense.ToLower().ToString() == "true")
                                    {
                                        string SpUserLoginName = string.Empty;
                                        PersonProperties userProperties;
                                        // Tries to resolve the user on the admin site and take its
                                        // login name. A failure is logged and leaves the name
                                        // empty for the fallback below.
                                        try
                                        {
                                            if (string.IsNullOrEmpty(SpUserLoginName))
                                            {
                                                var ensuredUser = admincontext.Web.EnsureUser(User);
                                                admincontext.Load(ensuredUser);
                                                MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(admincontext, 5, 500, "ETR-EnumerateODriveStroge");
                                                SpUserLoginName = ensuredUser.LoginName;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateonedrivestorage - not found", ex.Message);
                                        }
                                        try
                                        {
                                            // Fallback: builds the login name in the membership
                                            // claims form from the principal name, so the profile
                                            // lookup still has a key.
                                            if (string.IsNullOrEmpty(SpUserLoginName))
                                            {
                                                SpUserLoginName = string.Format("i:0#.f|membership|{0}", User);
                                                Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, @"Enumerateonedrivestorage - login framed", SpUserLoginName);
                                            }
                                        }
                                        catch (Exception ex1)
                                        {
                                            Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, @"Enumerateonedrivestorage - login framed", ex1.Message);
                                        }
                                        // Loads only the Email, DisplayName and PersonalUrl
                                        // profile properties, then runs the query with the shared
                                        // retry helper: 5 attempts starting at 500.
                                        var peopleManager = new PeopleManager(admincontext);
                                        userProperties = peopleManager.GetPropertiesFor(SpUserLoginName);
                                        admincontext.Load(userProperties, user1 => user1.Email, user1 => user1.DisplayName, user1 => user1.PersonalUrl);
                                        MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(admincontext, 5, 500, "ETR-EnumerateODriveStroge");
                                        var usersiteurl = userProperties.PersonalUrl;
                                        string UserName1 = psobj.displayName;
                                        string displayName1 = userProperties.DisplayName.ToString();
                                        // A personal URL that points at a person.aspx page is
                                        // treated as having no personal site. No row is written
                                        // for such users.
                                        if (!usersiteurl.ToLower().Contains("person.aspx"))
                                        {
                                            Microsoft.SharePoint.Client.ClientContext context = null;

                                            // Checks whether the running account (UserName) is
                                            // already a site collection administrator of the
                                            // user's site. If the context or the lookup fails, the
                                            // flag stays false.
                                            bool IsSiteAdmin = false;
                                            try
                                            {
                                                context = await MailSuite.Support.Common.GetClientContext(ODAuthenticationComboBox, usersiteurl, UserName, Password, 0);
                                                var ownerUser = context.Web.EnsureUser(UserName);
                                                context.Load(ownerUser);
                                                MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, "ETR-EnumerateODriveStroge1");

                                                if (ownerUser.IsSiteAdmin)
                                                {
                                                    IsSiteAdmin = true;
                                                }
                                                else
                                                {
                                                    IsSiteAdmin = false;
                                                }
                                            }
                                            catch (Exception ex1)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "GetAllRecipientsInfo() - OneDrive", ex1.Message);
                                            }
                                            // When the account is not already an admin,
                                            // TurnOn_Off_O365SA is called with true before usage
                                            // is read. The finally block below calls it again with
                                            // false.
                                            if (IsSiteAdmin == false)
                                            {
                                                TurnOn_Off_O365SA(usersiteurl, true, UserName, admincontext);
                                            }
                                            try
                                            {
                                            // If the client context could not be created above, it
                                            // is still null here and this line throws. The finally
                                            // block still runs, and the per-user catch logs the
                                            // error so the loop moves on.
                                            context.Load(context.Site, conSite => conSite.Usage);
                                            MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, "ETR-EnumerateODriveStroge2");

                                            var usage = context.Site.Usage;
                                            // Storage is divided by 1,000,000 to give the
                                            // "Used(MB)" figure. Example: 500,000,000 gives 500.
                                            double varUsage = double.Parse(usage.Storage.ToString()) / 1000000;
                                            double allocated = varUsage / usage.StoragePercentageUsed;

                                            // StoragePercentageUsed is a fraction, so multiplying
                                            // by 100 gives the percentage. Example: 0.05 gives 5,
                                            // which is stored in "Usage %".
                                            userAllocation = (usage.StoragePercentageUsed) * 100;
                                            // Recovers the full quota from used space and
                                            // percentage. Example: 500 * 100 / 5 = 10000. The
                                            // result is rounded to 4 places and then divided by
                                            // 1024, giving 9.765625.
                                            double Mbaa = (varUsage * 100) / userAllocation;
                                            double Round = Math.Round(Mbaa, 4);
                                            double GBaa = Round / 1024;
                                            // Rounded to 2 places: 9.765625 becomes 9.77, and that
                                            // is the value stored in "Allocated(MB)".
                                            double Allocated = Math.Round(GBaa, 2);
                                            DataRow dataRow = onedriveTable.NewRow();
                                            dataRow["User Name"] = psobj.displayName;
                                            dataRow["Mail Address"] = psobj.userPrincipalName;
                                            dataRow["URL"] = usersiteurl;
                                            // A percentage of 0 makes the division above produce
                                            // Infinity, or NaN when usage is also 0. Such values
                                            // are stored as DBNull, while "Usage %" stays 0.
                                            dataRow["Allocated(MB)"] = (double.IsNaN(Allocated) || double.IsInfinity(Allocated)) ? (object)DBNull.Value : Allocated;
                                            dataRow["Used(MB)"] = Math.Round(varUsage, 2);
                                            dataRow["Usage %"] = Math.Round(userAllocation, 4);
                                            // Every row from this run carries the same session
                                            // index, and that index is what the reload selects on.
                                            dataRow["Session Index"] = sesID;
                                            dataRow["Current Date"] = currentDate;
                                            onedriveTable.Rows.Add(dataRow);
                                            context = null;
                                            }
                                            finally
                                            {
                                            // Turns the admin access off again only when it was
                                            // turned on above. It is left alone if the resolved
                                            // login name contains the running account's name,
                                            // since that is the account's own site.
                                            if (!SpUserLoginName.ToLower().Contains(UserName.ToLower()) && IsSiteAdmin == false)
                                            {
                                                TurnOn_Off_O365SA(usersiteurl, false, UserName, admincontext);

                                            }
                                            }
                                        }

                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, @"Foreach", ex.Message);
                                }
                            }
                        }
                        // Nothing is written or reloaded when no user produced a row. In that case
                        // the export below receives the empty reportTable cleared at the start.
                        if (onedriveTable.Rows.Count > 0)
                        {

                            // The write must finish before the reload, because FillOneDriveStorage
                            // reads the newest session from the database rather than from
                            // onedriveTable.
                            WriteToDatabase(connection, onedriveTable, tblName);
                            FillOneDriveStorage(xmlData, sesID);

                        }
                    }


                }
                catch (Exception ex)
                {
                    // Catches failures from the admin context, the user loop setup and the save.
                    // Rows collected before the failure are not written.
                    Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, @"EnumerateOneDriveStorage - RunSpaceOpen", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Outer catch: covers table setup and the paging loop, including a failed
                // deserialization or a missing value list.
                Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, @"EnumerateOneDriveStorage - PsCredentials", ex.Message);
            }
            // EnumerateInActiveOneDriveUsers and FillInActiveOneDriveUsers set reportDispatched to
            // true. After either has run, this report is not dispatched here.
            if (this.reportDispatched == false)
            {


                this.DispatchExports(xmlData, "OneDrive Storage", this.reportTable);
            }
        }

        /// <summary>
        /// Loads the latest storage session into reportTable. It first looks up the highest session
        /// index, creates the table when it is missing for SQL Server or SQLite, and then selects
        /// that session's rows.
        /// </summary>
        public void FillOneDriveStorage(XmlDetails details, int SessionID)
        {
            try
            {
                // Must equal the table name used by EnumerateOneDriveStorage.
                var tblName = "GetOneDriveStorage_tbl_1";
                // Cleared first so the adapter fill below does not add rows on top of an earlier
                // report.
                reportTable.Rows.Clear();
                var sql = new SPOnlineReporter.DatabaseSettings();
                var app = MailSuite.Support.Common.getLogFOlder();
                string path = string.Format("{0}\\{1}\\{2}.XML", app, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string server = string.Empty;
                string database = string.Empty;
                string user = string.Empty;
                short encrypt = 0;
                short dbtype = 0;

                var connection = sql.GetSqlServerSettingsFromXML(path, ref encrypt, ref server, ref database, ref user, ref dbtype, TenantName);
                object maxID = "";
                // The passed SessionID is replaced by the stored maximum whenever one exists, so
                // the newest session is always shown. The argument is used only when the lookup
                // returns empty or throws, for example when the table does not exist yet.
                try
                {
                    if (dbtype == 0)
                    {
                        OleDbConnection con = (OleDbConnection)connection;
                        SqlServer.SqlConnection con1 = new SqlServer.SqlConnection();
                        using (OleDbCommand getmaxSessionIDCmd = new OleDbCommand("select MAX([Session Index]) from " + tblName, con))
                        {
                            maxID = getmaxSessionIDCmd.ExecuteScalar();
                        }
                    }
                    else if (dbtype == 1)
                    {
                        SqlServer.SqlConnection con1 = (SqlServer.SqlConnection)connection;
                        OleDbConnection con = new OleDbConnection();
                        using (SqlServer.SqlCommand getmaxSessionIDCmd = new SqlServer.SqlCommand("select MAX([Session Index]) from " + tblName, con1))
                        {
                            maxID = getmaxSessionIDCmd.ExecuteScalar();
                        }
                    }
                    else if (dbtype == 2)
                    {
                        SQLiteConnection con1 = (SQLiteConnection)connection;
                        OleDbConnection con = new OleDbConnection();

                        using (SQLiteCommand getmaxSessionIDCmd = new SQLiteCommand("select MAX([Session Index]) from " + tblName, con1))
                        {
                            maxID = getmaxSessionIDCmd.ExecuteScalar();
                        }
                    }
                    // An empty result (DBNull on an empty table) keeps the caller's SessionID.
                    if (!string.IsNullOrEmpty(maxID.ToString()))
                    {
                        int ID = int.Parse(maxID.ToString());
                        SessionID = ID;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "FillOneDriveStorage", ex.Message);
                }
                // Creates the storage table with the eight report columns when it is absent. This
                // is done only for SQL Server (nvarchar(max)) and SQLite (nvarchar); OLE DB gets
                // no create step.
                if (dbtype == 1)
                {
                    SqlServer.SqlConnection con1 = (SqlServer.SqlConnection)connection;
                    OleDbConnection con2 = new OleDbConnection();
                    SQLiteConnection con3 = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tblName, con1, con2, con3, 1))
                    {
                        using (SqlServer.SqlCommand cmd3 = new SqlServer.SqlCommand(string.Format("create table [{0}] ([User Name] nvarchar(max), [Mail Address] nvarchar(max), [URL] nvarchar(max), [Allocated(MB)] float, [Used(MB)] float, [Usage %] float, [Session Index] int, [Current Date] datetime)", tblName), con1))
                        {
                            cmd3.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbtype == 2)
                {
                    SqlServer.SqlConnection con1 = new SqlServer.SqlConnection();
                    OleDbConnection con2 = new OleDbConnection();
                    SQLiteConnection con3 = (SQLiteConnection)connection;

                    if (!DoesTableExistInDatabase(tblName, con1, con2, con3, 2))
                    {
                        using (SQLiteCommand cmd3 = new SQLiteCommand(string.Format("create table [{0}] ([User Name] nvarchar, [Mail Address] nvarchar, [URL] nvarchar, [Allocated(MB)] float, [Used(MB)] float, [Usage %] float, [Session Index] int, [Current Date] datetime)", tblName), con3))
                        {
                            cmd3.ExecuteNonQuery();
                        }
                    }
                }
                // -1 skips the read. Only the SQL Server and SQLite branches fill reportTable, so
                // with dbtype 0 it stays empty.
                if (SessionID != -1)
                {
                    if (dbtype == 1)
                    {
                        SqlServer.SqlConnection con1 = (SqlServer.SqlConnection)connection;

                        // Selects only name, URL and the three size columns. Mail address, session
                        // index and date stay in the database and out of the exported report.
                        using (SqlServer.SqlCommand cmd1 = new SqlServer.SqlCommand(string.Format("select [User Name], [URL], [Allocated(MB)], [Used(MB)], [Usage %] from {0} where [Session Index] = {1}", tblName, SessionID), con1))
                        {
                            using (SqlServer.SqlDataAdapter adapter1 = new SqlServer.SqlDataAdapter(cmd1))
                            {
                                adapter1.Fill(reportTable);
                            }
                        }
                    }
                    else if (dbtype == 2)
                    {
                        SQLiteConnection con3 = (SQLiteConnection)connection;
                        using (SQLiteCommand cmd2 = new SQLiteCommand(string.Format("select [User Name], [URL], [Allocated(MB)], [Used(MB)], [Usage %] from {0} where [Session Index] = {1}", tblName, SessionID), con3))
                        {
                            using (SQLiteDataAdapter adapter2 = new SQLiteDataAdapter(cmd2))
                            {
                                adapter2.Fill(reportTable);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the settings, create or fill steps ends here. reportTable keeps
                // whatever was filled before the error.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "FillOneDriveStorage - End", ex.Message);
            }
        }

        /// <summary>
        /// Reads every row of the inactive-users table regardless of session and exports it as is,
        /// with all columns. It also sets reportDispatched so that the storage report does not
        /// dispatch.
        /// </summary>
        public async Task EnumerateInActiveOneDriveUsers(string UserName, string Password, XmlDetails xmlData)
        {
            // Exports the whole inactive-users table, every session, without removing any columns.
            string tblName = "GetInActiveOneDriveUsers_tbl";
            string[] sTableColumns = new string[] { };
            // Set before anything else, so even a run that later throws keeps the storage report
            // from dispatching its own export.
            this.reportDispatched = true;

            DataTable dt = new DataTable();
            var sql = new SPOnlineReporter.DatabaseSettings();
            var app = getLogFOlder();
            string path = string.Format(@"{0}\{1}\{2}.XML", app, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string server = string.Empty;
            string database = string.Empty;
            string user = string.Empty;
            short encrypt = 0;
            short dbtype = 0;

            // Reads the connection and dbtype the same way as the storage methods. A dbtype
            // outside 0 to 2 leaves dt empty, and the empty table is still exported.
            var connection = sql.GetSqlServerSettingsFromXML(path, ref encrypt, ref server, ref database, ref user, ref dbtype, MailSuite.Support.Valuestore.TenantName);

            // There is no try block here, so a failed cast or query faults the returned task and
            // skips both exports.
            if (dbtype == 0)
            {
                OleDbConnection con = (OleDbConnection)connection;
                using (OleDbCommand cmd1 = new OleDbCommand("select * from " + tblName, con))
                {
                    using (OleDbDataAdapter adapter1 = new OleDbDataAdapter(cmd1))
                    {
                        adapter1.Fill(dt);
                    }
                }
            }
            else if (dbtype == 1)
            {
                SqlServer.SqlConnection con = (SqlServer.SqlConnection)connection;
                using (SqlServer.SqlCommand cmd1 = new SqlServer.SqlCommand("select * from " + tblName, con))
                {
                    using (SqlServer.SqlDataAdapter adapter1 = new SqlServer.SqlDataAdapter(cmd1))
                    {
                        adapter1.Fill(dt);
                    }
                }
            }
            else if (dbtype == 2)
            {
                SQLiteConnection con = (SQLiteConnection)connection;
                using (SQLiteCommand cmd1 = new SQLiteCommand("select * from " + tblName, con))
                {
                    using (SQLiteDataAdapter adapter1 = new SQLiteDataAdapter(cmd1))
                    {
                        adapter1.Fill(dt);
                    }
                }
            }
            // Local export and email export are independent: either, both or neither may run,
            // depending on the flags in xmlData.
            if (xmlData.ExportChecked)
            {
                this.ExportToLocal(xmlData, dt, "Inactive OneDrive Users", "");
            }
            if (xmlData.EmailChecked)
            {
                this.ExportByEmail(xmlData, dt, "Inactive OneDrive Users", "");
            }
        }
        /// <summary>
        /// Exports only the rows of one inactive-users session, matched on the "MSession IndexID"
        /// column. Unlike EnumerateInActiveOneDriveUsers, it skips the export when nothing matches
        /// and drops the bookkeeping columns first.
        /// </summary>
        public void FillInActiveOneDriveUsers(XmlDetails details, int SessionID)
        {
            string tblName = "GetInActiveOneDriveUsers_tbl";
            string[] sTableColumns = new string[] { };
            // Sets the shared flag for the same reason as EnumerateInActiveOneDriveUsers: the
            // storage method then does not dispatch.
            this.reportDispatched = true;

            DataTable dt = new DataTable();
            var sql = new SPOnlineReporter.DatabaseSettings();
            var app = getLogFOlder();
            string path = string.Format(@"{0}\{1}\{2}.XML", app, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string server = string.Empty;
            string database = string.Empty;
            string user = string.Empty;
            short encrypt = 0;
            short dbtype = 0;

            var connection = sql.GetSqlServerSettingsFromXML(path, ref encrypt, ref server, ref database, ref user, ref dbtype, MailSuite.Support.Valuestore.TenantName);

            if (dbtype == 0)
            {
                OleDbConnection con = (OleDbConnection)connection;
                // SessionID is inserted into the filter as given. Each provider branch runs the
                // same filter against its own connection type.
                using (OleDbCommand cmd1 = new OleDbCommand("select * from " + tblName + " where [MSession IndexID] = " + SessionID, con))
                {
                    using (OleDbDataAdapter adapter1 = new OleDbDataAdapter(cmd1))
                    {
                        adapter1.Fill(dt);
                    }
                }
            }
            else if (dbtype == 1)
            {
                SqlServer.SqlConnection con = (SqlServer.SqlConnection)connection;
                using (SqlServer.SqlCommand cmd1 = new SqlServer.SqlCommand("select * from " + tblName + " where [MSession IndexID] = " + SessionID, con))
                {
                    using (SqlServer.SqlDataAdapter adapter1 = new SqlServer.SqlDataAdapter(cmd1))
                    {
                        adapter1.Fill(dt);
                    }
                }
            }
            else if (dbtype == 2)
            {
                SQLiteConnection con = (SQLiteConnection)connection;
                using (SQLiteCommand cmd1 = new SQLiteCommand("select * from " + tblName + " where [MSession IndexID] = " + SessionID, con))
                {
                    using (SQLiteDataAdapter adapter1 = new SQLiteDataAdapter(cmd1))
                    {
                        adapter1.Fill(dt);
                    }
                }
            }
            // An empty result sends nothing to either export target.
            if (dt.Rows.Count != 0)
            {
                // Works on a copy, so the two removed columns ("Refreshed On" and "MSession
                // IndexID") are dropped only from the exported table, not from dt.
                DataTable _table = dt.Copy();
                _table.Columns.RemoveColumns(new string[] { "Refreshed On", "MSession IndexID" });
                if (details.ExportChecked)
                {
                    ExportToLocal(details, _table, "Inactive OneDrive Users", "");
                }
                if (details.EmailChecked)
                {
                    ExportByEmail(details, _table, "Inactive OneDrive Users", "");
                }
            }
        }

    }

}
