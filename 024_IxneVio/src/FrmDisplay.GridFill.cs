/*
 * Fills a WPF DataGrid with report rows gathered one recipient at a time, and supplies per-report
 * filter text from fixed cases or from the database. FillGrid walks
 * Valuestore.RecipientCollection, extends the caller's Query with a WHERE or AND predicate for
 * each object, and runs it on the Access, SQLite or SQL Server connection chosen by DBType. The
 * first reader's schema defines the grid columns, rows are copied into a consolidation table
 * through ConsQuery and ConsolidateTable, and every object's rows pile up in one DataTable whose
 * DefaultView is bound to the grid at the end. Grid and label changes go through Invoke when the
 * method runs off the form's thread, and the ConsQuery field is rewritten per object.
 * GetWhereQuery and GetFilterQuery return predicate text, with EscapeSqlLiteral quoting values
 * spliced into SQL string literals.
 */
using Microsoft.Online.SharePoint.TenantAdministration;
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using NormeBex;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    public partial class FrmDisplay : Form
    {
        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling each single quote, so
        /// "a'b" becomes "a''b" and the quote cannot end the literal early.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Null passes through unchanged; when the result is concatenated into a query, C#
            // turns the null into an empty string, so the literal becomes ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Rebuilds the grid from scratch for the current report. Each recipient is queried
        /// separately and its rows are appended to one DataTable, and columns are created only
        /// once, from the first reader that comes back. Query must be a SELECT that can take a
        /// WHERE or AND suffix. DBType picks which of connection, oledbconn or the sqliteConn field
        /// is used. Errors inside the loop are logged in the outer catch, and the grid is then left
        /// unbound.
        /// </summary>
        private void FillGrid(string Query, SqlConnection connection, System.Windows.Controls.DataGrid dgvExchangeReports, OleDbConnection oledbconn, Int16 DBType)
        {
            // Declared at method scope, so it is shared by the column loops inside the Invoke
            // delegates as well as the direct-call loops.
            Int32 iCount;
            string Address = string.Empty;
            string ObjectName = string.Empty;
            string DisplayName = string.Empty;
            // Holds the SQL Server reader; it is reassigned for each object and closed in that
            // object's iteration.
            SqlDataReader reader = null;
            string tempQuery = string.Empty;
            string insertQuery = string.Empty;
            // Counts the objects processed so far, including the current one. It drives the
            // progress label and, for SQL Server, the choice between ConsQuery and the INSERT INTO
            // form.
            int iobjects = 0;
            // Starts at 1 and rises only after a consolidation insert succeeds on Access or
            // SQLite, so the first successful insert uses ConsQuery and all later ones use INSERT
            // INTO.
            int _counter = 1;

            // Control.Invoke runs the delegate on the form's thread and waits for it to finish.
            // The grid is therefore empty before any query runs, whichever thread called FillGrid.
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(
                    delegate ()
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
                // With no recipients the method returns right after clearing the grid, so the grid
                // stays empty and ConsQuery is not touched.
                if (Valuestore.RecipientCollection == null)
                {
                    return;
                }

                Thread.Sleep(1000);

                // A single table collects rows for every object. Its DefaultView, together with
                // whatever RowFilter the last loaded object set, is what the grid finally shows.
                DataTable dtTable = new DataTable();
                // Keeps the starting value of the ConsQuery field so that each object's predicate
                // is added to the base text. Without it, predicates from earlier objects would
                // stack up.
                string ConsBaseQuery = ConsQuery;

                // A dictionary entry's key is the object name used in the email and site
                // predicates; the string array holds the positional fields read below.
                foreach (KeyValuePair<string, String[]> entry in Valuestore.RecipientCollection)
                {
                    // Once cancellation is requested, the remaining entries are skipped without
                    // running queries, but the loop still finishes and the rows gathered so far
                    // are bound to the grid.
                    if (!backgroundWorker1.CancellationPending)
                    {
                        ObjectName = entry.Key;
                        // The escaped key is what goes into the email-address, Personal Site Email
                        // and E-mail Address predicates; the label text further down shows the
                        // unescaped ObjectName.
                        string sqlObjectName = EscapeSqlLiteral(ObjectName);
                        String[] members = entry.Value;

                        // Entries with an empty array leave Address empty. The fields are read
                        // by position: index 1 is the address and index 2 is the display name.
                        Address = string.Empty;
                        tempQuery = string.Empty;
                        if (members.Length != 0)
                        {
                            // A non-empty array with fewer than three elements throws here. The
                            // outer catch logs it, which stops the loop and skips binding the
                            // grid.
                            Address = EscapeSqlLiteral(members[1]);
                            DisplayName = EscapeSqlLiteral(members[2]);
                        }

                        // When Address is empty, tempQuery stays empty, so no earlier object's
                        // query runs again. The report-specific blocks below may then set it.
                        if (!string.IsNullOrEmpty(Address))
                        {
                            // Contains is case-sensitive, so only an upper-case WHERE in Query
                            // selects the AND form. A query holding WHERE only inside a subquery
                            // also takes the AND form.
                            if (!Query.Contains("WHERE"))
                            {
                                // These mail item reports filter on the email-address column using
                                // the entry key. Other reports filter on the object path taken
                                // from the array.
                                if (Valuestore.ReportId == "MI12" || Valuestore.ReportName == "Mail Item Details" || Valuestore.ReportName == "Mail Attachments" || Valuestore.ReportId == "MI13")
                                {
                                    tempQuery = Query + " WHERE [Email Address]='" + sqlObjectName + "'";
                                    // ConsQuery is extended only when Query has no WHERE. Each
                                    // object's predicate is added to the base consolidation query.
                                    ConsQuery = ConsBaseQuery + " WHERE [Email Address]='" + sqlObjectName + "'";
                                }
                                else
                                {
                                    // Address has already been escaped, so its quotes are doubled
                                    // before it is spliced in. For example, Address "x'y" yields
                                    // T0.[Object Path]='x''y'.
                                    tempQuery = Query + " WHERE T0.[Object Path]='" + Address + "'";
                                    ConsQuery = ConsBaseQuery + " WHERE T0.[Object Path]='" + Address + "'";
                                }
                            }
                            else
                            {
                                // Query already has a WHERE, so the predicate is attached with
                                // And. ConsQuery keeps its base text on this path, without any
                                // per-object predicate.
                                if (Valuestore.ReportId == "MI12" || Valuestore.ReportName == "Mail Item Details" || Valuestore.ReportName == "Mail Attachments" || Valuestore.ReportId == "MI13")
                                {
                                    tempQuery = Query + " And [Email Address]='" + sqlObjectName + "'";
                                }
                                else if (Valuestore.ReportId == "MB10")
                                {
                                    // For MB10 the match is on object name against the display
                                    // name at index 2, not against the path.
                                    tempQuery = Query + " And T0.[Object Name]='" + DisplayName + "'";
                                }
                                else if (Valuestore.ReportId == "MI10" || Valuestore.ReportId == "MI12")
                                {
                                    // MI10 compares the object path with the entry key rather than
                                    // with the address at index 1.
                                    tempQuery = Query + " And T0.[Object Path]='" + sqlObjectName + "'";
                                }
                                else
                                {
                                    // All other reports match the object path to the address at
                                    // index 1.
                                    tempQuery = Query + " And T0.[Object Path]='" + Address + "'";
                                }
                            }
                        }
                        // These two reports are selected by NormeBex.MailboxCategory.ReportName,
                        // not Valuestore.ReportName. They replace any tempQuery built above, even
                        // when Address was empty, and always filter on the entry key.
                        if(NormeBex.MailboxCategory.ReportName == "Site Collection Administrator Access" || NormeBex.MailboxCategory.ReportName == "OneDrive Permissions")
                        {
                            // An upper-case WHERE check again chooses between a new WHERE clause
                            // and an AND suffix.
                            if (!Query.Contains("WHERE"))
                            {
                                if(!string.IsNullOrEmpty(ODexternaluserfilter))
                                {
                                    // The filter value is compared in lower case, so "External"
                                    // and "EXTERNAL" both match. A non-empty value other than
                                    // external or internal leaves tempQuery as the earlier blocks
                                    // set it.
                                    if(ODexternaluserfilter.ToLower() == "external")
                                    {
                                        tempQuery = Query + " WHERE T0.[Personal Site Email]='" + sqlObjectName + "' AND T0.[External] = 'external'";
                                    }
                                    else if(ODexternaluserfilter.ToLower() == "internal")
                                    {
                                        tempQuery = Query + " WHERE T0.[Personal Site Email]='" + sqlObjectName + "' AND T0.[External] = 'internal'";
                                    }
                                }
                                else
                                {
                                    // With no external/internal filter, every row for the site
                                    // email is returned.
                                    tempQuery = Query + " WHERE T0.[Personal Site Email]='" + sqlObjectName + "'";
                                }
                                
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(ODexternaluserfilter))
                                {
                                    if (ODexternaluserfilter.ToLower() == "external")
                                    {
                                        tempQuery = Query + " AND T0.[Personal Site Email]='" + sqlObjectName + "' AND T0.[External] = 'external'";
                                    }
                                    else if (ODexternaluserfilter.ToLower() == "internal")
                                    {
                                        tempQuery = Query + " AND T0.[Personal Site Email]='" + sqlObjectName + "' AND T0.[External] = 'internal'";
                                    }
                                }
                                else
                                {
                                    tempQuery = Query + " AND T0.[Personal Site Email]='" + sqlObjectName + "'"; 
                                }
                            }
                        }
                        // This report also overrides any earlier tempQuery and filters on the
                        // E-mail Address column using the entry key.
                        if (Valuestore.ReportName == "Mail Volume - Sent and Received")
                        {
                            if (!Query.Contains("WHERE"))
                            {
                                tempQuery = Query + " WHERE T0.[E-mail Address]='" + sqlObjectName + "'";
                            }
                            else
                            {
                                tempQuery = Query + " AND T0.[E-mail Address]='" + sqlObjectName + "'";
                            }
                        }

                        // Labels are updated for every object, including those whose query returns
                        // nothing, so the shown count tracks objects rather than rows.
                        if (InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(
                            delegate ()
                            {
                                progressBar1.Style = ProgressBarStyle.Marquee;
                                // Invoke is synchronous, so the increment made inside the delegate
                                // is visible to the code below before it reads iobjects.
                                iobjects++;
                                label1.Text = "Displaying " + Valuestore.ReportName + " information";
                                label3.Text = "Current object: '" + ObjectName + "'";
                                label3.Refresh();
                                // The label shows objects processed so far against the collection
                                // size. For the third object of ten it reads "Displaying 1 - 3 of
                                // 10 records".
                                label2.Text = "Displaying 1 - " + iobjects + " of " + MailSuite.Support.Valuestore.RecipientCollection.Count + " records";
                                label2.Refresh();
                            }));
                        }
                        else
                        {
                            progressBar1.Style = ProgressBarStyle.Marquee;
                            iobjects = iobjects + 1;
                            label1.Text = "Displaying " + Valuestore.ReportName + " information";
                            label3.Text = "Current object: '" + ObjectName + "'";
                            label3.Refresh();
                            label2.Text = "Displaying 1 - " + iobjects + " of " + MailSuite.Support.Valuestore.RecipientCollection.Count + " records";
                            label2.Refresh();
                        }

                        // Names are compared in lower case against this list, so a SessionIndex or
                        // T0.SessionIndex column stays in the DataTable for session filtering but
                        // gets no grid column.
                        List<string> unmappedColumns = new List<string>();
                        unmappedColumns.AddRange(new string[] {"sessionindex", "external", "t0.sessionindex", "t1.sessionindex"});

                        // DBType is compared with the int value of the enum member, so it must
                        // hold the same numeric code as MailSuite.Support.DBType.
                        if (DBType == (int)MailSuite.Support.DBType.Access)
                        {
                            OleDbDataReader olereader = null;
                            // A null reader skips every step for this object: no columns, no
                            // consolidation insert and no rows loaded.
                            olereader = Common.OpenOleDataReaderWithQuery(tempQuery, oledbconn, true);
                            if (olereader != null)
                            {
                                if (InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(
                                    delegate ()
                                    {
                                        // Columns are built only while the grid has none, which in
                                        // practice means from the first object whose reader comes
                                        // back. If every column of that reader is in the hidden
                                        // list, the count stays zero and the next object tries
                                        // again.
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {
                                            // Runs for every field the reader reports, from 0
                                            // through FieldCount - 1, in result-set order.
                                            for (iCount = 0; iCount <= olereader.FieldCount - 1; iCount += 1)
                                            {
                                                DataGridTextColumn txtcoloum = new DataGridTextColumn();
                                                // SizeToCells with a weight of 1 sizes the column to
                                                // its content, clamped between 100 and 300
                                                // device-independent pixels.
                                                txtcoloum.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                txtcoloum.MaxWidth = 300;
                                                txtcoloum.MinWidth = 100;
                                                // TextBlock wrapping lets text longer than the
                                                // 300-pixel maximum continue on further lines
                                                // instead of being clipped.
                                                Style bodyCellStyle = new Style(typeof(TextBlock));
                                                bodyCellStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                txtcoloum.ElementStyle = bodyCellStyle;
                                                // The TextBox style used in edit mode also wraps, so
                                                // editing a cell shows the same layout as display.
                                                Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                txtcoloum.EditingElementStyle = editingStyle;
                                                string headername = olereader.GetName(iCount);

                                                // The binding path is the raw field name so it
                                                // matches the DataTable column of the same name;
                                                // only the header has underscores turned into
                                                // spaces, so Mail_Count displays as "Mail Count".
                                                if (!unmappedColumns.Contains(headername.ToLower()))
                                                {
                                                    txtcoloum.Binding = new System.Windows.Data.Binding(headername);
                                                    txtcoloum.Header = headername.Replace('_', ' ');
                                                    dgvExchangeReports.Columns.Add(txtcoloum);
                                                }

                                                
                                            }
                                        }
                                    }));
                                }
                                else
                                {
                                    // Same column construction as the delegate above, used when
                                    // the caller is already on the form's thread.
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        for (iCount = 0; iCount <= olereader.FieldCount - 1; iCount += 1)
                                        {
                                            DataGridTextColumn txtcoloum = new DataGridTextColumn();
                                            txtcoloum.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            txtcoloum.MaxWidth = 300;
                                            txtcoloum.MinWidth = 100;
                                            Style bodyCellStyle = new Style(typeof(TextBlock));
                                            bodyCellStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            txtcoloum.ElementStyle = bodyCellStyle;
                                            Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            txtcoloum.EditingElementStyle = editingStyle;
                                            string headername = olereader.GetName(iCount);
                                            if (!unmappedColumns.Contains(headername.ToLower()))
                                            {
                                                txtcoloum.Binding = new System.Windows.Data.Binding(headername);
                                                txtcoloum.Header = headername.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(txtcoloum);
                                            }
                                            
                                        }
                                    }

                                }

                                // Consolidation inserts are made for every report except these
                                // four names, and only for objects whose reader has rows.
                                if (NormeBex.MailboxCategory.ReportName != "Site Collection Administrator Access" && NormeBex.MailboxCategory.ReportName != "OneDrive Permissions" && NormeBex.MailboxCategory.ReportName != "Mail Attachments" && NormeBex.MailboxCategory.ReportName != "Mail Item Details")
                                {
                                    if (olereader.HasRows)
                                    {
                                        try
                                        {
                                            // The first successful insert runs ConsQuery, the base
                                            // consolidation text plus this object's predicate when
                                            // Query had no WHERE. After that, each object's own
                                            // SELECT is appended to ConsolidateTable.
                                            if (_counter == 1)
                                            {
                                                insertQuery = ConsQuery;
                                            }
                                            else
                                            {
                                                // tempQuery is a SELECT, so its result columns have
                                                // to line up with those of ConsolidateTable for the
                                                // INSERT to succeed.
                                                insertQuery = "INSERT INTO [" + ConsolidateTable + "] " + tempQuery;
                                            }

                                            // The type passed here comes from Valuestore.DBType,
                                            // not from the DBType parameter used to pick the
                                            // reader.
                                            Common.ExecuteQuery(insertQuery, connection, oledbconn, sqliteConn, Valuestore.DBType, "FrmDisplay-FillGrid");
                                            _counter++;
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed insert is only logged, and _counter does
                                            // not rise, so the next object with rows tries
                                            // ConsQuery again.
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillGrid - ConsQueryTable", ex.Message);
                                        }
                                    }
                                }

                                // HasRows is read again after the insert, and reading still comes
                                // from the same open reader.
                                if (olereader.HasRows)
                                {
                                    // Load appends this object's rows to the shared table and,
                                    // because the reader's schema is used, adds any new columns
                                    // from a later object's result.
                                    dtTable.Load(olereader);
                                    try
                                    {
                                        int MaxSessionId = 0;
                                        // The maximum is taken over all rows loaded so far, not
                                        // just this object's. Field<Int32> throws for a null or
                                        // non-Int32 value, and the catch logs that and leaves the
                                        // earlier RowFilter in place.
                                        if(dtTable.Columns.Contains("SessionIndex"))
                                        {
                                            // Only a maximum other than zero sets a filter, so
                                            // tables whose session values are all zero show every
                                            // row.
                                            MaxSessionId = dtTable.AsEnumerable().Max(r => r.Field<Int32>("SessionIndex"));
                                            if(MaxSessionId != 0)
                                            {
                                                // Every report except MI11 filters to the session
                                                // stored in Valuestore.MailItemReportSessionIndex.
                                                // MI11 filters to the highest session present in the
                                                // loaded rows.
                                                if (Valuestore.ReportId != "MI11")
                                                {
                                                    // RowFilter is replaced, not combined, for each
                                                    // object, so the filter set while loading the last
                                                    // object with rows is the one the grid uses.
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", Valuestore.MailItemReportSessionIndex);
                                                }
                                                else
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", MaxSessionId);
                                                }
                                            }
                                            
                                        }
                                        else
                                        {
                                            // When no plain SessionIndex column exists, the
                                            // prefixed name is tried. If that column is also
                                            // missing, Field throws, the catch logs it, and the
                                            // table stays unfiltered.
                                            MaxSessionId = dtTable.AsEnumerable().Max(r => r.Field<Int32>("T0.SessionIndex"));
                                            if(MaxSessionId != 0)
                                            {
                                                dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", MaxSessionId);
                                            }
                                            
                                        }
                                        
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillGrid - Datatable", ex.Message);
                                    }
                                    finally
                                    {
                                        // The reader is closed here when it returned rows, and in
                                        // the else branch when it is empty.
                                        olereader.Close();
                                    }
                                }
                                else
                                {
                                    olereader.Close();
                                }
                            }
                        }
                        else if (DBType == (int)MailSuite.Support.DBType.SQLite)
                        {
                            SQLiteDataReader sqlitedataReader = null;
                            // SQLite follows the Access steps: one query per object, columns built
                            // once, consolidation insert, then rows loaded into the shared table.
                            sqlitedataReader = Common.OpenLiteDataReaderWithQuery(tempQuery, sqliteConn);

                            // A null reader skips the object without touching the grid or the
                            // consolidation table.
                            if (sqlitedataReader != null)
                            {
                                if (InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(
                                    delegate ()
                                    {
                                        // Same one-time column construction as for Access, reading
                                        // names from the SQLite reader.
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {
                                            for (iCount = 0; iCount <= sqlitedataReader.FieldCount - 1; iCount += 1)
                                            {
                                                DataGridTextColumn txtcoloum = new DataGridTextColumn();
                                                txtcoloum.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                txtcoloum.MaxWidth = 300;
                                                txtcoloum.MinWidth = 100;
                                                Style bodyCellStyle = new Style(typeof(TextBlock));
                                                bodyCellStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                txtcoloum.ElementStyle = bodyCellStyle;
                                                Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                txtcoloum.EditingElementStyle = editingStyle;
                                                string headername = sqlitedataReader.GetName(iCount);
                                                if (!unmappedColumns.Contains(headername.ToLower()))
                                                {
                                                    txtcoloum.Binding = new System.Windows.Data.Binding(headername);
                                                    txtcoloum.Header = headername.Replace('_', ' ');
                                                    dgvExchangeReports.Columns.Add(txtcoloum);
                                                }
                                                
                                            }
                                        }

                                    }));
                                }
                                else
                                {
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        for (iCount = 0; iCount <= sqlitedataReader.FieldCount - 1; iCount += 1)
                                        {
                                            DataGridTextColumn txtcoloum = new DataGridTextColumn();
                                            txtcoloum.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            txtcoloum.MaxWidth = 300;
                                            txtcoloum.MinWidth = 100;
                                            Style bodyCellStyle = new Style(typeof(TextBlock));
                                            bodyCellStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            txtcoloum.ElementStyle = bodyCellStyle;
                                            Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            txtcoloum.EditingElementStyle = editingStyle;

                                            string headername = sqlitedataReader.GetName(iCount);
                                            if (!unmappedColumns.Contains(headername.ToLower()))
                                            {
                                                txtcoloum.Binding = new System.Windows.Data.Binding(headername);
                                                txtcoloum.Header = headername.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(txtcoloum);
                                            }

                                        }
                                    }

                                }

                                // The same four report names are kept out of consolidation as on
                                // the Access path.
                                if (NormeBex.MailboxCategory.ReportName != "Site Collection Administrator Access" && NormeBex.MailboxCategory.ReportName != "OneDrive Permissions" && NormeBex.MailboxCategory.ReportName != "Mail Attachments" && NormeBex.MailboxCategory.ReportName != "Mail Item Details")
                                {
                                    if (sqlitedataReader.HasRows)
                                    {
                                        try
                                        {
                                            // The same _counter rule as on the Access path decides
                                            // between ConsQuery and INSERT INTO.
                                            if (_counter == 1)
                                            {
                                                insertQuery = ConsQuery;
                                            }
                                            else
                                            {
                                                insertQuery = "INSERT INTO [" + ConsolidateTable + "] " + tempQuery;
                                            }

                                            Common.ExecuteQuery(insertQuery, connection, oledbconn, sqliteConn, Valuestore.DBType, "FrmDisplay-FillGrid");
                                            _counter++;
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillGrid - ConsQueryTable", ex.Message);
                                        }
                                        
                                    }
                                }
                                
                                // The reader is closed in the finally after loading, or in the
                                // else branch when it has no rows.
                                if (sqlitedataReader.HasRows)
                                {
                                    dtTable.Load(sqlitedataReader);
                                    try
                                    {
                                        int MaxSessionId = 0;
                                        if(dtTable.Columns.Contains("SessionIndex"))
                                        {
                                            // The same session filter rules as on the Access path:
                                            // the stored session for reports other than MI11, the
                                            // highest loaded session for MI11.
                                            MaxSessionId = dtTable.AsEnumerable().Max(r => r.Field<Int32>("SessionIndex"));
                                            if(MaxSessionId != 0)
                                            {
                                                if (Valuestore.ReportId != "MI11")
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", Valuestore.MailItemReportSessionIndex);
                                                }
                                                else
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", MaxSessionId);
                                                }
                                            }
                                            
                                        }
                                        else
                                        {
                                            MaxSessionId = dtTable.AsEnumerable().Max(r => r.Field<Int32>("T0.SessionIndex"));
                                            if(MaxSessionId != 0)
                                            {
                                                dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", MaxSessionId);
                                            }
                                        }
                                        
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillGrid - Datatable", ex.Message);
                                    }
                                    finally
                                    {
                                        sqlitedataReader.Close();
                                    }
                                }
                                else
                                {
                                    sqlitedataReader.Close();
                                }


                            }
                        }
                        else if (DBType == (int)MailSuite.Support.DBType.SQLServer)
                        {
                            // Unlike the other two paths, this uses the shared reader field
                            // declared at the top of the method.
                            reader = Common.OpenDataReaderWithQuery(tempQuery, connection);
                            if (reader != null)
                            {
                                if (InvokeRequired)
                                {
                                    this.Invoke(new MethodInvoker(
                                    delegate ()
                                    {
                                        // Same one-time column construction, reading names from
                                        // the SQL Server reader.
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {
                                            for (iCount = 0; iCount <= reader.FieldCount - 1; iCount += 1)
                                            {
                                                DataGridTextColumn txtcoloum = new DataGridTextColumn();
                                                txtcoloum.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                txtcoloum.MaxWidth = 300;
                                                txtcoloum.MinWidth = 100;
                                                Style bodyCellStyle = new Style(typeof(TextBlock));
                                                bodyCellStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                txtcoloum.ElementStyle = bodyCellStyle;
                                                Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                                txtcoloum.EditingElementStyle = editingStyle;
                                                string headername = reader.GetName(iCount);
                                                if (!unmappedColumns.Contains(headername.ToLower()))
                                                {
                                                    txtcoloum.Binding = new System.Windows.Data.Binding(headername);
                                                    txtcoloum.Header = headername.Replace('_', ' ');
                                                    dgvExchangeReports.Columns.Add(txtcoloum);
                                                }
                                            }
                                        }
                                    }));
                                }
                                else
                                {
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        for (iCount = 0; iCount <= reader.FieldCount - 1; iCount += 1)
                                        {
                                            DataGridTextColumn txtcoloum = new DataGridTextColumn();
                                            txtcoloum.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                            txtcoloum.MaxWidth = 300;
                                            txtcoloum.MinWidth = 100;
                                            Style bodyCellStyle = new Style(typeof(TextBlock));
                                            bodyCellStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            txtcoloum.ElementStyle = bodyCellStyle;
                                            Style editingStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            editingStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                            txtcoloum.EditingElementStyle = editingStyle;

                                            string headername = reader.GetName(iCount);
                                            if (!unmappedColumns.Contains(headername.ToLower()))
                                            {
                                                txtcoloum.Binding = new System.Windows.Data.Binding(headername);
                                                txtcoloum.Header = headername.Replace('_', ' ');
                                                dgvExchangeReports.Columns.Add(txtcoloum);
                                            }
                                        }
                                    }

                                }

                                // The same four report names skip consolidation on this path too.
                                if (NormeBex.MailboxCategory.ReportName != "Site Collection Administrator Access" && NormeBex.MailboxCategory.ReportName != "OneDrive Permissions" && NormeBex.MailboxCategory.ReportName != "Mail Attachments" && NormeBex.MailboxCategory.ReportName != "Mail Item Details")
                                {
                                    if (reader.HasRows)
                                    {
                                        // The choice depends on iobjects, so ConsQuery runs only
                                        // if the very first object processed returns rows. Any
                                        // later object with rows uses the INSERT INTO form.
                                        if (iobjects == 1)
                                        {
                                            insertQuery = ConsQuery;
                                        }
                                        else
                                        {
                                            insertQuery = "INSERT INTO [" + ConsolidateTable + "] " + tempQuery;
                                        }
                                        // There is no local try/catch here, so a failed insert
                                        // goes to the outer catch, which ends the loop without
                                        // binding the grid.
                                        Common.ExecuteQuery(insertQuery, connection, oledbconn, sqliteConn, Valuestore.DBType, "FrmDisplay-FillGrid");
                                    }
                                }
                                
                                // Rows are loaded and session-filtered exactly as on the Access
                                // and SQLite paths.
                                if (reader.HasRows)
                                {
                                    dtTable.Load(reader);
                                    try
                                    {
                                        int MaxSessionId = 0;
                                        if (dtTable.Columns.Contains("SessionIndex"))
                                        {
                                            // Takes the highest SessionIndex across all rows
                                            // loaded so far; a value of zero leaves the view
                                            // unfiltered.
                                            MaxSessionId = dtTable.AsEnumerable().Max(r => r.Field<Int32>("SessionIndex"));
                                            if (MaxSessionId != 0)
                                            {
                                                if (Valuestore.ReportId != "MI11")
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", Valuestore.MailItemReportSessionIndex);
                                                }
                                                else
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", MaxSessionId);
                                                }
                                            }
                                            
                                        }
                                        else
                                        {
                                            MaxSessionId = dtTable.AsEnumerable().Max(r => r.Field<Int32>("T0.SessionIndex"));
                                            if(MaxSessionId != 0)
                                            {
                                                dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", MaxSessionId);
                                            }
                                            
                                        }
                                        

                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillGrid - Datatable", ex.Message);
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
                    }
                }
                
                // Binding is the last step, so the grid shows nothing until every object has been
                // queried. When cancelled, the rows gathered before cancellation are still bound.
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(
                    delegate ()
                    {
                        // Binding the DefaultView rather than the table means the RowFilter chosen
                        // during loading limits which rows appear.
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
                // Two log lines are written, the first including the last query built, which may
                // belong to the object that failed.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillGrid - tempquery: "+tempQuery, ex.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillGrid", ex.Message);
            }
        }

        /// <summary>
        /// Maps a report ID to a fixed predicate with no leading WHERE or AND, which the caller
        /// must add. Unknown IDs return an empty string.
        /// </summary>
        string GetWhereQuery(string ReportId)
        {
            string whereQuery = string.Empty;

            // The switch compares strings case-sensitively, so the ID must match one of the labels
            // exactly.
            switch (ReportId)
            {
                case "MB11":
                case "MU7":
                case "DG7":
                case "MC7":
                case "PF8":

                    // The five listed IDs all share the hidden-from-address-book predicate on the
                    // T0-aliased table.
                    whereQuery = "T0.[Mailboxes hidden from Address Book] = 'True'";

                    break;
                case "MB12":

                    // Keeps rows whose display name also appears on some MailboxQuota row with a
                    // different object path, so it depends on the outer table being aliased T0.
                    whereQuery = "[Display Name] IN (SELECT DISTINCT [Display Name] from [MailboxQuota] T1 WHERE T0.[OBJECT Path] <> T1.[OBJECT Path])";

                    break;

                case "MB13":

                    // Selects rows that do not use the default database quota and whose warning
                    // threshold is 0.
                    whereQuery = "T0.[Use Default DB Quota] = 'False' And T0.[Issue warning at (KB)] = 0";

                    break;

                case "MB16":

                    // Account-disabled and quota flags are compared as the strings 'True' and
                    // 'False', not as booleans.
                    whereQuery = "T0.[Account is disabled] = 'False'";

                    break;

                case "MB20":

                    // MB20 builds a cutoff from MainUI.InactiveDays. Rows whose last logon is
                    // earlier than that cutoff are treated as inactive.
                    DateTime log_date;
                    DateTime date_time = DateTime.Now;

                    // Subtracting the days and then taking .Date gives midnight at the start of
                    // that day. With InactiveDays of 30, the cutoff is midnight 30 days before
                    // today, and a negative value moves it into the future.
                    date_time = date_time.AddDays(-MainUI.InactiveDays);
                    date_time = date_time.Date;

                    // The value is formatted and then parsed back with the invariant culture, so
                    // log_date holds the same midnight instant as date_time.
                    log_date = DateTime.Parse(date_time.ToString("MM/dd/yyyy HH:mm:ss"), System.Globalization.CultureInfo.InvariantCulture);

                    // The # delimiters are the Access (Jet) SQL syntax for date literals, and the
                    // yyyy-MM-dd HH:mm:ss form does not depend on month/day order.
                    whereQuery = string.Format("[Last Logon Time] < #{0}#", log_date.ToString("yyyy-MM-dd HH:mm:ss"));
                    
                    break;
            }

            // Any ID not covered by the switch returns the empty string set at the top.
            return whereQuery;
        }

        /// <summary>
        /// Reads the stored [Report Condition] text for a report from the Filter_2 table, using the
        /// backend named by Valuestore.DBType and the form's connection fields. It returns an empty
        /// string when no row matches or a lookup error is logged.
        /// </summary>
        string GetFilterQuery(string ReportId)
        {
            string filter = string.Empty;
            try
            {
                // The backend is taken from Valuestore.DBType instead of a parameter, so this
                // method follows the global setting even if FillGrid was called with a different
                // type.
                if (Valuestore.DBType == (int)DBType.SQLServer)
                {
                    SqlDataReader sqlreader = null;
                    // The report ID is escaped before it is spliced into the literal, so an ID
                    // containing a quote still produces a valid string comparison.
                    sqlreader = Common.OpenDataReaderWithQuery("Select Distinct [Report Condition] From Filter_2 Where [Report Id] = '" + EscapeSqlLiteral(ReportId) + "'", connection, "GetFilterQuery()");
                    if (sqlreader != null)
                    {
                        if (sqlreader.HasRows)
                        {
                            // Every row is read, and each one overwrites filter, so when several
                            // distinct conditions exist the last row returned wins.
                            while (sqlreader.Read())
                            {
                                // ToString turns a database null into an empty string, which the
                                // method returns just like the no-row case.
                                filter = sqlreader["Report Condition"].ToString();
                            }
                        }
                        sqlreader.Close();
                    }
                }
                else if (Valuestore.DBType == (int)DBType.SQLite)
                {
                    SQLiteDataReader sqlitereader = null;
                    sqlitereader = Common.OpenLiteDataReaderWithQuery("Select Distinct [Report Condition] From Filter_2 Where [Report Id] = '" + EscapeSqlLiteral(ReportId) + "'", sqliteConn, "GetFilterQuery()");
                    if (sqlitereader != null)
                    {
                        if (sqlitereader.HasRows)
                        {
                            while (sqlitereader.Read())
                            {
                                filter = sqlitereader["Report Condition"].ToString();
                            }
                        }
                        sqlitereader.Close();
                    }
                }
                else if (Valuestore.DBType == (int)DBType.Access)
                {
                    // The Access path waits half a second before opening its reader; the other
                    // backends read without waiting.
                    Thread.Sleep(500);
                    OleDbDataReader olereader = null;
                    // Same query as the other branches, run through the OLE DB reader with its
                    // extra boolean argument.
                    olereader = Common.OpenOleDataReaderWithQuery("Select Distinct [Report Condition] From Filter_2 Where [Report Id] = '" + EscapeSqlLiteral(ReportId) + "'", oledbconn, true, "GetFilterQuery()");
                    if (olereader != null)
                    {
                        if (olereader.HasRows)
                        {
                            while (olereader.Read())
                            {
                                filter = olereader["Report Condition"].ToString();
                            }
                        }
                        olereader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFilterQuery()", ex.Message);
            }

            // The empty-string default is returned both when nothing matched and after a logged
            // exception, so callers cannot tell the two apart.
            return filter;
        }


    }
}
