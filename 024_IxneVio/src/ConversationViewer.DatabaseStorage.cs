/*
 * Saves conversation-analysis results from a DataSet into a local or server database, clears those
 * tables again, starts or cancels the mail enumeration jobs, and builds Exchange Web Services
 * subject filters. RecordDatabaseStorage and DeleteDatabaseStorage get one open connection from
 * GetDBConnection together with a DBType code: 0 is OLE DB, 1 is SQL Server and 2 is SQLite. They
 * call DoesTableExistInDatabase before each create or clear. WriteToTable then copies rows in bulk
 * for SQL Server, or inserts them one at a time with parameters through GetParameterValue and
 * ConvertValueToDbtype. Failures are written to the shared error log rather than thrown, so
 * callers always continue.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Controls;
using System.Windows.Threading;
using Pelvera.Office.Application.UI;
using System.Xml.Linq;
using System.Data.SQLite;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ConversationViewer.xaml
    /// </summary>
    public partial class ConversationViewer : UserControl
    {
        /// <summary>
        /// Creates each missing result table and copies its rows, for every table in dsRecords in
        /// the DataSet's own order. A table's columns are chosen by its position in the DataSet,
        /// not by its name. Each table runs in its own try, so an exception on one table is logged
        /// and the loop moves on to the next.
        /// </summary>
        private void RecordDatabaseStorage(DataSet dsRecords)
        {
            ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), typeof(DateTime).ToString());

            // Layout selector: 2 picks the response columns, 3 the conversation statistics columns
            // and 4 the item columns. Only these three values have a CREATE statement below.
            int i = 2;
            short DBType = 0;
            // GetDBConnection fills DBType through ref, and the branches below cast DBConnection
            // to the matching provider type. With 0 the object must be an OleDbConnection, with 1
            // a SqlConnection and with 2 a SQLiteConnection, or the cast throws and is logged for
            // that table.
            object DBConnection = GetDBConnection(ref DBType);
            foreach (DataTable dt in dsRecords.Tables)
            {
                try
                {
                    string TableName = dt.TableName;
                    if (DBType == 0)
                    {
                        OleDbConnection connection = (OleDbConnection)DBConnection;
                        // An existing table is never altered or dropped; rows are simply added to
                        // it. Its columns must therefore already match the DataTable for
                        // WriteToTable to succeed.
                        if (!DoesTableExistInDatabase(TableName, null, connection, null, 0))
                        {
                            string strCreateTable = string.Empty;

                            if (i == 2)
                            {
                                // The OLE DB layouts use LONGTEXT for every column except
                                // ArrivedOn, which is datetime. The other two providers below keep
                                // the same column names and order.
                                strCreateTable = "CREATE TABLE [" + TableName + "] ([UserMailID] LONGTEXT, [ConID] LONGTEXT, [SubConID] LONGTEXT, [Subject] LONGTEXT, [Sender] LONGTEXT, [ArrivedOn] datetime, [ResponseTime] LONGTEXT, [ItemID] LONGTEXT)";
                            }
                            else if (i == 3)
                            {
                                strCreateTable = "CREATE TABLE [" + TableName + "] ([UserMailID] LONGTEXT, [ConID] LONGTEXT, [SubConID] LONGTEXT, [FirstResponse] LONGTEXT, [LastResponse] LONGTEXT, [PeriodOfTopMost] LONGTEXT, [TopmostResponseTime] LONGTEXT,[PeriodOfLeastResponse] LONGTEXT, [LeastResponseTime] LONGTEXT, [LifeOfConversation] LONGTEXT)";
                            }
                            else if (i == 4)
                            {
                                strCreateTable = "CREATE TABLE [" + TableName + "] ([UserMailID] LONGTEXT, [ConID] LONGTEXT, [SubConID] LONGTEXT, [ItemName] LONGTEXT, [ItemID] LONGTEXT, [ItemSubject] LONGTEXT, [ItemArrival] LONGTEXT)";
                            }

                            using (var cmd = new OleDbCommand(strCreateTable, connection))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (DBType == 1)
                    {
                        SqlConnection connection = (SqlConnection)DBConnection;
                        // The SQL Server check queries SYS.TABLES by name, so a table of that name
                        // in any schema counts as existing.
                        if (!DoesTableExistInDatabase(TableName, connection, null, null, 1))
                        {
                            string strCreateTable = string.Empty;
                            if (i == 2)
                            {
                                // Column order matters here: SqlBulkCopy in WriteToTable has no
                                // column mappings and maps source columns to these columns by
                                // position.
                                strCreateTable = "CREATE TABLE " + TableName + " ([UserMailID] [nvarchar](max) NULL, [ConID] [nvarchar](max) NULL, [SubConID] [nvarchar](max) NULL, [Subject] [nvarchar](max) NULL, [Sender] [nvarchar](max) NULL, [ArrivedOn] [datetime] NULL, [ResponseTime] [nvarchar](max) NULL, [ItemID] [nvarchar](max) NULL)";
                            }
                            else if (i == 3)
                            {
                                strCreateTable = "CREATE TABLE " + TableName + " ([UserMailID] [nvarchar](max) NULL, [ConID] [nvarchar](max) NULL, [SubConID] [nvarchar](max) NULL, [FirstResponse] [nvarchar](max) NULL, [LastResponse] [nvarchar](max) NULL, [PeriodOfTopMost] [nvarchar](max) NULL, [TopmostResponseTime] [nvarchar](max) NULL, [PeriodOfLeastResponse] [nvarchar](max) NULL, [LeastResponseTime] [nvarchar](max) NULL, [LifeOfConversation] [nvarchar](max) NULL)";
                            }
                            else if (i == 4)
                            {
                                strCreateTable = "CREATE TABLE " + TableName + " ([UserMailID] [nvarchar](max) NULL, [ConID] [nvarchar](max) NULL, [SubConID] [nvarchar](max) NULL, [ItemName] [nvarchar](max) NULL, [ItemID] [nvarchar](max) NULL, [ItemSubject] [nvarchar](max) NULL, [ItemArrival] [nvarchar](max) NULL)";
                            }

                            using (var cmd = new SqlCommand(strCreateTable, connection))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (DBType == 2)
                    {
                        SQLiteConnection liteConn = (SQLiteConnection)DBConnection;
                        // SQLite stores the declared nvarchar and datetime types with its own type
                        // affinity rules. The INSERT path in WriteToTable names each column, so
                        // order is less critical here.
                        if (!DoesTableExistInDatabase(TableName, null, null, liteConn, 2))
                        {
                            string strCreateTable = string.Empty;
                            if (i == 2)
                            {
                                strCreateTable = "CREATE TABLE " + TableName + " ([UserMailID] [nvarchar] NULL, [ConID] [nvarchar] NULL, [SubConID] [nvarchar] NULL, [Subject] [nvarchar] NULL, [Sender] [nvarchar] NULL, [ArrivedOn] [datetime] NULL, [ResponseTime] [nvarchar] NULL, [ItemID] [nvarchar] NULL)";
                            }
                            else if (i == 3)
                            {
                                strCreateTable = "CREATE TABLE " + TableName + " ([UserMailID] [nvarchar] NULL, [ConID] [nvarchar] NULL, [SubConID] [nvarchar] NULL, [FirstResponse] [nvarchar] NULL, [LastResponse] [nvarchar] NULL, [PeriodOfTopMost] [nvarchar] NULL, [TopmostResponseTime] [nvarchar] NULL, [PeriodOfLeastResponse] [nvarchar] NULL, [LeastResponseTime] [nvarchar] NULL, [LifeOfConversation] [nvarchar] NULL)";
                            }
                            else if (i == 4)
                            {
                                strCreateTable = "CREATE TABLE " + TableName + " ([UserMailID] [nvarchar] NULL, [ConID] [nvarchar] NULL, [SubConID] [nvarchar] NULL, [ItemName] [nvarchar] NULL, [ItemID] [nvarchar] NULL, [ItemSubject] [nvarchar] NULL, [ItemArrival] [nvarchar] NULL)";
                            }

                            using (var cmd = new SQLiteCommand(strCreateTable, liteConn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }

                    // WriteToTable runs even when the table already existed, so each call appends
                    // rows and never replaces them. DeleteDatabaseStorage is what empties the
                    // tables.
                    WriteToTable(DBConnection, dt);
                    // i advances only after WriteToTable returns without throwing. If a table
                    // fails, the next DataTable gets the same layout number.
                    i++;

                }
                catch (Exception ex)
                {
                    // The message names only the stage and not the table, so a logged failure
                    // cannot be matched to a table from this line alone.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RecordDatabaseStorage - II", ex.Message);
                }
            }
        }

        /// <summary>
        /// Empties a fixed set of tables while keeping their definitions, using the same connection
        /// and DBType from GetDBConnection. Tables that do not exist are skipped without error.
        /// Each table is cleared in its own try, so one failure does not stop the rest.
        /// </summary>
        private void DeleteDatabaseStorage()
        {
            short DBType = 0;
            object DBConnection = GetDBConnection(ref DBType);

            // The first three names are tables that RecordDatabaseStorage may create when the
            // DataSet uses those names. The other two are cleared here only if they already exist.
            string[] arrTables = { "ConversationResponse_tbl", "ConversationInformation_tbl", "ConversationItemID_tbl", "Cache_SendAsUsers", "Table1" };
            foreach (string strTable in arrTables)
            {
                try
                {
                    if (DBType == 0)
                    {
                        OleDbConnection connection = (OleDbConnection)DBConnection;
                        if (DoesTableExistInDatabase(strTable, null, connection, null, 0))
                        {
                            using (var cmd = new OleDbCommand("Delete from " + strTable, connection))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (DBType == 1)
                    {
                        SqlConnection connection = (SqlConnection)DBConnection;
                        if (DoesTableExistInDatabase(strTable, connection, null, null, 1))
                        {
                            // SQL Server uses TRUNCATE TABLE, which removes all rows without
                            // logging each one and resets any identity seed. OLE DB and SQLite use
                            // DELETE FROM with no WHERE clause, which removes all rows one by one.
                            using (var cmd = new SqlCommand("Truncate Table " + strTable, connection))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (DBType == 2)
                    {
                        SQLiteConnection liteConn = (SQLiteConnection)DBConnection;
                        if (DoesTableExistInDatabase(strTable, null, null, liteConn, 2))
                        {
                            using (var cmd = new SQLiteCommand("Delete from " + strTable, liteConn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DeleteDatabaseStorage", ex.Message);
                }
            }
        }

        /// <summary>
        /// Cancellation only raises the isProcessEnded flag, which the running enumeration is left
        /// to check. The status text is posted to the UI thread through the Dispatcher, because
        /// this event may be raised on another thread.
        /// </summary>
        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            isProcessEnded = true;
            // BeginInvoke queues the update and returns at once, so the flag is already set before
            // the status text changes.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                try
                {
                    objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdater_ProcessCancel", ex.Message);
                }
            }));
        }

        /// <summary>
        /// Starts a job chosen by the process name carried in the event: "E1" enumerates
        /// conversations with the stored properties and holiday list, and "E2" enumerates search
        /// results. Any other name only resets the status display and the flag.
        /// </summary>
        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;
            // isProcessEnded is cleared before the job begins, so a cancel from an earlier run
            // does not stop this one at once.
            isProcessEnded = false;
            switch (e.ProcessName)
            {
                case "E1":
                    // Both jobs take the user name and password from the same
                    // MailSuite.Support.Valuestore fields. The call runs on the thread that raised
                    // the event and returns only when the enumeration method returns.
                    EnumerateConversation(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, lstProps, lstAllHolidays);
                    break;
                case "E2":
                    EnumerateSearchConversation(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
                    break;
            }
        }

        /// <summary>
        /// Turns a combo-box choice and free text into an Exchange Web Services filter on the item
        /// subject. The choice is found by a case-insensitive substring match, so "Contains any of
        /// these words" still selects the any-word mode. It returns null when the text is null or
        /// empty, when no mode matches, or when building the filter throws.
        /// </summary>
        public SearchFilter GetUserSearch(string strComboText, string strUserText)
        {
            List<SearchFilter> lstSearch = new List<SearchFilter>();
            SearchFilter objSearch = null;
            try
            {
                if (!string.IsNullOrEmpty(strUserText))
                {
                    // The text is split on colon, comma and semicolon. For example, "budget,
                    // Q3;report" gives "budget", " Q3" and "report", which are trimmed when added;
                    // empty pieces such as those from ",," are skipped.
                    string[] strSubject = strUserText.Split(':', ',', ';');
                    if (strComboText.ToLower().Contains("any of these words"))
                    {
                        foreach (string strSingleSub in strSubject)
                        {
                            if (!string.IsNullOrEmpty(strSingleSub))
                            {
                                lstSearch.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, strSingleSub.Trim()));
                            }
                        }
                        // Or combines one substring test per word, so an item matches when its
                        // subject holds at least one of the words.
                        objSearch = new SearchFilter.SearchFilterCollection(LogicalOperator.Or, lstSearch);
                    }
                    else if (strComboText.ToLower().Contains("all of these words"))
                    {
                        foreach (string strSingleSub in strSubject)
                        {
                            if (!string.IsNullOrEmpty(strSingleSub))
                            {
                                lstSearch.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, strSingleSub.Trim()));
                            }
                        }
                        // And requires every word to appear somewhere in the subject, in any
                        // order.
                        objSearch = new SearchFilter.SearchFilterCollection(LogicalOperator.And, lstSearch);
                    }
                    else if (strComboText.ToLower().Contains("the exact phrase"))
                    {
                        lstSearch.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, strUserText.Trim(), ContainmentMode.ExactPhrase, ComparisonMode.IgnoreCase));
                        // The exact-phrase mode does not split the text: the whole trimmed input
                        // becomes one substring test on the subject.
                        objSearch = new SearchFilter.ContainsSubstring(ItemSchema.Subject, strUserText.Trim());
                    }
                    else if (strComboText.ToLower().Contains("none of these words"))
                    {
                        foreach (string strSingleSub in strSubject)
                        {
                            if (!string.IsNullOrEmpty(strSingleSub))
                            {
                                lstSearch.Add(new SearchFilter.Not(new SearchFilter.ContainsSubstring(ItemSchema.Subject, strSingleSub.Trim())));
                            }
                        }
                        // An And of negated substring tests matches only subjects that contain
                        // none of the words.
                        objSearch = new SearchFilter.SearchFilterCollection(LogicalOperator.And, lstSearch);
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUserSearch", ex.Message);
            }
            return objSearch;
        }

        /// <summary>
        /// Returns the folder used for application data, creating it if needed. It first makes sure
        /// a Config folder exists under the machine-wide CommonApplicationData path and looks for
        /// settings.xml there. When that file is missing it falls back to a folder under
        /// CommonDocuments; otherwise it reads the Location inside AppdataFolder elements.
        /// </summary>
        public static string getLogFOlder()
        {
            string appfolder = string.Empty;

            try
            {

                // The path is built from fixed segments joined with backslashes, so it assumes
                // Windows path separators.
                string mainpath = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "1x", "Config");
                if (!Directory.Exists(mainpath))
                {
                    Directory.CreateDirectory(mainpath);
                }
                string file = string.Format("{0}\\settings.xml", mainpath);
                if (!System.IO.File.Exists(file))
                {
                    // The fallback folder is used only when settings.xml is absent. If the file
                    // exists but yields no Location, appfolder stays empty.
                    appfolder = string.Format("{0}\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }

                else
                {
                    XDocument doc = XDocument.Load(file);

                    // When several AppdataFolder elements are present, each overwrites appfolder,
                    // so the last one in document order wins.
                    foreach (var value in doc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // A missing Location element makes Element return null, and reading
                            // Value then throws. That is caught and logged here, and any earlier
                            // value is kept.
                            appfolder = value.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // With an empty appfolder, the Directory calls throw. The outer catch logs this
                // and the method returns the empty string.
                if (!Directory.Exists(appfolder))
                {
                    Directory.CreateDirectory(appfolder);
                }

            }

            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex.Message);
            }
            return appfolder;
        }

        /// <summary>
        /// Builds a SQL string literal by wrapping the value in single quotes and doubling each
        /// embedded quote, so "it's" becomes 'it''s'. A null or empty input gives an empty string,
        /// not a pair of quotes.
        /// </summary>
        public static string Quotes(string varData)
        {
            if (!string.IsNullOrEmpty(varData))
            {
                return "'" + varData.Replace("'", "''") + "'";
            }
            else
                return "";
        }

        /// <summary>
        /// Reports whether a table exists, using only the connection that matches DBType; the other
        /// connection arguments are ignored. It returns false when that connection is null or not
        /// open, when the DBType is not 0, 1 or 2, or when the lookup throws, which is logged.
        /// </summary>
        public static bool DoesTableExistInDatabase(string TableName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            bool doesExits = false;
            object tblEx = null;
            try
            {
                if (DBType == 0)
                {
                    if (oledbconn != null)
                    {
                        if (oledbconn.State == ConnectionState.Open)
                        {
                            DataTable allSchemaTables = null;
                            // A null restriction array asks the provider for every schema object:
                            // tables, views and system tables. The loop therefore filters on
                            // TABLE_TYPE as well as the name.
                            allSchemaTables = oledbconn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, null);
                            for (int i = 0; i < allSchemaTables.Rows.Count; i++)
                            {
                                // The name is compared with ==, so the match is exact and
                                // case-sensitive. The loop does not stop at the first hit but the
                                // result is the same.
                                if (allSchemaTables.Rows[i].ItemArray[allSchemaTables.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE" && allSchemaTables.Rows[i].ItemArray[allSchemaTables.Columns.IndexOf("TABLE_NAME")].ToString() == TableName)
                                {
                                    doesExits = true;
                                }
                            }
                        }
                    }
                }
                else if (DBType == 1)
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            // The table name goes in as a parameter, so it is never spliced into
                            // this lookup query.
                            var sqlExec = new SqlCommand("SELECT name FROM SYS.TABLES WHERE [name]=@name", connection);
                            sqlExec.Parameters.AddWithValue("@name", TableName);
                            tblEx = sqlExec.ExecuteScalar();
                            sqlExec.Dispose();
                            // ExecuteScalar returns the first column of the first row, or null
                            // when no table matches. CompareTo then confirms the returned name
                            // equals TableName.
                            if ((tblEx != null) && (TableName.CompareTo(tblEx) == 0))
                            {
                                doesExits = true;
                            }
                        }
                    }
                }
                else if (DBType == 2)
                {
                    if (liteConn != null)
                    {
                        if (liteConn.State == ConnectionState.Open)
                        {
                            // sqlite_master lists schema objects, and type = 'table' excludes
                            // indexes, views and triggers. The equality on name uses SQLite's
                            // default case-sensitive comparison.
                            var sqlExec = new SQLiteCommand(@"SELECT name FROM sqlite_master WHERE type = 'table' and name = @name ORDER BY 1", liteConn);
                            sqlExec.Parameters.AddWithValue("@name", TableName);
                            tblEx = sqlExec.ExecuteScalar();
                            sqlExec.Dispose();
                            if ((tblEx != null) && (TableName.CompareTo(tblEx) == 0))
                            {
                                doesExits = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog("ConversationViewer", "DoesTableExistsInDatabase", ex.Message);
            }
            return doesExits;
        }

        /// <summary>
        /// Copies every row of dtRecords into the table of the same name, picking the provider from
        /// the connection's type name. Object.ToString on these connection classes returns the full
        /// type name, for example "System.Data.SQLite.SQLiteConnection". That lowercased name
        /// contains "sqliteconnection" but not "sqlconnection", so each type reaches only its own
        /// branch.
        /// </summary>
        private void WriteToTable(object DBConnection, DataTable dtRecords)
        {
            if (DBConnection.ToString().ToLower().Contains("sqlconnection"))
            {
                // SqlBulkCopy sends the whole DataTable in one operation. Without column mappings
                // it matches columns by position, and a failure here is not caught, so it reaches
                // the caller's per-table catch.
                using (SqlBulkCopy objbulk = new SqlBulkCopy((SqlConnection)DBConnection))
                {
                    // Rows are sent in batches of 100, and a timeout of 0 means the copy is never
                    // stopped for taking too long.
                    objbulk.BatchSize = 100;
                    objbulk.BulkCopyTimeout = 0;
                    objbulk.DestinationTableName = dtRecords.TableName;
                    objbulk.WriteToServer(dtRecords);
                }
            }
            else if (DBConnection.ToString().ToLower().Contains("oledbconnection"))
            {
                OleDbConnection dbconn = (OleDbConnection)DBConnection;
                // OLE DB rows are inserted one at a time, each with its own try. A bad row is
                // logged and skipped while the remaining rows are still written.
                foreach (DataRow dr in dtRecords.Rows)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        // The table and column names are placed inside square brackets in the SQL
                        // text, while the row values go in as parameters.
                        sb.Append(string.Format("INSERT INTO [{0}] ", dtRecords.TableName));
                        sb.Append("(");

                        foreach (DataColumn dc in dtRecords.Columns)
                        {
                            try
                            {
                                sb.Append(string.Format("[{0}], ", dc.ColumnName));
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersInList - Third", ex.Message);
                            }
                        }
                        // This removes only the comma of the trailing ", ". For example, "[A],
                        // [B], " becomes "[A], [B] ", and the closing bracket then gives "([A],
                        // [B] )".
                        sb.Remove(sb.Length - 2, 1);
                        sb.Append(")");
                        sb.Append(" VALUES (");

                        List<object> lstValues = new List<object>();
                        foreach (DataColumn dc in dtRecords.Columns)
                        {
                            // Every value is read through ToString, so DBNull and empty strings
                            // both become "" here and are then turned into null, which
                            // GetParameterValue maps to DBNull.
                            string strValue = dr[dc.ColumnName].ToString();
                            if (strValue == "")
                            {
                                strValue = null;
                            }

                            // The value is converted by the column's .NET type, so a DateTime
                            // column is sent as a "yyyy-MM-dd HH:mm:ss" string and an Int32 column
                            // as an int.
                            lstValues.Add(GetParameterValue(strValue, dc.DataType.FullName));
                            sb.Append("?, ");
                        }
                        sb.Remove(sb.Length - 2, 1);
                        string strQuery = sb.Append(")").ToString();
                        // Column names that already carry brackets would come out doubled, such as
                        // "[[X]]". These replacements reduce them back to "[X]".
                        if (strQuery.ToLower().Contains("[["))
                        {
                            strQuery = strQuery.Replace("[[", "[");
                        }

                        if (strQuery.ToLower().Contains("]]"))
                        {
                            strQuery = strQuery.Replace("]]", "]");
                        }
                        using (OleDbCommand cmd = new OleDbCommand(strQuery, dbconn))
                        {
                            foreach (object objValue in lstValues)
                            {
                                // OLE DB parameters are positional: the name "?" is ignored, and
                                // values bind to the placeholders strictly in the order they are
                                // added. That is the column order used above.
                                cmd.Parameters.AddWithValue("?", objValue);
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RecordDatabaseStorage - I", ex.Message);
                    }
                }
            }
            else if (DBConnection.ToString().ToLower().Contains("sqliteconnection"))
            {
                SQLiteConnection liteconn = (SQLiteConnection)DBConnection;
                foreach (DataRow dr in dtRecords.Rows)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("INSERT INTO [{0}] ", dtRecords.TableName));
                        sb.Append("(");

                        foreach (DataColumn dc in dtRecords.Columns)
                        {
                            try
                            {
                                sb.Append(string.Format("[{0}], ", dc.ColumnName));
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersInList - Third", ex.Message);
                            }
                        }
                        sb.Remove(sb.Length - 2, 1);
                        sb.Append(")");
                        sb.Append(" VALUES (");

                        List<object> lstValues = new List<object>();
                        foreach (DataColumn dc in dtRecords.Columns)
                        {
                            string strValue = dr[dc.ColumnName].ToString();
                            if (strValue == "")
                            {
                                strValue = null;
                            }

                            // The placeholder index is taken from lstValues.Count before the value
                            // is added, so @p0 pairs with the first column, @p1 with the second,
                            // and so on.
                            sb.Append(string.Format("@p{0}, ", lstValues.Count));
                            lstValues.Add(GetParameterValue(strValue, dc.DataType.FullName));
                        }
                        sb.Remove(sb.Length - 2, 1);
                        string strQuery = sb.Append(")").ToString();
                        if (strQuery.ToLower().Contains("[["))
                        {
                            strQuery = strQuery.Replace("[[", "[");
                        }

                        if (strQuery.ToLower().Contains("]]"))
                        {
                            strQuery = strQuery.Replace("]]", "]");
                        }
                        using (SQLiteCommand cmd = new SQLiteCommand(strQuery, liteconn))
                        {
                            for (int p = 0; p < lstValues.Count; p++)
                            {
                                // SQLite binds by name, so each value is added under the same @pN
                                // name written into the SQL text.
                                cmd.Parameters.AddWithValue(string.Format("@p{0}", p), lstValues[p]);
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "RecordDatabaseStorage - I", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Produces the value to bind for one cell. A null string gives DBNull.Value, and string
        /// columns are returned unchanged, which keeps their quotes as they are since parameters
        /// need no escaping. Any other type goes through ConvertValueToDbtype, and a null or
        /// SqlTypes null result is turned into DBNull.Value.
        /// </summary>
        private object GetParameterValue(string strValue, string dataType)
        {
            if (strValue == null)
            {
                return DBNull.Value;
            }
            if (dataType == "System.String")
            {
                return strValue;
            }
            object value = ConvertValueToDbtype(strValue, dataType);
            System.Data.SqlTypes.INullable nullable = value as System.Data.SqlTypes.INullable;
            // The SqlTypes null objects returned for null input implement INullable with IsNull
            // set, so this check maps them to DBNull as well.
            return (value == null || (nullable != null && nullable.IsNull)) ? DBNull.Value : value;
        }

        /// <summary>
        /// Converts a value to the form to store for the .NET type named in dbfldType. Nulls become
        /// the matching SqlTypes null, except TimeSpan, which gives TimeSpan.Zero. A parse failure
        /// is logged and the method returns the value as it stood before the switch, unconverted.
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            object dbField;
            try
            {
                // Single quotes are doubled only for System.String. GetParameterValue never sends
                // that type here, so this step applies only to direct callers.
                if (fieldValue != null && dbfldType == "System.String" && fieldValue.ToString().Contains("'"))
                {
                    fieldValue = fieldValue.ToString().Replace("'", "''");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }
            // dbField starts as the input, so it is what the method returns when a case below
            // throws before assigning a new value.
            dbField = fieldValue;

            try
            {
                switch (dbfldType)
                {
                    case "System.Int64":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Every comma and period is removed before parsing, so "1,234" parses
                            // as 1234. The Int32 and Int16 cases follow the same steps.
                            if (fieldValue.ToString().Contains(","))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains("."))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            // long.Parse uses the current culture and throws on text that is not a
                            // whole number after the removals. The catch below then returns the
                            // raw input.
                            dbField = long.Parse(fieldValue.ToString());
                        }
                        break;
                    // The value from GetParameterValue is always a string, so on that path this
                    // case stores the ASCII bytes of the text.
                    case "System.Byte[]":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            // A byte array is kept as it is; any other value is stored as its ASCII
                            // bytes, not as the type name "System.Byte[]".
                            dbField = System.Text.Encoding.ASCII.GetBytes(fieldValue.ToString());
                            dbField = fieldValue as byte[] ?? (byte[])dbField;
                        }
                        break;
                    case "System.Boolean":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // The words yes, no, 1 and 0 are mapped to true or false, ignoring
                            // case. bool.Parse then accepts only "true" or "false", ignoring case,
                            // and any other text throws.
                            if (fieldValue.ToString().ToLower() == "yes")
                                fieldValue = "true";

                            if (fieldValue.ToString().ToLower() == "no")
                                fieldValue = "false";

                            if (fieldValue.ToString().ToLower() == "1")
                                fieldValue = "true";

                            if (fieldValue.ToString().ToLower() == "0")
                                fieldValue = "false";
                            dbField = bool.Parse(fieldValue.ToString());
                        }
                        break;
                    // Dates are sent as "yyyy-MM-dd HH:mm:ss" text, not as DateTime objects, so
                    // every provider receives the same sortable format.
                    case "System.DateTime":
                        if (fieldValue != null)
                        {
                            try
                            {
                                dbField = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            catch
                            {
                                // If the text cannot be read with the invariant culture, it is
                                // read again with the current culture. If that also fails, the
                                // outer catch logs it and the raw input is returned.
                                dbField = Convert.ToDateTime(fieldValue, CultureInfo.CurrentCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            dbField = string.Format("{0}", dbField);
                        }
                        else
                            dbField = System.Data.SqlTypes.SqlDateTime.Null;

                        break;
                    // DateTimeOffset input is read through Convert.ToDateTime with no culture
                    // fallback and formatted the same way, so any offset is not kept in the
                    // output.
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            dbField = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            dbField = string.Format("{0}", dbField);
                        }
                        break;
                    case "System.Decimal":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are stripped for Decimal and Double, and the invariant
                            // culture is used, so "1,234.50" parses as 1234.50 and the decimal
                            // point is kept.
                            if (fieldValue.ToString().Contains(","))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            dbField = decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(","))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            dbField = double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(","))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains("."))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            dbField = int.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.Single":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Single, Byte and Guid are parsed only to check the text, then stored
                            // back as their string form. For example, "7" for Byte gives the
                            // string "7".
                            dbField = float.Parse(fieldValue.ToString());
                            dbField = string.Format("{0}", dbField);
                        }
                        break;
                    case "System.Int16":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (fieldValue.ToString().Contains(","))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains("."))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            dbField = short.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        if (fieldValue == null)
                        {
                            // A null TimeSpan becomes TimeSpan.Zero rather than a SqlTypes null,
                            // so GetParameterValue would pass it on as a zero duration and not as
                            // DBNull.
                            dbField = TimeSpan.Zero;
                        }
                        else
                        {
                            dbField = TimeSpan.Parse(fieldValue.ToString());
                            dbField = string.Format("{0}", dbField);
                        }
                        break;
                    case "System.Byte":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            dbField = byte.Parse(fieldValue.ToString());
                            dbField = string.Format("{0}", dbField);
                        }
                        break;
                    case "System.Guid":
                        if (fieldValue == null)
                        {
                            dbField = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            dbField = System.Guid.Parse(fieldValue.ToString());
                            dbField = string.Format("{0}", dbField);
                        }
                        break;
                    // Any type not listed, such as System.String, is stored as its string form.
                    // The single-quote doubling from the first step still applies to it.
                    default:
                        if (fieldValue == null)
                        {

                            dbField = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            dbField = fieldValue;
                            dbField = string.Format("{0}", dbField);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Every conversion failure ends here and is only logged. Callers cannot tell a
                // converted value from the raw input returned after a failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);

            }
            return dbField;
        }
    }
}
