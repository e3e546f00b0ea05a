/*
 * Loads per-recipient analytics rows from one of three database back ends into a WPF DataGrid
 * hosted on this WinForms form, and reshapes a loaded table into per-mailbox counts by hour,
 * weekday, date or month. FillAnalyticsGrid clears the grid and walks
 * Valuestore.RecipientCollection. For each address it appends an address filter to the base query,
 * updates the progress labels and opens an OleDb, SQL Server or SQLite reader. It builds the grid
 * columns from the first reader's schema and collects all rows in one DataTable, whose DefaultView
 * is bound at the end. Grid and label changes go through Invoke when the caller is off the form's
 * thread. GetGroupedTableForResourceMailbox pivots a table on the static
 * Valuestore.strAnalyticsTimeValue, with GetDateColumnName choosing the date column from
 * Valuestore.RoomEventSelectedDate.
 */
using ExchangeMailExtractor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Graph = Microsoft.Graph;

namespace Mail_Analytics
{
    /// <summary>
    /// Form for displaying the analytics results
    /// </summary>
    public partial class FrmOutputDisplay : System.Windows.Forms.Form
    {
        /// <summary>
        /// The choice argument selects the back end: 0 reads through vcon with OleDb, 1 through con
        /// with SqlClient, 2 through con_sqlite with SQLite. Any other value opens no reader, so an
        /// empty table is bound. CreatedQuery is a base SELECT to which a per-recipient filter on
        /// [Email Address] is appended.
        /// </summary>
        private void FillAnalyticsGrid(string CreatedQuery, System.Windows.Controls.DataGrid dgvExchangeReports, SqlConnection con, OleDbConnection vcon, SQLiteConnection con_sqlite, short choice, string ColumnsHideFilter, string Timezone)
        {
            // Both values carry over between iterations, so a recipient whose value array is empty
            // shows the previous recipient's mailbox name in the progress label, or an empty name
            // on the first pass.
            string EmailAddress = String.Empty;
            string MailboxName = String.Empty;
            // These two readers are declared outside the try so the outer catch can close them.
            // The OleDb reader is a local inside its own branch.
            SqlDataReader reader = null;
            SQLiteDataReader sqlitereader = null;
            // This is assigned only when the current address is non-empty. An entry with an empty
            // key reruns the previous recipient's query, or an empty query on the first pass.
            string RoomReportQuery = String.Empty;
            // iobjects counts recipients shown in the progress text, and iCount indexes reader
            // fields while grid columns are built.
            int iobjects = 0;
            int iCount = 0;
            // The reset has to happen first because columns are later built only while the grid
            // has none. Without it, a previous report's columns would stay and the new schema
            // would never be applied. Control.Invoke runs the delegate on the form's thread and
            // waits for it to finish.
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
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
                // One table collects the rows for every recipient, and each Load call adds that
                // recipient's rows to it. It is bound to the grid only after the loop.
                DataTable dtTable = new DataTable();
                // With no recipient collection, the method returns here and leaves the grid
                // cleared and unbound.
                if (MailSuite.Support.Valuestore.RecipientCollection == null) return;
                // This blocks whichever thread runs the method for one second before any query is
                // sent. On the form's own thread, the window is unresponsive for that time.
                System.Threading.Thread.Sleep(1000);
                // Each entry's key is the email address, and the first element of its string array
                // value is used as the mailbox name.
                foreach (var emailAddress in MailSuite.Support.Valuestore.RecipientCollection)
                {

                    // Once cancellation is pending, the remaining entries are skipped without
                    // querying. The loop still ends normally, and the rows loaded so far are bound
                    // to the grid below.
                    if (!wb.CancellationPending)
                    {
                        EmailAddress = emailAddress.Key;
                        var strEmailAddr = emailAddress.Value;

                        if (strEmailAddr.Length > 0)
                        {
                            MailboxName = strEmailAddr[0];
                        }

                        // Only these three report ids get the text from GetAttachmentQuery
                        // appended after the address condition. It is stored in the
                        // attachmentQuery field and fetched again for every recipient.
                        if (MailSuite.Support.Valuestore.ReportId == "MAA3" || MailSuite.Support.Valuestore.ReportId == "MAA4" || MailSuite.Support.Valuestore.ReportId == "MAA5")
                        {
                            if (!string.IsNullOrEmpty(EmailAddress))
                            {
                                attachmentQuery = GetAttachmentQuery();

                                RoomReportQuery = string.Empty;
                                // The test is case-sensitive and matches the text anywhere in the
                                // query. Only an uppercase WHERE already present switches the
                                // appended condition to the And form.
                                if (!CreatedQuery.Contains("WHERE"))
                                {
                                    // Single quotes are doubled so an apostrophe stays inside the
                                    // SQL literal. For example, base "SELECT * FROM T" with
                                    // address o'neil becomes "SELECT * FROM T WHERE [Email
                                    // Address]='o''neil'", followed by the attachment text.
                                    RoomReportQuery = CreatedQuery + " WHERE [Email Address]='" + EmailAddress.Replace("'", "''") + "'" + attachmentQuery.ToString();

                                }
                                else
                                {
                                    // The base query already has a WHERE clause, so the address
                                    // test is added as one more condition, again followed by the
                                    // attachment text.
                                    RoomReportQuery = CreatedQuery + " And [Email Address]='" + EmailAddress.Replace("'", "''") + "'" + attachmentQuery.ToString();
                                }
                            }
                        }
                        else
                        {
                            // Every other report id gets only the address condition, built in the
                            // same two forms as above without any attachment text.
                            if (!string.IsNullOrEmpty(EmailAddress))
                            {
                                RoomReportQuery = string.Empty;
                                if (!CreatedQuery.Contains("WHERE"))
                                {
                                    RoomReportQuery = CreatedQuery + " WHERE [Email Address]='" + EmailAddress.Replace("'", "''") + "'";
                                }
                                else
                                {
                                    RoomReportQuery = CreatedQuery + " And [Email Address]='" + EmailAddress.Replace("'", "''") + "'";
                                }
                            }
                        }


                        // Invoke is synchronous, so iobjects is incremented once per recipient
                        // before the query runs, even when the reader later fails or returns no
                        // rows. For example, the third of ten recipients shows "Displaying 1 - 3
                        // of 10 records".
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                            {
                                progressBar1.Style = ProgressBarStyle.Marquee;
                                iobjects = iobjects + 1;
                                label1.Text = "Displaying " + MailSuite.Support.Valuestore.ReportName + " information";
                                label3.Text = "Current object: '" + MailboxName + "'";
                                label3.Refresh();
                                label2.Text = "Displaying 1 - " + iobjects + " of " + MailSuite.Support.Valuestore.RecipientCollection.Count + " records";
                                label2.Refresh();
                            }));
                        }
                        else
                        {
                            progressBar1.Style = ProgressBarStyle.Marquee;
                            iobjects = iobjects + 1;
                            label1.Text = "Displaying " + MailSuite.Support.Valuestore.ReportName + " information";
                            label3.Text = "Current object: '" + MailboxName + "'";
                            label3.Refresh();
                            label2.Text = "Displaying 1 - " + iobjects + " of " + MailSuite.Support.Valuestore.RecipientCollection.Count + " records";
                            label2.Refresh();
                        }
                        // Names are compared in lower case, so a field called SessionIndex or
                        // Message Type gets no grid column. Its values still stay in dtTable,
                        // where the SessionIndex filter below can use them.
                        List<string> unmappedColumns = new List<string>();
                        unmappedColumns.AddRange(new[] { "sessionindex", "currentdate", "message type" });

                        // The OleDb back end goes through the vcon connection. When the helper
                        // returns null, this recipient adds no rows and the loop moves on.
                        if (choice == 0)
                        {
                            OleDbDataReader olereader = null;
                            // The third argument passed as true and the empty string are handed to
                            // the shared helper as they are. The helper returns the open reader or
                            // null.
                            olereader = MailSuite.Support.Common.OpenOleDataReaderWithQuery(RoomReportQuery, vcon, true, "");
                            if (olereader != null)
                            {
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                                    {
                                        // Columns come only from the first recipient whose reader
                                        // opens. Later recipients reuse them, so fields that exist
                                        // only in later result sets are loaded into dtTable but
                                        // get no grid column.
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {
                                            iCount = 0;
                                            // Each field becomes a text column that sizes to its
                                            // cells within 100 to 300 units. Both the display and
                                            // editing styles wrap text, so long values grow in
                                            // height instead of past 300 units.
                                            while (iCount <= olereader.FieldCount - 1)
                                            {
                                                DataGridTextColumn column = new DataGridTextColumn();
                                                column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                column.MaxWidth = 300;
                                                column.MinWidth = 100;
                                                Style style = new Style(typeof(TextBlock));
                                                style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                column.ElementStyle = style;
                                                Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                                column.EditingElementStyle = editingStyle;
                                                // The binding path is the raw field name, and the
                                                // header swaps underscores for spaces, so a field
                                                // Mail_Count is bound as Mail_Count and shown as
                                                // "Mail Count".
                                                string fieldName = olereader.GetName(iCount);
                                                if (!unmappedColumns.Contains(fieldName.ToLower()))
                                                {
                                                    column.Binding = new System.Windows.Data.Binding(fieldName);
                                                    column.Header = fieldName.Replace('_', ' ');
                                                    dgvExchangeReports.Columns.Add(column);
                                                }
                                                iCount++;
                                            }
                                        }
                                    }));
                                }
                                else
                                {
                                    // The caller is already on the form's thread, so the same
                                    // column building runs directly.
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        iCount = 0;
                                        while (iCount <= olereader.FieldCount - 1)
                                        {
                                            DataGridTextColumn column = new DataGridTextColumn();
                                            column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            column.MaxWidth = 300;
                                            column.MinWidth = 100;
                                            Style style = new Style(typeof(TextBlock));
                                            style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            column.ElementStyle = style;
                                            Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            column.EditingElementStyle = editingStyle;
                                            string fieldName = olereader.GetName(iCount);
                                            if (!unmappedColumns.Contains(fieldName.ToLower()))
                                            {
                                                column.Binding = new System.Windows.Data.Binding(fieldName);
                                                column.Header = fieldName.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(column);
                                            }
                                            iCount++;
                                        }
                                    }
                                }
                                // Readers without rows are closed in the else branch below.
                                if (olereader.HasRows)
                                {
                                    // Rows go into the shared table, which the grid will display
                                    // through its DefaultView.
                                    dtTable.Load(olereader);
                                    try
                                    {
                                        // The maximum is taken over every row loaded so far,
                                        // across all recipients. If any SessionIndex is non-zero,
                                        // the view shows only rows equal to
                                        // AnalyticsDataCollection.sessionIndex; when all are zero,
                                        // every row stays visible. For example, values 0, 3, 3
                                        // with sessionIndex 3 leave the two rows holding 3.
                                        if (dtTable.Columns.Contains("SessionIndex"))
                                        {
                                            // Field<int> throws when a value is null or the column
                                            // is not of type int. The catch below then logs it and
                                            // leaves the view's filter as it was.
                                            if (dtTable.AsEnumerable().Max(row => row.Field<int>("SessionIndex")) != 0)
                                                dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", AnalyticsDataCollection.sessionIndex);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure in the filter step is only logged. The rows
                                        // already loaded stay in the table.
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid - Datatable", ex.Message);
                                    }
                                    finally
                                    {
                                        // The reader is closed whether or not the filter step
                                        // succeeded, so the next recipient can open its own
                                        // reader.
                                        olereader.Close();
                                    }
                                }
                                else
                                {
                                    // A reader with no rows adds nothing to the table and is
                                    // closed at once.
                                    olereader.Close();
                                }
                            }
                        }
                        else if (choice == 1)
                        {
                            // The SQL Server back end goes through con. The reader is stored in
                            // the outer variable so the outer catch can close it if a later step
                            // throws.
                            reader = MailSuite.Support.Common.OpenDataReaderWithQuery(RoomReportQuery, con, "");
                            if (reader != null)
                            {
                                // Column building follows the same rules as in the OleDb branch:
                                // only while the grid is empty, hidden names skipped, and the
                                // header shown without underscores.
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                                    {
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {
                                            iCount = 0;
                                            while (iCount <= reader.FieldCount - 1)
                                            {
                                                DataGridTextColumn column = new DataGridTextColumn();
                                                column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                column.MaxWidth = 300;
                                                column.MinWidth = 100;
                                                Style style = new Style(typeof(TextBlock));
                                                style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                column.ElementStyle = style;
                                                Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                                column.EditingElementStyle = editingStyle;
                                                string fieldName = reader.GetName(iCount);
                                                if (!unmappedColumns.Contains(fieldName.ToLower()))
                                                {
                                                    column.Binding = new System.Windows.Data.Binding(fieldName);
                                                    column.Header = fieldName.Replace('_', ' ');
                                                    dgvExchangeReports.Columns.Add(column);
                                                }
                                                iCount++;
                                            }
                                        }
                                    }));
                                }
                                else
                                {
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        iCount = 0;
                                        while (iCount <= reader.FieldCount - 1)
                                        {
                                            DataGridTextColumn column = new DataGridTextColumn();
                                            column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            column.MaxWidth = 300;
                                            column.MinWidth = 100;
                                            Style style = new Style(typeof(TextBlock));
                                            style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            column.ElementStyle = style;
                                            Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            column.EditingElementStyle = editingStyle;
                                            string fieldName = reader.GetName(iCount);
                                            if (!unmappedColumns.Contains(fieldName.ToLower()))
                                            {
                                                column.Binding = new System.Windows.Data.Binding(fieldName);
                                                column.Header = fieldName.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(column);
                                            }
                                            iCount++;
                                        }
                                    }
                                }
                                // Loading, the SessionIndex view filter and closing the reader
                                // work as in the OleDb branch.
                                if (reader.HasRows)
                                {
                                    dtTable.Load(reader);
                                    try
                                    {
                                        if (dtTable.Columns.Contains("SessionIndex"))
                                        {
                                            // The maximum is again taken over the whole
                                            // accumulated table, so a filter set here also hides
                                            // later recipients' rows that do not match.
                                            if (dtTable.AsEnumerable().Max(row => row.Field<int>("SessionIndex")) != 0)
                                                dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", AnalyticsDataCollection.sessionIndex);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid - Datatable", ex.Message);
                                    }
                                    finally
                                    {
                                        reader.Close();
                                    }
                                }
                                else
                                {
                                    reader.Close();
                                }
                            }
                        }
                        else if (choice == 2)
                        {
                            // The SQLite back end goes through con_sqlite, and its reader is also
                            // held in an outer variable for the outer catch.
                            sqlitereader = MailSuite.Support.Common.OpenLiteDataReaderWithQuery(RoomReportQuery, con_sqlite, "");
                            if (sqlitereader != null)
                            {
                                // Columns are built exactly as in the other two branches.
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                                    {
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {
                                            iCount = 0;
                                            while (iCount <= sqlitereader.FieldCount - 1)
                                            {
                                                DataGridTextColumn column = new DataGridTextColumn();
                                                column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                column.MaxWidth = 300;
                                                column.MinWidth = 100;
                                                Style style = new Style(typeof(TextBlock));
                                                style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                column.ElementStyle = style;
                                                Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                                column.EditingElementStyle = editingStyle;
                                                string fieldName = sqlitereader.GetName(iCount);
                                                if (!unmappedColumns.Contains(fieldName.ToLower()))
                                                {
                                                    column.Binding = new System.Windows.Data.Binding(fieldName);
                                                    column.Header = fieldName.Replace('_', ' ');
                                                    dgvExchangeReports.Columns.Add(column);
                                                }
                                                iCount++;
                                            }
                                        }
                                    }));
                                }
                                else
                                {
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        iCount = 0;
                                        while (iCount <= sqlitereader.FieldCount - 1)
                                        {
                                            DataGridTextColumn column = new DataGridTextColumn();
                                            column.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            column.MaxWidth = 300;
                                            column.MinWidth = 100;
                                            Style style = new Style(typeof(TextBlock));
                                            style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            column.ElementStyle = style;
                                            Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            column.EditingElementStyle = editingStyle;
                                            string fieldName = sqlitereader.GetName(iCount);
                                            if (!unmappedColumns.Contains(fieldName.ToLower()))
                                            {
                                                column.Binding = new System.Windows.Data.Binding(fieldName);
                                                column.Header = fieldName.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(column);
                                            }
                                            iCount++;
                                        }
                                    }
                                }
                                // If a SessionIndex column does not come back as int here,
                                // Field<int> throws. The filter is then skipped and only logged.
                                if (sqlitereader.HasRows)
                                {
                                    dtTable.Load(sqlitereader);
                                    try
                                    {
                                        if (dtTable.Columns.Contains("SessionIndex"))
                                        {
                                            if (dtTable.AsEnumerable().Max(row => row.Field<int>("SessionIndex")) != 0)
                                                dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", AnalyticsDataCollection.sessionIndex);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid - Datatable", ex.Message);
                                    }
                                    finally
                                    {
                                        sqlitereader.Close();
                                    }
                                }
                                else
                                {
                                    sqlitereader.Close();
                                }
                            }
                        }
                    }
                }
                // The binding happens once, after every recipient, so the grid shows no rows until
                // the loop ends. Binding the view rather than the table makes the SessionIndex
                // RowFilter apply.
                if (this.InvokeRequired)
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                    {
                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                    }));
                }
                else
                {
                    dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                }
            }
            catch (System.Exception ex)
            {
                // An exception anywhere in the loop skips the binding above, so the grid keeps
                // whatever columns were built but shows no rows. Only the message is logged.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "FillAnalyticsGrid", ex.Message);
                if (reader != null) reader.Close();
                if (sqlitereader != null) sqlitereader.Close();
            }
        }

        /// <summary>
        /// The input needs "Email Address" and "Mailbox Name" string columns and a DateTime column
        /// named by GetDateColumnName. The mode is chosen by the lower-cased
        /// Valuestore.strAnalyticsTimeValue. The pivot columns are added by name only, so they hold
        /// counts as strings.
        /// </summary>
        private DataTable GetGroupedTableForResourceMailbox(DataTable dataTable)
        {
            string sourceCodeName = "GetGroupedTableForResourceMailbox";
            DataTable table = new System.Data.DataTable();
            try
            {
                // Hour mode makes one row per recipient with 24 hourly columns and a total.
                // Recipients with no mail get a row of zeros.
                if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                {
                    table.Columns.Add("Mailbox Name");
                    table.Columns.Add("Email Address");
                    // Column names use hours without zero padding, running "0:00 to 0:59" through
                    // "23:00 to 23:59".
                    for (int i = 0; i <= 23; i++)
                    {
                        if (!table.Columns.Contains(string.Format("{0}:00 to {0}:59", i)))
                        {
                            table.Columns.Add(string.Format("{0}:00 to {0}:59", i));
                        }
                    }
                    table.Columns.Add("Total Mail Count");

                    // The table gets one row per recipient, in collection order.
                    foreach (var kvp in MailSuite.Support.Valuestore.RecipientCollection)
                    {
                        var currentRecipient = kvp;
                        try
                        {
                            var newRow = table.NewRow();
                            // If a recipient's value array is empty, this throws and the catch
                            // below drops that recipient's whole row.
                            newRow["Mailbox Name"] = currentRecipient.Value[0];
                            newRow["Email Address"] = currentRecipient.Key;

                            // The query is deferred and re-evaluated for each hour's Where and
                            // ToList, so the source table is scanned 24 times per recipient. A
                            // null date only throws at that point, inside the per-hour try, which
                            // logs it and leaves that hour's cell empty.
                            var grouped = from row in dataTable.AsEnumerable()
                                          group row by new { Hour = row.Field<DateTime>(GetDateColumnName(MailSuite.Support.Valuestore.RoomEventSelectedDate)).Hour, MessageType = row.Field<string>("Email Address"), MessageRoom = row.Field<string>("Mailbox Name") } into groups
                                          select new { groups.Key.Hour, groups.Key.MessageType, groups.Key.MessageRoom, Count = groups.Count() };

                            int totalMailCount = 0;

                            for (int k = 0; k <= 23; k++)
                            {
                                try
                                {
                                    // The MessageType key holds the Email Address value. Groups
                                    // with the same hour and address but different mailbox names
                                    // are summed, so three 9 o'clock rows for an address give
                                    // "9:00 to 9:59" = 3.
                                    var currentGrouped = grouped.Where(p => p.Hour.Equals(k) && p.MessageType == currentRecipient.Key);
                                    int localMailCount = 0;
                                    foreach (var entry in currentGrouped.ToList())
                                    {
                                        localMailCount = localMailCount + entry.Count;
                                    }
                                    // The total adds only the hours that were counted without
                                    // error, so a failed hour counts as zero in it.
                                    totalMailCount = totalMailCount + localMailCount;
                                    newRow[string.Format("{0}:00 to {0}:59", k)] = localMailCount;
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", sourceCodeName, ex.Message);
                                }
                            }
                            newRow["Total Mail Count"] = totalMailCount;
                            table.Rows.Add(newRow);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", sourceCodeName, ex.Message);
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                {
                    // Weekday columns follow DayOfWeek order, Sunday to Saturday, and are named by
                    // the enum's ToString.
                    DayOfWeek[] values = {
                                                DayOfWeek.Sunday,
                                                DayOfWeek.Monday,
                                                DayOfWeek.Tuesday,
                                                DayOfWeek.Wednesday,
                                                DayOfWeek.Thursday,
                                                DayOfWeek.Friday,
                                                DayOfWeek.Saturday };
                    table.Columns.Clear();
                    table.Columns.Add("Mailbox Name");
                    table.Columns.Add("Email Address");
                    foreach (DayOfWeek day in values)
                    {
                        if (!table.Columns.Contains(day.ToString()))
                        {
                            table.Columns.Add(day.ToString());
                        }
                    }
                    table.Columns.Add("Total Mail Count");

                    foreach (var kvp in MailSuite.Support.Valuestore.RecipientCollection)
                    {
                        var currentRecipient = kvp;
                        try
                        {
                            DataRow newRow = table.NewRow();

                            // The grouping key is the DayOfWeek of the chosen date, so mail from
                            // different weeks falls into the same weekday.
                            var grouped = from row in dataTable.AsEnumerable()
                                          group row by new { Day = row.Field<DateTime>(GetDateColumnName(MailSuite.Support.Valuestore.RoomEventSelectedDate)).DayOfWeek, MessageType = row.Field<string>("Email Address"), MessageRoom = row.Field<string>("Mailbox Name") } into groups
                                          select new { groups.Key.Day, groups.Key.MessageType, groups.Key.MessageRoom, Count = groups.Count() };

                            int daysMailCount = 0;
                            foreach (var day in values)
                            {
                                try
                                {
                                    // Name and address are set on every pass of the day loop. With
                                    // an empty value array, this throws seven times inside the
                                    // per-day try: the row is still added with no name, no
                                    // address, empty day cells and a total of 0.
                                    newRow["Mailbox Name"] = currentRecipient.Value[0];
                                    newRow["Email Address"] = currentRecipient.Key;

                                    // All mailbox-name groups for the same weekday and address are
                                    // summed into one cell.
                                    var currentGrouped = grouped.Where(p => p.Day.Equals(day) && p.MessageType == currentRecipient.Key);
                                    int localTotal = 0;
                                    foreach (var entry in currentGrouped.ToList())
                                    {
                                        localTotal = localTotal + entry.Count;
                                    }
                                    daysMailCount = daysMailCount + localTotal;
                                    newRow[day.ToString()] = localTotal;
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", sourceCodeName, ex.Message);
                                }
                            }
                            newRow["Total Mail Count"] = daysMailCount;
                            table.Rows.Add(newRow);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", sourceCodeName, ex.Message);
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "day")
                {
                    // Date mode builds one row per date, address and mailbox group rather than per
                    // recipient. Recipients with no mail get no row, and rows follow the order in
                    // which each group first appears in the input.
                    table.Columns.Clear();
                    table.Columns.Add("Mailbox Name");
                    table.Columns.Add("Email Address");
                    table.Columns.Add("Date");
                    table.Columns.Add("Total Date Count");

                    // DateTime.Date drops the time of day, so every message on the same calendar
                    // date lands in one group.
                    var grouped = from row in dataTable.AsEnumerable()
                                  group row by new { Day = row.Field<DateTime>(GetDateColumnName(MailSuite.Support.Valuestore.RoomEventSelectedDate)).Date, MessageType = row.Field<string>("Email Address"), MessageRoom = row.Field<string>("Mailbox Name") } into groups
                                  select new { groups.Key.Day, groups.Key.MessageType, groups.Key.MessageRoom, Count = groups.Count() };

                    foreach (var entry in grouped)
                    {
                        try
                        {
                            var newRow = table.NewRow();
                            // The mailbox name comes from scanning every recipient for a
                            // case-sensitive key match. If none matches, the cell stays empty, and
                            // if several match, the last one wins.
                            foreach (var kvp in MailSuite.Support.Valuestore.RecipientCollection)
                            {
                                if (kvp.Key.ToString() == entry.MessageType.ToString())
                                {
                                    newRow["Mailbox Name"] = kvp.Value[0];
                                }
                            }
                            newRow["Email Address"] = entry.MessageType;
                            // ToShortDateString formats the date with the current culture's short
                            // date pattern.
                            newRow["Date"] = entry.Day.ToShortDateString();
                            newRow["Total Date Count"] = entry.Count;
                            table.Rows.Add(newRow);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", sourceCodeName, ex.Message);
                        }
                    }
                }
                else if (MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "month" || MailSuite.Support.Valuestore.strAnalyticsTimeValue.ToLower() == "monthly")
                {
                    // "month" and "monthly" are handled the same way. Column names are fixed
                    // English month names whatever the culture.
                    string[] months = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                    table.Columns.Clear();
                    table.Columns.Add("Mailbox Name");
                    table.Columns.Add("Email Address");
                    for (int i = 0; i < 12; i++)
                    {
                        if (!table.Columns.Contains(months[i]))
                        {
                            table.Columns.Add(months[i]);
                        }
                    }

                    // The key named Day holds the month number 1 to 12. Mail from the same month
                    // in different years is merged, so March of two years both count in March.
                    var grouped = from row in dataTable.AsEnumerable()
                                  group row by new { Day = row.Field<DateTime>(GetDateColumnName(MailSuite.Support.Valuestore.RoomEventSelectedDate)).Month, MessageType = row.Field<string>("Email Address"), MessageRoom = row.Field<string>("Mailbox Name") } into groups
                                  select new { groups.Key.Day, groups.Key.MessageType, groups.Key.MessageRoom, Count = groups.Count() };

                    foreach (var kvp in MailSuite.Support.Valuestore.RecipientCollection)
                    {
                        var currentRecipient = kvp;
                        try
                        {
                            int totalMail = 0;
                            var newRow = table.NewRow();

                            // Index i maps to month number i + 1, so i = 0 gathers January's
                            // groups into the January column.
                            for (int i = 0; i < 12; i++)
                            {
                                newRow["Mailbox Name"] = currentRecipient.Value[0];
                                newRow["Email Address"] = currentRecipient.Key;
                                var currentGrouped = grouped.Where(p => p.Day.Equals(i + 1) && p.MessageType == currentRecipient.Key);
                                int mailCount = 0;
                                foreach (var entry in currentGrouped.ToList())
                                {
                                    mailCount = mailCount + entry.Count;
                                }
                                totalMail = totalMail + mailCount;
                                newRow[months[i]] = mailCount;
                            }
                            // The total column is added while the first recipient is processed, so
                            // it comes after December. With an empty recipient collection, the
                            // table has month columns but no total.
                            if (!table.Columns.Contains("Total Mail Count"))
                            {
                                table.Columns.Add("Total Mail Count");
                            }
                            newRow["Total Mail Count"] = totalMail;
                            table.Rows.Add(newRow);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", sourceCodeName, ex.Message);
                        }
                    }
                }
                else
                {
                    // An unrecognised mode returns the input table itself, not a copy, so later
                    // changes to the result also change the caller's table.
                    table = dataTable;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", sourceCodeName, ex.Message);
            }
            // After an error outside the per-recipient handlers, the table is returned with
            // whatever columns and rows it had reached.
            return table;
        }

        /// <summary>
        /// Builds a three-column table by field position: index 4 gives the display name, index 0
        /// the address and index 3 the count. A row with fewer than five fields throws, and the
        /// catch logs it and leaves that row out. Values go through ToString, so a DBNull becomes
        /// an empty string.
        /// </summary>
        private DataTable GetGroupedTableForTopUsersUsage(DataTable dataTable)
        {
            DataTable table = new System.Data.DataTable();
            table.Columns.Add("Display Name");
            table.Columns.Add("Email Address");
            table.Columns.Add("Total Count");

            foreach (DataRow row in dataTable.Rows)
            {
                try
                {
                    DataRow newRow = table.NewRow();
                    newRow["Display Name"] = row.ItemArray[4].ToString();
                    newRow["Email Address"] = row.ItemArray[0].ToString();
                    newRow["Total Count"] = row.ItemArray[3].ToString();
                    table.Rows.Add(newRow);
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "GetGroupedTableForTopUsersUsage", ex.Message);
                }
            }
            // Assigning the parameter only changes the local reference. The caller's table is
            // untouched, and the new table is what comes back.
            dataTable = table;
            return dataTable;
        }

        /// <summary>
        /// Maps the selected event date kind to a column name: "Start" gives "Start Date" and "End"
        /// gives "End Date". Any other value, null included, falls to "Created Date", because a
        /// switch on a null string runs the default case.
        /// </summary>
        private string GetDateColumnName(string cpd)
        {
            switch (cpd)
            {
                case "Start":
                    return "Start Date";
                case "End":
                    return "End Date";
                default:
                    return "Created Date";
            }
        }
    }
}
