/*
 * Collects distribution groups from a remote PowerShell session into a database table and shows
 * the ones not limited to internal senders in a grid. FillExternalDistributionGroup is the entry
 * point: it makes sure the table exists for the configured provider (OleDb, SQL Server or SQLite),
 * reads the newest session's rows, and shows them only if that session is younger than the
 * retention setting; otherwise it calls EnumerateExternalDistributionGroups. That method runs
 * Get-DistributionGroup, writes each group as one row tagged with a new session number and a
 * shared refresh time, then calls back into the fill method to display the result on interactive
 * runs. Both methods post UI work through the control's dispatcher and share reportData, the grid
 * and the loading panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using MailSuite.Support;
using SPOnlineReporter;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;
namespace IxneVio
{
    public partial class ChartingReportFive : UserControl
    {
        /// <summary>
        /// Gathers groups for one run. doStart decides whether this call owns the loading panel.
        /// isScheduled moves error and empty-result handling from UI panels to
        /// MainUI.chkEmptyStatus8 and suppresses the display step. The table must already exist,
        /// because the MAX query below runs outside any try block; FillExternalDistributionGroup
        /// creates the table before calling here. A failing group is logged and does not stop the
        /// loop.
        /// </summary>
        private void EnumerateExternalDistributionGroups(string userName, string password, bool doStart, bool isScheduled)
        {
            if (doStart)
            {
                LoadingPanelStart();
            }
            try
            {
                // BeginInvoke queues the status text on the control's dispatcher and returns at
                // once, so collection starts without waiting for the UI; a failure to queue is
                // only logged.
                Dispatcher dispatcher = base.Dispatcher;
                Action statusAction = delegate ()
                {
                    thread.OnProcessStatusUpdate("Collecting report data...");
                };
                dispatcher.BeginInvoke(DispatcherPriority.Normal, statusAction);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateExternalDistributionGroup - Collecting Data ", ex.Message);
            }
            int sessionIndex;
            // Starts as an empty string rather than null, so the ToString check further down still
            // works when no provider branch runs.
            object maxSessionId = "";
            string tableName = "GetExternalDistributionGroup_tbl";
            // Computed once before the loop, so every row written by this run carries the same
            // Refreshed On value; the fill method relies on that when it reads the time from the
            // last row.
            object refreshedOn = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            DatabaseSettings databaseSettings = new DatabaseSettings();
            string logFOlder = getLogFOlder();
            // The path is the log folder plus a fixed settings subfolder and ServerSettings.XML;
            // FillExternalDistributionGroup builds the same path, so both methods read one
            // configuration.
            string settingsXmlPath = string.Format("{0}\\{1}\\{2}.XML", logFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string serverName = string.Empty;
            string dbUserName = string.Empty;
            string dbPassword = string.Empty;
            // authenticationMode, serverName and the database credentials are filled by reference
            // but not read again here; only dbType and the returned connection drive the code
            // below.
            short authenticationMode = 0;
            short dbType = 0;
            // The returned object's concrete type follows dbType: 0 is an OleDbConnection, 1 a
            // SqlConnection, 2 a SQLiteConnection. Every cast below depends on this pairing.
            object sqlServerSettingsFromXML = databaseSettings.GetSqlServerSettingsFromXML(settingsXmlPath, ref authenticationMode, ref serverName, ref dbUserName, ref dbPassword, ref dbType, Valuestore.TenantName);
            if (dbType == 0)
            {
                OleDbConnection oleDbConnection = (OleDbConnection)sqlServerSettingsFromXML;
                new SqlConnection();
                // MAX over the session column yields the highest session number stored so far, or
                // DBNull when the table has no rows.
                using (OleDbCommand oleDbCommand = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, oleDbConnection))
                {
                    maxSessionId = oleDbCommand.ExecuteScalar();
                }
            }
            else
            {
                if (dbType == 1)
                {
                    SqlConnection sqlConnection = (SqlConnection)sqlServerSettingsFromXML;
                    new OleDbConnection();
                    using (SqlCommand sqlCommand = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, sqlConnection))
                    {
                        maxSessionId = sqlCommand.ExecuteScalar();
                    }
                }
                else
                {
                    if (dbType == 2)
                    {
                        SQLiteConnection sQLiteConnection = (SQLiteConnection)sqlServerSettingsFromXML;
                        new OleDbConnection();
                        // The SQLite command is disposed in a finally block, which has the same
                        // effect as the using blocks in the other two branches.
                        SQLiteCommand sQLiteCommand = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, sQLiteConnection);
                        try
                        {
                            maxSessionId = sQLiteCommand.ExecuteScalar();
                        }
                        finally
                        {
                            if (sQLiteCommand != null)
                            {
                                sQLiteCommand.Dispose();
                            }
                        }
                    }
                }
            }
            // On an empty table MAX returns DBNull, whose ToString is empty, so the first run gets
            // session 1. Otherwise the next session is the stored maximum plus one: a stored
            // maximum of 4 makes this run session 5. If dbType is outside 0 to 2, maxSessionId stays "" and
            // numbering also starts at 1.
            if (!string.IsNullOrEmpty(maxSessionId.ToString()))
            {
                // Parsing the text accepts the value whichever integer type the provider boxed it
                // as.
                int sessionID = int.Parse(maxSessionId.ToString());
                sessionIndex = sessionID;
                sessionIndex++;
            }
            else
            {
                sessionIndex = 1;
            }
            try
            {
                // The plain password is copied character by character into a SecureString because
                // PSCredential takes one. A null password throws at Length and ends in the outer
                // catch, so nothing is collected, but the loading panel is still stopped at the
                // end.
                SecureString secureString = new SecureString();
                string plainPassword = password;
                for (int i = 0; i < plainPassword.Length; i++)
                {
                    char c2 = plainPassword[i];
                    secureString.AppendChar(c2);
                }
                PSCredential pSCredential = new PSCredential(userName, secureString);
                // The connection goes over WS-Management to the given URI, with the second
                // argument as the shell URI and the credential built above.
                WSManConnectionInfo wSManConnectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", pSCredential);
                // Basic authentication sends the user name and password with the request; if the
                // server refuses them, Open fails and the catch blocks below handle it.
                wSManConnectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                if (getproxy())
                {
                    // A proxy setting is applied only when getproxy() returns true; otherwise the
                    // connection keeps its default proxy access type.
                    wSManConnectionInfo.ProxyAccessType = ProxyAccessType.IEConfig;
                }
                // Certificate revocation is not checked, up to four redirections are followed, and
                // both the open and operation timeouts are 50000 milliseconds, that is 50 seconds.
                wSManConnectionInfo.SkipRevocationCheck = true;
                wSManConnectionInfo.MaximumConnectionRedirectionCount = 4;
                wSManConnectionInfo.OpenTimeout = 50000;
                wSManConnectionInfo.OperationTimeout = 50000;
                // CreateRunspace only builds the runspace object; the network connection is made
                // by Open inside the next try, so transport failures are caught there.
                Runspace runspace = RunspaceFactory.CreateRunspace(wSManConnectionInfo);
                PowerShell powerShell = null;
                try
                {
                    runspace.Open();
                    powerShell = PowerShell.Create();
                    PSCommand pSCommand = new PSCommand();
                    // ResultSize Unlimited asks the cmdlet for every group instead of stopping at
                    // a default limit.
                    pSCommand.AddCommand("Get-DistributionGroup");
                    pSCommand.AddParameter("ResultSize", "Unlimited");
                    powerShell.Commands = pSCommand;
                    powerShell.Runspace = runspace;
                    // Invoke blocks until the whole result set has arrived and rows are written
                    // only after that, so a cancel request is seen at the earliest once the query
                    // has finished.
                    Collection<PSObject> collection = powerShell.Invoke();
                    if (collection.Count > 0)
                    {
                        // One list is reused for every group and cleared at the top of each pass.
                        // Its nine slots hold the seven text properties in column order, followed
                        // by the raw creation and change times.
                        List<object> list = new List<object>();
                        foreach (PSObject current in collection)
                        {
                            try
                            {
                                // A pending cancel request is forwarded through
                                // thread.CancelProcess. While cancelRequested is set, the
                                // remaining groups are skipped without being inserted, but the
                                // loop still walks to the end of the collection.
                                if (thread.IsCancelRequested)
                                {
                                    thread.CancelProcess();
                                }
                                if (!cancelRequested)
                                {
                                    list.Clear();
                                    // Properties are looked up by name. If a returned object lacks
                                    // one, the indexer gives null and reading Value throws; the
                                    // per-group catch logs this and moves to the next group.
                                    list.Add(ConvertValueToDbType(current.Properties["Name"].Value, "System.String"));
                                    list.Add(ConvertValueToDbType(current.Properties["RequireSenderAuthenticationEnabled"].Value, "System.String"));
                                    list.Add(ConvertValueToDbType(current.Properties["Identity"].Value, "System.String"));
                                    list.Add(ConvertValueToDbType(current.Properties["DisplayName"].Value, "System.String"));
                                    list.Add(ConvertValueToDbType(current.Properties["RecipientType"].Value, "System.String"));
                                    list.Add(ConvertValueToDbType(current.Properties["RecipientTypeDetails"].Value, "System.String"));
                                    list.Add(ConvertValueToDbType(current.Properties["GroupType"].Value, "System.String"));
                                    // The two times are kept raw at index 7 and 8 and converted
                                    // below. They never reach AddGroupParameters, which reads only
                                    // the first seven entries.
                                    list.Add(current.Properties["WhenCreated"].Value);
                                    list.Add(current.Properties["WhenChanged"].Value);

                                    // Convert.ToDateTime turns a null value into DateTime.MinValue
                                    // rather than throwing. Other values are reformatted as
                                    // MM/dd/yyyy HH:mm:ss text before ConvertValueToDbType, the
                                    // same format used for refreshedOn.
                                    DateTime whenCreated = Convert.ToDateTime(list[7], CultureInfo.InvariantCulture);
                                    object createdOn = ConvertValueToDbType(whenCreated.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    DateTime whenChanged = Convert.ToDateTime(list[8], CultureInfo.InvariantCulture);
                                    object changedOn = ConvertValueToDbType(whenChanged.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    // The flag is mapped to a readable label. A value whose text
                                    // is True becomes Internal Senders Only, any other non-null
                                    // value becomes Internal & External Senders, and null stays
                                    // null. The longest label has 27 characters, which fits the
                                    // 50-character limit of that column in the SQL Server and
                                    // SQLite tables.
                                    if (current.Properties["RequireSenderAuthenticationEnabled"].Value != null)
                                    {
                                        if (list[1].ToString() == "True")
                                        {
                                            list[1] = "Internal Senders Only";
                                        }
                                        else
                                        {
                                            list[1] = "Internal & External Senders";
                                        }
                                    }
                                    else
                                    {
                                        // A null label becomes an empty string through
                                        // Convert.ToString in AddGroupParameters. An empty label
                                        // passes the report filter's <> 'Internal Senders Only'
                                        // test, so such groups are shown.
                                        list[1] = null;
                                    }
                                    // The insert has no column list, so its eleven values must
                                    // follow the CREATE TABLE order: seven bound text parameters,
                                    // then the creation and change times as quoted text, the
                                    // session number as a bare integer, and the quoted refresh
                                    // time. With session 5 the text ends in
                                    // ...,'<created>','<changed>',5,'<refreshed>').
                                    string insertQuery = string.Concat(new object[]
                                    {
                                        "Insert into ",
                                        tableName,
                                        " Values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,'",
                                        createdOn,
                                        "','",
                                        changedOn,
                                        "',",
                                        sessionIndex,
                                        ",'",
                                        refreshedOn,
                                        "')"
                                    });
                                    // The same dbType pairing picks the command type for each
                                    // insert; a command is created and disposed for each group,
                                    // all on the one connection object.
                                    if (dbType == 0)
                                    {
                                        OleDbConnection oleDbConnection2 = (OleDbConnection)sqlServerSettingsFromXML;
                                        using (OleDbCommand oleDbCommand2 = new OleDbCommand(insertQuery, oleDbConnection2))
                                        {
                                            AddGroupParameters(oleDbCommand2, list);
                                            oleDbCommand2.ExecuteNonQuery();
                                        }
                                    }
                                    else
                                    {
                                        if (dbType == 1)
                                        {
                                            SqlConnection sqlConnection2 = (SqlConnection)sqlServerSettingsFromXML;
                                            using (SqlCommand sqlCommand2 = new SqlCommand(insertQuery, sqlConnection2))
                                            {
                                                AddGroupParameters(sqlCommand2, list);
                                                sqlCommand2.ExecuteNonQuery();
                                            }
                                        }
                                        else
                                        {
                                            if (dbType == 2)
                                            {
                                                SQLiteConnection sQLiteConnection2 = (SQLiteConnection)sqlServerSettingsFromXML;
                                                using (SQLiteCommand sQLiteCommand2 = new SQLiteCommand(insertQuery, sQLiteConnection2))
                                                {
                                                    AddGroupParameters(sQLiteCommand2, list);
                                                    sQLiteCommand2.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                    }
                                    // processedCount grows only after a successful insert; a group
                                    // that throws, or is skipped after cancellation, is not
                                    // counted.
                                    processedCount++;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateExternalDistributionGroup - foreach", ex.Message);
                            }
                        }
                        // Interactive runs show the new data by calling
                        // FillExternalDistributionGroup with doStart false, which leaves the
                        // loading panel to this method; scheduled runs only store rows. The check
                        // reads the processedCount field as it stands, which this method
                        // increments but does not reset.
                        if (!isScheduled && processedCount != 0)
                        {
                            FillExternalDistributionGroup(false);
                        }
                    }
                    else
                    {
                        // An empty collection means the cmdlet returned no groups: interactive
                        // runs show the no-data panel, and scheduled runs set
                        // MainUI.chkEmptyStatus8 instead.
                        if (!isScheduled)
                        {
                            NodataPanel();
                        }
                        else
                        {
                            MainUI.chkEmptyStatus8 = true;
                        }
                    }
                }
                catch (PSRemotingTransportException ex)
                {
                    // A remoting transport failure while opening or running the session is logged
                    // in both modes; only interactive runs show the connection error.
                    if (!isScheduled)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateExternalDistributionGroup - PSRemotingTransportException", ex.Message);
                        ShowConnectionError();
                    }
                    else
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateExternalDistributionGroup - PSRemotingTransportException", ex.Message);
                        MainUI.chkEmptyStatus8 = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure while opening or invoking is logged. Interactive runs show
                    // nothing more, and scheduled runs set the empty-status flag as they do for a
                    // transport error.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateExternalDistributionGroup - RunSpaceOpen", ex.Message);
                    if (isScheduled)
                    {
                        MainUI.chkEmptyStatus8 = true;
                    }
                }
                finally
                {
                    try
                    {
                        // Cleanup runs whatever happened above. Errors while closing are logged
                        // and swallowed, so they cannot skip the loading panel step at the end.
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                        powerShell.Dispose();
                        powerShell = null;
                        pSCredential = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - RunSpaceClose", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the session block, such as building the credential from a null
                // password, end here; the loading panel is still stopped afterwards.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - PsCredentials", ex.Message);
            }
            // The panel is stopped only when it was started at the start, so the two calls stay paired.
            if (doStart)
            {
                LoadingPanelStop(false);
            }
        }

        private static void AddGroupParameters(DbCommand command, List<object> values)
        {
            for (int k = 0; k < 7; k++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + k;
                parameter.Value = Convert.ToString(values[k]);
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Loads the newest stored session and shows it, or starts a fresh collection. The table is
        /// created if missing. When there is no session, or the data's age in whole days is not
        /// below Valuestore.DataRetentionSettings, it calls EnumerateExternalDistributionGroups
        /// without the loading panel, and that call comes back here with doStart false once rows
        /// were stored. doStart true marks the first call, which shows its own status line and is
        /// responsible for stopping the loading panel.
        /// </summary>
        public void FillExternalDistributionGroup(bool doStart)
        {
            try
            {
                Dispatcher dispatcher = base.Dispatcher;
                Action statusAction = delegate ()
                {
                    // doStart takes precedence over a cancel request: the first call always shows
                    // the last-run check, and later calls show the cancellation or loading text.
                    if (doStart)
                    {
                        thread.OnProcessStatusUpdate("Checking report data from last run...");
                        return;
                    }
                    if (cancelRequested)
                    {
                        thread.OnProcessStatusUpdate("Cancellation in process...");
                        return;
                    }
                    thread.OnProcessStatusUpdate("Loading report data...");
                };
                dispatcher.BeginInvoke(DispatcherPriority.Normal, statusAction);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillExternalDistributionGroup - Loading Report ", ex.Message);
            }
            try
            {
                string tableName = "GetExternalDistributionGroup_tbl";
                // columnNames stays empty unless data is found. The UI delegate captures this
                // variable and reads it when the delegate runs.
                string[] columnNames = new string[0];
                object maxSessionId = "";
                DatabaseSettings databaseSettings = new DatabaseSettings();
                string logFOlder = getLogFOlder();
                // reportData is cleared before any provider fills it, so rows from an earlier load
                // never mix with the current session.
                reportData.Rows.Clear();
                string settingsXmlPath = string.Format("{0}\\{1}\\{2}.XML", logFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string serverName = string.Empty;
                string dbUserName = string.Empty;
                string dbPassword = string.Empty;
                short authenticationMode = 0;
                short dbType = 0;
                object sqlServerSettingsFromXML = databaseSettings.GetSqlServerSettingsFromXML(settingsXmlPath, ref authenticationMode, ref serverName, ref dbUserName, ref dbPassword, ref dbType, Valuestore.TenantName);
                if (dbType == 0)
                {
                    OleDbConnection oleDbConnection = (OleDbConnection)sqlServerSettingsFromXML;
                    // DoesTableExistInDatabase takes one connection per provider plus the provider
                    // code; the two that do not apply are passed as fresh, unconnected instances.
                    SqlConnection sqlConnection = new SqlConnection();
                    SQLiteConnection sqLiteConnection = new SQLiteConnection();
                    // The table is created on first use. A new table has no session, so maxSessionId stays
                    // "" and a collection is started further down.
                    if (!DoesTableExistInDatabase(tableName, sqlConnection, oleDbConnection, sqLiteConnection, 0))
                    {
                        // The eleven columns here, in this order, are what the column-less insert
                        // in EnumerateExternalDistributionGroups writes into; the other two
                        // providers create the same names in the same order with their own types.
                        string cmdText = "CREATE TABLE [" + tableName + "] ([Group Name] LONGTEXT, [Accepts Mail From] LONGTEXT, [Identity] LONGTEXT, [Display Name] LONGTEXT, [Recipient Type] LONGTEXT, [Recipient Type Details] LONGTEXT, [Group Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [MSession IndexID] integer, [Refreshed On] datetime)";
                        OleDbCommand oleDbCommand = new OleDbCommand(cmdText, oleDbConnection);
                        try
                        {
                            oleDbCommand.ExecuteNonQuery();
                        }
                        finally
                        {
                            if (oleDbCommand != null)
                            {
                                oleDbCommand.Dispose();
                            }
                        }
                    }
                    else
                    {
                        OleDbCommand oleDbCommand2 = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, oleDbConnection);
                        try
                        {
                            maxSessionId = oleDbCommand2.ExecuteScalar();
                        }
                        finally
                        {
                            if (oleDbCommand2 != null)
                            {
                                oleDbCommand2.Dispose();
                            }
                        }
                    }
                }
                else if (dbType == 1)
                {
                    SqlConnection sqlConnection2 = (SqlConnection)sqlServerSettingsFromXML;
                    OleDbConnection oleDbConnection2 = new OleDbConnection();
                    SQLiteConnection sqLiteConnection2 = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tableName, sqlConnection2, oleDbConnection2, sqLiteConnection2, 1))
                    {
                        string cmdText2 = "CREATE TABLE " + tableName + " ([Group Name] [nvarchar](max) NULL, [Accepts Mail From] [nvarchar](50) NULL, [Identity] [nvarchar](max) NULL, [Display Name] [nvarchar](max) NULL, [Recipient Type] [nvarchar](max) NULL, [Recipient Type Details] [nvarchar](max) NULL, [Group Type] [nvarchar](max) NULL, [Created Date] [datetime] NULL, [Modified Date] [datetime] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                        SqlCommand sqlCommand = new SqlCommand(cmdText2, sqlConnection2);
                        try
                        {
                            sqlCommand.ExecuteNonQuery();
                        }
                        finally
                        {
                            if (sqlCommand != null)
                            {
                                sqlCommand.Dispose();
                            }
                        }
                    }
                    else
                    {
                        SqlCommand sqlCommand2 = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, sqlConnection2);
                        try
                        {
                            maxSessionId = sqlCommand2.ExecuteScalar();
                        }
                        finally
                        {
                            if (sqlCommand2 != null)
                            {
                                sqlCommand2.Dispose();
                            }
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection sqlConnection3 = new SqlConnection();
                    OleDbConnection oleDbConnection3 = new OleDbConnection();
                    SQLiteConnection sQLiteConnection = (SQLiteConnection)sqlServerSettingsFromXML;
                    if (!DoesTableExistInDatabase(tableName, sqlConnection3, oleDbConnection3, sQLiteConnection, dbType))
                    {
                        string cmdText3 = "CREATE TABLE " + tableName + " ([Group Name] [nvarchar] NULL, [Accepts Mail From] [nvarchar](50) NULL, [Identity] [nvarchar] NULL, [Display Name] [nvarchar] NULL, [Recipient Type] [nvarchar] NULL, [Recipient Type Details] [nvarchar] NULL, [Group Type] [nvarchar] NULL, [Created Date] [datetime] NULL, [Modified Date] [datetime] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)";
                        SQLiteCommand sQLiteCommand = new SQLiteCommand(cmdText3, sQLiteConnection);
                        try
                        {
                            sQLiteCommand.ExecuteNonQuery();
                        }
                        finally
                        {
                            if (sQLiteCommand != null)
                            {
                                sQLiteCommand.Dispose();
                            }
                        }
                    }
                    else
                    {
                        SQLiteCommand sQLiteCommand2 = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, sQLiteConnection);
                        try
                        {
                            maxSessionId = sQLiteCommand2.ExecuteScalar();
                        }
                        finally
                        {
                            if (sQLiteCommand2 != null)
                            {
                                sQLiteCommand2.Dispose();
                            }
                        }
                    }
                }
                // maxSessionId holds text here only when the table existed and MAX found a
                // session; a new or empty table leads to the collection call in the else branch.
                if (!string.IsNullOrEmpty(maxSessionId.ToString()))
                {
                    // Only the newest session is read, and from it only groups whose Accepts Mail
                    // From is not Internal Senders Only; the second condition admits no row the
                    // first does not already admit. Rows with a SQL NULL label fail both
                    // comparisons and are left out.
                    if (dbType == 0)
                    {
                        OleDbConnection oleDbConnection4 = (OleDbConnection)sqlServerSettingsFromXML;
                        // The cast (int)maxSessionId only succeeds if the provider boxes MAX as Int32. The
                        // SQLite branch parses the text instead, because SQLite returns integers
                        // as Int64.
                        using (OleDbCommand oleDbCommand3 = new OleDbCommand(string.Concat(new object[]
                        {
                            "select * from ",
                            tableName,
                            " where ([MSession IndexID] = ",
                            (int)maxSessionId,
                            ") and ([Accepts Mail From] <> 'Internal Senders Only' or [Accepts Mail From] = 'Internal & External Senders')"
                        }), oleDbConnection4))
                        {
                            // Fill appends the selected rows to reportData and creates its columns
                            // from the result set if the table has none yet.
                            using (OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(oleDbCommand3))
                            {
                                oleDbDataAdapter.Fill(reportData);
                            }
                        }
                    }
                    else if (dbType == 1)
                    {
                        SqlConnection sqlConnection4 = (SqlConnection)sqlServerSettingsFromXML;
                        using (SqlCommand sqlCommand3 = new SqlCommand(string.Concat(new object[]
                        {
                            "select * from ",
                            tableName,
                            " where ([MSession IndexID] = ",
                            (int)maxSessionId,
                            ") and ([Accepts Mail From] <> 'Internal Senders Only' or [Accepts Mail From] = 'Internal & External Senders')"
                        }), sqlConnection4))
                        {
                            using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand3))
                            {
                                sqlDataAdapter.Fill(reportData);
                            }
                        }
                    }
                    else if (dbType == 2)
                    {
                        SQLiteConnection sQLiteConnection2 = (SQLiteConnection)sqlServerSettingsFromXML;
                        int sessionID = int.Parse(maxSessionId.ToString());
                        using (SQLiteCommand sQLiteCommand3 = new SQLiteCommand(string.Concat(new object[]
                        {
                            "select * from ",
                            tableName,
                            " where ([MSession IndexID] = ",
                            sessionID,
                            ") and ([Accepts Mail From] <> 'Internal Senders Only' or [Accepts Mail From] = 'Internal & External Senders')"
                        }), sQLiteConnection2))
                        {
                            using (SQLiteDataAdapter sQLiteDataAdapter = new SQLiteDataAdapter(sQLiteCommand3))
                            {
                                sQLiteDataAdapter.Fill(reportData);
                            }
                        }
                    }
                    // A stored session that returns no rows, for example one where every group is
                    // internal-only, shows the no-data panel instead of collecting again.
                    if (reportData.Rows.Count != 0)
                    {
                        // Failures while preparing the display, including a refresh time that
                        // cannot be parsed, are swallowed by the empty catch below without
                        // logging.
                        try
                        {
                            // ControlRearrange runs on the first load that finds data, and then
                            // the flag is cleared.
                            if (NeedsInitialization)
                            {
                                ControlRearrange();
                                NeedsInitialization = false;
                            }
                            // All rows of one session share one refresh time, so the last row
                            // gives the time of the run. It is stored as text in txtDateTime and
                            // parsed again for the age check.
                            txtDateTime = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                            // The session number and refresh time are left out of the column list,
                            // so they get neither a selector checkbox nor a grid column.
                            columnNames = (from x in reportData.Columns.Cast<DataColumn>()
                                           where x.ColumnName != "MSession IndexID" && x.ColumnName != "Refreshed On"
                                           select x.ColumnName).ToArray<string>();
                            if (NeedsInitialization)
                            {
                                ControlRearrange();
                                NeedsInitialization = false;
                            }
                            // Age is the whole number of days since that refresh, truncated. With
                            // a retention setting of 7, data 6 days and 23 hours old has Days of 6
                            // and is shown; data 7 days old starts a new collection.
                            int dataAgeDays = (DateTime.Now - Convert.ToDateTime(txtDateTime)).Days;
                            if (dataAgeDays < Valuestore.DataRetentionSettings)
                            {
                                Dispatcher dispatcher2 = base.Dispatcher;
                                // The grid update is queued on the dispatcher because it touches
                                // WPF controls; it reads reportData when it runs, not when it is
                                // queued.
                                Action value = delegate ()
                                {
                                    reportGrid.Visibility = Visibility.Visible;
                                    reportGrid.Columns.Clear();
                                    reportGrid.ItemsSource = null;
                                    // With no saved column choice, every column is built fresh
                                    // with its checkbox ticked; otherwise the grid columns come
                                    // from RebuildColumns.
                                    if (selectedColumns.Count == 0)
                                    {
                                        columnSelector.Items.Clear();
                                        string[] array = columnNames;
                                        for (int j = 0; j < array.Length; j++)
                                        {
                                            string columnName = array[j];
                                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                                            CheckBox checkBox = new CheckBox();
                                            checkBox.Checked += new RoutedEventHandler(ColumnCheckBox_Checked);
                                            checkBox.Unchecked += new RoutedEventHandler(ColumnCheckBox_Unchecked);
                                            checkBox.Content = columnName;
                                            checkBox.IsChecked = true;
                                            comboBoxItem.Content = checkBox;
                                            columnSelector.Items.Add(comboBoxItem);
                                            DataGridTextColumn dataGridTextColumn = new DataGridTextColumn();
                                            dataGridTextColumn.Header = columnName;
                                            dataGridTextColumn.Binding = new Binding(columnName);
                                            // Columns size to their content but stay between 150
                                            // and 300 device-independent units wide; the wrapping
                                            // styles let longer values break onto new lines in
                                            // both display and edit mode.
                                            dataGridTextColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
                                            dataGridTextColumn.MaxWidth = 300.0;
                                            dataGridTextColumn.MinWidth = 150.0;
                                            Style style = new Style(typeof(TextBlock));
                                            style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                            dataGridTextColumn.ElementStyle = style;
                                            Style style2 = new Style(typeof(TextBox));
                                            style2.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                            dataGridTextColumn.EditingElementStyle = style2;
                                            reportGrid.Columns.Add(dataGridTextColumn);
                                        }
                                    }
                                    else
                                    {
                                        RebuildColumns();
                                    }
                                    titleLabel.Content = "Groups Accepting External Mails";
                                    DataView defaultView = reportData.DefaultView;
                                    // Sorting the default view orders the grid by group name,
                                    // ascending. displayTable is copied from that view, so it
                                    // keeps the sorted order, and the two internal columns are
                                    // dropped from it.
                                    defaultView.Sort = "Group Name asc";
                                    reportGrid.ItemsSource = defaultView;
                                    DataView dataView = reportGrid.ItemsSource as DataView;
                                    displayTable = dataView.ToTable();
                                    displayTable.Columns.RemoveColumns(new string[]
                                    {
                                        "Refreshed On",
                                        "MSession IndexID"
                                    });
                                    // cachedTable is cleared each time new data is bound.
                                    cachedTable = null;
                                    reportGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                                    lastRefreshedText.Text = reportData.Rows[reportData.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                                };
                                dispatcher2.BeginInvoke(DispatcherPriority.Normal, value);
                            }
                            else
                            {
                                // Stale data starts a fresh collection within this call; the new
                                // rows come back through this method once the collection inserts
                                // at least one group.
                                EnumerateExternalDistributionGroups(Valuestore.UserName, Valuestore.Password, false, false);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        NodataPanel();
                    }
                }
                else
                {
                    // No stored session, so collect now without touching the loading panel, which
                    // is stopped below when doStart is true.
                    EnumerateExternalDistributionGroups(Valuestore.UserName, Valuestore.Password, false, false);
                }
                // The panel is stopped after either showing the data or collecting again. A
                // recollection runs synchronously inside this call, so the panel stays up for its
                // whole duration.
                if (doStart)
                {
                    LoadingPanelStop(false);
                }
            }
            catch (Exception ex)
            {
                // Any failure before this point, such as a provider error while creating the table
                // or reading MAX, is logged here and skips the panel stop above.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillManagePassword - End", ex.Message);
            }
        }
    }
}
