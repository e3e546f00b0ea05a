/*
 * Stores and reads Exchange report data in a database that may be reached through OleDb, SQL
 * Server or SQLite, and holds a few Exchange helpers alongside. GetDatabaseSettings supplies one
 * connection object and sets a type code by reference (0 OleDb, 1 SQL Server, 2 SQLite), and each
 * storage method branches on that code or on the connection's text. CreateStorageTables creates
 * any missing tables and inserts rows, and ClearStorageTables empties three fixed tables.
 * InsertTableRows and WriteToDatabase build one parameterised INSERT per row, or bulk-copy for SQL
 * Server. The Exchange helpers collect folders recursively, test impersonation, open a remote
 * PowerShell runspace and format date filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using ExchgTaskRunner;
using static Pelvera.Office.Application.Logging.ErrorLog;
using IxneVio;

namespace ExchangeReports
{
    internal partial class BounceMailReader
    {
        /// <summary>
        /// Reads the rows of the newest session from GetBounceMail_tbl using whichever backend
        /// GetDatabaseSettings reports, then exports them locally, by email, or both. A query
        /// failure is logged under "FillBounceMail - End" and an export failure under
        /// "FillBounceMail - I", so the log shows which stage failed.
        /// </summary>
        public void FillBounceMail(ExchgTaskRunner.XmlDetails details)
        {
            try
            {
                string tableName = "GetBounceMail_tbl";
                DataTable databaseTable = new DataTable();
                // GetDatabaseSettings sets this by reference. For any code other than 0, 1 or 2 no
                // query runs, the table stays empty and nothing is exported.
                short databaseType = 0;
                object connection = GetDatabaseSettings(ref databaseType);
                // The subquery keeps only rows whose SessionID equals the highest one stored. For
                // example, with SessionIDs 3, 3, 4, 4, 4 the result is the three rows from session
                // 4. The bracketed names are accepted by all three backends.
                string query = "select * from " + tableName + " where [SessionID] IN (select MAX([SessionID]) from " + tableName + ")";
                if (databaseType == 0)
                {
                    OleDbConnection oleDbConnection = (OleDbConnection)connection;
                    using (OleDbCommand oleDbCommand = new OleDbCommand(query, oleDbConnection))
                    {
                        using (OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(oleDbCommand))
                        {
                            // A DataAdapter opens a closed connection for Fill and closes it again
                            // afterwards, and leaves an already open connection open.
                            oleDbDataAdapter.Fill(databaseTable);
                        }
                    }
                }
                else if (databaseType == 1)
                {
                    SqlConnection sqlConnection = (SqlConnection)connection;
                    using (SqlCommand sqlCommand = new SqlCommand(query, sqlConnection))
                    {
                        using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand))
                        {
                            sqlDataAdapter.Fill(databaseTable);
                        }
                    }
                }
                else if (databaseType == 2)
                {
                    SQLiteConnection sQLiteConnection = (SQLiteConnection)connection;
                    using (SQLiteCommand sQLiteCommand = new SQLiteCommand(query, sQLiteConnection))
                    {
                        using (SQLiteDataAdapter sQLiteDataAdapter = new SQLiteDataAdapter(sQLiteCommand))
                        {
                            sQLiteDataAdapter.Fill(databaseTable);
                        }
                    }
                }
                // With no rows the export is skipped entirely.
                if (databaseTable.Rows.Count != 0)
                {
                    try
                    {
                        // The columns are removed from a copy, so databaseTable keeps its full
                        // schema.
                        DataTable dataTable = databaseTable.Copy();
                        // These three storage columns are dropped so that both export paths
                        // receive only the report columns.
                        dataTable.Columns.RemoveColumns(new string[]
                        {
                        "Refreshed On",
                        "SessionID",
                        "ConvID"
                        });
                        // The two flags are independent, so a run may export locally, by email,
                        // both, or neither.
                        if (details.ExportChecked)
                        {
                            ExportToLocal(details, dataTable, "Bounced Mails", "");
                        }
                        if (details.EmailChecked)
                        {
                            ExportByEmail(details, dataTable, "Bounced Mails", "");
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog(this.logSource, "FillBounceMail - I", ex.Message);
                    }
                }
            }
            catch (Exception ex2)
            {
                ActiveErrorLogWriter.WriteToLog(this.logSource, "FillBounceMail - End", ex2.Message);
            }
        }
        /// <summary>
        /// Walks the folder tree depth first and adds each child folder to the shared folders
        /// collection before that child's own subfolders, so parents always come before their
        /// descendants. The same collection is passed down and returned, which is why the recursive
        /// call's return value is ignored. On failure it returns whatever has been gathered so far.
        /// </summary>
        private Collection<Folder> CollectSubFolders(Folder parentFolder, Collection<Folder> folders)
        {
            try
            {
                // A page size of int.MaxValue asks the server for all direct children in a single
                // FindFolders call.
                FolderView view = new FolderView(int.MaxValue);
                FindFoldersResults findFoldersResults = parentFolder.FindFolders(view);
                int num = 0;
                using (IEnumerator<Folder> enumerator = findFoldersResults.Folders.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        Folder current = enumerator.Current;
                        try
                        {
                            // Only a folder that passes this check is added and descended into.
                            // The bound comes from Valuestore.ExportSubFolderLimit.
                            if (num <= Valuestore.ExportSubFolderLimit)
                            {
                                folders.Add(current);
                                // This extra FindFolders call checks for children before
                                // recursing. It costs one server round trip for every folder
                                // visited.
                                if (current.FindFolders(view).TotalCount > 0)
                                {
                                    this.CollectSubFolders(current, folders);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one child is logged and the loop goes on with its
                            // siblings, so a single inaccessible folder does not end the walk.
                            ActiveErrorLogWriter.WriteToLog(this.logSource, "GetSubFOlders_foreach", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                // This catches failures in listing the parent's children. The folders gathered
                // before the failure are still returned.
                ActiveErrorLogWriter.WriteToLog(this.logSource, "GetSubFOlders", ex2.Message);
            }
            return folders;
        }
        /// <summary>
        /// Counts rows per Sender, keeps the up to ten senders with the most rows, and returns all
        /// of their rows in one table, in descending order of count. For example, with A having 5
        /// rows, B 3 and C 1, the result holds A's 5 rows, then B's 3, then C's 1. If grdTable is
        /// empty, the result is an empty DataTable with no columns.
        /// </summary>
        public DataTable GetTop10Records(DataTable grdTable)
        {
            DataTable result = new DataTable();
            try
            {
                // GroupBy yields groups in the order each sender first appears, and LINQ orderby
                // is stable, so senders with equal counts keep that order before Take(10) cuts the
                // list. The sender key is row["Sender"].ToString(), so a DBNull sender groups
                // under the empty string.
                var topSenders = (from row in grdTable.AsEnumerable()
                                  group row by new { Sender = row["Sender"].ToString() }
                                  into g
                                  select new
                                  {
                                      strFrom = g.Key.Sender,
                                      Count = g.Count()
                                  } into g
                                  orderby g.Count descending
                                  select g).Take(10);
                foreach (var sender in topSenders)
                {
                    // For the first sender, CopyToDataTable creates a new table with grdTable's
                    // columns. Each later sender's rows are then appended into that same table
                    // through the overload that takes a target table.
                    if (result.Rows.Count == 0)
                    {
                        result = (from row in grdTable.AsEnumerable()
                                  where row["Sender"].Equals(sender.strFrom)
                                  select row).CopyToDataTable<DataRow>().Copy();
                    }
                    else
                    {
                        (from row in grdTable.AsEnumerable()
                         where row["Sender"].Equals(sender.strFrom)
                         select row).CopyToDataTable(result, LoadOption.PreserveChanges);
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the method returns whatever rows were gathered before it, which
                // may be none.
                ActiveErrorLogWriter.WriteToLog(this.logSource, "GetTop10Records", ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Steps one day at a time until the date is neither a weekend day nor a holiday. For
        /// example, a Saturday with weekend days {Saturday, Sunday} moves to Monday, and if that
        /// Monday is also in holidays it moves on to Tuesday. weekendDays must leave at least one
        /// day of the week free, otherwise the loop does not end.
        /// </summary>
        private static DateTime AdvanceToWorkingDay(DateTime date, List<DateTime> holidays, List<DayOfWeek> weekendDays)
        {
            while (!IsWorkingDay(date, holidays, weekendDays))
            {
                date = date.AddDays(1.0);
            }
            return date;
        }
        private static bool IsWorkingDay(DateTime date, List<DateTime> holidays, List<DayOfWeek> weekendDays)
        {
            // Holidays are matched by DateTime equality, which includes the time of day. A holiday
            // stored at midnight therefore matches only a date that is also at midnight.
            return !weekendDays.Contains(date.DayOfWeek) && !holidays.Contains(date);
        }
        /// <summary>
        /// For each table in the DataSet, creates the table in the database if it is missing, with
        /// a column layout chosen by the table's position, and then inserts all of its rows. The
        /// connection is fetched once and shared by every table. A failure on one table is logged
        /// and the loop moves on to the next.
        /// </summary>
        private void CreateStorageTables(DataSet dataSet)
        {
            ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            // schemaIndex selects the schema for each table in order: the first table gets the response
            // layout (2), the second the information layout (3), the third the item-ID layout (4).
            // A fourth table leaves the command text empty.
            int schemaIndex = 2;
            short databaseType = 0;
            object dbConnection = GetDatabaseSettings(ref databaseType);
            // Tables are handled in the DataSet's order, and the layout follows that position
            // rather than the table name, so the order of tables in the DataSet decides each
            // table's schema.
            foreach (DataTable dataTable in dataSet.Tables)
            {
                try
                {
                    string tableName = dataTable.TableName;
                    if (databaseType == 0)
                    {
                        OleDbConnection connection = (OleDbConnection)dbConnection;
                        SqlConnection emptySqlConnection = new SqlConnection();
                        SQLiteConnection emptySqliteConnection = new SQLiteConnection();
                        // DoesTableExistInDatabase takes one connection for each backend plus a
                        // type code. Freshly created, unused connections fill the slots for the
                        // backends that are not in use.
                        if (DoesTableExistInDatabase(tableName, emptySqlConnection, connection, emptySqliteConnection, 0) == false)
                        {
                            string commandText = string.Empty;
                            if (schemaIndex == 2)
                            {
                                // This uses the Access/Jet dialect: LONGTEXT text columns, a
                                // datetime ArrivedOn column, and a bracketed table name.
                                commandText = string.Concat(new string[]
                                {
                                "CREATE TABLE [",
                                tableName,
                                "] ([UserMailID] LONGTEXT, [ConID] LONGTEXT, [SubConID] LONGTEXT, [Subject] LONGTEXT, [Sender] LONGTEXT, [ArrivedOn] datetime, [ResponseTime] LONGTEXT, [ItemID] LONGTEXT)"
                                });
                            }
                            else if (schemaIndex == 3)
                            {
                                commandText = string.Concat(new string[]
                                {
                                "CREATE TABLE [",
                                tableName,
                                "] ([UserMailID] LONGTEXT, [ConID] LONGTEXT, [SubConID] LONGTEXT, [FirstResponse] LONGTEXT, [LastResponse] LONGTEXT, [PeriodOfTopMost] LONGTEXT, [TopmostResponseTime] LONGTEXT,[PeriodOfLeastResponse] LONGTEXT, [LeastResponseTime] LONGTEXT, [LifeOfConversation] LONGTEXT)"
                                });
                            }
                            else if (schemaIndex == 4)
                            {
                                commandText = string.Concat(new string[]
                                {
                                "CREATE TABLE [",
                                tableName,
                                "] ([UserMailID] LONGTEXT, [ConID] LONGTEXT, [SubConID] LONGTEXT, [ItemName] LONGTEXT, [ItemID] LONGTEXT, [ItemSubject] LONGTEXT, [ItemArrival] LONGTEXT)"
                                });
                            }
                            using (OleDbCommand oleDbCommand = new OleDbCommand(commandText, connection))
                            {
                                oleDbCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (databaseType == 1)
                    {
                        SqlConnection sqlConnection = (SqlConnection)dbConnection;
                        OleDbConnection emptyOleDbConnection = new OleDbConnection();
                        SQLiteConnection emptySqliteConnection = new SQLiteConnection();
                        if (DoesTableExistInDatabase(tableName, sqlConnection, emptyOleDbConnection, emptySqliteConnection, 1) == false)
                        {
                            string commandText2 = string.Empty;
                            if (schemaIndex == 2)
                            {
                                // This uses the SQL Server dialect: nullable nvarchar(max) columns
                                // and datetime for ArrivedOn. The table name is not bracketed
                                // here.
                                commandText2 = string.Concat(new string[]
                                {
                                "CREATE TABLE ",
                                tableName,
                                " ([UserMailID] [nvarchar](max) NULL, [ConID] [nvarchar](max) NULL, [SubConID] [nvarchar](max) NULL, [Subject] [nvarchar](max) NULL, [Sender] [nvarchar](max) NULL, [ArrivedOn] [datetime] NULL, [ResponseTime] [nvarchar](max) NULL, [ItemID] [nvarchar](max) NULL)"
                                });
                            }
                            else if (schemaIndex == 3)
                            {
                                commandText2 = string.Concat(new string[]
                                {
                                "CREATE TABLE ",
                                tableName,
                                " ([UserMailID] [nvarchar](max) NULL, [ConID] [nvarchar](max) NULL, [SubConID] [nvarchar](max) NULL, [FirstResponse] [nvarchar](max) NULL, [LastResponse] [nvarchar](max) NULL, [PeriodOfTopMost] [nvarchar](max) NULL, [TopmostResponseTime] [nvarchar](max) NULL, [PeriodOfLeastResponse] [nvarchar](max) NULL, [LeastResponseTime] [nvarchar](max) NULL, [LifeOfConversation] [nvarchar](max) NULL)"
                                });
                            }
                            else if (schemaIndex == 4)
                            {
                                commandText2 = string.Concat(new string[]
                                {
                                "CREATE TABLE ",
                                tableName,
                                " ([UserMailID] [nvarchar](max) NULL, [ConID] [nvarchar](max) NULL, [SubConID] [nvarchar](max) NULL, [ItemName] [nvarchar](max) NULL, [ItemID] [nvarchar](max) NULL, [ItemSubject] [nvarchar](max) NULL, [ItemArrival] [nvarchar](max) NULL)"
                                });
                            }
                            using (SqlCommand sqlCommand = new SqlCommand(commandText2, sqlConnection))
                            {
                                sqlCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (databaseType == 2)
                    {
                        SQLiteConnection sQLiteConnection = (SQLiteConnection)dbConnection;
                        OleDbConnection emptyOleDbConnection = new OleDbConnection();
                        SqlConnection emptySqlConnection = new SqlConnection();
                        if (DoesTableExistInDatabase(tableName, emptySqlConnection, emptyOleDbConnection, sQLiteConnection, 2) == false)
                        {
                            string cmdText = string.Empty;
                            if (schemaIndex == 2)
                            {
                                // SQLite accepts these type names. A declared type containing
                                // "CHAR" gets TEXT affinity, so these columns store text.
                                cmdText = string.Concat(new string[]
                                {
                                "CREATE TABLE ",
                                tableName,
                                " ([UserMailID] [nvarchar] NULL, [ConID] [nvarchar] NULL, [SubConID] [nvarchar] NULL, [Subject] [nvarchar] NULL, [Sender] [nvarchar] NULL, [ArrivedOn] [datetime] NULL, [ResponseTime] [nvarchar] NULL, [ItemID] [nvarchar] NULL)"
                                });
                            }
                            else if (schemaIndex == 3)
                            {
                                cmdText = string.Concat(new string[]
                                {
                                "CREATE TABLE ",
                                tableName,
                                " ([UserMailID] [nvarchar] NULL, [ConID] [nvarchar] NULL, [SubConID] [nvarchar] NULL, [FirstResponse] [nvarchar] NULL, [LastResponse] [nvarchar] NULL, [PeriodOfTopMost] [nvarchar] NULL, [TopmostResponseTime] [nvarchar] NULL, [PeriodOfLeastResponse] [nvarchar] NULL, [LeastResponseTime] [nvarchar] NULL, [LifeOfConversation] [nvarchar] NULL)"
                                });
                            }
                            else if (schemaIndex == 4)
                            {
                                cmdText = string.Concat(new string[]
                                {
                                "CREATE TABLE ",
                                tableName,
                                " ([UserMailID] [nvarchar] NULL, [ConID] [nvarchar] NULL, [SubConID] [nvarchar] NULL, [ItemName] [nvarchar] NULL, [ItemID] [nvarchar] NULL, [ItemSubject] [nvarchar] NULL, [ItemArrival] [nvarchar] NULL)"
                                });
                            }
                            using (SQLiteCommand sQLiteCommand = new SQLiteCommand(cmdText, sQLiteConnection))
                            {
                                sQLiteCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    // Rows are inserted whether the table was just created or already existed.
                    // Existing rows are not removed here; that is what ClearStorageTables does for
                    // its three tables.
                    this.InsertTableRows(dbConnection, dataTable);
                    // schemaIndex advances for every table, including one that throws, so each table
                    // keeps its own layout.
                    schemaIndex++;
                }
                catch (Exception ex)
                {
                    // InsertTableRows' SQL Server bulk-copy path has no catch of its own, so its
                    // failures arrive here and are logged with this tag.
                    ActiveErrorLogWriter.WriteToLog(this.logSource, "RecordDatabaseStorage - II", ex.Message);
                    schemaIndex++;
                }
            }
        }
        /// <summary>
        /// Empties three fixed tables if they exist, keeping their definitions, so that a later
        /// insert starts from no rows. Each table has its own try, so a failure on one does not
        /// stop the others.
        /// </summary>
        private void ClearStorageTables()
        {
            short databaseType = 0;
            object dbConnection = GetDatabaseSettings(ref databaseType);
            // These names are fixed. They do not depend on the DataSet that CreateStorageTables
            // receives.
            string[] tableNames = new string[]
            {
            "ConversationResponse_tbl",
            "ConversationInformation_tbl",
            "ConversationItemID_tbl"
            };
            foreach (string tableName in tableNames)
            {
                try
                {
                    if (databaseType == 0)
                    {
                        OleDbConnection connection = (OleDbConnection)dbConnection;
                        SqlConnection emptySqlConnection = new SqlConnection();
                        SQLiteConnection emptySqliteConnection = new SQLiteConnection();
                        // Only tables that exist are emptied. A missing table is skipped without
                        // any log entry.
                        if (DoesTableExistInDatabase(tableName, emptySqlConnection, connection, emptySqliteConnection, 0) == true)
                        {
                            // DELETE without a WHERE clause removes every row and leaves the table
                            // in place.
                            using (OleDbCommand oleDbCommand = new OleDbCommand("Delete from " + tableName, connection))
                            {
                                oleDbCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (databaseType == 1)
                    {
                        SqlConnection sqlConnection = (SqlConnection)dbConnection;
                        OleDbConnection emptyOleDbConnection = new OleDbConnection();
                        SQLiteConnection emptySqliteConnection = new SQLiteConnection();
                        if (DoesTableExistInDatabase(tableName, sqlConnection, emptyOleDbConnection, emptySqliteConnection, 1) == true)
                        {
                            // The SQL Server path sends the text "Truncate " followed by the table
                            // name, instead of DELETE.
                            using (SqlCommand sqlCommand = new SqlCommand("Truncate " + tableName, sqlConnection))
                            {
                                sqlCommand.ExecuteNonQuery();
                            }
                        }
                    }
                    else if (databaseType == 2)
                    {
                        SQLiteConnection sQLiteConnection = (SQLiteConnection)dbConnection;
                        OleDbConnection emptyOleDbConnection = new OleDbConnection();
                        SqlConnection emptySqlConnection = new SqlConnection();
                        if (DoesTableExistInDatabase(tableName, emptySqlConnection, emptyOleDbConnection, sQLiteConnection, 2) == true)
                        {
                            using (SQLiteCommand sQLiteCommand = new SQLiteCommand("Delete from " + tableName, sQLiteConnection))
                            {
                                sQLiteCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ActiveErrorLogWriter.WriteToLog(this.logSource, "DeleteDatabaseStorage", ex.Message);
                }
            }
        }
        /// <summary>
        /// Inserts every row of table into the database table with the same name, choosing the
        /// method from the connection's text. For SQL Server it uses bulk copy. For OleDb and
        /// SQLite it builds one positional-parameter INSERT per row, and a row that fails is logged
        /// and skipped.
        /// </summary>
        private void InsertTableRows(object connection, DataTable table)
        {
            // The branches are tested in order against the lowercased ToString() text. If none
            // matches, nothing is inserted and no error is raised.
            if (connection.ToString().ToLower().Contains("sqlconnection"))
            {
                SqlConnection sqlConnection = (SqlConnection)connection;
                using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(sqlConnection))
                {
                    // Rows are sent in batches of 100, and a timeout of 0 means no time limit.
                    // Without ColumnMappings, SqlBulkCopy maps columns by position, so the
                    // DataTable's column order must match the destination table's column order.
                    sqlBulkCopy.BatchSize = 100;
                    sqlBulkCopy.BulkCopyTimeout = 0;
                    sqlBulkCopy.DestinationTableName = table.TableName;
                    sqlBulkCopy.WriteToServer(table);
                }
            }
            else if (connection.ToString().ToLower().Contains("oledbconnection"))
            {
                OleDbConnection oleDbConnection = (OleDbConnection)connection;
                // Each row gets its own statement and its own try, so one rejected row does not
                // stop the rows after it.
                foreach (DataRow dataRow in table.Rows)
                {
                    try
                    {
                        StringBuilder stringBuilder = new StringBuilder();
                        List<object> values = new List<object>();
                        stringBuilder.Append(string.Format("INSERT INTO [{0}] ", table.TableName));
                        stringBuilder.Append("(");
                        foreach (DataColumn dataColumn in table.Columns)
                        {
                            try
                            {
                                stringBuilder.Append(string.Format("[{0}], ", dataColumn.ColumnName));
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "GetUsersInList - Third", ex.Message);
                            }
                        }
                        // This removes only the last comma and keeps its trailing space. For
                        // columns A and B, "([A], [B], " becomes "([A], [B] " and then "([A], [B]
                        // )". The VALUES list is trimmed the same way into "(?, ? )".
                        stringBuilder.Remove(stringBuilder.Length - 2, 1);
                        stringBuilder.Append(")");
                        stringBuilder.Append(" VALUES (");
                        foreach (DataColumn dataColumn2 in table.Columns)
                        {
                            // DBNull.ToString() returns an empty string, so a DBNull cell and an
                            // empty text cell both become null at this point.
                            string cellText = dataRow[dataColumn2.ColumnName].ToString();
                            if (cellText == "")
                            {
                                cellText = null;
                            }
                            // The value is converted according to the full CLR type name of the
                            // column, such as "System.Int32".
                            object dbValue = ConvertValueToDbType(cellText, dataColumn2.DataType.FullName);
                            stringBuilder.Append("?, ");
                            // Columns that are not Int32 are sent as strings. string.Format
                            // renders a null argument as empty text, so a null converted value is
                            // sent as "" and not as DBNull.
                            if (dataColumn2.DataType.FullName != "System.Int32")
                            {
                                values.Add(string.Format("{0}", dbValue));
                            }
                            else
                            {
                                // Int32 columns keep their typed value, and a null value is sent
                                // as DBNull.
                                values.Add(dbValue ?? DBNull.Value);
                            }
                        }
                        stringBuilder.Remove(stringBuilder.Length - 2, 1);
                        string cmdText = stringBuilder.Append(")").ToString();
                        // A column or table name that already carries brackets, such as
                        // "[Sender]", is wrapped again as "[[Sender]]". These replacements
                        // collapse it back to "[Sender]". They apply to the whole command text.
                        if (cmdText.ToLower().Contains("[["))
                        {
                            cmdText = cmdText.Replace("[[", "[");
                        }
                        if (cmdText.ToLower().Contains("]]"))
                        {
                            cmdText = cmdText.Replace("]]", "]");
                        }
                        OleDbCommand oleDbCommand = new OleDbCommand(cmdText, oleDbConnection);
                        foreach (object value in values)
                        {
                            // OleDb binds parameters by position and ignores their names. The
                            // order of values therefore has to match the order of the ? marks, and
                            // it does because both loops walk table.Columns in the same order.
                            oleDbCommand.Parameters.AddWithValue("?", value);
                        }
                        oleDbCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex2)
                    {
                        ActiveErrorLogWriter.WriteToLog(this.logSource, "RecordDatabaseStorage - I", ex2.Message);
                    }
                }
            }
            else if (connection.ToString().ToLower().Contains("sqliteconnection"))
            {
                SQLiteConnection sQLiteConnection = (SQLiteConnection)connection;
                // The SQLite path builds the same statement shape and the same value list as the
                // OleDb path above.
                foreach (DataRow dataRow2 in table.Rows)
                {
                    try
                    {
                        StringBuilder stringBuilder2 = new StringBuilder();
                        List<object> values2 = new List<object>();
                        stringBuilder2.Append(string.Format("INSERT INTO [{0}] ", table.TableName));
                        stringBuilder2.Append("(");
                        foreach (DataColumn dataColumn3 in table.Columns)
                        {
                            try
                            {
                                stringBuilder2.Append(string.Format("[{0}], ", dataColumn3.ColumnName));
                            }
                            catch (Exception ex3)
                            {
                                ActiveErrorLogWriter.WriteToLog(this.logSource, "GetUsersInList - Third", ex3.Message);
                            }
                        }
                        stringBuilder2.Remove(stringBuilder2.Length - 2, 1);
                        stringBuilder2.Append(")");
                        stringBuilder2.Append(" VALUES (");
                        foreach (DataColumn dataColumn4 in table.Columns)
                        {
                            string cellText = dataRow2[dataColumn4.ColumnName].ToString();
                            if (cellText == "")
                            {
                                cellText = null;
                            }
                            object dbValue = ConvertValueToDbType(cellText, dataColumn4.DataType.FullName);
                            stringBuilder2.Append("?, ");
                            if (dataColumn4.DataType.FullName != "System.Int32")
                            {
                                values2.Add(string.Format("{0}", dbValue));
                            }
                            else
                            {
                                values2.Add(dbValue ?? DBNull.Value);
                            }
                        }
                        stringBuilder2.Remove(stringBuilder2.Length - 2, 1);
                        string cmdText2 = stringBuilder2.Append(")").ToString();
                        if (cmdText2.ToLower().Contains("[["))
                        {
                            cmdText2 = cmdText2.Replace("[[", "[");
                        }
                        if (cmdText2.ToLower().Contains("]]"))
                        {
                            cmdText2 = cmdText2.Replace("]]", "]");
                        }
                        SQLiteCommand sQLiteCommand = new SQLiteCommand(cmdText2, sQLiteConnection);
                        foreach (object value in values2)
                        {
                            // The parameters are added without names, in column order, to match
                            // the positional ? placeholders.
                            sQLiteCommand.Parameters.AddWithValue(null, value);
                        }
                        sQLiteCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex4)
                    {
                        ActiveErrorLogWriter.WriteToLog(this.logSource, "RecordDatabaseStorage - I", ex4.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Opens a remote PowerShell runspace to the Exchange configuration endpoint using the
        /// stored user name and password with Basic authentication. The caller owns the returned
        /// runspace and is responsible for closing it. If the failure happens before
        /// CreateRunspace, the method returns null.
        /// </summary>
        public Runspace GetServiceRunspace()
        {
            Runspace result = null;
            try
            {
                // PSCredential takes a SecureString, so the stored plain password is copied into
                // one character by character.
                System.Security.SecureString secureString = new System.Security.SecureString();
                string password = Valuestore.Password;
                for (int i = 0; i < password.Length; i++)
                {
                    char c = password[i];
                    secureString.AppendChar(c);
                }
                PSCredential credential = new PSCredential(Valuestore.UserName, secureString);
                WSManConnectionInfo wSManConnectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential)
                {
                    AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic
                };
                // When HasDefaultProxy returns true, the connection uses the Internet Explorer
                // proxy configuration.
                if (HasDefaultProxy())
                {
                    wSManConnectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                // These timeouts are in milliseconds, so both the open and each operation are
                // allowed 50 seconds.
                wSManConnectionInfo.OpenTimeout = 50000;
                wSManConnectionInfo.OperationTimeout = 50000;
                // The connection follows at most four server redirections.
                wSManConnectionInfo.MaximumConnectionRedirectionCount = 4;
                result = RunspaceFactory.CreateRunspace(wSManConnectionInfo);
                // result is assigned before Open. If Open throws, the caller receives a runspace
                // that was created but not opened.
                result.Open();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(this.logSource, "GetServiceRunspace", ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Turns the report's date option into a "start&amp;end" string of two dates in MM/dd/yyyy
        /// form. For a start date D: "On" gives D&amp;D, "On or before" gives D minus one year
        /// &amp; D, "On or after" gives D &amp; today, and any option without "On" gives start
        /// &amp; end.
        /// </summary>
        private string BuildDateFilter(ExchgTaskRunner.XmlDetails data)
        {
            string dateFilter = data.DateSeries;
            // Any option containing "On" takes the relative branch. A value containing "On" that
            // matches none of the three cases below is returned unchanged.
            if (dateFilter.Contains("On"))
            {
                object value = ConvertValueToDbType(data.StartDate, "System.DateTime");
                switch (dateFilter)
                {
                    case "On":
                        dateFilter = Convert.ToDateTime(value).ToString("MM/dd/yyyy") + "&" + Convert.ToDateTime(value).ToString("MM/dd/yyyy");
                        break;
                    case "On or before":
                        // The lower bound reaches back exactly one year before the start date.
                        dateFilter = Convert.ToDateTime(value).AddYears(-1).ToString("MM/dd/yyyy") + "&" + Convert.ToDateTime(value).ToString("MM/dd/yyyy");
                        break;
                    case "On or after":
                        // The upper bound is today's date, taken at the moment of the call.
                        dateFilter = Convert.ToDateTime(value).ToString("MM/dd/yyyy") + "&" + System.DateTime.Today.Date.ToString("MM/dd/yyyy");
                        break;
                }
            }
            else
            {
                object value = ConvertValueToDbType(data.StartDate, "System.DateTime");
                object value2 = ConvertValueToDbType(data.EndDate, "System.DateTime");
                // Both dates go through the same conversion, and the start date is used as given
                // whether or not it comes before the end date.
                dateFilter = Convert.ToDateTime(value).ToString("MM/dd/yyyy") + "&" + Convert.ToDateTime(value2).ToString("MM/dd/yyyy");
            }
            // No culture is passed to ToString, so each "/" in the format becomes the current
            // culture's date separator.
            return dateFilter;
        }
        /// <summary>
        /// Points the service at the given mailbox through impersonation and confirms it by binding
        /// that mailbox's Junk Email folder. It returns true if the bind succeeds. On failure it
        /// logs the error along with the configured account name and returns false.
        /// </summary>
        private bool TryImpersonateUser(ExchangeService service, string emailAddress)
        {
            try
            {
                // This setting stays on the shared service after the method returns, even on
                // failure. Later calls through the same service therefore act as this mailbox.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, emailAddress);
                try
                {
                    // Removing the header before adding it leaves exactly one X-AnchorMailbox
                    // value. Any header error is ignored so that the impersonation test still
                    // runs.
                    service.HttpHeaders.Remove("X-AnchorMailbox");
                    service.HttpHeaders.Add("X-AnchorMailbox", emailAddress);
                }
                catch
                {
                }
                // The bound folder itself is discarded. The bind is only a check that the
                // impersonated mailbox can be reached.
                Folder.Bind(service, WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(this.logSource, "CheckImpersonation", ex.Message);
                ActiveErrorLogWriter.WriteToLog(this.logSource, "CheckImpersonation", string.Format("Application impersonation not assigned for the current user: {0}", Valuestore.UserName));
            }
            return false;
        }
        /// <summary>
        /// Inserts table's rows into the database table named by tableName, using the same
        /// statement building as InsertTableRows. It differs in three ways: the literal text "Null"
        /// also counts as empty, every empty cell is sent as DBNull whatever its column type, and
        /// an outer catch logs failures that InsertTableRows would let propagate, including
        /// bulk-copy errors.
        /// </summary>
        private void WriteToDatabase(object connection, DataTable table, string tableName)
        {
            try
            {
                if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)connection;
                    using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy(sqlConnection))
                    {
                        sqlBulkCopy.BatchSize = 100;
                        sqlBulkCopy.BulkCopyTimeout = 0;
                        sqlBulkCopy.DestinationTableName = tableName;
                        sqlBulkCopy.WriteToServer(table);
                        // Returning inside using still disposes the SqlBulkCopy before the method
                        // exits.
                        return;
                    }
                }
                if (connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection oleDbConnection = (OleDbConnection)connection;
                    foreach (DataRow dataRow in table.Rows)
                    {
                        try
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            List<object> values = new List<object>();
                            stringBuilder.Append(string.Format("INSERT INTO [{0}] ", tableName));
                            stringBuilder.Append("(");
                            foreach (DataColumn dataColumn in table.Columns)
                            {
                                try
                                {
                                    stringBuilder.Append(string.Format("[{0}], ", dataColumn.ColumnName));
                                }
                                catch (Exception ex)
                                {
                                    ActiveErrorLogWriter.WriteToLog(this.logSource, "WriteToDatabase - I", ex.Message);
                                }
                            }
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            stringBuilder.Append(")");
                            stringBuilder.Append(" VALUES (");
                            foreach (DataColumn dataColumn2 in table.Columns)
                            {
                                string cellText = dataRow[dataColumn2.ColumnName].ToString();
                                // Cells that are empty or hold exactly "Null" are treated as
                                // missing. For example, "Null" becomes DBNull, but "null" is
                                // inserted as text.
                                if (cellText == "" || cellText == "Null")
                                {
                                    cellText = null;
                                }
                                object dbValue = ConvertValueToDbType(cellText, dataColumn2.DataType.FullName);
                                stringBuilder.Append("?, ");
                                // Only non-empty cells go through the type-based handling. Empty
                                // cells fall through to the DBNull branch below.
                                if (cellText != null)
                                {
                                    if (dataColumn2.DataType.FullName != "System.Int32")
                                    {
                                        values.Add(string.Format("{0}", dbValue));
                                    }
                                    else
                                    {
                                        values.Add(dbValue ?? DBNull.Value);
                                    }
                                }
                                else
                                {
                                    values.Add(DBNull.Value);
                                }
                            }
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            string cmdText = stringBuilder.Append(")").ToString();
                            if (cmdText.ToLower().Contains("[["))
                            {
                                cmdText = cmdText.Replace("[[", "[");
                            }
                            if (cmdText.ToLower().Contains("]]"))
                            {
                                cmdText = cmdText.Replace("]]", "]");
                            }
                            OleDbCommand oleDbCommand = new OleDbCommand(cmdText, oleDbConnection);
                            foreach (object value in values)
                            {
                                oleDbCommand.Parameters.AddWithValue("?", value);
                            }
                            oleDbCommand.ExecuteNonQuery();
                        }
                        catch (Exception ex2)
                        {
                            ActiveErrorLogWriter.WriteToLog(this.logSource, "WriteToDatabase - II", ex2.Message);
                        }
                    }
                    // This return keeps the SQLite branch from being tested after the OleDb branch
                    // has run.
                    return;
                }
                if (connection.ToString().ToLower().Contains("sqliteconnection"))
                {
                    SQLiteConnection sQLiteConnection = (SQLiteConnection)connection;
                    foreach (DataRow dataRow2 in table.Rows)
                    {
                        try
                        {
                            StringBuilder stringBuilder2 = new StringBuilder();
                            List<object> values2 = new List<object>();
                            stringBuilder2.Append(string.Format("INSERT INTO [{0}] ", tableName));
                            stringBuilder2.Append("(");
                            foreach (DataColumn dataColumn3 in table.Columns)
                            {
                                try
                                {
                                    stringBuilder2.Append(string.Format("[{0}], ", dataColumn3.ColumnName));
                                }
                                catch (Exception ex3)
                                {
                                    ActiveErrorLogWriter.WriteToLog(this.logSource, "WriteToDatabase - I", ex3.Message);
                                }
                            }
                            stringBuilder2.Remove(stringBuilder2.Length - 2, 1);
                            stringBuilder2.Append(")");
                            stringBuilder2.Append(" VALUES (");
                            foreach (DataColumn dataColumn4 in table.Columns)
                            {
                                string cellText = dataRow2[dataColumn4.ColumnName].ToString();
                                if (cellText == "" || cellText == "Null")
                                {
                                    cellText = null;
                                }
                                object dbValue = ConvertValueToDbType(cellText, dataColumn4.DataType.FullName);
                                stringBuilder2.Append("?, ");
                                if (cellText != null)
                                {
                                    if (dataColumn4.DataType.FullName != "System.Int32")
                                    {
                                        values2.Add(string.Format("{0}", dbValue));
                                    }
                                    else
                                    {
                                        values2.Add(dbValue ?? DBNull.Value);
                                    }
                                }
                                else
                                {
                                    values2.Add(DBNull.Value);
                                }
                            }
                            stringBuilder2.Remove(stringBuilder2.Length - 2, 1);
                            string cmdText2 = stringBuilder2.Append(")").ToString();
                            if (cmdText2.ToLower().Contains("[["))
                            {
                                cmdText2 = cmdText2.Replace("[[", "[");
                            }
                            if (cmdText2.ToLower().Contains("]]"))
                            {
                                cmdText2 = cmdText2.Replace("]]", "]");
                            }
                            SQLiteCommand sQLiteCommand = new SQLiteCommand(cmdText2, sQLiteConnection);
                            foreach (object value in values2)
                            {
                                sQLiteCommand.Parameters.AddWithValue(null, value);
                            }
                            sQLiteCommand.ExecuteNonQuery();
                        }
                        catch (Exception ex4)
                        {
                            ActiveErrorLogWriter.WriteToLog(this.logSource, "WriteToDatabase - II", ex4.Message);
                        }
                    }
                }
            }
            catch (Exception ex5)
            {
                // This catches failures outside the per-row handlers, such as a failed cast or a
                // bulk-copy error, so WriteToDatabase itself does not throw.
                ActiveErrorLogWriter.WriteToLog(this.logSource, "WritetoDatabase - III", ex5.Message);
            }
        }
    }
}
