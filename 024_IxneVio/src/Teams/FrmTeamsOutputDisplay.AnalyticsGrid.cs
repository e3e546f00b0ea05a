/*
 * Loads report data for this form's grid from SQL Server, OLE DB or SQLite, whichever the shared
 * settings name as the store. GetSessionIndex reads the highest stored session number from a
 * table, and GetFilterQuery looks up the condition text saved for a report id. FillAnalyticsGrid
 * runs a base query once per recipient in Valuestore.RecipientCollection and collects every result
 * in one DataTable. It builds the WPF grid's columns from the first result's schema and binds the
 * table's default view, which may be filtered to one session. Grid and label changes are sent to
 * the form's thread through the synchronous Control.Invoke, so calls from a background worker see
 * them finished in order.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Security.Principal;
using System.Linq;
using System.Drawing.Printing;
using System.Windows.Media.Animation;
using System.Threading;
using Pelvera.Office.Application.Logging;

using MailSuite.Support;
using Support = MailSuite.Support;
using MailSuite.Support.Logging;
using Mail_Analytics;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Diagnostics.Eventing.Reader;

namespace IxneVio.Teams
{
    public partial class FrmTeamsOutputDisplay : Form
    {
        /// <summary>
        /// Returns the largest SessionIndex stored in TableName, using only the connection that
        /// matches dbType; the other two connections may be null. The table name is placed inside
        /// square brackets in the SQL text rather than passed as a parameter.
        /// </summary>
        public int GetSessionIndex(string TableName, SqlConnection sqlCOnnection, OleDbConnection oledbconn, SQLiteConnection sqliteconn, Int16 dbType)
        {

            // Default result: it stays 1 when the table is empty, the query fails or dbType
            // matches none of the three branches, so callers never get 0 from a failed read.
            int sessionNo = 1;
            try
            {
                // dbType is compared with the Support.DBType values cast to short; a value outside
                // OLEDB, SQLServer and SQLite skips every branch and returns 1.
                if (dbType == (short)Support.DBType.OLEDB)
                {
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", TableName), oledbconn))
                    {
                        // The (int) cast unboxes, so it only succeeds when the provider returns a
                        // boxed Int32. On an empty table Max gives DBNull, the cast throws, the
                        // error is logged and sessionNo keeps 1.
                        try { sessionNo = (int)cmd.ExecuteScalar(); }
                        catch (Exception ex)
                        {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSessionIndex", ex.Message);
                    }
                    }
                }
                else if (dbType == (short)Support.DBType.SQLServer)
                {
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([SessionIndex]) FROM [dbo].[{0}]", TableName), sqlCOnnection))
                    {
                        // Same read as the OLE DB branch, but a DBNull or non-Int32 result is
                        // dropped silently with no log entry, again leaving 1.
                        try { sessionNo = (int)cmd.ExecuteScalar(); }
                        catch { }
                    }
                }
                else if (dbType == (short)Support.DBType.SQLite)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", TableName), sqliteconn))
                    {
                        // Goes through the text form, so any numeric scalar type converts as long
                        // as its value fits in an int. DBNull turns into an empty string,
                        // int.Parse throws and the silent catch keeps 1.
                        try { sessionNo = int.Parse(cmd.ExecuteScalar().ToString()); }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the inner try blocks reach this point, such as building a
                // command, and they are logged before the default is returned.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSessionIndex()", ex.Message);
            }
            return sessionNo;
        }
        /// <summary>
        /// Returns the stored [Report Condition] for ReportId from table Filter_2, or an empty
        /// string when nothing is found or the read fails. It picks the store from the static
        /// Valuestore.DBType and uses this form's connection fields, not parameters.
        /// </summary>
        private string GetFilterQuery(string ReportId)
        {
           
            string sReportCondition = string.Empty;
            // A null id becomes an empty string, and each single quote is doubled so the id stays
            // inside the SQL literal; for example O'Brien becomes O''Brien.
            string safeReportId = (ReportId ?? string.Empty).Replace("'", "''");
            try
            {
                #region SQL SERVER
                // Each of the three branches sends the same SELECT DISTINCT text through its
                // provider's Common helper and reads the result the same way.
                if (Valuestore.DBType == (short)Support.DBType.SQLServer)
                {
                    SqlDataReader dr = null;
                    dr = Common.OpenDataReaderWithQuery
                           ("Select Distinct [Report Condition] From Filter_2 Where [Report Id] = '" + safeReportId + "'"
                                   , connection, "GetFilterQuery()");

                    // A null reader is treated like an empty result, and the condition stays an
                    // empty string.
                    if (dr != null && dr.HasRows)
                    {
                        while (dr.Read())
                        {

                            // Each row overwrites the previous value, so if several distinct
                            // conditions exist for one id, the last row read is returned.
                            sReportCondition = String.Empty;
                            sReportCondition = dr["Report Condition"].ToString();
                        }
                    }
                    // The reader is closed only after a normal read; an exception inside the read
                    // jumps straight to the outer catch.
                    if (dr != null) dr.Close();

                }
                #endregion
                #region OLEDB
                else if (Valuestore.DBType == (short)Support.DBType.OLEDB)
                {
                    // Wait for database
                    System.Threading.Thread.Sleep(500);
                    // Same query as the SQL Server branch, run after the half-second pause. The
                    // extra true argument is passed through to the helper unchanged.
                    OleDbDataReader dr = null;
                    dr = Common.OpenOleDataReaderWithQuery
                           ("Select Distinct [Report Condition] From Filter_2 Where [Report Id] = '" + safeReportId + "'"
                                   , oledbconn, true, "GetFilterQuery()");

                    if (dr != null && dr.HasRows)
                    {
                        while (dr.Read())
                        {

                            sReportCondition = String.Empty;
                            sReportCondition = dr["Report Condition"].ToString();
                        }
                    }
                    if (dr != null) dr.Close();
                }
                else if (Valuestore.DBType == (short)Support.DBType.SQLite)
                {
                    // Same read pattern as the other two branches, using the SQLite helper and
                    // connection.
                    SQLiteDataReader dr = null;
                    dr = Common.OpenLiteDataReaderWithQuery
                           ("Select Distinct [Report Condition] From Filter_2 Where [Report Id] = '" + safeReportId + "'"
                                   , sqliteconn, "GetFilterQuery()");

                    if (dr != null && dr.HasRows)
                    {
                        while (dr.Read())
                        {

                            sReportCondition = String.Empty;
                            sReportCondition = dr["Report Condition"].ToString();
                        }
                    }
                    if (dr != null) dr.Close();
                }
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetFilterQuery()", ex.Message);
            }
            // After a logged exception this returns whatever had been read before the failure,
            // which is an empty string if no row was reached.
            return sReportCondition;
        }

        /// <summary>
        /// Clears the grid, then for each recipient appends Query plus an address filter, runs it
        /// on the connection chosen by DBType, and loads the rows into one shared DataTable. At the
        /// end it binds that table's DefaultView to the grid. TableName and ColumnFields are
        /// accepted but not read here.
        /// </summary>
        private void FillAnalyticsGrid(string Query, System.Windows.Controls.DataGrid dgvExchangeReports, System.Data.SqlClient.SqlConnection connection,
                            System.Data.OleDb.OleDbConnection oledbconn, System.Data.SQLite.SQLiteConnection sqliteconn
                            , Int16 DBType, string TableName, string ColumnFields)
        {
            #region Variable Declaration
            // A single counter shared by every column-building loop, including those run inside
            // the Invoke delegates.
            int iCount;
            string FolderID = string.Empty;
            string MailboxName = string.Empty;
            SqlDataReader reader = null;
            SQLiteDataReader sqlitereader = null;
            string SQLQuery = string.Empty;
            // Counts processed recipients for the progress label. It is only incremented, even
            // when the recipient's query returns nothing.
            int iobjects = 0;
            #endregion Variable Declaration

            #region Grid Checking Before Binding
            // The grid is reset on the form's thread before any data is read. Control.Invoke
            // blocks until the delegate has run, so the later code always sees an empty column
            // list.
            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate ()
                {
                    dgvExchangeReports.Columns.Clear();
                    dgvExchangeReports.ItemsSource = null;
                })
                    );
            }
            else
            {
                dgvExchangeReports.Columns.Clear();
                dgvExchangeReports.ItemsSource = null;
            }
            #endregion Grid Checking Before Binding
            try
            {
                // With no recipient collection the method stops here, and the grid stays cleared
                // with no ItemsSource.
                if (Valuestore.RecipientCollection == null) return;
                System.Threading.Thread.Sleep(1000);
                // Every recipient's rows go into this one table, so the grid shows all recipients
                // together rather than the last one only.
                DataTable dtTable = new DataTable();
                
                    foreach (KeyValuePair<string, string[]> kvp in Valuestore.RecipientCollection)
                    {

                    #region Finding Report Type
                    // Once the worker is asked to cancel, each remaining entry is skipped, but the
                    // loop still ends normally and the rows gathered so far are bound.
                    if (!backgroundWorker1.CancellationPending)
                    {
                        // The dictionary key is used as the [Email Address] value in the query
                        // filter.
                        FolderID = kvp.Key;
                        string[] MailboxInformation = kvp.Value;

                        #region Mailbox Mode

                        if (MailboxInformation.Length > 0)
                        {
                            // Only the first element of the value array is used, as the name shown
                            // in the progress label.
                            MailboxName = MailboxInformation[0];

                        }
                        #endregion Mailbox Mode

                            if (!string.IsNullOrEmpty(FolderID))
                            {
                                SQLQuery = string.Empty;
                                // The check is case-sensitive. For example, "SELECT * FROM T" with
                                // key a'b@x becomes "SELECT * FROM T WHERE [Email
                                // Address]='a''b@x'". A query that already contains WHERE gets "
                                // And [Email Address]=..." instead.
                                if (!Query.Contains("WHERE"))
                                {
                                    SQLQuery = Query + " WHERE [Email Address]='" + FolderID.Replace("'", "''") + "'";
                                }
                                else
                                {
                                    SQLQuery = Query + " And [Email Address]='" + FolderID.Replace("'", "''") + "'";
                                }
                            }
                            #region GUI
                            // Progress is shown on the form's thread. Because Invoke is
                            // synchronous, iobjects has already been incremented inside the
                            // delegate before the query below runs.
                            if (this.InvokeRequired)
                            {
                                this.Invoke(new System.Windows.Forms.MethodInvoker(
                                                        delegate ()
                                                        {
                                                            progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
                                                            iobjects++;
                                                            label1.Text = "Displaying " +
                                                                                MailSuite.Support.Valuestore.ReportName + " information";
                                                            label3.Text = "Current object: " + "'" + MailboxName + "'";
                                                            label3.Refresh();
                                                            // For example, the third recipient out of ten shows
                                                            // "Displaying 1 - 3 of 10 records".
                                                            label2.Text = "Displaying 1 - " + iobjects + " of " + MailSuite.Support.Valuestore.RecipientCollection.Count + " records";

                                                            label2.Refresh();


                                                        })
                                                        );
                            }
                            else
                            {
                                progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
                                iobjects = iobjects + 1;

                                label1.Text = "Displaying " + MailSuite.Support.Valuestore.ReportName + " information";
                                label3.Text = "Current object: " + "'" + MailboxName + "'";
                                label3.Refresh();
                                label2.Text = "Displaying 1 - " + iobjects + " of " + MailSuite.Support.Valuestore.RecipientCollection.Count + " records";

                                label2.Refresh();
                            }
                            #endregion GUI
                        // Lower-case names of result columns kept in the DataTable but given no
                        // grid column. They are matched against colName.ToLower(), so
                        // "SessionIndex" and "SESSIONINDEX" are both hidden.
                        List<string> unmappedColumns = new List<string>();

                        unmappedColumns.AddRange(new string[] {"sessionindex","currentdate","message type"});
                            #region OLEDB
                            // DBType is compared with the enum values cast to int, and exactly one
                            // of the three provider branches runs for each recipient.
                            if (DBType == (int)Support.DBType.OLEDB)
                            {
                                System.Data.OleDb.OleDbDataReader olereader = null;

                            olereader = MailSuite.Support.Common.OpenOleDataReaderWithQuery(SQLQuery, oledbconn, true, "");

                            // A null reader adds no columns and no rows for this recipient, and
                            // processing moves on to the next one.
                            if (olereader != null)
                            {
                                try
                                {
                                // Adding Columns to Grid
                                if (this.InvokeRequired)
                                {
                                    this.Invoke(new System.Windows.Forms.MethodInvoker(
                                        delegate()
                                        {
                                            // Columns are built only while the grid has none, so
                                            // the first recipient whose reader opens fixes the
                                            // column set. Later results must use the same column
                                            // names for their bindings to show data.
                                            if (dgvExchangeReports.Columns.Count == 0)
                                            {
                                                for (iCount = 0; iCount <= olereader.FieldCount - 1; iCount++)
                                                {
                                                    DataGridTextColumn textColumn = new DataGridTextColumn();
                                                    // Each column sizes to its cell content but is held
                                                    // between 100 and 300 pixels wide.
                                                    textColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                    textColumn.MaxWidth = 300;
                                                    textColumn.MinWidth = 100;

                                                        // Text wraps in both the display TextBlock and the
                                                        // editing TextBox, so long values grow the row
                                                        // height instead of being cut off at the 300-pixel
                                                        // cap.
                                                        Style loginStyle = new Style(typeof(System.Windows.Controls.TextBlock));
                                                    loginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                    textColumn.ElementStyle = loginStyle;
                                                    Style editLoginStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                    editLoginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                                    textColumn.EditingElementStyle = editLoginStyle;

                                                        // The binding uses the raw column name while the
                                                        // header swaps underscores for spaces; for example
                                                        // Message_Count is bound as Message_Count and shown
                                                        // as "Message Count".
                                                        string colName = olereader.GetName(iCount);
                                                    if (!unmappedColumns.Contains(colName.ToLower()))  
                                                    {
                                                        textColumn.Binding = new System.Windows.Data.Binding(colName);
                                                        textColumn.Header = colName.Replace('_', ' ');
                                                        
                                                        dgvExchangeReports.Columns.Add(textColumn);
                                                    }
                                                    }
                                            }
                                        }
                                        ));
                                }
                                else
                                {
                                    if (dgvExchangeReports.Columns.Count == 0)
                                    {
                                        for (iCount = 0; iCount <= olereader.FieldCount - 1; iCount++)
                                        {
                                            DataGridTextColumn textColumn = new DataGridTextColumn();
                                            textColumn.Width= new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                textColumn.MaxWidth = 300;
                                            textColumn.MinWidth = 100;

                                                Style loginStyle = new Style(typeof(System.Windows.Controls.TextBlock));
                                            loginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            textColumn.ElementStyle = loginStyle;
                                            Style editLoginStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                            editLoginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            textColumn.EditingElementStyle = editLoginStyle;

                                                string colName = olereader.GetName(iCount);
                                            if (!unmappedColumns.Contains(colName.ToLower()))
                                            {
                                                textColumn.Binding = new System.Windows.Data.Binding(colName);
                                                textColumn.Header = colName.Replace('_', ' ');
                                                
                                                dgvExchangeReports.Columns.Add(textColumn);
                                            }
                                            }
                                    }
                                }

                                // DataTable.Load takes its schema from the first reader and adds
                                // later recipients' rows into the same table.
                                if (olereader.HasRows)
                                {
                                    dtTable.Load(olereader);
                                    try
                                    {
                                        // If any loaded SessionIndex is non-zero, the view shows
                                        // only the current session. For example, rows with
                                        // sessions 1, 2 and 3 and a sessionIndex of 3 give the
                                        // filter "SessionIndex = 3". If every row holds 0, no
                                        // filter is set and all rows show.
                                        if (dtTable.Columns.Contains("SessionIndex"))
                                        {
                                            // Field<int> throws when a SessionIndex value is
                                            // DBNull or not an Int32. The catch logs it, leaves
                                            // the filter as it was, and the reader is still closed
                                            // in finally.
                                            if (dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex")) != 0)
                                            {
                                                dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", AnalyticsDataCollection.sessionIndex);
                                            }
                                        }
                                    }
                                    catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAnalyticsGrid - Datatable", ex.Message); }
                                    finally { olereader.Close(); }

                                }
                                }
                                finally { olereader.Close(); }
                            }
                        }
                            #endregion OLEDB
                            #region SQL Express
                        else if (DBType == (int)Support.DBType.SQLServer)
                            {
                                // Same steps as the OLE DB branch, using the shared reader field
                                // with the SQL Server connection.
                                reader = MailSuite.Support.Common.OpenDataReaderWithQuery(SQLQuery, connection, "");

                                if (reader != null)
                                {
                                    // Adding Columns to Grid
                                    if (this.InvokeRequired)
                                    {
                                        this.Invoke(new System.Windows.Forms.MethodInvoker(
                                            delegate()
                                            {
                                                // Same once-only column build as above, taking the
                                                // schema from the SQL Server reader.
                                                if (dgvExchangeReports.Columns.Count == 0)
                                                {
                                                    for (iCount = 0; iCount <= reader.FieldCount - 1; iCount++)
                                                    {
                                                        DataGridTextColumn textColumn = new DataGridTextColumn();
                                                        textColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                        textColumn.MaxWidth = 300;
                                                        textColumn.MinWidth = 100;

                                                            Style loginStyle = new Style(typeof(System.Windows.Controls.TextBlock));
                                                        loginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                        textColumn.ElementStyle = loginStyle;
                                                        Style editLoginStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                        editLoginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                                        textColumn.EditingElementStyle = editLoginStyle;

                                                            string colName = reader.GetName(iCount);
                                                        if (!unmappedColumns.Contains(colName.ToLower()))
                                                        {
                                                            textColumn.Binding = new System.Windows.Data.Binding(colName);
                                                            textColumn.Header = colName.Replace('_', ' ');
                                                            
                                                            dgvExchangeReports.Columns.Add(textColumn);
                                                        }
                                                    }
                                                }
                                            }
                                            ));
                                    }
                                    else
                                    {
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {
                                            for (iCount = 0; iCount <= reader.FieldCount - 1; iCount++)
                                            {
                                                DataGridTextColumn textColumn = new DataGridTextColumn();
                                                textColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                    textColumn.MaxWidth = 300;
                                                textColumn.MinWidth = 100;
                                                    Style loginStyle = new Style(typeof(System.Windows.Controls.TextBlock));
                                                loginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                textColumn.ElementStyle = loginStyle;
                                                Style editLoginStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                editLoginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                                textColumn.EditingElementStyle = editLoginStyle;

                                                    string colName = reader.GetName(iCount);
                                                if (!unmappedColumns.Contains(colName.ToLower()))
                                                {
                                                    textColumn.Binding = new System.Windows.Data.Binding(colName);
                                                    textColumn.Header = colName.Replace('_', ' ');
                                                    
                                                    dgvExchangeReports.Columns.Add(textColumn);
                                                }
                                            }
                                        }
                                    }

                                    // A reader with no rows still supplies columns for the grid on
                                    // first use, but it adds nothing to the table.
                                    if (reader.HasRows)
                                    {
                                        dtTable.Load(reader);
                                        try
                                        {
                                            // The filter is re-evaluated over the whole
                                            // accumulated table after each load, so the last
                                            // assignment decides what the bound view shows.
                                            if (dtTable.Columns.Contains("SessionIndex"))
                                            {
                                                if (dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex")) != 0)
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", AnalyticsDataCollection.sessionIndex);
                                                }
                                            }
                                        }
                                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAnalyticsGrid - Datatable", ex.Message); }
                                        finally { reader.Close(); }

                                    }
                                    // Also reached when the reader had no rows, so every opened
                                    // SQL Server reader is closed before the next recipient.
                                    reader.Close();
                                }
                            }
                            #endregion SQL Express
                            #region Sqlite
                        else if (DBType == (int)Support.DBType.SQLite)
                            {
                                // Same steps as the other two branches, using the SQLite helper
                                // and connection.
                                sqlitereader = MailSuite.Support.Common.OpenLiteDataReaderWithQuery(SQLQuery, sqliteconn, "");

                                if (sqlitereader != null)
                                {
                                    if (this.InvokeRequired)
                                    {
                                        this.Invoke(new System.Windows.Forms.MethodInvoker(
                                                            delegate()
                                                            {
                                                                // Same once-only column build as above, taking the
                                                                // schema from the SQLite reader.
                                                                if (dgvExchangeReports.Columns.Count == 0)
                                                                {

                                                                    for (iCount = 0; iCount <= sqlitereader.FieldCount - 1; iCount++)
                                                                    {
                                                                        DataGridTextColumn textColumn = new DataGridTextColumn();
                                                                        textColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                                        textColumn.MaxWidth = 300;
                                                                        textColumn.MinWidth = 100;

                                                                            Style loginStyle = new Style(typeof(System.Windows.Controls.TextBlock));
                                                                        loginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                                        textColumn.ElementStyle = loginStyle;
                                                                        Style editLoginStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                                        editLoginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                                                        textColumn.EditingElementStyle = editLoginStyle;

                                                                            string colName = sqlitereader.GetName(iCount);
                                                                        if (!unmappedColumns.Contains(colName.ToLower()))
                                                                        {
                                                                            textColumn.Binding = new System.Windows.Data.Binding(colName);
                                                                            textColumn.Header = colName.Replace('_', ' ');
                                                                            
                                                                            dgvExchangeReports.Columns.Add(textColumn);
                                                                        }
                                                                        }

                                                                }
                                                            }));
                                    }
                                    else
                                    {
                                        if (dgvExchangeReports.Columns.Count == 0)
                                        {

                                            for (iCount = 0; iCount <= sqlitereader.FieldCount - 1; iCount++)
                                            {
                                                DataGridTextColumn textColumn = new DataGridTextColumn();
                                                textColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                                    textColumn.MaxWidth = 300;
                                                textColumn.MinWidth = 100;

                                                    Style loginStyle = new Style(typeof(System.Windows.Controls.TextBlock));
                                                loginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                                textColumn.ElementStyle = loginStyle;
                                                Style editLoginStyle = new Style(typeof(System.Windows.Controls.TextBox));
                                                editLoginStyle.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                                textColumn.EditingElementStyle = editLoginStyle;

                                                    string colName = sqlitereader.GetName(iCount);
                                                if (!unmappedColumns.Contains(colName.ToLower()))
                                                {
                                                    textColumn.Binding = new System.Windows.Data.Binding(colName);
                                                    textColumn.Header = colName.Replace('_', ' ');
                                                    
                                                    dgvExchangeReports.Columns.Add(textColumn);
                                                }
                                            }
                                        }
                                    }

                                    if (sqlitereader.HasRows)
                                    {
                                        dtTable.Load(sqlitereader);
                                        try
                                        {
                                            if (dtTable.Columns.Contains("SessionIndex"))
                                            {
                                                // Same check as above: values that are not Int32
                                                // make Field<int> throw, which is logged, and the
                                                // view is left unfiltered.
                                                if (dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex")) != 0)
                                                {
                                                    dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", AnalyticsDataCollection.sessionIndex);
                                                }
                                            }
                                        }
                                        catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAnalyticsGrid - Datatable", ex.Message); }
                                        finally { sqlitereader.Close(); }

                                    }
                                    // Also reached when the reader had no rows, so the SQLite
                                    // reader is closed before the next recipient.
                                    sqlitereader.Close();
                                }
                            }
                            #endregion Sqlite
                    }
                        #endregion Finding Report Type
                }   //If KVP
                
                    // Binding happens once, after all recipients, on the form's thread. It uses
                    // DefaultView so that any SessionIndex RowFilter set above applies to what the
                    // grid shows.
                    if (this.InvokeRequired)
                    {
                        this.Invoke(new System.Windows.Forms.MethodInvoker(
                                                    delegate()
                                                    {
                                                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;
                                                    })
                                                    );

                    }
                    else
                    {
                        dgvExchangeReports.ItemsSource = dtTable.DefaultView;

                    }


            }
            catch (Exception ex)
            {
                // Any error that escapes the loop is logged and the binding is skipped, so the
                // grid stays as it was cleared at the start.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillAnalyticsGrid", ex.Message);
            }

        }
        
    }
}
