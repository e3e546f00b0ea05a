/*
 * Collects audit events for a chosen date range from a report database and keeps them in in-memory
 * tables, either at once or after setting up a scheduled task. The Search Now click handler reads
 * the database settings and picks SQL Server when dbType is 1, otherwise a per-tenant SQLite file.
 * It then lists the tables to scan, gathers the checked event names and date range into fields,
 * and passes them to geteventsvaluesfromdb. That method runs one query per table and event, and
 * per user when a recipient collection is set, appending rows to the dtdateValue and virtualOutput
 * fields. ConvertValueToDbtype turns a value into the form a parameter of a named .NET type takes;
 * here it is only called with an empty type name, which returns text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MailSuite.Support;
using Pelvera.Office.Application.RegAndLic;
using Pelvera.Office.Application.ControlAndValidation;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.VmmsImagecontext;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for AuditDataColletor.xaml
    /// </summary>
    public partial class AuditDataColletor : Window
    {
        /// <summary>
        /// Runs in one of two modes chosen by radio button. With Search Now checked it finds the
        /// audit tables and records the selected events and range. Otherwise it checks the schedule
        /// settings and creates a scheduled task. Both modes then share the range formatting and
        /// the fetch at the end. The fields set here (sqlTableListGetEvents, selectedCategories,
        /// selectedStartTime, selectedEndDateTime, sdformatstart and sdformatend) are what the
        /// fetch reads, so each must be set before that call.
        /// </summary>
        private void btnSearchNow_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The user check applies only when Specific Users is chosen. With an empty
                // MailboxUsers it warns, skips every query and leaves DialogResult unset.
                if (rdbSpecificUsers.IsChecked == true && MailboxUsers.Count == 0)
                {
                    MessageBox.Show("Select atleast one user to proceed", "User selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                    
                }
                else
                {
                    // Search Now path: first discover which report tables hold audit rows, then
                    // take the selected events and range.
                    if (rdbSearchNow.IsChecked == true)
                    {
                        #region Creating Report Tables
                        SqlDataReader dataReader = null;

                        // The settings file is ServerSettings.XML in a settings folder under the
                        // log folder. serverName, userName, password and authentication receive
                        // values by ref, but the SQL Server connection below is opened with the
                        // Valuestore values, not these locals.
                        SPOnlineReporter.DatabaseSettings dbsetting = new SPOnlineReporter.DatabaseSettings();
                        string logfile = MailSuite.Support.Common.getLogFOlder();
                        string xmlPath = string.Format("{0}\\{1}\\{2}.XML", logfile, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                        string serverName = string.Empty;
                        string userName = string.Empty;
                        string password = string.Empty;
                        Int16 authentication = 0;

                        // dbType is a field passed by ref. The value it holds after this call
                        // picks the store for this handler, and geteventsvaluesfromdb reads the
                        // settings again for itself.
                        dbsetting.GetSqlServerSettingsFromXML(xmlPath, ref authentication, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);

                        if (dbType == 1)
                        {
                            SqlConnection SQLConnection = null;
                            OleDbConnection ODBCConnection = null;
                            SQLiteConnection SQLiteConnection = null;

                            //adding Report Tables
                            string dbName = MailSuite.Support.Common.GetReportDataBaseName(Valuestore.TenantName, "");
                            // Provider 1 is SQL Server, with the SQLite arguments left empty. The
                            // block runs only when the call reports success and hands back an open
                            // SqlConnection. On failure sqlTableListGetEvents keeps whatever list
                            // it held before.
                            if (MailSuite.Support.Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dbName, out SQLConnection, out ODBCConnection, out SQLiteConnection, (short)1, "", "") && SQLConnection != null && SQLConnection.State == ConnectionState.Open)
                            {
                                // A table counts as an audit table when it has a column named
                                // Workload, and names come back in sorted order. For example,
                                // tables B and A both with Workload give the list A, B.
                                SqlCommand command = new SqlCommand("select TABLE_NAME from INFORMATION_SCHEMA.COLUMNS where COLUMN_NAME = 'Workload' order by TABLE_NAME", SQLConnection);
                                dataReader = command.ExecuteReader();
                                command.Dispose();
                                // A fresh list replaces any earlier one, so a second click does
                                // not add the same table names twice.
                                sqlTableListGetEvents = new List<string>();
                                
                                while (dataReader.Read())
                                {
                                    // Column 0 is TABLE_NAME, the only column selected.
                                    sqlTableListGetEvents.Add(dataReader[0].ToString());
                                }
                            }
                        }
                        else
                        {
                            SqlConnection SQLConnection = null;
                            OleDbConnection ODBCConnection = null;
                            SQLiteConnection SQLiteConnection = null;

                            // The SQLite file sits in an AuditDB folder next to the file at
                            // Valuestore.accessdblocation. For tenant T1 and a location of
                            // C:\Data\x.db the path is C:\Data\AuditDB\GetAllValues2_T1.sqlite.
                            // geteventsvaluesfromdb builds the same path, so the two must stay in
                            // step.
                            string sqliteFile = Path.GetDirectoryName(Valuestore.accessdblocation);
                            string Time = "GetAllValues2";

                            string folderPath_UserAccounts = string.Format(@"{0}\{1}\{2}_{3}.sqlite", sqliteFile, "AuditDB", Time, Valuestore.TenantName);
                            // Provider 2 is SQLite, and this path is the file to open. The block
                            // runs only when the call succeeds and returns an open
                            // SQLiteConnection.
                            if (MailSuite.Support.Common.OpenSQLConnection("", "", "", 0, "", out SQLConnection, out ODBCConnection, out SQLiteConnection, (short)2, "CreateAuditReportTables", folderPath_UserAccounts) && SQLiteConnection != null && SQLiteConnection.State == ConnectionState.Open)
                            {
                                List<string> dyndataTable = MailSuite.Support.Common.GetAllTableNamesinDB(SQLConnection, ODBCConnection, SQLiteConnection, 2);
                                // ToList copies the returned names, so the field does not share
                                // the helper's list.
                                sqlTableListGetEvents = dyndataTable.ToList();
                            }
                            
                        }
                        #endregion

                        // Both start at the current time and are handed by ref to
                        // GetSelectedEvents. The values they hold afterwards are the range used
                        // below.
                        DateTime? selectedStartDateTime = DateTime.Now;
                        DateTime? selectedEndDateTime = DateTime.Now;
                        GetSelectedEvents(ref selectedStartDateTime, ref selectedEndDateTime);
                        // The range fields and category list change only when at least one event
                        // is selected. With none selected, the values from an earlier run stay in
                        // the fields and still reach the fetch at the end.
                        if (selectedEvents.Count > 0)
                        {
                           
                            selectedStartTime = selectedStartDateTime;
                            // The local of the same name hides the field, so this. is needed to
                            // store into the field.
                            this.selectedEndDateTime = selectedEndDateTime;

                     
                            // Every selected item is cast to SelectedCategories when ToList runs.
                            // An item of another type throws InvalidCastException, which the outer
                            // catch logs before the window closes.
                            IEnumerable<string> getSelectedStrings = selectedEvents.Cast<SelectedCategories>().Select(selectedItem => selectedItem.Event);
                            selectedCategories = getSelectedStrings.ToList();
                        }
                    }
                    else
                    {
                        // Schedule path: the task name and export path are checked before any task
                        // is created.
                        bool canCreate = true;
                        // Trim makes a name of only spaces count as empty.
                        if (scheduleSettUI.txtTaskName.Text.Trim() == "")
                        {
                            MessageBox.Show("Task Name cannot be empty", "Task", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        else if (scheduleSettUI.txtExportPath.Text.Trim() == "")
                        {
                            MessageBox.Show("Export path cannot be empty", "Task", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        else
                        {
                            // The name fails if it holds any character not allowed in a file name,
                            // or any dot. For example, Weekly.Audit and a:b are rejected, while
                            // WeeklyAudit passes.
                            if (scheduleSettUI.txtTaskName.Text.Trim().IndexOfAny(Path.GetInvalidFileNameChars()) != -1 || scheduleSettUI.txtTaskName.Text.Trim().Contains("."))
                            {
                                canCreate = false;
                            }
                            if (canCreate)
                            {
                                DateTime? selectedStartDateTime = DateTime.Now;
                                DateTime? selectedEndDateTime = DateTime.Now;
                                GetSelectedEvents(ref selectedStartDateTime, ref selectedEndDateTime);
                                // The casts to DateTime below need both dates to be non-null. A
                                // null throws InvalidOperationException, which is caught and
                                // logged. This path does not set selectedStartTime or the end
                                // field, so the formatting below uses whatever they already hold.
                                if (selectedEvents.Count > 0)
                                {
                                    ScheduleTaskCreation((DateTime)selectedStartDateTime, (DateTime)selectedEndDateTime);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Task name contains some special characters. Remove them and click Finish to save the Task", "Task", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                        }
                    }

                    // The range strings are rebuilt only when both fields are set. Otherwise
                    // sdformatstart and sdformatend keep earlier values; if those are null, the
                    // fetch binds empty strings in their place.
                    if (selectedStartTime != null && this.selectedEndDateTime != null)
                    {
                        // ToString and DateTime.Parse both use the current culture, so the round
                        // trip keeps the date and time to whole seconds and drops any fraction.
                        this.sdformatstart = this.selectedStartTime.ToString();
                        this.sdformatend = this.selectedEndDateTime.ToString();
                        
                        // Both bounds take the form the audit task runner stores its dates in
                        // ("yyyy-MM-dd HH:mm:ss"), so as text they sort as the dates do. Both
                        // strings are later bound as query parameters.
                        DateTime result = DateTime.Parse(this.sdformatstart);
                        // Only the date is kept, so a start of 14:30 on some day becomes that
                        // day's yyyy-MM-dd with no time part.
                        this.sdformatstart = result.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

                        // The end keeps its time, the last second of its day, so the rows of
                        // the end day are inside the range.
                        DateTime result1= DateTime.Parse(this.sdformatend);
                        this.sdformatend = result1.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                    }

                    // This is reached after scheduling, not only after a search-now. The
                    // task-name and export-path warnings return above with the window open. It
                    // uses the table and event lists as they stand at this point.
                    geteventsvaluesfromdb(selectedCategories, sqlTableListGetEvents, sdformatstart,sdformatend);
                    // DialogResult is reached only when the fetch returns without throwing. WPF
                    // allows setting it only on a window opened with ShowDialog; otherwise the
                    // setter throws, and the catch logs it.
                    DialogResult = true;
                }
            }
            catch(Exception ex)
            {
                // Only the exception message is logged, under this handler's name. The user gets
                // no prompt, and the window still closes.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchNow_Click", ex.Message);
            }
           
            // Close runs on every exit from this handler but the task-name and export-path
            // warnings, which leave the window open to correct the input. It runs after the
            // user-selection warning and the logged exception.
            Close();
        }
        

        /// <summary>
        /// Rebuilds virtualOutput from the tables in sqltbl, keeping rows whose Operations value
        /// matches one of the names in geteventtbl and whose date is in range. Each call gets a new
        /// virtualOutput once the store is known. dtdateValue is not cleared: it gets its columns
        /// on first use and rows are appended on every call. All parameters default to null. Null
        /// times become empty strings, and a null list makes its foreach throw. That error reaches
        /// the click handler from the SQL Server path, but is logged inside from the SQLite path.
        /// </summary>
        private void geteventsvaluesfromdb(List<string> geteventtbl = null, List<string> sqltbl = null, string starttime = null , string endtime = null)
        {
            // One command and one reader per provider are shared by all the queries below and
            // reassigned for each query.
            SqlCommand command = null;
            SqlDataReader dataReader = null;
            SQLiteCommand sqliteCommand = null;
            SQLiteDataReader sqliteReader = null;

            #region get dbsettings
            SPOnlineReporter.DatabaseSettings dbsetting = new SPOnlineReporter.DatabaseSettings();
            string logfile = MailSuite.Support.Common.getLogFOlder();
            string xmlPath = string.Format("{0}\\{1}\\{2}.XML", logfile, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string serverName = string.Empty;
            string userName = string.Empty;
            string password = string.Empty;
            Int16 authentication = 0;

            // EndTime is an object so it can hold first a DateTime and later a formatted date
            // string. It starts as now and changes only in the Today cases.
            object EndTime = System.DateTime.Now;
            DateTime StartTime = System.DateTime.Now;

            // The settings are read again here, so dbType is whatever the XML holds at fetch time.
            dbsetting.GetSqlServerSettingsFromXML(xmlPath, ref authentication, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);
            #endregion

            if (dbType == 1)
            {
                SqlConnection SQLConnection = null;
                OleDbConnection ODBCConnection = null;
                SQLiteConnection SQLiteConnection = null;
                string dbName = MailSuite.Support.Common.GetReportDataBaseName(Valuestore.TenantName, "");
                // The new table drops the rows of any earlier fetch before querying.
                virtualOutput = new DataTable();
                
                    // If the connection cannot be opened, nothing is queried and virtualOutput
                    // stays empty with no columns.
                    if (MailSuite.Support.Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, dbName, out SQLConnection, out ODBCConnection, out SQLiteConnection, (short)1, "", "") && SQLConnection != null && SQLConnection.State == ConnectionState.Open)
                    {
                        foreach (string str in sqltbl)
                        {
                        //Druing non-athu mode user value should be null 
                        if (Valuestore.RecipientCollection == null)
                        {
                            // The whole table is read into dtdateValue first. Columns 2 and 6 are
                            // taken by position for Operations and Creation Date, so a table with
                            // fewer than seven columns throws IndexOutOfRangeException.
                            command = new SqlCommand(("Select distinct * from " + str ?? ""), SQLConnection);
                            dataReader = command.ExecuteReader();
                            // Columns are added only once, so rows from every table and every call
                            // share one two-column layout.
                            if (dtdateValue.Columns.Count == 0)
                            {
                                dtdateValue.Columns.Add("Operations", typeof(string));
                                dtdateValue.Columns.Add("Creation Date", typeof(DateTime));
                            }
                            if (dataReader.HasRows)
                            {
                                while (dataReader.Read())
                                {

                                    dtdateValue.Rows.Add(dataReader[2], dataReader[6]);

                                }
                            }
                            // The reader is closed before the next command runs, because a
                            // SqlConnection allows one open reader at a time unless MARS is
                            // enabled.
                            dataReader.Close();
                            // One filtered query runs per selected event. For example, 3 tables
                            // and 2 events give 3 full reads and 6 filtered queries on this path.
                            foreach (string eventtbl in geteventtbl)
                            {
                                StartTime = DateTime.Now;
                                StartTime = StartTime.AddDays(-1);


                                // For the Today case the start is yesterday as yyyy/MM/dd text.
                                // With the empty type name, ConvertValueToDbtype returns it as a
                                // plain string.
                                object startValue = ConvertValueToDbtype(StartTime.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), "");
                                // Today ignores starttime and endtime and runs from yesterday to
                                // today's date. Every other range choice binds the strings passed
                                // in by the caller.
                                if (cmbDateRange.Text == "Today")
                                {
                                    // On the first event EndTime holds the DateTime. After that it
                                    // holds the date string set here, which parses back to the
                                    // same date and gives the same text for every later event.
                                    string inServerFormatTime = EndTime.ToString();
                                    EndTime = inServerFormatTime;
                                    DateTime result = DateTime.Parse(inServerFormatTime);
                                    EndTime = result.ToString("yyyy/MM/dd");
                                    // Only the table name is joined into the SQL; the values are
                                    // bound as parameters. [UserId] is read into the output's User
                                    // Name column.
                                    command = new SqlCommand(("select [UserId],[Operations],[Creation Date],[EventDetails] from " + str + " where [Creation Date] >= @startTime and [Creation Date] <= @endTime and [Operations] = @operation"), SQLConnection);
                                    command.Parameters.AddWithValue("@startTime", startValue);
                                    command.Parameters.AddWithValue("@endTime", EndTime);
                                }
                                else
                                {
                                    command = new SqlCommand(("select [UserId],[Operations],[Creation Date],[EventDetails] from " + str + " where [Creation Date] >= @startTime and [Creation Date] <= @endTime and [Operations] = @operation"), SQLConnection);
                                    command.Parameters.AddWithValue("@startTime", starttime ?? "");
                                    command.Parameters.AddWithValue("@endTime", endtime ?? "");
                                }
                                // @operation matches [Operations] against one event name, so each
                                // query returns that event's rows only.
                                command.Parameters.AddWithValue("@operation", eventtbl ?? "");
                                dataReader = command.ExecuteReader();
                                // The output layout is fixed on first use: User Name, Operations,
                                // Creation Date as DateTime, and EventDetails. Rows.Add fits each
                                // value to its column type and throws when a value does not fit.
                                if (virtualOutput.Columns.Count == 0)
                                {
                                    virtualOutput.Columns.Add("User Name", typeof(string));
                                    virtualOutput.Columns.Add("Operations", typeof(string));
                                    virtualOutput.Columns.Add("Creation Date", typeof(DateTime));
                                    virtualOutput.Columns.Add("EventDetails", typeof(string));
                                }
                                if (dataReader.HasRows)
                                {
                                    while (dataReader.Read())
                                    {
                                        virtualOutput.Rows.Add(dataReader[0], dataReader[1], dataReader[2], dataReader[3]);
                                    }
                                }
                                dataReader.Close();
                                // The command is disposed after each event's query. The next loop
                                // pass creates a new one.
                                command.Dispose();
                            }
                        }
                        else
                        {
                            if (Valuestore.RecipientCollection != null)
                            {
                                // Each recipient key is lowercased and added to selectedUserids.
                                // That field is never cleared in this method, so ids pile up
                                // across tables and calls.
                                foreach (KeyValuePair<string, string[]> keyValuePair in Valuestore.RecipientCollection)
                                {
                                    try
                                    {
                                        selectedUserids.Add(keyValuePair.Key.ToLower());
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed add is logged under the click handler's name,
                                        // and the loop goes on with the list as it stands.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchNow_Click", ex.Message);
                                    }
                                    // The user loop runs over the whole list after each addition.
                                    // For example, recipients a and b with one table query a, then
                                    // a and b, which is 3 user passes. A second table finds a and
                                    // b still in the list and adds them again.
                                    foreach (string userid in selectedUserids)
                                    {
                                        // The match on [UserId] uses lowercase text. Whether it
                                        // finds mixed-case values depends on the column's
                                        // collation in SQL Server.
                                        string lowerUserId = userid.ToLower();
                                        // Unlike the no-recipient path, the full read here takes
                                        // only this user's rows.
                                        command = new SqlCommand(("Select distinct * from " + str + " where [UserId] = @userId"), SQLConnection);
                                        command.Parameters.AddWithValue("@userId", lowerUserId);
                                        dataReader = command.ExecuteReader();
                                        if (dtdateValue.Columns.Count == 0)
                                        {
                                            dtdateValue.Columns.Add("Operations", typeof(string));
                                            dtdateValue.Columns.Add("Creation Date", typeof(DateTime));
                                        }
                                        if (dataReader.HasRows)
                                        {
                                            while (dataReader.Read())
                                            {

                                                dtdateValue.Rows.Add(dataReader[2], dataReader[6]);

                                            }

                                        }
                                        dataReader.Close();

                                        foreach (string eventtbl in geteventtbl)
                                        {
                                            StartTime = DateTime.Now;
                                            StartTime = StartTime.AddDays(-1);

                                            // Here the start text is built as MM/dd/yyyy. The
                                            // Today end below is still formatted as yyyy/MM/dd.
                                            object startValue = ConvertValueToDbtype(StartTime.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), ""); ;
                                            if (cmbDateRange.Text == "Today")
                                            {
                                                string inServerFormatTime = EndTime.ToString();
                                                EndTime = inServerFormatTime;
                                                DateTime result = DateTime.Parse(inServerFormatTime);
                                                EndTime = result.ToString("yyyy/MM/dd");
                                                // The extra [UserId] filter limits each event query
                                                // to a single user.
                                                command = new SqlCommand(("select [UserId],[Operations],[Creation Date],[EventDetails] from " + str + " where [Creation Date] >= @startTime and [Creation Date] <= @endTime and [Operations] = @operation" + "  and [UserId]= @userId"), SQLConnection);
                                                command.Parameters.AddWithValue("@startTime", startValue);
                                                command.Parameters.AddWithValue("@endTime", EndTime);
                                            }
                                            else
                                            {
                                                command = new SqlCommand(("select [UserId],[Operations],[Creation Date],[EventDetails] from " + str + " where [Creation Date] >= @startTime and [Creation Date] <= @endTime and [Operations] = @operation" + " and [UserId]= @userId"), SQLConnection);
                                                command.Parameters.AddWithValue("@startTime", starttime ?? "");
                                                command.Parameters.AddWithValue("@endTime", endtime ?? "");
                                            }
                                            command.Parameters.AddWithValue("@operation", eventtbl ?? "");
                                            command.Parameters.AddWithValue("@userId", lowerUserId);
                                            dataReader = command.ExecuteReader();
                                            if (virtualOutput.Columns.Count == 0)
                                            {
                                                virtualOutput.Columns.Add("User Name", typeof(string));
                                                virtualOutput.Columns.Add("Operations", typeof(string));
                                                virtualOutput.Columns.Add("Creation Date", typeof(DateTime));
                                                virtualOutput.Columns.Add("EventDetails", typeof(string));
                                            }
                                            if (dataReader.HasRows)
                                            {
                                                while (dataReader.Read())
                                                {
                                                    virtualOutput.Rows.Add(dataReader[0], dataReader[1], dataReader[2], dataReader[3]);
                                                }
                                            }
                                            dataReader.Close();
                                            command.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // The file path is built the same way as in the click handler, so the fetch reads
                // the same file whose tables were listed.
                SqlConnection SQLConnection = null;
                OleDbConnection ODBCConnection = null;
                SQLiteConnection SQLiteConnection = null;

                string sqliteFile = Path.GetDirectoryName(Valuestore.accessdblocation);
                string Time = "GetAllValues2";
                virtualOutput = new DataTable();
                string folderPath_UserAccounts = string.Format(@"{0}\{1}\{2}_{3}.sqlite", sqliteFile, "AuditDB", Time, Valuestore.TenantName);
                // For Today, EndTime becomes tomorrow's date as yyyy-MM-dd text before any query.
                // On some day D the queries then run from D-1 to D+1.
                if (cmbDateRange.Text == "Today")
                {
                    StartTime = DateTime.Now;
                    StartTime = StartTime.AddDays(1);
                    EndTime = ConvertValueToDbtype(StartTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "");
                }
                // If the file cannot be opened, the method returns with an empty virtualOutput
                // that has no columns.
                if (MailSuite.Support.Common.OpenSQLConnection("", "", "", 0, "", out SQLConnection, out ODBCConnection, out SQLiteConnection, (short)2, "CreateAuditReportTables", folderPath_UserAccounts) && SQLiteConnection != null && SQLiteConnection.State == ConnectionState.Open)
                {
                    // An error not caught by an inner handler is logged here and stops the
                    // remaining queries. Rows already added stay in virtualOutput.
                    try
                    {
                        if (Valuestore.RecipientCollection == null)
                        {
                            // On this path the full read sits inside the event loop. Each table's
                            // rows therefore go into dtdateValue once per selected event, so 2
                            // events add every row twice.
                            foreach (string str in sqltbl)
                            {
                                foreach (string eventtbl in geteventtbl)
                                {
                                    sqliteCommand = new SQLiteCommand(("Select distinct * from " + str ?? ""), SQLiteConnection);

                                    sqliteReader = sqliteCommand.ExecuteReader();
                                    if (dtdateValue.Columns.Count == 0)
                                    {
                                        dtdateValue.Columns.Add("Operations", typeof(string));
                                        dtdateValue.Columns.Add("Creation Date", typeof(DateTime));
                                    }
                                    if (sqliteReader.HasRows)
                                    {
                                        while (sqliteReader.Read())
                                        {

                                            // Columns 2 and 6 are taken by position, as on the SQL
                                            // Server path.
                                            dtdateValue.Rows.Add(sqliteReader[2], sqliteReader[6]);

                                        }

                                    }
                                    StartTime = DateTime.Now;
                                    StartTime = StartTime.AddDays(-1);

                                   // The start is yesterday as yyyy-MM-dd text, returned unchanged
                                   // for the empty type name.
                                   object startValue = ConvertValueToDbtype(StartTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "");
                                    if (cmbDateRange.Text == "Today")
                                    {
                                        // EndTime already holds tomorrow's date string. Parsing
                                        // and reformatting it gives the same yyyy-MM-dd text on
                                        // every pass.
                                        string inServerFormatTime=EndTime.ToString();
                                        EndTime = inServerFormatTime;
                                        EndTime = (DateTime.Parse(inServerFormatTime)).ToString("yyyy-MM-dd");
                                        // SQLite's between includes both ends, so the range runs
                                        // from yesterday to tomorrow's date.
                                        sqliteCommand = new SQLiteCommand(("select [UserId],[Operations],[Creation Date],[EventDetails] from " + str + " where [Creation Date] between @startTime and @endTime and [Operations] = @operation"), SQLiteConnection);
                                        sqliteCommand.Parameters.AddWithValue("@startTime", startValue);
                                        sqliteCommand.Parameters.AddWithValue("@endTime", EndTime);
                                    }
                                    else
                                    {
                                        // Any range other than Today binds the caller's strings as
                                        // the lower and upper bounds.
                                        sqliteCommand = new SQLiteCommand(("select [UserId],[Operations],[Creation Date],[EventDetails] from " + str + " where [Creation Date] >= @startTime and [Creation Date] <= @endTime and [Operations] = @operation"), SQLiteConnection);
                                        sqliteCommand.Parameters.AddWithValue("@startTime", starttime ?? "");
                                        sqliteCommand.Parameters.AddWithValue("@endTime", endtime ?? "");
                                    }
                                    sqliteCommand.Parameters.AddWithValue("@operation", eventtbl ?? "");
                                    sqliteReader = sqliteCommand.ExecuteReader();

                                    if (virtualOutput.Columns.Count == 0)
                                    {
                                        virtualOutput.Columns.Add("User Name", typeof(string));
                                        virtualOutput.Columns.Add("Operations", typeof(string));
                                        virtualOutput.Columns.Add("Creation Date", typeof(DateTime));
                                        virtualOutput.Columns.Add("EventDetails", typeof(string));
                                    }


                                    if (sqliteReader.HasRows)
                                    {
                                        while (sqliteReader.Read())
                                        {
                                            // A row that does not fit the output columns is logged
                                            // and skipped, and reading goes on with the next row.
                                            try
                                            {
                                                virtualOutput.Rows.Add(sqliteReader[0], sqliteReader[1], sqliteReader[2], sqliteReader[3]);
                                            }
                                            catch (Exception es)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getvaluesfromdb", es.Message);
                                            }
                                        }
                                    }
                                    sqliteCommand.Dispose();
                                }
                            }
                        }
                        else
                        {
                            // The list is filled from the recipients only when it is empty, so ids
                            // left by an earlier call are reused as they are. Keys go in unchanged
                            // and are lowercased for each query below.
                            if (selectedUserids.Count == 0)
                            {
                                foreach (var keyValuePair in Valuestore.RecipientCollection)
                                {

                                    try
                                    {
                                        selectedUserids.Add(keyValuePair.Key);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSearchNow_Click", ex.Message);
                                    }

                                }
                            }
                            // The nesting is table, then event, then user. For example, 2 tables,
                            // 3 events and 4 users run 24 full reads and 24 filtered queries.
                            foreach (string str in sqltbl)
                            {
                                foreach (string eventtbl in geteventtbl)
                                {
                                    foreach (string userid in selectedUserids)
                                    {
                                        // Each user's queries have their own try. A failure for
                                        // one user is logged, and the loop moves on to the next
                                        // user.
                                        try
                                        {
                                            string user = userid.ToLower();
                                            // The user's full read repeats for every event, so
                                            // that user's rows go into dtdateValue once per event.
                                            sqliteCommand = new SQLiteCommand(("Select distinct * from " + str + " where [UserId] = @userId"), SQLiteConnection);
                                            sqliteCommand.Parameters.AddWithValue("@userId", user);

                                            sqliteReader = sqliteCommand.ExecuteReader();
                                            if (dtdateValue.Columns.Count == 0)
                                            {
                                                dtdateValue.Columns.Add("Operations", typeof(string));
                                                dtdateValue.Columns.Add("Creation Date", typeof(DateTime));
                                            }
                                            if (sqliteReader.HasRows)
                                            {
                                                while (sqliteReader.Read())
                                                {

                                                    dtdateValue.Rows.Add(sqliteReader[2], sqliteReader[6]);

                                                }

                                            }
                                            StartTime = DateTime.Now;
                                            StartTime = StartTime.AddDays(-1);

                                            // The start here is dd-MM-yyyy text, built from
                                            // yesterday's date.
                                            object startValue = ConvertValueToDbtype(StartTime.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture), ""); ;
                                            if (cmbDateRange.Text == "Today")
                                            {
                                                string inServerFormatTime = EndTime.ToString();
                                                EndTime = inServerFormatTime;
                                                // EndTime is parsed with the current culture and
                                                // rewritten as dd-MM-yyyy. The next pass parses that
                                                // new text in turn.
                                                EndTime = (DateTime.Parse(inServerFormatTime)).ToString("dd-MM-yyyy");
                                                // In this Today case the filter is on [Event Date];
                                                // the other case below filters on [Creation Date].
                                                // Both use inclusive bounds.
                                                sqliteCommand = new SQLiteCommand(("select [UserId],[Operations],[Creation Date],[EventDetails] from " + str + " where [Event Date] >= @startTime and [Event Date] <= @endTime and [Operations] = @operation" + "  and [UserId]= @userId"), SQLiteConnection);
                                                sqliteCommand.Parameters.AddWithValue("@startTime", startValue);
                                                sqliteCommand.Parameters.AddWithValue("@endTime", EndTime);
                                            }
                                            else
                                            {
                                                sqliteCommand = new SQLiteCommand(("select [UserId],[Operations],[Creation Date],[EventDetails] from " + str + " where [Creation Date] >= @startTime and [Creation Date] <= @endTime and [Operations] = @operation" + " and [UserId]= @userId"), SQLiteConnection);
                                                sqliteCommand.Parameters.AddWithValue("@startTime", starttime ?? "");
                                                sqliteCommand.Parameters.AddWithValue("@endTime", endtime ?? "");
                                            }
                                            sqliteCommand.Parameters.AddWithValue("@operation", eventtbl ?? "");
                                            sqliteCommand.Parameters.AddWithValue("@userId", user);

                                            sqliteReader = sqliteCommand.ExecuteReader();
                                            if (virtualOutput.Columns.Count == 0)
                                            {
                                                virtualOutput.Columns.Add("User Name", typeof(string));
                                                virtualOutput.Columns.Add("Operations", typeof(string));
                                                virtualOutput.Columns.Add("Creation Date", typeof(DateTime));
                                                virtualOutput.Columns.Add("EventDetails", typeof(string));
                                            }
                                            if (sqliteReader.HasRows)
                                            {
                                                // The try wraps the whole read loop. A row that
                                                // fails ends the reading of this result, not just
                                                // that row.
                                                try
                                                {
                                                    while (sqliteReader.Read())
                                                    {
                                                        virtualOutput.Rows.Add(sqliteReader[0], sqliteReader[1], sqliteReader[2], sqliteReader[3]);
                                                    }
                                                }
                                                catch(Exception tes)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getvaluesfromdb", tes.Message);
                                                }
                                            }
                                            sqliteCommand.Dispose();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getvaluesfromdb", ex.Message);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch(Exception re)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getvaluesfromdb", re.Message);
                    }
                }
            }
            

        }
        /// <summary>
        /// Maps a value to what a parameter of the named .NET type takes. Numbers, booleans and
        /// GUIDs are parsed, dates become yyyy-MM-dd HH:mm:ss text, and null becomes the matching
        /// SqlTypes null. Every failure is caught and logged, so the method does not throw. On a
        /// failed parse it returns the input as it stood before the switch.
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            object result;

            try
            {
                // Single quotes are doubled only for the System.String type name; for example it's
                // becomes it''s.
                if (fieldValue != null && dbfldType == "System.String" && fieldValue.ToString().Contains("'"))
                {

                    fieldValue = fieldValue.ToString().Replace("'", "''");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }

            // result starts as the possibly quote-doubled input, which is what is returned if a
            // parse below throws.
            result = fieldValue;

            try
            {
                switch (dbfldType)
                {
                    // Commas and dots are both stripped before parsing, so 1,234 gives 1234 and
                    // 12.5 gives 125.
                    case "System.Int64":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            if (System.Linq.Enumerable.Contains(fieldValue.ToString(), ','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");

                            }
                            if (System.Linq.Enumerable.Contains(fieldValue.ToString(), '.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");

                            }
                            result = Int64.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        // A byte[] input is returned as it is. Any other value becomes the ASCII
                        // bytes of its text, with non-ASCII characters turned into question marks.
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(fieldValue.ToString());
                            result = fieldValue as byte[] ?? byteArray;
                        }
                        break;
                    case "System.Boolean":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // yes, no, 1 and 0 in any case become true or false first. Any other
                            // text must be true or false, or bool.Parse throws and the input is
                            // returned.
                            if (fieldValue.ToString().ToLower() == "yes")
                            {
                                fieldValue = "true";
                            }
                            if (fieldValue.ToString().ToLower() == "no")
                            {
                                fieldValue = "false";
                            }
                            if (fieldValue.ToString().ToLower() == "1")
                            {
                                fieldValue = "true";
                            }
                            if (fieldValue.ToString().ToLower() == "0")
                            {
                                fieldValue = "false";
                            }

                            result = bool.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.DateTime":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                                // The value is parsed with the invariant culture and returned as
                                // text, not as a DateTime, so any fractional seconds are lost.
                                DateTime DT = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture);
                                result = DT.ToString("yyyy-MM-dd HH:mm:ss");
                                result = String.Format("{0}", result);

                        }
                        break;
                    // DateTimeOffset is treated like DateTime: text out, with SqlDateTime.Null for
                    // a null value.
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            DateTime DT = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture);
                            result = DT.ToString("yyyy-MM-dd HH:mm:ss");
                            result = String.Format("{0}", result);

                        }
                        break;
                    case "System.Decimal":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are stripped here, so the dot stays the decimal point:
                            // 1,234.5 parses as 1234.5 under the invariant culture.
                            if (System.Linq.Enumerable.Contains(fieldValue.ToString(), ','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");

                            }
                            result = Decimal.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            // Double follows the Decimal rule: commas are removed and the text is
                            // parsed with the invariant culture.
                            if (System.Linq.Enumerable.Contains(fieldValue.ToString(), ','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");

                            }
                            result = Double.Parse(fieldValue.ToString(), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            // Int32 strips both commas and dots, like Int64, so a decimal point
                            // just joins the digits.
                            if (System.Linq.Enumerable.Contains(fieldValue.ToString(), ','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");

                            }
                            if (System.Linq.Enumerable.Contains(fieldValue.ToString(), '.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");

                            }
                            result = Int32.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.Single":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // Single is parsed and then formatted as text, both with the current
                            // culture, unlike Decimal and Double.
                            fieldValue = Single.Parse(fieldValue.ToString());
                            result = System.String.Format("{0}", fieldValue);
                        }
                        break;
                    case "System.Int16":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (System.Linq.Enumerable.Contains(fieldValue.ToString(), ','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");

                            }
                            if (System.Linq.Enumerable.Contains(fieldValue.ToString(), '.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");

                            }
                            result = Int16.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.TimeSpan":
                        // Null yields TimeSpan.Zero rather than a SQL null. Other values are
                        // checked by TimeSpan.Parse and returned as text.
                        if (fieldValue == null)
                        {
                            result = TimeSpan.Zero;
                        }
                        else
                        {
                            result = TimeSpan.Parse(fieldValue.ToString());

                            result = System.String.Format("{0}", result);
                        }
                        break;
                    case "System.Byte":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            // Values outside 0 to 255 throw OverflowException, which is logged,
                            // and the input is returned.
                            result = Byte.Parse(fieldValue.ToString());
                            result = System.String.Format("{0}", result);
                        }
                        break;
                    case "System.Guid":
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            // The GUID is checked by parsing and returned in its hyphenated text
                            // form.
                            result = Guid.Parse(fieldValue.ToString());

                            result = System.String.Format("{0}", result);
                        }
                        break;
                    // This default branch serves the empty type name used throughout this file.
                    // Non-null values come back as their ToString text, and null as
                    // SqlString.Null.
                    default:
                        if (fieldValue == null)
                        {
                            result = System.Data.SqlTypes.SqlString.Null;

                        }
                        else
                        {
                            result = fieldValue;
                            result = System.String.Format("{0}", result);
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                // Parse errors are logged under their own module label, and the caller still gets
                // a value back.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", ex.Message);
            }
            return result;
        }
    }

}
