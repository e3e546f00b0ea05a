/*
 * Gathers OneDrive and group storage data for scheduled tasks, stores rows in a configured
 * database, and loads report tables back out of it for export and email. The three Fill methods
 * share one pattern: they read database settings from an XML file under the log folder, query the
 * newest session number, create the report table if it is missing, load that session's rows, and
 * then export and/or email them as the taskDetails flags say. The database is picked by a type id
 * from the settings, where 0, 1 and 2 are handled as OLE DB, SQL Server and SQLite connections.
 * InsertRowsIntoTable builds and runs one statement per DataTable row, and
 * DoesTableExistInDatabase and Quotes support the table checks. Most failures are written to the
 * error log instead of being thrown, so callers keep running with whatever state was reached.
 */
namespace SPTaskRunner
{
    using System;
    using System.Text;
    using System.Data;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using static MailSuite.Support.Valuestore;
    using static MailSuite.Support.Common;
    using Microsoft.SharePoint.Client;
    using Microsoft.Online.SharePoint.TenantAdministration;
    using Pelvera.Office.Application.Logging;
    using Microsoft.SharePoint.Client.UserProfiles;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using Newtonsoft.Json;
    using System.Management.Automation;
    using System.Security.Principal;
    using NormeBex;
    using MailSuite.Support;
    using System.Data.OleDb;
    using System.Data.SQLite;
    using System.Data.SqlClient;
    using Microsoft.Win32;
    using App.Strings;

    public partial class SPTaskRunner : System.Windows.Forms.Form
    {
        #region Events

        /// <summary>
        /// Runs the OneDrive storage task: oAlPac gets the session index by reference along with
        /// the credentials, then the storage metric data for the "D180" period and "OneDrive"
        /// source is saved with the taskDetails field. No try block wraps these calls, so an
        /// exception from either step ends the returned task as faulted.
        /// </summary>
        public async Task EnumerateOneDriveStorage(string UserName, string Password, TaskXmlDetails xmlData)
        {
            
                int sessionIndex = 0;

                oAlPac(ref sessionIndex, UserName, Password);

                // The result of FillStorageMetricPeriodData is cast straight to DataTable, so a
                // result of any other type throws InvalidCastException here before SaveDataservice
                // is reached.
                SaveDataservice((DataTable)(FillStorageMetricPeriodData("D180", "OneDrive")), taskDetails);

            
        }

        /// <summary>
        /// Writes every row of TableInputData into tableName by building one SQL text per row from
        /// the column names and the row's converted values, then running it with ExecuteNonQuery.
        /// The connection's type decides the branch, and exceptions are logged, not rethrown, so
        /// the caller cannot tell from a return value whether any row was written.
        /// </summary>
        private void InsertRowsIntoTable(object connection, DataTable TableInputData, String tableName)
        {
            try
            {

                // The branch is chosen from the lowercased ToString() text of the connection
                // object. If that text does not contain LoadString294(), the connection is cast to
                // SQLiteConnection, and any other connection type throws InvalidCastException,
                // which the outer catch logs.
                if (connection.ToString().ToLower().Contains(StringTable.LoadString294()))
                {
                    SqlConnection sqlConn = (SqlConnection)connection;

                    try
                    {
                        // The try wraps the whole row loop, so an exception on one row is logged
                        // and the remaining rows are skipped. Rows already executed stay written
                        // because no transaction is used.
                        foreach (System.Data.DataRow dataRow in TableInputData.Rows)
                        {
                            // A new builder per row keeps each statement separate. Every row gets
                            // its own column list and its own value list.
                            StringBuilder insertQuery = new StringBuilder();

                            insertQuery.Append(String.Format(StringTable.LoadString296(), tableName));

                            insertQuery.Append(StringTable.LoadString297());

                            foreach (System.Data.DataColumn dc in TableInputData.Columns)
                            {
                                // A failure while formatting one column name is logged and the
                                // loop continues with the next column, so the statement is still
                                // built and run.
                                try
                                {
                                    insertQuery.Append(String.Format(StringTable.LoadString298(), dc.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString406(), ex.Message);
                                }
                            }

                            // Removes one character from near the end, the one just before the
                            // last character, to strip the trailing separator left by the last
                            // column. For example, a builder of length 40 loses the character at
                            // index 38 and ends at length 39, keeping its final character.
                            insertQuery.Remove(insertQuery.Length - 2, 1);

                            insertQuery.Append(StringTable.LoadString280());
                            insertQuery.Append(StringTable.LoadString300());

                            foreach (System.Data.DataColumn dc in TableInputData.Columns)
                            {
                                // DataRow values are turned to text first. A DBNull value gives an
                                // empty string, so database nulls and empty strings both go on as
                                // null.
                                String strValue = dataRow[dc.ColumnName].ToString();
                                if (strValue == "")
                                {
                                    strValue = null;
                                }

                                // Values in columns whose type name matches LoadString022() are
                                // parsed with Convert.ToDateTime in the current culture. They are
                                // then rewritten in the LoadString021() format with the invariant
                                // culture, so the text in the statement does not change with the
                                // machine's regional settings.
                                if (dc.DataType.FullName == StringTable.LoadString022())
                                {
                                    if (strValue != null)
                                        strValue = Convert.ToDateTime(strValue, CultureInfo.CurrentCulture).ToString(StringTable.LoadString021(), System.Globalization.CultureInfo.InvariantCulture);
                                    else strValue = null;
                                }

                                // The conversion uses the global Valuestore.DBType setting, not
                                // the branch chosen above. The formatted result is what lands in
                                // the statement text.
                                object dbValue = MailSuite.Support.Common.ConvertValueToDbtype(strValue, dc.DataType.FullName, MailSuite.Support.Valuestore.DBType);
                                insertQuery.Append(String.Format(StringTable.LoadString304(), dbValue));
                            }

                            // Same trim as for the column list, applied to the trailing separator
                            // after the last value.
                            insertQuery.Remove(insertQuery.Length - 2, 1);

                            insertQuery.Append(StringTable.LoadString280());

                            SqlCommand cmd = new SqlCommand(insertQuery.ToString(), sqlConn);

                            // Each row costs one round trip to the server. The command is built on
                            // the connection passed in, which must already be open.
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString407(), ex.Message);
                    }
                }
                else
                {
                    // This branch serves every connection whose text did not match above. The cast
                    // fails for non-SQLite connections, which sends control to the outer catch.
                    SQLiteConnection oracleConn = (SQLiteConnection)connection;
                    try
                    {
                        foreach (System.Data.DataRow dataRow in TableInputData.Rows)
                        {
                            StringBuilder insertQuery = new StringBuilder();

                            insertQuery.Append(String.Format(StringTable.LoadString296(), tableName));

                            insertQuery.Append(StringTable.LoadString297());

                            foreach (System.Data.DataColumn dc in TableInputData.Columns)
                            {
                                try
                                {
                                    insertQuery.Append(String.Format(StringTable.LoadString298(), dc.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString406(), ex.Message);
                                }
                            }

                            insertQuery.Remove(insertQuery.Length - 2, 1);

                            insertQuery.Append(StringTable.LoadString280());
                            insertQuery.Append(StringTable.LoadString300());

                            foreach (System.Data.DataColumn dc in TableInputData.Columns)
                            {
                                String strValue = dataRow[dc.ColumnName].ToString();
                                if (strValue == "")
                                {
                                    strValue = null;
                                }

                                // Unlike the SQL Server branch there is no else here. A null value
                                // simply stays null, giving the same result.
                                if (dc.DataType.FullName == StringTable.LoadString022())
                                {
                                    if (strValue != null)
                                        strValue = Convert.ToDateTime(strValue, System.Globalization.CultureInfo.CurrentCulture).ToString(StringTable.LoadString021(), System.Globalization.CultureInfo.InvariantCulture);
                                }
                                object dbValue = MailSuite.Support.Common.ConvertValueToDbtype(strValue, dc.DataType.FullName, MailSuite.Support.Valuestore.DBType);
                                insertQuery.Append(String.Format(StringTable.LoadString304(), dbValue));
                            }

                            insertQuery.Remove(insertQuery.Length - 2, 1);
                            String selectQuery = insertQuery.Append(StringTable.LoadString280()).ToString();
                            // The Contains check runs on the lowercased text, but Replace runs on
                            // the original text and is case-sensitive. Only occurrences that match
                            // LoadString305() exactly are swapped for LoadString306().
                            if (selectQuery.ToLower().Contains(StringTable.LoadString305()))
                            {
                                selectQuery = selectQuery.Replace(StringTable.LoadString305(), StringTable.LoadString306());
                            }
                            // Second substitution with the same pattern, swapping LoadString307()
                            // for LoadString308() in the already adjusted text.
                            if (selectQuery.ToLower().Contains(StringTable.LoadString307()))
                            {
                                selectQuery = selectQuery.Replace(StringTable.LoadString307(), StringTable.LoadString308());
                            }

                            // Runs the adjusted text, not the raw builder contents, so both
                            // substitutions above take effect for SQLite.
                            SQLiteCommand cmd = new SQLiteCommand(selectQuery, oracleConn);

                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString407(), ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-row try, such as the connection cast or
                // ToString on a null connection. It logs them with the same message id used for
                // column-name errors.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString406(), ex.Message);
            }
        }

        /// <summary>
        /// Loads the newest stored session of the OneDrive storage report into the shared
        /// externalUsers table, then exports and/or emails it. The sessionIndex argument is only a
        /// fallback: a session number read from the database replaces it. If the argument is -1 and
        /// no number is read, nothing is loaded or sent.
        /// </summary>
        public void FillOneDriveStorage(int sessionIndex)
        {
            try
            {
                string tableName = StringTable.ν();

                // externalUsers is a field shared with other code. Clearing it first stops rows
                // from an earlier run from piling up, because the data adapter's Fill appends
                // rows.
                externalUsers.Rows.Clear();

                SPOnlineReporter.DatabaseSettings DB = new SPOnlineReporter.DatabaseSettings();

                String mailFilesPath = MailSuite.Support.Common.getLogFOlder();

                // The settings file path is built from the log folder plus two fixed parts. Every
                // Fill method in this class builds the same path.
                String xmlConfigPath = String.Format(StringTable.LoadString003(), mailFilesPath, StringTable.LoadString004(), StringTable.LoadString005());

                String tmpServerName = string.Empty, tmpDbName = string.Empty, tmpDatabaseTableName = string.Empty;

                short Success = 0;
                short DatabaseTypeId = 0;
                // The settings call returns the connection as a plain object. Through its ref
                // arguments it also sets DatabaseTypeId, which chooses the cast and the command
                // type below, so the id and the actual connection type must agree.
                object obj_Connection = DB.GetSqlServerSettingsFromXML(xmlConfigPath, ref Success, ref tmpServerName, ref tmpDbName, ref tmpDatabaseTableName, ref DatabaseTypeId, MailSuite.Support.Valuestore.TenantName);

                // Starts as an empty string, so if no branch runs, as with an unknown type id, the
                // emptiness check below keeps the incoming sessionIndex.
                object maxSession = "";
                try
                {
                    // Each branch casts the connection to the provider type for its id and runs
                    // the same scalar query built from LoadString025() and the table name. A
                    // mismatched cast throws and is caught and logged below.
                    if (DatabaseTypeId == 0)
                    {
                        OleDbConnection connection = (OleDbConnection)obj_Connection;
                        SqlConnection sqlConn = new SqlConnection();
                        using (OleDbCommand cmdSelectOrgEnrollList = new OleDbCommand(StringTable.LoadString025() + tableName, connection))
                        {
                            maxSession = cmdSelectOrgEnrollList.ExecuteScalar();
                        }
                    }
                    else if (DatabaseTypeId == 1)
                    {
                        SqlConnection connection = (SqlConnection)obj_Connection;
                        OleDbConnection oracleConn = new OleDbConnection();
                        using (SqlCommand cmdSelectOrgEnrollList = new SqlCommand(StringTable.LoadString025() + tableName, connection))
                        {
                            maxSession = cmdSelectOrgEnrollList.ExecuteScalar();
                        }
                    }
                    else if (DatabaseTypeId == 2)
                    {
                        SQLiteConnection connection = (SQLiteConnection)obj_Connection;
                        OleDbConnection oleconn = new OleDbConnection();
                        using (SQLiteCommand cmdSelectOrgEnrollList = new SQLiteCommand(StringTable.LoadString025() + tableName, connection))
                        {
                            maxSession = cmdSelectOrgEnrollList.ExecuteScalar();
                        }
                    }

                    // If ExecuteScalar returned null, ToString throws NullReferenceException and
                    // the catch logs it. A DBNull result gives an empty string and leaves
                    // sessionIndex unchanged.
                    if (!string.IsNullOrEmpty(maxSession.ToString()))
                    {
                        // For example, a scalar of 7 sets sessionIndex to 7, which the query below
                        // then uses. Non-numeric text throws FormatException, which is logged, and
                        // the earlier value is kept.
                        sessionIndex = Int32.Parse(maxSession.ToString());
                    }
                }
                catch (Exception oEx)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString403(), oEx.Message);
                }

                // Tables are only checked and created for SQL Server (1) and SQLite (2), each with
                // its own create text formatted with the table name. Type 0 has no create step
                // here.
                if (DatabaseTypeId == 1)
                {
                    SqlConnection connection = (SqlConnection)obj_Connection;
                    OleDbConnection oledbconn = new OleDbConnection();
                    SQLiteConnection oracleConn = new SQLiteConnection();
                    // DoesTableExistInDatabase also returns false when its own check fails. In
                    // that case a create is attempted, and a failure there lands in the outer
                    // catch.
                    if (!DoesTableExistInDatabase(tableName, connection, oledbconn, oracleConn, 1))
                    {
                        using (SqlCommand cmd = new SqlCommand(String.Format(StringTable.ξ(), tableName), connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (DatabaseTypeId == 2)
                {
                    SqlConnection connection = new SqlConnection();
                    OleDbConnection oledbconn = new OleDbConnection();
                    SQLiteConnection oracleConn = (SQLiteConnection)obj_Connection;
                    if (!DoesTableExistInDatabase(tableName, connection, oledbconn, oracleConn, 2))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(String.Format(StringTable.ο(), tableName), oracleConn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // -1 means no session: only the incoming argument can produce it, and only when
                // the scalar query did not replace it.
                if (sessionIndex != -1)
                {
                    // Rows are loaded only for types 1 and 2. For type 0, externalUsers stays
                    // empty after the clear above, yet the export and email steps still run.
                    if (DatabaseTypeId == 1)
                    {
                        SqlConnection connection = (SqlConnection)obj_Connection;
                        using (SqlCommand cmdSelectOrgEnrollList = new SqlCommand(String.Format(StringTable.LoadString404(), tableName, sessionIndex), connection))
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter(cmdSelectOrgEnrollList))
                            {
                                // The query text is LoadString404() formatted with the table name
                                // and session number, so only that session's rows are loaded into
                                // the shared table.
                                da.Fill(externalUsers);
                            }
                        }
                    }
                    else if (DatabaseTypeId == 2)
                    {
                        SQLiteConnection connection = (SQLiteConnection)obj_Connection;
                        using (SQLiteCommand cmdSelectOrgEnrollList = new SQLiteCommand(String.Format(StringTable.LoadString404(), tableName, sessionIndex), connection))
                        {
                            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmdSelectOrgEnrollList))
                            {
                                da.Fill(externalUsers);
                            }
                        }
                    }


                    // Export runs before email, and both run when both flags are set. Each gets
                    // the same externalUsers table.
                    if (taskDetails.ExportChecked)
                    {
                        this.ExportReport(externalUsers);
                    }
                    if (taskDetails.EmailChecked)
                    {
                        this.EmailReport(externalUsers);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure before or during loading, export or email is logged here. Work
                // already done, such as a created table, remains.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString405(), ex.Message);
            }
        }

        /// <summary>
        /// Runs the group storage task: Rel95v gets the session index by reference and the
        /// credentials. The "D180" period data for "O365Groups" then passes through spUsedd and is
        /// saved with taskDetails.
        /// </summary>
        private async Task RunOneDriveStorageAsync(String UserName, String Password, TaskXmlDetails xmlData)
        {
            
                int sessionIndex = 0;
                

                Rel95v(ref sessionIndex, UserName, Password);
                // Both the metric result and spUsedd's result are cast to DataTable. Either cast
                // throws if the object is of another type, and nothing here catches it.
                SaveDataservice((DataTable)spUsedd((DataTable)FillStorageMetricPeriodData("D180", "O365Groups")), taskDetails);
        }

        /// <summary>
        /// Same pattern as FillOneDriveStorage, but for the table named by StringTable.Ϊ(), and it
        /// loads into a local DataTable. That way no rows are shared with other calls or other
        /// reports.
        /// </summary>
        public void FillInActiveOneDriveUsers(int SessionID)
        {
            try
            {
                DataTable table = new DataTable();

                String tableName = StringTable.Ϊ();

                object maxSession = "";
                SPOnlineReporter.DatabaseSettings DB = new SPOnlineReporter.DatabaseSettings();

                String mailFilesPath = MailSuite.Support.Common.getLogFOlder();

                String xmlConfigPath = String.Format(StringTable.LoadString003(), mailFilesPath, StringTable.LoadString004(), StringTable.LoadString005());

                String tmpServerName = string.Empty, tmpDbName = string.Empty, tmpDatabaseTableName = string.Empty;

                short Success = 0;
                short DatabaseTypeId = 0;
                // As above, the returned connection object and the DatabaseTypeId set through ref
                // must match, or the casts below throw.
                object _obj_Connection = DB.GetSqlServerSettingsFromXML(xmlConfigPath, ref Success, ref tmpServerName, ref tmpDbName, ref tmpDatabaseTableName, ref DatabaseTypeId, MailSuite.Support.Valuestore.TenantName);

                try
                {
                    if (DatabaseTypeId == 0)
                    {
                        OleDbConnection connection = (OleDbConnection)_obj_Connection;
                        SqlConnection sqlConn = new SqlConnection();

                        using (OleDbCommand cmdSelectOrgEnrollList = new OleDbCommand(StringTable.LoadString025() + tableName, connection))
                        {
                            maxSession = cmdSelectOrgEnrollList.ExecuteScalar();

                        }
                    }
                    else if (DatabaseTypeId == 1)
                    {
                        SqlConnection connection = (SqlConnection)_obj_Connection;
                        OleDbConnection oracleConn = new OleDbConnection();

                        using (SqlCommand cmdSelectOrgEnrollList = new SqlCommand(StringTable.LoadString025() + tableName, connection))
                        {
                            maxSession = cmdSelectOrgEnrollList.ExecuteScalar();

                        }
                    }
                    else if (DatabaseTypeId == 2)
                    {
                        SQLiteConnection connection = (SQLiteConnection)_obj_Connection;
                        OleDbConnection oleconn = new OleDbConnection();

                        using (SQLiteCommand cmdSelectOrgEnrollList = new SQLiteCommand(StringTable.LoadString025() + tableName, connection))
                        {
                            maxSession = cmdSelectOrgEnrollList.ExecuteScalar();

                        }
                    }

                    // A null scalar throws on ToString and is logged, and DBNull leaves SessionID
                    // as passed. A number such as 12 replaces it.
                    if (!string.IsNullOrEmpty(maxSession.ToString()))
                    {
                        SessionID = Int32.Parse(maxSession.ToString());
                    }
                }
                catch (Exception oEx)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString400(), oEx.Message);
                }

                if (DatabaseTypeId == 1)
                {
                    SqlConnection connection = (SqlConnection)_obj_Connection;
                    OleDbConnection oledbconn = new OleDbConnection();
                    SQLiteConnection oracleConn = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tableName, connection, oledbconn, oracleConn, 1))
                    {
                        using (SqlCommand cmd = new SqlCommand(String.Format(StringTable.Ϋ(), tableName), connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (DatabaseTypeId == 2)
                {
                    SqlConnection connection = new SqlConnection();
                    OleDbConnection oledbconn = new OleDbConnection();
                    SQLiteConnection oracleConn = (SQLiteConnection)_obj_Connection;
                    // Passes DatabaseTypeId, which is 2 in this branch, so the check runs the same
                    // SQLite path as passing 2 directly.
                    if (!DoesTableExistInDatabase(tableName, connection, oledbconn, oracleConn, DatabaseTypeId))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(String.Format(StringTable.ά(), tableName), oracleConn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                if (SessionID != -1)
                {

                    if (DatabaseTypeId == 1)
                    {
                        SqlConnection connection = (SqlConnection)_obj_Connection;
                        // The query is built by concatenation: LoadString401(), the table name,
                        // LoadString274(), then the session number as text. A SessionID of 12, for
                        // example, ends the text with "12".
                        using (SqlCommand cmdSelectOrgEnrollList = new SqlCommand(StringTable.LoadString401() +
                              tableName + StringTable.LoadString274() + SessionID, connection))
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter(cmdSelectOrgEnrollList))
                            {
                                da.Fill(table);
                            }

                        }
                    }

                    else if (DatabaseTypeId == 2)
                    {
                        SQLiteConnection connection = (SQLiteConnection)_obj_Connection;
                        using (SQLiteCommand cmdSelectOrgEnrollList = new SQLiteCommand(StringTable.LoadString401() +
                              tableName + StringTable.LoadString274() + SessionID, connection))
                        {
                            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmdSelectOrgEnrollList))
                            {
                                da.Fill(table);
                            }

                        }
                    }

                    // Export and email run inside the SessionID check and the try, so a failure
                    // above, or a SessionID of -1, means nothing is sent.
                    if (taskDetails.ExportChecked)
                    {
                        this.ExportReport(table);
                    }
                    if (taskDetails.EmailChecked)
                    {
                        this.EmailReport(table);
                    }

                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString402(), ex.Message);
            }
        }
        
        /// <summary>
        /// Runs the top-users task by handing a session index starting at 0 and the credentials to
        /// WdeqsG. Unlike the other task methods, there is no save step here.
        /// </summary>
        public async Task EnumerateTopOneDriveUsers(String UserName, String Password, TaskXmlDetails xmlData)
        {
            
                int sessionIndex = 0;

                WdeqsG(ref sessionIndex, UserName, Password);

            
        }

        /// <summary>
        /// Loads the newest session of the top-users report into a local table. SQL Server and
        /// SQLite use different query prefixes and suffixes around the table name and session
        /// number.
        /// </summary>
        public void FillTopOneDriveUsers(int SessionID)
        {
            // The table is declared outside the try so the export and email calls after the catch
            // can still reach it.
            DataTable table = new DataTable();

            try
            {

                table.Rows.Clear();
                String tableName = StringTable.LoadString020();
                SPOnlineReporter.DatabaseSettings DB = new SPOnlineReporter.DatabaseSettings();

                String mailFilesPath = MailSuite.Support.Common.getLogFOlder();

                String xmlConfigPath = String.Format(StringTable.LoadString003(), mailFilesPath, StringTable.LoadString004(), StringTable.LoadString005());

                String tmpServerName = string.Empty, tmpDbName = string.Empty, tmpDatabaseTableName = string.Empty;

                short Success = 0;
                short DatabaseTypeId = 0;
                // Same settings lookup as the other Fill methods. DatabaseTypeId set here picks
                // every branch that follows.
                object obj_Connection = DB.GetSqlServerSettingsFromXML(xmlConfigPath, ref Success, ref tmpServerName, ref tmpDbName, ref tmpDatabaseTableName, ref DatabaseTypeId, MailSuite.Support.Valuestore.TenantName);

                object maxSession = "";

                try
                {
                    if (DatabaseTypeId == 0)
                    {
                        OleDbConnection connection = (OleDbConnection)obj_Connection;
                        SqlConnection sqlConn = new SqlConnection();
                        using (OleDbCommand cmdSelectOrgEnrollList = new OleDbCommand(StringTable.LoadString025() + tableName, connection))
                        {
                            maxSession = cmdSelectOrgEnrollList.ExecuteScalar();

                        }
                    }
                    else if (DatabaseTypeId == 1)
                    {
                        SqlConnection connection = (SqlConnection)obj_Connection;
                        OleDbConnection oracleConn = new OleDbConnection();


                        using (SqlCommand cmdSelectOrgEnrollList = new SqlCommand(StringTable.LoadString025() + tableName, connection))
                        {
                            maxSession = cmdSelectOrgEnrollList.ExecuteScalar();

                        }
                    }
                    else if (DatabaseTypeId == 2)
                    {
                        SQLiteConnection connection = (SQLiteConnection)obj_Connection;
                        OleDbConnection oleconn = new OleDbConnection();


                        using (SQLiteCommand cmdSelectOrgEnrollList = new SQLiteCommand(StringTable.LoadString025() + tableName, connection))
                        {
                            maxSession = cmdSelectOrgEnrollList.ExecuteScalar();

                        }
                    }

                    if (!string.IsNullOrEmpty(maxSession.ToString()))
                    {
                        // A numeric scalar replaces the SessionID argument, and an empty or DBNull
                        // result leaves it as passed.
                        SessionID = Int32.Parse(maxSession.ToString());

                    }


                }
                catch (Exception oEx)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString394(), oEx.Message);
                }

                if (DatabaseTypeId == 1)
                {
                    SqlConnection connection = (SqlConnection)obj_Connection;
                    OleDbConnection oledbconn = new OleDbConnection();
                    SQLiteConnection oracleConn = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tableName, connection, oledbconn, oracleConn, 1))
                    {
                        using (SqlCommand cmd = new SqlCommand(String.Format(StringTable.LoadString023(), tableName), connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (DatabaseTypeId == 2)
                {
                    SqlConnection connection = new SqlConnection();
                    OleDbConnection oledbconn = new OleDbConnection();
                    SQLiteConnection oracleConn = (SQLiteConnection)obj_Connection;
                    // Passes DatabaseTypeId, which is 2 here, matching the SQLite path of the
                    // existence check.
                    if (!DoesTableExistInDatabase(tableName, connection, oledbconn, oracleConn, DatabaseTypeId))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(String.Format(StringTable.LoadString024(), tableName), oracleConn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                if (SessionID != -1)
                {
                    if (DatabaseTypeId == 1)
                    {
                        SqlConnection connection = (SqlConnection)obj_Connection;
                        // The SQL Server text is LoadString395(), the table name, LoadString274(),
                        // the session number, then LoadString396().
                        using (SqlCommand cmdSelectOrgEnrollList = new SqlCommand(StringTable.LoadString395() +
                                tableName + StringTable.LoadString274() + SessionID + StringTable.LoadString396(), connection))
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter(cmdSelectOrgEnrollList))
                            {
                                da.Fill(table);
                            }

                        }

                    }
                    else if (DatabaseTypeId == 2)
                    {
                        SQLiteConnection connection = (SQLiteConnection)obj_Connection;
                        // The SQLite text uses LoadString397() and LoadString398() in place of the
                        // SQL Server prefix and suffix. The table name and session number sit in
                        // the same places.
                        using (SQLiteCommand cmdSelectOrgEnrollList = new SQLiteCommand(StringTable.LoadString397() +
                                tableName + StringTable.LoadString274() + SessionID + StringTable.LoadString398(), connection))
                        {
                            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmdSelectOrgEnrollList))
                            {
                                da.Fill(table);
                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadString399(), ex.Message);
            }
            // These calls sit outside both the try and the SessionID check. The report is exported
            // and/or emailed even after a logged failure or with SessionID -1, using whatever rows
            // were loaded, possibly none.
            if (taskDetails.ExportChecked)
            {
                this.ExportReport(table);
            }
            if (taskDetails.EmailChecked)
            {
                this.EmailReport(table);
            }
        }

        /// <summary>
        /// Returns true only if the connection chosen by DBType is non-null, open, and reports a
        /// table named TableName. Every other case returns false, including a closed connection, an
        /// unknown DBType and any exception, which is logged. The two unused connection arguments
        /// may be empty placeholders, as the Fill methods pass.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            bool Exists = false;
            object foundTable = null;

            try
            {

                if (DBType == 0)
                {
                    if (oledbconn != null && oledbconn.State == System.Data.ConnectionState.Open)
                    {
                        DataTable tableInfo = null;

                        // Reads the provider's table schema list, with no restrictions, and scans
                        // it row by row.
                        tableInfo = oledbconn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        for (int i = 0; i < tableInfo.Rows.Count; i++)
                        {
                            // A row matches when the LoadString373() column equals LoadString374()
                            // and the LoadString375() column equals TableName. If either column is
                            // missing, IndexOf gives -1, indexing ItemArray throws, and the method
                            // logs and returns false.
                            if (((tableInfo.Rows[i]).ItemArray[tableInfo.Columns.IndexOf(StringTable.LoadString373())]).ToString() == StringTable.LoadString374() && ((tableInfo.Rows[i]).ItemArray[tableInfo.Columns.IndexOf(StringTable.LoadString375())]).ToString() == TableName)
                            {
                                // The loop does not stop at the first match. Later rows cannot
                                // reset Exists, so the result is the same.
                                Exists = true;
                            }
                        }
                    }
                }
                else if (DBType == 1)
                {
                    if (connection != null && connection.State == System.Data.ConnectionState.Open)
                    {
                        // Uses this class's Quotes to wrap the table name before adding it to the
                        // query text.
                        SqlCommand command = new SqlCommand(StringTable.LoadString376() + Quotes(TableName), connection);
                        foundTable = command.ExecuteScalar();
                        command.Dispose();
                        if (foundTable != null)
                        {
                            // string.CompareTo(object) needs a string argument. A non-string
                            // scalar throws ArgumentException, which is caught, so the method
                            // returns false.
                            if (TableName.CompareTo(foundTable) == 0)
                            {
                                Exists = true;
                            }
                        }
                    }
                }
                else if (DBType == 2)
                {
                    if (liteConn != null && liteConn.State == System.Data.ConnectionState.Open)
                    {
                        // The SQLite path formats LoadString377() with the name wrapped by
                        // MailSuite.Support.Common.Quotes, not this class's Quotes.
                        SQLiteCommand command = new SQLiteCommand(String.Format(StringTable.LoadString377(), MailSuite.Support.Common.Quotes(TableName)), liteConn);
                        foundTable = command.ExecuteScalar();
                        command.Dispose();
                        if (foundTable != null)
                        {
                            if (TableName.CompareTo(foundTable) == 0)
                            {
                                Exists = true;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Logged with fixed source and message ids instead of the instance logSource
                // field. The method then falls through and returns false.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.LoadString378(), StringTable.LoadString379(), ex.Message);
            }

            return Exists;
        }

        /// <summary>
        /// Returns "" for null or empty input. Otherwise it returns the string from StringTable.ҳ()
        /// before and after the value, with each occurrence of that string inside the value
        /// replaced by LoadString349() first, so the value cannot end the wrapping early.
        /// </summary>
        public static string Quotes(string varData)
        {
            if (varData != null && varData != string.Empty)
            {
                return StringTable.ҳ() + varData.Replace(StringTable.ҳ(), StringTable.LoadString349()) + StringTable.ҳ();
            }
            else
            {
                return "";
            }


        }

    }
    #endregion
}
