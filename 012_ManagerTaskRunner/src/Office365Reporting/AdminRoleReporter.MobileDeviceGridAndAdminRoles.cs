/*
 * Builds two scheduled reports from a database whose provider is chosen at run time: a
 * mobile-device list read from stored rows, and an admin-role list that is first refreshed from
 * the Graph privileged-role endpoints. Each method reads the ServerSettings XML under the log
 * folder to get a connection object and a Type code. It then casts that object to OleDb (0), SQL
 * Server (1) or SQLite (2) to match the code. FillAdminRole works out the next session index,
 * makes sure the table exists, calls EnumerateAdminRole to insert a new session's rows, and then
 * selects exactly that session. Results go out through the class's export, email or delivery
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Management.Automation;
using System.Threading;
using System.Data.OleDb;
using ManagerTaskRunner;
using Pelvera.Office.Application;
using static Pelvera.Office.Application.Logging.ErrorLog;
using IxneVio;

namespace Office365Reporting
{
    partial class AdminRoleReporter
    {
        /// <summary>
        /// Loads the mobile-device rows stored for one session and sends them out. Nothing is sent
        /// when the session has no rows, or when Type is none of 0, 1 or 2, because the table then
        /// stays empty.
        /// </summary>
        public void FillMobileDeviceGrid(IxneVio.ManagerXmlDetails details, int SessionID)
        {
            string TableName = "GetMobileDevice_tbl";
            // Receives every column of the matching rows; which columns exist depends on the
            // stored table, and four of them are removed before delivery.
            DataTable PtrsDtb = new DataTable();

            // The flag field is set before any read, so it is true even if the query below throws.
            this.filledFromDatabase = true;

            SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
            string pathName = getLogFOlder();

            // The settings path is the log folder, then a fixed subfolder, then
            // ServerSettings.XML, joined with backslashes.
            string xmlFile = String.Format("{0}\\{1}\\{2}.XML", pathName, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string ServerName = String.Empty;
            string UserName = String.Empty;
            string Password = String.Empty;
            short DBType = 0;
            short Type = 0;
            // The settings call fills the ref values and returns the connection as a plain object.
            // Type decides which provider class it is cast to below, so the returned object must
            // be of the kind that Type names, or the cast throws.
            object conn = ds.GetSqlServerSettingsFromXML(xmlFile, ref DBType, ref ServerName, ref UserName, ref Password, ref Type, MailSuite.Support.Valuestore.TenantName);

            if (Type == 0)
            {
                OleDbConnection oledb = (OleDbConnection)conn;
                Thread.Sleep(500);
                // Rows are filtered on [MSession IndexID] equal to the given session, and the
                // adapter copies every column of the table into PtrsDtb.
                using (OleDbCommand olecmd = new OleDbCommand("select * from " + TableName + " where [MSession IndexID] = " + SessionID, oledb))
                {
                    using (OleDbDataAdapter oleda = new OleDbDataAdapter(olecmd))
                    {
                        oleda.Fill(PtrsDtb);
                    }
                }
            }
            else if (Type == 1)
            {
                System.Data.SqlClient.SqlConnection sql = (System.Data.SqlClient.SqlConnection)conn;

                using (System.Data.SqlClient.SqlCommand sqlcmd = new System.Data.SqlClient.SqlCommand("select * from " + TableName + " where [MSession IndexID] = " + SessionID, sql))
                {
                    using (System.Data.SqlClient.SqlDataAdapter sqlda = new System.Data.SqlClient.SqlDataAdapter(sqlcmd))
                    {
                        sqlda.Fill(PtrsDtb);
                    }
                }
            }
            //Added for SQLite
            else if (Type == 2)
            {
                System.Data.SQLite.SQLiteConnection sql3 = (System.Data.SQLite.SQLiteConnection)conn;

                using (System.Data.SQLite.SQLiteCommand sql3cmd = new System.Data.SQLite.SQLiteCommand("select * from " + TableName + " where [MSession IndexID] = " + SessionID, sql3))
                {
                    using (System.Data.SQLite.SQLiteDataAdapter sql3da = new System.Data.SQLite.SQLiteDataAdapter(sql3cmd))
                    {
                        sql3da.Fill(PtrsDtb);
                    }
                }
            }

            // An empty result means this run neither exports nor emails anything.
            if (PtrsDtb.Rows.Count != 0)
            {
                // Working on a copy leaves PtrsDtb intact. The four removed columns, including the
                // session key, are kept out of the delivered report.
                DataTable FinalReportDataTable = PtrsDtb.Copy();
                FinalReportDataTable.Columns.RemoveColumns(new string[] { "DeviceUserAgent", "Device Model", "Refreshed On", "MSession IndexID" });
                // Export and email are checked independently, so one run can do both, either or
                // neither, each with the same table and title.
                if (details.ExportChecked)
                    this.ExportReportToLocalPath(details, FinalReportDataTable, "List of Mobile Devices");
                if (details.EmailChecked)
                    this.ExportEmailToScheduler(details, FinalReportDataTable, "List of Mobile Devices");
            }
        }

        /// <summary>
        /// This method builds the admin-role report. It reads the next session index, makes sure
        /// the table exists, collects fresh assignments, then loads the rows for SessionID and
        /// delivers them. Any exception is logged and not rethrown.
        /// </summary>
        public void FillAdminRole(IxneVio.ManagerXmlDetails details, int SessionID)
        {
            // The outer try means any failure in settings, table creation, enumeration, select or
            // delivery is logged under "FillAdminRole - End", and the method still returns
            // normally.
            try
            {
                string TableName = "GetAdminRole_tbl_1";
                // reportTable is a field kept between calls. Fill below appends rows, so clearing
                // it first stops rows from an earlier run from being delivered again.
                reportTable.Rows.Clear();

                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string pathName = MailSuite.Support.Common.getLogFOlder();
                string xmlFile = String.Format("{0}\\{1}\\{2}.XML", pathName, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string ServerName = String.Empty;
                string UserName = String.Empty;
                string Password = String.Empty;
                short DBType = 0;
                short Type = 0;
                object conn = ds.GetSqlServerSettingsFromXML(xmlFile, ref DBType, ref ServerName, ref UserName, ref Password, ref Type, MailSuite.Support.Valuestore.TenantName);
                // result starts as an empty string. If the MAX query throws, for example because
                // the table does not exist yet, the session computation below falls back to 1.
                object result = "";

                try
                {
                    // Each provider runs the same MAX query. On an empty table it returns DBNull,
                    // whose ToString is empty, which also leads to session 1.
                    if (Type == 0)
                    {
                        OleDbConnection oledb = (OleDbConnection)conn;
                        using (OleDbCommand olecmd = new OleDbCommand("select MAX([Session Index]) from " + TableName, oledb))
                        {
                            result = olecmd.ExecuteScalar();
                        }
                    }
                    else if (Type == 1)
                    {
                        System.Data.SqlClient.SqlConnection sql = (System.Data.SqlClient.SqlConnection)conn;
                        using (System.Data.SqlClient.SqlCommand sqlcmd = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + TableName, sql))
                        {
                            result = sqlcmd.ExecuteScalar();
                        }
                    }
                    //Added for SQLite
                    else if (Type == 2)
                    {
                        System.Data.SQLite.SQLiteConnection sql3 = (System.Data.SQLite.SQLiteConnection)conn;
                        using (System.Data.SQLite.SQLiteCommand sql3cmd = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + TableName, sql3))
                        {
                            result = sql3cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(this.logSource, "FillAdminRole", ex.Message);
                }
                // The SessionID passed in is overwritten with the session that EnumerateAdminRole
                // adds below: one past the highest stored index, or 1 when none is stored yet.
                SessionID = string.IsNullOrEmpty(result.ToString()) ? 1 : int.Parse(result.ToString()) + 1;

                // The table check and creation run only for SQL Server and SQLite.
                // DoesTableExistInDatabase gets the live connection of the matching kind plus
                // unopened or null ones of the other kinds, and the last argument names the kind.
                if (Type == 1)
                {
                    System.Data.SqlClient.SqlConnection sql = (System.Data.SqlClient.SqlConnection)conn;
                    OleDbConnection oledb = new OleDbConnection();
                    System.Data.SQLite.SQLiteConnection sql3 = new System.Data.SQLite.SQLiteConnection();

                    if (!DoesTableExistInDatabase(TableName, sql, oledb, sql3, 1))
                    {
                        // Create the table!
                        using (System.Data.SqlClient.SqlCommand sqlcmd = new System.Data.SqlClient.SqlCommand(
                            "CREATE TABLE " + TableName + " ([User Name] [nvarchar](max) NULL, [Role Name]" +
                                "[nvarchar](max) NULL, [Mail Address][nvarchar](max) NULL, [Session Index] [int] NULL, [Current Date] [datetime] NULL)"
                            , sql))
                        {
                            sqlcmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (Type == 2)
                {
                    System.Data.SqlClient.SqlConnection sql = new System.Data.SqlClient.SqlConnection();
                    OleDbConnection oledb = null;
                    System.Data.SQLite.SQLiteConnection sql3 = (System.Data.SQLite.SQLiteConnection)conn;

                    // The SQLite form drops the (max) lengths but keeps the same five columns.
                    // These match the rows that EnumerateAdminRole builds.
                    if (!DoesTableExistInDatabase(TableName, sql, oledb, sql3, Type))
                    {
                        // Create the table!
                        using (System.Data.SQLite.SQLiteCommand sql3Cmd = new System.Data.SQLite.SQLiteCommand(
                            "CREATE TABLE " + TableName + " ([User Name] [nvarchar] NULL, [Role Name]" +
                                "[nvarchar] NULL, [Mail Address][nvarchar] NULL, [Session Index] [int] NULL, [Current Date] [datetime] NULL)"
                            , sql3))
                        {
                            sql3Cmd.ExecuteNonQuery();
                        }
                    }
                }
                // EnumerateAdminRole reads MAX again on its own. In this flow no rows are added
                // between the two reads, so it computes the same index as SessionID. For example,
                // with 7 stored, both use 8, and the select below picks exactly the rows just
                // inserted.
                EnumerateAdminRole(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, details);

                // Reads back only the new session, as three columns in the order user name, mail
                // address, role name, appended to the cleared reportTable.
                if (Type == 1)
                {
                    System.Data.SqlClient.SqlConnection sql = (System.Data.SqlClient.SqlConnection)conn;
                    using (System.Data.SqlClient.SqlCommand sqlcmd = new System.Data.SqlClient.SqlCommand("select [User Name], [Mail Address], [Role Name] from " + TableName + " where [Session Index] = " + SessionID, sql))
                    {
                        using (System.Data.SqlClient.SqlDataAdapter sqlda = new System.Data.SqlClient.SqlDataAdapter(sqlcmd))
                        {
                            sqlda.Fill(reportTable);
                        }
                    }
                }
                //Added for SQLite
                else if (Type == 2)
                {
                    System.Data.SQLite.SQLiteConnection sql = (System.Data.SQLite.SQLiteConnection)conn;
                    using (System.Data.SQLite.SQLiteCommand sqlcmd = new System.Data.SQLite.SQLiteCommand("select [User Name], [Mail Address], [Role Name] from " + TableName + " where [Session Index] = " + SessionID, sql))
                    {
                        using (System.Data.SQLite.SQLiteDataAdapter sqlda = new System.Data.SQLite.SQLiteDataAdapter(sqlcmd))
                        {
                            sqlda.Fill(reportTable);
                        }
                    }
                }

                // This is called whether or not the select returned any rows.
                this.DeliverReport(details, "List of Users with admin roles", reportTable);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(this.logSource, "FillAdminRole - End", ex.Message);
            }
        }

        /// <summary>
        /// Pulls every privileged role and its assignments from the beta Graph endpoints and looks
        /// up each assigned user. It then inserts one row per assignment, all under one new session
        /// index and one timestamp. Failures are logged at several nested levels and never
        /// rethrown.
        /// </summary>
        public void EnumerateAdminRole(string UserName, string Password, IxneVio.ManagerXmlDetails xmlData)
        {
            try
            {
                int sessionIndex;
                object result = "";
                string tableName = "GetAdminRole_tbl_1";

                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string pathName = MailSuite.Support.Common.getLogFOlder();
                string xmlFile = String.Format("{0}\\{1}\\{2}.XML", pathName, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string ServerName = String.Empty;
                string Pwd = String.Empty;
                string Userid = String.Empty;

                short DBType = 0;
                short Type = 0;

                // This is the same settings lookup as in the other methods. The connection object
                // returned here is also the one handed to InsertRowsIntoTable.
                object conn = ds.GetSqlServerSettingsFromXML(xmlFile, ref DBType, ref ServerName, ref Userid, ref Pwd, ref Type, MailSuite.Support.Valuestore.TenantName);
                // dt is captured once, so every row of this session carries the same Current Date.
                DateTime dt = DateTime.Now;
                MailSuite.Support.Common.ConvertValueToDbtype(dt.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", Type);
                try
                {
                    // This is the same MAX query as in FillAdminRole. On error, result stays the
                    // empty string.
                    if (Type == 0)
                    {
                        OleDbConnection oledb = (OleDbConnection)conn;

                        using (OleDbCommand olecmd = new OleDbCommand("select MAX([Session Index]) from " + tableName, oledb))
                        {
                            result = olecmd.ExecuteScalar();
                        }
                    }
                    else if (Type == 1)
                    {
                        System.Data.SqlClient.SqlConnection sql = (System.Data.SqlClient.SqlConnection)conn;

                        using (System.Data.SqlClient.SqlCommand sqlcmd = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + tableName, sql))
                        {
                            result = sqlcmd.ExecuteScalar();
                        }
                    }
                    else if (Type == 2)
                    {
                        System.Data.SQLite.SQLiteConnection sql3 = (System.Data.SQLite.SQLiteConnection)conn;

                        using (System.Data.SQLite.SQLiteCommand sql3cmd = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + tableName, sql3))
                        {
                            result = sql3cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateAdminRole", ex.Message);
                }

                // For example, a MAX of 7 gives sessionIndex 8. An empty table (DBNull) or a
                // failed query gives 1.
                if (!string.IsNullOrEmpty(result.ToString()))
                {
                    sessionIndex = int.Parse(result.ToString());
                    sessionIndex++;
                }
                else
                    sessionIndex = 1;

                // roleObj and roleMemberObj start with no nextPage, so each paging loop's first
                // request uses the URL built for it.
                List<MailSuite.Support.GraphProperties.RolePropertyBag> roleBagObjs = new List<MailSuite.Support.GraphProperties.RolePropertyBag>();
                MailSuite.Support.GraphProperties.RoleRootObject roleObj = new MailSuite.Support.GraphProperties.RoleRootObject();
                MailSuite.Support.GraphProperties.RoleMemberRootObject roleMemberObj = new MailSuite.Support.GraphProperties.RoleMemberRootObject();
                MailSuite.Support.GraphProperties.PropertyBag propertyBagObj = new MailSuite.Support.GraphProperties.PropertyBag();

                // Columns added without a type are string columns. Their names match the columns
                // of the CREATE TABLE statements in FillAdminRole.
                DataTable rolemgDataTable = new DataTable();
                rolemgDataTable.Columns.Add("User Name");
                rolemgDataTable.Columns.Add("Role Name");
                rolemgDataTable.Columns.Add("Mail Address");
                rolemgDataTable.Columns.Add("Session Index");
                rolemgDataTable.Columns.Add("Current Date");
                try
                {
                    // One HttpClient carries the bearer token for every request below, and each
                    // call blocks on .Result.
                    string token = MailSuite.Support.Common.GetAuthResult();
                    System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    string roleUrl = MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/privilegedRoles";
                    // After each page, a set nextPage becomes the next URL, and the loop ends on
                    // the first page without one. All roles are collected into roleBagObjs before
                    // any assignment is fetched.
                    do
                    {
                        if (!String.IsNullOrEmpty(roleObj.nextPage))
                        {
                            roleUrl = roleObj.nextPage;
                        }
                        System.Net.Http.HttpResponseMessage roleResponse = httpClient.GetAsync(roleUrl, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                        string jsonStr = System.Web.HttpUtility.HtmlDecode(roleResponse.Content.ReadAsStringAsync().Result);
                        try
                        {
                            // A failed status is only logged; the body is still deserialized. If
                            // that yields no value list, the foreach throws into the outer catch,
                            // and nothing is inserted for this run.
                            if (!roleResponse.IsSuccessStatusCode)
                            {
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateadminrole", roleResponse.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateadminrole", jsonStr);
                            }
                        }
                        catch { }
                        roleObj = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RoleRootObject>(jsonStr);
                        foreach (var bagObj in roleObj.value)
                        {
                            try
                            {
                                roleBagObjs.Add(bagObj);
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "enumerateadminrole", ex.Message);
                            }
                        }
                    }
                    while (!String.IsNullOrEmpty(roleObj.nextPage));
                    if (roleBagObjs.Count > 0)
                    {
                        foreach (var bagObj in roleBagObjs)
                        {
                            try
                            {
                                string roleMemberUrl = string.Format(MailSuite.Support.Valuestore.AzureResourceUrl + "/beta/privilegedRoles/{0}/assignments", bagObj.id);
                                // roleMemberObj is shared across roles. Each role's loop ends only
                                // when nextPage is empty, so the next role starts from its own
                                // assignments URL, not from a leftover page link.
                                do
                                {
                                    if (!String.IsNullOrEmpty(roleMemberObj.nextPage))
                                    {
                                        roleMemberUrl = roleMemberObj.nextPage;
                                    }
                                    System.Net.Http.HttpResponseMessage memberResponse = httpClient.GetAsync(roleMemberUrl, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                                    string memberJson = System.Web.HttpUtility.HtmlDecode(memberResponse.Content.ReadAsStringAsync().Result);
                                    try
                                    {
                                        if (!memberResponse.IsSuccessStatusCode)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateadminrole", memberResponse.ReasonPhrase);
                                            ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateadminrole", memberJson);
                                        }
                                    }
                                    catch { }
                                    // If parsing throws or returns no value list, the catch around
                                    // this role logs it and moves on to the next role. Rows
                                    // already built for earlier roles and pages are kept.
                                    roleMemberObj = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RoleMemberRootObject>(memberJson);
                                    foreach (var memberBagObj in roleMemberObj.value)
                                    {
                                        try
                                        {
                                            //Get Member details
                                            string userMemberUrl = string.Format(MailSuite.Support.Valuestore.AzureResourceUrl + "/v1.0/users/{0}", memberBagObj.userId);
                                            // Each assignment costs one more request for the user.
                                            // Unlike the role and assignment bodies, this body is
                                            // not HTML-decoded before parsing.
                                            System.Net.Http.HttpResponseMessage userMemberResponse = httpClient.GetAsync(userMemberUrl, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                                            string userJson = userMemberResponse.Content.ReadAsStringAsync().Result;
                                            try
                                            {
                                                if (!userMemberResponse.IsSuccessStatusCode)
                                                {
                                                    ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateadminrole", userMemberResponse.ReasonPhrase);
                                                    ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateadminrole", userJson);
                                                }
                                            }
                                            catch { }
                                            // A failed user lookup or parse is caught per
                                            // assignment, so only that one row is skipped.
                                            propertyBagObj = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.PropertyBag>(userJson);

                                            // Rows are built one per assignment, so a user holding
                                            // two roles appears twice, with the same session index
                                            // and date.
                                            DataRow dataRow = rolemgDataTable.NewRow();
                                            dataRow["User Name"] = propertyBagObj.displayName;
                                            dataRow["Mail Address"] = propertyBagObj.userPrincipalName;
                                            dataRow["Role Name"] = bagObj.name;
                                            dataRow["Session Index"] = sessionIndex;
                                            dataRow["Current Date"] = dt;
                                            rolemgDataTable.Rows.Add(dataRow);
                                            rolemgDataTable.AcceptChanges();
                                        }
                                        catch (Exception ex)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(this.logSource, "enumerateadminrole", ex.Message);
                                        }
                                    }
                                }
                                while (!String.IsNullOrEmpty(roleMemberObj.nextPage));
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "enumerateadminrole", ex.Message);

                            }
                        }
                    }
                    // Rows are inserted only when at least one was built. An empty run stores
                    // nothing, so the stored MAX does not advance, and FillAdminRole's select for
                    // that session finds no rows.
                    if (rolemgDataTable.Rows.Count > 0)
                    {
                        this.InsertRowsIntoTable(conn, rolemgDataTable, tableName);
                    }
                }
                catch (Exception ex)
                {
                    // This catch covers token, HTTP, parsing and insert failures for the whole
                    // batch, whatever its log label says.
                    ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateAdminrole - PsCredentials ", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // The outermost catch covers the settings lookup and anything else that throws
                // outside the inner try blocks.
                ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateAdminRole", ex.Message);
            }
        }
    }
}
