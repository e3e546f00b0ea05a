using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using MailSuite.Support;

using Msg = MailSuite.Support.Common;
using Pelvera.Office.Application.Logging;
using System.Windows.Controls;
using System.Windows;

namespace Mail_Analytics
{
    public partial class FrmOutputDisplay : System.Windows.Forms.Form
    {
        #region "Display Existing Data into data grid"
        /////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Load Data into Grid
        /// </summary>
        /// <param name="query"></param>
        void LoadExistingDataintoDataGrid(string query)
        {
            // Any exception not caught by an inner handler, such as a failure inside an Invoke
            // delegate while columns are built, ends up here; it is logged under the "frmdisplay"
            // source, and the grid keeps whatever columns and source it already had.
            try
            {
                // Only the reader that matches Valuestore.DBType is opened; the other two stay
                // null. If DBType is none of the three types, no reader opens and every later
                // branch is skipped, so the call does nothing.
                SqlDataReader reader = null;
                OleDbDataReader oledbreader = null;
                SQLiteDataReader sqlitereader = null;


                if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    // The helper may return null, for example when the query fails. The null check
                    // in the matching branch below then skips all grid work for that case.
                    reader = Msg.OpenDataReaderWithQuery(query, connection, "");
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    oledbreader = Msg.OpenOleDataReaderWithQuery(query, oledbconn, true, "");
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    sqlitereader = Msg.OpenLiteDataReaderWithQuery(query, sqliteconn, "");
                }

                // Entries must be written in lower case, because each field name is lower-cased
                // before the Contains test. For example, a field named SessionIndex becomes
                // "sessionindex", matches, and gets no grid column.
                List<string> unmappedColumns = new List<string>();

                //this is done becoz if a new column is added , it wont display it on display forms , same like mmbrskeywordratio
                //So to avoid this, we can hide specific columns using following code..
                unmappedColumns.AddRange(new string[]{"sessionindex","external"});

                // The same DBType test is repeated here instead of checking which reader is
                // non-null. Each branch below therefore uses only the reader opened for that type.
                if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    if (reader != null)
                    {
                        // Invoke is synchronous, so the marquee and the "Displaying …" label are
                        // set on the UI thread before the worker thread goes on to build columns
                        // and load rows.
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(() => { progressBar1.Style = ProgressBarStyle.Marquee; label1.Text = "Displaying " + Valuestore.ReportName + " information"; })); // Showing Progress bar and changing label text before loading exist data
                        }
                        else
                        {
                            progressBar1.Style = ProgressBarStyle.Marquee; label1.Text = "Displaying " + Valuestore.ReportName + " information";
                        }
                        // The grid is a WPF control owned by the UI thread, so the column build is
                        // run through Invoke. The reader is read inside that delegate while the
                        // calling thread waits for it to finish.
                        if (this.InvokeRequired)
                        {
                            //this code must be executed in the main thread
                            this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                            {

                                // Columns are created only when the grid has none. A later call
                                // whose query returns other fields keeps the columns from the
                                // first call, and only the bound rows change.
                                if (dgvExchangeReports.Columns.Count == 0)
                                {
                                    // Covers field indexes 0 to FieldCount - 1. For example, a
                                    // reader with 5 fields yields at most 5 columns, fewer if any
                                    // names are in the hidden list.
                                    for (int n = 0; n <= reader.FieldCount - 1; n++)
                                    {
                                        DataGridTextColumn ff = new DataGridTextColumn();
                                        // A width of 1 SizeToCells sizes each column to its cell
                                        // content, limited to 100–300 pixels. Text wrapping in
                                        // both the display TextBlock and the editing TextBox lets
                                        // long values wrap within the 300-pixel limit instead of
                                        // being cut off.
                                        ff.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                        ff.MaxWidth = 300;
                                        ff.MinWidth = 100;
                                        Style ss = new Style(typeof(TextBlock));
                                        ss.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                        ff.ElementStyle = ss;
                                        Style sss = new Style(typeof(System.Windows.Controls.TextBox));
                                        sss.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                        ff.EditingElementStyle = sss;
                                        string name = reader.GetName(n);
                                        // A hidden field gets no column, but its data still
                                        // reaches the DataTable below. That is what lets the
                                        // session filter use SessionIndex even though the column
                                        // is not shown.
                                        if (!unmappedColumns.Contains(name.ToLower()))
                                        {
                                            // The binding path is the raw field name, so it must
                                            // match the DataTable column name exactly. Only the
                                            // header is changed, for example Total_Mail_Count is
                                            // shown as "Total Mail Count".
                                            ff.Binding = new System.Windows.Data.Binding(name);
                                            ff.Header = name.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(ff);
                                        }
                                    }
                                }
                            }));
                        }
                        else
                        {
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                for (int n = 0; n <= reader.FieldCount - 1; n++)
                                {
                                    DataGridTextColumn ff = new DataGridTextColumn();
                                    ff.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                    ff.MaxWidth = 300;
                                    ff.MinWidth = 100;
                                    Style ss = new Style(typeof(TextBlock));
                                    ss.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    ff.ElementStyle = ss;
                                    Style sss = new Style(typeof(System.Windows.Controls.TextBox));
                                    sss.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    ff.EditingElementStyle = sss;
                                    string name = reader.GetName(n);
                                    if (!unmappedColumns.Contains(name.ToLower()))
                                    {
                                        ff.Binding = new System.Windows.Data.Binding(name);
                                        ff.Header = name.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(ff);
                                    }
                                }
                            }
                        }

                        // When the query returns no rows, the grid keeps its previous ItemsSource,
                        // so old rows stay visible under the current columns.
                        if (reader.HasRows)
                        {
                            DataTable dtTable = new DataTable(); //create new datatable from reader
                            // Load reads every remaining row from the reader, so the table's
                            // columns match the reader's fields, including the hidden ones.
                            dtTable.Load(reader);
                            try
                            {
                                // Only the newest session is shown. For example, rows whose
                                // SessionIndex values are 1, 2 and 3 give max 3 and a filter of
                                // "SessionIndex = 3". A max of 0 leaves the view unfiltered, so
                                // every row shows.
                                if (dtTable.Columns.Contains("SessionIndex"))
                                {
                                    // Field<int> throws when a value is DBNull or not an int. When
                                    // the SessionIndex column is absent, the else branch needs a
                                    // SessionId column. Any of these exceptions jumps to the catch
                                    // below, which logs it and leaves the grid unbound.
                                    int max = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
                                    if (max != 0)
                                    {
                                        dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", max);
                                    }
                                }
                                else
                                {
                                    int max = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionId"));
                                    if (max != 0)
                                    {
                                        dtTable.DefaultView.RowFilter = string.Format("SessionId = {0}", max);
                                    }
                                }
                                // The grid is bound to the DataTable's DefaultView rather than to
                                // the table itself, so the RowFilter set above decides which rows
                                // appear.
                                if (this.InvokeRequired)
                                {
                                    //this code must be executed in the main thread
                                    this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                                    {

                                        dgvExchangeReports.ItemsSource = dtTable.DefaultView; //bind data grid with datatable
                                    }));
                                }
                                else
                                {
                                    dgvExchangeReports.ItemsSource = dtTable.DefaultView; //bind data grid with datatable
                                }
                            }
                            catch (Exception ex)
                            {
                                //Failure occurs while binding data 
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "loadexistingdata", ex.Message);
                            }
                            finally
                            {
                                // The finally block disposes the reader and the table whether the
                                // filter and bind succeeded or failed.
                                reader.Dispose();
                                dtTable.Dispose();
                            }
                        }
                    }
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    // This SQLite branch runs the same steps as the SQL Server branch: it sets the
                    // progress label, builds columns once from the reader's fields, loads the rows
                    // and binds them.
                    if (sqlitereader != null)
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(() => { progressBar1.Style = ProgressBarStyle.Marquee; label1.Text = "Displaying " + Valuestore.ReportName + " information"; })); // Showing Progress bar and changing label text before loading exist data
                        }
                        else
                        {
                            progressBar1.Style = ProgressBarStyle.Marquee; label1.Text = "Displaying " + Valuestore.ReportName + " information";
                        }
                        if (this.InvokeRequired)
                        {
                            //this code must be executed in the main thread
                            this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                            {

                                if (dgvExchangeReports.Columns.Count == 0)
                                {
                                    for (int n = 0; n <= sqlitereader.FieldCount - 1; n++)
                                    {
                                        DataGridTextColumn ff = new DataGridTextColumn();
                                        ff.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                        ff.MaxWidth = 300;
                                        ff.MinWidth = 100;
                                        Style ss = new Style(typeof(TextBlock));
                                        ss.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                        ff.ElementStyle = ss;
                                        Style sss = new Style(typeof(System.Windows.Controls.TextBox));
                                        sss.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                        ff.EditingElementStyle = sss;
                                        string name = sqlitereader.GetName(n);
                                        if (!unmappedColumns.Contains(name.ToLower()))
                                        {
                                            ff.Binding = new System.Windows.Data.Binding(name);
                                            ff.Header = name.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(ff);
                                        }
                                    }
                                }
                            }));
                        }
                        else
                        {
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                for (int n = 0; n <= sqlitereader.FieldCount - 1; n++)
                                {
                                    DataGridTextColumn ff = new DataGridTextColumn();
                                    ff.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                    ff.MaxWidth = 300;
                                    ff.MinWidth = 100;
                                    Style ss = new Style(typeof(TextBlock));
                                    ss.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    ff.ElementStyle = ss;
                                    Style sss = new Style(typeof(System.Windows.Controls.TextBox));
                                    sss.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    ff.EditingElementStyle = sss;
                                    string name = sqlitereader.GetName(n);
                                    if (!unmappedColumns.Contains(name.ToLower()))
                                    {
                                        ff.Binding = new System.Windows.Data.Binding(name);
                                        ff.Header = name.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(ff);
                                    }
                                }
                            }
                        }

                        if (sqlitereader.HasRows)
                        {
                            DataTable dtTable = new DataTable(); //create new datatable from reader
                            dtTable.Load(sqlitereader);
                            try
                            {
                                // Here max only decides whether a filter is applied. The value
                                // placed in the filter is AnalyticsDataCollection.sessionIndex, so
                                // the grid shows the collector's current session rather than the
                                // table's highest one.
                                if (dtTable.Columns.Contains("SessionIndex"))
                                {
                                    int max = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
                                    if (max != 0)
                                    {
                                        dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", AnalyticsDataCollection.sessionIndex);
                                    }
                                }
                                else
                                {
                                    // This branch is used when the table has no SessionIndex
                                    // column. It computes the largest SessionId, and a value of 0
                                    // again means no filter.
                                    int max = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionId"));
                                    if (max != 0)
                                    {
                                        dtTable.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", max);
                                    }
                                }
                                // Binding happens on the UI thread when called from a worker.
                                // Failures in filtering or binding fall to the catch below and are
                                // logged.
                                if (this.InvokeRequired)
                                {
                                    //this code must be executed in the main thread
                                    this.Invoke(new System.Windows.Forms.MethodInvoker(() => { dgvExchangeReports.ItemsSource = dtTable.DefaultView; })); //bind data grid with datatable
                                }
                                else
                                {
                                    dgvExchangeReports.ItemsSource = dtTable.DefaultView; //bind data grid with datatable
                                }
                            }
                            catch (Exception ex)
                            {
                                //Failure occurs while binding data 
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "loadexistingdata", ex.Message);
                            }
                            finally
                            {
                                sqlitereader.Dispose();
                                dtTable.Dispose();
                            }
                        }
                    }
                }
                else if(Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    // The Access branch builds columns and loads rows the same way as the other
                    // two branches. It differs only in how it handles a failed filter, shown
                    // below.
                    if (oledbreader != null)
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(new MethodInvoker(() => { progressBar1.Style = ProgressBarStyle.Marquee; label1.Text = "Displaying " + Valuestore.ReportName + " information"; })); // Showing Progress bar and changing label text before loading exist data
                        }
                        else
                        {
                            progressBar1.Style = ProgressBarStyle.Marquee; label1.Text = "Displaying " + Valuestore.ReportName + " information";
                        }
                        if (this.InvokeRequired)
                        {
                            //this code must be executed in the main thread
                            this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                            {


                                if (dgvExchangeReports.Columns.Count == 0)
                                {
                                    for (int n = 0; n <= oledbreader.FieldCount - 1; n++)
                                    {
                                        DataGridTextColumn ff = new DataGridTextColumn();
                                        ff.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                        ff.MaxWidth = 300;
                                        ff.MinWidth = 100;
                                        Style ss = new Style(typeof(TextBlock));
                                        ss.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                        ff.ElementStyle = ss;
                                        Style sss = new Style(typeof(System.Windows.Controls.TextBox));
                                        sss.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                        ff.EditingElementStyle = sss;
                                        string name = oledbreader.GetName(n);
                                        if (!unmappedColumns.Contains(name.ToLower()))
                                        {
                                            ff.Binding = new System.Windows.Data.Binding(name);
                                            ff.Header = name.Replace('_', ' ');
                                            dgvExchangeReports.Columns.Add(ff);
                                        }
                                    }
                                }
                            }));
                        }
                        else
                        {
                            if (dgvExchangeReports.Columns.Count == 0)
                            {
                                for (int n = 0; n <= oledbreader.FieldCount - 1; n++)
                                {
                                    DataGridTextColumn ff = new DataGridTextColumn();
                                    ff.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                    ff.MaxWidth = 300;
                                    ff.MinWidth = 100;
                                    Style ss = new Style(typeof(TextBlock));
                                    ss.Setters.Add(new Setter(TextBlock.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    ff.ElementStyle = ss;
                                    Style sss = new Style(typeof(System.Windows.Controls.TextBox));
                                    sss.Setters.Add(new Setter(System.Windows.Controls.TextBox.TextWrappingProperty, System.Windows.TextWrapping.Wrap));
                                    ff.EditingElementStyle = sss;
                                    string name = oledbreader.GetName(n);
                                    if (!unmappedColumns.Contains(name.ToLower()))
                                    {
                                        ff.Binding = new System.Windows.Data.Binding(name);
                                        ff.Header = name.Replace('_', ' ');
                                        dgvExchangeReports.Columns.Add(ff);
                                    }
                                }
                            }
                        }

                        if (oledbreader.HasRows)
                        {
                            DataTable dtTable = new DataTable(); //create new datatable from reader
                            dtTable.Load(oledbreader);
                            try
                            {
                                // The filter step has its own try here, so a failed filter is only
                                // logged. The bind below still runs, and the grid then shows every
                                // loaded row instead of showing nothing.
                                try
                                {
                                    if (dtTable.Columns.Contains("SessionIndex"))
                                    {                                       
                                            int max = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
                                            if (max != 0)
                                            {
                                                dtTable.DefaultView.RowFilter = string.Format("SessionIndex = {0}", max);
                                            }
                                       
                                    }
                                    else
                                    {                                       
                                            int max = dtTable.AsEnumerable().Max(r => r.Field<int>("SessionId"));
                                            if (max != 0)
                                            {
                                                dtTable.DefaultView.RowFilter = string.Format("SessionId = {0}", max);
                                            }                                       
                                    }
                                }
                                catch (Exception ex)
                                {
                                    //Failed to filter the Results in Mdb
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "loadexistingdata", ex.Message);
                                }

                                // Because of the inner try, this outer try only covers the bind.
                                // The finally still disposes the reader and table in every case.
                                if (this.InvokeRequired)
                                {
                                    //this code must be executed in the main thread
                                    this.Invoke(new System.Windows.Forms.MethodInvoker(() =>
                                    {

                                        dgvExchangeReports.ItemsSource = dtTable.DefaultView; //bind data grid with datatable
                                    }));
                                }
                                else
                                {
                                    dgvExchangeReports.ItemsSource = dtTable.DefaultView; //bind data grid with datatable
                                }
                            }
                            catch (Exception ex)
                            {
                                //Failure occurs while binding data 
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "loadexistingdata", ex.Message);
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
                //Failed to load existing data into datatable
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("frmdisplay", "loadexistingdata", ex.Message);
            }
        }
        /////////////////////////////////////////////////////////////////////
        #endregion

        #region "Filter Condition to retrieve export data"
        ///////////////////////////////////
        /// Function Name: GetFilterQuery()
        /// Parameters: reportid
        /// Purpose: to call for retrieving export data
        /////////////////////////////
        string GetFilterQuery(string reportid)
        {
            // Stays empty when there are no matching rows, when DBType is none of the three types,
            // or when any step throws.
            string condition = string.Empty;
            try
            {
                // Each single quote is doubled so the id stays inside the SQL string literal. For
                // example, O'Brien becomes O''Brien, and a null id is treated as an empty string.
                string reportidValue = (reportid ?? string.Empty).Replace("'", "''");
                if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {//sql server
                    SqlDataReader reader = null;
                    reader = Msg.OpenDataReaderWithQuery("Select Distinct [Report Condition] From Filter_2 Where [Report Id] = '" + reportidValue + "'", connection, "GetFilterQuery()");
                    if (reader != null && reader.HasRows)
                    {                       
                        // Distinct can still return several conditions for one report id. The loop
                        // overwrites condition on each row, so the last row read wins.
                        while (reader.Read())
                        {
                            condition = reader["Report Condition"].ToString();
                        }
                        
                    }                   
                    // The reader is closed only on the success path; when an exception is thrown,
                    // control goes straight to the log call.
                    if (reader != null) reader.Close();
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {//oledb
                    // The Access branch waits 500 ms before it opens its reader. The SQL Server
                    // and SQLite branches do not wait.
                    Thread.Sleep(500);
                    OleDbDataReader oledbreader = null;
                    oledbreader = Msg.OpenOleDataReaderWithQuery("Select Distinct [Report Condition] From Filter_2 Where [Report Id] = '" + reportidValue + "'", oledbconn,true, "GetFilterQuery()");
                    if (oledbreader != null && oledbreader.HasRows)
                    {
                        while (oledbreader.Read())
                        {
                            condition = oledbreader["Report Condition"].ToString();
                        }
                    }
                    if (oledbreader != null) oledbreader.Close();
                }


                else if (Valuestore.DBType == Database_Type.SQLite)
                {//SQlite
                    SQLiteDataReader sqlitereader = null;
                    // Runs the same Filter_2 lookup against SQLite, using the same doubled-quote
                    // report id, and keeps the last condition returned.
                    sqlitereader = Msg.OpenLiteDataReaderWithQuery("Select Distinct [Report Condition] From Filter_2 Where [Report Id] = '" + reportidValue + "'", sqliteconn, "GetFilterQuery()");
                    if (sqlitereader != null && sqlitereader.HasRows)
                    {
                        while (sqlitereader.Read())
                        {
                             condition = sqlitereader["Report Condition"].ToString();
                        }
                       
                    }                  
                    if (sqlitereader != null) sqlitereader.Close();
                }
               
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "GetFilterQuery()", ex.Message);
            }
            // Callers get an empty string rather than null when no condition was found.
            return condition;
        }

        /// <summary>
        /// Sqlite Get display data
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="sqlite"></param>
        /// <param name="filtercondition"></param>
        /// <param name="dt"></param>
        private void getRecordsFromSqlite(string tablename, SQLiteConnection sqlite, string filtercondition, ref DataTable dt)
        {
            // Rows are added into the caller's table through the ref parameter, so existing rows
            // and columns in dt are kept and the new ones are merged in.
            string filterCond = string.Empty;
            try
            {
                string selectQuery = string.Empty;
                // Only the exact empty string leaves out the AND clause. Any other value, null
                // included, is appended after " AND ".
                if (filtercondition != "")
                {
                    filterCond = string.Format(" AND {0}", filtercondition);
                }

                // The query takes one of three shapes. Mail growth reports other than
                // Conversation_Reports filter on [Type] using StrReportType with quotes doubled.
                // The room top-users report takes the 10 rows with the highest [Total Count] in
                // the current session. Every other report filters on the current session index.
                if (Valuestore.ReportCategory == "lstMailGrowthReport" && Valuestore.ReportId != "Conversation_Reports")
                {
                    // For example, table T, type User and condition [A]=1 give "SELECT * FROM T
                    // where [Type] = 'User'  AND [A]=1 COLLATE NOCASE". In SQLite, COLLATE binds
                    // to the operand just before it, so it affects only the last comparison.
                    selectQuery = string.Format("SELECT * FROM {0} where [Type] = '{1}' {2} COLLATE NOCASE", tablename, (StrReportType ?? string.Empty).Replace("'", "''"), filterCond);
                }
                  else if (Valuestore.ReportCategory == "lstResourceMailbox" && Valuestore.ReportId == "lbiRoomTopUsers")
                {
                    // SQLite has no TOP, so LIMIT 10 after ORDER BY does the same job as TOP 10 in
                    // the other two stores. The filter condition is not used in this shape.
                    selectQuery = string.Format("SELECT * FROM {0} Where [sessionindex] = {1} Order by [Total Count] desc Limit 10", tablename, AnalyticsDataCollection.sessionIndex);
                }
                else
                {
                    // No space is put between the session index and filterCond, because filterCond
                    // already starts with " AND ". For example, session 4 with condition [A]=1
                    // gives "[SessionIndex] = 4 AND [A]=1".
                    selectQuery = string.Format("SELECT * FROM {0} where [SessionIndex] = {1}{2}  COLLATE NOCASE", tablename, AnalyticsDataCollection.sessionIndex, filterCond);
                }

                // The table name and condition are inserted into the SQL text as they are, so they
                // must already be valid SQL for SQLite.
                SQLiteDataAdapter SqliteDataAdapter = new SQLiteDataAdapter(new SQLiteCommand(selectQuery, sqlite) { CommandTimeout = 0 });
                SqliteDataAdapter.Fill(dt);
                // The connection passed in is closed after the fill, so a caller that reuses it
                // must open it again. If the fill throws, this line is skipped and the connection
                // stays in whatever state the fill left it.
                sqlite.Close();

                SqliteDataAdapter.Dispose();
                
               
              
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "getRecordsFromSqlite", ex.Message);
            }
        }

        /// <summary>
        /// SQL Get display data
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="sql"></param>
        /// <param name="filtercondition"></param>
        /// <param name="dt"></param>
        private void getRecordsFromSql(string tablename, SqlConnection sql, string filtercondition,  ref DataTable dt)
        {
            string filterCond = string.Empty;
            try
            {
                string selectQuery = string.Empty;
                // As in the SQLite version, only an exactly empty condition leaves out the AND
                // clause.
                if (filtercondition != "")
                {
                    filterCond = string.Format(" AND {0}", filtercondition);
                }

                if (Valuestore.ReportCategory == "lstMailGrowthReport" && Valuestore.ReportId != "Conversation_Reports")
                {
                    // This is the same [Type] query as the SQLite version but without COLLATE
                    // NOCASE. Whether the comparison ignores case depends on the database's own
                    // collation.
                    selectQuery = string.Format("SELECT * FROM {0} where [Type] = '{1}' {2}", tablename, (StrReportType ?? string.Empty).Replace("'", "''"), filterCond);
                }
                else if (Valuestore.ReportCategory == "lstResourceMailbox" && Valuestore.ReportId == "lbiRoomTopUsers")
                {
                    // SQL Server uses TOP 10 together with ORDER BY [Total Count] desc, so it
                    // returns the 10 largest counts for the current session.
                    selectQuery = string.Format("SELECT Top 10 * FROM {0} Where [sessionindex] = {1} Order by [Total Count] desc", tablename, AnalyticsDataCollection.sessionIndex);
                }
                else
                {
                    selectQuery = string.Format("SELECT * FROM {0} where [SessionIndex] = {1}{2}", tablename, AnalyticsDataCollection.sessionIndex,filterCond);
                }
                // A CommandTimeout of 0 removes the command time limit, so a large report table
                // can take as long as it needs to fill.
                SqlDataAdapter SqlDataAdapter = new SqlDataAdapter(new SqlCommand(selectQuery, sql) { CommandTimeout = 0 });
                SqlDataAdapter.Fill(dt);
                // Fill leaves an already open connection open, so this Close makes sure the
                // connection ends up closed after a successful fill either way.
                sql.Close();

                SqlDataAdapter.Dispose();
               
               

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "getRecordsFromSql", ex.Message);
            }
        }
        /// <summary>
        /// Oledb Display grid data
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="mdb"></param>
        /// <param name="filtercondition"></param>
        /// <param name="dt"></param>
        private void getRecordsFromMdb(string tablename, OleDbConnection mdb, string filtercondition, ref DataTable dt)
        {
            string filterCond = string.Empty;
            try
            {
                string selectQuery = string.Empty;
                if (filtercondition != "")
                {
                    filterCond = string.Format(" AND {0}", filtercondition);
                }

                if (Valuestore.ReportCategory == "lstMailGrowthReport" && Valuestore.ReportId != "Conversation_Reports")
                {
                    // The Access query matches the SQL Server one for the [Type] case.
                    // StrReportType has its quotes doubled before it is placed in the literal.
                    selectQuery = string.Format("SELECT * FROM {0} where [Type] = '{1}' {2}", tablename, (StrReportType ?? string.Empty).Replace("'", "''"), filterCond);
                }
                  else if (Valuestore.ReportCategory == "lstResourceMailbox" && Valuestore.ReportId == "lbiRoomTopUsers")
                {
                    // In the Access store, the top-users query is limited to the current session
                    // and ordered by [Total Count], so TOP 10 returns the ten busiest rows.
                    selectQuery = string.Format("SELECT Top 10 * FROM {0} Where [sessionindex] = {1} Order by [Total Count] desc", tablename, AnalyticsDataCollection.sessionIndex);
                }
                else
                {
                    // The default shape filters on the current collection session index and adds
                    // the optional condition after it.
                    selectQuery = string.Format("SELECT * FROM {0} where [SessionIndex] = {1}{2}", tablename, AnalyticsDataCollection.sessionIndex, filterCond);
                }
                OleDbDataAdapter OledbDataAdapter = new OleDbDataAdapter(new OleDbCommand(selectQuery, mdb) { CommandTimeout = 0 });
                OledbDataAdapter.Fill(dt);
                // The Access connection passed in is closed after a successful fill; if an
                // exception occurs, it is only logged and dt keeps whatever rows it had before.
                mdb.Close();
                
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "getRecordsFromMdb", ex.Message);
            }
        }
       



        /// <summary>
        /// Return the column list of the report
        /// </summary>
        /// <returns></returns>
        private string[] GetFieldsForRecipientTableName(string formType, string reportid, string condtion)
        {
            // Stays null when reportid matches no case, when an MA7 time value matches none of its
            // options, or when a step throws.
            string[] columnList = null;
            try
            {
                // Matching is exact and case-sensitive, so "ma1" does not match "MA1". Each name
                // is already in brackets, the identifier quoting that SQL Server, Access and
                // SQLite all accept, because many names contain spaces, percent signs or
                // parentheses.
                switch (reportid)
                {
                    case "mailinbound":
                    case "mailoutbound":
                    case "mailinoutbound":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]","[SessionIndex]" };
                        break;
                    case "MA1":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    case "MA2":
                        // MA2 uses one of two layouts depending on the volume distribution
                        // setting: size sub-range columns, or a single [Message Size Range]
                        // column. If strAnalyticsVolumeDistSize is null, ToLower throws, and the
                        // catch logs it and returns null.
                        if (Valuestore.strAnalyticsVolumeDistSize.ToLower() == "show item count with distribution sub-range size")
                            columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Less than 50 KB]", "[50 KB - 250 KB]", "[250 KB - 500 KB]", "[500 KB - 1 MB]", "[Greater than 1 MB]", "[Total Mail Count]", "[% of Total Count]", "[% of Total Size]", "[SessionIndex]" };
                        else
                            columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Size Range]", "[Total Message Count]", "[% of Total Count]", "[% of Total Size]", "[SessionIndex]" };
                        break;
                    case "MA3":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Body Keyword]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    case "MA4":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    case "MA5":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Read Mail Count]", "[Unread Mail Count]", "[Total Count]", "[SessionIndex]" };
                        break;
                    case "MA6":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[High Importance Count]", "[Low Importance Count]", "[Normal Importance Count]", "[Total Count]", "[SessionIndex]" };
                        break;
                    case "MA7":
                        // A null or empty time setting falls back to the per-date layout. "hour of
                        // day" adds 24 hourly columns, "day" and "week" share the per-date layout,
                        // and "day of week" adds the weekday averages. Any other non-empty value
                        // leaves columnList null.
                        if (!string.IsNullOrEmpty(Valuestore.strAnalyticsTimeValue))
                        {
                            if (Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                                columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[00:00 to 00:59]", "[01:00 to 01:59]", "[02:00 to 02:59]", "[03:00 to 03:59]", "[04:00 to 04:59]", "[05:00 to 05:59]", "[06:00 to 06:59]", "[07:00 to 07:59]", "[08:00 to 08:59]", "[09:00 to 09:59]", "[10:00 to 10:59]", "[11:00 to 11:59]", "[12:00 to 12:59]", "[13:00 to 13:59]", "[14:00 to 14:59]", "[15:00 to 15:59]", "[16:00 to 16:59]", "[17:00 to 17:59]", "[18:00 to 18:59]", "[19:00 to 19:59]", "[20:00 to 20:59]", "[21:00 to 21:59]", "[22:00 to 22:59]", "[23:00 to 23:59]", "[Total Mail Count]", "[SessionIndex]" };
                            else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day" || Valuestore.strAnalyticsTimeValue.ToLower() == "week")
                                columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[Total Mail Count]", "[SessionIndex]" };
                            else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                                columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[Average on Sunday]", "[Average on Monday]", "[Average on Tuesday]", "[Average on Wednesday]", "[Average on Thursday]", "[Average on Friday]", "[Average on Saturday]", "[SessionIndex]" };
                        }
                        else
                            columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Date]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    case "MA8":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    // MA8 through MA11 all return the same four columns: mailbox, address, total
                    // count and session.
                    case "MA9":
                    case "MA10":
                    case "MA11":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Total Mail Count]", "[SessionIndex]" };
                        break;
                    case "Mails_ON_Nw_Hours":
                        // This list uses [Session Index] with a space, while most other lists use
                        // [SessionIndex].
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Session Index]", "[Sent Time]", "[Received Time]", "[Modified Time]", "[Created Time]", "[From]", "[To]", "[Cc]", "[Subject]", "[Attachments]" };
                        break;
                    case "Conversation_Reports":
                        // Conversation_Reports and lbiRoomTopUsers are the only lists here that
                        // have no session column.
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Number of Mails Received]", "[Number of Mails with Responses]", "[Number of Automatic Replies]", "[Actual Mails without Responses]", "[Total Number of Mails without Responses]", "[Number of Mails within the Response Time limit]", "[Number of Mails exceeding the Response Time limit]" };
                        break;
                    case "MAS1":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Message Size (Bytes)]", "[Message Size (KB)]", "[Message Size (MB)]", "[SessionIndex]" };
                        break;
                    case "MAS2":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Total Mail Size(MB)]", "[SessionIndex]" };
                        break;
                    case "MAA1":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Total Attachment Count]", "[SessionIndex]" };
                        break;
                    case "MAA2":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Total Message Count]", "[Total Message Size (KB)]", "[SessionIndex]" };
                        break;
                    case "MAA3":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Attachment File Name]", "[Total Attachment Count]", "[Total Attachment Size (KB)]", "[SessionIndex]" };
                        break;
                    case "MAA5":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Message Size (KB)]", "[Attachment File Name]", "[Attachment Size (KB)]", "[SessionIndex]" };
                        break;
                    case "MAA4":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Folder Path]", "[Folder Name]", "[Type]", "[Message Subject]", "[Message Size (KB)]", "[Attachment File Name]", "[Attachment File Extension]", "[Attachment Size (KB)]", "[SessionIndex]" };
                        break;
                    case "usergrowth":
                    case "groupgrowth":
                    case "distgroupgrowth":
                    case "secgroupgrowth":
                    case "mailboxgrowth":
                    case "sharedmailboxgrowth":
                    case "publicfoldergrowth":
                        // All seven growth report ids share this list of display name, address,
                        // type and session.
                        columnList = new[] { "[Display Name]", "[Email Address]", "[Type]", "[SessionIndex]" };
                        break;
                    case "lbiRoomGeneral":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Automate Processing]", "[Allow Conflicts]", "[Booking Window (in Days)]", "[Maximum Duration (in Hours)]", "[Allow Repeating Meetings]", "[Schedule Only During Work Hours]", "[Add Organizer to Subject]", "[Delete Non Calendar Items]", "[Delegates]", "[SessionIndex]" };
                        break;
                    case "lbiRoomUsage":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Subject]", "[Organizer]", "[Created Date]", "[Start Date]", "[End Date]", "[Duration (in Hours)]", "[Location]", "[Required Attendees]", "[Optional Attendees]", "[Is Reminder Set]","[Reminder Date]", "[Is Canceled]", "[Is Meeting]", "[Is Online Meeting]", "[Is Recurring]", "[SessionIndex]" };
                        break;
                    case "lbiRoomTopUsers":
                        columnList = new[] { "[Mailbox Name]", "[Email Address]", "[Total Count]"};
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the method returns whatever columnList held at that
                // point, which is null unless a case had already set it.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "GetFieldsForRecipientTableName()", ex.Message);
            }
            return columnList;
        }
        #endregion
    }
}
