using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading;
using ExchgTaskRunner;
using MailSuite.Support;
using SPOnlineReporter;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        /// <summary>
        /// Collects every mobile device through a remote Exchange Online shell session and saves
        /// each one as a row in GetMobileDevice_tbl, tagged with a new run number. When any devices
        /// were returned, it fills the device grid for that run. It then delivers the "List of
        /// Mobile Devices" report unless chartRendered is set.
        /// </summary>
        public void EnumerateMobileDevice(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {
            int SelectedID;
            Object Cell_Value = string.Empty;
            string DatabaseTable = "GetMobileDevice_tbl";
            // This timestamp is taken once, so every device row in this run shares the same
            // [Refreshed On] value.
            Object DateTimevalue = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");

            DatabaseSettings OSettings = new DatabaseSettings();
            string lsAppDataPath = getLogFOlder();
            string lszSettingsFilePath = string.Format("{0}\\{1}\\{2}.xml", lsAppDataPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string szSQLServerName = string.Empty;
            string szSQLUserName = string.Empty;
            string szSQLPassWord = string.Empty;

            short dwEncryptionKeyFlag = (short)0;
            short dwDatabaseFlag = (short)0;
            Object objConnection = OSettings.GetSqlServerSettingsFromXML(lszSettingsFilePath, ref dwEncryptionKeyFlag, ref szSQLServerName, ref szSQLUserName, ref szSQLPassWord, ref dwDatabaseFlag, Valuestore.TenantName);
            // The flag picks the store: 0 is Access, 1 is SQL Server and 2 is SQLite. For any
            // other value the run number is 1 and no rows are written.
            if (dwDatabaseFlag == (short)0)
            {
                OleDbConnection AccessConnection = (OleDbConnection)objConnection;
                SqlConnection SqlConn = new SqlConnection();
                SQLiteConnection SQLConn = new SQLiteConnection();
                Thread.Sleep(500);
                if (!DoesTableExistInDatabase(DatabaseTable, SqlConn, AccessConnection, SQLConn, (short)0))
                {
                    // The column order here must match the value list passed to InsertCollectedRow
                    // below, because the INSERT has no column list.
                    using (OleDbCommand objcmd = new OleDbCommand("CREATE TABLE [" + DatabaseTable + "] ([User Name] LONGTEXT, [Mobile Name] LONGTEXT, [IMEI Number] LONGTEXT, [Device OS] LONGTEXT, [Mobile Operator] LONGTEXT, [OS Language] LONGTEXT, [Mobile Number] LONGTEXT, [Device Type] LONGTEXT, [DeviceUserAgent] LONGTEXT, [Device Model] LONGTEXT, [First Time Sync] datetime, [Device Access State] LONGTEXT, [Device Access State Reason] LONGTEXT, [Client Version] LONGTEXT, [Client Type] LONGTEXT, [IsDisabled] LONGTEXT, [Identity] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [MSession IndexID] integer, [Refreshed On] datetime)", AccessConnection))
                    {
                        objcmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (OleDbCommand objcmd = new OleDbCommand("select MAX([MSession IndexID]) from " + DatabaseTable, AccessConnection))
                    {
                        Cell_Value = objcmd.ExecuteScalar();
                    }
                }
            }
            else if (dwDatabaseFlag == (short)1)
            {
                SqlConnection objconnection = (SqlConnection)objConnection;
                OleDbConnection SqlConn = new OleDbConnection();
                SQLiteConnection SQLConn = new SQLiteConnection();
                if (!DoesTableExistInDatabase(DatabaseTable, objconnection, SqlConn, SQLConn, (short)1))
                {
                    using (SqlCommand objcmd = new SqlCommand("CREATE TABLE " + DatabaseTable + " " + "([User Name] [nvarchar](max) NULL, " + "[Mobile Name][nvarchar](max) NULL, " + "[IMEI Number][nvarchar](max) NULL, " + "[Device OS] [nvarchar](max)  NULL, " + "[Mobile Operator] [nvarchar](max) NULL,  " + "[OS Language] [nvarchar](max) NULL, " + "[Mobile Number][nvarchar](max) NULL, " + "[Device Type] [nvarchar](max)  NULL, " + "[DeviceUserAgent] [nvarchar](max) NULL, " + "[Device Model] [nvarchar](max) NULL, " + "[First Time Sync][datetime] NULL, " + "[Device Access State] [nvarchar](max)  NULL, " + "[Device Access State Reason] [nvarchar](max) NULL, " + "[Client Version] [nvarchar](max) NULL, " + "[Client Type][nvarchar](max) NULL, " + "[IsDisabled] [nvarchar](max) NULL, " + "[Identity] [nvarchar](max) NULL, " + "[Created Date] [datetime] NULL, " + "[Modified Date] [datetime] NULL, " + "[MSession IndexID] [int] NULL, " + "[Refreshed On] [datetime] NULL" + ")", objconnection))
                    {
                        objcmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqlCommand objcmd = new SqlCommand("select MAX([MSession IndexID]) from " + DatabaseTable, objconnection))
                    {
                        Cell_Value = objcmd.ExecuteScalar();
                    }
                }
            }
            else if (dwDatabaseFlag == (short)2)
            {
                SqlConnection SqlConnection = new SqlConnection();
                OleDbConnection AccessConn = new OleDbConnection();
                SQLiteConnection SQLiteConn = (SQLiteConnection)objConnection;
                if (!DoesTableExistInDatabase(DatabaseTable, SqlConnection, AccessConn, SQLiteConn, dwDatabaseFlag))
                {
                    using (SQLiteCommand objcmd = new SQLiteCommand("CREATE TABLE " + DatabaseTable + " " + "([User Name] [nvarchar] NULL, " + "[Mobile Name][nvarchar] NULL, " + "[IMEI Number][nvarchar] NULL, " + "[Device OS] [nvarchar]  NULL, " + "[Mobile Operator] [nvarchar] NULL,  " + "[OS Language] [nvarchar] NULL, " + "[Mobile Number][nvarchar] NULL, " + "[Device Type] [nvarchar]  NULL, " + "[DeviceUserAgent] [nvarchar] NULL, " + "[Device Model] [nvarchar] NULL, " + "[First Time Sync][datetime] NULL, " + "[Device Access State] [nvarchar]  NULL, " + "[Device Access State Reason] [nvarchar] NULL, " + "[Client Version] [nvarchar] NULL, " + "[Client Type][nvarchar] NULL, " + "[IsDisabled] [nvarchar] NULL, " + "[Identity] [nvarchar] NULL, " + "[Created Date] [datetime] NULL, " + "[Modified Date] [datetime] NULL, " + "[MSession IndexID] [int] NULL, " + "[Refreshed On] [datetime] NULL" + ")", SQLiteConn))
                    {
                        objcmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand objcmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + DatabaseTable, SQLiteConn))
                    {
                        Cell_Value = objcmd.ExecuteScalar();
                    }
                }
            }

            // An empty or new table gives run 1. Otherwise the run number is the stored maximum
            // plus one; for example, a maximum of 7 gives run 8.
            if (!string.IsNullOrEmpty(Cell_Value.ToString()))
            {
                SelectedID = int.Parse(Cell_Value.ToString());
                SelectedID++;
            }
            else
            {
                SelectedID = 1;
            }

            try
            {
                SecureString pwdSecureString = new SecureString();
                foreach (char ch in Password)
                {
                    pwdSecureString.AppendChar(ch);
                }
                PSCredential creds = new PSCredential(UserName, pwdSecureString);
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", creds);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                if (HasDefaultProxy())
                {
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                connectionInfo.SkipRevocationCheck = true;
                connectionInfo.SkipCACheck = false;
                connectionInfo.SkipCNCheck = false;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powershell = null;
                try
                {
                    runspace.Open();
                    powershell = PowerShell.Create();

                    PSCommand Command = new PSCommand();
                    Command.AddCommand("Get-MobileDevice");
                    // "Unlimited" lifts the cmdlet's default cap on result size, so every device
                    // is returned.
                    Command.AddParameter("ResultSize", "Unlimited");
                    powershell.Commands = Command;
                    powershell.Runspace = runspace;
                    Collection<PSObject> result = powershell.Invoke();
                    if (result.Count > 0)
                    {
                        List<object> MobileDeviceValues = new List<object>();
                        foreach (PSObject psobject in result)
                        {
                            // A device that fails to convert or insert is logged and skipped; the
                            // loop continues with the next one.
                            try
                            {
                                // The list is reused for every device. Indexes 10, 17 and 18 hold
                                // the raw date values read below, so the order of the Add calls
                                // must not change.
                                MobileDeviceValues.Clear();
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["UserDisplayName"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["FriendlyName"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["DeviceImei"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["DeviceOS"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["DeviceMobileOperator"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["DeviceOSLanguage"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["DeviceTelephoneNumber"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["DeviceType"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["DeviceUserAgent"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["DeviceModel"].Value, "System.String"));
                                MobileDeviceValues.Add(psobject.Properties["FirstSyncTime"].Value);
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["DeviceAccessState"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["DeviceAccessStateReason"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["ClientVersion"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["ClientType"].Value, "System.String"));
                                // Unlike the mailbox flags, IsDisabled is stored as its raw text
                                // rather than as Yes or No.
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["IsDisabled"].Value, "System.String"));
                                MobileDeviceValues.Add(ConvertValueToDbType(psobject.Properties["Identity"].Value, "System.String"));
                                MobileDeviceValues.Add(psobject.Properties["WhenCreated"].Value);
                                MobileDeviceValues.Add(psobject.Properties["WhenChanged"].Value);
                                // Each date is converted through the invariant MM/dd/yyyy HH:mm:ss
                                // form so the stored value does not depend on the machine's
                                // regional settings.
                                Object FirstTimeSync = ConvertValueToDbType(Convert.ToDateTime(MobileDeviceValues[10], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                Object CreatedDate = ConvertValueToDbType(Convert.ToDateTime(MobileDeviceValues[17], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                Object ModifiedDate = ConvertValueToDbType(Convert.ToDateTime(MobileDeviceValues[18], System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                InsertCollectedRow(objConnection, dwDatabaseFlag, DatabaseTable, new List<object> { Convert.ToString(MobileDeviceValues[0]), Convert.ToString(MobileDeviceValues[1]), Convert.ToString(MobileDeviceValues[2]), Convert.ToString(MobileDeviceValues[3]), Convert.ToString(MobileDeviceValues[4]), Convert.ToString(MobileDeviceValues[5]), Convert.ToString(MobileDeviceValues[6]), Convert.ToString(MobileDeviceValues[7]), Convert.ToString(MobileDeviceValues[8]), Convert.ToString(MobileDeviceValues[9]), FirstTimeSync, Convert.ToString(MobileDeviceValues[11]), Convert.ToString(MobileDeviceValues[12]), Convert.ToString(MobileDeviceValues[13]), Convert.ToString(MobileDeviceValues[14]), Convert.ToString(MobileDeviceValues[15]), Convert.ToString(MobileDeviceValues[16]), CreatedDate, ModifiedDate, (int)SelectedID, DateTimevalue });
                            }
                            catch (Exception ex1)
                            {
                                ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMobileDevice - foreach", ex1.Message);
                            }
                        }
                        // The grid is filled only when the cmdlet returned at least one device,
                        // and it is given this run's number.
                        FillMobileDeviceGrid(xmlData, SelectedID);
                    }
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                {
                    ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMobileDevice - ConnectionNotAvailable ", ex.Message);
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMobileDevice - RunSpaceOpen", ex.Message);
                }
                finally
                {
                    try
                    {
                        // When Valuestore.UseMFA is set, the runspace is left open; only the
                        // PowerShell instance is disposed.
                        if (!Valuestore.UseMFA)
                        {
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        powershell.Dispose();
                        powershell = null;
                        creds = null;
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMobileDevice - RunSpaceClose", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMobileDevice - PsCredentials", ex.Message);
            }
            // The report is delivered only when chartRendered is false, whether or not
            // collection succeeded.
            if (chartRendered == false)
            {
                DispatchExports(xmlData, "List of Mobile Devices", reportTable);
            }
        }

        /// <summary>
        /// Inserts one row into DatabaseTable using parameters, with one marker per value. The
        /// values must be in the table's column order, because the statement names no columns. For
        /// an unknown flag it returns without doing anything.
        /// </summary>
        private static void InsertCollectedRow(object objConnection, short dwDatabaseFlag, string DatabaseTable, IList<object> values)
        {
            string[] markers = new string[values.Count];
            for (int i = 0; i < values.Count; i++)
            {
                // OleDb for Access binds parameters by position and uses "?" markers. SQL Server
                // and SQLite get the named markers @p0, @p1 and so on. With 13 values, for
                // example, the markers run from @p0 to @p12.
                markers[i] = dwDatabaseFlag == (short)0 ? "?" : "@p" + i;
            }
            string query = "Insert into " + DatabaseTable + " Values(" + string.Join(",", markers) + ")";
            System.Data.IDbCommand objcmd = null;
            if (dwDatabaseFlag == (short)0)
            {
                objcmd = new OleDbCommand(query, (OleDbConnection)objConnection);
            }
            else if (dwDatabaseFlag == (short)1)
            {
                objcmd = new SqlCommand(query, (SqlConnection)objConnection);
            }
            else if (dwDatabaseFlag == (short)2)
            {
                objcmd = new SQLiteCommand(query, (SQLiteConnection)objConnection);
            }
            if (objcmd == null)
            {
                return;
            }
            using (objcmd)
            {
                for (int i = 0; i < values.Count; i++)
                {
                    System.Data.IDbDataParameter parameter = objcmd.CreateParameter();
                    // A name is set even for Access; OleDb ignores it and binds by order, so the
                    // order of the values alone decides which column each one lands in.
                    parameter.ParameterName = "@p" + i;
                    // A null value is sent as DBNull so the providers write SQL NULL instead of
                    // rejecting the parameter.
                    parameter.Value = values[i] ?? DBNull.Value;
                    objcmd.Parameters.Add(parameter);
                }
                objcmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// This method loads the stored mobile-device rows for SessionID and exports or emails
        /// them. When no rows match, nothing is delivered.
        /// </summary>
        public void FillMobileDeviceGrid(ExchgTaskRunner.XmlDetails details, int SessionID)
        {
            string TableName = "GetMobileDevice_tbl";
            DataTable PtrsDtb = new DataTable();

            // This flag is set before any query runs, so it stays set even if the load below
            // fails.
            this.chartRendered = true;

            SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
            string pathName = getLogFOlder();

            string xmlFile = String.Format("{0}\\{1}\\{2}.xml", pathName, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string ServerName = String.Empty;
            string UserName = String.Empty;
            string Password = String.Empty;
            short DBType = 0;
            short Type = 0;
            // The returned object is the connection for the configured provider, and Type tells
            // which cast below applies. The settings are read from ServerSettings.xml in the
            // settings folder under the log folder, for the current tenant.
            object conn = ds.GetSqlServerSettingsFromXML(xmlFile, ref DBType, ref ServerName, ref UserName, ref Password, ref Type, MailSuite.Support.Valuestore.TenantName);

            if (Type == 0)
            {
                OleDbConnection oledb = (OleDbConnection)conn;
                Thread.Sleep(500);
                // SessionID is an int, so joining it into the SQL text can only add digits and a
                // sign.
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

            // The query result is copied, and the extra columns are dropped from the copy, not
            // from the table that was filled.
            if (PtrsDtb.Rows.Count != 0)
            {
                DataTable FinalReportDataTable = PtrsDtb.Copy();
                FinalReportDataTable.Columns.RemoveColumns(new string[] { "DeviceUserAgent", "Device Model", "Refreshed On", "MSession IndexID" });
                // Export and email are separate checks, so a task can do both, one, or neither.
                if (details.ExportChecked)
                    this.ExportToLocal(details, FinalReportDataTable, "List of Mobile Devices", "");
                if (details.EmailChecked)
                    this.ExportByEmail(details, FinalReportDataTable, "List of Mobile Devices", "");
            }
        }

        /// <summary>
        /// This method fetches role assignments from the Graph beta privilegedRoles API and writes
        /// them to GetAdminRole_tbl_1 under a new session index. Every failure is logged and
        /// swallowed, so callers never see an exception from it.
        /// </summary>
        public void EnumerateAdminRole(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {
            try
            {
                int sessionIndex;
                object result = "";
                string tableName = "GetAdminRole_tbl_1";

                SPOnlineReporter.DatabaseSettings ds = new SPOnlineReporter.DatabaseSettings();
                string pathName = MailSuite.Support.Common.getLogFOlder();
                string xmlFile = String.Format("{0}\\{1}\\{2}.xml", pathName, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string ServerName = String.Empty;
                string Pwd = String.Empty;
                string Userid = String.Empty;

                short DBType = 0;
                short Type = 0;

                object conn = ds.GetSqlServerSettingsFromXML(xmlFile, ref DBType, ref ServerName, ref Userid, ref Pwd, ref Type, MailSuite.Support.Valuestore.TenantName);
                DateTime dt = DateTime.Now;
                // The value returned by this conversion is not kept. The rows below store dt
                // itself.
                MailSuite.Support.Common.ConvertValueToDbtype(dt.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime", Type);
                try
                {
                    // Type selects the provider that the connection object is cast to. 0 is OleDb,
                    // 1 is SqlClient and 2 is SQLite. Any other value leaves result as "".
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

                // An empty table, or a failed MAX query, leaves result as DBNull or "", and both
                // give an empty string. The first session then gets index 1. Otherwise the new
                // index is one past the stored maximum, so a stored MAX of 7 gives session 8. A
                // non-integer value makes int.Parse throw into the outer catch.
                if (!string.IsNullOrEmpty(result.ToString()))
                {
                    sessionIndex = int.Parse(result.ToString());
                    sessionIndex++;
                }
                else
                    sessionIndex = 1;

                List<MailSuite.Support.GraphProperties.RolePropertyBag> roleBagObjs = new List<MailSuite.Support.GraphProperties.RolePropertyBag>();
                MailSuite.Support.GraphProperties.RoleRootObject roleObj = new MailSuite.Support.GraphProperties.RoleRootObject();
                MailSuite.Support.GraphProperties.RoleMemberRootObject roleMemberObj = new MailSuite.Support.GraphProperties.RoleMemberRootObject();
                MailSuite.Support.GraphProperties.PropertyBag propertyBagObj = new MailSuite.Support.GraphProperties.PropertyBag();

                DataTable rolemgDataTable = new DataTable();
                rolemgDataTable.Columns.Add("User Name");
                rolemgDataTable.Columns.Add("Role Name");
                rolemgDataTable.Columns.Add("Mail Address");
                rolemgDataTable.Columns.Add("Session Index");
                rolemgDataTable.Columns.Add("Current Date");
                try
                {
                    string token = MailSuite.Support.Common.GetAuthResult();
                    System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                    string roleUrl = "https://graph.microsoft.com/beta/privilegedRoles";
                    // This loop follows the roles paging link. The first request uses the fixed
                    // URL, and each later pass uses the nextPage value from the page just parsed.
                    // The loop ends when a page carries no nextPage.
                    do
                    {
                        if (!String.IsNullOrEmpty(roleObj.nextPage))
                        {
                            roleUrl = roleObj.nextPage;
                        }
                        System.Net.Http.HttpResponseMessage roleResponse = httpClient.GetAsync(roleUrl, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                        // The body is HTML-decoded, and below every backslash is stripped, before
                        // it is deserialized. Any JSON escape sequence in the payload is lost by
                        // this, so values holding escaped quotes or backslashes can change or fail
                        // to parse.
                        string jsonStr = System.Web.HttpUtility.HtmlDecode(roleResponse.Content.ReadAsStringAsync().Result);
                        try
                        {
                            if (!roleResponse.IsSuccessStatusCode)
                            {
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateadminrole", roleResponse.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateadminrole", jsonStr);
                            }
                        }
                        catch { }
                        // A failed status is only logged, and the body is still deserialized. If
                        // that error body has no value list, the foreach below throws, and the
                        // outer catch ends the whole enumeration with nothing stored.
                        roleObj = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RoleRootObject>(jsonStr.Replace("\\", ""));
                        // Each page's roles are buffered into roleBagObjs first, so that all role
                        // pages are read before any per-role assignment request is sent.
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
                                // Assignments are requested per role id. When roleMemberObj still
                                // holds a nextPage from an earlier role, that link is followed
                                // instead of this URL. The do loop then pages until nextPage is
                                // empty.
                                string roleMemberUrl = string.Format("https://graph.microsoft.com/beta/privilegedRoles/{0}/assignments", bagObj.id);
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
                                    roleMemberObj = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RoleMemberRootObject>(memberJson.Replace("\\", ""));
                                    // Each assignment costs one extra request to the users
                                    // endpoint to get the display name and principal name. A
                                    // failure for one member is logged in the catch below, and
                                    // only that row is skipped.
                                    foreach (var memberBagObj in roleMemberObj.value)
                                    {
                                        try
                                        {
                                            //Get Member details
                                            string userMemberUrl = string.Format("https://graph.microsoft.com/v1.0/users/{0}", memberBagObj.userId);
                                            System.Net.Http.HttpResponseMessage userMemberResponse = httpClient.GetAsync(userMemberUrl, System.Net.Http.HttpCompletionOption.ResponseContentRead).Result;
                                            string userJson = System.Web.HttpUtility.HtmlDecode(userMemberResponse.Content.ReadAsStringAsync().Result);
                                            try
                                            {
                                                if (!userMemberResponse.IsSuccessStatusCode)
                                                {
                                                    ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateadminrole", userMemberResponse.ReasonPhrase);
                                                    ActiveErrorLogWriter.WriteToLog(this.logSource, "Enumerateadminrole", userJson);
                                                }
                                            }
                                            catch { }
                                            propertyBagObj = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.PropertyBag>(userJson.Replace("\\", ""));

                                            DataRow dataRow = rolemgDataTable.NewRow();
                                            dataRow["User Name"] = propertyBagObj.displayName;
                                            dataRow["Mail Address"] = propertyBagObj.userPrincipalName;
                                            dataRow["Role Name"] = bagObj.name;
                                            // Every row in this run gets the same session index
                                            // and the same timestamp dt. That is how one run's
                                            // rows are grouped in the table.
                                            dataRow["Session Index"] = sessionIndex;
                                            dataRow["Current Date"] = dt;
                                            rolemgDataTable.Rows.Add(dataRow);
                                            // AcceptChanges marks every row as Unchanged as soon
                                            // as it is added.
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
                    // The table write is skipped when no assignment rows were collected. An empty
                    // run therefore adds no session to the table.
                    if (rolemgDataTable.Rows.Count > 0)
                    {
                        // The rows are handed over with the same connection object and table name
                        // that were used to find the session index.
                        this.WriteToDatabase(conn, rolemgDataTable, tableName);
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateAdminrole - PsCredentials ", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateAdminRole", ex.Message);
            }
        }
    }
}
