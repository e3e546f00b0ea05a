/*
 * Reads database connection settings from the tblSQLServerSettings table of an XML file, fetches
 * the password for the stored user name from ProfileManager, and opens a matching connection.
 * GetSqlServerSettingsFromXML fills its ref parameters from the rows, derives the database name
 * from the tenant and an .mdb path under the log folder, and passes everything to OpenConnection.
 * OpenConnection returns an open OleDbConnection, SqlConnection or SQLiteConnection typed as
 * object, or null when it fails or the type matches no branch. Errors are logged rather than
 * thrown, so callers must test for null, cast the result and close it themselves.
 */
namespace SPOnlineReporter
{
    using MailSuite.Support;
    using System;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SQLite;
    using System.Data.SqlClient;
    using System.IO;
    using System.Net;
    using Pelvera.Office.Application.Logging;

    /// <summary>
    /// Implements the database settings
    /// </summary>
    public class DatabaseSettings
    {
        /// <summary>
        /// Gets the SQL server setting from XML file
        /// </summary>
        /// <param name="XMLFilePath">XML file path to get the SQL server setting</param>
        /// <param name="Authenticationmode">SQL server authentication mode</param>
        /// <param name="ServerName">Database connection server name</param>
        /// <param name="UserName">SQL server username</param>
        /// <param name="Password">SQL server password</param>
        /// <param name="DBType">Database type (ACCESS / SQL / SQLITE)</param>
        /// <returns>Returns the connection</returns>
        public object GetSqlServerSettingsFromXML(string XMLFilePath, ref short Authenticationmode, ref string ServerName, ref string UserName, ref string Password, ref short DBType, string tenantName)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable("tblSQLServerSettings");
            object connection = null;
            string DBName = Common.GetReportDataBaseName(tenantName, "");
            DataColumn newcol = new DataColumn("DBType");
            dt.Columns.Add(newcol);
            newcol = new DataColumn("SqlServerName");
            dt.Columns.Add(newcol);
            newcol = new DataColumn("AuthenticationMode");
            dt.Columns.Add(newcol);
            newcol = new DataColumn("UserName");
            dt.Columns.Add(newcol);
            try
            {
                // When the file is missing, the method returns null and leaves every ref parameter
                // as the caller passed it.
                if (File.Exists(XMLFilePath))
                {
                    ds.ReadXml(XMLFilePath);
                    dt = ds.Tables["tblSQLServerSettings"];
                    if ((dt != null) && (dt.Rows.Count > 0))
                    {
                        ProfileManager profMang = new ProfileManager();
                        // Each row overwrites the ref parameters, so with several rows the values
                        // of the last one are used to connect.
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Any value other than "0" or "1", including an empty cell, is treated
                            // as type 2.
                            if (dr["DBType"].ToString() == "0")
                                DBType = 0;
                            else if (dr["DBType"].ToString() == "1")
                                DBType = 1;
                            else
                                DBType = 2;

                            ServerName = dr["SqlServerName"].ToString();

                            // Only "0" selects integrated security; any other text selects mode 1,
                            // the user name and password login.
                            if (dr["AuthenticationMode"].ToString() == "0")
                                Authenticationmode = 0;
                            else
                                Authenticationmode = 1;

                            UserName = dr["UserName"].ToString();

                            // Without a stored profile for this user name, Password keeps whatever
                            // value the caller passed in.
                            if (profMang.IsProfileExists(UserName))
                            {
                                System.Net.NetworkCredential networkCredential = profMang.GetNetworkCredential(UserName);
                                Password = networkCredential.Password;
                                networkCredential = null;
                            }
                        }
                        // Filled by the out parameters of OpenConnection, which sets them all to
                        // null first.
                        SqlConnection cn;
                        OleDbConnection oleDbConnection;
                        SQLiteConnection sqliteConnection;
                        string inventoryPath = GetInventory.getLogFOlder();
                        // With a log folder of C:\Logs and tenant t1 this gives C:\Logs\DB\t1.mdb;
                        // the SQLite branch later derives its own path from it.
                        string filePath = string.Format(@"{0}\{1}\{2}.mdb", inventoryPath, "DB", tenantName);
                        connection = OpenConnection(ServerName, UserName, Password, Authenticationmode, DBName, out cn, out oleDbConnection, out sqliteConnection, DBType, "DatabaseSettings", filePath);
                        profMang = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here leaves connection null unless OpenConnection had already
                // returned, since OpenConnection catches and logs its own errors.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "GetSqlServerSettingsFromXML", ex.Message);
            }
            finally
            {
                // Both objects are disposed only when the table lookup produced a table.
                if (dt != null)
                {
                    dt.Dispose();
                    ds.Dispose();
                }
            }
            return connection;
        }

        /// <summary>
        /// Opens the connection
        /// </summary>
        /// <param name="ServerName">Database server</param>
        /// <param name="UserName">SQL server username</param>
        /// <param name="Password">SQL server password</param>
        /// <param name="mode">SQL server authentication mode</param>
        /// <param name="DBName">Database name</param>
        /// <param name="cn">SQL connection</param>
        /// <returns>Returns the connection object</returns>
        private object OpenConnection(string ServerName, string UserName, string Password, short mode, string DBName, out SqlConnection cn, out OleDbConnection oleDbConnection, out SQLiteConnection sqliteConnection, short DBType = 0, string logFileName = "", string filePath = "")
        {
            // The out parameters must be assigned before any return; only the one matching the
            // opened type is set afterwards, and the other two stay null.
            cn = null;
            oleDbConnection = null;
            sqliteConnection = null;
            try
            {
                if (DBType == (short)DatabaseType.MSAccess)
                {
                    oleDbConnection = new OleDbConnection();
                    oleDbConnection.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filePath;
                    oleDbConnection.Open();
                    return oleDbConnection;
                }
                else if (DBType == (short)DatabaseType.MSSqlServer)
                {
                    // Mode 0 connects with Windows integrated security; mode 1 uses a SQL login,
                    // and any other mode leaves cn null, so null is returned.
                    if (mode == 0)
                    {
                        cn = new SqlConnection("Data Source=" + ServerName + ";Initial catalog=" + DBName + ";MultipleActiveResultSets= TRUE;Integrated Security=True");
                        cn.Open();
                    }
                    else if (mode == 1)
                    {
                        // The builder quotes values that contain separators such as ';', and the
                        // null checks supply empty strings because its setters reject null.
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                        builder.DataSource = ServerName ?? string.Empty;
                        builder.InitialCatalog = DBName ?? string.Empty;
                        builder.MultipleActiveResultSets = true;
                        builder.UserID = UserName ?? string.Empty;
                        builder.Password = Password ?? string.Empty;
                        cn = new SqlConnection(builder.ConnectionString);
                        cn.Open();
                    }
                    return cn;
                }
                else if (DBType == (short)DatabaseType.SQLite)
                {
                    // The SQLite file sits beside the Access one with only the extension changed,
                    // so ...\DB\t1.mdb becomes ...\DB\t1.sqlite.
                    filePath = filePath.Replace(".mdb", ".sqlite");
                    sqliteConnection = new SQLiteConnection(string.Format("Data Source={0};Version=3;datetimeformat=CurrentCulture",filePath));
                    sqliteConnection.Open();
                    return sqliteConnection;
                }
                // A DBType matching none of the three enum values yields null without logging.
                return null;
            }
            catch (Exception ex)
            {
                // The log name joins "MainWindow" with the caller's suffix, giving
                // "MainWindowDatabaseSettings" for calls from GetSqlServerSettingsFromXML.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow" + logFileName, "OpenConnection()", ex.Message);
                return null;
            }
        }
    }
}
