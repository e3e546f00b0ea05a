/*
 * Builds two reports from Microsoft Graph data: users holding admin roles, and groups with at
 * least one owner who holds no privileged role assignment. Each Fill method reads the connection
 * and its kind from an XML settings file (0 OleDb, 1 SqlClient, 2 SQLite, going by the casts),
 * works out the next session index as one above the stored maximum, and creates the report table
 * if it is missing. It then runs the matching enumeration, which queries Graph and stores rows
 * tagged with its own session index. Finally it reads that session's rows back into the shared
 * reportTable field and hands them to DispatchExports.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Net.Http;
using Microsoft.Graph;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Linq;
using MailSuite.Support.GraphProperties;
using Newtonsoft.Json;
using System.Web;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        /// <summary>
        /// Loads the latest session of admin role holders for the report. It works out the next
        /// session number, makes sure the table exists, runs EnumerateAdminRole, then fills
        /// reportTable with the rows of that session and hands it to DispatchExports. Any failure
        /// is logged and nothing is exported.
        /// </summary>
        public void FillAdminRole(ExchgTaskRunner.XmlDetails details, int SessionID)
        {
            try
            {
                // The same table name is used for the session lookup, the create statement and the
                // read-back, so all three change together if it is renamed.
                string tableName = "GetAdminRole_tbl_1";
                // reportTable is a field shared by the Fill methods, so rows left from an earlier
                // report are removed first; Rows.Clear removes rows and keeps the columns.
                reportTable.Rows.Clear();
                SPOnlineReporter.DatabaseSettings dbset = new SPOnlineReporter.DatabaseSettings();
                string sLogPath = Common.getLogFOlder();
                // The settings path is the log folder, a fixed settings folder beneath it, and
                // ServerSettings.XML; both Fill methods and EnumerateNonAdminUser build the same
                // path.
                string strSettingsPath = string.Format("{0}\\{1}\\{2}.XML", sLogPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string sServer = string.Empty;
                string sDBName = string.Empty;
                string sPassword = string.Empty;
                short sAuthentication = 0;
                short iSQLDB = 0;
                // The connection comes back as object, and iSQLDB is set through its ref argument;
                // every branch below casts sqlCon by that value, so if the two disagree the cast
                // throws InvalidCastException.
                object sqlCon = dbset.GetSqlServerSettingsFromXML(strSettingsPath, ref sAuthentication, ref sServer, ref sDBName, ref sPassword, ref iSQLDB, Valuestore.TenantName);
                object SessNumber = "";

                //get session number
                try
                {
                    // With iSQLDB 0, only this session lookup has an OleDb branch; the create and
                    // read-back blocks below handle 1 and 2 only, so reportTable reaches
                    // DispatchExports with no rows.
                    if (iSQLDB == 0)
                    {
                        OleDbConnection olecloudcon = (OleDbConnection)sqlCon;
                        System.Data.SqlClient.SqlConnection sqlcloudcon = new System.Data.SqlClient.SqlConnection();
                        // On an empty table, MAX returns NULL, which ExecuteScalar returns as
                        // DBNull; its ToString is empty, so the session becomes 1. A stored
                        // maximum of 4 gives session 5.
                        using (OleDbCommand olecmd = new OleDbCommand("select MAX([Session Index]) from " + tableName, olecloudcon))
                        {
                            SessNumber = olecmd.ExecuteScalar();
                        }
                    }
                    else if (iSQLDB == 1)
                    {
                        System.Data.SqlClient.SqlConnection sqlcloudcon = (System.Data.SqlClient.SqlConnection)sqlCon;
                        OleDbConnection olecloudcon = new OleDbConnection();
                        using (System.Data.SqlClient.SqlCommand olecmd = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + tableName, sqlcloudcon))
                        {
                            SessNumber = olecmd.ExecuteScalar();
                        }
                    }
                    else if (iSQLDB == 2)
                    {
                        System.Data.SQLite.SQLiteConnection sqlcloudcon = (System.Data.SQLite.SQLiteConnection)sqlCon;
                        OleDbConnection olecloudcon = new OleDbConnection();
                        using (System.Data.SQLite.SQLiteCommand olecmd = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + tableName, sqlcloudcon))
                        {
                            SessNumber = olecmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed lookup is only logged, so the session starts at 1.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillAdminRole", ex.Message);
                }
                // The session that EnumerateAdminRole below adds: one past the highest stored one,
                // or 1.
                SessionID = string.IsNullOrEmpty(SessNumber.ToString()) ? 1 : int.Parse(SessNumber.ToString()) + 1;

                // create table for current report
                if (iSQLDB == 1)
                {
                    System.Data.SqlClient.SqlConnection sqlcloudcon = (System.Data.SqlClient.SqlConnection)sqlCon;
                    OleDbConnection olecloudcon = new OleDbConnection();
                    System.Data.SQLite.SQLiteConnection sqlitecon = new System.Data.SQLite.SQLiteConnection();
                    // Only the SqlClient connection comes from the settings here; the OleDb and
                    // SQLite objects are newly constructed and unconnected, and the last argument
                    // gives the kind, as iSQLDB does.
                    var exist = DoesTableExistInDatabase(tableName, sqlcloudcon, olecloudcon, sqlitecon, 1);
                    if (!exist)
                    {
                        // The columns cover what the read-back selects (User Name, Mail Address,
                        // Role Name), plus Session Index and Current Date; every column allows
                        // NULL.
                        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("CREATE TABLE " + tableName + " ([User Name] [nvarchar](max) NULL, [Role Name][nvarchar](max) NULL, [Mail Address][nvarchar](max) NULL, [Session Index] [int] NULL, [Current Date] [datetime] NULL)", sqlcloudcon))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (iSQLDB == 2)
                {
                    System.Data.SqlClient.SqlConnection sqlcloudcon = new System.Data.SqlClient.SqlConnection();
                    OleDbConnection olecloudcon = new OleDbConnection();
                    System.Data.SQLite.SQLiteConnection sqlitecon = (System.Data.SQLite.SQLiteConnection)sqlCon;
                    var exist = DoesTableExistInDatabase(tableName, sqlcloudcon, olecloudcon, sqlitecon, iSQLDB);
                    if (!exist)
                    {
                        // Same five columns as the SQL Server table, with nvarchar written without
                        // a length.
                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("CREATE TABLE " + tableName + " ([User Name] [nvarchar] NULL, [Role Name][nvarchar] NULL, [Mail Address][nvarchar] NULL, [Session Index] [int] NULL, [Current Date] [datetime] NULL)", sqlitecon))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // The rows read back next are those stored under SessionID, so only what was
                // stored with this run's index appears in the report, not rows from earlier
                // sessions.
                EnumerateAdminRole(Valuestore.UserName, Valuestore.Password, details);

                if (iSQLDB == 1)
                {
                    System.Data.SqlClient.SqlConnection sqlcloudcon = (System.Data.SqlClient.SqlConnection)sqlCon;
                    // SessionID is an int, so appending it to the query text produces a plain
                    // number literal.
                    using (System.Data.SqlClient.SqlCommand oleAdministratorCommand = new System.Data.SqlClient.SqlCommand("select [User Name], [Mail Address], [Role Name] from " + tableName + " where [Session Index] = " + SessionID + "", sqlcloudcon))
                    {
                        using (var adapter = new System.Data.SqlClient.SqlDataAdapter(oleAdministratorCommand))
                        {
                            // Fill appends the matching rows to reportTable and adds any result
                            // columns it does not have yet.
                            adapter.Fill(reportTable);
                        }
                    }
                }
                else if (iSQLDB == 2)
                {
                    System.Data.SQLite.SQLiteConnection sqlitecloudcon = (System.Data.SQLite.SQLiteConnection)sqlCon;
                    using (System.Data.SQLite.SQLiteCommand oleAdministratorCommand = new System.Data.SQLite.SQLiteCommand("select [User Name], [Mail Address], [Role Name] from " + tableName + " where [Session Index] = " + SessionID + "", sqlitecloudcon))
                    {
                        using (var adapter = new System.Data.SQLite.SQLiteDataAdapter(oleAdministratorCommand))
                        {
                            adapter.Fill(reportTable);
                        }
                    }
                }
                // This is the last step in the try block, so an exception anywhere above skips the
                // export.
                DispatchExports(details, "List of Users with admin roles", reportTable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillAdminRole - End", ex.Message);
            }
        }
        /// <summary>
        /// Finds groups with at least one owner who holds no privileged role assignment, and stores
        /// them under a new session index in the same table that FillNonAdminUser creates and
        /// reads. It first pages through /beta/privilegedRoles and then each role's assignments,
        /// resolving every assigned userId to a user principal name. It then lists all groups
        /// through the Graph SDK, fetches each group's owners, and keeps a group when any owner is
        /// missing from that list. Failures are logged at several nesting levels, so one bad item
        /// usually skips only itself.
        /// </summary>
        public void EnumerateNonAdminUser(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {
            int sessionIndex;
            object OBJOUT = "";
            // This must match the table name in FillNonAdminUser, which reads these rows back by
            // session index.
            string tablename = "GrpMgdByNonAdminUser_tbl_1";
            SPOnlineReporter.DatabaseSettings dbset = new SPOnlineReporter.DatabaseSettings();
            string sLogPath = Common.getLogFOlder();
            string strSettingsPath = string.Format("{0}\\{1}\\{2}.XML", sLogPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string sServer = string.Empty;
            string sDBName = string.Empty;
            string sPassword = string.Empty;
            short sAuthentication = 0;
            short iSQLDB = 0;
            object sqlCon = dbset.GetSqlServerSettingsFromXML(strSettingsPath, ref sAuthentication, ref sServer, ref sDBName, ref sPassword, ref iSQLDB, Valuestore.TenantName);
            // The date is taken once, so every row stored in this run carries the same Current
            // Date.
            DateTime currentdate = DateTime.Now;
            string sDate = Common.ConvertValueToDbtype(currentdate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", iSQLDB);
            try
            {
                // There is no OleDb branch here, so with iSQLDB 0 OBJOUT stays an empty string and
                // the session index becomes 1.
                if (iSQLDB == 1)
                {
                    System.Data.SqlClient.SqlConnection sqlcloudcon = (System.Data.SqlClient.SqlConnection)sqlCon;
                    OleDbConnection olecloudcon = new OleDbConnection();
                    using (System.Data.SqlClient.SqlCommand olecmd = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + tablename, sqlcloudcon))
                    {
                        OBJOUT = olecmd.ExecuteScalar();
                    }
                }
                else if (iSQLDB == 2)
                {
                    System.Data.SQLite.SQLiteConnection sqlitecloudcon = (System.Data.SQLite.SQLiteConnection)sqlCon;
                    OleDbConnection olecloudcon = new OleDbConnection();
                    using (System.Data.SQLite.SQLiteCommand olecmd = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + tablename, sqlitecloudcon))
                    {
                        OBJOUT = olecmd.ExecuteScalar();
                    }
                }
            }
            catch
            {
            }
            // A swallowed lookup failure leaves OBJOUT as an empty string, and a DBNull from an
            // empty table also prints as empty, so both give 1. int.Parse sits outside every try
            // here, so a non-numeric value throws to the caller.
            if (!string.IsNullOrEmpty(OBJOUT.ToString()))
            {
                sessionIndex = int.Parse(OBJOUT.ToString());
                sessionIndex++;
            }
            else
            {
                sessionIndex = 1;
            }

            try
            {
                List<RolePropertyBag> Rolespropertycollection = new List<RolePropertyBag>();
                RoleRootObject rootObj = new RoleRootObject();
                RoleMemberRootObject rootObj1 = new RoleMemberRootObject();
                PropertyBag pp = new PropertyBag();
                // Holds the principal names of every user with any privileged role assignment, one
                // entry per name; a group owner not in this list makes the group reportable.
                List<string> users = new List<string>();
                try
                {
                    // The bearer token is used for the raw HTTP calls to the role, assignment,
                    // user and owner endpoints; the group listing below uses a separate Graph SDK
                    // client.
                    string accesstoken = Common.GetAuthResult();

                    HttpClient http = new HttpClient();
                    http.DefaultRequestHeaders.Add("Authorization", "Bearer " + accesstoken);

                    string baseurl = Valuestore.AzureResourceUrl + "/beta/privilegedRoles";

                    do
                    {
                        // rootObj starts with no nextPage, so the first request uses the base URL;
                        // each later request uses the nextPage value from the previous page, until
                        // a page returns none.
                        if (!string.IsNullOrEmpty(rootObj.nextPage))
                        {
                            baseurl = rootObj.nextPage;
                        }

                        // .Result blocks until the whole body has been read, so pages are fetched
                        // one after another.
                        HttpResponseMessage response = http.GetAsync(baseurl, HttpCompletionOption.ResponseContentRead).Result;
                        var json = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                        try
                        {
                            // A failed status is only logged, and the body is still deserialized.
                            // If it has no value list, the foreach throws, the catch at the end of
                            // this block takes over, and no groups are checked.
                            if (!response.IsSuccessStatusCode)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemeratenonadminuser", response.ReasonPhrase);
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratenonadminuser", json);
                            }
                        }
                        catch
                        {
                        }

                        //To Convert JSON text contents to class
                        rootObj = JsonConvert.DeserializeObject<RoleRootObject>(json);
                        // HTML entities are decoded before deserializing, so entity-encoded
                        // characters in the payload are turned back into plain ones.
                        foreach (RolePropertyBag singlemail in rootObj.value)
                        {
                            try
                            {
                                Rolespropertycollection.Add(singlemail);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerateadminrole", ex.Message);
                            }
                        }
                    } while (!string.IsNullOrEmpty(rootObj.nextPage));

                    // With no roles, users stays empty, so every group that has at least one owner
                    // is treated as managed by a non-admin user.
                    if (Rolespropertycollection.Count > 0)
                    {
                        foreach (RolePropertyBag roles in Rolespropertycollection)
                        {
                            try
                            {
                                // The role id goes into the assignments URL; if one role fails,
                                // that failure is logged by the per-role catch and the loop moves
                                // on to the next role.
                                string baseurl1 = string.Format(Valuestore.AzureResourceUrl + "/beta/privilegedRoles/{0}/assignments", roles.id);
                                do
                                {
                                    // rootObj1 is shared by all roles; a role's loop ends only
                                    // when nextPage is empty, so after it completes, the next role
                                    // begins from its own assignments URL.
                                    if (!string.IsNullOrEmpty(rootObj1.nextPage))
                                    {
                                        baseurl1 = rootObj1.nextPage;
                                    }

                                    HttpResponseMessage response1 = http.GetAsync(baseurl1, HttpCompletionOption.ResponseContentRead).Result;
                                    var json1 = HttpUtility.HtmlDecode(response1.Content.ReadAsStringAsync().Result);

                                    try
                                    {
                                        if (!response1.IsSuccessStatusCode)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enemeratenonadminuser", response1.ReasonPhrase);
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratenonadminuser", json1);
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    //To Convert JSON text contents to class
                                    rootObj1 = JsonConvert.DeserializeObject<RoleMemberRootObject>(json1);
                                    // Each assignment costs one user lookup, because
                                    // /v1.0/users/{userId} is what turns the id into a principal
                                    // name. A user holding several roles is fetched once per
                                    // assignment but added to users only once.
                                    foreach (RoleMemberPropertyBag mem in rootObj1.value)
                                    {
                                        try
                                        {
                                            string baseurl2 = string.Format(Valuestore.AzureResourceUrl + "/v1.0/users/{0}", mem.userId);
                                            HttpResponseMessage response2 = http.GetAsync(baseurl2, HttpCompletionOption.ResponseContentRead).Result;
                                            var json2 = response2.Content.ReadAsStringAsync().Result;
                                            try
                                            {
                                                if (!response2.IsSuccessStatusCode)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratenonadminuser", response2.ReasonPhrase);
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratenonadminuser", json2);
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            //To Convert JSON text contents to class
                                            pp = JsonConvert.DeserializeObject<PropertyBag>(json2);
                                            // A failed user lookup can leave userPrincipalName
                                            // unset; the per-member catch covers a null pp, so one
                                            // bad assignment does not stop the rest.
                                            if (!users.Contains(pp.userPrincipalName))
                                            {
                                                users.Add(pp.userPrincipalName);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerateadminrole", ex.Message);
                                        }
                                    }
                                } while (!string.IsNullOrEmpty(rootObj1.nextPage));
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumerateadminrole", ex.Message);
                            }
                        }
                    }

                    // Created Date, Session Index and Current Date are typed columns, so they hold
                    // DateTime and int values rather than text when the table is passed to
                    // WriteToDatabase.
                    var dtgrp = new DataTable();
                    dtgrp.Columns.Add("Display Name");
                    dtgrp.Columns.Add("Mail Address");
                    dtgrp.Columns.Add("Group Type");
                    dtgrp.Columns.Add("Managed By");
                    dtgrp.Columns.Add("Created Date", typeof(DateTime));
                    dtgrp.Columns.Add("Session Index", typeof(int));
                    dtgrp.Columns.Add("Current Date", typeof(DateTime));

                    try
                    {
                        // Groups are listed with an application client built from the tenant and
                        // application ids, while owners are still fetched with the token-based
                        // HttpClient above.
                        GraphServiceClient graphClient = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
                        List<Microsoft.Graph.Group> grplst = new List<Microsoft.Graph.Group>();
                       List<string> mngrneeds = new List<string>();

                        // The first page comes back with this request; the loop below copies each
                        // page into grplst and follows NextPageRequest until it is null.
                        var grpdetails = graphClient.Groups.Request().GetAsync().Result;
                        var nextPageExists = false;
                        var mail = new RootObject();

                        do
                        {
                            nextPageExists = false;
                            foreach (Microsoft.Graph.Group grps in grpdetails.CurrentPage.ToList())
                            {
                                grplst.Add(grps);
                            }
                            if (grpdetails.NextPageRequest != null)
                            {
                                grpdetails = grpdetails.NextPageRequest.GetAsync().Result;
                                nextPageExists = true;
                            }
                        } while (nextPageExists);

                        if (grplst.Count > 0)
                        {
                            foreach (Microsoft.Graph.Group g in grplst)
                            {
                                try
                                {
                                    // mngrneeds is reused for every group, so it is cleared first;
                                    // otherwise the owners of earlier groups would be judged again
                                    // for this group.
                                    mngrneeds.Clear();
                                    var dr = dtgrp.NewRow();
                                    dr["Display Name"] = g.DisplayName;
                                    dr["Mail Address"] = g.Mail;
                                    // CreatedDateTime is nullable; on a group without it, .Value
                                    // throws, and the per-group catch skips that whole group.
                                    dr["Created Date"] = g.CreatedDateTime.Value.UtcDateTime.ToLocalTime();

                                    var type = string.Empty;
                                    // A group whose GroupTypes contains Unified is an Office 365
                                    // Group. Otherwise, SecurityEnabled true makes it a Security
                                    // Group, and false or null a Distribution List; for example,
                                    // an empty GroupTypes with SecurityEnabled true gives Security
                                    // Group. A null GroupTypes throws at ToList, and the group is
                                    // skipped.
                                    if (g.GroupTypes.ToList().Count > 0 && g.GroupTypes.Contains("Unified"))
                                    {
                                        type = "Office 365 Group";
                                    }
                                    else
                                    {
                                        if (g.SecurityEnabled == true)
                                        {
                                            type = "Security Group";
                                        }
                                        else
                                        {
                                            type = "Distribution List";
                                        }
                                    }
                                    dr["Group Type"] = type;

                                    // Owners are fetched only for groups that have an id; a group
                                    // without one keeps mngrneeds empty and is never stored.
                                    if (g.Id != null)
                                    {
                                        string baseurl2 = string.Format(Valuestore.AzureResourceUrl + "/v1.0/groups/{0}/owners", g.Id);
                                        do
                                        {
                                            // rootObj still holds the last role-list page, and its
                                            // nextPage is empty once that loop has finished, so
                                            // this test and the while test are false: each group's
                                            // owners come from a single request to baseurl2.
                                            if (!string.IsNullOrEmpty(rootObj.nextPage))
                                            {
                                                baseurl = rootObj.nextPage;
                                            }

                                            // Unlike the role and assignment responses, the owners
                                            // body is not HTML-decoded before it is deserialized.
                                            HttpResponseMessage response = http.GetAsync(baseurl2, HttpCompletionOption.ResponseContentRead).Result;
                                            var json = response.Content.ReadAsStringAsync().Result;
                                            try
                                            {
                                                if (!response.IsSuccessStatusCode)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratenonadminuser", response.ReasonPhrase);
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratenonadminuser", json);
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            //To Convert JSON text contents to class
                                            mail = JsonConvert.DeserializeObject<RootObject>(json);
                                            // A failed owners response is still deserialized; a
                                            // body without a value list makes this foreach throw,
                                            // and the per-group catch skips the group.
                                            foreach (PropertyBag singlemail in mail.value)
                                            {
                                                try
                                                {
                                                    mngrneeds.Add(singlemail.userPrincipalName);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumeratetopdistributiongroup", ex.Message);
                                                }
                                            }
                                        } while (!string.IsNullOrEmpty(rootObj.nextPage));
                                    }

                                    dr["Session Index"] = sessionIndex;
                                    dr["Current Date"] = currentdate;

                                    var managedby = string.Empty;
                                    bool isNon = false;
                                    // Managed By lists every owner joined by commas; owners a@x
                                    // and b@x give "a@x,b@x".
                                    if (mngrneeds.Count > 0)
                                    {
                                        managedby = string.Join(",", mngrneeds);
                                    }
                                    // One owner missing from users is enough. If users holds only
                                    // a@x and the owners are a@x and b@x, then b@x sets isNon and
                                    // the group is kept. A group with no owners keeps isNon false
                                    // and is dropped.
                                    foreach (var m in mngrneeds)
                                    {
                                        if (!users.Contains(m))
                                        {
                                            isNon = true;
                                        }
                                    }

                                    dr["Managed By"] = managedby;
                                    dr["Session Index"] = sessionIndex;
                                    dr["Current Date"] = currentdate;

                                    if (isNon)
                                    {
                                        dtgrp.Rows.Add(dr);
                                        // AcceptChanges sets the rows of dtgrp to the Unchanged
                                        // state after each add.
                                        dtgrp.AcceptChanges();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumeratetopdistributiongroup", ex.Message);
                                }
                            }
                        }
                        // Nothing is written when no group qualifies, so that session leaves no
                        // rows, and the read-back in FillNonAdminUser finds none.
                        if (dtgrp.Rows.Count > 0)
                        {
                            WriteToDatabase(sqlCon, dtgrp, tablename);
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "Enumeratetopdistributiongroup", ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    // This catch is reached when the token request, the role-list paging or the
                    // DataTable setup throws; the group scan is then skipped and nothing is stored
                    // for the session.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateAdminrole - PsCredentials ", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateNonAdminUser - PsCredentials ", ex.Message);
            }
        }
        /// <summary>
        /// Builds the report of groups managed by non-admin users: it reads the next session index
        /// from GrpMgdByNonAdminUser_tbl_1, creates the table if it is missing, runs
        /// EnumerateNonAdminUser, then loads that session's rows into reportTable and exports them.
        /// Unlike FillAdminRole, it does not fall back to 1 when no index can be read.
        /// </summary>
        public void FillNonAdminUser(ExchgTaskRunner.XmlDetails details, int SessionID)
        {
            try
            {
                string tableName = "GrpMgdByNonAdminUser_tbl_1";
                reportTable.Rows.Clear();
                SPOnlineReporter.DatabaseSettings dbset = new SPOnlineReporter.DatabaseSettings();
                string sLogPath = Common.getLogFOlder();
                string strSettingsPath = string.Format("{0}\\{1}\\{2}.XML", sLogPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string sServer = string.Empty;
                string sDBName = string.Empty;
                string sPassword = string.Empty;
                short sAuthentication = 0;
                short iSQLDB = 0;
                object sqlCon = dbset.GetSqlServerSettingsFromXML(strSettingsPath, ref sAuthentication, ref sServer, ref sDBName, ref sPassword, ref iSQLDB, Valuestore.TenantName);
                object SessNumber = "";

                //get session number
                try
                {
                    // On a first run the table does not exist yet, so this query throws and
                    // SessionID keeps the caller's value. The enumeration, which runs after the
                    // table is created, sees an empty table and uses 1.
                    if (iSQLDB == 0)
                    {
                        OleDbConnection olecloudcon = (OleDbConnection)sqlCon;
                        System.Data.SqlClient.SqlConnection sqlcloudcon = new System.Data.SqlClient.SqlConnection();
                        using (OleDbCommand olecmd = new OleDbCommand("select MAX([Session Index]) from " + tableName, olecloudcon))
                        {
                            SessNumber = olecmd.ExecuteScalar();
                        }
                    }
                    else if (iSQLDB == 1)
                    {
                        System.Data.SqlClient.SqlConnection sqlcloudcon = (System.Data.SqlClient.SqlConnection)sqlCon;
                        OleDbConnection olecloudcon = new OleDbConnection();
                        using (System.Data.SqlClient.SqlCommand olecmd = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + tableName, sqlcloudcon))
                        {
                            SessNumber = olecmd.ExecuteScalar();
                        }
                    }
                    else if (iSQLDB == 2)
                    {
                        System.Data.SQLite.SQLiteConnection sqlcloudcon = (System.Data.SQLite.SQLiteConnection)sqlCon;
                        OleDbConnection olecloudcon = new OleDbConnection();
                        using (System.Data.SQLite.SQLiteCommand olecmd = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + tableName, sqlcloudcon))
                        {
                            SessNumber = olecmd.ExecuteScalar();
                        }
                    }
                    // An empty table leaves SessionID as passed in by the caller. Otherwise the
                    // enumeration below writes one above the stored maximum, so that is read back.
                    if (!string.IsNullOrEmpty(SessNumber.ToString()))
                    {
                        SessionID = int.Parse(SessNumber.ToString()) + 1;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart", ex.Message);
                }

                // create table for current report
                if (iSQLDB == 1)
                {
                    System.Data.SqlClient.SqlConnection sqlcloudcon = (System.Data.SqlClient.SqlConnection)sqlCon;
                    OleDbConnection olecloudcon = new OleDbConnection();
                    System.Data.SQLite.SQLiteConnection sqlitecon = new System.Data.SQLite.SQLiteConnection();
                    // Only the SqlClient connection comes from the settings; the other two
                    // connection objects are new and unconnected.
                    var exist = DoesTableExistInDatabase(tableName, sqlcloudcon, olecloudcon, sqlitecon, 1);
                    if (!exist)
                    {
                        // The created table has more columns than the enumeration's rows carry;
                        // Id, Deleted DateTime, Classification, Description, Mail Enabled,
                        // Security Enabled and Visibility are not among the columns of dtgrp.
                        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(string.Format("create table [{0}] ([Id] nvarchar(max), [Deleted DateTime] datetime, [Classification] nvarchar(max), [Managed By] nvarchar(max), [Created Date] datetime, [Description] nvarchar(max), [Display Name] nvarchar(max), [Group Type] nvarchar(max), [Mail Address] nvarchar(max), [Mail Enabled] nvarchar(max), [Security Enabled] nvarchar(max), [Visibility] nvarchar(max), [Session Index] int, [Current Date] datetime)", tableName), sqlcloudcon))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (iSQLDB == 2)
                {
                    System.Data.SqlClient.SqlConnection sqlcloudcon = new System.Data.SqlClient.SqlConnection();
                    OleDbConnection olecloudcon = new OleDbConnection();
                    System.Data.SQLite.SQLiteConnection sqlitecon = (System.Data.SQLite.SQLiteConnection)sqlCon;
                    var exist = DoesTableExistInDatabase(tableName, sqlcloudcon, olecloudcon, sqlitecon, iSQLDB);
                    if (!exist)
                    {
                        // Same columns as the SQL Server table, with nvarchar written without a
                        // length.
                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand(string.Format("create table [{0}] ([Id] nvarchar, [Deleted DateTime] datetime, [Classification] nvarchar, [Managed By] nvarchar, [Created Date] datetime, [Description] nvarchar, [Display Name] nvarchar, [Group Type] nvarchar, [Mail Address] nvarchar, [Mail Enabled] nvarchar, [Security Enabled] nvarchar, [Visibility] nvarchar, [Session Index] int, [Current Date] datetime)", tableName), sqlitecon))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // EnumerateNonAdminUser runs its own MAX lookup on this table. Because SessionID
                // was read before anything new was written, both arrive at the same index unless
                // something else writes in between.
                EnumerateNonAdminUser(Valuestore.UserName, Valuestore.Password, details);

                if (iSQLDB == 1)
                {
                    System.Data.SqlClient.SqlConnection sqlcloudcon = (System.Data.SqlClient.SqlConnection)sqlCon;
                    // Only rows stored under this session are read, and they are appended to
                    // reportTable after the rows cleared at the start.
                    using (System.Data.SqlClient.SqlCommand oleUserCommand = new System.Data.SqlClient.SqlCommand("select [Display Name], [Mail Address], [Group Type], [Managed By], [Created Date], [Description] from " + tableName + " where [Session Index] = " + SessionID + "", sqlcloudcon))
                    {
                        using (var adapter = new System.Data.SqlClient.SqlDataAdapter(oleUserCommand))
                        {
                            adapter.Fill(reportTable);
                        }
                    }
                }
                else if (iSQLDB == 2)
                {
                    System.Data.SQLite.SQLiteConnection sqlitecloudcon = (System.Data.SQLite.SQLiteConnection)sqlCon;
                    using (System.Data.SQLite.SQLiteCommand oleUserCommand = new System.Data.SQLite.SQLiteCommand("select [Display Name], [Mail Address], [Group Type], [Managed By], [Created Date], [Description] from " + tableName + " where [Session Index] = " + SessionID + "", sqlitecloudcon))
                    {
                        using (var adapter = new System.Data.SQLite.SQLiteDataAdapter(oleUserCommand))
                        {
                            adapter.Fill(reportTable);
                        }
                    }
                }
                // The title string names the report passed to DispatchExports; the export runs
                // only if every step above succeeded.
                DispatchExports(details, "Groups managed by Non-Admin users", reportTable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart - End", ex.Message);
            }
        }
    }
}
