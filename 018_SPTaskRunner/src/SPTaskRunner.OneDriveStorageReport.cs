/*
 * Builds a per-user OneDrive storage report and saves it as a numbered run in the configured
 * report database. The configuration call returns a connection and a source code. The code casts
 * that connection to OLE DB for source 0, SqlClient for 1 and SQLite for 2. The report table is
 * created when missing, and the last report id is read to derive this run's number. Users are then
 * paged in from a JSON web endpoint. Each licensed user found in Valuestore.RecipientCollection
 * has a SharePoint profile URL resolved. The site's usage is read, with site-admin rights granted
 * for the read and revoked afterwards. One row per user is collected, and the rows are inserted
 * and redisplayed only when at least one exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;
using System.Web;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Data.SQLite;
using weblogin = SPOnlineReporter.GetRedirectedUrl;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using Exception = System.Exception;
using System.Threading.Tasks;
using System.Security.Principal;
using Newtonsoft.Json;
using System.Security;
using System.Globalization;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using System.Linq.Expressions;
using App.Strings;

namespace SPTaskRunner
{
    public partial class SPTaskRunner : System.Windows.Forms.Form
    {
        /// <summary>
        /// Collects storage figures for every eligible user and writes them to the report table
        /// under a new run number. Almost every failure is logged through ErrorLog rather than
        /// thrown, so a partial run can still save the rows gathered so far. The password and user
        /// name are passed on to Common.GetClientContext for each SharePoint context opened.
        /// </summary>
        async Task fill_spo_onedrive(string Password, string UserName)
        {
            string destinationURL = "";
            object lastReportId = "";

            // Clears the form's externalUsers table before the new report run starts.
            externalUsers.Rows.Clear();
            string spoReport_TableName = StringTable.LoadStringNu();

            int tableCount = -1;

            SPOnlineReporter.DatabaseSettings sqldbsetting = new SPOnlineReporter.DatabaseSettings();

            string logFolder = Common.getLogFOlder();
            string loginfo = string.Format(StringTable.LoadString003(), logFolder, StringTable.LoadString004(), StringTable.LoadString005());
            short scheduleid = 0; string usernameschedule = string.Empty, passwordschedule = string.Empty, isactiveschedule = string.Empty; short databaseSource = 0;
            // The out parameters are filled from the XML settings for the current tenant. The
            // method below uses only databaseSource, which decides how the returned object is
            // cast: OleDbConnection for 0, SqlConnection for 1 and SQLiteConnection for 2.
            Object sqlconnection = sqldbsetting.GetSqlServerSettingsFromXML(loginfo, out scheduleid, out usernameschedule, out passwordschedule, out isactiveschedule, out databaseSource, Valuestore.TenantName);



            // One timestamp is taken per run, so every row written in this call carries the same
            // report time.
            DateTime reportTime = DateTime.Now;

            var rept = Common.ConvertValueToDbtype(reportTime.ToString(StringTable.LoadString021(), System.Globalization.CultureInfo.InvariantCulture), StringTable.LoadString022(), databaseSource);

            try
            {
                // Only the SqlClient (1) and SQLite (2) paths can create the table. The OLE DB (0)
                // path has no create step, so its table has to exist for the id query below to
                // succeed.
                if (databaseSource == 1)
                {
                    var tSqlConnection = (SqlConnection)sqlconnection;
                    OleDbConnection tOleDbConnection = new OleDbConnection();
                    SQLiteConnection tSQLiteConnection = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(spoReport_TableName, tSqlConnection, tOleDbConnection, tSQLiteConnection, 1))
                    {
                        // The table name is formatted into a source-specific create statement.
                        // SqlClient and SQLite each use their own StringTable entry, since their
                        // SQL dialects differ.
                        using (SqlCommand createcommand = new SqlCommand(string.Format(StringTable.LoadStringXi(), spoReport_TableName), tSqlConnection))
                        {

                            createcommand.ExecuteNonQuery();
                        }

                    }
                }
                else if (databaseSource == 2)
                {
                    var tSqlConnection = new SqlConnection();
                    OleDbConnection tOleDbConnection = new OleDbConnection();
                    var tSQLiteConnection = (SQLiteConnection)sqlconnection;
                    if (!DoesTableExistInDatabase(spoReport_TableName, tSqlConnection, tOleDbConnection, tSQLiteConnection, 2))
                    {
                        using (SQLiteCommand createcommand = new SQLiteCommand(string.Format(StringTable.LoadStringOmicron(), spoReport_TableName), tSQLiteConnection))
                        {

                            createcommand.ExecuteNonQuery();
                        }

                    }
                }

                // Each branch runs the same query text with the table name appended. Only the
                // command and connection types change, so lastReportId gets the same scalar result
                // whichever backend is configured.
                if (databaseSource == 0)
                {
                    var tOleDbConnection = (OleDbConnection)sqlconnection;
                    var tSqlConnection = new SqlConnection();
                    using (OleDbCommand getlastreport = new OleDbCommand(StringTable.LoadString025() + spoReport_TableName, tOleDbConnection))
                    {
                        lastReportId = getlastreport.ExecuteScalar();
                    }
                }
                else if (databaseSource == 1)
                {
                    var tSqlConnection = (SqlConnection)sqlconnection;
                    OleDbConnection tOleDbConnection = new OleDbConnection();
                    using (SqlCommand getlastreport = new SqlCommand(StringTable.LoadString025() + spoReport_TableName, tSqlConnection))
                    {
                        lastReportId = getlastreport.ExecuteScalar();
                    }
                }
                else if (databaseSource == 2)
                {
                    var tSQLiteConnection = (SQLiteConnection)sqlconnection;
                    OleDbConnection tOleDbConnection = new OleDbConnection();
                    using (SQLiteCommand getlastreport = new SQLiteCommand(StringTable.LoadString025() + spoReport_TableName, tSQLiteConnection))
                    {
                        lastReportId = getlastreport.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in table creation or the id query lands here. lastReportId then
                // keeps its initial empty string, so the run number falls back to 1.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringPi(), ex.Message);
            }
            // Derives the run number from the last stored id. A scalar of 7 gives tableCount 8. An
            // empty string or a DBNull result, whose ToString is empty, gives 1.
            if (!string.IsNullOrEmpty(lastReportId.ToString()))
            {
                tableCount = int.Parse(lastReportId.ToString());
                tableCount += 1;
            }
            else
                tableCount = 1;

            try
            {
                DataTable datatable = new DataTable();


                // Column order and types match the row filled later: three text columns, three
                // float figures, the int run number and the DateTime report time.
                datatable.Columns.Add(StringTable.LoadString027());
                datatable.Columns.Add(StringTable.LoadString028());
                datatable.Columns.Add(StringTable.LoadStringRho());

                datatable.Columns.Add(StringTable.LoadStringFinalSigma(), typeof(float));
                datatable.Columns.Add(StringTable.LoadStringSigma(), typeof(float));
                datatable.Columns.Add(StringTable.LoadStringTau(), typeof(float));
                datatable.Columns.Add(StringTable.LoadStringUpperAlpha(), typeof(int));
                datatable.Columns.Add(StringTable.LoadStringUpperBeta(), typeof(DateTime));

                RootObject roobj = new RootObject();

                List<PropertyBag> PropertyBaglist = new List<PropertyBag>();

                SecureString ss = new SecureString();
                foreach (char c in Password)
                    ss.AppendChar(c);

                var authenticationResult = Common.GetAuthResult();


                HttpClient httpClient = new HttpClient();
                // Add and Authorization header with your access token
                httpClient.DefaultRequestHeaders.Add(StringTable.LoadStringUpperGamma(), StringTable.LoadStringUpperDelta() + authenticationResult);
                // The first request uses this fixed URL. Later iterations replace it with the
                // nextPage link taken from the previous page.
                String reqUrl = StringTable.LoadStringUpperEpsilon();



                // Runs at least once. roobj starts empty, so its nextPage is empty on the first
                // pass and the initial URL is used. The loop stops when a page comes back without
                // a nextPage link.
                do
                {
                    if (!String.IsNullOrEmpty(roobj.nextPage))
                        reqUrl = roobj.nextPage;
                    // Make a HTTP GET request
                    HttpResponseMessage response = httpClient.GetAsync(reqUrl, HttpCompletionOption.ResponseContentRead).Result;
                    // The body is HTML-decoded before JSON parsing, so entity-encoded characters
                    // reach the deserializer as literal characters.
                    string updatedContent = HttpUtility.HtmlDecode((response.Content.ReadAsStringAsync().Result));

                    try
                    {
                        // A non-success status only logs the reason phrase and the body. The code
                        // still goes on to deserialize whatever content came back.
                        if (!response.IsSuccessStatusCode)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringUpsilon(), response.ReasonPhrase);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringUpsilon(), updatedContent);
                        }
                    }
                    catch (Exception)
                    {
                        
                    }

                    // A fixed substring from the string table is stripped from the body before it
                    // is mapped onto RootObject. Every entry in value is then appended to
                    // PropertyBaglist.
                    roobj = JsonConvert.DeserializeObject<RootObject>(updatedContent.Replace(StringTable.LoadStringUpperEta(), ""));

                    foreach (var mailbox in roobj.value)
                    {
                        try
                        {
                            PropertyBaglist.Add(mailbox);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringUpperTheta(), ex.Message);
                        }
                    }

                } while (!String.IsNullOrEmpty(roobj.nextPage));

                List<string> graphUserList = new List<string>();





                DataTable dt = new DataTable();

                destinationURL = taskDetails.DestinationUrl;
                string tenantname = string.Empty;

                try
                {
                    // This context is opened on the task's destination URL and serves three
                    // purposes. It resolves users, it reads profiles through PeopleManager, and it
                    // is passed to TryAssignSiteAdmin for granting and revoking rights.
                    ClientContext clientcontext = await Common.GetClientContext(taskDetails.DestSpAuthenticationType, destinationURL, UserName, Password);

                    List<Object> MysiteList = new List<Object>();
                    if (PropertyBaglist != null)
                    {

                        foreach (var val in PropertyBaglist)
                        {
                            // Users not present as keys in Valuestore.RecipientCollection are
                            // skipped entirely, so only the selected recipients get rows.
                            if (!Valuestore.RecipientCollection.Keys.Contains(val.userPrincipalName))
                            {
                                continue;

                            }

                            try
                            {
                                // Once cancellation is requested, each remaining user is skipped.
                                // The loop still finishes, and rows already collected are still
                                // saved below.
                                if (backgroundWorker.CancellationPending)
                                {
                                    continue;
                                }
                                string Mailaddress = val.userPrincipalName;
                                double oneDrvieStorageUsed = 0.00;
                                String DisplayName = val.displayName;
                                // The licensed marker starts at the Iota string and is set to
                                // Kappa when assignedLicenses is null or empty. Only users whose
                                // lowered marker equals the Iota string are processed further.
                                string personalurl, GraphIsLicensed = StringTable.LoadStringUpperIota();
                                if (val.assignedLicenses != null && val.assignedLicenses.Count > 0)
                                {
                                    GraphIsLicensed = StringTable.LoadStringUpperIota();
                                }
                                else
                                {
                                    GraphIsLicensed = StringTable.LoadStringUpperKappa();
                                }

                                if (GraphIsLicensed.ToLower() == StringTable.LoadStringUpperIota())
                                {
                                    personalurl = string.Empty;

                                    try
                                    {
                                        // personalurl was just set to empty, so this branch runs
                                        // for every licensed user. EnsureUser resolves the
                                        // address, and its LoginName becomes the key for the
                                        // profile lookup.
                                        if (string.IsNullOrEmpty(personalurl))
                                        {
                                            User user25 = clientcontext.Web.EnsureUser(Mailaddress);
                                            clientcontext.Load(user25);
                                            Common.ExecuteQueryWithIncrementalRetry(clientcontext, 5, 500, StringTable.LoadStringPhi());
                                            personalurl = user25.LoginName;

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringChi(), ex.Message);
                                    }
                                    try
                                    {
                                        // Reached with an empty key only when EnsureUser failed.
                                        // In that case a key is formatted from the address
                                        // instead, and the substitution is logged.
                                        if (string.IsNullOrEmpty(personalurl))
                                        {
                                            personalurl = string.Format(StringTable.LoadStringUpperXi(), Mailaddress);
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringPsi(), personalurl);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringPsi(), ex.Message);
                                    }

                                    var userProfile = new PeopleManager(clientcontext).GetPropertiesFor(personalurl);


                                    // Only Email, DisplayName and PersonalUrl are requested, so
                                    // other profile properties are not loaded. A null PersonalUrl
                                    // makes the ToLower call below throw, and the per-user catch
                                    // logs that user.
                                    clientcontext.Load(userProfile, p => p.Email, p => p.DisplayName, p => p.PersonalUrl);
                                    Common.ExecuteQueryWithIncrementalRetry(clientcontext, 5, 500, StringTable.LoadStringOmega());

                                    string personalsiteurl = userProfile.PersonalUrl;
                                    string displayname = val.displayName;
                                    string refinedDisplay = userProfile.DisplayName.ToString();
                                    // Users whose personal URL contains the marker from the string
                                    // table get no row.
                                    if (personalsiteurl.ToLower().Contains(StringTable.LoadStringUpperRho()))
                                    {
                                        continue;
                                    }


                                    // A second context is opened on the user's own personal site
                                    // to check whether the running account is already a site admin
                                    // there. If opening or querying fails, isSiteAdmin stays
                                    // false.
                                    ClientContext tenantSpContext = null;
                                    bool isSiteAdmin = false;
                                    try
                                    {
                                        tenantSpContext = await Common.GetClientContext(taskDetails.DestSpAuthenticationType, personalsiteurl, UserName, Password);
                                        var user = tenantSpContext.Web.EnsureUser(UserName);
                                        tenantSpContext.Load(user);
                                        Common.ExecuteQueryWithIncrementalRetry(tenantSpContext, 5, 500, StringTable.LoadStringIotaDialytika());

                                        if (user.IsSiteAdmin)
                                        {

                                            isSiteAdmin = true;
                                        }
                                        else
                                        {
                                            isSiteAdmin = false;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringUpperSigma(), ex.Message);
                                    }

                                    // Admin rights are granted through the destination context
                                    // only when the running account lacked them. That admin status
                                    // also decides, in the finally block, whether the rights are
                                    // taken back.
                                    if (!isSiteAdmin)
                                    {
                                        TryAssignSiteAdmin(personalsiteurl, true, UserName, clientcontext);
                                    }


                                    try
                                    {
                                        // Only Site.Usage is loaded. The usage read is wrapped in
                                        // try/finally so the revoke step runs even when this query
                                        // throws.
                                        tenantSpContext.Load(tenantSpContext.Site, site => site.Usage);
                                        Common.ExecuteQueryWithIncrementalRetry(tenantSpContext, 5, 500, StringTable.LoadStringIotaDialytika());
                                    }
                                    finally
                                    {
                                        // Rights granted above are revoked once the usage read ends,
                                        // even if it throws. The revoke is skipped when the user
                                        // already had them, or when the account's own name appears
                                        // in the profile key.
                                        if (!personalurl.ToLower().Contains(UserName.ToLower()) && !isSiteAdmin)
                                            TryAssignSiteAdmin(personalsiteurl, false, UserName, clientcontext);
                                    }
                                    var siteUsage = tenantSpContext.Site.Usage;
                                    // Storage is divided by 1,000,000 to get usedquoataGB.
                                    // StoragePercentageUsed is scaled by 100 for the percentage
                                    // column. For example, Storage 5,000,000,000 and
                                    // StoragePercentageUsed 0.005 give 5000 and 0.5.
                                    double usedquoataGB = double.Parse(siteUsage.Storage.ToString()) / (1000 * 1000);
                                    var quota = usedquoataGB / siteUsage.StoragePercentageUsed;
                                    var permissionpercentage = siteUsage.StoragePercentageUsed * 100;
                                    // Quota is derived from usage and percentage. Continuing the
                                    // example, 5000*100/0.5 = 1,000,000, rounded to 4 places,
                                    // divided by 1024 and rounded to 2 places, gives 976.56. A
                                    // StoragePercentageUsed of 0 makes these double divisions
                                    // produce infinity or NaN rather than throw.
                                    var myquota = Math.Round(Math.Round((usedquoataGB * 100) / permissionpercentage, 4) / 1024.0, 2);

                                    var dr = datatable.NewRow();


                                    dr[StringTable.LoadString027()] = val.displayName;
                                    dr[StringTable.LoadString028()] = val.userPrincipalName;
                                    dr[StringTable.LoadStringRho()] = personalsiteurl;
                                    dr[StringTable.LoadStringFinalSigma()] = myquota;
                                    dr[StringTable.LoadStringSigma()] = Math.Round(usedquoataGB, 2);
                                    dr[StringTable.LoadStringTau()] = Math.Round(permissionpercentage, 4);
                                    // Every row in this run carries the same run number and
                                    // timestamp. That lets FillOneDriveStorage show just this run
                                    // afterwards.
                                    dr[StringTable.LoadStringUpperAlpha()] = tableCount;
                                    dr[StringTable.LoadStringUpperBeta()] = reportTime;

                                    datatable.Rows.Add(dr);
                                    tenantSpContext = null;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure for one user is logged and the loop moves on to the
                                // next user. Rows already added stay in the table.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringOmicronTonos(), ex.Message);
                            }
                        }

                        // Nothing is written or refreshed when no user produced a row. Otherwise
                        // all rows are inserted through the same connection object, and the
                        // display is reloaded for this run number.
                        if (datatable.Rows.Count > 0)
                        {
                            InsertRowsIntoTable(sqlconnection, datatable, spoReport_TableName);
                            FillOneDriveStorage(tableCount);
                        }
                    }

                    clientcontext = null;
                }
                catch (Exception ex)
                {
                    // Catches failures in opening the destination context, along with any others
                    // thrown after paging. Rows not yet inserted by that point are lost for this
                    // run.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringUpsilonTonos(), ex.Message);
                }
            }
            catch (System.Exception ex)
            {
                // The outer catch covers the paging phase, including failed requests and JSON
                // parsing. A failure there ends the run before any SharePoint work or database
                // insert.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadStringOmegaTonos(), ex.Message);
            }
        }

    }

}
