/*
 * Collects the users behind mobile devices from a remote PowerShell session, writes them to a
 * cache table in whichever database the window's Connection points to, and reloads that table into
 * recordsTable. GetMobileDevicesUsers lists devices with Get-MobileDevice, then runs Get-User for
 * each device's user on the same runspace and fills an in-memory DataTable whose columns are the
 * cache table's columns. The rows go in by SqlBulkCopy for SQL Server, or one parameterised INSERT
 * per row for OLE DB and SQLite, and the collection time is then shown on the UI thread. The
 * attribute background worker builds attribute data and passes recordsTable on when it has rows.
 * The methods share tableName, recordsTable, dateCollectionTime, sessionIndex and Connection with
 * the rest of the window.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using static Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.ComponentModel;

namespace IxneVio
{
    public partial class UserPickerMain : Window
    {
        #region PowershellMethods
        /// <summary>
        /// Every failure inside is logged through ActiveErrorLogWriter and swallowed, so callers
        /// never see an exception. recordsTable is only replaced when at least one user row was
        /// collected.
        /// </summary>
        private void GetMobileDevicesUsers(string UserName, string Password, string url, WSManConnectionInfo connInfo)
        {
            try
            {
                // One timestamp is taken at the start. Every row's Current Date and the displayed
                // collection time both come from it, so all rows of a run carry the same value
                // however long the lookups take.
                DateTime currentDate = DateTime.Now;
                // This sets the shared tableName member, not a local, so code that reads tableName
                // after this call sees the mobile-device cache table.
                tableName = "Cache_MobileDevices";
                DataTable dt = new DataTable();
                // The column order matters for SQL Server. SqlBulkCopy has no column mappings
                // here, so it maps these columns to the destination table by position. The OLE DB
                // and SQLite paths name the columns explicitly instead.
                dt.Columns.Add("Display Name");
                dt.Columns.Add("E-mail Address");
                dt.Columns.Add("Distinguished Name");
                dt.Columns.Add("Alias");
                dt.Columns.Add("Identity");
                dt.Columns.Add("ObjectType");
                dt.Columns.Add("Session Index");
                dt.Columns.Add("Current Date");
                dt.Columns.Add("Context Login");
                try
                {

                    // Secure Password.
                    System.Security.SecureString password = new System.Security.SecureString();
                    // PSCredential takes a SecureString, so the plain password is copied into one
                    // character by character.
                    foreach (char pwd in Password)
                    {
                        password.AppendChar(pwd);
                    }
                    PSCredential credentials = new PSCredential(UserName, password);
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentials);
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    // When getproxy returns true, the WS-Management connection uses the proxy
                    // settings from the Internet Explorer configuration.
                    if (getproxy())
                    {
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    }
                    connectionInfo.SkipRevocationCheck = true;
                    // Up to four redirects are followed. Both timeouts are in milliseconds, so
                    // 50000 gives 50 seconds to open the session and 50 seconds per operation.
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    connectionInfo.OpenTimeout = 50000;
                    connectionInfo.OperationTimeout = 50000;

                    Runspace runSpace = RunspaceFactory.CreateRunspace(connectionInfo);
                    PowerShell powershell = null;
                    try
                    {
                        // If authentication or the connection fails, Open throws and the catches
                        // below log it. dt stays empty, so the method skips the database write and
                        // only records the collection time.
                        runSpace.Open();
                        powershell = PowerShell.Create();
                        PSCommand psCommand = new PSCommand();
                        psCommand.AddCommand("Get-MobileDevice");
                        // An unlimited ResultSize makes the cmdlet return every device rather than
                        // a capped number.
                        psCommand.AddParameter("-ResultSize", "unlimited");
                        powershell.Commands = psCommand;
                        powershell.Runspace = runSpace;
                        Collection<PSObject> PSOutput = powershell.Invoke();
                        if (PSOutput.Count > 0)
                        {
                            foreach (var item in PSOutput)
                            {
                                // The device's UserDisplayName is used as the Identity for
                                // Get-User. If that property is missing or null, the ToString call
                                // throws and the general catch below ends the loop. Rows already
                                // added stay in dt and are still written.
                                string DisplayName = item.Properties["UserDisplayName"].Value.ToString();
                                Command cmd = new Command("Get-User");
                                cmd.Parameters.Add("Identity", DisplayName);
                                // Each device gets its own pipeline on the already open runspace.
                                // A user with three devices therefore produces three identical
                                // rows, and a name matching several users adds a row for each.
                                var pipeline = runSpace.CreatePipeline();
                                pipeline.Commands.Add(cmd);
                                Collection<PSObject> executeUser = pipeline.Invoke();
                                if (executeUser.Count > 0)
                                {
                                    foreach (var itemUser in executeUser)
                                    {
                                        DataRow dr = dt.NewRow();
                                        dr["Display Name"] = itemUser.Properties["DisplayName"].Value.ToString();
                                        dr["E-mail Address"] = itemUser.Properties["UserPrincipalName"].Value.ToString();
                                        dr["Distinguished Name"] = itemUser.Properties["DistinguishedName"].Value.ToString();
                                        // Alias and ObjectType are stored as empty strings here.
                                        // The OLE DB and SQLite paths turn empty strings into
                                        // DBNull, while the bulk copy writes them as empty text.
                                        dr["Alias"] = "";
                                        dr["Identity"] = itemUser.Properties["Identity"].Value.ToString();
                                        dr["ObjectType"] = "";
                                        // The field itself is not incremented, so every row of
                                        // this run gets the same value. For example, sessionIndex
                                        // 3 stamps 4 on each row.
                                        dr["Session Index"] = sessionIndex + 1;
                                        // The timestamp is formatted as invariant month/day/year
                                        // 24-hour text, then passed with the type name to
                                        // ConvertValueToDbtype before it is stored.
                                        dr["Current Date"] = ConvertValueToDbtype(currentDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                        dr["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                        dt.Rows.Add(dr);
                                        // AcceptChanges marks each row Unchanged right after it is
                                        // added. WriteToServer(DataTable) and the row loops below
                                        // still read every row.
                                        dt.AcceptChanges();
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Management.Automation.Remoting.PSRemotingTransportException psExcep)
                    {
                        // Transport failures, such as a refused connection or rejected
                        // credentials, are logged under their own label so they can be told apart
                        // from other runspace errors.
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - PSRemotingTransportException ", psExcep.Message);
                    }
                    catch (Exception expRun)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - RunSpaceOpen", expRun.Message);
                    }
                    finally
                    {
                        // The runspace is local to this call, so it is always closed and disposed
                        // here.
                        if (runSpace != null)
                        {
                            // The finally block runs whether or not the invocation threw. The
                            // runspace is closed before disposal, and the PowerShell object is
                            // disposed afterwards.
                            runSpace.Close();
                            runSpace.Dispose();
                            runSpace = null;
                        }
                        if (powershell != null)
                        {
                            powershell.Dispose();
                        }
                        powershell = null;

                    }
                    // Only a non-empty result touches the database. An empty result leaves the
                    // cache table and recordsTable as they were.
                    if (dt.Rows.Count > 0)
                    {
                        // The provider is chosen from the connection's type name.
                        // "System.Data.SqlClient.SqlConnection" lowercased contains
                        // "sqlconnection", but "sqliteconnection" does not. Any connection that is
                        // neither SQL Server nor OLE DB is cast to SQLiteConnection, and a failed
                        // cast is caught by the outer catch.
                        if ((Connection.ToString().ToLower().Contains("sqlconnection")))
                        {
                            SqlConnection cDatabase = (SqlConnection)Connection;

                            try
                            {
                                // Opening a connection that is already open throws. That exception
                                // is ignored here, so an open shared connection is simply reused.
                                cDatabase.Open();
                            }
                            catch
                            {
                            }
                            using (SqlBulkCopy bulkcopy = new SqlBulkCopy(cDatabase))
                            {
                                // Rows are sent to the server in batches of 100, so 250 rows go in
                                // three batches. A timeout of 0 lets the copy run with no time
                                // limit.
                                bulkcopy.BatchSize = 100;
                                bulkcopy.BulkCopyTimeout = 0;
                                bulkcopy.DestinationTableName = tableName;
                                bulkcopy.WriteToServer(dt);
                            }
                            // The cache table is read back through its schema-qualified name, here
                            // [dbo].[Cache_MobileDevices], and replaces recordsTable.
                            recordsTable = getRecordsFromSql(string.Format("[dbo].[{0}]", tableName), cDatabase, "");
                        }
                        else if ((Connection.ToString().ToLower().Contains("oledbconnection")))
                        {
                            OleDbConnection dc = (OleDbConnection)Connection;
                            try
                            {
                                dc.Open();
                            }
                            catch
                            {
                            }
                            // Each row is inserted on its own. A failing row is logged and the
                            // loop goes on to the next row, so a partial write is possible.
                            foreach (DataRow dataRow in dt.Rows)
                            {
                                try
                                {
                                    StringBuilder sbCommand = new StringBuilder();
                                    sbCommand.Append(String.Format(@"INSERT INTO [{0}] ", tableName));
                                    sbCommand.Append("(");
                                    foreach (DataColumn dataColumn in dt.Columns)
                                    {
                                        try
                                        {
                                            sbCommand.Append(String.Format("[{0}], ", dataColumn.ColumnName));
                                        }
                                        catch (Exception expStat)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", expStat.Message);
                                        }
                                    }
                                    // Each column adds "[name], ". Removing one character at
                                    // Length - 2 drops only the last comma, leaving "[Context
                                    // Login] )", which SQL accepts.
                                    sbCommand.Remove(sbCommand.Length - 2, 1);
                                    sbCommand.Append(")");
                                    sbCommand.Append(" VALUES (");

                                    List<object> parameterValues = new List<object>();
                                    foreach (DataColumn dataColumn in dt.Columns)
                                    {
                                        string value = dataRow[dataColumn.ColumnName].ToString();
                                        // Empty cells become null and are then sent as
                                        // DBNull.Value, so the database stores NULL rather than an
                                        // empty string.
                                        if (value == "")
                                        {
                                            value = null;
                                        }
                                        // OLE DB binds "?" placeholders by position. Parameters
                                        // must therefore be added in the same column order, and
                                        // the "?" names given to AddWithValue carry no meaning.
                                        sbCommand.Append("?, ");
                                        parameterValues.Add((object)value ?? DBNull.Value);
                                    }
                                    sbCommand.Remove(sbCommand.Length - 2, 1);
                                    string insertqry = sbCommand.Append(")").ToString();
                                    // A name that already has brackets would otherwise become
                                    // doubled. For example, "[[X]]" is collapsed back to "[X]".
                                    // Values are unaffected because they travel as parameters, not
                                    // as text.
                                    if (insertqry.ToLower().Contains("[[")) insertqry = insertqry.Replace("[[", "[");
                                    if (insertqry.ToLower().Contains("]]")) insertqry = insertqry.Replace("]]", "]");

                                    OleDbCommand command = new OleDbCommand(insertqry, dc);
                                    foreach (object parameterValue in parameterValues)
                                    {
                                        command.Parameters.AddWithValue("?", parameterValue);
                                    }
                                    command.ExecuteNonQuery();
                                }
                                catch (Exception expIn)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", expIn.Message);
                                }
                            }
                            // After all inserts, the whole cache table is reloaded from the OLE DB
                            // database into recordsTable.
                            recordsTable = getRecordsFromMdb(tableName, dc, "");
                        }
                        else
                        {
                            SQLiteConnection cDatabase = (SQLiteConnection)Connection;
                            try
                            {
                                cDatabase.Open();
                            }
                            catch
                            {
                            }
                            foreach (DataRow dataRow in dt.Rows)
                            {
                                try
                                {
                                    StringBuilder sbCommand = new StringBuilder();
                                    sbCommand.Append(String.Format(@"INSERT INTO [{0}] ", tableName));
                                    sbCommand.Append("(");
                                    foreach (DataColumn dataColumn in dt.Columns)
                                    {
                                        try
                                        {
                                            sbCommand.Append(String.Format("[{0}], ", dataColumn.ColumnName));
                                        }
                                        catch (Exception expStat)
                                        {
                                            ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", expStat.Message);
                                        }
                                    }
                                    sbCommand.Remove(sbCommand.Length - 2, 1);
                                    sbCommand.Append(")");
                                    sbCommand.Append(" VALUES (");

                                    List<object> parameterValues = new List<object>();
                                    foreach (DataColumn dataColumn in dt.Columns)
                                    {
                                        string value = dataRow[dataColumn.ColumnName].ToString();
                                        if (value == "")
                                        {
                                            value = null;
                                        }
                                        // Here the placeholders are named @p0 to @p8, one per
                                        // column, and each one is bound by name in the loop below.
                                        sbCommand.Append(String.Format("@p{0}, ", parameterValues.Count));
                                        parameterValues.Add((object)value ?? DBNull.Value);
                                    }
                                    sbCommand.Remove(sbCommand.Length - 2, 1);
                                    string insertqry = sbCommand.Append(")").ToString();
                                    if (insertqry.ToLower().Contains("[[")) insertqry = insertqry.Replace("[[", "[");
                                    if (insertqry.ToLower().Contains("]]")) insertqry = insertqry.Replace("]]", "]");
                                    SQLiteCommand command = new SQLiteCommand(insertqry, cDatabase);
                                    for (int index = 0; index < parameterValues.Count; index++)
                                    {
                                        command.Parameters.AddWithValue("@p" + index, parameterValues[index]);
                                    }
                                    command.ExecuteNonQuery();
                                }
                                catch (Exception expIn)
                                {
                                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", expIn.Message);
                                }
                            }
                            // Reloads the SQLite cache table into recordsTable, the same way the
                            // other two providers do.
                            recordsTable = getRecordsFromSqlite(tableName, cDatabase, "");
                        }
                        // The label belongs to the UI thread, so Dispatcher.Invoke runs the update
                        // there and waits for it to finish before returning.
                        dateCollectionTime = currentDate;
                        this.Dispatcher.Invoke(new Action(() => lblDataCollectionTime.Content = dateCollectionTime.ToString()));
                    }
                    else
                    {
                        // With no rows the time is still recorded, so the label shows when the
                        // last collection was attempted even though nothing was stored.
                        dateCollectionTime = currentDate;
                        this.Dispatcher.Invoke(new Action(() => lblDataCollectionTime.Content = dateCollectionTime.ToString()));
                    }
                }
                catch (Exception expOut)
                {
                    // Catches failures outside the runspace block, such as a failed connection
                    // cast or a bulk-copy error, and logs them.
                    ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", expOut.Message);
                }
            }
            catch (Exception expMD)
            {
                // The outermost catch, covering everything from building the DataTable onward.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", expMD.Message);
            }
        }
        #endregion PowershellMethods

        //Attributes
        private void backgroundworkerAttributes_DoWork(object sender, DoWorkEventArgs e)
        {
            // GenerateUserAttributeData runs first, and recordsTable is read only afterwards.
            // Exceptions on this worker thread do not crash the program; BackgroundWorker passes
            // them to RunWorkerCompleted in e.Error.
            GenerateUserAttributeData();

            if (recordsTable.Rows.Count > 0)
            {
                GetUsersForAttributes(recordsTable);
            }
        }

        private void backgroundworkerAttributes_ProcessChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        private void backgroundworkerAttributes_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Completion is raised whether DoWork finished or threw, so the progress display is
            // hidden in both cases.
            HideProgressEx();
        }
    }
}
