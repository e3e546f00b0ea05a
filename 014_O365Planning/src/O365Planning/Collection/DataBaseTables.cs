using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Net;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace O365Planning.Collection
{
    /// <summary>
    /// The migration-planning report store: one database per server, named DBName. With the
    /// application database it is the file &lt;DBName&gt;.sqlite under the DB folder of the
    /// documents folder; with SQL Server it is the database DBName on the server of the database
    /// settings. Every failure is logged and reported as false or an empty result.
    /// </summary>
    public class DataBaseTables
    {
        private string ClassName = "DataBaseTables";

        public string ApplicationDBPath = Product.DocumentPathFolder + @"\DB";

        /// <summary>
        /// "Application_Database" unless the saved database settings choose SQL Server, then "SQL".
        /// </summary>
        public string CheckDBType()
        {
            DataTable settings = GetDatabaseSettings();
            if (settings != null && settings.Columns.Contains("Authentication Type") && settings.Rows[0]["Authentication Type"].ToString() != Product.ApplicationDatabase)
            {
                return Product.SQLDatabase;
            }
            return Product.ApplicationDatabase;
        }

        public bool CheckDBExists(string DBName)
        {
            try
            {
                if (CheckDBType() == Product.ApplicationDatabase)
                {
                    return File.Exists(GetDBFile(DBName));
                }
                DataTable result = new DataTable();
                GetResultedTable("master", "Select name from sys.databases where name = @name", ref result, DBName);
                return result.Rows.Count > 0;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CheckDBExists", ex.Message);
                return false;
            }
        }

        public bool CreateDB(string DBName)
        {
            string Message = string.Empty;
            try
            {
                if (CheckDBType() == Product.ApplicationDatabase)
                {
                    Directory.CreateDirectory(ApplicationDBPath);
                    return MailSuite.Support.Common.CreateSqliteDb(GetDBFile(DBName), ref Message);
                }
                string server, user, password;
                short authentication;
                GetSqlServer(out server, out user, out password, out authentication);
                bool created = MailSuite.Support.Common.CreateDatabase(DBName, server, user, password, authentication, ref Message);
                if (!created)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CreateDB", Message);
                }
                return created;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CreateDB", ex.Message);
                return false;
            }
        }

        public bool CheckTableExists(string DBName, string TableName)
        {
            DataTable result = new DataTable();
            if (CheckDBType() == Product.ApplicationDatabase)
            {
                GetResultedTable(DBName, "Select name from sqlite_master where type = 'table' and name = @name", ref result, TableName);
            }
            else
            {
                GetResultedTable(DBName, "Select name from sys.tables where name = @name", ref result, TableName);
            }
            return result.Rows.Count > 0;
        }

        public void deleteTable(string DBName, string TableName)
        {
            ExecuteQuery(DBName, "Drop Table [" + TableName.Replace("]", "]]") + "]");
        }

        public bool ExecuteQuery(string DBName, string Query)
        {
            try
            {
                using (DbConnection connection = OpenConnection(DBName))
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = Query;
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ExecuteQuery", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs each count query in turn and adds its result to CountValues, 0 for a query that
        /// fails, so the counts stay in the order of the queries.
        /// </summary>
        public void ExecuteListQuery(string DBName, List<string> Queries, ref List<int> CountValues)
        {
            try
            {
                using (DbConnection connection = OpenConnection(DBName))
                {
                    foreach (string Query in Queries)
                    {
                        int count = 0;
                        try
                        {
                            using (DbCommand command = connection.CreateCommand())
                            {
                                command.CommandText = Query;
                                object value = command.ExecuteScalar();
                                if (value != null && value != DBNull.Value)
                                {
                                    count = Convert.ToInt32(value);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ExecuteListQuery", ex.Message);
                        }
                        CountValues.Add(count);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "ExecuteListQuery", ex.Message);
            }
        }

        /// <summary>
        /// Fills ResultedTable with the columns and rows the query returns.
        /// </summary>
        public void GetResultedTable(string DBName, string Query, ref DataTable ResultedTable)
        {
            GetResultedTable(DBName, Query, ref ResultedTable, null);
        }

        private void GetResultedTable(string DBName, string Query, ref DataTable ResultedTable, string Name)
        {
            try
            {
                if (ResultedTable == null)
                {
                    ResultedTable = new DataTable();
                }
                using (DbConnection connection = OpenConnection(DBName))
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = Query;
                    if (Name != null)
                    {
                        DbParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@name";
                        parameter.Value = Name;
                        command.Parameters.Add(parameter);
                    }
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        ResultedTable.Load(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "GetResultedTable", ex.Message);
            }
        }

        /// <summary>
        /// Writes the added, changed and deleted rows of SourceTable into the table TableName; the
        /// insert, update and delete statements are built from SelectQuery, with names quoted in
        /// brackets so spaced column names work.
        /// </summary>
        public bool UpdateDatatable(DataTable SourceTable, string TableName, string DBName, string SelectQuery)
        {
            try
            {
                using (DbConnection connection = OpenConnection(DBName))
                {
                    DbDataAdapter adapter;
                    DbCommandBuilder builder;
                    if (connection is SQLiteConnection)
                    {
                        adapter = new SQLiteDataAdapter(SelectQuery, (SQLiteConnection)connection);
                        builder = new SQLiteCommandBuilder((SQLiteDataAdapter)adapter);
                    }
                    else
                    {
                        adapter = new SqlDataAdapter(SelectQuery, (SqlConnection)connection);
                        builder = new SqlCommandBuilder((SqlDataAdapter)adapter);
                    }
                    builder.QuotePrefix = "[";
                    builder.QuoteSuffix = "]";
                    adapter.Update(SourceTable);
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "UpdateDatatable", ex.Message);
                return false;
            }
        }

        private string GetDBFile(string DBName)
        {
            return Path.Combine(ApplicationDBPath, DBName + ".sqlite");
        }

        private DataTable GetDatabaseSettings()
        {
            DataTable settings = O365Planning.Common.Common.GetDataBaseSettingsFromXML("SQL Server Settings", "");
            return settings != null && settings.Rows.Count > 0 ? settings : null;
        }

        private void GetSqlServer(out string server, out string user, out string password, out short authentication)
        {
            DataRow row = GetDatabaseSettings().Rows[0];
            server = row["SQL Server Name"].ToString();
            user = string.Empty;
            password = string.Empty;
            authentication = 0;
            if (row["Authentication Mode"].ToString() != Product.Windows_Authentication)
            {
                authentication = 1;
                user = row["User Name"].ToString();
                NetworkCredential credential = ProfileManagerBase.GetNetworkCredentials(user) as NetworkCredential;
                if (credential != null)
                {
                    password = credential.Password;
                }
            }
        }

        private DbConnection OpenConnection(string DBName)
        {
            if (CheckDBType() == Product.ApplicationDatabase)
            {
                // datetimeformat=CurrentCulture as the collectors' own writer uses.
                SQLiteConnection liteConnection = new SQLiteConnection("Data Source=" + GetDBFile(DBName) + ";Version=3;datetimeformat=CurrentCulture");
                liteConnection.Open();
                return liteConnection;
            }
            string server, user, password;
            short authentication;
            GetSqlServer(out server, out user, out password, out authentication);
            SqlConnection sqlConnection;
            System.Data.OleDb.OleDbConnection oleConnection;
            SQLiteConnection liteUnused;
            if (!MailSuite.Support.Common.OpenSQLConnection(server, user, password, authentication, DBName, out sqlConnection, out oleConnection, out liteUnused, (short)MailSuite.Support.DBType.SQLServer, "DataBaseTables"))
            {
                throw new InvalidOperationException("Could not open the database " + DBName + " on " + server);
            }
            return sqlConnection;
        }
    }
}
