/*
 * Builds and runs the report query for FrmDisplay's mail-details grid, and fills a WPF DataGrid
 * from a query result. BuildMailDetailsQuery reads the current report's tables, fields, stored
 * where clause and filter through the shared MailSuite.Support.Valuestore settings. It joins them
 * into one SELECT DISTINCT, stores it as the export query and passes it to FillGrid.
 * LoadExistingData runs a given query on the SQL Server, Access or SQLite connection that matches
 * Valuestore.DBType, creates grid columns on first use, keeps only the newest SessionIndex rows
 * and binds the result. Both methods share the connection fields connection, oledbconn and
 * sqliteConn, and UI updates go through Invoke when called off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Controls;
using System.Text;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Documents;
using System.Data.SQLite;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    public partial class FrmDisplay : Form
    {
        #region Private Methods
        /// <summary>
        /// Handles a click routed from a WPF Hyperlink. The event's original source is cast to
        /// Hyperlink, so any other source type throws InvalidCastException here. Its NavigateUri is
        /// then passed to Process.Start, which opens it with the shell's default handler for that
        /// URI.
        /// </summary>
        private void EventSetter_OnHandler(object sender, RoutedEventArgs e)
        {

            System.Diagnostics.Process.Start(((Hyperlink)e.OriginalSource).NavigateUri.ToString());
        }

        /// <summary>
        /// Puts the normal arrow back over the hosted WPF content while the mouse moves. It does
        /// this only when the form itself is not showing the wait cursor, so a busy state set on
        /// the form is not overwritten.
        /// </summary>
        private void EventSetter_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            if (this.Cursor != System.Windows.Forms.Cursors.WaitCursor)
            {
                // Mouse.OverrideCursor applies to every WPF element in the application until it is
                // set again, so this replaces any override that other code left in place.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Runs the same check as EventSetter_MouseMove when the mouse enters the element, so the
        /// arrow is in place before the first move.
        /// </summary>
        private void EventSetter_MouseEnter1(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this.Cursor != System.Windows.Forms.Cursors.WaitCursor)
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Assembles the query for the current Valuestore report and fills grd with it. Fields and
        /// tables from every table of the report are comma-joined into one SELECT DISTINCT. Any
        /// exception is logged and swallowed, and the grid is not refilled; ConsQuery and
        /// FilterQuery may then stay empty, since both are cleared at the start.
        /// </summary>
        private void BuildMailDetailsQuery(System.Windows.Controls.DataGrid grd)
        {

            // sbQuery holds the where clause, sbFields the comma-joined column list and sbTables
            // the comma-joined table list; all three start empty and are filled by the loop below.
            StringBuilder sbQuery = new StringBuilder("");
            StringBuilder sbFields = new StringBuilder("");
            StringBuilder sbTables = new StringBuilder("");
            // Both shared fields are cleared first, so a build that fails part-way does not leave
            // the previous report's query or filter in them.
            ConsQuery = string.Empty;
            FilterQuery = string.Empty;
            try
            {
                // The report database name is taken from the tenant and is used only when the
                // connections have to be opened below.
                string ReportDBName = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, "");
                // If any one of the three connection objects is null, the call runs and its out
                // parameters reassign all three fields, not only the missing one.
                if (connection == null || oledbconn == null || sqliteConn == null)
                {
                    MailSuite.Support.Common.OpenSQLConnection(MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, ReportDBName, out connection, out oledbconn, out sqliteConn, MailSuite.Support.Valuestore.DBType, "", MailSuite.Support.Valuestore.accessdblocation);
                }

                string[] tableName = null;
                List<string> tables;
                string[] StrFields;
                int i;
                string Query = string.Empty, WhereQuery = string.Empty;

                // The report's table list is looked up by report id, category and name. It arrives
                // as an out value and is turned into an array, so a null list throws at ToArray
                // and is logged by the catch below.
                FunctionsOfMA.GetTableNames(MailSuite.Support.Valuestore.ReportId, MailSuite.Support.Valuestore.ReportCategory, MailSuite.Support.Valuestore.ReportName, out tables);

                tableName = tables.ToArray();
                // Each table adds its fields and its name to the growing lists. Example: tables A
                // and B, with fields x and y from A and z from B, give sbFields "x,y,z" and
                // sbTables "A,B".
                for (i = 0; i <= tableName.Length - 1; i++)
                {

                    // Called once for each table, before that table's fields are read, with all
                    // three connections and the DB type; no result from it is used here.
                    NormeBex.Sample.GetCurrentDate(tableName[i], connection, oledbconn, sqliteConn, MailSuite.Support.Valuestore.DBType);

                    // Field names are fetched per table for the report id and category and
                    // appended unchanged. Any table prefix needed to tell same-named columns apart
                    // must therefore already be in the returned strings.
                    StrFields = GetFieldsForRecipientTableName(tableName[i], MailSuite.Support.Valuestore.ReportId, MailSuite.Support.Valuestore.ReportCategory);
                    for (int j = 0; j <= StrFields.Length - 1; j++)
                    {
                        // The first field is written without a leading comma and each later one
                        // with one; a table that returns no fields adds nothing to the list.
                        if (String.IsNullOrEmpty(sbFields.ToString()))
                        {
                            sbFields.Append(StrFields[j]);
                        }
                        else
                        {
                            sbFields.Append("," + StrFields[j]);
                        }
                    }

                    // Tables are joined the same way as the fields, in the order the list returned
                    // them.
                    if (String.IsNullOrEmpty(sbTables.ToString()))
                    {
                        sbTables.Append(tableName[i]);
                    }
                    else
                    {
                        sbTables.Append("," + tableName[i]);
                    }
                    // The where clause depends only on ReportId, not on the table. So it is
                    // fetched again on every pass but appended only once.
                    WhereQuery = GetWhereQuery(MailSuite.Support.Valuestore.ReportId);
                    // The length check keeps the first non-empty where clause; an empty result on
                    // one pass leaves the builder free for a later pass.
                    if (!string.IsNullOrEmpty(WhereQuery) && sbQuery.Length == 0)
                    {
                        sbQuery.Append(WhereQuery);
                    }


                }

                // The user filter is read once, after the loop. IsFiltered is set to true exactly
                // when a non-empty filter came back.
                FilterQuery = GetFilterQuery(MailSuite.Support.Valuestore.ReportId);

                if (string.IsNullOrEmpty(FilterQuery))
                {
                    IsFiltered = false;
                }
                else
                {
                    IsFiltered = true;
                }

                // Four query shapes are possible. With where clause w and filter f, both give "...
                // WHERE (w) AND (f)", only w gives "... WHERE w", only f gives "... WHERE f", and
                // neither gives the bare SELECT DISTINCT ... FROM. The parentheses stop an OR
                // inside either part from binding across the AND.
                if (sbQuery.Length > 0)
                {
                    if (!string.IsNullOrEmpty(FilterQuery))

                        Query = "SELECT DISTINCT " + sbFields.ToString() + " FROM " + sbTables.ToString() + " WHERE (" + sbQuery.ToString() + ") AND (" + FilterQuery + ")";
                    else
                        Query = "SELECT DISTINCT " + sbFields.ToString() + " FROM " + sbTables.ToString() + " WHERE " + sbQuery.ToString();
                }
                else
                {
                    // With no stored where clause, the filter, if there is one, becomes the whole
                    // WHERE condition.
                    Query = "SELECT DISTINCT " + sbFields.ToString() + " FROM " + sbTables.ToString();
                    if (!string.IsNullOrEmpty(FilterQuery))
                        Query = Query + " WHERE " + FilterQuery;
                }

                // ConsQuery was cleared at the start of this method, so this branch always runs.
                // It makes the same four-way choice as Query above, which gives ConsQuery the same
                // text as Query.
                if (string.IsNullOrEmpty(ConsQuery))
                {
                    if (sbQuery.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(FilterQuery))
                            ConsQuery = "SELECT DISTINCT " + sbFields.ToString() + " FROM " + sbTables.ToString() + " WHERE (" + sbQuery.ToString() + ") AND (" + FilterQuery + ")";
                        else
                            ConsQuery = "SELECT DISTINCT " + sbFields.ToString() + " FROM " + sbTables.ToString() + " WHERE " + sbQuery.ToString();
                    }
                    else
                    {
                        ConsQuery = "SELECT DISTINCT " + sbFields.ToString() + " FROM " + sbTables.ToString();
                        if (!string.IsNullOrEmpty(FilterQuery))
                            ConsQuery = ConsQuery + " WHERE " + FilterQuery;
                    }
                }

                // The query is written to the shared Valuestore.ExportQuery before the grid is
                // filled, so it holds the new text even if FillGrid throws.
                MailSuite.Support.Valuestore.ExportQuery = ConsQuery;
                // FillGrid receives the built Query together with the SQL Server and OLE DB
                // connections, the target grid and the DB type.
                FillGrid(Query, connection, grd, oledbconn, MailSuite.Support.Valuestore.DBType);

            }
            catch (Exception ex)
            {
                // Errors are logged under the name BuildQuery and are not rethrown.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "BuildQuery", ex.Message);
            }

        }

        /// <summary>
        /// Runs DisQuery on the database chosen by Valuestore.DBType and shows the result in
        /// dgvExchangeReports. Each of the three branches takes the same steps: set the progress
        /// bar and label, build columns if the grid has none, load all rows into a DataTable, keep
        /// only the newest session's rows and bind the view. For a DBType value outside the three,
        /// nothing is opened or shown. Errors are logged and swallowed at several levels.
        /// </summary>
        private void LoadExistingData(string DisQuery)
        {
            // At most one of these three readers is opened; the outer finally disposes whichever
            // one is non-null.
            SqlDataReader reader = null;
            OleDbDataReader oledbreader = null;
            SQLiteDataReader sqliteDatareader = null;
            try
            {

                // Column names that are never shown in the grid, matched in lower case.
                // "SessionIndex" and "T0.SessionIndex" are hidden this way but stay in the loaded
                // DataTable, where the session filter below needs them.
                List<string> unmappedColumns = new List<string> { "sessionindex", "external", "t0.sessionindex", "t1.sessionindex" };
                
                // The reader is opened first and checked for null in its branch, so a null reader
                // skips the whole branch and leaves the grid untouched.
                if (MailSuite.Support.Valuestore.DBType == (int)MailSuite.Support.DBType.SQLServer)
                    reader = MailSuite.Support.Common.OpenDataReaderWithQuery(DisQuery, connection, "");
                else if (MailSuite.Support.Valuestore.DBType == (int)MailSuite.Support.DBType.Access)
                    oledbreader = MailSuite.Support.Common.OpenOleDataReaderWithQuery(DisQuery, oledbconn, true, "");
                else if (MailSuite.Support.Valuestore.DBType == (int)MailSuite.Support.DBType.SQLite)
                    sqliteDatareader = MailSuite.Support.Common.OpenLiteDataReaderWithQuery(DisQuery, sqliteConn, "");


                // SQL Server branch; the SQLite and Access branches below repeat its steps with
                // their own reader types.
                if (MailSuite.Support.Valuestore.DBType == (int)MailSuite.Support.DBType.SQLServer)
                {
                    if (reader != null)
                    {

                        // InvokeRequired is true when this runs on a worker thread. Invoke then
                        // runs the update on the form's UI thread and waits for it to finish
                        // before the next step.
                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)(() =>
                            {
                                progressBar1.Style = ProgressBarStyle.Marquee;
                                // Example: ReportName "Mailbox Size" shows "Displaying Mailbox
                                // Size information" while the marquee runs.
                                label1.Text = "Displaying " + MailSuite.Support.Valuestore.ReportName + " information";
                            }));
                        }
                        else
                        {
                            progressBar1.Style = ProgressBarStyle.Marquee;
                            label1.Text = "Displaying " + MailSuite.Support.Valuestore.ReportName + " information";
                        }
                        // Invoke is synchronous, so the reader is still open when the lambda reads
                        // its field names to build the columns.
                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)(() =>
                            {
                                // Columns are created only when the grid has none, so a later load
                                // keeps the columns made by the first load.
                                if (dgvExchangeReports.Columns.Count == 0)
                                {

                                    for (int j = 0; j <= reader.FieldCount - 1; j++)
                                    {
                                        DataGridTextColumn dgc = new DataGridTextColumn();
                                        // Each column sizes to its cells but is held between 100
                                        // and 300 device-independent pixels. Text wraps both in
                                        // display (TextBlock) and in edit mode (TextBox), so long
                                        // values make rows taller instead of columns wider.
                                        dgc.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                        dgc.MaxWidth = 300;
                                        dgc.MinWidth = 100;
                                        Style style = new Style(typeof(TextBlock));
                                        style.Setters.Add(new Setter(TextBlock.TextWrappingProperty,
                                                                       TextWrapping.Wrap));
                                        dgc.ElementStyle = style;


                                        Style style1 = new Style(typeof(System.Windows.Controls.TextBox));
                                        style1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty,
                                                                       TextWrapping.Wrap));
                                        dgc.EditingElementStyle = style1;

                                        // A column is added only for names outside
                                        // unmappedColumns. The binding path is the raw field name,
                                        // which matches the DataTable column loaded below, while
                                        // the header replaces underscores with spaces, so
                                        // "Total_Items" becomes "Total Items".
                                        string FieldName = reader.GetName(j).ToString();

                                        if (!unmappedColumns.Contains(FieldName.ToLower()))
                                        {
                                            dgc.Binding = new System.Windows.Data.Binding(FieldName);
                                            dgc.Header = FieldName.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(dgc);
                                        }

                                    }
                                }
                            }));
                        }
                        else
                        {
                            // The same column build as above, run directly when the call is
                            // already on the UI thread.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {

                                for (int j = 0; j <= reader.FieldCount - 1; j++)
                                {
                                    DataGridTextColumn dgc = new DataGridTextColumn();
                                    dgc.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    dgc.MaxWidth = 300;
                                    dgc.MinWidth = 100;
                                    Style style = new Style(typeof(TextBlock));
                                    style.Setters.Add(new Setter(TextBlock.TextWrappingProperty,
                                                                   TextWrapping.Wrap));
                                    dgc.ElementStyle = style;


                                    Style style1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    style1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty,
                                                                   TextWrapping.Wrap));
                                    dgc.EditingElementStyle = style1;

                                    string FieldName = reader.GetName(j).ToString();

                                    if (!unmappedColumns.Contains(FieldName.ToLower()))
                                    {
                                        dgc.Binding = new System.Windows.Data.Binding(FieldName);
                                        dgc.Header = FieldName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(dgc);
                                    }

                                }
                            }
                        }

                        // Rows are read only when the result has any; an empty result leaves the
                        // existing ItemsSource in place.
                        if (reader.HasRows)
                        {

                            DataTable dtTable = new DataTable();
                            // Load reads every row from the reader into the table, taking column
                            // names and types from the reader's schema.
                            dtTable.Load(reader);
                            int maxColValue = 0;
                            try
                            {
                                try
                                {
                                if (dtTable.Columns.Contains("SessionIndex"))
                                {
                                    // Only rows from the highest SessionIndex are shown, so the
                                    // grid holds the latest collection session. Field<int> throws
                                    // if the column holds DBNull or a non-int type, and the catch
                                    // below then leaves the view unfiltered.
                                    maxColValue = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
                                    // A maximum of 0 sets no filter, so every row stays visible.
                                    // Example: SessionIndex values 3, 5 and 5 give a maximum of 5,
                                    // and the filter "SessionIndex = 5" keeps the two rows from
                                    // that session.
                                    if (maxColValue != 0)
                                        dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", maxColValue);
                                }
                                else
                                {
                                    // Without a plain SessionIndex column the prefixed
                                    // "T0.SessionIndex" name is assumed. If neither column exists,
                                    // Field throws, and the grid is bound unfiltered for this load.
                                    maxColValue = dtTable.AsEnumerable().Max(r => r.Field<int>("T0.SessionIndex"));
                                    // The same zero check as above, applied to the prefixed column
                                    // name.
                                    if (maxColValue != 0)
                                        dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", maxColValue);
                                }
                                }
                                catch (Exception ex)
                                {
                                    // Failures in the session filter are logged here and do not
                                    // stop the binding below.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadexistingdata", ex.Message);
                                }

                                // ItemsSource is set to DefaultView rather than to the table, so
                                // the RowFilter set above limits what the grid shows.
                                if (this.InvokeRequired)
                                {
                                    this.Invoke((MethodInvoker)(() =>
                                    {
                                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                    }));
                                }
                                else
                                {
                                    dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                }

                            }
                            catch (Exception exception)
                            {
                                // Binding failures are logged under the same method name as filter
                                // errors.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadexistingdata", exception.Message);
                            }
                            finally
                            {
                                // The reader is disposed here when it had rows; otherwise the
                                // outer finally disposes it.
                                reader.Dispose();
                                // The table is disposed after binding, while the grid still holds
                                // its reference to the view.
                                dtTable.Dispose();
                            }
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.DBType == (int)MailSuite.Support.DBType.SQLite)
                {
                    // SQLite branch. It follows the SQL Server steps, except that each column is
                    // built inside its own try, so a failure on one field is logged and the loop
                    // carries on with the next field.
                    if (sqliteDatareader != null)
                    {

                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)(() =>
                            {
                                progressBar1.Style = ProgressBarStyle.Marquee;
                                label1.Text = "Displaying " + MailSuite.Support.Valuestore.ReportName + " information";
                            }));
                        }
                        else
                        {
                            progressBar1.Style = ProgressBarStyle.Marquee;
                            label1.Text = "Displaying " + MailSuite.Support.Valuestore.ReportName + " information";
                        }
                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)(() =>
                            {
                                if (dgvExchangeReports.Columns.Count == 0)
                                {

                                    for (int j = 0; j <= sqliteDatareader.FieldCount - 1; j++)
                                    {
                                        try
                                        {
                                        DataGridTextColumn dgc = new DataGridTextColumn();
                                        dgc.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                        dgc.MaxWidth = 300;
                                        dgc.MinWidth = 100;
                                        Style style = new Style(typeof(TextBlock));
                                        style.Setters.Add(new Setter(TextBlock.TextWrappingProperty,
                                                                       TextWrapping.Wrap));
                                        dgc.ElementStyle = style;


                                        Style style1 = new Style(typeof(System.Windows.Controls.TextBox));
                                        style1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty,
                                                                       TextWrapping.Wrap));
                                        dgc.EditingElementStyle = style1;

                                        string FieldName = sqliteDatareader.GetName(j).ToString();

                                        if (!unmappedColumns.Contains(FieldName.ToLower()))
                                        {
                                            dgc.Binding = new System.Windows.Data.Binding(FieldName);
                                            dgc.Header = FieldName.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(dgc);
                                        }

                                        }

                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadexistingdata", ex.Message);
                                        }
                                    }
                                }
                            }));
                        }
                        else
                        {
                            // The UI-thread path of the SQLite column build, with the same
                            // per-column error handling.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {

                                for (int j = 0; j <= sqliteDatareader.FieldCount - 1; j++)
                                {



                                    try
                                    {

                                    DataGridTextColumn dgc = new DataGridTextColumn();
                                    dgc.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    dgc.MaxWidth = 300;
                                    dgc.MinWidth = 100;
                                    Style style = new Style(typeof(TextBlock));
                                    style.Setters.Add(new Setter(TextBlock.TextWrappingProperty,
                                                                   TextWrapping.Wrap));
                                    dgc.ElementStyle = style;


                                    Style style1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    style1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty,
                                                                   TextWrapping.Wrap));
                                    dgc.EditingElementStyle = style1;

                                    string FieldName = sqliteDatareader.GetName(j).ToString();

                                    if (!unmappedColumns.Contains(FieldName.ToLower()))
                                    {
                                        dgc.Binding = new System.Windows.Data.Binding(FieldName);
                                        dgc.Header = FieldName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(dgc);
                                    }

                                    }

                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadexistingdata", ex.Message);
                                    }
                                }
                            }
                        }

                        // As for SQL Server, only a result with rows replaces the grid's items.
                        if (sqliteDatareader.HasRows)
                        {

                            DataTable dtTable = new DataTable();
                            dtTable.Load(sqliteDatareader);
                            int maxColValue = 0;
                            try
                            {
                                try
                                {
                                // The same newest-session filter as the SQL Server branch; a
                                // maximum of 0 leaves every row visible.
                                if (dtTable.Columns.Contains("SessionIndex"))
                                {
                                    maxColValue = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
                                    if (maxColValue != 0)
                                        dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", maxColValue);
                                }
                                else
                                {
                                    maxColValue = dtTable.AsEnumerable().Max(r => r.Field<int>("T0.SessionIndex"));
                                    if (maxColValue != 0)
                                        dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", maxColValue);
                                }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadexistingdata", ex.Message);
                                }

                                // Bound through DefaultView so that the session filter applies.
                                if (this.InvokeRequired)
                                {
                                    this.Invoke((MethodInvoker)(() =>
                                    {
                                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                    }));
                                }
                                else
                                {
                                    dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                }
                            }
                            catch (Exception exception)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadexistingdata", exception.Message);
                            }
                            finally
                            {
                                // Disposed here after the rows are loaded; the outer finally also
                                // calls Dispose, and that call is the only one when there were no
                                // rows.
                                sqliteDatareader.Dispose();
                                dtTable.Dispose();
                            }
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.DBType == (int)MailSuite.Support.DBType.Access)
                {
                    // Access branch, read through OLE DB; like the SQL Server branch, its column
                    // build has no per-column try.
                    if (oledbreader != null)
                    {


                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)(() =>
                            {
                                progressBar1.Style = ProgressBarStyle.Marquee;
                                label1.Text = "Displaying " + MailSuite.Support.Valuestore.ReportName + " information";
                            }));
                        }
                        else
                        {
                            progressBar1.Style = ProgressBarStyle.Marquee;
                            label1.Text = "Displaying " + MailSuite.Support.Valuestore.ReportName + " information";
                        }
                        if (this.InvokeRequired)
                        {
                            this.Invoke((MethodInvoker)(() =>
                            {
                                if (dgvExchangeReports.Columns.Count == 0)
                                {

                                    // Field names come from the OLE DB reader's schema and are
                                    // filtered through unmappedColumns, as in the other branches.
                                    for (int j = 0; j <= oledbreader.FieldCount - 1; j++)
                                    {
                                        DataGridTextColumn dgc = new DataGridTextColumn();
                                        dgc.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                        dgc.MaxWidth = 300;
                                        dgc.MinWidth = 100;
                                        Style style = new Style(typeof(TextBlock));
                                        style.Setters.Add(new Setter(TextBlock.TextWrappingProperty,
                                                                       TextWrapping.Wrap));
                                        dgc.ElementStyle = style;


                                        Style style1 = new Style(typeof(System.Windows.Controls.TextBox));
                                        style1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty,
                                                                       TextWrapping.Wrap));
                                        dgc.EditingElementStyle = style1;

                                        string FieldName = oledbreader.GetName(j).ToString();

                                        if (!unmappedColumns.Contains(FieldName.ToLower()))
                                        {
                                            dgc.Binding = new System.Windows.Data.Binding(FieldName);
                                            dgc.Header = FieldName.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(dgc);
                                        }

                                    }
                                }
                            }));
                        }
                        else
                        {
                            if (dgvExchangeReports.Columns.Count == 0)
                            {

                                for (int j = 0; j <= oledbreader.FieldCount - 1; j++)
                                {
                                    DataGridTextColumn dgc = new DataGridTextColumn();
                                    dgc.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    dgc.MaxWidth = 300;
                                    dgc.MinWidth = 100;
                                    Style style = new Style(typeof(TextBlock));
                                    style.Setters.Add(new Setter(TextBlock.TextWrappingProperty,
                                                                   TextWrapping.Wrap));
                                    dgc.ElementStyle = style;


                                    Style style1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    style1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty,
                                                                   TextWrapping.Wrap));
                                    dgc.EditingElementStyle = style1;

                                    string FieldName = oledbreader.GetName(j).ToString();

                                    if (!unmappedColumns.Contains(FieldName.ToLower()))
                                    {
                                        dgc.Binding = new System.Windows.Data.Binding(FieldName);
                                        dgc.Header = FieldName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(dgc);
                                    }

                                }
                            }
                        }

                        // Rows are loaded only if the OLE DB result has any.
                        if (oledbreader.HasRows)
                        {
                            DataTable dtTable = new DataTable();
                            dtTable.Load(oledbreader);
                            int maxColValue = 0;
                            try
                            {
                                // As in the other two branches, OLE DB failures in the session
                                // filter are caught here. The grid is still bound, unfiltered,
                                // when the session column is missing or null.
                                try
                                {
                                    if (dtTable.Columns.Contains("SessionIndex"))
                                    {
                                        maxColValue = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
                                        if (maxColValue != 0)
                                            dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", maxColValue);
                                    }
                                    else
                                    {
                                        maxColValue = dtTable.AsEnumerable().Max(r => r.Field<int>("T0.SessionIndex"));
                                        if (maxColValue != 0)
                                            dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", maxColValue);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadexistingdata", ex.Message);
                                }
                                // The view is bound on the UI thread whether or not the filter was
                                // set.
                                if (this.InvokeRequired)
                                {
                                    this.Invoke((MethodInvoker)(() =>
                                    {
                                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                    }));
                                }
                                else
                                {
                                    dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                }
                            }
                            catch (Exception exception)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "loadexistingdata", exception.Message);
                            }
                            finally
                            {
                                oledbreader.Dispose();
                                dtTable.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from opening a reader, or from UI steps outside the inner tries, end up
                // here. They are logged under "frmdisplay" and not rethrown.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmdisplay", "loadexistingdata", ex.Message);
            }
            finally
            {
                // Runs on every exit path, so a reader that was opened for an empty result, or was
                // left open by an exception, is still released.
                if (reader != null) reader.Dispose();
                if (oledbreader != null) oledbreader.Dispose();
                if (sqliteDatareader != null) sqliteDatareader.Dispose();
            }

        }
        #endregion
    }
}
