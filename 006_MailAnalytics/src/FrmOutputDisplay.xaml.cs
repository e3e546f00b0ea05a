/*
 * Loads mail report records from whichever database back end is in use, reshapes them into a
 * DataTable and shows that table in a WPF DataGrid used by this Windows Forms form. Both methods
 * follow the same path: clear the grid, pause one second, call GetSessionIndex, read the saved
 * filter into FilterQuery and hasSavedFilter, fetch rows into the shared recordsTable field,
 * transform them into a grouped, summarized or report-shaped table, generate one wrapping text
 * column per visible DataColumn, and bind the table's DefaultView. Every touch of the grid goes
 * through Invoke when the caller is not on the form's thread. Exceptions raised inside each
 * method's main try block are written to ErrorLog and not rethrown, so the caller only sees an
 * empty or partly built grid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.Windows;
using System.Linq;

namespace Mail_Analytics
{
    public partial class FrmOutputDisplay : Form
    {
        /// <summary>
        /// Fills the form's dgvExchangeReports field with the grouped top-users table. The back end
        /// is chosen from Valuestore.DBType, and each of its three branches differs only in the
        /// fetch method and connection it uses. The grouping step, GetGroupedTableForTopUsersUsage,
        /// reads the shared recordsTable field after the fetch has replaced or filled it, so the
        /// fetch must come first.
        /// </summary>
        void FillTopUsersOnResourceMailbox(string serverName, System.Windows.Controls.DataGrid _controlName, SqlConnection _sqlconnection, OleDbConnection _oleDBConnection, SQLiteConnection _sqliteConnection, short serverType, string Organization_Name, string Email_Address)
        {
            // The grid is emptied before loading so the column build further down starts from zero
            // columns and the previous report's rows vanish at once. InvokeRequired is true when
            // this runs on a thread other than the one that created the form. Control.Invoke runs
            // the delegate on that thread and waits for it to finish, so the grid is already empty
            // when the next line runs. This clearing sits outside the try block, so a failure here
            // reaches the caller.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(
                delegate ()
                {
                    this.dgvExchangeReports.Columns.Clear();
                    this.dgvExchangeReports.ItemsSource = null;
                }
                ));
            }
            else
            {
                // Called on the form's own thread, the grid is cleared directly with the same two
                // steps as in the delegate above.
                dgvExchangeReports.Columns.Clear();
                this.dgvExchangeReports.ItemsSource = null;
            }
            try
            {
                // Blocks the calling thread for one second before any query runs. If this method
                // is called on the form's thread, the window stops responding for that second.
                System.Threading.Thread.Sleep(1000);
                DataTable dtTable = new DataTable();
                // Lists column captions that are never shown. The comparison lowercases the
                // caption first, so "SessionIndex" or "CURRENTDATE" are hidden as well. An entry
                // is matched only as a whole caption, never as part of a longer one.
                List<string> unmappedColumns = new List<string>();
                unmappedColumns.AddRange(new string[] { "sessionindex", "currentdate" });
                // Runs before the filter and record load in every branch. All three connections
                // and the current DBType are passed, so the callee decides which connection to
                // use.
                GetSessionIndex(Organization_Name, _sqlconnection, _oleDBConnection, _sqliteConnection, Valuestore.DBType);
                // Access branch. If DBType matches none of the three branches, dtTable stays the
                // empty table created above, and the grid is bound to an empty view at the end.
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    // hasSavedFilter records whether a saved filter exists for the current report; an empty or
                    // null filter query sets it to false.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;
                    // recordsTable is passed by ref, so the fetch can assign a new table to the
                    // shared field, and the grouping call below reads whatever it left there.
                    // FilterQuery is the saved filter just read, and it may be null or empty.
                    getRecordsFromMdb(Organization_Name, _oleDBConnection, FilterQuery, ref recordsTable);
                    // The grouped table, not the raw records, is what the grid shows. A null
                    // result skips the column build, but the binding step after the branches still
                    // runs.
                    dtTable = GetGroupedTableForTopUsersUsage(recordsTable);
                    if (dtTable != null)
                    {
                        // Off the form's thread, the columns are built inside Invoke with no check
                        // of the existing column count. On the form's thread, the build only
                        // happens when the grid has no columns. Because the grid was cleared at
                        // the start, both paths normally build the column set exactly once.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(
                            delegate ()
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    // Each column sizes itself to its widest cell, but only
                                    // between 100 and 300 pixels. For example, content that needs
                                    // 450 pixels gets a 300-pixel column and wraps, and content
                                    // that needs 40 pixels still gets 100 pixels.
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    // The display style, a TextBlock, and the editing style, a
                                    // TextBox, both wrap text. Long values therefore grow the row
                                    // height instead of being cut off at the 300-pixel cap, both
                                    // when shown and while a cell is being edited.
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    // DataColumn.Caption returns ColumnName unless a caption was
                                    // set separately. The same string serves as the binding path
                                    // and, after lowercasing, as the key checked against
                                    // unmappedColumns.
                                    var colName = column.Caption;
                                        if (!unmappedColumns.Contains(colName.ToLower()))
                                        {
                                            // The binding path is the caption exactly as it
                                            // stands, so it has to match a column name of the
                                            // bound DataView's rows. Only the header is
                                            // reformatted: every underscore becomes a space, so
                                            // "Mailbox_Name" is shown as "Mailbox Name".
                                            col.Binding = new System.Windows.Data.Binding(colName);
                                            col.Header = colName.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(col);

                                        }
                                }
                            }
                            ));
                        }
                        else
                        {
                            // This guard runs only on the direct path, and a grid that already has
                            // columns keeps them unchanged. It also means a second call on the
                            // form's thread would not add duplicate columns.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    // Same column recipe as the Invoke path above: width sized to
                                    // the cells within 100 to 300 pixels, wrapping display and
                                    // editing styles, and hidden captions skipped.
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(colName);
                                        col.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);

                                    }
                                }
                            }
                        }
                    }
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    // SQL Server branch, with the same steps as the Access branch. The saved
                    // filter for the current Valuestore.ReportId is read again here, so
                    // hasSavedFilter always reflects the report being loaded.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;
                    // The records come through the SqlConnection. As before, recordsTable is the
                    // shared field updated by ref and then grouped.
                    getRecordsFromSql(Organization_Name, _sqlconnection, FilterQuery, ref recordsTable);
                    dtTable = GetGroupedTableForTopUsersUsage(recordsTable);
                    if (dtTable != null)
                    {
                        // Column generation for the SQL Server result, split into the same Invoke
                        // and direct paths as in the Access branch.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(
                            delegate ()
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                        if (!unmappedColumns.Contains(colName.ToLower()))
                                        {
                                            col.Binding = new System.Windows.Data.Binding(colName);
                                            col.Header = colName.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(col);
                                        }
                                }
                            }
                            ));
                        }
                        else
                        {
                            // On the form's thread, columns are added only to an empty grid,
                            // matching the Access branch.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(colName);
                                        col.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);

                                    }
                                }
                            }
                        }
                    }
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    // SQLite branch, again with the same sequence: read the filter, fetch into
                    // recordsTable, group, then build the columns.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;
                    // The records come through the SQLiteConnection. Only the fetch method and the
                    // connection differ from the other two branches.
                    getRecordsFromSqlite(Organization_Name, _sqliteConnection, FilterQuery, ref recordsTable);
                    dtTable = GetGroupedTableForTopUsersUsage(recordsTable);
                    if (dtTable != null)
                    {
                        // The column build mirrors the other branches, so a change to column width
                        // or wrapping has to be made in each copy.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(
                            delegate ()
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                        if (!unmappedColumns.Contains(colName.ToLower()))
                                        {
                                            col.Binding = new System.Windows.Data.Binding(colName);
                                            col.Header = colName.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(col);
                                        }
                                }
                            }
                            ));
                        }
                        else
                        {
                            // The direct path skips the build when the grid already holds columns.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(colName);
                                        col.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);

                                    }
                                }
                            }
                        }
                    }
                }

                // Binding happens after the branches and outside the dtTable null check. The grid
                // shows the table's DefaultView, so any sort or filter on that view is reflected
                // in the grid. If dtTable is null here, reading DefaultView throws, and the
                // exception ends in the catch below; from the Invoke path, Control.Invoke passes
                // it back to this thread.
                if (this.InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(
                    delegate ()
                    {
                        this.dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                    }
                    ));
                }
                else
                {
                    this.dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                }
            }
            catch (System.Exception ex)
            {
                // Only the exception message is logged, under the tag
                // "FillTopUsersOnResourceMailbox". Nothing is rethrown, so the grid stays cleared
                // or holds whatever columns were already added.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillTopUsersOnResourceMailbox", ex.Message);
            }
        }

        /// <summary>
        /// Fills the grid passed in as a parameter; its name hides the form field, so every grid
        /// reference in this method goes to the argument. The back end is chosen by serverType: 0
        /// reads through OleDb, 1 through SQL Server and 2 through SQLite. Any other value leaves
        /// the grid cleared with nothing bound. For the mailinbound, mailoutbound and
        /// mailinoutbound reports, the SQL Server and SQLite branches can show a summarized table
        /// instead of the report table.
        /// </summary>
        void FillExchangeReportGrid(string serverName, System.Windows.Controls.DataGrid dgvExchangeReports, SqlConnection _sqlconnection, OleDbConnection _oleDBConnection, SQLiteConnection _sqliteConnection, short serverType, string Organization_Name, string Email_Address)
        {
            // Clears the passed grid the same way as the other method, on the form's thread
            // through a synchronous Invoke. This happens before the try block, so a failure here
            // is not logged by this method.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(
                delegate ()
                {
                    dgvExchangeReports.Columns.Clear();
                    dgvExchangeReports.ItemsSource = null;
                }
                ));
            }
            else
            {
                dgvExchangeReports.Columns.Clear();
                dgvExchangeReports.ItemsSource = null;
            }
            try
            {
                // A one-second block of the calling thread before any database work, as in the
                // other method.
                System.Threading.Thread.Sleep(1000);
                DataTable dtTable = new DataTable();
                List<string> unmappedColumns = new List<string>();
                // Unlike the top-users list, "message type" is also hidden here. Because the entry
                // contains a space, a caption "Message Type" is hidden, but "Message_Type"
                // lowercases to "message_type", does not match, and is shown with the header
                // "Message Type".
                unmappedColumns.AddRange(new string[] { "sessionindex", "currentdate", "message type" });
                    // Called before any branch, so the session index is fetched even when
                    // serverType matches no branch.
                    GetSessionIndex(Organization_Name, _sqlconnection, _oleDBConnection, _sqliteConnection, Valuestore.DBType);

                // serverType 0 reads through the OleDb connection. This branch has no Summary
                // case, so it always uses BuildReportTable whatever TrafficView holds.
                if (serverType == 0)
                {
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;
                    getRecordsFromMdb(Organization_Name, _oleDBConnection, FilterQuery, ref recordsTable);
                    // BuildReportTable turns the shared recordsTable into the table shown. A null
                    // result skips the columns and the row filter, but not the binding below.
                    dtTable = BuildReportTable(recordsTable);
                    if (dtTable != null)
                    {
                        // Column generation uses the same recipe as in the other method:
                        // cell-sized width within 100 to 300 pixels, wrapping display and edit
                        // styles, and hidden captions skipped.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(
                            delegate ()
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(colName);
                                        col.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);
                                    }
                                }
                            }
                            ));
                        }
                        else
                        {
                            // On the form's thread, columns are only added to an empty grid, and
                            // the grid was emptied at the start.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(colName);
                                        col.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);

                                    }
                                }
                            }
                        }
                        // Narrows the rows shown, not the table: the filter is set on DefaultView,
                        // which is then bound, so the hidden rows stay in dtTable. For example,
                        // with ReportId "mailinbound" the filter is "Type = 'Inbound'" and only
                        // rows whose Type equals Inbound appear. "mailinoutbound", any other ID,
                        // or a table without a Type column gets no filter.
                        try
                        {
                            if (dtTable.Columns.Contains("Type"))
                            {
                                if (Valuestore.ReportId == "mailinbound")
                                {
                                    dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Inbound");
                                }
                                else if (Valuestore.ReportId == "mailoutbound")
                                {
                                    dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Outbound");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // If setting the filter throws, the message is logged under
                            // "FillAnalyticsGrid - Datatable" and the table is still bound without
                            // the filter.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid - Datatable", ex.Message);
                        }
                    }
                    // The binding sits outside the null check, so a null dtTable throws here and
                    // the exception goes to the outer catch. It runs after the filter was set, so
                    // the grid opens already filtered.
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(
                        delegate ()
                        {
                            dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                        }
                        ));
                    }
                    else
                    {
                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                    }
                }
                else if (serverType == 1)
                {
                    // serverType 1 is SQL Server. The saved filter is read per call from the
                    // current Valuestore.ReportId.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;

                    // Fills the shared recordsTable through the SqlConnection. Both the summary
                    // path and the report path below read from it.
                    getRecordsFromSql(Organization_Name, _sqlconnection, FilterQuery, ref recordsTable);
                    // Only the three mail traffic reports, with TrafficView exactly "Summary",
                    // take the summary path. Every other combination falls through to
                    // BuildReportTable further down.
                    if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound")
                    {
                        if (TrafficView == "Summary")
                        {
                            try
                            {
                                // The summarized table replaces the report layout. There is no
                                // null check on this path: a null result throws in the column
                                // loop, and the exception ends in the catch at the end of this
                                // block.
                                dtTable = GetSummarizedGridViewDatasFromDataTable(recordsTable);
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(
                                    delegate ()
                                    {
                                        foreach (DataColumn column in dtTable.Columns)
                                        {
                                            DataGridTextColumn col = new DataGridTextColumn();
                                            col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                            col.MaxWidth = 300;
                                            col.MinWidth = 100;
                                            Style elementStyle = new Style(typeof(TextBlock));
                                            elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            col.ElementStyle = elementStyle;
                                            Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                            elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            col.EditingElementStyle = elementStyle1;
                                            var colName = column.Caption;
                                            if (!unmappedColumns.Contains(colName.ToLower()))
                                            {
                                                col.Binding = new System.Windows.Data.Binding(colName);
                                                col.Header = colName.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(col);
                                            }
                                        }
                                    }
                                    ));
                                }
                                else
                                {
                                    // Unlike the report path, the direct branch here adds columns
                                    // without checking whether the grid already has any. It relies
                                    // on the clearing done at the start of the method.
                                    foreach (DataColumn column in dtTable.Columns)
                                    {
                                        DataGridTextColumn col = new DataGridTextColumn();
                                        col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                        col.MaxWidth = 300;
                                        col.MinWidth = 100;
                                        Style elementStyle = new Style(typeof(TextBlock));
                                        elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                        col.ElementStyle = elementStyle;
                                        Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                        elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                        col.EditingElementStyle = elementStyle1;
                                        var colName = column.Caption;
                                        if (!unmappedColumns.Contains(colName.ToLower()))
                                        {
                                                col.Binding = new System.Windows.Data.Binding(colName);
                                                col.Header = colName.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(col);

                                        }
                                    }
                                }
                                // The same Inbound or Outbound filter is applied to the summarized
                                // table, but only if that table has a Type column.
                                try
                                {
                                    if (dtTable.Columns.Contains("Type"))
                                    {
                                        if (Valuestore.ReportId == "mailinbound")
                                        {
                                            dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Inbound");
                                        }
                                        else if (Valuestore.ReportId == "mailoutbound")
                                        {
                                            dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Outbound");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid - Datatable", ex.Message);
                                }
                                // Binds the summarized view, after its columns and filter are in
                                // place.
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(
                                    delegate ()
                                    {
                                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                    }
                                    ));
                                }
                                else
                                {
                                    dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                }

                                // Returns so the report-table build below does not replace the
                                // summary.
                                return;
                            }
                            catch (Exception ex)
                            {
                                // A failure anywhere in the summary path is logged under
                                // "fillinboundoutboundgrid_grup" and the method returns. It does
                                // not fall back to the report table, so the grid may be left empty
                                // or with columns and no rows.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "fillinboundoutboundgrid_grup", ex.Message);
                                return;
                            }
                        }
                    }
                    // Report layout for SQL Server: every report other than the three traffic
                    // reports, and the traffic reports when TrafficView is not "Summary".
                    dtTable = BuildReportTable(recordsTable);
                    if (dtTable != null)
                    {
                        // The column build is the same recipe as in the serverType 0 branch.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(
                            delegate ()
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(colName);
                                        col.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);
                                    }
                                }
                            }
                            ));
                        }
                        else
                        {
                            // On the form's thread, columns are added only to an empty grid.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(colName);
                                        col.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);
                                    }
                                }
                            }
                        }
                        // The same row filter rule as in serverType 0: only mailinbound and
                        // mailoutbound narrow the view, and only when a Type column exists.
                        try
                        {
                            if (dtTable.Columns.Contains("Type"))
                            {
                                if (Valuestore.ReportId == "mailinbound")
                                {
                                    dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Inbound");
                                }
                                else if (Valuestore.ReportId == "mailoutbound")
                                {
                                    dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Outbound");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed filter is logged, and the unfiltered view is still bound
                            // below.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid - Datatable", ex.Message);
                        }
                    }
                    // Binds the report view; a null dtTable throws here and is caught by the outer
                    // catch.
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(
                        delegate ()
                        {
                            dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                        }
                        ));
                    }
                    else
                    {
                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                    }
                }
                else if (serverType == 2)
                {
                    // serverType 2 is SQLite. It repeats the SQL Server flow step for step,
                    // including the Summary case.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);
                    if (string.IsNullOrEmpty(FilterQuery))
                        hasSavedFilter = false;
                    else
                        hasSavedFilter = true;

                    // Fills the shared recordsTable through the SQLiteConnection before either
                    // path reads it.
                    getRecordsFromSqlite(Organization_Name, _sqliteConnection, FilterQuery, ref recordsTable);
                    // Summary is chosen only for the three traffic report IDs when TrafficView is
                    // "Summary". Anything else builds the report table below.
                    if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound")
                    {
                        if (TrafficView == "Summary")
                        {
                            try
                            {
                                // The summarized SQLite result has no null check, so a null result
                                // fails in the column loop and is handled by this block's catch.
                                dtTable = GetSummarizedGridViewDatasFromDataTable(recordsTable);
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(
                                    delegate ()
                                    {
                                        foreach (DataColumn column in dtTable.Columns)
                                        {
                                            DataGridTextColumn col = new DataGridTextColumn();
                                            col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                            col.MaxWidth = 300;
                                            col.MinWidth = 100;
                                            Style elementStyle = new Style(typeof(TextBlock));
                                            elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            col.ElementStyle = elementStyle;
                                            Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                            elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            col.EditingElementStyle = elementStyle1;
                                            var colName = column.Caption;
                                            if (!unmappedColumns.Contains(colName.ToLower()))
                                            {
                                                col.Binding = new System.Windows.Data.Binding(colName);
                                                col.Header = colName.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(col);
                                            }
                                        }
                                    }
                                    ));
                                }
                                else
                                {
                                    // Columns are added directly with no column-count check, as in
                                    // the SQL Server summary path.
                                    foreach (DataColumn column in dtTable.Columns)
                                    {
                                        DataGridTextColumn col = new DataGridTextColumn();
                                        col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                        col.MaxWidth = 300;
                                        col.MinWidth = 100;
                                        Style elementStyle = new Style(typeof(TextBlock));
                                        elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                        col.ElementStyle = elementStyle;
                                        Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                        elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                        col.EditingElementStyle = elementStyle1;
                                        var colName = column.Caption;
                                        if (!unmappedColumns.Contains(colName.ToLower()))
                                        {
                                                col.Binding = new System.Windows.Data.Binding(colName);
                                                col.Header = colName.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(col);

                                        }
                                    }
                                }
                                // The Inbound or Outbound filter is applied to the summarized view
                                // when its table has a Type column.
                                try
                                {
                                    if (dtTable.Columns.Contains("Type"))
                                    {
                                        if (Valuestore.ReportId == "mailinbound")
                                        {
                                            dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Inbound");
                                        }
                                        else if (Valuestore.ReportId == "mailoutbound")
                                        {
                                            dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Outbound");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid - Datatable", ex.Message);
                                }
                                // Binds the summarized view after the filter is set.
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(
                                    delegate ()
                                    {
                                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                    }
                                    ));
                                }
                                else
                                {
                                    dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                }
                                // The early return keeps the report-table build from overwriting
                                // the summary.
                                return;
                            }
                            catch (Exception ex)
                            {
                                // Logged under "fillinboundoutboundgrid_grup", and the method
                                // returns with no fallback to the report table.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "fillinboundoutboundgrid_grup", ex.Message);
                                return;
                            }
                        }
                    }
                    // Report layout for SQLite, built from the same shared recordsTable.
                    dtTable = BuildReportTable(recordsTable);
                    if (dtTable != null)
                    {
                        // The column build is identical to the other branches, so layout changes
                        // must be repeated in each copy.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(
                            delegate ()
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(colName);
                                        col.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);
                                    }
                                }
                            }
                            ));
                        }
                        else
                        {
                            // The direct path adds columns only when the grid has none.
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                foreach (DataColumn column in dtTable.Columns)
                                {
                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style elementStyle = new Style(typeof(TextBlock));
                                    elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.ElementStyle = elementStyle;
                                    Style elementStyle1 = new Style(typeof(System.Windows.Controls.TextBox));
                                    elementStyle1.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    col.EditingElementStyle = elementStyle1;
                                    var colName = column.Caption;
                                    if (!unmappedColumns.Contains(colName.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(colName);
                                        col.Header = colName.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);

                                    }
                                }
                            }
                        }
                        // Row filter, as in the other branches: Inbound for mailinbound and
                        // Outbound for mailoutbound; other reports show every row.
                        try
                        {
                            if (dtTable.Columns.Contains("Type"))
                            {
                                if (Valuestore.ReportId == "mailinbound")
                                {
                                    dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Inbound");
                                }
                                else if (Valuestore.ReportId == "mailoutbound")
                                {
                                    dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Outbound");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A filter failure is logged, and binding continues without the
                            // filter.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid - Datatable", ex.Message);
                        }
                    }
                    // The final binding for SQLite; its position outside the null check sends a
                    // null table to the outer catch.
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(
                        delegate ()
                        {
                            dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                        }
                        ));
                    }
                    else
                    {
                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Catches any other failure in this method, including a null table at binding, and
                // logs only its message under "FillAnalyticsGrid". The caller gets no exception
                // and no indication beyond what the grid shows.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid", ex.Message);
            }
        }
    }
}
