/*
 * Collects audit log events into a report database and, for other report categories, picks the
 * stored tables a report is built from. For event query reports, CollectAuditData walks each
 * workload, then each day from a start date up to endDate, then each hour of that day. It sends
 * one RequiredProperties per hour into a dataflow pipeline, which HandleResourceAsync (reached
 * through MoveForward) drains by fetching that hour's records and writing them to SQL Server or
 * SQLite. The pipeline is rebuilt by CreateProcessingPipeline at the start of each day and
 * completed and awaited by LoadHistoryAsync at the end of it, so days run one after another while
 * the hours within a day may overlap. The methods share form fields such as RunOnce, fromDate,
 * endDate, pendingCount and selectedWorkloads.
 */
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using MailSuite.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPOnlineReporter;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Security;
using IxneVio.Audit;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using ZalvaVik;
using ErrorLogWriter = Pelvera.Office.Application.Logging.ErrorLog;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AuditTaskRunner
{
    public partial class AuditTaskRunner : Form
    {
        #region Methods

        /// <summary>
        /// Updates the total count of processed events found in audit log.
        /// </summary>
        void UpdateTotalLabel()
        {
            // Any failure while setting the label text is only logged, so a status refresh never
            // stops the caller.
            try
            {
                // pendingCount is displayed as it is at this moment.
                elapsedLabel.Text = String.Format("Total number of events processed: {0}", pendingCount);
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "ExecuteCmdlet", ex.Message);
                // The second entry adds the inner exception's message, or an empty string when
                // there is none.
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "ExecuteCmdlet", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }


        /// <summary>
        /// Collect Audit Data in Database
        /// </summary>
        async Task CollectAuditData()
        {
            // Filled by the settings read below and then used to pick the database type for table
            // creation; it stays 0 if that read never sets it.
            short dbType = 0;

            try
            {
                // Only this category fetches new audit events. Every other category skips fetching
                // and builds its report from tables already in the database.
                if (taskDetails.ReportCategoryHeader == "Event query report")
                {
                    selectedCategories.Clear();

                    try
                    {
                        lastUpdated = DateTime.Now;
                        SPOnlineReporter.DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();
                        // Read settings from the server settings xml file.
                        String settingsFilePath = Common.getLogFOlder();
                        string serversettingsFilePath = string.Format(@"{0}\{1}\{2}.XML", settingsFilePath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                        string serverInstance = string.Empty, serverUsername = string.Empty;
                        string serverPassword = string.Empty;
                        Int16 encrypted = 0;
                        // The returned object is a connection whose concrete type depends on
                        // dbType. This branch needs only dbType, so the connection is closed
                        // straight away below.
                        object commandFromDB = databaseSettings.GetSqlServerSettingsFromXML(serversettingsFilePath, ref encrypted, ref serverInstance, ref serverUsername, ref serverPassword, ref dbType, Valuestore.TenantName);

                        try
                        {
                            // The cast must match dbType: a SQL Server type means SqlConnection,
                            // and any other value is treated as SQLite.
                            if (dbType == (short)DataSource.SqlServer)      // get SQl server connection type
                            {

                                SqlConnection cmdFromDB = (SqlConnection)commandFromDB;
                                if (cmdFromDB.State == ConnectionState.Open)
                                    cmdFromDB.Close();
                            }
                            else
                            {
                                SQLiteConnection cmdFromDB = (SQLiteConnection)commandFromDB;
                                if (cmdFromDB.State == ConnectionState.Open)
                                    cmdFromDB.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed cast or close is logged and collection goes on, because
                            // dbType has already been read.
                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "collectauditdate - getdbtype", ex.Message);
                        }

                        // Runs before the workload loop so that TryGetMaxDate can report a last
                        // collected date for each workload.
                        LoadCollectedMaxDates();

                        #region Get the users to collect audidt records
                        if (Valuestore.RecipientCollection != null)
                        {
                            // Only the keys of the recipient collection are kept, as user ids. The
                            // string arrays are not read here.
                            foreach (KeyValuePair<string, string[]> recipient in Valuestore.RecipientCollection)
                            {
                                try
                                {
                                    selectedUserids.Add(recipient.Key);
                                }
                                catch (Exception ex)
                                {
                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "btnSearchNow_Click", ex.Message);
                                }
                            }
                        }
                        #endregion
                        // Nothing is collected unless a stored profile exists for the task's user,
                        // because the credentials for the audit queries come from that profile.
                        if (ProfileManagerBase.IsProfileExist(taskDetails.UserName))
                        {
                            NetworkCredential networkCreds = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(taskDetails.UserName);
                            // Without MFA, the profile password is copied one character at a time
                            // into the securePassword field to build a PowerShell credential.
                            if (!MailSuite.Support.Valuestore.UseMFA)
                            {
                                foreach (char c in networkCreds.Password)
                                {
                                    securePassword.AppendChar(c);
                                }
                                PSCredential creds = new PSCredential(networkCreds.UserName, securePassword);
                            }
                            // When no tenant is set yet, the task's tenant is used, so the
                            // database name and later settings reads have a tenant to work with.
                            if (String.IsNullOrEmpty(Valuestore.TenantName))
                            {
                                Valuestore.TenantName = taskDetails.TenantName;
                            }
                            var dbName = Common.GetReportDataBaseName(Valuestore.TenantName, "");

                            #region collectauditdata part

                            try
                            {
                                // RunOnce blocks collection here and is checked again for each
                                // workload, each day and each hour. Setting it while a run is
                                // going stops new work at the next of these checks.
                                if (!RunOnce)
                                {
                                    #region  WriteToDB

                                    DateTime file_StartTime = DateTime.Now;

                                    file_StartTime = file_StartTime.AddDays(-7);
                                    // Clamps the start to no earlier than seven days ago. For
                                    // example, with fromDate ten days back it becomes now minus
                                    // seven days. A fromDate exactly at the limit is also reset,
                                    // to a fresh DateTime.Now minus seven days.
                                    if (fromDate <= file_StartTime)
                                    {
                                        #region Limit the start date to the last seven days

                                        file_StartTime = DateTime.Now;
                                        file_StartTime = file_StartTime.AddDays(-7);
                                        fromDate = file_StartTime;
                                        #endregion
                                    }

                                    // processStart and the 1-based loadStart are passed to
                                    // StartAuditSubscription, and loadStart is also stamped on
                                    // every hourly request so that errors can be tied to a
                                    // workload.
                                    DateTime processStart = DateTime.Now;
                                    int loadStart = 1;

                                    // Logged for diagnosis only, since hourly requests may run in
                                    // parallel inside the pipeline.
                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "Diag - Processor Count", Environment.ProcessorCount);

                                    foreach (string load in workloadCollection)
                                    {
                                        try
                                        {


                                            // The label belongs to the UI thread. When this code
                                            // runs on another thread, the update is marshalled
                                            // through Invoke.
                                            if (InvokeRequired)
                                                Invoke(new MethodInvoker(delegate
                                                {
                                                    categoryValueLabel.Text = GetWorkloadName(load);
                                                }));
                                            else
                                                categoryValueLabel.Text = GetWorkloadName(load);

                                            // Rechecked per workload, so setting RunOnce during a
                                            // run skips the workloads that remain.
                                            if (RunOnce)
                                                continue;

                                            // Get the last collected date for the workload
                                            // If found, DtTemp value gets updated
                                            DateTime DtTemp = DateTime.Now;
                                            // When the database already holds events for this
                                            // workload, collection restarts at the start of the
                                            // latest collected day. That day is fetched again in
                                            // full; its rows already stored are skipped.
                                            bool isDate = TryGetMaxDate(load, ref DtTemp);

                                            // Starts with the current time only as a placeholder.
                                            // One of the two branches below always replaces it
                                            // with midnight of a date.
                                            DateTime dayStart;
                                            dayStart = DateTime.Now;
                                            if (isDate)
                                            {
                                                dayStart = DtTemp.Date;
                                            }
                                            else
                                            {
                                                // With no stored events, collection starts at
                                                // midnight of fromDate, which was clamped above to
                                                // at most seven days back.
                                                dayStart = fromDate.Value.Date;
                                            }

                                            // Get table name for the current workload
                                            string tempTable = load;
                                            string workloadTrim = string.Empty;
                                            // Passed empty to CreateReportTables, so the columns
                                            // of the table are not set from here.
                                            List<ColumnsToCreate> columns = new List<ColumnsToCreate>();

                                            // Builds the table name from the workload id.
                                            // "DLP.All" becomes "DlpAlltbl". Otherwise the text
                                            // after the last dot is used, so "Audit.SharePoint"
                                            // gives "SharePointtbl". A name with no dot is kept
                                            // whole, because LastIndexOf returns -1 and the
                                            // substring starts at 0.
                                            if(tempTable == "DLP.All")
                                            {
                                                tempTable = "DlpAll";
                                                workloadTrim = tempTable + "tbl";
                                            }
                                            else
                                            {
                                                string workloadName = tempTable.Substring(tempTable.LastIndexOf(".") + 1);
                                                workloadTrim = workloadName + "tbl";
                                            }
                                            // The table is ensured before any day is sent, so the
                                            // hourly writers have a table to fill.
                                            CreateReportTables(dbType, columns, workloadTrim);

                                            // Each day up to the end date
                                            foreach (DateTime currentDay in EachDay(dayStart, endDate.Value))
                                            {
                                                try
                                                {
                                                    // Checked per day, so setting RunOnce partway
                                                    // through a workload skips its remaining days.
                                                    if (!RunOnce)
                                                    {
                                                        #region MyRegion
                                                        int workLoadCount = workloadCollection.Count;
                                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "WorkLoad -TotalCount", workLoadCount);
                                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "Current-Day", currentDay);
                                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "Eachday", dayStart);
                                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "Eachday", endDate.Value);
                                                        // Called once per day, not once per workload,
                                                        // together with the per-day log entries around it.
                                                        StartAuditSubscription(load, processStart, workLoadCount, loadStart);
                                                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "Current-WorkLoad", load);
                                                        // A fresh pipeline is needed every day.
                                                        // LoadHistoryAsync completes the blocks at the end
                                                        // of the previous day, and a completed dataflow
                                                        // block accepts no further messages.
                                                        CreateProcessingPipeline();
                                                        #endregion
                                                        #region Each day -> each hr

                                                        // Retrieve audit log records for each hour of each day
                                                        for (int hourCycle = 0; hourCycle <= 23; hourCycle++)
                                                        {
                                                            try
                                                            {
                                                                RequiredProperties objResource = new RequiredProperties();
                                                                // CurrentDate selects the day being fetched.
                                                                // DtToProcess always carries the first day of the
                                                                // run, and HandleResourceAsync uses it only for the
                                                                // range text.
                                                                objResource.CurrentDate = currentDay.Date;
                                                                objResource.DtToProcess = dayStart;
                                                                objResource.HoursCycle = hourCycle;
                                                                objResource.Load = load;
                                                                objResource.LoadStart = loadStart;
                                                                objResource.WorkloadTrim = workloadTrim;

                                                                // Awaiting SendAsync lets the processor hold back
                                                                // the loop when its input is full, instead of
                                                                // queuing without limit.
                                                                await resourceProcessor.SendAsync(objResource);      // running operations
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // A failure to build or send one hour is logged, and
                                                                // the loop goes on with the next hour.
                                                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "Collectauditdata - foreachhour", ex.Message);
                                                            }
                                                        }

                                                        // Waits until every hour of this day has been
                                                        // handled before the next day starts, which keeps
                                                        // days in order and gives each day its own pipeline.
                                                        await LoadHistoryAsync();
                                                        #endregion
                                                    }

                                                    // Logs the running pendingCount after each day, even
                                                    // when the day was skipped through RunOnce.
                                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "Diag - Current day count:", 
                                                        currentDay.ToString() + " " + pendingCount);
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Catching here limits a failed day to that day, so
                                                    // the remaining days of the workload still run.
                                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditDataByDay", ex.Message);
                                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditDataByDay", ex.Message, ex.InnerException != null ? 
                                                        ex.InnerException.Message : "");
                                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditDataByDay", ex.Message);
                                                    ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditDataByDay", ex.Message, ex.InnerException != null ? 
                                                        ex.InnerException.Message : "");
                                                }
                                            }
                                            // Counts workloads whether or not all of their days
                                            // succeeded.
                                            loadStart++;
                                            // Cleared once the workload is finished. The next
                                            // workload computes its own table name.
                                            workloadTrim = null;
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure in one workload is logged and the next
                                            // workload is still processed.
                                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditData", ex.Message);
                                            ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditData", ex.InnerException != null ? 
                                                ex.InnerException.Message : "");
                                        }
                                    }
                                    #endregion

                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditData", ex.Message);
                                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditData", ex.InnerException != null ? ex.InnerException.Message : "");
                            }
                            #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditData", ex.Message);
                        ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditData", ex.InnerException != null ? ex.InnerException.Message : "");
                    }
                }
                else
                {
                    // For report categories that only read stored data, this branch lists the
                    // tables to report on and hands them to BuildReportData.
                    SqlDataReader reader = null;
                    SPOnlineReporter.DatabaseSettings databaseSettings = new SPOnlineReporter.DatabaseSettings();
                    String settingsFilePath = Common.getLogFOlder();
                    string serversettingsFilePath = string.Format(@"{0}\{1}\{2}.XML", settingsFilePath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                    string serverInstance = string.Empty, serverUsername = string.Empty;
                    string serverPassword = string.Empty;
                    Int16 encrypted = 0;
                    // Unlike the branch above, this writes the database type into the DatabaseType
                    // field and reads settings for the task's tenant.
                    databaseSettings.GetSqlServerSettingsFromXML(serversettingsFilePath, ref encrypted, ref serverInstance, ref serverUsername, ref serverPassword, ref DatabaseType, taskDetails.TenantName);

                    if (DatabaseType == (short)DataSource.SqlServer)
                    {
                        SqlConnection sqlConnection = null;
                        OleDbConnection oleDbConnection = null;
                        SQLiteConnection sqliteConnection = null;
                        string dbName = Common.GetReportDataBaseName(taskDetails.TenantName, "");
                        // Tables are listed only when the call succeeds and the SqlConnection it
                        // returns is actually open.
                        if (Common.OpenSQLConnection(serverInstance, serverUsername, serverPassword, encrypted, dbName, out sqlConnection, out oleDbConnection, out sqliteConnection, (short)1, "", "")
                            && sqlConnection != null && sqlConnection.State == ConnectionState.Open)
                        {
                            // Any table with a Workload column counts as an audit table, listed in
                            // alphabetical order.
                            SqlCommand command = new SqlCommand("select TABLE_NAME from INFORMATION_SCHEMA.COLUMNS where COLUMN_NAME = 'Workload' order by TABLE_NAME", sqlConnection);
                            reader = command.ExecuteReader();
                            // Disposing the command here does not close the reader it produced, so
                            // the rows below can still be read.
                            command.Dispose();
                            selectedWorkloads = new List<string>();
                            // These three reports always use only the SharePoint table and also
                            // call LoadGraphUsers, whatever tables the query found.
                            if (taskDetails.ReportName == "AuditsiteAdministration4" || taskDetails.ReportName == "AuditsiteAdministration5" || taskDetails.ReportName == "AuditsiteAdministration6")
                            {
                                selectedWorkloads.Add("SharePointtbl");
                                LoadGraphUsers();
                            }
                            else if (reader.HasRows)
                            {
                                // Adds one entry per table name returned by the query. Each name
                                // appears once for every matching column row.
                                while (reader.Read())
                                {
                                    selectedWorkloads.Add(reader[0].ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        SqlConnection sqlConnection = null;
                        OleDbConnection oleDbConnection = null;
                        SQLiteConnection sqliteConnection = null;
                        string databasename = "GetAllValues2";
                        // The SQLite file sits under the log folder at
                        // DB\AuditDB\GetAllValues2_<tenant>.sqlite, using the task's tenant name.
                        string sqliteFilePath = string.Format(@"{0}\{1}\{2}\{3}_{4}.sqlite", settingsFilePath, "DB", "AuditDB", databasename, taskDetails.TenantName);
                        if (Common.OpenSQLConnection("", "", "", 0, "", out sqlConnection, out oleDbConnection, out sqliteConnection, (short)DataSource.Sqlite, "CreateAuditReportTables", sqliteFilePath)
                            && sqliteConnection != null && sqliteConnection.State == ConnectionState.Open)
                        {
                            // Returns the names of all tables in the SQLite file. Unlike the SQL
                            // Server query, these are not filtered by a Workload column.
                            List<string> tableNames = Common.GetAllTableNamesinDB(sqlConnection, oleDbConnection, sqliteConnection, (short)2);
                            if (taskDetails.ReportName == "AuditsiteAdministration4" || taskDetails.ReportName == "AuditsiteAdministration5" || taskDetails.ReportName == "AuditsiteAdministration6")
                            {
                                // The same three reports are limited to the SharePoint table here
                                // as well.
                                tableNames.Clear();
                                tableNames.Add("SharePointtbl");
                                LoadGraphUsers();
                            }
                            selectedWorkloads = tableNames.ToList();
                        }
                    }
                    // Runs even when no connection opened. In that case selectedWorkloads keeps
                    // whatever value it had before this call.
                    BuildReportData(taskDetails, selectedWorkloads);
                }
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditData", ex.Message);
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "CollectAuditData", ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Collect the audit records of one hour and write them to the database
        /// </summary>
        /// <param name="objResource">The hour to collect.</param>
        async Task HandleResourceAsync(RequiredProperties objResource)
        {
            try
            {
                // Lets requests already queued in the pipeline return at once after RunOnce is
                // set, without querying or writing.
                if (RunOnce)
                    return;

                DatabaseSettings databaseSettings = new DatabaseSettings();
                string logFolder2 = Common.getLogFOlder();
                string serversettingsFilePath = string.Format(@"{0}\{1}\{2}.XML", logFolder2, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string serverInstance = string.Empty, serverUsername = string.Empty;
                string serverPassword = string.Empty;
                Int16 encrypted = 0;
                short dbType = 0;

                // The profile credentials are read again for every hour and passed as a user name
                // and plain password to the audit query.
                NetworkCredential userCreds = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(taskDetails.UserName);

                // The settings are reread per hour, which returns a connection and the database
                // type chosen for the write below.
                object dbConnection = databaseSettings.GetSqlServerSettingsFromXML(serversettingsFilePath, ref encrypted, ref serverInstance, ref serverUsername, 
                    ref serverPassword, ref dbType, Valuestore.TenantName);

                string tablename = string.Empty;

                // The window covers one whole hour. For hour 13 it runs from 13:00:00 to 13:59:59
                // of CurrentDate, formatted as MM/dd/yyyy HH:mm:ss with the invariant culture so
                // that separators do not follow local settings.
                ConcurrentBag<RowData> LogRetriveResults = await GetAuditDataAsync((objResource.CurrentDate.Date.AddHours(objResource.HoursCycle)).ToString("MM/dd/yyyy HH:mm:ss", 
                    System.Globalization.CultureInfo.InvariantCulture), 
                    ((objResource.CurrentDate.Date.AddHours(objResource.HoursCycle)).AddMinutes(59).AddSeconds(59)).ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), 
                    objResource.Load, userCreds.UserName, userCreds.Password);
                
                // The tenantName field holds the text of the full run range, from the run's start
                // day to endDate, and not a tenant.
                tenantName = string.Format("{0} to {1}", objResource.DtToProcess.ToString(), endDate.Value.ToString());

                tablename = objResource.WorkloadTrim;

                // Rows are written only for these two report names. For any other name the fetched
                // records are discarded after the query.
                if (taskDetails.ReportName == "AuditQuery2" || taskDetails.ReportName == "AuditQuery2SP")
                {
                    if (dbType == (short)DataSource.SqlServer)
                    {
                        // The connection returned by the settings read is used for SQL Server, and
                        // it is closed after the write if it is still open.
                        SqlConnection connection = (SqlConnection)dbConnection;

                        WriteRowsToSql(LogRetriveResults, connection, tablename);

                        if (connection.State == ConnectionState.Open)
                            connection.Close();
                    }
                    else
                    {
                        // For SQLite, the connection from the settings read is not used. The
                        // tenant's audit file is opened under the log folder instead.
                        SqlConnection sqlConnection = null;
                        OleDbConnection connection = null;
                        SQLiteConnection sqconnection = null;
                        string databasename = "GetAllValues2";
                        var result = Common.OpenSQLConnection("", "", "", 0, "", out sqlConnection, out connection, out sqconnection, (short)DataSource.Sqlite, "CreateAuditReportTables",
                                    string.Format(@"{0}\{1}\{2}\{3}_{4}.sqlite", 
                                    logFolder2, "DB", "AuditDB", databasename, Valuestore.TenantName)
                                    );
                        // When the file cannot be opened, the hour's rows are dropped without a
                        // log entry.
                        if (result)
                        {
                            WriteRowsToSqlite(LogRetriveResults, sqconnection);

                            if (sqconnection.State == ConnectionState.Open)
                                sqconnection.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure loses only this hour. LoadStart is logged so the failing workload
                // can be identified.
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "WriteAuditDataToDb", ex.Message);
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "WriteAuditDataToDb", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "WriteAuditDataToDb", objResource.LoadStart);
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "WriteAuditDataToDb", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }

        /// <summary>
        /// Wraps HandleResourceAsync so that any exception that gets out is logged and the returned
        /// task still completes normally.
        /// </summary>
        async Task MoveForward(RequiredProperties objResource)
        {
            try
            {
                await HandleResourceAsync(objResource);
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "MoveForward", ex.Message);
            }
        }

        async Task LoadHistoryAsync()
        {
            // Signal completion to the buffer.
            try
            {

                // Completing the buffer tells the pipeline that this day's requests are all sent.
                resourceBuffer.Complete();
                // Waits for both blocks to finish. A fault in either block surfaces here and is
                // logged. ConfigureAwait(false) means the rest of this method does not need the UI
                // thread.
                await System.Threading.Tasks.Task.WhenAll(resourceBuffer.Completion, resourceProcessor.Completion).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ErrorLogWriter.ActiveErrorLogWriter.WriteToLog(logSource, "WaitAll", ex.Message);
            }

        }


        #endregion

        /// <summary>
        /// Holds the name, value and owner of a setting as plain strings.
        /// </summary>
        internal class ReportInfo
        {
            internal string SettingName;
            internal string SettingValue;
            internal string SettingOwner;
        }

    }
}
