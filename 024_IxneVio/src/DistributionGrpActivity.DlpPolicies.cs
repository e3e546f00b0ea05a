/*
 * Collects Data Loss Prevention data through remote PowerShell, stores each collection run in a
 * database table, and shows the newest run in the control's grids. EnumerateDLPPolicy runs
 * Get-DLPDetailReport for the selected date window, and EnumerateDLPUserPolicy runs
 * Get-DlpComplianceRule. Each numbers its run with a session ID one above the stored maximum,
 * stamps every row with one refresh time, writes the rows through WritetoDatabase and then reloads
 * them through its Fill method. FillDLPPolicy reads back only the highest session, picks
 * false-positive events or the rest by report ID, and builds the grid columns on the UI thread.
 * GetUserQuery turns the date selection into a clause beginning with " and " that fits
 * FillDLPPolicy's filter parameter, and the database type codes 0, 1 and 2 select the OleDb, SQL
 * Server and SQLite paths throughout.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using System.Management.Automation;
using Pelvera.Office.Application.UI;
using System.Windows.Threading;
using System.Windows.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.Common;
using MailSuite.Support;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for DistributionGrpActivity.xaml
    /// </summary>
    public partial class DistributionGrpActivity : UserControl
    {
        /// <summary>
        /// Collects DLP detail events for the selected date window and stores them as a new session
        /// in GetDlpPolicy_tbl, then refreshes the grid from the database. The table is created on
        /// first use; otherwise its highest SessionID is read so this run gets the next number.
        /// Failures of the remote call are logged and end the method, and the cleanup in the
        /// finally block runs in every case.
        /// </summary>
        private void EnumerateDLPPolicy(string UserName, string Password)
        {
            string StartEndDate = string.Empty;
            // Invoke runs synchronously on the UI thread, so the status text is shown and
            // StartEndDate is filled before collection continues; dicSelection is read inside the
            // callback because the selection belongs to the UI.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                objStatusUpdater.OnProcessStatusUpdate("Collecting report data...");
                StartEndDate = GetConversionDate(dicSelection.Keys.FirstOrDefault());
            }));
            // Column names and order match the CREATE TABLE statements below and the names used
            // when rows are filled; the trailing numbers are the column positions. The Int32
            // columns reject values that cannot convert, which fails only the row being added.
            DataTable dtProxyReport = new DataTable();
            dtProxyReport.TableName = "GetDlpPolicy_tbl";
            dtProxyReport.Columns.Add("Actor"); //0
            dtProxyReport.Columns.Add("Created Date"); //1
            dtProxyReport.Columns.Add("Source"); //2
            dtProxyReport.Columns.Add("Title"); //3
            dtProxyReport.Columns.Add("Location"); //4
            dtProxyReport.Columns.Add("Size"); //5
            dtProxyReport.Columns.Add("Action"); //6
            dtProxyReport.Columns.Add("Dlp Compliance Policy"); //7
            dtProxyReport.Columns.Add("Dlp Compliance Rule"); //8
            dtProxyReport.Columns.Add("Event Type"); //9
            dtProxyReport.Columns.Add("Sensitive Information Confidence"); //10
            dtProxyReport.Columns["Sensitive Information Confidence"].DataType = typeof(Int32);
            dtProxyReport.Columns.Add("Sensitive Information Count"); //11
            dtProxyReport.Columns["Sensitive Information Count"].DataType = typeof(Int32);
            dtProxyReport.Columns.Add("Sensitive Information Type"); //12
            dtProxyReport.Columns.Add("Severity"); //13
            dtProxyReport.Columns.Add("SessionID"); //14
            dtProxyReport.Columns["SessionID"].DataType = typeof(Int32);
            dtProxyReport.Columns.Add("Refreshed On"); //15 
            // objSessionId starts as an empty string, so when the table is newly created and no
            // MAX query runs, the session falls through to 1.
            int intSessionId = 0;
            short dbType = 0;
            object objSessionId = "";
            string mytblname = "GetDlpPolicy_tbl";
            // GetDBConnection returns the connection as object and reports its kind through
            // dbType; each branch below casts it to the matching provider type.
            object objConnection = GetDBConnection(ref dbType);
            object refreshTime;
            DateTime dtnow = DateTime.Now;
            // One timestamp, taken before collection starts, is shared by every row of this run,
            // so all rows of a session carry the same Refreshed On value.
            refreshTime = ConvertValueToDbtype(dtnow.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            // dbType 0 is the OleDb path, 1 the SQL Server path and 2 the SQLite path; any other
            // value skips table setup and leaves the session at 1.
            if (dbType == 0)
            {
                OleDbConnection objCon = (OleDbConnection)objConnection;
                // DoesTableExistInDatabase takes one connection of each kind plus the type code;
                // the two kinds not in use are passed as new, empty connections only to fill those
                // parameters.
                SqlConnection objSqlCon = new SqlConnection();
                SQLiteConnection objSQLiteCon = new SQLiteConnection();
                if (!DoesTableExistInDatabase(mytblname, objSqlCon, objCon, objSQLiteCon, 0))
                {

                    // LONGTEXT holds the text fields and integer the confidence, count and
                    // SessionID fields, lining up with the Int32 columns of the DataTable.
                    using (OleDbCommand cmd1 = new OleDbCommand("CREATE TABLE [" + mytblname + "] ([Actor] LONGTEXT, [Created Date] datetime, [Source] LONGTEXT, [Title] LONGTEXT, [Location] LONGTEXT, [Size] LONGTEXT, [Action] LONGTEXT, [Dlp Compliance Policy] LONGTEXT, [Dlp Compliance Rule] LONGTEXT, [Event Type] LONGTEXT, [Sensitive Information Confidence] integer, [Sensitive Information Count] integer, [Sensitive Information Type] LONGTEXT, [Severity] LONGTEXT, [SessionID] integer, [Refreshed On] datetime)", objCon))
                        cmd1.ExecuteNonQuery();
                }
                else
                {
                    // On an existing but empty table MAX returns DBNull, whose string form is
                    // empty, so the run still starts at session 1.
                    using (OleDbCommand cmd = new OleDbCommand("select MAX([SessionID]) from " + mytblname, objCon))
                        objSessionId = cmd.ExecuteScalar();
                }
            }
            else if (dbType == 1)
            {
                SqlConnection objCon = (SqlConnection)objConnection;
                OleDbConnection objSqlCon = new OleDbConnection();
                SQLiteConnection objSQLiteCon = new SQLiteConnection();
                if (!DoesTableExistInDatabase(mytblname, objCon, objSqlCon, objSQLiteCon, 1))
                {
                    // SQL Server form of the same schema; Source is nvarchar(50), which is enough
                    // for the three mapped source names written below.
                    using (SqlCommand cmd1 = new SqlCommand("CREATE TABLE " + mytblname +
                        @" ([Actor] [nvarchar](max) NULL,[Created Date] [datetime] NULL, [Source] [nvarchar](50) NULL, [Title][nvarchar](max) NULL, [Location][nvarchar](max) NULL, [Size] [nvarchar](max)  NULL, [Action] [nvarchar](max) NULL, [Dlp Compliance Policy] [nvarchar](max) NULL, [Dlp Compliance Rule] [nvarchar](max) NULL, [Event Type] [nvarchar](max) NULL, [Sensitive Information Confidence] [int] NULL, [Sensitive Information Count] [int] NULL, [Sensitive Information Type] [nvarchar](max) NULL, [Severity] [nvarchar](max) NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", objCon))
                        cmd1.ExecuteNonQuery();
                }
                else
                {
                    using (SqlCommand cmd = new SqlCommand("select MAX([SessionID]) from " + mytblname, objCon))
                        objSessionId = cmd.ExecuteScalar();
                }
            }
            else if (dbType == 2)
            {
                SqlConnection objCon = new SqlConnection();
                OleDbConnection objSqlCon = new OleDbConnection();
                SQLiteConnection objSQLiteCon = (SQLiteConnection)objConnection;
                if (!DoesTableExistInDatabase(mytblname, objCon, objSqlCon, objSQLiteCon, dbType))
                {
                    // SQLite form of the same schema, using the same bracketed type names as the
                    // SQL Server statement.
                    using (SQLiteCommand cmd1 = new SQLiteCommand("CREATE TABLE " + mytblname +
                        @" ([Actor] [nvarchar] NULL, [Created Date] [datetime] NULL, [Source] [nvarchar](50) NULL, [Title][nvarchar] NULL, [Location][nvarchar] NULL, [Size] [nvarchar]  NULL, [Action] [nvarchar] NULL, [Dlp Compliance Policy] [nvarchar] NULL, [Dlp Compliance Rule] [nvarchar] NULL, [Event Type] [nvarchar] NULL, [Sensitive Information Confidence] [int] NULL,[Sensitive Information Count] [int] NULL, [Sensitive Information Type] [nvarchar] NULL, [Severity] [nvarchar] NULL, [SessionID] [int] NULL, [Refreshed On] [datetime] NULL)", objSQLiteCon))
                        cmd1.ExecuteNonQuery();
                }
                else
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("select MAX([SessionID]) from " + mytblname, objSQLiteCon))
                        objSessionId = cmd.ExecuteScalar();
                }
            }
            // Example: a stored maximum of 4 gives session 5; an empty value, from a new table or
            // from DBNull, gives session 1.
            if (!string.IsNullOrEmpty(objSessionId.ToString()))
            {
                intSessionId = Int32.Parse(objSessionId.ToString());
                intSessionId = intSessionId + 1;
            }
            else
            {
                intSessionId = 1;
            }
            System.Management.Automation.PowerShell powerShellInstance = null;
            System.Management.Automation.Runspaces.Runspace runspace = null;
            try
            {
                SecureString securePassword = new SecureString();
                string Pass = Valuestore.Password;
                foreach (char c in Pass)
                    securePassword.AppendChar(c);
                PSCredential credential = new PSCredential(Valuestore.UserName, securePassword);

                powerShellInstance = PowerShell.Create();
                // GetServiceRunspace supplies the session the command runs in; it is attached to
                // the PowerShell instance before Invoke.
                runspace = GetServiceRunspace();
                powerShellInstance.Runspace = runspace;

                // StartEndDate holds the start and end joined by '&'; each half is parsed with the
                // invariant culture and sent in MM/dd/yyyy form. Without an '&', first and last
                // are the same string, so start and end are the same date.
                DateTime dtStart = Convert.ToDateTime(StartEndDate.Split('&').FirstOrDefault(), CultureInfo.InvariantCulture);
                string strStartdate = dtStart.ToString("MM/dd/yyyy");
                DateTime dtEnd = Convert.ToDateTime(StartEndDate.Split('&').LastOrDefault(), CultureInfo.InvariantCulture);
                // The end is moved one day later, so a range ending on the fifth is sent with an
                // EndDate of the sixth.
                dtEnd = dtEnd.AddDays(1);
                string strEnddate = dtEnd.ToString("MM/dd/yyyy");
                PSCommand psCommand = new PSCommand();
                psCommand.AddCommand("Get-DLPDetailReport");
                psCommand.AddParameter("StartDate", strStartdate);
                psCommand.AddParameter("EndDate", strEnddate);

                powerShellInstance.Commands = psCommand;
                // Each returned object becomes one row; the inner try makes a bad object cost only
                // its own row, which is logged and skipped while the loop goes on.
                foreach (PSObject result in powerShellInstance.Invoke())
                {
                    try
                    {
                        DataRow row = dtProxyReport.NewRow();
                        row["Actor"] = ConvertValueToDbtype(result.Properties["Actor"].Value, "System.String");
                        // The Date property is unboxed as DateTime and converted to local time
                        // before storing, so Created Date values are in the machine's local time.
                        DateTime dt = Convert.ToDateTime((DateTime)result.Properties["Date"].Value);
                        var utcTime = dt.ToLocalTime();
                        row["Created Date"] = ConvertValueToDbtype(utcTime, "System.DateTime");
                        // EXCH and ODB are mapped to their own display names; any other Source
                        // value, including a missing one, is stored as SharePoint Online.
                        if ((string)(result.Properties["Source"].Value) == "EXCH")
                            row["Source"] = "Exchange Online";
                        else if ((string)(result.Properties["Source"].Value) == "ODB")
                            row["Source"] = "OneDrive for Business";
                        else
                            row["Source"] = "SharePoint Online";
                        row["Title"] = ConvertValueToDbtype(result.Properties["Title"].Value, "System.String");
                        row["Location"] = ConvertValueToDbtype(result.Properties["Location"].Value, "System.String");
                        long longResultSize;
                        // Size is read as text and parsed; if parsing fails longResultSize stays
                        // 0, so FormatBytes receives 0 for that row instead of raising an error.
                        long.TryParse((string)ConvertValueToDbtype(result.Properties["Size"].Value, "System.String"), out longResultSize);
                        row["Size"] = FormatBytes(longResultSize);
                        row["Action"] = ConvertValueToDbtype(result.Properties["Action"].Value, "System.String");
                        row["Dlp Compliance Policy"] = ConvertValueToDbtype(result.Properties["DlpCompliancePolicy"].Value, "System.String");
                        row["Dlp Compliance Rule"] = ConvertValueToDbtype(result.Properties["DlpComplianceRule"].Value, "System.String");
                        row["Event Type"] = ConvertValueToDbtype(result.Properties["EventType"].Value, "System.String");
                        // These two values are stored without conversion; the Int32 column type
                        // converts them, and a value that cannot convert throws and drops the row.
                        row["Sensitive Information Confidence"] = result.Properties["SensitiveInformationConfidence"].Value;
                        row["Sensitive Information Count"] = result.Properties["SensitiveInformationCount"].Value;
                        row["Sensitive Information Type"] = ConvertValueToDbtype(result.Properties["SensitiveInformationType"].Value, "System.String");
                        row["Severity"] = ConvertValueToDbtype(result.Properties["Severity"].Value, "System.String");
                        // Every row of this run carries the same session number, which is how
                        // FillDLPPolicy later picks out the latest run.
                        row["SessionID"] = intSessionId;
                        row["Refreshed On"] = refreshTime;
                        dtProxyReport.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDLPPolicy - I", ex.Message);
                        continue;
                    }
                }
                // Only a run that produced rows is written, so an empty run leaves the previous
                // session as the latest in the table; after writing, FillDLPPolicy reloads from
                // the database with no filter.
                if (dtProxyReport.Rows.Count > 0)
                {
                    WritetoDatabase(objConnection, dtProxyReport, dtProxyReport.TableName);
                    FillDLPPolicy(string.Empty);
                }
                else
                {
                    RecordNotAvailable();
                }
            }
            catch (System.Management.Automation.Remoting.PSRemotingTransportException serr)
            {

                // PSRemotingTransportException derives from Exception, so this specific handler
                // has to come before the general one; both log and return, and the finally block
                // still runs.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDLPPolicy - PSRemotingTransportException ", serr.Message);
                return;
            }
            catch (Exception err)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDLPPolicy - RunSpaceOpen", err.Message);
                return;
            }
            finally
            {
                // Cleanup has its own try so that an error while closing or disposing is logged
                // rather than leaving the method.
                try
                {
                    // The runspace is opened for this call only, so it is closed here with or
                    // without MFA, on success or failure, and the PowerShell instance is disposed.
                    if (runspace != null)
                    {
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                    }
                    powerShellInstance.Dispose();
                    powerShellInstance = null;
                }
                catch (Exception err)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDLPPolicy - RunSpaceClose", err.Message);
                }
            }
        }

        /// <summary>
        /// Loads the newest session of GetDlpPolicy_tbl into grdTable and rebuilds both grids from
        /// it. strFilterQuery is appended after the WHERE clause, so it must be empty or begin with
        /// a connector such as " and "; the text built by GetUserQuery has that form.
        /// </summary>
        public void FillDLPPolicy(string strFilterQuery)
        {
            try
            {
                string strTableName = "GetDlpPolicy_tbl";
                string strQuery = string.Empty;
                // grdTable is a field replaced on every call; the UI callback below reads it
                // later, after this method has returned.
                grdTable = new DataTable();
                string[] columnNames = new string[] { };
                short dbType = 0;
                object objConnection = GetDBConnection(ref dbType);
                // Report ID DLP2 shows events whose Event Type does not contain falsepositive, and
                // any other ID shows only those that do. The IN subquery limits both to the
                // highest SessionID, the latest collection run.
                if (strReportId == "DLP2")
                {
                    strQuery = "select * from " + strTableName + " where [Event Type] NOT LIKE '%falsepositive%' and [SessionID] IN (select MAX([SessionID]) from " + strTableName + ")";
                }
                else
                {
                    strQuery = "select * from " + strTableName + " where [Event Type] LIKE '%falsepositive%' and [SessionID] IN (select MAX([SessionID]) from " + strTableName + ")";
                }
                if (dbType == 0)
                {
                    OleDbConnection objCon = (OleDbConnection)objConnection;
                    // The same query runs on each provider; the adapter fills grdTable with the
                    // column names stored in the table, which the callback below relies on.
                    using (OleDbCommand command = new OleDbCommand(strQuery + " " + strFilterQuery, objCon))
                    {
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter(command))
                        {
                            adapter.Fill(grdTable);
                        }
                    }
                }
                else if (dbType == 1)
                {
                    SqlConnection objCon = (SqlConnection)objConnection;
                    using (SqlCommand command = new SqlCommand(strQuery + " " + strFilterQuery, objCon))
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(grdTable);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SQLiteConnection objSQLiteCon = (SQLiteConnection)objConnection;
                    using (SQLiteCommand command = new SQLiteCommand(strQuery + " " + strFilterQuery, objSQLiteCon))
                    {
                        using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
                        {
                            adapter.Fill(grdTable);
                        }
                    }
                }
                // An empty result shows the no-record state instead of building columns.
                if (grdTable.Rows.Count != 0)
                {
                    // BeginInvoke queues the grid work on the UI thread and returns at once, so
                    // FillDLPPolicy can finish before the grids are filled; errors inside the
                    // callback are logged under their own label.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        try
                        {
                            // SessionID and Refreshed On stay in grdTable but get no grid column.
                            columnNames = grdTable.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "SessionID" && x.ColumnName != "Refreshed On").Select(x => x.ColumnName).ToArray();
                            // lstUserFiller receives each distinct policy name among the loaded
                            // rows.
                            lstUserFiller = grdTable.AsEnumerable().Select(n => n.Field<string>("Dlp Compliance Policy")).Distinct().ToList();
                            // Columns and sources of both grids are cleared first so columns from
                            // an earlier load do not pile up.
                            DtGrdAnalyticsReports.Columns.Clear();
                            DtGrdAnalyticsReports.ItemsSource = null;
                            dtSummaryGrid.Columns.Clear();
                            dtSummaryGrid.ItemsSource = null;
                            DtGrdAnalyticsReports.Visibility = Visibility.Visible;
                            lblNoobject.Visibility = Visibility.Hidden;
                            foreach (string strColumn in columnNames)
                            {
                                // Two column objects are built per field because a WPF DataGrid
                                // column can belong to only one grid; the detail grid and the
                                // summary grid each get their own copy with the same header and
                                // binding.
                                DataGridTextColumn cols = new DataGridTextColumn();
                                cols.Header = strColumn;
                                cols.Binding = new Binding(strColumn);
                                // Columns size to their content but stay between 150 and 300
                                // pixels wide; the two styles wrap longer text in display mode and
                                // in edit mode.
                                cols.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                cols.MaxWidth = 300;
                                cols.MinWidth = 150;
                                DataGridTextColumn cols1 = new DataGridTextColumn();
                                cols1.Header = strColumn;
                                cols1.Binding = new Binding(strColumn);
                                cols1.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                cols1.MaxWidth = 300;
                                cols1.MinWidth = 150;
                                Style WrapTextStyle = new Style(typeof(TextBlock));
                                WrapTextStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                cols.ElementStyle = WrapTextStyle;
                                cols1.ElementStyle = WrapTextStyle;
                                Style txtBoxStyle = new Style(typeof(TextBox));
                                txtBoxStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                cols.EditingElementStyle = txtBoxStyle;
                                cols1.EditingElementStyle = txtBoxStyle;
                                DtGrdAnalyticsReports.Columns.Add(cols);
                                dtSummaryGrid.Columns.Add(cols1);
                                // Each shown column name is appended to selectedColumns in the
                                // same order as the grid columns.
                                selectedColumns.Add(strColumn);

                            }
                            // Only the detail grid gets the data view here; the summary grid
                            // receives columns only.
                            DataView dv = grdTable.DefaultView;
                            DtGrdAnalyticsReports.ItemsSource = dv;
                            // The last row's Refreshed On is shown as the collection time; every
                            // loaded row belongs to one session and so carries that session's
                            // single refresh time.
                            lblDataCollTimeText.Text = grdTable.Rows[grdTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                            // The report-view click handler is called directly, with null sender
                            // and arguments, once the grid is filled.
                            btnReportView_Click(null, null);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillDLPPolicy - I", ex.Message);
                        }
                    }));
                }
                else
                {
                    RecordNotAvailable();
                }
            }
            catch (Exception err)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillDLPPolicy - End", err.Message);
            }
        }

        /// <summary>
        /// Turns the first selection key into an extra SQL condition on Created Date and shows the
        /// chosen date in tblkHeading. The key has the form kind|value: kinds containing "On" carry
        /// one date, and all others carry a range written start&amp;end.
        /// </summary>
        private string GetUserQuery()
        {
            string Condition = dicSelection.Keys.FirstOrDefault();
            try
            {
                // Example: a key "On or after|<date>" splits into the kind "On or after" and the
                // date after the bar.
                if (Condition.Split('|').First().Contains("On"))
                {
                    // The date text is converted by ConvertValueToDbtype to a database value, and
                    // that value is placed in quotes directly in the SQL text.
                    var strHereNow = ConvertValueToDbtype((Condition.Split('|').Last()), "System.DateTime");
                    // The On-style filters are applied for any selected date.
                    if (strHereNow != null)
                    {
                        switch (Condition.Split('|').First())
                        {
                            case "On":
                                // "On" covers one whole day, from the given value up to but not
                                // including the next date, so an event late on that day still
                                // matches.
                                Condition = " and ([Created Date] >= '" + strHereNow + "' and [Created Date] < '" + ConvertValueToDbtype(Convert.ToDateTime(strHereNow).Date.AddDays(1), "System.DateTime") + "')";
                                this.Dispatcher.Invoke(() =>
                                {
                                    tblkHeading.Text = "Selected Date: On (" + Convert.ToDateTime(strHereNow).ToString("dd-MM-yy") + ")";
                                });
                                break;
                            case "On or before":
                                // The given value is used as an inclusive upper bound, exactly as
                                // converted.
                                Condition = " and [Created Date] <= '" + strHereNow + "'";
                                this.Dispatcher.Invoke(() =>
                                {
                                    tblkHeading.Text = "Selected Date: On or before (" + Convert.ToDateTime(strHereNow).ToString("dd-MM-yy") + ")";
                                });
                                break;
                            case "On or after":
                                // The given value is used as an inclusive lower bound.
                                Condition = " and [Created Date] >= '" + strHereNow + "'";
                                this.Dispatcher.Invoke(() =>
                                {
                                    tblkHeading.Text = "Selected Date: On or after (" + Convert.ToDateTime(strHereNow).ToString("dd-MM-yy") + ")";
                                });
                                break;
                            // Any other kind containing "On" leaves Condition as the selection key
                            // unchanged.
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // The value after the bar is split on '&' into begin and end, each converted
                    // for the database.
                    var strDateRange = Condition.Split('|').Last();
                    var BeginDate = ConvertValueToDbtype((strDateRange.Split('&')).First(), "System.DateTime");
                    var EndDate = ConvertValueToDbtype((strDateRange.Split('&')).Last(), "System.DateTime");
                    // Both ends are inclusive. An end date that has no time part includes the
                    // whole of that day.
                    var EndBound = Convert.ToDateTime(EndDate).TimeOfDay == TimeSpan.Zero ? " < '" + ConvertValueToDbtype(Convert.ToDateTime(EndDate).AddDays(1), "System.DateTime") + "'" : " <= '" + EndDate + "'";
                    // Example: an end at midnight on the fifth gives "< '<sixth>'", while an end
                    // at 17:30 gives "<= '<that time>'".
                    Condition = " and ([Created Date] >= '" + BeginDate + "' and [Created Date]" + EndBound + ")";
                    // Invoke is used because tblkHeading is a UI element and this method can run
                    // off the UI thread; the heading shows the kind and both dates as dd-MM-yy.
                    this.Dispatcher.Invoke(() =>
                    {
                        tblkHeading.Text = "Selected Date: " + dicSelection.Keys.FirstOrDefault().Split('|').First() + " (" + Convert.ToDateTime(BeginDate).ToString("dd-MM-yy") + " to " + Convert.ToDateTime(EndDate).ToString("dd-MM-yy") + ")";
                    });
                }
            }
            catch (Exception err) { }
            // Any exception above is swallowed, and Condition is returned as it stood at that
            // point, which may still be the selection key.
            return Condition;
        }

        /// <summary>
        /// Collects the DLP compliance rules into a new session of GetDlpUserPolicy_tbl and reloads
        /// the user-policy view. Unlike EnumerateDLPPolicy it creates no table: the MAX query
        /// expects GetDlpUserPolicy_tbl to exist already, and it runs outside the try block, so its
        /// errors reach the caller.
        /// </summary>
        private void EnumerateDLPUserPolicy(string UserName, string Password)
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                objStatusUpdater.OnProcessStatusUpdate("Collecting report data...");
            }));
            int intSessionId = 0;
            short dbType = 0;
            object objSessionId = "";
            string mytblname = "GetDlpUserPolicy_tbl";
            // All columns hold untyped values except SessionID, which is Int32 so the session
            // number matches the integer column read back by MAX.
            DataTable dtProxyReport = new DataTable();
            dtProxyReport.TableName = "GetDlpUserPolicy_tbl";
            dtProxyReport.Columns.Add("Policy Name");
            dtProxyReport.Columns.Add("Sensitive Info Type");
            dtProxyReport.Columns.Add("Severity Level");
            dtProxyReport.Columns.Add("Activation Date");
            dtProxyReport.Columns.Add("Expiry Date");
            dtProxyReport.Columns.Add("Created By");
            dtProxyReport.Columns.Add("Notify Email Custom Text");
            dtProxyReport.Columns.Add("Workload");
            dtProxyReport.Columns.Add("Disabled");
            dtProxyReport.Columns.Add("Mode");
            dtProxyReport.Columns.Add("Policy Setting Name");
            dtProxyReport.Columns.Add("SessionID");
            dtProxyReport.Columns["SessionID"].DataType = typeof(Int32);
            dtProxyReport.Columns.Add("Refreshed On");

            object objConnection = GetDBConnection(ref dbType);
            // One refresh time, taken before collection, is shared by all rows of this run.
            object refreshTime = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            if (dbType == 0)
            {
                OleDbConnection objCon = (OleDbConnection)objConnection;
                using (OleDbCommand cmd = new OleDbCommand("select MAX([SessionID]) from " + mytblname, objCon))
                    objSessionId = cmd.ExecuteScalar();
            }
            else if (dbType == 1)
            {
                SqlConnection objCon = (SqlConnection)objConnection;
                using (SqlCommand cmd = new SqlCommand("select MAX([SessionID]) from " + mytblname, objCon))
                    objSessionId = cmd.ExecuteScalar();
            }
            else if (dbType == 2)
            {
                SQLiteConnection objSQLiteCon = (SQLiteConnection)objConnection;
                using (SQLiteCommand cmd = new SQLiteCommand("select MAX([SessionID]) from " + mytblname, objSQLiteCon))
                    objSessionId = cmd.ExecuteScalar();
            }
            // Same numbering rule as the detail report: the stored maximum plus one, or 1 when the
            // result is empty or DBNull.
            if (!string.IsNullOrEmpty(objSessionId.ToString()))
            {
                intSessionId = Int32.Parse(objSessionId.ToString());
                intSessionId = intSessionId + 1;
            }
            else
            {
                intSessionId = 1;
            }
            System.Management.Automation.PowerShell powerShellInstance = null;
            System.Management.Automation.Runspaces.Runspace runspace = null;
            try
            {
                SecureString securePassword = new SecureString();
                string Pass = Valuestore.Password;
                foreach (char c in Pass)
                    securePassword.AppendChar(c);
                PSCredential credential = new PSCredential(Valuestore.UserName, securePassword);
                powerShellInstance = PowerShell.Create();
                runspace = GetServiceRunspace();

                PSCommand psCommand = new PSCommand();
                psCommand.AddCommand("Get-DlpComplianceRule");
                powerShellInstance.Commands = psCommand;
                // Commands and Runspace are both set before Invoke, which is the only order the
                // call needs.
                powerShellInstance.Runspace = runspace;

                // Each rule becomes one row; a failure on one rule is logged and that row skipped
                // while the loop continues.
                foreach (PSObject result in powerShellInstance.Invoke())
                {
                    try
                    {
                        string strSensitiveInfo = string.Empty;
                        DataRow row = dtProxyReport.NewRow();
                        // ContentContainsSensitiveInformation is unwrapped from its PSObject; when
                        // it is a collection, each item is expected to wrap a Hashtable whose
                        // "name" entry is appended.
                        var matchObejcts = (((System.Management.Automation.PSObject)(result.Properties["ContentContainsSensitiveInformation"].Value)).ImmediateBaseObject);
                        if (matchObejcts is System.Collections.IEnumerable)
                        {
                            foreach (var matchObject in (matchObejcts as System.Collections.IEnumerable))
                            {
                                System.Collections.Hashtable hash = ((PSObject)matchObject).ImmediateBaseObject as System.Collections.Hashtable;
                                strSensitiveInfo = strSensitiveInfo + ", " + hash["name"];
                            }
                        }
                        // Names are joined with a leading separator that is trimmed here: items A
                        // and B give ", A, B" and then "A, B". A value that is not a collection
                        // leaves the text empty.
                        strSensitiveInfo = strSensitiveInfo.TrimStart(' ', ',');
                        row["Policy Name"] = ConvertValueToDbtype(result.Properties["ParentPolicyName"].Value, "System.String");
                        row["Sensitive Info Type"] = strSensitiveInfo;
                        // ReportSeverityLevel is converted as System.String, and
                        // CreatedBy fills Created By; the column names differ from
                        // the source properties.
                        row["Severity Level"] = ConvertValueToDbtype(result.Properties["ReportSeverityLevel"].Value, "System.String");
                        // Activation and expiry dates are converted as DateTime values before they
                        // are stored.
                        row["Activation Date"] = ConvertValueToDbtype(result.Properties["ActivationDate"].Value, "System.DateTime");
                        row["Expiry Date"] = ConvertValueToDbtype(result.Properties["ExpiryDate"].Value, "System.DateTime");
                        row["Created By"] = ConvertValueToDbtype(result.Properties["CreatedBy"].Value, "System.String");
                        row["Notify Email Custom Text"] = ConvertValueToDbtype(result.Properties["NotifyEmailCustomText"].Value, "System.String");
                        row["Workload"] = ConvertValueToDbtype(result.Properties["Workload"].Value, "System.String");
                        row["Disabled"] = ConvertValueToDbtype(result.Properties["Disabled"].Value, "System.String");
                        row["Mode"] = ConvertValueToDbtype(result.Properties["Mode"].Value, "System.String");
                        // Name is stored without conversion, unlike the other text fields.
                        row["Policy Setting Name"] = result.Properties["Name"].Value;
                        row["SessionID"] = intSessionId;
                        row["Refreshed On"] = refreshTime;
                        dtProxyReport.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDLPUserPolicy - I", ex.Message);
                        continue;
                    }
                }
                // Rows are written only when the run found rules; FillDLPUserPolicy then reloads
                // from the database with no filter.
                if (dtProxyReport.Rows.Count > 0)
                {
                    WritetoDatabase(objConnection, dtProxyReport, dtProxyReport.TableName);
                    FillDLPUserPolicy(string.Empty);
                }
                else
                {
                    // An empty run updates the UI directly instead of calling RecordNotAvailable:
                    // it shows the current time, hides the grid and navigator, and shows the
                    // no-object label.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        lblDataCollTimeText.Text = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                        DtGrdAnalyticsReports.Visibility = Visibility.Hidden;
                        stckPanelNavigator.Visibility = Visibility.Hidden;
                        lblNoobject.Visibility = Visibility.Visible;
                    }));
                }
            }
            catch (System.Management.Automation.Remoting.PSRemotingTransportException serr)
            {
                // The transport handler precedes the general one for the same reason as in
                // EnumerateDLPPolicy; both log and return before the finally block runs.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDLPUserPolicy - PSRemotingTransportException ", serr.Message);
                return;
            }
            catch (Exception err)
            {

                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDLPUserPolicy - RunSpaceOpen", err.Message);
                return;
            }
            finally
            {
                // Cleanup has its own try so a close or dispose error is logged rather than
                // leaving the method.
                try
                {
                    // The runspace is opened for this call only, so it is closed with or without
                    // MFA, even when collection failed.
                    if (runspace != null)
                    {
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                    }
                    powerShellInstance.Dispose();
                    powerShellInstance = null;
                }
                catch (Exception err)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateDLPUserPolicy - RunSpaceClose", err.Message);
                }
            }
        }
    }
}
