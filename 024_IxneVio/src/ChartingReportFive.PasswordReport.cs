/*
 * Loads the newest stored run of a user password settings report from the database chosen in a
 * settings file (OLE DB, SQL Server or SQLite) and shows it in the grid. If no stored run exists,
 * or the run is older than the retention setting, it calls EnumerateManagePassword to gather fresh
 * data instead. FillManagePassword creates the report table when missing, reads the highest
 * session index and fills the shared reportData table with that session's rows. It then hands grid
 * building to the dispatcher, which sets displayTable and clears cachedTable. WriteToDatabase
 * stores a DataTable into a named table: SqlBulkCopy for SQL Server, parameterized INSERTs per row
 * otherwise. Both methods log exceptions rather than throwing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Threading;
using System.Windows.Data;
using System.Windows.Threading;
using SPOnlineReporter;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportFive.xaml
    /// </summary>
    public partial class ChartingReportFive : UserControl
    {
        /// <summary>
        /// doStart selects the first status message and decides whether LoadingPanelStop runs at
        /// the end. The method reads settings, ensures the table exists, finds the latest session
        /// index, loads that session's rows into reportData, then either displays them or starts a
        /// fresh enumeration.
        /// </summary>
        public void FillManagePassword(bool doStart)
        {
            // The same table name is used for the CREATE, MAX and SELECT statements, so all three
            // database branches work on one table.
            string tblName = "GetManagePassword_tbl";
            string[] columnNames = new string[0];
            // sid starts as an empty string, so when the table has just been created and no MAX
            // query runs, the check further down sends control to a fresh enumeration. An existing
            // but empty table gives the same result, because MAX yields DBNull and DBNull's
            // ToString is empty.
            object sid = "";
            try
            {
                // The status text is only queued on the dispatcher, not awaited. doStart shows the
                // "checking" message; otherwise cancelRequested picks between the cancellation and
                // loading messages.
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { if (doStart) { thread.OnProcessStatusUpdate("Checking report data from last run..."); } else { if (cancelRequested) { thread.OnProcessStatusUpdate("Cancellation in process..."); } else { thread.OnProcessStatusUpdate("Loading report data..."); } } }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillManagePassword - Loading Report ", ex.Message);
            }
            try
            {
                {
                    // DataAdapter.Fill appends rows, so clearing first keeps rows from an earlier
                    // call from mixing with this session's rows.
                    reportData.Rows.Clear();
                    SPOnlineReporter.DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();
                    string logFolder = getLogFOlder();
                    // With a log folder of C:\Logs this gives C:\Logs\Pelvera Office 365
                    // Management Suite Settings\ServerSettings.XML.
                    string settingsFile = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string server = string.Empty;
                    string database = string.Empty;
                    string login = string.Empty;
                    short authentication = 0;
                    short databaseType = 0;
                    // The connection comes back typed as object, and databaseType (set by ref)
                    // decides how it is cast below: 0 OLE DB, 1 SQL Server, 2 SQLite. For any
                    // other value no branch runs, sid stays empty and a fresh enumeration is
                    // started.
                    object connection = databaseSettings.GetSqlServerSettingsFromXML(settingsFile, ref authentication, ref server, ref database, ref login, ref databaseType, MailSuite.Support.Valuestore.TenantName);
                    if (databaseType == 0)
                    {
                        // New, unopened connections of the other two kinds only fill the remaining
                        // parameters of DoesTableExistInDatabase, alongside the type code that
                        // goes with them.
                        OleDbConnection oleDbConnection = (OleDbConnection)connection;
                        SqlConnection sqlConnection = new SqlConnection();
                        SQLiteConnection sqliteConnection = new SQLiteConnection();
                        if (!DoesTableExistInDatabase(tblName, sqlConnection, oleDbConnection, sqliteConnection, 0))
                        {
                            // The columns created here are the ones read back later: User Name for
                            // sorting, Refreshed On for the age check and MSession IndexID for
                            // picking the session.
                            string query = "CREATE TABLE [" + tblName + "] ([User Name] LONGTEXT, [Strong Password Required] LONGTEXT, [Password Never Expires] LONGTEXT, [Mail Address] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)";
                            using (OleDbCommand createCommand = new OleDbCommand(query, oleDbConnection))
                            {
                                createCommand.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // The highest session index is taken as the latest stored run, and
                            // only rows with that index are loaded below.
                            using (OleDbCommand maxCommand = new OleDbCommand("select MAX([MSession IndexID]) from " + tblName + "", oleDbConnection))
                            {
                                sid = maxCommand.ExecuteScalar();
                            }
                        }
                    }
                    else if (databaseType == 1)
                    {
                        SqlConnection sqlConnection = (SqlConnection)connection;
                        OleDbConnection oleDbConnection = new OleDbConnection();
                        SQLiteConnection sqliteConnection = new SQLiteConnection();
                        if (!DoesTableExistInDatabase(tblName, sqlConnection, oleDbConnection, sqliteConnection, 1))
                        {
                            // SQL Server form of the same schema, using nvarchar(max) for the text
                            // columns.
                            string query = "CREATE TABLE " + tblName + " ([User Name] [nvarchar](max) NULL, [Strong Password Required] [nvarchar](max) NULL, [Password Never Expires] [nvarchar](max) NULL, [Mail Address] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                            using (SqlCommand createCommand = new SqlCommand(query, sqlConnection))
                            {
                                createCommand.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (SqlCommand maxCommand = new SqlCommand("select MAX([MSession IndexID]) from " + tblName + "", sqlConnection))
                            {
                                sid = maxCommand.ExecuteScalar();
                            }
                        }
                    }
                    else if (databaseType == 2)
                    {
                        SqlConnection sqlConnection = new SqlConnection();
                        OleDbConnection oleDbConnection = new OleDbConnection();
                        SQLiteConnection sqliteConnection = (SQLiteConnection)connection;
                        // databaseType is 2 here, so this passes the same type code the other
                        // branches pass as a literal.
                        if (!DoesTableExistInDatabase(tblName, sqlConnection, oleDbConnection, sqliteConnection, databaseType))
                        {
                            string query = "CREATE TABLE " + tblName + " ([User Name] [nvarchar] NULL, [Strong Password Required] [nvarchar] NULL, [Password Never Expires] [nvarchar] NULL, [Mail Address] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                            using (SQLiteCommand createCommand = new SQLiteCommand(query, sqliteConnection))
                            {
                                createCommand.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            using (SQLiteCommand maxCommand = new SQLiteCommand("select MAX([MSession IndexID]) from " + tblName + "", sqliteConnection))
                            {
                                sid = maxCommand.ExecuteScalar();
                            }
                        }
                    }
                    // An empty sid means there is no stored run to show, so the else branch
                    // gathers fresh data instead.
                    if (!string.IsNullOrEmpty(sid.ToString()))
                    {
                        if (databaseType == 0)
                        {
                            OleDbConnection oleDbConnection = (OleDbConnection)connection;
                            Thread.Sleep(500);
                            // (int)sid is an unbox, so it only works when the provider returns MAX
                            // as a boxed Int32.
                            using (OleDbCommand selectCommand = new OleDbCommand("select * from " + tblName + " where [MSession IndexID] = " + (int)sid + "", oleDbConnection))
                            {
                                using (OleDbDataAdapter adapter = new OleDbDataAdapter(selectCommand))
                                {
                                    adapter.Fill(reportData);
                                }
                            }
                        }
                        else if (databaseType == 1)
                        {
                            SqlConnection sqlConnection = (SqlConnection)connection;
                            Thread.Sleep(500);
                            using (SqlCommand selectCommand = new SqlCommand("select * from " + tblName + " where [MSession IndexID] = " + (int)sid + "", sqlConnection))
                            {
                                using (SqlDataAdapter adapter = new SqlDataAdapter(selectCommand))
                                {
                                    adapter.Fill(reportData);
                                }
                            }
                        }
                        else if (databaseType == 2)
                        {
                            SQLiteConnection sqliteConnection = (SQLiteConnection)connection;
                            Thread.Sleep(500);
                            // System.Data.SQLite returns integer aggregates as Int64, which a
                            // direct (int) unbox would reject; parsing the text form avoids that.
                            int sessionIndex = int.Parse(sid.ToString());
                            using (SQLiteCommand selectCommand = new SQLiteCommand("select * from " + tblName + " where [MSession IndexID] = " + sessionIndex + "", sqliteConnection))
                            {
                                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(selectCommand))
                                {
                                    adapter.Fill(reportData);
                                }
                            }
                        }
                        // A session index that matches no rows leads to NodataPanel rather than a
                        // fresh fetch.
                        if (reportData.Rows.Count != 0)
                        {
                            // The timestamp comes from the last row of the filled table and is
                            // kept as text, both for display and for the age check below.
                            txtDateTime = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                            if (NeedsInitialization == true)
                            {
                                // ControlRearrange runs only on the first successful load;
                                // clearing the flag stops it running on later refreshes.
                                ControlRearrange();
                                NeedsInitialization = false;
                            }
                            // Leaves out the two bookkeeping columns, so for the schema above it
                            // yields User Name, Strong Password Required, Password Never Expires
                            // and Mail Address.
                            columnNames = (from x in reportData.Columns.Cast<DataColumn>() where x.ColumnName != "MSession IndexID" && x.ColumnName != "Refreshed On" select x.ColumnName).ToArray();
                            // Days is whole days only: a run refreshed 3 days 20 hours ago gives
                            // 3. With a retention setting of 7, that run is shown; at 7 days or
                            // more it is fetched again.
                            int ageInDays = (DateTime.Now - Convert.ToDateTime(txtDateTime)).Days;
                            if (ageInDays < MailSuite.Support.Valuestore.DataRetentionSettings)
                            {
                                // On the UI thread: the grid is reset. If the user has no selected
                                // columns, the selector is rebuilt with one checked checkbox per
                                // column, plus one wrapping text column of width 150 to 300 each;
                                // otherwise RebuildColumns restores the user's choice. The view is
                                // sorted by User Name and bound. Its copy, minus bookkeeping
                                // columns, becomes displayTable, and cachedTable is cleared.
                                // reportData is read again when this lambda runs, not when it is
                                // queued.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { reportGrid.Visibility = Visibility.Visible; reportGrid.Columns.Clear(); reportGrid.ItemsSource = null; if (selectedColumns.Count == 0) { columnSelector.Items.Clear(); foreach (string columnName in columnNames) { ComboBoxItem comboBoxItem = new ComboBoxItem(); CheckBox checkBox = new CheckBox(); checkBox.Checked += ColumnCheckBox_Checked; checkBox.Unchecked += ColumnCheckBox_Unchecked; checkBox.Content = columnName; checkBox.IsChecked = true; comboBoxItem.Content = checkBox; columnSelector.Items.Add(comboBoxItem); DataGridTextColumn tempCol = new DataGridTextColumn(); tempCol.Header = columnName; tempCol.Binding = new System.Windows.Data.Binding(columnName); tempCol.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells); tempCol.MaxWidth = 300; tempCol.MinWidth = 150; Style elementStyle = new Style(typeof(TextBlock)); elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap)); tempCol.ElementStyle = elementStyle; Style editingStyle = new Style(typeof(TextBox)); editingStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap)); tempCol.EditingElementStyle = editingStyle; reportGrid.Columns.Add(tempCol); } } else { RebuildColumns(); } titleLabel.Content = "User Password Settings"; DataView sortedView = reportData.DefaultView; sortedView.Sort = "User Name asc"; reportGrid.ItemsSource = sortedView; DataView dataView = reportGrid.ItemsSource as DataView; displayTable = dataView.ToTable(); displayTable.Columns.RemoveColumns(new[] { "Refreshed On", "MSession IndexID" }); cachedTable = null; reportGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left; lastRefreshedText.Text = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString(); }));
                            }
                            else
                            {
                                // Stored data is too old, so a fresh enumeration runs with the
                                // stored credentials.
                                EnumerateManagePassword(Valuestore.UserName, Valuestore.Password, false, false);
                            }
                        }
                        else
                        {
                            NodataPanel();
                        }
                    }
                    else
                    {
                        EnumerateManagePassword(Valuestore.UserName, Valuestore.Password, false, false);
                    }
                }
                // The loading panel is stopped even when a fetch was started instead of a reload.
                if (doStart)
                {
                    LoadingPanelStop(false);
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading or display setup ends here and is only logged, so the
                // caller sees no exception.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillManagePassword - End", ex.Message);
            }
        }
        /// <summary>
        /// _buildSQLBulkCopyQuery is used as the destination table name. The branch is picked from
        /// the connection's type name via ToString. "sqliteconnection" does not contain
        /// "sqlconnection", so SQLite falls through to the last branch, and any other type fails
        /// its cast there.
        /// </summary>
        private void WriteToDatabase(object connection, DataTable _tableData, string _buildSQLBulkCopyQuery)
        {
            try
            {
                if (connection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlConnection = (SqlConnection)connection;
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(sqlConnection))
                    {
                        // Rows go to the server in batches of 100, and a timeout of 0 removes the
                        // time limit. With no column mappings, SqlBulkCopy matches columns by
                        // ordinal, so the DataTable's column order must match the table.
                        bulkCopy.BatchSize = 100;
                        bulkCopy.BulkCopyTimeout = 0;
                        bulkCopy.DestinationTableName = _buildSQLBulkCopyQuery;
                        bulkCopy.WriteToServer(_tableData);
                    }
                }
                else if (connection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection handle = (OleDbConnection)connection;
                    // Each row is its own INSERT inside its own try, so a failing row is logged
                    // and the remaining rows are still written.
                    foreach (DataRow row in _tableData.Rows)
                    {
                        try
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            List<object> parameterValues = new List<object>();
                            stringBuilder.Append(string.Format("INSERT INTO [{0}] ", _buildSQLBulkCopyQuery));
                            stringBuilder.Append("(");
                            foreach (DataColumn column in _tableData.Columns)
                            {
                                try
                                {
                                    stringBuilder.Append(string.Format("[{0}], ", column.ColumnName));
                                }
                                catch (Exception exc)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "WriteToDatabase - I", exc.Message);
                                }
                            }
                            // This removes only the comma and leaves the trailing space: "([A],
                            // [B], " becomes "([A], [B] ", then ")" closes it.
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            stringBuilder.Append(")");
                            stringBuilder.Append(" VALUES (");
                            foreach (DataColumn column in _tableData.Columns)
                            {
                                string value = row[column.ColumnName].ToString();
                                // Empty text and the literal text "Null" are both stored as
                                // DBNull. A DBNull cell already turns into "" through ToString, so
                                // it takes this path too.
                                if (value == "" || value == "Null")
                                {
                                    value = null;
                                }
                                // The conversion runs even for null values, but its result is only
                                // used when value is not null.
                                var strValue = ConvertValueToDbType(value, column.DataType.FullName);
                                if (value != null)
                                {
                                    // Int32 columns keep the converted value; every other type is
                                    // passed as its string form.
                                    if (column.DataType.FullName != "System.Int32")
                                    {
                                        parameterValues.Add(Convert.ToString(strValue));
                                    }
                                    else
                                    {
                                        parameterValues.Add(strValue);
                                    }
                                }
                                else
                                    parameterValues.Add(DBNull.Value);
                                // OLE DB placeholders are positional, so parameterValues must be
                                // in the same order as the column list built above.
                                stringBuilder.Append("?, ");
                            }
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            string cmdText = stringBuilder.Append(")").ToString();
                            // Doubled brackets are collapsed, so a table or column name that
                            // already arrives as [name] ends up as [name] rather than [[name]].
                            if (cmdText.ToLower().Contains("[["))
                            {
                                cmdText = cmdText.Replace("[[", "[");
                            }
                            if (cmdText.ToLower().Contains("]]"))
                            {
                                cmdText = cmdText.Replace("]]", "]");
                            }
                            OleDbCommand insertCommand = new OleDbCommand(cmdText, handle);
                            foreach (object parameterValue in parameterValues)
                            {
                                // OleDb ignores parameter names and binds by position, so "?" for
                                // every parameter is enough.
                                insertCommand.Parameters.AddWithValue("?", parameterValue);
                            }
                            insertCommand.ExecuteNonQuery();
                        }
                        catch (Exception exc)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "WriteToDatabase - II", exc.Message);
                        }
                    }
                }
                else
                {
                    // Any connection that matched neither name check is cast to SQLiteConnection
                    // here; a wrong type throws and is caught by the outer handler.
                    SQLiteConnection handle = (SQLiteConnection)connection;
                    foreach (DataRow row in _tableData.Rows)
                    {
                        try
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            List<object> parameterValues = new List<object>();
                            stringBuilder.Append(string.Format("INSERT INTO [{0}] ", _buildSQLBulkCopyQuery));
                            stringBuilder.Append("(");
                            foreach (DataColumn column in _tableData.Columns)
                            {
                                try
                                {
                                    stringBuilder.Append(string.Format("[{0}], ", column.ColumnName));
                                }
                                catch (Exception exc)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "WriteToDatabase - I", exc.Message);
                                }
                            }
                            stringBuilder.Remove(stringBuilder.Length - 2, 1);
                            stringBuilder.Append(")");
                            stringBuilder.Append(" VALUES (");
                            foreach (DataColumn column in _tableData.Columns)
                            {
                                string value = row[column.ColumnName].ToString();
                                if (value == "" || value == "Null")
                                {
                                    value = null;
                                }
                                var strValue = ConvertValueToDbType(value, column.DataType.FullName);
                                // Each placeholder is numbered by the count of values added so
                                // far, so three columns give @p0, @p1, @p2, and placeholder i
                                // always matches parameterValues[i].
                                stringBuilder.Append(string.Format("@p{0}, ", parameterValues.Count));
                                if (value != null)
                                {
                                    if (column.DataType.FullName != "System.Int32")
                                    {
                                        parameterValues.Add(Convert.ToString(strValue));
                                    }
                                    else
                                    {
                                        parameterValues.Add(strValue);
                                    }
                                }
                                else
                                    parameterValues.Add(DBNull.Value);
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
                            SQLiteCommand insertCommand = new SQLiteCommand(cmdText, handle);
                            for (int i = 0; i < parameterValues.Count; i++)
                            {
                                // These names are built the same way as the placeholders, so each
                                // value binds to its own column.
                                insertCommand.Parameters.AddWithValue("@p" + i, parameterValues[i]);
                            }
                            insertCommand.ExecuteNonQuery();
                        }
                        catch (Exception exc)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "WriteToDatabase - II", exc.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Cast failures and bulk copy errors end up here. The rest of the write is
                // abandoned and only logged, not raised to the caller.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "WritetoDatabase - III", ex.Message);
            }
        }
    }
}
