/*
 * Reads database connection settings from an XML file and opens a live connection of the
 * configured type. GetSqlServerSettingsFromXML loads the tblSQLServerSettings table and copies the
 * database type, server, authentication mode and user name into its ref parameters. If a stored
 * profile exists for that user name, it also takes the password from that profile. It builds a
 * per-tenant Access file path under the log folder, then passes everything to OpenSQLConnection,
 * which opens an Access, SQLite or SQL Server connection. Errors are logged rather than thrown, so
 * callers see null when no connection was opened.
 */
using System;
using System.Data;
using System.Net;
using Pelvera.Office.Application.Logging;

namespace LicenseManager
{
    public class DatabaseSettings
    {
        /// <summary>
        /// The ref parameters return the settings actually used. The result is the open connection
        /// as object, or null when the file is missing, the table is absent or empty, or any step
        /// fails.
        /// </summary>
        public object GetSqlServerSettingsFromXML(string XMLFilePath, ref short Authenticationmode, ref string ServerName, ref string UserName, ref string Password, ref short DBType,string tenantText,string sqlDBName)
        {
            DataSet dsSqlServerXML = new DataSet();
            // This schema only matters when the file is missing; otherwise ReadXml's loaded table
            // replaces this reference.
            DataTable dtSqlServer = new DataTable("tblSQLServerSettings");

            object SqlDBConnection = null;

            DataColumn cdType = new DataColumn("DBType");
            dtSqlServer.Columns.Add(cdType);

            cdType = new DataColumn("SqlServerName");
            dtSqlServer.Columns.Add(cdType);

            cdType = new DataColumn("AuthenticationMode");
            dtSqlServer.Columns.Add(cdType);

            cdType = new DataColumn("UserName");
            dtSqlServer.Columns.Add(cdType);

            try
            {
                if (System.IO.File.Exists(XMLFilePath))
                {
                    dsSqlServerXML.ReadXml(XMLFilePath);
                    dtSqlServer = dsSqlServerXML.Tables["tblSQLServerSettings"];
                    if (dtSqlServer != null)
                    {
                        if (dtSqlServer.Rows.Count > 0)
                        {
                            ProfileManager profilemanager = new ProfileManager();

                            // Each row overwrites the ref outputs, so with several rows the last
                            // row's values are the ones used to connect.
                            foreach (System.Data.DataRow r in dtSqlServer.Rows)
                            {
                                // The text is compared, not parsed: "0" gives 0, "1" gives 1, and
                                // anything else, including an empty cell, gives 2.
                                if (r["DBType"].ToString() == "0")
                                    DBType = 0;
                                else if (r["DBType"].ToString() == "1")
                                    DBType = 1;
                                else
                                    DBType = 2;
                                ServerName = r["SqlServerName"].ToString();
                                // Only "0" selects Windows integrated security in
                                // OpenSQLConnection; any other text selects a SQL login with user
                                // name and password.
                                if (r["AuthenticationMode"].ToString() == "0")
                                    Authenticationmode = Convert.ToInt16(0);
                                else
                                    Authenticationmode = Convert.ToInt16(1);

                                UserName = r["UserName"].ToString();
                                // Without a stored profile, Password keeps whatever value the
                                // caller passed in, and that value is used for a SQL login.
                                if (profilemanager.IsProfileExists(UserName))
                                {
                                    NetworkCredential cred = (System.Net.NetworkCredential)profilemanager.GetNetworkCredential(UserName);
                                    Password = cred.Password;
                                    cred = null;
                                }
                            }

                            System.Data.SqlClient.SqlConnection conn;
                            System.Data.OleDb.OleDbConnection oconn;
                            System.Data.SQLite.SQLiteConnection SQlitedb;

                            string Location = LicenseManager.frmLicenses.getLogFOlder();
                            // For example, with log folder L and tenant T this gives L\DB\T.mdb.
                            // It is used for Access, and after an extension swap for SQLite.
                            string accesedblocation = string.Format("{0}\\{1}\\{2}.mdb", Location, "DB", tenantText);

                            // Only the connection of the chosen type is opened and returned.
                            SqlDBConnection = OpenSQLConnection(ServerName, UserName, Password, Authenticationmode, sqlDBName, out conn, out oconn, out SQlitedb, DBType, "DatabaseSettings", accesedblocation);
                            profilemanager = null;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under the name MainWindow; the method then returns whatever
                // connection had already been assigned, normally null.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "GetSqlServerSettingsFromXML", ex.Message);
            }
            finally
            {
                if (dtSqlServer != null)
                {
                    dtSqlServer.Dispose();
                    dsSqlServerXML.Dispose();
                }
            }

            return SqlDBConnection;
        }
        /// <summary>
        /// Sets at most one out parameter to an open connection of the kind DBType selects and
        /// returns that same object; the other two stay null. The caller owns the returned
        /// connection and must close it.
        /// </summary>
        public object OpenSQLConnection(string ServerName, string UserName, string Password, short SqlAuthentication, string databaseName, out System.Data.SqlClient.SqlConnection connection, out System.Data.OleDb.OleDbConnection oledbconnection, out System.Data.SQLite.SQLiteConnection m_dbConnection, short DBType = 0, string callingFunction = "", string accessdblocation = "")
        {
            connection = null;
            oledbconnection = null;
            m_dbConnection = null;

            try
            {
                if (DBType == (short)MailSuite.Support.DBType.Access)
                {
                    oledbconnection = new System.Data.OleDb.OleDbConnection();
                    oledbconnection.ConnectionString = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + accessdblocation;
                    oledbconnection.Open();
                    return oledbconnection;
                }
                else if (DBType == (short)MailSuite.Support.DBType.SQLite)
                {
                    // The SQLite file shares the Access file's base name, so T.mdb becomes
                    // T.sqlite. Every ".mdb" in the path is replaced.
                    accessdblocation = accessdblocation.Replace(".mdb", ".sqlite");
                    m_dbConnection = new System.Data.SQLite.SQLiteConnection(string.Format("Data Source={0};Version=3;datetimeformat=CurrentCulture", accessdblocation));
                    m_dbConnection.Open();
                    return m_dbConnection;
                }
                else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    // An authentication value other than 0 or 1 leaves connection null, so null is
                    // returned without an error being logged.
                    if (SqlAuthentication == 0)
                    {
                        // For Windows Authentication
                        connection = new System.Data.SqlClient.SqlConnection(@"" + "Data Source=" + ServerName + ";" + "Initial catalog=" + databaseName + ";MultipleActiveResultSets= TRUE;" + "Integrated Security=True");
                        connection.Open();
                    }
                    else if (SqlAuthentication == 1)
                    {
                        // For SQL Server Authentication
                        connection = new System.Data.SqlClient.SqlConnection(@"" + "Data Source=" + ServerName + ";" + "Initial catalog=" + databaseName + ";MultipleActiveResultSets= TRUE;" + "uid=" + UserName + ";" + "pwd=" + Password + "");
                        connection.Open();
                    }
                    return connection;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // If Open throws, the matching out parameter still refers to the unopened
                // connection object, even though null is returned.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Databasesettings" + callingFunction, "OpenConnection()", ex.Message);
                return null;
            }
        }
    }
}
