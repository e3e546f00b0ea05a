/*
 * Builds the column lists and the WPF DataGrid contents for the recipient-wise mail reports and
 * the Teams event analytics report shown on this output form. GetFieldsForRecipientTableName maps
 * a report id to a fixed list of bracketed column names. FillInboundOutboundGrid clears the grid
 * and reads event records into the shared recordsTable field from SQL Server or SQLite. It then
 * reshapes those records with a summarizing or a plain grid-data helper, adds one wrapped text
 * column per visible DataColumn, and binds the grid to the table's DefaultView, filtered by Type
 * for the inbound and outbound reports. Every grid change runs on the form's thread through Invoke
 * when the caller is on another thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using Forms = System.Windows.Forms;


using MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Windows.Controls;
using System.Windows;

namespace IxneVio.Teams
{
    ///<summary>
    ///Teams Output Display
    ///</summary>
    public partial class FrmTeamsOutputDisplay : Forms.Form
    {
        #region Methods

        ///<summary>
        ///Get the respective Column Fields for each Table
        ///</summary>
        string[] GetFieldsForRecipientTableName(string strTableName, string ReportId, string ReportCategory)
        {
            // Returns the column list for a report id, or null when the id matches no case. The
            // square brackets are identifier quoting that both SQL Server and SQLite accept, so
            // names containing spaces, such as Email Address, stay single identifiers.
            string[] strReportDetails = null;

            try
            {
                // Matching on a string switch is exact and case-sensitive, so "MailInbound" or a
                // null ReportId matches no case and leaves the result null without throwing.
                switch (ReportId)
                {

                    // For Recipient wise Inbound, Outbound and IN and Out
                    case "mailinbound":
                    // The three mail report ids fall through to one shared case, so inbound,
                    // outbound and combined reports all get the same six fields.
                    case "mailoutbound":
                    case "mailinoutbound":
                        // The [Type] field is the one that FillInboundOutboundGrid later filters
                        // on to split Inbound from Outbound rows.
                        strReportDetails = new string[6] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[SessionIndex]" };
                        break;
                    case "TeamsEventAnalyticsLstBoxItem":
                        // The Teams event analytics report gets sixteen fields, ending with
                        // [SessionIndex] and [CurrentDate], which the grid code hides through its
                        // unmapped-column list.
                        strReportDetails = new string[16] { "[Teams Name]", "[Address of Teams]", "[Subject]", "[Start Time]", "[End Time]", "[Recurrence]", "[Location]", "[Organizer]", "[Attendees]", "[Optional Attendees]", "[Importance]", "[Reminder before start(in mins)]", "[Total Number of Meetings]", "[Total Meeting Hours]", "[SessionIndex]", "[CurrentDate]" };
                        break;

                }
            }
            catch (Exception ex)
            {
                // Any exception is logged under this module name and method label, and the method
                // then returns whatever strReportDetails held, which is null unless the assignment
                // had already completed.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFieldsForRecipientTableName()", ex.Message);
            }
            // Callers must handle a null result for ids outside the four listed above.
            return strReportDetails;
        }
        /// <summary>
        /// Fill the inbound-outbound grid
        /// </summary>
        void FillInboundOutboundGrid(string Query, DataGrid dgvExchangeReports, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection sqliteconn, short DBType, string TableName, string ColumnFields)
        {
            // Loads event records for the current report and rebuilds the grid from them. Both the
            // columns and the ItemsSource are cleared first, on the form's thread. The summarized
            // path below adds columns without checking what is already there, so this clearing
            // keeps repeated calls from stacking duplicate columns.
            if (this.InvokeRequired)
            {
                // Control.Invoke runs the delegate synchronously on the thread that owns the form,
                // so the grid is empty before the method continues.
                this.Invoke(new Forms.MethodInvoker(delegate ()
                {
                    dgvExchangeReports.Columns.Clear();
                    dgvExchangeReports.ItemsSource = null;
                }));
            }
            else
            {
                dgvExchangeReports.Columns.Clear();
                dgvExchangeReports.ItemsSource = null;
            }
            try
            {
                // Blocks the calling thread for one second before any data is read. If this method
                // runs on the UI thread, the form stops responding for that second.
                System.Threading.Thread.Sleep(1000);
                DataTable dtTable = new DataTable();

                // Lowercase names of columns that are never shown. Captions are lowercased before
                // lookup, so "SessionIndex", "CurrentDate" and "Message Type" are all hidden
                // whatever their casing.
                List<string> unmappedColumns = new List<string>();
                unmappedColumns.AddRange(new string[] { "sessionindex", "currentdate", "message type" });


                // Runs before the record read, using the caller's TableName and the shared
                // Valuestore.DBType. TableName is overwritten with a fixed table name right after
                // this call.
                GetSessionIndex(TableName, connection, oledbconn, sqliteconn, Valuestore.DBType);

                // Only the SQL Server and SQLite values of DBType load data. Any other value
                // leaves the grid in the cleared state set above.
                if (DBType == (int)DBForm.SQLServer)
                {
                    // FilterQuery and IsFiltered are form fields that other code can read.
                    // IsFiltered becomes true exactly when the report id produced a non-empty
                    // filter.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);

                    if (string.IsNullOrEmpty(FilterQuery))
                    {
                        IsFiltered = false;
                    }
                    else
                    {
                        IsFiltered = true;
                    }

                    // The analytics time setting picks the source table. An empty value, "none" or
                    // "None" reads tblEventAnalyticsVolume, while any other value, for example
                    // "Weekly", reads tblEventRecurrenceDates.
                    if (string.IsNullOrEmpty(Valuestore.strAnalyticsTimeValue) || (Valuestore.strAnalyticsTimeValue.ToLower() == "none"))
                    {
                        TableName = "tblEventAnalyticsVolume";
                        // recordsTable is a form field passed by ref, so the helper can replace
                        // the table instance, and the rows read here stay on the form after this
                        // method returns.
                        getRecordsFromSql(TableName, connection, FilterQuery, ref recordsTable);
                    }
                    else
                    {
                        TableName = "tblEventRecurrenceDates";
                        getRecordsFromSql(TableName, connection, FilterQuery, ref recordsTable);

                    }
                    // The three mail ids and the Teams analytics id take the summarized path.
                    // Every other report id shows the plain grid data instead.
                    if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound" || Valuestore.ReportId == "TeamsEventAnalyticsLstBoxItem")
                    {
                        // Errors anywhere in the summarized path are logged, and the rest of the
                        // path is skipped, leaving the grid as it stands at that point.
                        try
                        {
                            // The summarized table, not recordsTable itself, supplies the grid's
                            // columns and rows.
                            dtTable = GetSummarizedGridViewDatasFromDataTable(recordsTable);

                            // Columns are WPF objects added to the grid, so they are built inside
                            // the marshalled delegate when the caller is on a worker thread.
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new Forms.MethodInvoker(delegate ()
                                {
                                    foreach (DataColumn dc in dtTable.Columns)
                                    {

                                        // Each column sizes to its cell content but is clamped
                                        // between 100 and 300 device-independent units. Long text
                                        // therefore wraps instead of widening the column past 300.
                                        DataGridTextColumn col = new DataGridTextColumn();
                                        col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                        col.MaxWidth = 300;
                                        col.MinWidth = 100;
                                        // Wrapping is set separately for display (a TextBlock
                                        // style) and for editing (a TextBox style), so a cell
                                        // wraps both when viewed and while being edited.
                                        Style cell = new Style(typeof(TextBlock));
                                        cell.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                        col.ElementStyle = cell;
                                        Style cus = new Style(typeof(System.Windows.Controls.TextBox));
                                        cus.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                        col.EditingElementStyle = cus;
                                        // DataColumn.Caption equals the column name unless a
                                        // caption was set, so the binding path and header normally
                                        // come from the column name.
                                        string col1 = dc.Caption;

                                        // A column is skipped entirely, with no binding and no
                                        // header, when its lowercased caption is in the unmapped
                                        // list. For example, "CurrentDate" becomes "currentdate"
                                        // and is hidden.
                                        if (!unmappedColumns.Contains(col1.ToLower()))
                                        {
                                            // Binds by caption against the DataRowView items that
                                            // the DefaultView supplies.
                                            col.Binding = new System.Windows.Data.Binding(col1);

                                            // Underscores become spaces only in the header text,
                                            // so "Total_Meeting_Hours" shows as "Total Meeting
                                            // Hours" while the binding keeps the original name.
                                            col.Header = col1.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(col);
                                        }
                                    }
                                    // This return only ends the anonymous delegate; the method
                                    // continues with filtering and binding after Invoke returns.
                                    return;
                                }));
                            }
                            else
                            {
                                // Same column construction, run directly because the caller is
                                // already on the form's thread.
                                foreach (DataColumn dc in dtTable.Columns)
                                {

                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style cell = new Style(typeof(TextBlock));
                                    cell.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    col.ElementStyle = cell;
                                    Style cus = new Style(typeof(System.Windows.Controls.TextBox));
                                    cus.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    col.EditingElementStyle = cus;
                                    string col1 = dc.Caption;

                                    if (!unmappedColumns.Contains(col1.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(col1);

                                        col.Header = col1.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);
                                    }
                                }
                            }


                            // The filter has its own try block, so a bad filter is logged and the
                            // grid is still bound, showing the unfiltered view.
                            try
                            {
                                // The filter is applied only when the table has a Type column.
                                // Otherwise every row stays visible.
                                if (dtTable.Columns.Contains("Type"))
                                {
                                    if (Valuestore.ReportId == "mailinbound")
                                    {
                                        // For "mailinbound" the RowFilter expression is "Type =
                                        // 'Inbound'", so only rows whose Type equals Inbound
                                        // remain in the view. "mailinoutbound" and the Teams
                                        // report set no filter and keep all rows.
                                        dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Inbound");
                                    }
                                    else if (Valuestore.ReportId == "mailoutbound")
                                    {
                                        // For "mailoutbound" the expression is "Type =
                                        // 'Outbound'".
                                        dtTable.DefaultView.RowFilter = string.Format("Type = '{0}'", "Outbound");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAnalyticsGrid - Datatable", ex.Message);
                            }
                            // The grid is bound only after its columns and row filter are set, so
                            // it renders the filtered view with its final columns.
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new Forms.MethodInvoker(delegate ()
                                {

                                    // Binding to DefaultView rather than the table means the
                                    // RowFilter set above decides which rows appear.
                                    dgvExchangeReports.ItemsSource = dtTable.DefaultView;


                                }));
                            }
                            else
                            {
                                dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs failures from summarizing, column building or binding, and the
                            // grid stays cleared if the failure happened before binding.
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "fillinboundoutboundgrid_grup", ex.Message);
                        }
                    }
                    else
                    {
                        // The plain path turns recordsTable into grid data with a different
                        // helper. A null result skips column building and filtering.
                        dtTable = GetGridViewDatasFromDataTable(recordsTable);
                        if (dtTable != null)
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new Forms.MethodInvoker(delegate ()
                                {

                                    // Columns are added only when the grid has none. Because the
                                    // grid was cleared at the start, this holds on each call
                                    // unless columns were added in between.
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        foreach (DataColumn dc in dtTable.Columns)
                                        {

                                            DataGridTextColumn col = new DataGridTextColumn();
                                            col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                            col.MaxWidth = 300;
                                            col.MinWidth = 100;
                                            Style cell = new Style(typeof(TextBlock));
                                            cell.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            col.ElementStyle = cell;
                                            Style cus = new Style(typeof(System.Windows.Controls.TextBox));
                                            cus.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            col.EditingElementStyle = cus;
                                            string col1 = dc.Caption;

                                            if (!unmappedColumns.Contains(col1.ToLower()))
                                            {
                                                col.Binding = new System.Windows.Data.Binding(col1);

                                                col.Header = col1.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(col);
                                            }
                                        }
                                    }
                                    // This return only leaves the delegate; filtering and binding
                                    // follow.
                                    return;
                                }));
                            }
                            else
                            {
                                // Same guarded column build, run directly on the form's thread.
                                if (dgvExchangeReports.Columns.Count == 0)
                                {
                                    foreach (DataColumn dc in dtTable.Columns)
                                    {

                                        DataGridTextColumn col = new DataGridTextColumn();
                                        col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                        col.MaxWidth = 300;
                                        col.MinWidth = 100;
                                        Style cell = new Style(typeof(TextBlock));
                                        cell.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                        col.ElementStyle = cell;
                                        Style cus = new Style(typeof(System.Windows.Controls.TextBox));
                                        cus.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                        col.EditingElementStyle = cus;
                                        string col1 = dc.Caption;

                                        if (!unmappedColumns.Contains(col1.ToLower()))
                                        {
                                            col.Binding = new System.Windows.Data.Binding(col1);

                                            col.Header = col1.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(col);
                                        }
                                    }
                                }
                            }
                            // Same Type filter as the summarized path, with its own try so a
                            // filter error does not stop binding.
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
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAnalyticsGrid - Datatable", ex.Message);
                            }
                        }
                        // Binding happens after the null-guarded column and filter steps, outside
                        // that guard.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new Forms.MethodInvoker(delegate ()
                            {

                                dgvExchangeReports.ItemsSource = dtTable.DefaultView;

                            }));
                        }
                        else
                        {
                            dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                        }
                    }
                }
                else if (DBType == (int)DBForm.SQLite)
                {
                    // Sets the same shared FilterQuery and IsFiltered fields as the SQL Server
                    // branch.
                    FilterQuery = GetFilterQuery(Valuestore.ReportId);

                    if (string.IsNullOrEmpty(FilterQuery))
                    {
                        IsFiltered = false;
                    }
                    else
                    {
                        IsFiltered = true;
                    }

                    // Same table choice as above: empty or "none" reads tblEventAnalyticsVolume,
                    // and anything else reads tblEventRecurrenceDates.
                    if (string.IsNullOrEmpty(Valuestore.strAnalyticsTimeValue) || (Valuestore.strAnalyticsTimeValue.ToLower() == "none"))
                    {
                        TableName = "tblEventAnalyticsVolume";
                        // Fills the shared recordsTable field by ref from the SQLite connection.
                        getRecordsFromSqlite(TableName, sqliteconn, FilterQuery, ref recordsTable);
                    }
                    else
                    {
                        TableName = "tblEventRecurrenceDates";
                        getRecordsFromSqlite(TableName, sqliteconn, FilterQuery, ref recordsTable);

                    }
                    // Same split between the four summarized report ids and all other ids.
                    if (Valuestore.ReportId == "mailinbound" || Valuestore.ReportId == "mailoutbound" || Valuestore.ReportId == "mailinoutbound" || Valuestore.ReportId == "TeamsEventAnalyticsLstBoxItem")
                    {
                        try
                        {
                            // The summarized table supplies the grid's columns and rows on this
                            // path.
                            dtTable = GetSummarizedGridViewDatasFromDataTable(recordsTable);

                            if (this.InvokeRequired)
                            {
                                // Columns are built inside the marshalled delegate when called
                                // from another thread.
                                this.Invoke(new Forms.MethodInvoker(delegate ()
                                {
                                    foreach (DataColumn dc in dtTable.Columns)
                                    {

                                        DataGridTextColumn col = new DataGridTextColumn();
                                        col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                        col.MaxWidth = 300;
                                        col.MinWidth = 100;
                                        Style cell = new Style(typeof(TextBlock));
                                        cell.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                        col.ElementStyle = cell;
                                        Style cus = new Style(typeof(System.Windows.Controls.TextBox));
                                        cus.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                        col.EditingElementStyle = cus;
                                        string col1 = dc.Caption;

                                        // Hidden columns are matched by lowercased caption, as in
                                        // the SQL Server branch.
                                        if (!unmappedColumns.Contains(col1.ToLower()))
                                        {
                                            col.Binding = new System.Windows.Data.Binding(col1);

                                            // Header text swaps underscores for spaces, while the
                                            // binding keeps the raw caption.
                                            col.Header = col1.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(col);
                                        }
                                    }
                                    return;
                                }));
                            }
                            else
                            {
                                foreach (DataColumn dc in dtTable.Columns)
                                {

                                    DataGridTextColumn col = new DataGridTextColumn();
                                    col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                    col.MaxWidth = 300;
                                    col.MinWidth = 100;
                                    Style cell = new Style(typeof(TextBlock));
                                    cell.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    col.ElementStyle = cell;
                                    Style cus = new Style(typeof(System.Windows.Controls.TextBox));
                                    cus.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    col.EditingElementStyle = cus;
                                    string col1 = dc.Caption;

                                    if (!unmappedColumns.Contains(col1.ToLower()))
                                    {
                                        col.Binding = new System.Windows.Data.Binding(col1);

                                        col.Header = col1.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(col);
                                    }
                                }
                            }


                            // The filter failure is isolated here, so the grid is still bound,
                            // unfiltered.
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
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAnalyticsGrid - Datatable", ex.Message);
                            }
                            // Binds the filtered DefaultView after the columns exist.
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new Forms.MethodInvoker(delegate ()
                                {

                                    dgvExchangeReports.ItemsSource = dtTable.DefaultView;


                                }));
                            }
                            else
                            {
                                dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs failures in the SQLite summarized path under the same label as
                            // the SQL Server branch.
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "fillinboundoutboundgrid_grup", ex.Message);
                        }
                    }
                    else
                    {
                        // The plain grid-data path for report ids outside the four summarized
                        // ones.
                        dtTable = GetGridViewDatasFromDataTable(recordsTable);
                        if (dtTable != null)
                        {
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new Forms.MethodInvoker(delegate ()
                                {

                                    // Columns are added only to an empty grid, as in the SQL
                                    // Server branch.
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        foreach (DataColumn dc in dtTable.Columns)
                                        {

                                            DataGridTextColumn col = new DataGridTextColumn();
                                            col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                            col.MaxWidth = 300;
                                            col.MinWidth = 100;
                                            Style cell = new Style(typeof(TextBlock));
                                            cell.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            col.ElementStyle = cell;
                                            Style cus = new Style(typeof(System.Windows.Controls.TextBox));
                                            cus.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            col.EditingElementStyle = cus;
                                            string col1 = dc.Caption;

                                            if (!unmappedColumns.Contains(col1.ToLower()))
                                            {
                                                col.Binding = new System.Windows.Data.Binding(col1);

                                                col.Header = col1.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(col);
                                            }
                                        }
                                    }
                                    return;
                                }));
                            }
                            else
                            {
                                if (dgvExchangeReports.Columns.Count == 0)
                                {
                                    foreach (DataColumn dc in dtTable.Columns)
                                    {

                                        DataGridTextColumn col = new DataGridTextColumn();
                                        col.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                        col.MaxWidth = 300;
                                        col.MinWidth = 100;
                                        Style cell = new Style(typeof(TextBlock));
                                        cell.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                        col.ElementStyle = cell;
                                        Style cus = new Style(typeof(System.Windows.Controls.TextBox));
                                        cus.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                        col.EditingElementStyle = cus;
                                        string col1 = dc.Caption;

                                        if (!unmappedColumns.Contains(col1.ToLower()))
                                        {
                                            col.Binding = new System.Windows.Data.Binding(col1);

                                            col.Header = col1.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(col);
                                        }
                                    }
                                }
                            }
                            // Type filtering for the plain path, logged separately on failure.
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
                                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAnalyticsGrid - Datatable", ex.Message);
                            }
                        }
                        // Binds the view after the null-guarded steps, as in the SQL Server
                        // branch.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new Forms.MethodInvoker(delegate ()
                            {

                                dgvExchangeReports.ItemsSource = dtTable.DefaultView;

                            }));
                        }
                        else
                        {
                            dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches anything not handled above, including exceptions that Control.Invoke
                // rethrows from a delegate on the calling thread, and logs it without rethrowing.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAnalyticsGrid", ex.Message);
            }
        }

        #endregion
    }
}
