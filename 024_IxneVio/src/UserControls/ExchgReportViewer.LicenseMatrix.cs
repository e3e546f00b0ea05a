/*
 * Builds the license matrix report: it reads the tenant's subscribed licences and all users from
 * Microsoft Graph, turns them into one string-typed DataTable row per user and licence, and copies
 * that table into a database table, then shows it in the lvReports grid. The database can be
 * Access (OLE DB), SQL Server or SQLite, and each helper branches on the connection's type.
 * LicenseMatrixTableCreate drives the order: fetch, build the column list, drop and recreate the
 * table, fill rows, insert them, set selectedColumns, then bind the grid. Rows are inserted with
 * SqlBulkCopy on SQL Server and with one INSERT per row otherwise; ConvertValueToDbtype formats
 * each value as SQL text. Most errors are logged through ErrorLog and the work carries on, so a
 * failure can leave a partial table or grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Threading;
using MailSuite.Support;
using MailSuite.Support.GraphProperties;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application;

namespace IxneVio.UserControls
{
    public partial class ExchgReportViewer : UserControl
    {
        /// <summary>
        /// Returns the user table names for the given database kind: 0 is Access, 1 is SQL Server,
        /// 2 is SQLite. Only the connection for that kind is used, and only if it is already Open.
        /// The list stays null when that connection is null or closed, when DBType is any other
        /// value, or when an exception is thrown before the list is created. Callers must therefore
        /// handle a null result.
        /// </summary>
        public static List<string> GetAllTableNamesinDB(SqlConnection connection, OleDbConnection oledbcon, SQLiteConnection sqliteConn, Int16 DBType)
        {
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            SQLiteDataReader sqlitereader = null;
            List<string> tbllist = null;
            try
            {
                // The list is created only after the schema query succeeds, so a failure inside a
                // branch usually returns null rather than an empty list.
                if (DBType == 0) //ms access
                {
                    if (oledbcon != null && oledbcon.State == ConnectionState.Open)
                    {
                        DataTable schemaTable = null;
                        // With null restrictions the OLE DB schema lists every kind of table
                        // object, including views and system tables. The TABLE_TYPE test below
                        // keeps only rows whose type is exactly "TABLE".
                        schemaTable = oledbcon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                        tbllist = new List<string>();

                        for (int i = 0; i < schemaTable.Rows.Count; i++)
                        {
                            // Columns are found by name through IndexOf, so the position of
                            // TABLE_TYPE and TABLE_NAME in the schema table does not matter.
                            if (schemaTable.Rows[i].ItemArray[schemaTable.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE")
                            {
                                tbllist.Add(schemaTable.Rows[i].ItemArray[schemaTable.Columns.IndexOf("TABLE_NAME")].ToString());
                            }
                        }
                    }
                }
                else if (DBType == 1) //Sql Server
                {
                    if (connection != null && connection.State == ConnectionState.Open)
                    {
                        // sys.tables lists user tables in the current database of the connection,
                        // across all schemas, and returns bare names with no schema prefix.
                        cmd = new SqlCommand("SELECT name FROM SYS.TABLES", connection);
                        reader = cmd.ExecuteReader();
                        cmd.Dispose();

                        tbllist = new List<string>();
                        while (reader.Read())
                        {
                            tbllist.Add(reader[0].ToString());
                        }
                    }
                }
                else if (DBType == 2) //Sqlite
                {
                    if (sqliteConn != null && sqliteConn.State == ConnectionState.Open)
                    {
                        // sqlite_master also holds indexes, views and triggers; the type filter
                        // keeps only tables, and ORDER BY 1 sorts them by name.
                        SQLiteCommand sqlitecmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY 1", sqliteConn);
                        sqlitereader = sqlitecmd.ExecuteReader();
                        sqlitecmd.Dispose();

                        tbllist = new List<string>();
                        while (sqlitereader.Read())
                        {
                            tbllist.Add(sqlitereader[0].ToString());
                        }
                    }
                }
            }
            catch (Exception except)
            {
                // Errors are logged but not rethrown, so the caller only sees whatever list had
                // been built, or null.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "GetAllTableNamesinDB()", except.Message);
            }
            finally
            {
                // The finally block closes only the SQL Server reader and command; the SQLite
                // reader and command are not handled here.
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
            // For example, an open SQLite connection holding tables Users and Logs returns
            // ["Logs", "Users"], and DBType 1 with a closed SqlConnection returns null.
            return tbllist;
        }

        /// <summary>
        /// Rebuilds the lvReports columns from recordsTable and binds the grid to the table's
        /// DefaultView. A column is only shown if its header is in selectedColumns, so that field
        /// must be set before this runs. All work is queued to the UI thread, so the outer catch
        /// only sees errors raised while queuing. Errors inside the queued work are caught per
        /// column.
        /// </summary>
        private void LoadFilteredTableToGrid(DataTable recordsTable)
        {
            try
            {
                // These six fixed columns get plain wrapping text. Every other column gets the
                // status colours below. This is a local list and is separate from the
                // existingFields used by LicenseMatrixTableCreate.
                string[] existingFields = { "Display Name", "First Name", "Last Name", "User Principal Name", "Licensed", "Usage Location" };

                // BeginInvoke returns at once, so the grid is filled later on the dispatcher
                // thread. Code after this call must not expect the columns to exist yet.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    lvReports.Columns.Clear(); ProcessStatus.OnProcessStatusUpdate("Loading report data...");

                    foreach (DataColumn dcmn in recordsTable.Columns)
                    {
                        try
                        {
                            DataGridTextColumn textCol = new DataGridTextColumn();
                            // SizeToCells fits each column to its content, and the Min and Max
                            // widths keep it between 100 and 300 pixels. Longer text wraps through
                            // the element style instead of widening the column.
                            textCol.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                            textCol.MaxWidth = 300; textCol.MinWidth = 100;

                            Style txtColStyle = new Style(typeof(TextBlock));
                            txtColStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));

                            // The three triggers match the exact strings that
                            // LicenseMatrixDataCollection writes into plan cells: "Enabled" shows
                            // green, "Disabled" red and "Pending Input" dark goldenrod. Any other
                            // text keeps the default colour. For example, the "Assigned License"
                            // column gets this style but holds licence part numbers, so its text
                            // is never coloured.
                            Style activeDirectoryFldstyle = new Style(typeof(TextBlock));
                            Trigger tr0 = new Trigger() { Property = TextBlock.TextProperty, Value = "Enabled" };
                            tr0.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.Green)));
                            activeDirectoryFldstyle.Triggers.Add(tr0);

                            Trigger tr1 = new Trigger() { Property = TextBlock.TextProperty, Value = "Disabled" };
                            tr1.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.Red)));
                            activeDirectoryFldstyle.Triggers.Add(tr1);

                            Trigger tr2 = new Trigger() { Property = TextBlock.TextProperty, Value = "Pending Input" };
                            tr2.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.DarkGoldenrod)));
                            activeDirectoryFldstyle.Triggers.Add(tr2);

                            // Contains here is the LINQ extension on the string array and does an
                            // exact, case-sensitive comparison of the column name.
                            if (existingFields.Contains(dcmn.ColumnName))
                            {
                                textCol.ElementStyle = txtColStyle;
                            }
                            else
                            {
                                textCol.ElementStyle = activeDirectoryFldstyle;
                            }

                            Style editingtxtStyle = new Style(typeof(TextBox));
                            editingtxtStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));

                            textCol.EditingElementStyle = editingtxtStyle;

                            // The binding path is the DataTable column name, which the DataRowView
                            // of DefaultView exposes as a property. The header is changed below,
                            // but the path must keep the original name.
                            textCol.Binding = new Binding(dcmn.ColumnName);

                            // Column names may contain "||"; the header shows it as "-".
                            // LicenseMatrixTableCreate applies the same replacement when it fills
                            // selectedColumns, so that both sides compare equal.
                            textCol.Header = dcmn.ColumnName.Replace("||", "-");

                            // The Header is compared as an object, and string equality compares by
                            // value. If a header is not in selectedColumns, the column is built
                            // and then dropped.
                            if (((IEnumerable<object>)selectedColumns).Contains(textCol.Header))
                            {
                                lvReports.Columns.Add(textCol);
                            }
                        }
                        catch (Exception tryex)
                        {
                            // A failure on one column is logged and the loop goes on, so the grid
                            // can appear with some columns missing.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("MainWindow", "btnConfigurationSettings_Click", tryex.Message);
                        }
                    }

                    // ItemsSource is set after the columns are added, and only on the dispatcher
                    // thread. The grid shows DefaultView, so later changes to recordsTable appear
                    // in the grid.
                    lvReports.ItemsSource = recordsTable.DefaultView;
                }));
            }
            catch (Exception except)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadFilteredTableToGrid", except.Message);
            }
        }


        /// <summary>
        /// Copies every row of collectionTable into LicenseType_Users_Matrix_3, which must already
        /// exist with matching columns. The kind of database is chosen from DbConn's type name. An
        /// empty table writes nothing. Each row outside SQL Server is its own INSERT with its own
        /// catch, so a bad row is logged and skipped while the other rows are still written.
        /// </summary>
        private void WriteToDb(DataTable collectionTable, object DbConn)
        {
            try
            {
                if (collectionTable.Rows.Count > 0)
                {
                    // DbConn's ToString yields its type name, for example
                    // System.Data.SqlClient.SqlConnection. "sqliteconnection" does not contain
                    // "sqlconnection", so a SQLite connection does not match here and falls
                    // through to the last branch.
                    if (DbConn.ToString().ToLower().Contains("sqlconnection"))
                    {
                        using (SqlBulkCopy sqlBulkCopy = new SqlBulkCopy((SqlConnection)DbConn))
                        {
                            // With no column mappings set, SqlBulkCopy matches columns by
                            // position. The DataTable and the created table are both built from
                            // the same column list, so their order matches. Rows are sent in
                            // batches of 100, and a timeout of 0 means no time limit.
                            sqlBulkCopy.BatchSize = 100;
                            sqlBulkCopy.BulkCopyTimeout = 0;
                            sqlBulkCopy.DestinationTableName = "LicenseType_Users_Matrix_3";

                            sqlBulkCopy.WriteToServer(collectionTable);
                        }
                    }
                    else if (DbConn.ToString().ToLower().Contains("oledbconnection"))
                    {
                        // Anything that is neither a SQL Server nor an OLE DB connection reaches
                        // the last branch and is cast to SQLiteConnection, so any other type
                        // throws there and the outer catch logs it.
                        OleDbConnection oledbConn = (OleDbConnection)DbConn;
                        foreach (DataRow row in collectionTable.Rows)
                        {
                            try
                            {
                                StringBuilder sbSql = new StringBuilder();
                                // The table name and column names are placed inside square
                                // brackets, and each column name is followed by ", ".
                                sbSql.Append(String.Format("INSERT INTO [{0}] ", "LicenseType_Users_Matrix_3"));
                                sbSql.Append("(");
                                foreach (DataColumn col in collectionTable.Columns)
                                {
                                    try
                                    {
                                        sbSql.Append(String.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception except)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Writetodb", except.Message);
                                    }
                                }
                                // Remove(Length - 2, 1) deletes only the last comma and keeps the
                                // space. For example, "([A], [B], " becomes "([A], [B] " and then
                                // "([A], [B] )", which the SQL parser accepts.
                                sbSql.Remove(sbSql.Length - 2, 1);

                                sbSql.Append(")");
                                sbSql.Append(" VALUES (");

                                foreach (DataColumn col in collectionTable.Columns)
                                {
                                    string dbfieldValue = row[col.ColumnName].ToString();
                                    // An empty cell is turned into null so that
                                    // ConvertValueToDbtype returns a Sql* Null value. Its text
                                    // form, Null, is written into the statement unquoted, so the
                                    // database stores NULL instead of an empty string.
                                    if (dbfieldValue == "")
                                        dbfieldValue = null;

                                    // Columns built by LicenseMatrixDataCollection are all
                                    // System.String, so values take the default branch and come
                                    // back single-quoted, with inner quotes doubled, for example
                                    // 'O''Brien'.
                                    object convertedFldVal = ConvertValueToDbtype(dbfieldValue, col.DataType.FullName);

                                    sbSql.Append(String.Format("{0}, ", convertedFldVal));
                                }
                                sbSql.Remove(sbSql.Length - 2, 1);
                                sbSql.Append(")");

                                string actualQuery = sbSql.ToString();
                                // A column name that already has brackets, such as "[Plan]", would
                                // come out as "[[Plan]]". These replacements reduce it back to
                                // "[Plan]". They also apply to any doubled bracket found inside
                                // the values.
                                if (actualQuery.ToLower().Contains("[["))
                                {
                                    actualQuery = actualQuery.Replace("[[", "[");
                                }
                                if (actualQuery.ToLower().Contains("]]"))
                                {
                                    actualQuery = actualQuery.Replace("]]", "]");
                                }

                                OleDbCommand cmd = new OleDbCommand(actualQuery, oledbConn);
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception error)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Writetodb", error.Message);
                            }
                        }
                    }
                    else
                    {
                        // This SQLite branch builds the statement the same way as the OLE DB
                        // branch above. Any change to the SQL text must be made in both branches.
                        SQLiteConnection slqliteConn = (SQLiteConnection)DbConn;
                        foreach (DataRow row in collectionTable.Rows)
                        {
                            try
                            {
                                StringBuilder sbSql = new StringBuilder();
                                sbSql.Append(String.Format("INSERT INTO [{0}] ", "LicenseType_Users_Matrix_3"));
                                sbSql.Append("(");
                                foreach (DataColumn col in collectionTable.Columns)
                                {
                                    try
                                    {
                                        sbSql.Append(String.Format("[{0}], ", col.ColumnName));
                                    }
                                    catch (Exception except)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Writetodb", except.Message);
                                    }
                                }
                                // As above, this leaves "[A], [B] )" once the closing bracket is
                                // appended.
                                sbSql.Remove(sbSql.Length - 2, 1);

                                sbSql.Append(")");
                                sbSql.Append(" VALUES (");

                                foreach (DataColumn col in collectionTable.Columns)
                                {
                                    string dbfieldValue = row[col.ColumnName].ToString();
                                    if (dbfieldValue == "")
                                        dbfieldValue = null;

                                    object convertedFldVal = ConvertValueToDbtype(dbfieldValue, col.DataType.FullName);

                                    sbSql.Append(String.Format("{0}, ", convertedFldVal));
                                }
                                sbSql.Remove(sbSql.Length - 2, 1);
                                sbSql.Append(")");

                                string actualQuery = sbSql.ToString();
                                // The same bracket collapsing as the OLE DB branch, applied to the
                                // whole statement text.
                                if (actualQuery.ToLower().Contains("[["))
                                {
                                    actualQuery = actualQuery.Replace("[[", "[");
                                }
                                if (actualQuery.ToLower().Contains("]]"))
                                {
                                    actualQuery = actualQuery.Replace("]]", "]");
                                }
                                // Each row runs as a separate statement with no transaction around
                                // them, so rows written before a failure stay in the table.
                                SQLiteCommand cmd = new SQLiteCommand(actualQuery, slqliteConn);
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception error)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Writetodb", error.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteToDb", error.Message);
            }
        }

        /// <summary>
        /// Builds the matrix as a DataTable. existingFldLst gives every column in order, and
        /// commonFields gives the fixed user columns; the remaining columns are treated as plan
        /// columns. Each user gets one row per entry of skuColl, and each plan column holds
        /// "Enabled", "Pending Input" or "Disabled". The table is returned even after errors, so it
        /// may hold only some users.
        /// </summary>
        private DataTable LicenseMatrixDataCollection(string[] commonFields, List<string> existingFldLst, List<LicensePropertyBag> orgInfoCOll, List<PropertyBag> userInfoColl, List<SubscribedSkus> skuColl)
        {
            // Columns.Add with only a name creates System.String columns. That is why every cell
            // is text and why WriteToDb quotes each value. otherflds comes from Except, which is
            // lazy and drops duplicate names.
            DataTable dtbl = new DataTable();
            // Get other fields
            var otherflds = existingFldLst.Except(commonFields.ToList());

            try
            {
                // The row code below writes "Display Name", "First Name", "Last Name", "User
                // Principal Name", "Licensed", "Usage Location" and "Assigned License" by name. If
                // existingFldLst lacks any of these, the DataRow indexer throws and the rest of
                // that user's rows are skipped by the per-user catch.
                foreach (string fld in existingFldLst)
                {
                    dtbl.Columns.Add(fld);
                }

                int inti = 0;
                foreach (var userinfo in userInfoColl)
                {
                    try
                    {
                        // The same cancel check is repeated at each loop level. Every level then
                        // goes on only while isProcessEnded is false.
                        if (ProcessStatus.IsCancelRequested)
                        {
                            ProcessStatus.CancelProcess();
                        }

                        if (!isProcessEnded)
                        {


                            List<AssignedPlans> AssignedPlansLst = new List<AssignedPlans>();
                            List<string> licenseSKUIDLst = new List<string>();
                            try
                            {
                                // This collects the skuId of every licence assigned to the user.
                                // If assignedLicenses is not a List<object> or an entry cannot be
                                // parsed, the error is logged and the list keeps whatever was
                                // added before it.
                                foreach (var license in (List<object>)userinfo.assignedLicenses)
                                {
                                    dynamic jsonObj = JObject.Parse(license.ToString());
                                    licenseSKUIDLst.Add(jsonObj.skuId.Value);
                                }
                            }
                            catch (Exception getparentlicenseEx)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "licensematrixcollection - getparentlicense", getparentlicenseEx.Message);
                            }
                            // This cast sits outside any inner try. If assignedPlans is not a
                            // List<object>, the per-user catch logs the error and the user gets no
                            // rows.
                            foreach (var assignedplan in (List<object>)userinfo.assignedPlans)
                            {
                                try
                                {
                                    if (ProcessStatus.IsCancelRequested)
                                    {
                                        ProcessStatus.CancelProcess();
                                    }
                                    if (!isProcessEnded)
                                    {
                                        AssignedPlans tmpasgnplanprops = new AssignedPlans();
                                        dynamic planjsonObj = JObject.Parse(assignedplan.ToString());
                                        tmpasgnplanprops.planId = planjsonObj.servicePlanId.Value;
                                        // A service plan can belong to several licences. For the
                                        // user's assigned plan, this finds every licence and plan
                                        // pair with the same servicePlanId.
                                        foreach (var planobj in orgInfoCOll.Cast<LicensePropertyBag>().Where(x => (x.servicePlanId == tmpasgnplanprops.planId)).ToList())
                                        {
                                            try
                                            {
                                                if (ProcessStatus.IsCancelRequested)
                                                {
                                                    ProcessStatus.CancelProcess();
                                                }
                                                if (!isProcessEnded)
                                                {
                                                    // A pair is kept only if its licence is one the user
                                                    // actually holds. For example, if plan P is in
                                                    // licences A and B and the user holds only A, only
                                                    // the A entry is added.
                                                    if (licenseSKUIDLst.Contains(planobj.skuId))
                                                    {
                                                        AssignedPlans asgnplanprops = new AssignedPlans();
                                                        asgnplanprops.capabilityStatus = planobj.capabilityStatus;
                                                        asgnplanprops.service = planobj.servicePlanName;
                                                        asgnplanprops.servicePlanId = planobj.servicePlanId;
                                                        asgnplanprops.skuId = planobj.skuId;
                                                        AssignedPlansLst.Add(asgnplanprops);
                                                    }
                                                }
                                            }
                                            catch (Exception planobjEx)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "licensematrixcollection - 1", planobjEx.Message);
                                            }
                                        }

                                    }
                                }
                                catch (Exception assignedplanEx)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "licensematrixcollection - 2", assignedplanEx.Message);
                                }

                            }

                            // Rows are made for every entry of skuColl, not only the licences the
                            // user holds. For example, 3 users and 4 subscribed licences give 12
                            // rows, and "Assigned License" holds each licence's part number in
                            // turn.
                            foreach (var orgInfo in skuColl)
                            {
                                if (ProcessStatus.IsCancelRequested)
                                {
                                    ProcessStatus.CancelProcess();
                                }

                                if (!isProcessEnded)
                                {
                                    inti++;

                                    // The status text is queued to the UI thread without waiting.
                                    // The lambda captures userinfo from the foreach loop, which
                                    // gets a fresh variable on each pass in C# 5 and later.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                                    {
                                        ProcessStatus.OnProcessStatusUpdate(" Processing User : " + userinfo.displayName);
                                    }));

                                    DataRow dr = dtbl.NewRow();
                                    dr["Display Name"] = userinfo.displayName;
                                    dr["First Name"] = userinfo.givenName;
                                    dr["Last Name"] = userinfo.surname;
                                    dr["User Principal Name"] = userinfo.userPrincipalName;
                                    // "Licensed" depends only on whether the user has at least one
                                    // licence, so it is the same on all of that user's rows.
                                    if (((List<object>)userinfo.assignedLicenses).Count > 0)
                                    {
                                        dr["Licensed"] = "Yes";
                                    }
                                    else
                                    {
                                        dr["Licensed"] = "No";
                                    }
                                    dr["Usage Location"] = userinfo.usageLocation;
                                    dr["Assigned License"] = orgInfo.skuPartNumber;
                                    // For each plan column, the column name is compared with the
                                    // planId of the entries in AssignedPlansLst. Only the first
                                    // match's capabilityStatus is used: "Enabled" stays "Enabled",
                                    // "PendingInput" becomes "Pending Input", and anything else,
                                    // or no match, becomes "Disabled".
                                    foreach (var otherfld in otherflds)
                                    {
                                        if (ProcessStatus.IsCancelRequested)
                                        {
                                            ProcessStatus.CancelProcess();
                                        }
                                        if (!isProcessEnded)
                                        {
                                            var tmpPlanList = AssignedPlansLst.Cast<AssignedPlans>().Where(x => (x.planId == otherfld));
                                            if (tmpPlanList.ToList().Count > 0)
                                            {
                                                if (tmpPlanList.ToList()[0].capabilityStatus == "Enabled")
                                                {
                                                    dr[otherfld] = "Enabled";
                                                }
                                                else if (tmpPlanList.ToList()[0].capabilityStatus == "PendingInput")
                                                {
                                                    dr[otherfld] = "Pending Input";
                                                }
                                                else
                                                {
                                                    dr[otherfld] = "Disabled";
                                                }
                                            }
                                            else
                                            {
                                                dr[otherfld] = "Disabled";
                                            }
                                        }
                                    }
                                    // AcceptChanges marks the new row Unchanged.
                                    // WriteToServer(DataTable) and the row loops in WriteToDb
                                    // still write rows whatever their state.
                                    dtbl.Rows.Add(dr);
                                    dtbl.AcceptChanges();
                                }
                            }

                        }
                    }
                    catch (Exception innerException)
                    {
                        // A failure logs the error and moves on to the next user. Rows already
                        // added for the failing user stay in the table.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "licensematrixdatacollection", innerException.Message);
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "licensematrixdatacollection", exception.Message);
            }
            return dtbl;
        }

        /// <summary>
        /// Turns a cell into the text that is put into an INSERT statement, according to the .NET
        /// type name of its column. Single quotes are doubled first. Then each type branch returns
        /// a Sql* Null for null input, or a parsed value, either quoted or bare. If parsing throws,
        /// the error is logged and the quote-escaped string is returned unquoted.
        /// </summary>
        private object ConvertValueToDbtype(string fieldValue, string dbfldType)
        {
            object convertedValue = fieldValue;
            try
            {
                if (fieldValue != null)
                {
                    // Doubling quotes lets a value sit inside a quoted SQL literal, for example
                    // "It's" becomes "It''s".
                    if (fieldValue.Contains("'"))
                    {
                        fieldValue = fieldValue.Replace("'", "''");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }

            // This value is what the method returns if any branch below throws before it assigns
            // convertedValue.
            convertedValue = fieldValue;


            try
            {
                switch (dbfldType)
                {
                    // Commas and dots are both removed before parsing. For example, "1,234" gives
                    // 1234 and "12.5" gives 125. The result is returned as a long and written
                    // without quotes.
                    case "System.Int64": // net type for INT
                        if (fieldValue == null)
                        {
                            convertedValue = SqlInt64.Null;
                        }
                        else
                        {
                            // long.Parse here uses the current culture. A value that still is not
                            // an integer, such as "abc", throws, and the caught path returns the
                            // raw string.
                            if (fieldValue.Contains(","))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            if (fieldValue.Contains("."))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }
                            convertedValue = long.Parse(fieldValue);
                        }
                        break;

                    // The value's ASCII bytes are written as quoted hex. For example, "AB" gives
                    // bytes 0x41 and 0x42 and is returned as '4142'.
                    case "System.Byte[]": // net type for VARBINARY AND BINARY
                        if (fieldValue == null)
                        {
                            convertedValue = SqlBytes.Null;
                        }
                        else
                        {
                            convertedValue = Encoding.ASCII.GetBytes(fieldValue);
                            convertedValue = String.Format("'{0}'", BitConverter.ToString((byte[])convertedValue).Replace("-", ""));
                        }
                        break;

                    case "System.Boolean": // net type for BIT
                        if (fieldValue == null)
                        {
                            convertedValue = SqlBoolean.Null;
                        }
                        else
                        {
                            // "yes", "no", "1" and "0", in any case, are mapped to true or false.
                            // bool.Parse then accepts "true" or "false" in any case. Any other
                            // text throws, and the raw string is returned.
                            if (fieldValue.ToLower() == "yes")
                            {
                                fieldValue = "true";
                            }
                            if (fieldValue.ToLower() == "no")
                            {
                                fieldValue = "false";
                            }
                            if (fieldValue.ToLower() == "1")
                            {
                                fieldValue = "true";
                            }
                            if (fieldValue.ToLower() == "0")
                            {
                                fieldValue = "false";
                            }
                            convertedValue = bool.Parse(fieldValue);
                        }
                        break;
                    // Dates are parsed with the invariant culture and rewritten as yyyy-MM-dd
                    // HH:mm:ss. For example, "03/15/2021 2:05 PM" becomes 2021-03-15 14:05:00.
                    // Unlike the string branch, no quotes are added.
                    case "System.DateTime": // net type for DATETIME AND SMALLDATETIME
                        if (fieldValue != null)
                        {
                            convertedValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            convertedValue = String.Format("{0}", convertedValue);
                        }
                        else
                        {
                            convertedValue = SqlDateTime.Null;
                        }
                        break;

                    case "System.DateTimeOffset": // net type for TIMESTAMP
                        if (fieldValue == null)
                        {
                            convertedValue = SqlDateTime.Null;
                        }
                        else
                        {
                            convertedValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            convertedValue = String.Format("{0}", convertedValue);
                        }
                        break;

                    // Only commas are removed here, and the dot is kept as the decimal point. For
                    // example, "1,234.50" gives 1234.50 under the invariant culture. Double below
                    // works the same way.
                    case "System.Decimal": // net type for DECIMAL
                        if (fieldValue == null)
                        {
                            convertedValue = SqlDecimal.Null;
                        }
                        else
                        {
                            if (fieldValue.Contains(","))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            convertedValue = decimal.Parse(fieldValue, CultureInfo.InvariantCulture);
                        }
                        break;

                    case "System.Double": // net type for FLOAT
                        if (fieldValue == null)
                        {
                            convertedValue = SqlDouble.Null;
                        }
                        else
                        {
                            if (fieldValue.Contains(","))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            convertedValue = double.Parse(fieldValue, CultureInfo.InvariantCulture);
                        }
                        break;

                    // As with Int64, commas and dots are stripped, so "3.0" becomes 30. int.Parse
                    // throws if the result is out of the Int32 range. Int16 below works the same
                    // way within its range.
                    case "System.Int32": // net type for INTEGER
                        if (fieldValue == null)
                        {
                            convertedValue = SqlInt32.Null;
                        }
                        else
                        {
                            if (fieldValue.Contains(","))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            if (fieldValue.Contains("."))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }
                            convertedValue = int.Parse(fieldValue);
                        }
                        break;

                    case "System.Single": // net type for REAL
                        if (fieldValue == null)
                        {
                            convertedValue = SqlSingle.Null;
                        }
                        else
                        {
                            // float.Parse uses the current culture, and the result is quoted. For
                            // example, "2.5" becomes '2.5' where the culture uses a dot.
                            convertedValue = float.Parse(fieldValue);
                            convertedValue = String.Format("'{0}'", convertedValue);
                        }
                        break;

                    case "System.Int16": // net type for SMALLINT
                        if (fieldValue == null)
                        {
                            convertedValue = SqlInt16.Null;
                        }
                        else
                        {
                            if (fieldValue.Contains(","))
                            {
                                fieldValue = fieldValue.Replace(",", "");
                            }
                            if (fieldValue.Contains("."))
                            {
                                fieldValue = fieldValue.Replace(".", "");
                            }
                            convertedValue = short.Parse(fieldValue);
                        }
                        break;

                    case "System.TimeSpan": // net type for TIME
                        if (fieldValue == null)
                        {
                            // Unlike the other branches, null becomes TimeSpan.Zero rather than a
                            // Sql* Null, so an empty cell is written as 00:00:00.
                            convertedValue = TimeSpan.Zero;
                        }
                        else
                        {
                            convertedValue = TimeSpan.Parse(fieldValue);
                            convertedValue = String.Format("'{0}'", convertedValue);
                        }
                        break;

                    // Byte.Parse accepts 0 to 255, and the result is quoted, for example '42'.
                    // Values outside that range throw, and the raw string is returned.
                    case "System.Byte": // net type for TINYINT
                        if (fieldValue == null)
                        {
                            convertedValue = SqlByte.Null;
                        }
                        else
                        {
                            convertedValue = Byte.Parse(fieldValue);
                            convertedValue = String.Format("'{0}'", convertedValue);
                        }
                        break;

                    // Guid.Parse checks the text is a valid GUID. The value is then written back
                    // in Guid's standard hyphenated form, inside quotes.
                    case "System.Guid": // net type for UNIQUEIDENTIFIER
                        if (fieldValue == null)
                        {
                            convertedValue = SqlGuid.Null;
                        }
                        else
                        {
                            convertedValue = Guid.Parse(fieldValue);
                            convertedValue = String.Format("'{0}'", convertedValue);
                        }
                        break;

                    // Covers System.String and any other type not listed above. The escaped text
                    // is wrapped in single quotes. Null becomes SqlString.Null, whose text form is
                    // Null.
                    default: // default assignment of fieldValue
                        if (fieldValue == null)
                        {
                            convertedValue = SqlString.Null;
                        }
                        else
                        {
                            convertedValue = fieldValue;
                            convertedValue = String.Format("'{0}'", convertedValue);
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                // After a parse failure, convertedValue still holds the escaped string set before
                // the switch. The caller then writes that text without quotes.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getconfiguration", "ConvertValueToDbType", exception.Message);
            }
            return convertedValue;
        }
            /// <summary>
        /// The licence matrix report: the tenant's subscribed licences with their service plans
        /// and its users (Graph, every page) give one row per user and licence with a column per
        /// plan. LicenseType_Users_Matrix_3 is made anew with those columns, filled, and shown
        /// with all of them selected.
        /// </summary>
        private void LicenseMatrixTableCreate()
        {
            // All steps run in one try, so a failure at any stage, such as an HTTP call, the table
            // DDL or a null table list, ends the whole report. The error is logged and the grid is
            // left unchanged.
            try
            {
                // The settings XML lives in a fixed subfolder under the folder returned by
                // getLogFOlder. The call that follows reads it and fills in the database kind and
                // credentials through its ref parameters.
                string settingsFile = string.Format(@"{0}\{1}\{2}.XML", getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string serverName = string.Empty, userName = string.Empty, password = string.Empty;
                short authentication = 0, dbType = 0;
                // The returned connection is an object, and every later step branches on its
                // runtime type: SqlConnection, OleDbConnection, or SQLiteConnection otherwise.
                object connection = new SPOnlineReporter.DatabaseSettings().GetSqlServerSettingsFromXML(settingsFile, ref authentication, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);
                List<SubscribedSkus> skus = new List<SubscribedSkus>();
                List<LicensePropertyBag> plans = new List<LicensePropertyBag>();
                List<PropertyBag> users = new List<PropertyBag>();
                using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient())
                {
                    // The bearer token is read once, so every request below, including all user
                    // pages, uses the same token.
                    httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + Common.GetAuthResult());
                    // .Result blocks the calling thread until each Graph response has arrived. The
                    // body is HTML-decoded before it is parsed as JSON.
                    dynamic subscriptions = JObject.Parse(System.Web.HttpUtility.HtmlDecode(httpClient.GetAsync(Valuestore.AzureResourceUrl + "/v1.0/subscribedskus").Result.Content.ReadAsStringAsync().Result));
                    foreach (dynamic sku in subscriptions["value"])
                    {
                        skus.Add(new SubscribedSkus { appliesTo = sku.appliesTo, capabilityStatus = sku.capabilityStatus, consumedUnits = sku.consumedUnits, id = sku.id, skuId = sku.skuId, skuPartNumber = sku.skuPartNumber });
                        // Each licence's service plans are flattened into plans with the licence
                        // fields copied onto them. One plan therefore appears once for each
                        // licence that contains it.
                        foreach (dynamic plan in sku["servicePlans"])
                        {
                            plans.Add(new LicensePropertyBag { appliesTo = sku.appliesTo, capabilityStatus = sku.capabilityStatus, consumedUnits = sku.consumedUnits, id = sku.id, skuId = sku.skuId, skuPartNumber = sku.skuPartNumber,
                                provisioningStatus = plan.provisioningStatus, serviceappliesTo = plan.appliesTo, servicePlanId = plan.servicePlanId, servicePlanName = plan.servicePlanName });
                        }
                    }
                    // The loop starts at /beta/users and follows nextPage until a page has none,
                    // adding each page's users. The nextPage check at the top leaves the first
                    // request on the starting URL.
                    RootObject page = new RootObject();
                    string url = Valuestore.AzureResourceUrl + "/beta/users";
                    do
                    {
                        if (!string.IsNullOrEmpty(page.nextPage))
                            url = page.nextPage;
                        page = Newtonsoft.Json.JsonConvert.DeserializeObject<RootObject>(httpClient.GetAsync(url).Result.Content.ReadAsStringAsync().Result);
                        users.AddRange(page.value);
                    }
                    while (!string.IsNullOrEmpty(page.nextPage));
                }
                // The fixed user columns come first, then each service plan name that is not
                // already among them. WriteToDb's bulk copy relies on this order, because it maps
                // columns by position.
                List<string> columns = existingFields.ToList();
                // ToList runs before AddRange, so Contains checks only the fixed columns. Distinct
                // then removes plan names shared by several licences; for example, a plan in two
                // licences gives one column.
                columns.AddRange(plans.Select(plan => (string)plan.servicePlanName).Where(name => !columns.Contains(name)).Distinct().ToList());
                // Every column gets the same text type: nvarchar(max) on SQL Server, LONGTEXT on
                // Access, and nvarchar on SQLite, where type names are not enforced.
                string type = connection is SqlConnection ? "nvarchar(max)" : connection is OleDbConnection ? "LONGTEXT" : "nvarchar";
                string create = string.Format("CREATE TABLE [LicenseType_Users_Matrix_3] ({0})", string.Join(", ", columns.Select(column => string.Format("[{0}] {1}", column, type))));
                // GetAllTableNamesinDB needs an already open connection. If it returns null, the
                // Contains call below throws and the outer catch ends the report.
                List<string> tables = GetAllTableNamesinDB(connection as SqlConnection, connection as OleDbConnection, connection as SQLiteConnection, dbType);
                // An existing table is dropped first, so its columns always match the current set
                // of plans. The table is then created with the new columns.
                foreach (string statement in tables.Contains("LicenseType_Users_Matrix_3") ? new[] { "DROP TABLE [LicenseType_Users_Matrix_3]", create } : new[] { create })
                {
                    using (System.Data.Common.DbCommand command = connection is SqlConnection ? (System.Data.Common.DbCommand)new SqlCommand(statement, (SqlConnection)connection)
                        : connection is OleDbConnection ? new OleDbCommand(statement, (OleDbConnection)connection) : (System.Data.Common.DbCommand)new SQLiteCommand(statement, (SQLiteConnection)connection))
                    {
                        // The command opens its connection if needed and leaves it open, so
                        // WriteToDb and later statements use it open.
                        if (command.Connection.State != ConnectionState.Open)
                            command.Connection.Open();
                        command.ExecuteNonQuery();
                    }
                }
                // existingFields is passed as commonFields, and columns as the full list. So every
                // plan-name column becomes a plan cell in the matrix.
                DataTable matrix = LicenseMatrixDataCollection(existingFields, columns, plans, users, skus);
                WriteToDb(matrix, connection);
                // Every column is marked as selected, with "||" replaced by "-" to match the
                // headers built in LoadFilteredTableToGrid, so the grid shows every column.
                selectedColumns = columns.Select(column => column.Replace("||", "-")).ToList();
                LoadFilteredTableToGrid(matrix);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LicenseMatrixTableCreate", ex.Message);
            }
        }
    }
}
