/*
 * Builds a per-user license matrix for the tenant and stores it in whichever database the tenant's
 * settings select. LicenseMatrixTableCreate drives the whole path. It fetches subscribed SKUs and
 * every page of users over HTTP, then drops and recreates LicenseType_Users_Matrix_3 with one text
 * column per fixed field and per distinct service plan name. It fills the rows through
 * insertDataForLicenseMatrixPerUser, writes them with Writetodb and reads the table back. Each
 * step picks SQL Server, OLE DB or SQLite by testing the type name text of the single connection
 * object that the settings file yields, and the final read closes that connection.
 */
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPOnlineReporter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Web;
using System.Xml.Linq;
using static Pelvera.Office.Application.Logging.ErrorLog;
using IxneVio.UserControls;

namespace ExchgTaskRunner
{

    public class LicenseMatrix
    {
        /// <summary>
        /// Source name passed as the first argument of the log entries written by the instance
        /// methods here; the static helpers and the read-back helpers pass their own literal names
        /// instead.
        /// </summary>
        string logfunction = "ExchgTaskRunner_LicenseMatrix";

        /// <summary>
        /// The seven fixed leading columns of the matrix, in this order.
        /// insertDataForLicenseMatrixPerUser fills them by index 0 to 6, so reordering this array
        /// moves data between columns. Any service plan name equal to one of these strings gets no
        /// column of its own, because the column list starts from this array and skips names it
        /// already contains.
        /// </summary>
        string[] constcolumn = new string[7]
        {
            "Display Name",
            "First Name",
            "Last Name",
            "User Principal Name",
            "Licensed",
            "Usage Location",
            "Assigned License"
        };
        DataTable dataTable = new DataTable();
        /// <summary>
        /// Returns the rebuilt matrix as read back from the database, or an empty table when any
        /// step throws before that read. tenantName selects the database settings and
        /// onlineUserName selects a stored profile. The method reads a bearer token, the tenant's
        /// SKUs and all users, then recreates and fills the table in one pass on the same
        /// connection object.
        /// </summary>
        public DataTable LicenseMatrixTableCreate(string tenantName, string onlineUserName)
        {
            DataTable dataTable = new DataTable();

            try
            {
                DatabaseSettings databaseSettings = new DatabaseSettings();
                string logFOlder = LicenseMatrix.getLogFOlder();
                List<string> lstTableNameinDb = new List<string>();
                // The database settings file sits in a fixed subfolder of the folder that
                // getLogFOlder resolves; if that lookup returned an empty string, the path starts
                // with a backslash.
                string settingsPath = string.Format("{0}\\{1}\\{2}.XML", logFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string sqlServer = string.Empty;
                string sqlUser = string.Empty;
                string sqlPassword = string.Empty;
                short authentication = 0;
                short dbType = 0;
                // GetSqlServerSettingsFromXML fills the ref values and returns the connection
                // object for this tenant. Only the returned object is used below: its runtime type
                // chooses the backend in every later branch, and it is handed unchanged to
                // Writetodb and the read-back helpers.
                object settings = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref authentication, ref sqlServer, ref sqlUser, ref sqlPassword, ref dbType, tenantName);

                NetworkCredential NetCredos;
                SecureString serstradmin;
                string prodpass;
                int prodint;
                char prodsingle;
                if (MailSuite.Support.ProfileManagerBase.IsProfileExist(onlineUserName))
                {
                    NetCredos = (NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(onlineUserName);
                    serstradmin = new SecureString();
                    prodpass = NetCredos.Password;
                    for (prodint = 0; prodint < prodpass.Length; prodint++)
                    {
                        prodsingle = prodpass[prodint];
                        serstradmin.AppendChar(prodsingle);
                    }
                    var credential = new PSCredential(NetCredos.UserName, serstradmin);
                };
                // The token is attached once as a default header, so both the SKU request and
                // every users page request below carry the same bearer value; nothing here
                // refreshes it during a long paging run.
                string ReturnToken = MailSuite.Support.Common.GetAuthResult();
                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + ReturnToken);

                    string skusURL = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                    // .Result blocks the calling thread until the response arrives; the body is
                    // read even on a failed status so it can be logged.
                    HttpResponseMessage myhttpJson = httpClient.GetAsync(skusURL).Result;
                    string HttpResponseMessageResult = HttpUtility.HtmlDecode(myhttpJson.Content.ReadAsStringAsync().Result);
                    try
                    {
                        // A failed status is only logged and processing continues with the error
                        // body. If that body has no "value" array, the foreach below throws into
                        // the outer catch, and the method returns an empty table.
                        if (myhttpJson.IsSuccessStatusCode == false)
                        {
                            ActiveErrorLogWriter.WriteToLog(logfunction, "GetLicenseInfoUsers", myhttpJson.ReasonPhrase);
                            ActiveErrorLogWriter.WriteToLog(logfunction, "GetLicenseInfoUsers", HttpResponseMessageResult);
                        }
                    }
                    catch { }
                    // The JSON body is parsed as it is, so escape sequences are decoded. The
                    // subscription list is then read from the "value" array.
                    dynamic data = JObject.Parse(HttpResponseMessageResult);
                    #region licensesubsreadtempdb
                    // lstservice flattens the SKUs into one bag per SKU and service plan pair,
                    // each copying the SKU fields next to the plan fields; lstorginfo keeps one
                    // entry per SKU. For example, two SKUs with 3 and 5 plans give lstorginfo 2
                    // entries and lstservice 8.
                    List<LicensePropertyBag> lstservice = new List<LicensePropertyBag>();
                    List<SubscribedSkus> lstorginfo = new List<SubscribedSkus>();
                    foreach (dynamic assginfo in data["value"])
                    {
                        try
                        {
                            SubscribedSkus objorgInfo = new SubscribedSkus();
                            objorgInfo.appliesTo = assginfo.appliesTo;
                            objorgInfo.capabilityStatus = assginfo.capabilityStatus;
                            objorgInfo.consumedUnits = assginfo.consumedUnits;
                            objorgInfo.id = assginfo.id;
                            objorgInfo.PrepaidUnitsEnabled = assginfo.prepaidUnits.enabled;
                            objorgInfo.PrepaidUnitsSuspended = assginfo.prepaidUnits.suspended;
                            objorgInfo.PrepaidUnitsWarning = assginfo.prepaidUnits.warning;
                            objorgInfo.skuId = assginfo.skuId;
                            objorgInfo.skuPartNumber = assginfo.skuPartNumber;
                            lstorginfo.Add(objorgInfo);
                            foreach (dynamic gsPlans in assginfo["servicePlans"])
                            {
                                // Each plan has its own try, so one unreadable plan is logged and
                                // the remaining plans of the same SKU are still collected.
                                try
                                {
                                    LicensePropertyBag licensePropertyBag1 = new LicensePropertyBag();
                                    licensePropertyBag1.appliesTo = assginfo.appliesTo;
                                    licensePropertyBag1.capabilityStatus = assginfo.capabilityStatus;
                                    licensePropertyBag1.consumedUnits = assginfo.consumedUnits;
                                    licensePropertyBag1.id = assginfo.id;
                                    licensePropertyBag1.PrepaidUnitsEnabled = assginfo.prepaidUnits.enabled;
                                    licensePropertyBag1.PrepaidUnitsSuspended = assginfo.prepaidUnits.suspended;
                                    licensePropertyBag1.PrepaidUnitsWarning = assginfo.prepaidUnits.warning;
                                    licensePropertyBag1.provisioningStatus = gsPlans.provisioningStatus;
                                    licensePropertyBag1.serviceappliesTo = gsPlans.appliesTo;
                                    licensePropertyBag1.servicePlanId = gsPlans.servicePlanId;
                                    licensePropertyBag1.servicePlanName = gsPlans.servicePlanName;
                                    licensePropertyBag1.skuId = assginfo.skuId;
                                    licensePropertyBag1.skuPartNumber = assginfo.skuPartNumber;
                                    lstservice.Add(licensePropertyBag1);
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(logfunction, "LicenseMatrixTableCreate - foreach", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(logfunction, "LicenseMatrixTableCreate", Convert.ToString(ex.Message));
                        }
                    }
                    #endregion

                    #region licenseuserread
                    // Users are read from the beta endpoint, one page per request, starting from
                    // this URL.
                    string sURL = Valuestore.AzureResourceUrl + "/beta/users";

                    var rootObjforgetuser = new RootObject();
                    var lstadgetuser = new List<PropertyBag>();
                    // Paging loop: on the first pass nextPage is empty, so the starting URL is
                    // used. Each later pass requests the URL the previous page returned, and the
                    // loop stops on the first page without one. For example, 250 users in pages of
                    // 100 take three requests.
                    do
                    {
                        if (!string.IsNullOrEmpty(rootObjforgetuser.nextPage))
                        {
                            sURL = rootObjforgetuser.nextPage;
                        }

                        HttpResponseMessage responseforgetuser = httpClient.GetAsync(sURL).Result;

                        string myJsonResponse = HttpUtility.HtmlDecode(responseforgetuser.Content.ReadAsStringAsync().Result);
                        try
                        {
                            // As with the SKU request, a failed page is only logged;
                            // deserialization still runs on whatever body came back.
                            if (responseforgetuser.IsSuccessStatusCode == false)
                            {
                                ActiveErrorLogWriter.WriteToLog(logfunction, "GetLicenseInfoUsers", responseforgetuser.ReasonPhrase);
                                ActiveErrorLogWriter.WriteToLog(logfunction, "GetLicenseInfoUsers", myJsonResponse);
                            }
                        }
                        catch { }
                        // The users page is deserialized with its escape sequences kept intact.
                        rootObjforgetuser = Newtonsoft.Json.JsonConvert.DeserializeObject<RootObject>(myJsonResponse);
                        // Users are appended in page order. A page whose value list is null makes
                        // this foreach throw into the outer catch, which abandons the whole run.
                        foreach (var metaData in rootObjforgetuser.value)
                        {
                            try
                            {
                                lstadgetuser.Add(metaData);
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(logfunction, "GetLicenseInfoUsers", ex.Message);
                            }
                        }
                    } while (!string.IsNullOrEmpty(rootObjforgetuser.nextPage));

                    #region dbcheck

                    // Connection objects inherit Component.ToString, which includes the full type
                    // name. "system.data.oledb.oledbconnection" matches this test. The SQLite type
                    // name contains "sqliteconnection", which matches neither test, so SQLite
                    // falls through to the else branch.
                    if (settings.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection oledbcon1 = (OleDbConnection)settings;
                        // The fourth restriction slot filters on TABLE_TYPE = "TABLE", so views
                        // and system tables are not listed; column 2 of each schema row is
                        // TABLE_NAME.
                        string[] restrictions = new string[] { null, null, null, "TABLE" };
                        List<string> lstTableName = new List<string>();

                        foreach (DataRow dr in oledbcon1.GetSchema("Tables", restrictions).Rows)
                        {
                            try
                            {
                                lstTableName.Add(dr.ItemArray[2].ToString());
                            }
                            catch { }
                        }

                        // The column list starts with the fixed columns and adds each plan name
                        // once, in the order plans first appear. For example, plans PLAN_A,
                        // PLAN_B, PLAN_A give 7 + 2 = 9 columns. The name comparison is exact and
                        // case-sensitive.
                        lstTableNameinDb = constcolumn.ToList();

                        foreach (LicensePropertyBag metaData in lstservice)
                        {
                            if (!lstTableNameinDb.Contains(metaData.servicePlanName))
                            {
                                lstTableNameinDb.Add($"{metaData.servicePlanName}");
                            }
                        }

                        // The table is dropped and recreated on every run, so the stored matrix
                        // holds only the latest fetch and its columns always match the current
                        // plan list.
                        if (lstTableName.Contains("LicenseType_Users_Matrix_3"))
                        {
                            using (OleDbCommand dropcom = new OleDbCommand("drop table LicenseType_Users_Matrix_3", oledbcon1))
                            {
                                dropcom.ExecuteNonQuery();
                            }
                        }

                        string fldscombinecreate = string.Empty;
                        foreach (string header in lstTableNameinDb)
                        {
                            // Each pass prefixes ", " and a bracket-quoted name. For example,
                            // ["A", "B"] gives ", [A] LONGTEXT, [B] LONGTEXT". TrimStart(',') and
                            // Trim then leave "[A] LONGTEXT, [B] LONGTEXT".
                            fldscombinecreate = string.Format("{0}, {1} LONGTEXT", fldscombinecreate, QuoteIdentifier(header));
                        }
                        fldscombinecreate = fldscombinecreate.TrimStart(',');
                        fldscombinecreate = fldscombinecreate.Trim();
                        // Every column is long text and the table has no key, so duplicate user
                        // rows are accepted.
                        using (OleDbCommand mdbTableCreate = new OleDbCommand(string.Format("CREATE TABLE [LicenseType_Users_Matrix_3] ({0})", fldscombinecreate), oledbcon1))
                        {
                            mdbTableCreate.ExecuteNonQuery();
                        }
                    }
                    else if (settings.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection sqlcon = (SqlConnection)settings;
                        List<string> lstTableName = new List<string>();

                        // DBType 1 makes GetAllTableNamesinDB read sys.tables through this
                        // connection. It returns null when the connection is null or not open.
                        lstTableName = GetAllTableNamesinDB(sqlcon, null, null, 1);

                        lstTableNameinDb = constcolumn.ToList();

                        foreach (LicensePropertyBag metaData in lstservice)
                        {
                            if (!lstTableNameinDb.Contains(metaData.servicePlanName))
                            {
                                lstTableNameinDb.Add($"{metaData.servicePlanName}");
                            }
                        }

                        if (lstTableName.Contains("LicenseType_Users_Matrix_3"))
                        {
                            using (SqlCommand sqltablecmd = new SqlCommand("drop table LicenseType_Users_Matrix_3", sqlcon))
                            {
                                sqltablecmd.ExecuteNonQuery();
                            }
                        }

                        string fldscombinecreate = string.Empty;
                        foreach (string header in lstTableNameinDb)
                        {
                            // Same column builder as the OLE DB branch, with nvarchar(max) as the
                            // type of every column.
                            fldscombinecreate = string.Format("{0}, {1} nvarchar(max)", fldscombinecreate, QuoteIdentifier(header));
                        }


                        fldscombinecreate = fldscombinecreate.TrimStart(',');
                        fldscombinecreate = fldscombinecreate.Trim();
                        using (SqlCommand sqltablecmd = new SqlCommand(string.Format("CREATE TABLE [LicenseType_Users_Matrix_3] ({0})", fldscombinecreate), sqlcon))
                        {
                            sqltablecmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        SQLiteConnection sqlcon = (SQLiteConnection)settings;
                        List<string> lstTableName = new List<string>();
                        // DBType 2 lists tables from sqlite_master through this connection.
                        lstTableName = GetAllTableNamesinDB(null, null, sqlcon, 2);

                        lstTableNameinDb = constcolumn.ToList();

                        foreach (LicensePropertyBag metaData in lstservice)
                        {
                            if (!lstTableNameinDb.Contains(metaData.servicePlanName))
                            {
                                lstTableNameinDb.Add($"{metaData.servicePlanName}");
                            }
                        }

                        if (lstTableName.Contains("LicenseType_Users_Matrix_3"))
                        {
                            using (SQLiteCommand dropcom = new SQLiteCommand("drop table LicenseType_Users_Matrix_3", sqlcon))
                            {
                                dropcom.ExecuteNonQuery();
                            }
                        }

                        string fldscombinecreate = string.Empty;
                        foreach (string header in lstTableNameinDb)
                        {
                            // SQLite accepts nvarchar without a length and gives such columns text
                            // affinity.
                            fldscombinecreate = string.Format("{0}, {1} nvarchar", fldscombinecreate, QuoteIdentifier(header));
                        }

                        fldscombinecreate = fldscombinecreate.TrimStart(',');
                        fldscombinecreate = fldscombinecreate.Trim();
                        using (SQLiteCommand litecmd = new SQLiteCommand(string.Format("CREATE TABLE [LicenseType_Users_Matrix_3] ({0})", fldscombinecreate), sqlcon))
                        {
                            litecmd.ExecuteNonQuery();
                        }
                    }

                    // The in-memory table gets its columns in the same order as the CREATE TABLE
                    // statement, which lets the SQL Server bulk copy match columns by position.
                    DataTable insForLicensePer = insertDataForLicenseMatrixPerUser(constcolumn, lstTableNameinDb, lstservice, lstadgetuser, lstorginfo);
                    if (insForLicensePer.Rows.Count > 0)
                    {
                        // Rows are written only when at least one was built. Clear then empties
                        // the in-memory copy; the result returned comes from the database read
                        // below, not from this table.
                        Writetodb(insForLicensePer, settings);
                        insForLicensePer.Clear();
                    }
                    // The read-back tests the type names in a different order than the create
                    // step. It still picks the same backend, because no type name matches both
                    // tests.
                    if (settings.ToString().ToLower().Contains("sqlconnection"))
                    {
                        SqlConnection sqlcon = (SqlConnection)settings;
                        // Each getRecords helper closes the connection after filling, so the
                        // connection object is left closed when this method returns.
                        dataTable = getRecordsFromSql("[dbo].[LicenseType_Users_Matrix_3]", sqlcon, "");
                    }
                    else if (settings.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection oledbcon1 = (OleDbConnection)settings;
                        dataTable = getRecordsFromMdb("[LicenseType_Users_Matrix_3]", oledbcon1, "");
                    }
                    else
                    {
                        SQLiteConnection sqlcon = (SQLiteConnection)settings;
                        dataTable = getRecordsFromLiteLic("[LicenseType_Users_Matrix_3]", sqlcon, "");
                    }
                    #endregion

                    #endregion
                };
            }

            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logfunction, "LicenseMatrixTableCreate", Convert.ToString(ex.Message));
            }
            // This is the local table declared at the top, assigned only by the read-back, so any
            // exception earlier in the run leaves it empty.
            return dataTable;
        }

        /// <summary>
        /// Lists table names for one backend chosen by DBType: 0 reads the OLE DB schema, 1 reads
        /// SQL Server, 2 reads SQLite; only the matching connection argument is used. It returns
        /// null when DBType has another value, when that connection is null or not open, or when a
        /// failure occurs before the list is created. A failure in mid-read returns the names
        /// gathered so far.
        /// </summary>
        public static List<string> GetAllTableNamesinDB(SqlConnection connection, OleDbConnection oledbcon, SQLiteConnection sqliteConn, short DBType)
        {

            SqlCommand sqlcmd = null;
            SqlDataReader sqlreader = null;
            SQLiteDataReader sqlitereader = null;
            List<string> list = null;

            try
            {

                if (DBType == 0)
                {
                    if (oledbcon != null && (oledbcon.State == ConnectionState.Open))
                    {
                        DataTable tables = null;
                        tables = oledbcon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        list = new List<string>();
                        for (int i = 0; i < tables.Rows.Count; i++)
                        {
                            // Column positions are looked up by name through IndexOf, so the
                            // provider's column order does not matter; only rows typed "TABLE" are
                            // kept.
                            if (tables.Rows[i].ItemArray[tables.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE")
                            {
                                list.Add(tables.Rows[i].ItemArray[tables.Columns.IndexOf("TABLE_NAME")].ToString());
                            }
                        }
                    }
                }
                else if (DBType == 1)
                {
                    if (connection != null && (connection.State == ConnectionState.Open))
                    {
                        // sys.tables returns bare names without schema, so a same-named table in
                        // any schema of the current database satisfies the caller's Contains
                        // check.
                        sqlcmd = new SqlCommand("SELECT name FROM SYS.TABLES", connection);
                        sqlreader = sqlcmd.ExecuteReader();
                        // Disposing the command does not close the reader, which stays usable
                        // until the finally block closes it.
                        sqlcmd.Dispose();
                        list = new List<string>();
                        while (sqlreader.Read())
                        {
                            list.Add(sqlreader[0].ToString());
                        }
                    }
                }
                else if (DBType == 2)
                {
                    if (sqliteConn != null && (sqliteConn.State == ConnectionState.Open))
                    {
                        // Type 'table' also covers internal tables such as sqlite_sequence when
                        // present; ORDER BY 1 sorts by name.
                        SQLiteCommand sqlitecmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY 1", sqliteConn);
                        sqlitereader = sqlitecmd.ExecuteReader();
                        sqlitecmd.Dispose();
                        list = new List<string>();

                        while (sqlitereader.Read())
                        {
                            list.Add(sqlitereader[0].ToString());
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("licensematrix", "GetAllTableNamesinDB()", Convert.ToString(ex.Message));
            }
            finally
            {
                // Readers are closed here on every path. A SqlConnection without multiple active
                // result sets allows only one open reader, so an open reader would block the
                // caller's drop and create commands on the same connection.
                if (sqlreader != null)
                {
                    sqlreader.Close();
                    sqlreader = null;
                }
                if (sqlitereader != null)
                {
                    sqlitereader.Close();
                    sqlitereader = null;
                }
                if (sqlcmd != null)
                {
                    sqlcmd.Dispose();
                    sqlcmd = null;
                }
            }

            return list;
        }
        /// <summary>
        /// Writes every row of dataTable into LicenseType_Users_Matrix_3 on the connection passed
        /// as settings, and does nothing for zero rows. On OLE DB and SQLite each row is its own
        /// INSERT, and a failing row is logged while the rest still go in. On SQL Server the rows
        /// go in as one bulk copy.
        /// </summary>
        private void Writetodb(DataTable dataTable, object settings)
        {
            try
            {
                if (dataTable.Rows.Count > 0)
                {
                    if (settings.ToString().ToLower().Contains("sqlconnection"))
                    {
                        // SqlBulkCopy has no column mappings here, so it matches source and
                        // destination columns by ordinal. This holds only while the DataTable
                        // columns are created in the same order as the CREATE TABLE columns.
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)settings))
                        {
                            // Rows are sent to the server in batches of 100, and a timeout of 0
                            // removes the time limit on the copy.
                            bulkCopy.BatchSize = 100;
                            bulkCopy.BulkCopyTimeout = 0;
                            bulkCopy.DestinationTableName = $"LicenseType_Users_Matrix_3";
                            bulkCopy.WriteToServer(dataTable);
                        }
                    }
                    else if (settings.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection mdbCon = (OleDbConnection)settings;
                        foreach (DataRow dr in dataTable.Rows)
                        {
                            try
                            {
                                // The statement text is rebuilt for every row, although it comes
                                // out identical each time; only the parameter values differ.
                                StringBuilder sbQuery = new StringBuilder();
                                sbQuery.Append(string.Format("INSERT INTO [{0}] ", $"LicenseType_Users_Matrix_3"));
                                sbQuery.Append("(");
                                foreach (DataColumn col in dataTable.Columns)
                                {
                                    try
                                    {
                                        sbQuery.Append(string.Format("{0}, ", QuoteIdentifier(col.ColumnName)));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(logfunction, "Writetodb", Convert.ToString(ex.Message));
                                    }
                                }
                                // Remove(Length - 2, 1) deletes the comma of the trailing ", " and
                                // leaves the space. For example, "([A], [B], " becomes "([A], [B]
                                // " before ")" is appended.
                                sbQuery.Remove(sbQuery.Length - 2, 1);
                                sbQuery.Append(")");
                                sbQuery.Append(" VALUES (");
                                List<object> values = new List<object>();
                                foreach (DataColumn col in dataTable.Columns)
                                {
                                    values.Add(GetParameterValue(dr, col));
                                    // OLE DB binds ? markers by position, so the values must be
                                    // added in column order, which this single loop keeps.
                                    sbQuery.Append("?, ");
                                }
                                sbQuery.Remove(sbQuery.Length - 2, 1);
                                string sfinalqr = sbQuery.Append(")").ToString();
                                using (OleDbCommand cmdto = new OleDbCommand(sfinalqr, mdbCon))
                                {
                                    for (int p = 0; p < values.Count; p++)
                                    {
                                        // The OLE DB provider ignores these parameter names and
                                        // binds strictly in the order the values are added.
                                        cmdto.Parameters.AddWithValue("@p" + p, values[p]);
                                    }
                                    cmdto.ExecuteNonQuery();
                                }
                            }
                            catch (Exception est)
                            {
                                ActiveErrorLogWriter.WriteToLog(logfunction, "Writetodb", Convert.ToString(est.Message));
                            }
                        }
                    }
                    else
                    {
                        SQLiteConnection liteConnection = (SQLiteConnection)settings;
                        foreach (DataRow dr in dataTable.Rows)
                        {
                            try
                            {
                                StringBuilder sbQuery = new StringBuilder();
                                sbQuery.Append(string.Format("INSERT INTO [{0}] ", $"LicenseType_Users_Matrix_3"));
                                sbQuery.Append("(");
                                foreach (DataColumn col in dataTable.Columns)
                                {
                                    try
                                    {
                                        sbQuery.Append(string.Format("{0}, ", QuoteIdentifier(col.ColumnName)));
                                    }
                                    catch (Exception ex)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(logfunction, "Writetodb", Convert.ToString(ex.Message));
                                    }
                                }
                                sbQuery.Remove(sbQuery.Length - 2, 1);
                                sbQuery.Append(")");
                                sbQuery.Append(" VALUES (");
                                List<object> values = new List<object>();
                                foreach (DataColumn col in dataTable.Columns)
                                {
                                    // SQLite uses named markers numbered from values.Count before
                                    // each Add, so the marker @p0 lines up with the parameter
                                    // named "@p" + 0 added below, and so on for every column.
                                    sbQuery.Append(string.Format("@p{0}, ", values.Count));
                                    values.Add(GetParameterValue(dr, col));
                                }
                                sbQuery.Remove(sbQuery.Length - 2, 1);
                                string sfinalqr = sbQuery.Append(")").ToString();
                                using (SQLiteCommand cmdto = new SQLiteCommand(sfinalqr, liteConnection))
                                {
                                    for (int p = 0; p < values.Count; p++)
                                    {
                                        cmdto.Parameters.AddWithValue("@p" + p, values[p]);
                                    }
                                    cmdto.ExecuteNonQuery();
                                }
                            }
                            catch (Exception est)
                            {
                                ActiveErrorLogWriter.WriteToLog(logfunction, "Writetodb", Convert.ToString(est.Message));
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logfunction, "WriteToDb", Convert.ToString(ex.Message));
            }
        }
        /// <summary>
        /// Bracket-quotes an identifier and doubles any closing bracket inside it. For example,
        /// "Plan]X" becomes "[Plan]]X]". Access, SQL Server and SQLite all accept bracket quoting.
        /// A null name throws NullReferenceException.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Maps null, DBNull and any value whose text is empty to DBNull.Value, so an empty cell is
        /// stored as NULL rather than as an empty string; every other value passes through
        /// unchanged. For example, a user with no usage location gets NULL in Usage Location.
        /// </summary>
        private static object GetParameterValue(DataRow dr, DataColumn col)
        {
            object val = dr[col];
            if (val == null || val == DBNull.Value || val.ToString() == "")
                return DBNull.Value;
            return val;
        }

        public static string progressText = "Processing...";
        /// <summary>
        /// Builds one row per user per subscribed SKU, so 3 users and 4 SKUs give 12 rows, even for
        /// users who hold none of those SKUs. existTableNames holds the fixed columns and
        /// columnNames the full column list. lstlicenseuser is the flattened SKU and plan list,
        /// lstadgetuser the users, and lstorgnsinfo the SKUs.
        /// </summary>
        private DataTable insertDataForLicenseMatrixPerUser(string[] existTableNames, List<string> columnNames, List<LicensePropertyBag> lstlicenseuser, List<PropertyBag> lstadgetuser, List<SubscribedSkus> lstorgnsinfo)
        {
            DataTable dataTableRef = new DataTable();
            // Except yields the plan columns: the distinct names in columnNames that are not fixed
            // columns, in first-seen order. The query is lazy and is evaluated again for every
            // row.
            IEnumerable<string> arrayAssignedLicenses = columnNames.Except(existTableNames.ToList());

            try
            {
                // Columns added by name alone are typed string, so every cell below holds text.
                foreach (string existTableName in columnNames)
                {
                    dataTableRef.Columns.Add(existTableName);
                }

                int i = 0;
                foreach (PropertyBag adObject in lstadgetuser)
                {
                    try
                    {

                        List<AssignedPlans> assignedPlans = new List<AssignedPlans>();
                        List<string> assignedlstpals = new List<string>();
                        try
                        {
                            // Collects the SKU ids of the user's assigned licenses by reparsing
                            // each item's text as JSON. A failure is logged and keeps the ids read
                            // so far; plans that come from SKUs missing from this list are ignored
                            // below.
                            foreach (object plan in (List<object>)adObject.assignedLicenses)
                            {
                                dynamic skuidplan = Newtonsoft.Json.Linq.JObject.Parse(plan.ToString());
                                assignedlstpals.Add(skuidplan.skuId.Value);
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(logfunction, "licensematrixcollection - getparentlicense", ex.Message);
                        }

                        // Each plan the user is assigned is matched to every subscribed SKU plan
                        // with the same servicePlanId, and a match is kept only if the user holds
                        // that SKU. A plan id shared by two SKUs the user holds gives two entries.
                        // Each entry takes capabilityStatus from the SKU-level bag, not from the
                        // user's plan JSON.
                        foreach (object plan in (List<object>)adObject.assignedPlans)
                        {
                            try
                            {
                                dynamic planObject = Newtonsoft.Json.Linq.JObject.Parse(plan.ToString());
                                string planId = planObject.servicePlanId;

                                foreach (LicensePropertyBag subscribedServicePlan in lstlicenseuser.Cast<LicensePropertyBag>().Where(x => x.servicePlanId == planId).ToList())
                                {
                                    try
                                    {
                                        if (assignedlstpals.Contains(subscribedServicePlan.skuId))
                                        {
                                            AssignedPlans assingned = new AssignedPlans();
                                            assingned.capabilityStatus = subscribedServicePlan.capabilityStatus;
                                            assingned.service = subscribedServicePlan.servicePlanName;
                                            assingned.servicePlanId = subscribedServicePlan.servicePlanId;
                                            assingned.skuId = subscribedServicePlan.skuId;
                                            assignedPlans.Add(assingned);
                                        }
                                    }
                                    catch (Exception tete)
                                    {
                                        ActiveErrorLogWriter.WriteToLog(logfunction, "licensematrixcollection - 1", tete.Message);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(logfunction, "licensematrixcollection - 2", ex.Message);
                            }
                        }

                        // One row per tenant SKU for this user; i counts the rows built across all
                        // users.
                        foreach (SubscribedSkus orgInfo in lstorgnsinfo)
                        {
                            i++;
                            DataRow dataRow = dataTableRef.NewRow();
                            dataRow[this.constcolumn[0]] = adObject.displayName;
                            dataRow[this.constcolumn[1]] = adObject.givenName;
                            dataRow[this.constcolumn[2]] = adObject.surname;
                            dataRow[this.constcolumn[3]] = adObject.userPrincipalName;
                            // Licensed reads "Yes" whenever the user has any assigned license,
                            // whatever the row's SKU. If assignedLicenses is not a List<object>,
                            // this cast throws and the outer per-user catch drops the user
                            // entirely.
                            if (((List<object>)adObject.assignedLicenses).Count > 0)
                            {
                                dataRow[this.constcolumn[4]] = "Yes";
                            }
                            else
                            {
                                dataRow[this.constcolumn[4]] = "No";
                            }
                            dataRow[this.constcolumn[5]] = adObject.usageLocation;
                            // Assigned License holds the row's SKU part number, which need not be
                            // a SKU this user holds.
                            dataRow[this.constcolumn[6]] = orgInfo.skuPartNumber;


                            foreach (string otherfld in arrayAssignedLicenses)
                            {
                                // A cell takes the first match for the row's SKU and this plan
                                // name. Status "Enabled" gives "Enabled", "PendingInput" gives
                                // "Pending Input", and any other status or no match gives
                                // "Disabled". For example, if the user holds SKU S with plan P and
                                // S's status is "Suspended", the P cell in S's row reads
                                // "Disabled".
                                IEnumerable<AssignedPlans> asignedPlans = assignedPlans.Cast<AssignedPlans>().Where(x => x.skuId == orgInfo.skuId && x.service == otherfld);
                                if (asignedPlans.ToList().Count > 0)
                                {
                                    if (asignedPlans.ToList()[0].capabilityStatus == "Enabled")
                                    {
                                        dataRow[otherfld] = "Enabled";
                                    }
                                    else if (asignedPlans.ToList()[0].capabilityStatus == "PendingInput")
                                    {
                                        dataRow[otherfld] = "Pending Input";
                                    }
                                    else
                                    dataRow[otherfld] = "Disabled";
                                }
                                else
                                dataRow[otherfld] = "Disabled";

                            }
                            dataTableRef.Rows.Add(dataRow);
                            // AcceptChanges marks each row Unchanged. Writetodb still writes every
                            // row, because it iterates Rows directly and the bulk copy overload it
                            // uses takes all rows.
                            dataTableRef.AcceptChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A user that throws is logged and skipped, but any rows already added for
                        // that user stay in the table.
                        ActiveErrorLogWriter.WriteToLog(logfunction, "licensematrixdatacollection", ex.Message);
                    }
                };
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(logfunction, "licensematrixdatacollection", Convert.ToString(ex.Message));
            }
            return dataTableRef;
        }

        /// <summary>
        /// Resolves the application's data folder. When settings.xml is absent from the config
        /// folder under CommonApplicationData, it uses a folder under CommonDocuments; otherwise it
        /// uses the Location child of the AppdataFolder elements. The config folder and the result
        /// folder are created when missing, and an empty string is returned if a failure occurs
        /// before a folder is chosen.
        /// </summary>
        public static string getLogFOlder()
        {
            string logFolder = string.Empty;
            try
            {
                string folder_xmlconfig = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(folder_xmlconfig))
                    Directory.CreateDirectory(folder_xmlconfig);
                string data = string.Format("{0}\\settings.xml", folder_xmlconfig);
                if (!File.Exists(data))
                {
                    logFolder = string.Format("{0}\\{1}", System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Every AppdataFolder element is visited and later ones overwrite earlier
                    // ones, so the last readable Location wins. An element without Location
                    // throws, is logged, and keeps the previous value.
                    foreach (XElement current in XDocument.Load(data).Descendants((XName)"AppdataFolder"))
                    {
                        try
                        {
                            logFolder = current.Element((XName)"Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", Convert.ToString(ex.Message));
                        }
                    }
                }
                if (!Directory.Exists(logFolder))
                    Directory.CreateDirectory(logFolder);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", Convert.ToString(ex.Message));
            }
            return logFolder;
        }

        /// <summary>
        /// Fills a table with SELECT * from tableName, where an empty strWhereClause means no
        /// filter. tableName is inserted into the SQL text as given, so callers pass names already
        /// bracketed, such as "[dbo].[LicenseType_Users_Matrix_3]". The connection is closed after
        /// the fill, and a failure is logged while the table filled so far is returned.
        /// </summary>
        private DataTable getRecordsFromSql(string tableName, SqlConnection connection, string strWhereClause)
        {
            DataTable dtResult = new DataTable();
            string strSYN = string.Empty;
            try
            {
                if (strWhereClause != "")
                {
                    strSYN = string.Format(" AND {0}", strWhereClause);
                }
                string strQuery = string.Empty;
                if (strWhereClause != "")
                {
                    strQuery = string.Format("SELECT * FROM {0} where {1}", tableName, strSYN);
                }
                else
                    strQuery = string.Format("SELECT * FROM {0}", tableName);
                // CommandTimeout 0 removes the time limit, so a large matrix read is not cut off.
                SqlDataAdapter da = new SqlDataAdapter(new SqlCommand(strQuery, connection)
                {
                    CommandTimeout = 0
                });
                da.Fill(dtResult);
                connection.Close();
                da.Dispose();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", Convert.ToString(ex.Message));
            }
            return dtResult;
        }
        /// <summary>
        /// Same read as getRecordsFromSql for an OLE DB connection: a non-empty clause is placed
        /// verbatim after "where", the command has no timeout, and the connection is closed after
        /// the fill.
        /// </summary>
        private DataTable getRecordsFromMdb(string tableName, OleDbConnection myConnection, string strWhereClause)
        {
            DataTable dtResult = new DataTable();
            string strSYN = string.Empty;
            try
            {
                if (strWhereClause != "")
                {
                    strSYN = string.Format("{0}", strWhereClause);
                }
                string strQuery = string.Empty;
                if (strWhereClause != "")
                {
                    strQuery = string.Format("SELECT * FROM {0} where {1}", tableName, strSYN);
                }
                else
                    strQuery = string.Format("SELECT * FROM {0}", tableName);
                OleDbDataAdapter da = new OleDbDataAdapter(new OleDbCommand(strQuery, myConnection)
                {
                    CommandTimeout = 0
                });
                da.Fill(dtResult);
                myConnection.Close();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", Convert.ToString(ex.Message));
            }
            return dtResult;
        }
        /// <summary>
        /// Same read for a SQLite connection: a non-empty clause follows "where" verbatim, and the
        /// connection is closed once the table is filled.
        /// </summary>
        private DataTable getRecordsFromLiteLic(string tableName, SQLiteConnection myConnection, string strWhereClause)
        {
            DataTable dtResult = new DataTable();
            string strSYN = string.Empty;
            try
            {
                if (strWhereClause != "")
                {
                    strSYN = string.Format("{0}", strWhereClause);
                }
                string strQuery = string.Empty;
                if (strWhereClause != "")
                {
                    strQuery = string.Format("SELECT * FROM {0} where {1}", tableName, strSYN);
                }
                else
                    strQuery = string.Format("SELECT * FROM {0}", tableName);
                SQLiteDataAdapter da = new SQLiteDataAdapter(new SQLiteCommand(strQuery, myConnection)
                {
                    CommandTimeout = 0
                });
                da.Fill(dtResult);
                myConnection.Close();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("licensematrix", "getRecordsFromLiteLic", Convert.ToString(ex.Message));
            }
            return dtResult;
        }
        /// <summary>
        /// Converts text to a value for the .NET type named by fullName, after doubling single
        /// quotes. A null maps to the matching SqlTypes Null, or to TimeSpan.Zero for TimeSpan.
        /// Integer, decimal, double and boolean types return typed values; dates return unquoted
        /// "yyyy-MM-dd HH:mm:ss" text; most other types return quoted literal text. A failed
        /// conversion is logged and returns the quote-escaped input.
        /// </summary>
        private object ConvertValueToDbType(string value, string fullName)
        {
            object sValue;

            try
            {
                if (value != null)
                {
                    // Doubling single quotes keeps a value usable inside a SQL literal; for
                    // example, "O'Neil" becomes "O''Neil" and, through the default case,
                    // "'O''Neil'".
                    if (value.Contains("'"))
                    {
                        value = value.Replace("'", "''");
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", Convert.ToString(ex.Message));
            }
            sValue = value;
            try
            {
                switch (fullName)
                {
                    case "System.Int64":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            if (value.Contains(','))
                                value = value.Replace(",", "");
                            if (value.Contains('.'))
                                value = value.Replace(".", "");
                            sValue = Convert.ToInt64(value);
                        }
                        break;
                    case "System.Byte[]":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // Bytes come from the ASCII encoding of the text and are returned as a
                            // quoted hex string; for example, "AB" becomes "'4142'".
                            sValue = Encoding.ASCII.GetBytes(value);
                            sValue = string.Format("'{0}'", BitConverter.ToString((byte[])sValue).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // The words yes and no and the digits 1 and 0 are mapped, ignoring
                            // case, before Convert.ToBoolean; for example, "Yes" gives true. Any
                            // other text that is not true or false throws, and the escaped input
                            // is returned instead.
                            if (value.ToLower() == "yes")
                                value = "true";
                            if (value.ToLower() == "no")
                                value = "false";
                            if (value.ToLower() == "1")
                                value = "true";
                            if (value.ToLower() == "0")
                                value = "false";
                            sValue = Convert.ToBoolean(value);
                        }
                        break;
                    case "System.DateTime":
                        if (value != null)
                        {
                            // The date is parsed with the invariant culture and reformatted as
                            // text without quotes; for example, "03/04/2021 5:06 PM" parses
                            // month-first and becomes "2021-03-04 17:06:00".
                            sValue = Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            sValue = string.Format("{0}", sValue);
                        }
                        else
                        {
                            sValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        break;
                    case "System.DateTimeOffset":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            sValue = Convert.ToDateTime(value, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            sValue = string.Format("{0}", sValue);
                        }
                        break;
                    case "System.Decimal":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Commas are stripped as thousands separators before an invariant
                            // parse; for example, "1,234.50" gives 1234.50m.
                            if (value.Contains(','))
                                value = value.Replace(",", "");
                            sValue = Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (value.Contains(','))
                                value = value.Replace(",", "");
                            sValue = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            if (value.Contains(','))
                                value = value.Replace(",", "");
                            if (value.Contains('.'))
                                value = value.Replace(".", "");
                            sValue = Convert.ToInt32(value);
                        }
                        break;
                    case "System.Single":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            sValue = Convert.ToSingle(value);
                            sValue = string.Format("'{0}'", sValue);
                        }
                        break;
                    case "System.Int16":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (value.Contains(','))
                                value = value.Replace(",", "");
                            if (value.Contains('.'))
                                value = value.Replace(".", "");
                            sValue = Convert.ToInt16(value);
                        }
                        break;
                    case "System.TimeSpan":
                        if (value == null)
                        {
                            sValue = TimeSpan.Zero;
                        }
                        else
                        {
                            sValue = TimeSpan.Parse(value);
                            sValue = string.Format("'{0}'", sValue);
                        }
                        break;
                    case "System.Byte":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            sValue = Convert.ToByte(value);
                            sValue = string.Format("'{0}'", sValue);
                        }
                        break;
                    case "System.Guid":
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            sValue = Guid.Parse(value);
                            sValue = string.Format("'{0}'", sValue);
                        }
                        break;
                    default:
                        if (value == null)
                        {
                            sValue = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            sValue = value;
                            // Text of any type not listed above is returned wrapped in single
                            // quotes.
                            sValue = string.Format("'{0}'", sValue);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // A conversion failure leaves sValue as the quote-escaped input string, so the
                // caller gets text rather than the requested type.
                ActiveErrorLogWriter.WriteToLog("getconfiguration", "ConvertValueToDbType", Convert.ToString(ex.Message));
            }
            return sValue;
        }

        /// <summary>
        /// Returns true when WebProxy.GetDefaultProxy reports a proxy address. With no proxy
        /// configured, Address is null, reading AbsoluteUri throws, and the catch yields false.
        /// </summary>
        private bool CheckIpdesktopConnected()
        {
            bool IsConnected = false;
            try
            {
                if ((WebProxy.GetDefaultProxy()).Address.AbsoluteUri != string.Empty)
                {
                    IsConnected = true;
                }
            }
            catch (Exception)
            {
                IsConnected = false;
            }
            return IsConnected;
        }
    }
}
