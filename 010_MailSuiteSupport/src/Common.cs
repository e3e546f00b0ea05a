using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;

namespace MailSuite.Support
{
    /// <summary>
    /// The report database that the settings choose, by the numbers every caller passes:
    /// 0 = Access (OleDb), 1 = SQL Server, 2 = SQLite.
    /// </summary>
    public enum DBType : short
    {
        Access = 0,
        MSAccess = Access,
        MDB = Access,
        OLEDB = Access,
        SQLServer = 1,
        MSSQLServer = SQLServer,
        MSSQL = SQLServer,
        SQLite = 2,
        SQLITE = SQLite
    }

    /// <summary>
    /// Shared helpers of every part: the suite's folders and settings files, quoting, the report
    /// database (SQL Server, Access or SQLite, as the settings choose) and the connections to the
    /// tenant (Common.Connections.cs). Errors are logged and a fallback value is returned.
    /// </summary>
    public static partial class Common
    {
        private const string ERRSRC = "MailSuite.Support.Common";

        public enum DbModeForLog : short
        {
            MsAccess = DBType.Access,
            MsSql = DBType.SQLServer,
            Sqlite = DBType.SQLite
        }

        /// <summary>Delay in milliseconds before the first retry of a throttled SharePoint query.</summary>
        public static int gintRetryDelay = 500;

        /// <summary>The tenant that getAppDetails' dialog saved: its name, with its user name, URL and password.</summary>
        public static Dictionary<string, string[]> dicTenantdetails = new Dictionary<string, string[]>();

        /// <summary>Whether getAppDetails' dialog ended with a saved tenant.</summary>
        public static bool DialogResultValue;

        /// <summary>
        /// Asks for a new tenant in the tenant dialog: its name, the Exchange Online account and the
        /// application registration (application id, tenant id, redirect URL) its connections use.
        /// The dialog connects and saves the tenant to ServerSettings.xml; its result and the tenant
        /// are left in DialogResultValue and dicTenantdetails.
        /// </summary>
        public static System.Threading.Tasks.Task getAppDetails()
        {
            using (IxneVio.frmTenant tenant = new IxneVio.frmTenant())
            {
                tenant.WMode = 0;
                tenant.ShowDialog();
                DialogResultValue = tenant.DialogResultValue;
                dicTenantdetails = tenant.dicTenantdetails;
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>The site the task wizard leaves out of the tenant's site tree (none unless set).</summary>
        public static string removesite = string.Empty;

        /// <summary>Set once the task wizard has loaded the tenant's sites, teams and groups.</summary>
        public static bool loadframe = false;

        #region Paths and text

        /// <summary>
        /// The suite's data folder: the AppdataFolder/Location of the shared settings.xml when that
        /// file exists, else the suite's folder under the common documents. It is created when missing.
        /// </summary>
        public static string getLogFOlder()
        {
            string logFolder = string.Empty;
            try
            {
                string configFolder = string.Format("{0}\\{1}\\{2}\\{3}\\{4}",
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");
                if (!Directory.Exists(configFolder))
                {
                    Directory.CreateDirectory(configFolder);
                }
                string settingsFile = string.Format("{0}\\settings.xml", configFolder);
                if (!File.Exists(settingsFile))
                {
                    logFolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    foreach (XElement appdataFolder in XDocument.Load(settingsFile).Descendants("AppdataFolder"))
                    {
                        if (appdataFolder.Element("Location") != null)
                        {
                            logFolder = appdataFolder.Element("Location").Value;
                        }
                    }
                }
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "getLogFOlder", ex.Message);
            }
            return logFolder;
        }

        /// <summary>The folder of the error logs: Logs under the data folder.</summary>
        public static string getErrorLogPath()
        {
            string path = Path.Combine(getLogFOlder(), "Logs");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>The log file of one program (a task runner), under the error log folder.</summary>
        public static string GetlogFile(string ProgramName)
        {
            return Path.Combine(getErrorLogPath(), ProgramName + ".log");
        }

        /// <summary>
        /// A file in the suite's settings folder under the data folder, where the main window and the
        /// task runners read ServerSettings.XML. The folder is created when missing.
        /// </summary>
        public static string ApplicationPath(string FileName)
        {
            string folder = getLogFOlder() + "\\Pelvera Office 365 Management Suite Settings";
            Directory.CreateDirectory(folder);
            return folder + "\\" + FileName;
        }

        public static string DoubleQuoted(string Value)
        {
            return "\"" + Value + "\"";
        }

        /// <summary>The text of a string resource of the program (its .resources tables); the name itself where none holds it.</summary>
        public static string GetResourceValue(string Name)
        {
            System.Reflection.Assembly program = System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetCallingAssembly();
            foreach (string table in program.GetManifestResourceNames())
            {
                try
                {
                    string value = table.EndsWith(".resources") ? new System.Resources.ResourceManager(table.Substring(0, table.Length - 10), program).GetString(Name) : null;
                    if (value != null)
                        return value;
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetResourceValue", ex.Message);
                }
            }
            return Name;
        }

        /// <summary>Wraps a value in single quotes for SQL or a DataTable filter, doubling embedded quotes.</summary>
        public static string Quotes(string varData)
        {
            if (string.IsNullOrEmpty(varData))
            {
                return "";
            }
            return "'" + varData.Replace("'", "''") + "'";
        }

        /// <summary>Doubles single quotes, for a value written inside '...' in SQL.</summary>
        public static string ReplaceQuotes(string Value)
        {
            return Value == null ? string.Empty : Value.Replace("'", "''");
        }

        /// <summary>Whether a file of that name already stands in the folder (the OneDrive export then skips it).</summary>
        public static bool ValidateFilePath(string FolderPath, string FileName)
        {
            if (string.IsNullOrEmpty(FolderPath) || string.IsNullOrEmpty(FileName) || FileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }
            return File.Exists(Path.Combine(FolderPath, FileName));
        }

        #endregion

        #region Settings files

        /// <summary>
        /// Reads the SMTP server, from address and e-mail user name from the settings file (the
        /// suite's ServerSettings.XML when no path is given). False when the file or its row is missing.
        /// </summary>
        public static bool GetSMTPServerSettingsFromXML(string XMLFilePath, ref string SMTPServerName, ref string FromAddress, ref string EmailUserName)
        {
            try
            {
                string file = string.IsNullOrEmpty(XMLFilePath) ? ApplicationPath("ServerSettings.XML") : XMLFilePath;
                if (!File.Exists(file))
                {
                    return false;
                }
                DataSet settings = new DataSet();
                settings.ReadXml(file);
                DataTable table = settings.Tables[Product.SMTPServerSettingsTableName];
                if (table == null || table.Rows.Count == 0)
                {
                    return false;
                }
                DataRow row = table.Rows[0];
                SMTPServerName = table.Columns.Contains("SMTP Server Name") ? row["SMTP Server Name"].ToString() : string.Empty;
                FromAddress = table.Columns.Contains("From Address") ? row["From Address"].ToString() : string.Empty;
                EmailUserName = table.Columns.Contains("Email UserName") ? row["Email UserName"].ToString() : string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetSMTPServerSettingsFromXML", ex.Message);
                return false;
            }
        }

        /// <summary>Stores the SMTP server and from address in the settings file, keeping its other tables.</summary>
        public static bool WriteToXmlSmptServerSettings(string XMLFilePath, string SMTPServerName, string FromAddress)
        {
            try
            {
                string file = string.IsNullOrEmpty(XMLFilePath) ? ApplicationPath("ServerSettings.XML") : XMLFilePath;
                DataSet settings = new DataSet("Settings");
                if (File.Exists(file))
                {
                    settings.ReadXml(file);
                }
                DataTable table = settings.Tables[Product.SMTPServerSettingsTableName];
                if (table == null)
                {
                    table = settings.Tables.Add(Product.SMTPServerSettingsTableName);
                }
                foreach (string column in new[] { "SMTP Server Name", "From Address", "Email UserName" })
                {
                    if (!table.Columns.Contains(column))
                    {
                        table.Columns.Add(column, typeof(string));
                    }
                }
                DataRow row = table.Rows.Count > 0 ? table.Rows[0] : table.Rows.Add();
                row["SMTP Server Name"] = SMTPServerName;
                row["From Address"] = FromAddress;
                row["Email UserName"] = Valuestore.EmailUserName ?? string.Empty;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                settings.WriteXml(file);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "WriteToXmlSmptServerSettings", ex.Message);
                return false;
            }
        }

        #endregion

        #region Report database

        /// <summary>
        /// The report database of a tenant: its SQL Server database name, or, for Access and SQLite,
        /// the file under the data folder's DB folder.
        /// </summary>
        public static string GetReportDataBaseName(string TenantName, string ReportName = "")
        {
            string name = "Pelvera Office 365 Management Suite-Data-" + TenantName;
            if (!string.IsNullOrEmpty(ReportName))
            {
                name += "-" + ReportName;
            }
            return name;
        }

        /// <summary>
        /// Opens the report database that DBType chooses: SQL Server (ServerName, DatabaseName and
        /// the authentication mode: 0 Windows, otherwise SQL), Access (the .mdb file at DBLocation) or
        /// SQLite (the file at DBLocation, created when missing). Only the chosen connection is set.
        /// </summary>
        public static bool OpenSQLConnection(string ServerName, string UserName, string Password, short Authentication, string DatabaseName, out SqlConnection SqlConnection, out OleDbConnection OleDbConnection, out SQLiteConnection SQLiteConnection, short DBType = 1, string ProcedureName = "", string DBLocation = "")
        {
            SqlConnection = null;
            OleDbConnection = null;
            SQLiteConnection = null;
            try
            {
                switch (DBType)
                {
                    case (short)MailSuite.Support.DBType.Access:
                        OleDbConnection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DBLocation);
                        OleDbConnection.Open();
                        return true;
                    case (short)MailSuite.Support.DBType.SQLite:
                        // Callers pass the tenant's Access file; its SQLite store is the .sqlite file
                        // beside it, as DatabaseSettings opens it.
                        DBLocation = DBLocation.Replace(".mdb", ".sqlite");
                        string folder = Path.GetDirectoryName(DBLocation);
                        if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }
                        SQLiteConnection = new SQLiteConnection("Data Source=" + DBLocation);
                        SQLiteConnection.Open();
                        return true;
                    default:
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                        builder.DataSource = ServerName;
                        if (!string.IsNullOrEmpty(DatabaseName))
                        {
                            builder.InitialCatalog = DatabaseName;
                        }
                        if (Authentication == 0)
                        {
                            builder.IntegratedSecurity = true;
                        }
                        else
                        {
                            builder.UserID = UserName;
                            builder.Password = Password;
                        }
                        SqlConnection = new SqlConnection(builder.ConnectionString);
                        SqlConnection.Open();
                        return true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "OpenSQLConnection-" + ProcedureName, ex.Message);
                return false;
            }
        }

        public static bool DoesMDBExist(string FilePath)
        {
            return !string.IsNullOrEmpty(FilePath) && File.Exists(FilePath);
        }

        /// <summary>Whether the SQL Server database exists on the server.</summary>
        public static bool DoesDatabaseExist(string DatabaseName, string ServerName, string UserName, string Password, short Authentication, ref string ErrorMessage)
        {
            SqlConnection connection;
            OleDbConnection oledb;
            SQLiteConnection lite;
            if (!OpenSQLConnection(ServerName, UserName, Password, Authentication, "master", out connection, out oledb, out lite, (short)MailSuite.Support.DBType.SQLServer, "DoesDatabaseExist"))
            {
                ErrorMessage = "The database server can't be reached.";
                return false;
            }
            using (connection)
            using (SqlCommand command = new SqlCommand("SELECT name FROM sys.databases WHERE name = @name", connection))
            {
                command.Parameters.AddWithValue("@name", DatabaseName);
                return command.ExecuteScalar() != null;
            }
        }

        /// <summary>Creates the SQL Server database.</summary>
        public static bool CreateDatabase(string DatabaseName, string ServerName, string UserName, string Password, short Authentication, ref string ErrorMessage)
        {
            try
            {
                SqlConnection connection;
                OleDbConnection oledb;
                SQLiteConnection lite;
                if (!OpenSQLConnection(ServerName, UserName, Password, Authentication, "master", out connection, out oledb, out lite, (short)MailSuite.Support.DBType.SQLServer, "CreateDatabase"))
                {
                    ErrorMessage = "The database server can't be reached.";
                    return false;
                }
                using (connection)
                using (SqlCommand command = new SqlCommand("CREATE DATABASE [" + DatabaseName.Replace("]", "]]") + "]", connection))
                {
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>Creates an empty SQLite database file.</summary>
        public static bool CreateSqliteDb(string FilePath, ref string ErrorMessage)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                SQLiteConnection.CreateFile(FilePath);
                return true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>Creates an empty Access database through ADOX (Windows only).</summary>
        public static bool CreateMsAccessDb(string FilePath, ref string ErrorMessage)
        {
            try
            {
                Type catalogType = Type.GetTypeFromProgID("ADOX.Catalog");
                if (catalogType == null)
                {
                    ErrorMessage = "Access databases can't be created on this machine.";
                    return false;
                }
                object catalog = Activator.CreateInstance(catalogType);
                catalogType.InvokeMember("Create", System.Reflection.BindingFlags.InvokeMethod, null, catalog, new object[] { "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + FilePath });
                return true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Creates the tables that every tenant's report database shares when they are missing: the
        /// licence changes audit (LicenseManagerAudit_1) that the licence manager and the licence
        /// task runner write. SQL Server takes the database and server; Access and SQLite the file.
        /// </summary>
        public static bool CreateCommonTables(string DatabaseName, string ServerName, string UserName, string Password, short Authentication, short DBType, string DBLocation)
        {
            SqlConnection connection;
            OleDbConnection oledb;
            SQLiteConnection lite;
            if (!OpenSQLConnection(ServerName, UserName, Password, Authentication, DatabaseName, out connection, out oledb, out lite, DBType, "CreateCommonTables", DBLocation))
            {
                return false;
            }
            try
            {
                if (DoesTableExistInDatabase("LicenseManagerAudit_1", connection, oledb, lite, DBType))
                {
                    return true;
                }
                string text = DBType == (short)MailSuite.Support.DBType.Access ? "LONGTEXT" : DBType == (short)MailSuite.Support.DBType.SQLite ? "nvarchar" : "nvarchar(max)";
                string create = string.Format("CREATE TABLE [LicenseManagerAudit_1] ([User Name] {0}, [License Plan] {0}, [Service Name] {0}, [Action] {0}, [Used Login] {0}, [Machine name and login used] {0}, [Performed DateTime] datetime, [Action Feature] {0})", text);
                return ExecuteQuery(create, connection, oledb, lite, DBType, "CreateCommonTables");
            }
            finally
            {
                if (connection != null) connection.Dispose();
                if (oledb != null) oledb.Dispose();
                if (lite != null) lite.Dispose();
            }
        }

        /// <summary>
        /// A value in the form the chosen database stores for the given .NET type name: dates as
        /// yyyy-MM-dd HH:mm:ss (SQLite, SQL Server) or MM/dd/yyyy HH:mm:ss (Access), booleans as
        /// true/false (yes/no and 1/0 are read as such), numbers without thousands separators.
        /// </summary>
        public static string ConvertValueToDbtype(string Value, string TypeName, int DBType)
        {
            try
            {
                if (Value == null)
                {
                    return null;
                }
                switch (TypeName)
                {
                    case "System.DateTime":
                    case "System.DateTimeOffset":
                        if (Value.Trim().Length == 0)
                        {
                            return Value;
                        }
                        DateTime date = Convert.ToDateTime(Value, CultureInfo.InvariantCulture);
                        return DBType == (int)MailSuite.Support.DBType.Access
                            ? date.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                            : date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    case "System.Boolean":
                        string lower = Value.Trim().ToLowerInvariant();
                        if (lower == "yes" || lower == "1")
                        {
                            return "true";
                        }
                        if (lower == "no" || lower == "0" || lower.Length == 0)
                        {
                            return "false";
                        }
                        return bool.Parse(lower).ToString().ToLowerInvariant();
                    case "System.Int16":
                    case "System.Int32":
                    case "System.Int64":
                        return Value.Trim().Length == 0 ? "0" : long.Parse(Value.Replace(",", ""), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    case "System.Double":
                    case "System.Decimal":
                        return Value.Trim().Length == 0 ? "0" : decimal.Parse(Value.Replace(",", ""), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    default:
                        return Value;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "ConvertValueToDbtype", ex.Message);
                return Value;
            }
        }

        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            return GetAllTableNamesinDB(connection, oledbconn, liteConn, DBType).Contains(TableName);
        }

        /// <summary>The tables of the open database that DBType chooses; empty when it isn't open.</summary>
        public static List<string> GetAllTableNamesinDB(SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            List<string> names = new List<string>();
            try
            {
                if (DBType == (short)MailSuite.Support.DBType.Access)
                {
                    if (oledbconn != null && oledbconn.State == ConnectionState.Open)
                    {
                        DataTable schema = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        foreach (DataRow row in schema.Rows)
                        {
                            if (row["TABLE_TYPE"].ToString() == "TABLE")
                            {
                                names.Add(row["TABLE_NAME"].ToString());
                            }
                        }
                    }
                }
                else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    if (connection != null && connection.State == ConnectionState.Open)
                    {
                        using (SqlCommand command = new SqlCommand("SELECT name FROM SYS.TABLES", connection))
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                names.Add(reader.GetString(0));
                            }
                        }
                    }
                }
                else if (liteConn != null && liteConn.State == ConnectionState.Open)
                {
                    using (SQLiteCommand command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY 1", liteConn))
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            names.Add(reader.GetString(0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "GetAllTableNamesinDB", ex.Message);
            }
            return names;
        }

        /// <summary>Runs a statement on the open database that DBType chooses; false when it fails.</summary>
        public static bool ExecuteQuery(string Query, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType, string ProcedureName = "")
        {
            try
            {
                if (DBType == (short)MailSuite.Support.DBType.Access)
                {
                    using (OleDbCommand command = new OleDbCommand(Query, oledbconn))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    using (SqlCommand command = new SqlCommand(Query, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand command = new SQLiteCommand(Query, liteConn))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, "ExecuteQuery-" + ProcedureName, ex.Message);
                return false;
            }
        }

        public static SqlDataReader OpenDataReaderWithQuery(string Query, SqlConnection connection, string ProcedureName = "")
        {
            return Logged(() => new SqlCommand(Query, connection).ExecuteReader(), "OpenDataReaderWithQuery-" + ProcedureName);
        }

        public static OleDbDataReader OpenOleDataReaderWithQuery(string Query, OleDbConnection connection, bool ReadOnly = false, string ProcedureName = "")
        {
            return Logged(() => new OleDbCommand(Query, connection).ExecuteReader(), "OpenOleDataReaderWithQuery-" + ProcedureName);
        }

        public static SQLiteDataReader OpenLiteDataReaderWithQuery(string Query, SQLiteConnection connection, string ProcedureName = "")
        {
            return Logged(() => new SQLiteCommand(Query, connection).ExecuteReader(), "OpenLiteDataReaderWithQuery-" + ProcedureName);
        }

        /// <summary>The rows a query returns; an empty table when it fails.</summary>
        public static DataTable OpenDataTableWithQuery(string Query, SqlConnection connection, string ProcedureName = "")
        {
            return Logged(() => Filled(new SqlDataAdapter(Query, connection)), "OpenDataTableWithQuery-" + ProcedureName) ?? new DataTable();
        }

        public static DataTable OpenoleDataTableWithQuery(string Query, OleDbConnection connection, string ProcedureName = "")
        {
            return Logged(() => Filled(new OleDbDataAdapter(Query, connection)), "OpenoleDataTableWithQuery-" + ProcedureName) ?? new DataTable();
        }

        public static DataTable OpenLiteDataTableWithQuery(string Query, SQLiteConnection connection, string ProcedureName = "")
        {
            return Logged(() => Filled(new SQLiteDataAdapter(Query, connection)), "OpenLiteDataTableWithQuery-" + ProcedureName) ?? new DataTable();
        }

        private static DataTable Filled(System.Data.Common.DbDataAdapter adapter)
        {
            DataTable table = new DataTable();
            adapter.Fill(table);
            return table;
        }

        /// <summary>The result of a database call; null, with the error logged, when it fails.</summary>
        private static T Logged<T>(Func<T> call, string ProcedureName) where T : class
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ERRSRC, ProcedureName, ex.Message);
                return null;
            }
        }

        #endregion
    }
}
