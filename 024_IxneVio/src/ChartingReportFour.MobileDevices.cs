/*
 * Collects the tenant's mobile devices over a remote PowerShell session, writes them into
 * GetMobileDevice_tbl under a new session number, and shows the newest session in a WPF data grid.
 * The database can be MS Access, SQL Server or SQLite, and each query has one branch per mode.
 * FillMobileDeviceGrid is the entry point for showing data: it creates the table if it is missing
 * and reads the highest session. It calls EnumerateMobileDevice when there is no stored session or
 * the newest one is older than the retention setting. EnumerateMobileDevice in turn calls
 * FillMobileDeviceGrid(false) after it stores rows. Status text and button changes are posted to
 * the control's Dispatcher, and the loading panel is stopped only by the caller that started it.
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
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Pelvera.Office.Application.Common;
using Pelvera.Office.Application.Configuration;
using Pelvera.Office.Application.UI;
using Pelvera.ReportServices;
namespace IxneVio
{
    public partial class ChartingReportFour : UserControl
    {
        #region Report to produce


        /// <summary>
        /// Collects every mobile device in the tenant with Get-MobileDevice and stores them as one
        /// new session in GetMobileDevice_tbl. When doHide is false and at least one row was
        /// stored, the grid is then reloaded from the database. When doHide is true, the grid is
        /// never filled, and an empty or failed run only sets MainUI.chkEmptyStatus7. When doCheck
        /// is true, this method starts the loading panel, and stops it at the end.
        /// </summary>
        private void EnumerateMobileDevice(string UserName, string Password, bool doCheck, bool doHide)
        {
            // The panel is started only here, and the matching LoadingPanelStop at the end of the
            // method is guarded by the same flag. Calls made from FillMobileDeviceGrid pass false
            // so that the panel is not started twice.
            if (doCheck)
            {
                LoadingPanelStart();
            }
            try
            {
                // BeginInvoke queues the status update on the control's dispatcher thread and
                // returns at once, so the update does not block this method while it waits for the
                // database and the remote call.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    objStatusUpdater.OnProcessStatusUpdate("Collecting report data...");

                }));
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMobileDevice - Collecting Data ", ex.Message);
            }

            int iSessionId;
            // Starts as an empty string so that the emptiness test below sees "no session yet"
            // when the MAX query throws and the empty catch leaves this value unchanged.
            object oriSessionId = "";
            // The same table name is used by FillMobileDeviceGrid, which creates the table. This
            // method only reads from it and inserts into it.
            string tableNameUser = "GetMobileDevice_tbl";
            SPOnlineReporter.DatabaseSettings myCurrentDbSettings = new SPOnlineReporter.DatabaseSettings();
            string sLogFolder = MailSuite.Support.Common.getLogFOlder();
            string sSettingsFile = string.Format(@"{0}\{1}\{2}.XML", sLogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string sDbLocation = string.Empty;
            string sDbName = string.Empty;
            string sDbUserName = string.Empty;
            short sDbAuthentiacationMode = 0;
            short runningDbMode = 0;

            // Reads the server settings XML for the current tenant. It fills runningDbMode by ref
            // and returns the connection object, which each branch below casts to the provider
            // type that matches that mode.
            object myCurrentDbConnectionObject = myCurrentDbSettings.GetSqlServerSettingsFromXML(sSettingsFile, ref sDbAuthentiacationMode, ref sDbLocation, ref sDbName, ref sDbUserName, ref runningDbMode, MailSuite.Support.Valuestore.TenantName);

            // Taken once before any device is read, so that every row of this run shares the same
            // "Refreshed On" value. FillMobileDeviceGrid reads that value from the last loaded row
            // to judge the age of the data.
            object dbdatetimeinitial = MailSuite.Support.Common.ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", runningDbMode);
            try
            {
                // The next session number is found by asking for MAX([MSession IndexID]) in the
                // provider that matches runningDbMode. If the table does not exist yet, the query
                // throws and the empty catch below keeps the default.
                if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.MsAccess)
                {
                    OleDbConnection connectionOLEChecking = (OleDbConnection)myCurrentDbConnectionObject;
                    using (OleDbCommand commandOLEChecking = new OleDbCommand("select MAX([MSession IndexID]) from " + tableNameUser, connectionOLEChecking))
                    {
                        oriSessionId = commandOLEChecking.ExecuteScalar();
                    }
                }
                else if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.Sqlite)
                {
                    SQLiteConnection connectionSQLiteChecking = (SQLiteConnection)myCurrentDbConnectionObject;
                    using (SQLiteCommand commandSQLiteChecking = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableNameUser, connectionSQLiteChecking))
                    {
                        oriSessionId = commandSQLiteChecking.ExecuteScalar();
                    }
                }
                else if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.MsSql)
                {
                    SqlConnection connectionsqlChecking = (SqlConnection)myCurrentDbConnectionObject;
                    using (SqlCommand commandSQLChecking = new SqlCommand("select MAX([MSession IndexID]) from " + tableNameUser, connectionsqlChecking))
                    {
                        oriSessionId = commandSQLChecking.ExecuteScalar();
                    }
                }
            }
            catch { }

            // On an empty table, MAX returns DBNull, whose ToString() is empty, so the run gets
            // session 1. For example, if the highest stored session is 5, the text "5" is parsed
            // and this run uses 6.
            if (!string.IsNullOrEmpty(oriSessionId.ToString()))
            {
                iSessionId = int.Parse(oriSessionId.ToString());
                iSessionId++;
            }
            else
            {
                iSessionId = 1;
            }

            try
            {
                // The credential and runspace are declared outside the inner try so that its
                // finally block can close the runspace and clear the credential on every path.
                System.Security.SecureString sss = new System.Security.SecureString();
                PSCredential credentialnew = null;
                System.Management.Automation.Runspaces.Runspace runspace = null;

                // Without MFA, a new runspace is opened from the user name and password on each
                // call, and the finally block closes it. With MFA, a runspace shared through
                // Valuestore is reused and is left open.
                if (MailSuite.Support.Valuestore.UseMFA == false)
                {
                    // PSCredential takes a SecureString, so the plain password is copied into one
                    // character by character.
                    foreach (var item in Password)
                    {
                        sss.AppendChar(item);

                    }
                    //Creating the Credential
                    credentialnew = new System.Management.Automation.PSCredential(UserName.ToString(), sss);
                    //Creating the connection info
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credentialnew);
                    ////Setting authentication to basic
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    //Setting the proxy for outlook.
                    if (getproxy())
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;

                    // Both timeouts are in milliseconds, so 50 * 1000 gives 50 seconds for opening
                    // the connection and for each operation. Up to 4 redirects are followed,
                    // because the endpoint may send the client to another server.
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    connectionInfo.OpenTimeout = 50 * 1000;
                    connectionInfo.OperationTimeout = 50 * 1000;
                    // Open() connects synchronously. A transport failure here is caught by the
                    // outer PSRemotingTransportException handler, not the inner one.
                    runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                    runspace.Open();
                }
                else
                {
                    // ConnectToMFA fills this by ref. It is not used later in this method.
                    string usernameO365 = string.Empty;
                    // The first MFA call connects and caches the runspace. Later calls reuse it
                    // and replace it with a new connection if it has been closed.
                    if (MailSuite.Support.Valuestore.RegularRunspace == null)
                    {

                        MailSuite.Support.Common.ConnectToMFA(ref usernameO365, out runspace, "");

                        MailSuite.Support.Valuestore.RegularRunspace = runspace;
                    }
                    else
                    {
                        // The cached runspace is reused as long as its state is anything other
                        // than Closed. Only a Closed runspace triggers a new MFA connection, and
                        // the new one replaces the cached value.
                        runspace = MailSuite.Support.Valuestore.RegularRunspace;
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref usernameO365, out runspace, "");
                            MailSuite.Support.Valuestore.RegularRunspace = runspace;
                        }
                    }
                }

                PowerShell ps = null;
                try
                {
                    // Only one command is built: Get-MobileDevice with ResultSize Unlimited, so
                    // all devices come back in a single Invoke rather than the cmdlet's default
                    // limited page.
                    ps = System.Management.Automation.PowerShell.Create();
                    PSCommand cmd = new PSCommand();
                    cmd.AddCommand("Get-MobileDevice");
                    cmd.AddParameter("ResultSize", "Unlimited");
                    ps.Commands = cmd;
                    // Pointing the PowerShell object at the remote runspace makes Invoke run the
                    // cmdlet on the remote session. Each returned PSObject carries the device
                    // properties that are read below.
                    ps.Runspace = runspace;

                    //Executes the command
                    System.Collections.ObjectModel.Collection<System.Management.Automation.PSObject> collectionPS = ps.Invoke();


                    // Export and Email are enabled as soon as any result arrives, even if every
                    // insert later fails. With zero results, the empty-data path below runs
                    // instead.
                    if (collectionPS.Count > 0)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            btnExport.IsEnabled = true;
                            btnEmail.IsEnabled = true;
                        }));
                        // This list is reused for every device and cleared at the start of each
                        // one. Its positions 0 to 18 follow the order of the Add calls below, and
                        // the later index reads depend on that order.
                        List<object> collectMobileDevice = new List<object>();
                        foreach (PSObject result in collectionPS)
                        {
                            try
                            {
                                // A pending cancel request is passed on to the status updater.
                                // Rows are written only while isProcessEnded is false. After the
                                // process has ended, the rest of the results are still looped over
                                // but nothing more is stored.
                                if (objStatusUpdater.IsCancelRequested)
                                {
                                   objStatusUpdater.CancelProcess();
                                }
                                if (!isProcessEnded)
                                {//We should be checking whether cancelation has been occured and acknowledge back.
                                    collectMobileDevice.Clear();
                                    // Each property is turned into text, or null when the property
                                    // value is null, and then converted by ConvertValueToDbtype
                                    // for the current database mode. Positions: 0 UserDisplayName,
                                    // 1 FriendlyName, 2 DeviceImei, 3 DeviceOS, 4
                                    // DeviceMobileOperator, 5 DeviceOSLanguage, 6
                                    // DeviceTelephoneNumber, 7 DeviceType, 8 DeviceUserAgent, 9
                                    // DeviceModel.
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["UserDisplayName"].Value == null ? (string)null : result.Properties["UserDisplayName"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["FriendlyName"].Value == null ? (string)null : result.Properties["FriendlyName"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["DeviceImei"].Value == null ? (string)null : result.Properties["DeviceImei"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["DeviceOS"].Value == null ? (string)null : result.Properties["DeviceOS"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["DeviceMobileOperator"].Value == null ? (string)null : result.Properties["DeviceMobileOperator"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["DeviceOSLanguage"].Value == null ? (string)null : result.Properties["DeviceOSLanguage"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["DeviceTelephoneNumber"].Value == null ? (string)null : result.Properties["DeviceTelephoneNumber"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["DeviceType"].Value == null ? (string)null : result.Properties["DeviceType"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["DeviceUserAgent"].Value == null ? (string)null : result.Properties["DeviceUserAgent"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["DeviceModel"].Value == null ? (string)null : result.Properties["DeviceModel"].Value.ToString(), "System.String", runningDbMode));
                                    // The date properties at positions 10 (FirstSyncTime), 17
                                    // (WhenCreated) and 18 (WhenChanged) are turned into text with
                                    // the invariant culture, so Convert.ToDateTime below can read
                                    // them back the same way on any machine locale.
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["FirstSyncTime"].Value == null ? (string)null : Convert.ToString(result.Properties["FirstSyncTime"].Value, CultureInfo.InvariantCulture), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["DeviceAccessState"].Value == null ? (string)null : result.Properties["DeviceAccessState"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["DeviceAccessStateReason"].Value == null ? (string)null : result.Properties["DeviceAccessStateReason"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["ClientVersion"].Value == null ? (string)null : result.Properties["ClientVersion"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["ClientType"].Value == null ? (string)null : result.Properties["ClientType"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["IsDisabled"].Value == null ? (string)null : result.Properties["IsDisabled"].Value.ToString(), "System.String", runningDbMode));
                                    // Positions 11 to 16 hold DeviceAccessState,
                                    // DeviceAccessStateReason, ClientVersion, ClientType,
                                    // IsDisabled and Identity, in that order.
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["Identity"].Value == null ? (string)null : result.Properties["Identity"].Value.ToString(), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["WhenCreated"].Value == null ? (string)null : Convert.ToString(result.Properties["WhenCreated"].Value, CultureInfo.InvariantCulture), "System.String", runningDbMode));
                                    collectMobileDevice.Add(MailSuite.Support.Common.ConvertValueToDbtype(result.Properties["WhenChanged"].Value == null ? (string)null : Convert.ToString(result.Properties["WhenChanged"].Value, CultureInfo.InvariantCulture), "System.String", runningDbMode));
                                    // Position 10 (FirstSyncTime) is parsed back to a DateTime and
                                    // written as "MM/dd/yyyy HH:mm:ss" before the per-mode date
                                    // conversion. If parsing throws, the per-row catch logs the
                                    // error, this device is not inserted, and iCount is not
                                    // raised.
                                    object dbCreatedTime = MailSuite.Support.Common.ConvertValueToDbtype(Convert.ToDateTime(collectMobileDevice[10], CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", runningDbMode);
                                    // Position 17 holds WhenCreated. This value is placed at index
                                    // 17 of insertValues, which lands in the [Created Date]
                                    // column.
                                    object dbModifiedTime = MailSuite.Support.Common.ConvertValueToDbtype(Convert.ToDateTime(collectMobileDevice[17], CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", runningDbMode);
                                    // Position 18 holds WhenChanged. This value is placed at index
                                    // 18 of insertValues, which lands in the [Modified Date]
                                    // column.
                                    object dbRefreshTime = MailSuite.Support.Common.ConvertValueToDbtype(Convert.ToDateTime(collectMobileDevice[18], CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", runningDbMode);
                                    // The 21 values follow the column order of the CREATE TABLE
                                    // statements in FillMobileDeviceGrid, because the INSERT names
                                    // no columns. Index 10 maps to First Time Sync, 17 to Created
                                    // Date, 18 to Modified Date, 19 to the session number and 20
                                    // to the shared Refreshed On time.
                                    object[] insertValues = new object[] { Convert.ToString(collectMobileDevice[0]), Convert.ToString(collectMobileDevice[1]), Convert.ToString(collectMobileDevice[2]), Convert.ToString(collectMobileDevice[3]), Convert.ToString(collectMobileDevice[4]), Convert.ToString(collectMobileDevice[5]), Convert.ToString(collectMobileDevice[6]), Convert.ToString(collectMobileDevice[7]), Convert.ToString(collectMobileDevice[8]), Convert.ToString(collectMobileDevice[9]), Convert.ToString(dbCreatedTime), Convert.ToString(collectMobileDevice[11]), Convert.ToString(collectMobileDevice[12]), Convert.ToString(collectMobileDevice[13]), Convert.ToString(collectMobileDevice[14]), Convert.ToString(collectMobileDevice[15]), Convert.ToString(collectMobileDevice[16]), Convert.ToString(dbModifiedTime), Convert.ToString(dbRefreshTime), iSessionId, Convert.ToString(dbdatetimeinitial) };
                                    // One placeholder is built per value. MS Access gets "?",
                                    // because OLE DB binds parameters by position. The other modes
                                    // get named placeholders, so 21 values produce
                                    // "Values(@p0,@p1,...,@p20)".
                                    string InserQueryUserMailboxDelegates = "Insert into " + tableNameUser + " Values(" + string.Join(",", insertValues.Select((value, index) => runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.MsAccess ? "?" : "@p" + index)) + ")";
                                    // The INSERT runs on the connection returned by the settings
                                    // call. The names given to the parameters matter only for SQL
                                    // Server and SQLite. For MS Access, only the order in which
                                    // they are added counts.
                                    if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.MsAccess)
                                    {
                                        OleDbConnection connectionOLEDeleiveries = (OleDbConnection)myCurrentDbConnectionObject;
                                        using (OleDbCommand commandOLEInserForMoverReports = new OleDbCommand(InserQueryUserMailboxDelegates, connectionOLEDeleiveries))
                                        {
                                            // Parameters are added in the same order as
                                            // insertValues, so each value lines up with its
                                            // placeholder in every mode.
                                            for (int index = 0; index < insertValues.Length; index++)
                                                commandOLEInserForMoverReports.Parameters.AddWithValue("@p" + index, insertValues[index]);
                                            commandOLEInserForMoverReports.ExecuteNonQuery();
                                        }

                                    }
                                    else if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.MsSql)
                                    {
                                        SqlConnection connectionsqlDeleiveries = (SqlConnection)myCurrentDbConnectionObject;
                                        using (SqlCommand commandSQLDeleiveries = new SqlCommand(InserQueryUserMailboxDelegates, connectionsqlDeleiveries))
                                        {
                                            for (int index = 0; index < insertValues.Length; index++)
                                                commandSQLDeleiveries.Parameters.AddWithValue("@p" + index, insertValues[index]);
                                            commandSQLDeleiveries.ExecuteNonQuery();
                                        }

                                    }
                                    else if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.Sqlite)
                                    {
                                        SQLiteConnection connectionOLEDeleiveries = (SQLiteConnection)myCurrentDbConnectionObject;
                                        using (SQLiteCommand commandSQLiteInsertForUserMbxDelegates = new SQLiteCommand(InserQueryUserMailboxDelegates, connectionOLEDeleiveries))
                                        {
                                            for (int index = 0; index < insertValues.Length; index++)
                                                commandSQLiteInsertForUserMbxDelegates.Parameters.AddWithValue("@p" + index, insertValues[index]);
                                            commandSQLiteInsertForUserMbxDelegates.ExecuteNonQuery();
                                        }

                                    }
                                    // iCount counts only rows that were actually inserted. It
                                    // decides whether the grid is reloaded. It is not reset in
                                    // this method.
                                    iCount++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one device is only logged, and the loop goes on to
                                // the next device, so a run may store just some of the devices.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMobileDevice - foreach", ex.Message);
                            }
                        }
                        // With doHide set, no grid work is done here. Without it, the grid is
                        // reloaded only if iCount shows that at least one row was inserted, so a
                        // run with no inserts leaves the grid as FillMobileDeviceGrid cleared it.
                        if (doHide == false)
                        {
                            if (iCount != 0)
                            {
                                FillMobileDeviceGrid(false);
                            }
                        }
                    }
                    else
                    {
                        // An empty result either shows the no-data state or, for a hidden run,
                        // marks this report as empty through MainUI.chkEmptyStatus7.
                        if (doHide == false)
                        {
                            DataNotAvailable();
                        }
                        else { MainUI.chkEmptyStatus7 = true; }

                    }
                }

                catch (System.Management.Automation.Remoting.PSRemotingTransportException e)
                {
                    // This handler covers transport failures during Invoke. Failures while opening
                    // the runspace reach the outer handler with the same behaviour.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMobileDevice - PSRemotingTransportException ", e.Message);

                    if (doHide == false)
                    {
                        ConnectionNotAvailable("Unable to connect with your Office365 tenant. Please check your network connection and try again");
                    }
                    else { MainUI.chkEmptyStatus7 = true; }
                }
                catch (Exception ex)
                {
                    // For visible runs, other errors are only logged, so no message is shown to
                    // the user. For hidden runs, the report is marked empty.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMobileDevice - RunSpaceOpen", ex.Message);
                    if (doHide)
                    {
                        MainUI.chkEmptyStatus7 = true;
                    }
                }
                finally
                {
                    try
                    {
                        // Only the per-call runspace opened from a password is closed and
                        // disposed. The MFA runspace stays open in Valuestore so the next call can
                        // reuse it.
                        if (MailSuite.Support.Valuestore.UseMFA == false)
                        {
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        // Disposing and clearing the PowerShell object and the credential sits in
                        // the same try as the runspace close, and any error from them is logged as
                        // RunSpaceClose.
                        ps.Dispose();
                        ps = null;
                        credentialnew = null;
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMobileDevice - RunSpaceClose", ex.Message);

                    }
                }
            }
            catch (System.Management.Automation.Remoting.PSRemotingTransportException e)
            {
                // This handler is reached when the non-MFA runspace.Open or the MFA connect throws
                // a transport error before the inner try is entered.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMobileDevice - PSRemotingTransportException ", e.Message);

                if (doHide == false)
                {
                    ConnectionNotAvailable("Unable to connect with your Office365 tenant. Please check your network connection and try again");
                }
                else { MainUI.chkEmptyStatus7 = true; }
            }
            catch (Exception ex)
            {
                // Other setup errors, such as a failure while building the credential, are only
                // logged. MainUI.chkEmptyStatus7 is not set on this path.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateMobileDevice - PsCredentials", ex.Message);

            }
            // The panel is stopped here after the handled failures as well, because every
            // exception after the session lookup is caught above.
            if (doCheck)
            {

                LoadingPanelStop(false);
            }
        }
        #endregion

        #region To load the grid
        /// <summary>
        /// Shows the newest stored session in grdUser, or collects new data when there is none or
        /// it is too old. doStart true shows the "last run" status text and stops the loading panel
        /// at the end. The false form is the one EnumerateMobileDevice uses after it stores rows.
        /// </summary>
        public void FillMobileDeviceGrid(bool doStart)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    // The status text depends on the caller: a first check, a cancel in progress
                    // (isProcessEnded is true), or a reload after new data was collected.
                    if (doStart)
                        objStatusUpdater.OnProcessStatusUpdate("Checking report data from last run...");
                    else
                    {
                        if (isProcessEnded == true)
                        {
                            objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                        }
                        else
                            objStatusUpdater.OnProcessStatusUpdate("Loading report data...");
                    }

                }));
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMobileDeviceGrid - Loading Report ", ex.Message);
            }
            try
            {
                string tableNameMobileDevice = "GetMobileDevice_tbl";
                object oriMaxSessionId = "";

                // grdUserTable is the DataTable that the adapters fill. Clearing it first means
                // Fill holds only the rows of the chosen session, not rows from an earlier load.
                grdUserTable.Rows.Clear();

                SPOnlineReporter.DatabaseSettings myCurrentDbSettings = new SPOnlineReporter.DatabaseSettings();
                string sLogFolder = MailSuite.Support.Common.getLogFOlder();
                string sSettingsFile = string.Format(@"{0}\{1}\{2}.XML", sLogFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string sDbLocation = string.Empty;
                string sDbName = string.Empty;
                string sDbUserName = string.Empty;
                short sDbAuthentiacationMode = 0;
                short runningDbMode = 0;

                // Called only for runningDbMode and the connection. The MS Access branch ignores
                // the returned connection and opens its own.
                object myCurrentDbConnectionObject = myCurrentDbSettings.GetSqlServerSettingsFromXML(sSettingsFile, ref sDbAuthentiacationMode, ref sDbLocation, ref sDbName, ref sDbUserName, ref runningDbMode, MailSuite.Support.Valuestore.TenantName);
                if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.MsAccess)
                {
                    // MS Access uses its own ACE OLE DB connection to the file at
                    // Valuestore.accessdblocation. It is opened here and is not taken from the
                    // settings call.
                    OleDbConnection connectionOleMaxSessionId = new OleDbConnection();
                    connectionOleMaxSessionId.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + MailSuite.Support.Valuestore.accessdblocation;
                    connectionOleMaxSessionId.Open();

                    Thread.Sleep(500);

                    // DoesTableExistInDatabase takes one connection per provider plus the mode.
                    // The SQL Server and SQLite connections here are new, empty instances, so only
                    // the OLE DB connection is really used.
                    SqlConnection connectionsqlChecking = new SqlConnection();
                    SQLiteConnection connectionSqliteChecking = new SQLiteConnection();
                    // On first use the table is created with 21 columns. In that case no MAX query
                    // runs, oriMaxSessionId stays "", and the method goes on to
                    // EnumerateMobileDevice to fill the new table.
                    if (!DoesTableExistInDatabase(tableNameMobileDevice, connectionsqlChecking, connectionOleMaxSessionId, connectionSqliteChecking, (short)MailSuite.Support.Common.DbModeForLog.MsAccess))
                    {
                        // LONGTEXT and datetime are Access types. The column order must match
                        // insertValues in EnumerateMobileDevice, because its INSERT lists no
                        // column names.
                        OleDbCommand commanOleCreateTableUserMailbox = new OleDbCommand("CREATE TABLE " + "[" + tableNameMobileDevice + "]" + " " + "([User Name] " + "LONGTEXT" + ", " + "[Mobile Name] " + "LONGTEXT" + ", " + "[IMEI Number]" + " " + "LONGTEXT" + ", " + "[Device OS] " + "LONGTEXT" + ", " + "[Mobile Operator]" + " " + "LONGTEXT" + ", " + "[OS Language] " + "LONGTEXT" + ", " + "[Mobile Number]" + " " + "LONGTEXT" + ", " + "[Device Type] " + "LONGTEXT" + ", " + "[DeviceUserAgent]" + " " + "LONGTEXT" + ", " + "[Device Model] " + "LONGTEXT" + ", " + "[First Time Sync]" + " " + "datetime" + ", " + "[Device Access State] " + "LONGTEXT" + ", " + "[Device Access State Reason] " + "LONGTEXT" + ", " + "[Client Version] " + "LONGTEXT" + ", " + "[Client Type]" + " " + "LONGTEXT" + ", " + "[IsDisabled]" + " " + "LONGTEXT" + ", " + "[Identity]" + " " + "LONGTEXT" + ", " + "[Created Date]" + " " + "datetime" + ", " + "[Modified Date]" + " " + "datetime" + ", " + "[MSession IndexID]" + " integer, " + "[Refreshed On]" + " " + "datetime" + ")", connectionOleMaxSessionId);
                        commanOleCreateTableUserMailbox.ExecuteNonQuery();
                    }
                    else
                    {
                        Thread.Sleep(500);
                        // The highest session number marks the newest run, and only that run is
                        // loaded below. Older sessions stay in the table.
                        OleDbCommand commanOleMaxSessionId = new OleDbCommand("select MAX([MSession IndexID]) from " + tableNameMobileDevice, connectionOleMaxSessionId);
                        oriMaxSessionId = commanOleMaxSessionId.ExecuteScalar();
                    }
                }
                else if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.MsSql)
                {
                    // SQL Server and SQLite reuse the connection returned by the settings call for
                    // the table check, table creation, MAX query and the later SELECT.
                    SqlConnection connectionSqlMaxSessionId = (SqlConnection)myCurrentDbConnectionObject;
                    OleDbConnection connectionOLEChecking = new OleDbConnection();
                    SQLiteConnection connectionSqliteChecking = new SQLiteConnection();
                    if (!DoesTableExistInDatabase(tableNameMobileDevice, connectionSqlMaxSessionId, connectionOLEChecking, connectionSqliteChecking, (short)MailSuite.Support.Common.DbModeForLog.MsSql))
                    {
                        // The same 21 columns as in the Access and SQLite schemas, using
                        // nvarchar(max), datetime and int, all nullable, in the same order.
                        SqlCommand commanSqlCreateTableUserMailbox = new SqlCommand("CREATE TABLE " + tableNameMobileDevice + " " + "([User Name] " + "[nvarchar](max) NULL" + ", " + "[Mobile Name]" + "[nvarchar](max) NULL" + ", " + "[IMEI Number]" + "[nvarchar](max) NULL" + ", " + "[Device OS] " + "[nvarchar](max)  NULL" + ", " + "[Mobile Operator]" + " " + "[nvarchar](max) NULL" + ", " + " [OS Language] " + "[nvarchar](max) NULL" + ", " + "[Mobile Number]" + "[nvarchar](max) NULL" + ", " + "[Device Type] " + "[nvarchar](max)  NULL" + ", " + "[DeviceUserAgent]" + " " + "[nvarchar](max) NULL" + ", " + "[Device Model] " + "[nvarchar](max) NULL" + ", " + "[First Time Sync]" + "[datetime] NULL" + ", " + "[Device Access State] " + "[nvarchar](max)  NULL" + ", " + "[Device Access State Reason] " + "[nvarchar](max) NULL" + ", " + "[Client Version] " + "[nvarchar](max) NULL" + ", " + "[Client Type]" + "[nvarchar](max) NULL" + ", " + "[IsDisabled]" + " " + "[nvarchar](max) NULL" + ", " + "[Identity]" + " " + "[nvarchar](max) NULL" + ", " + "[Created Date]" + " " + "[datetime] NULL" + ", " + "[Modified Date]" + " " + "[datetime] NULL" + ", " + "[MSession IndexID]" + " [int] NULL, " + "[Refreshed On]" + " " + "[datetime] NULL" + ")", connectionSqlMaxSessionId);
                        commanSqlCreateTableUserMailbox.ExecuteNonQuery();
                    }
                    else
                    {
                        Thread.Sleep(500);
                        SqlCommand commanSqlMaxSessionId = new SqlCommand("select MAX([MSession IndexID]) from " + tableNameMobileDevice, connectionSqlMaxSessionId);
                        oriMaxSessionId = commanSqlMaxSessionId.ExecuteScalar();
                    }

                }
                else if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.Sqlite)
                {
                    SqlConnection connectionSqlChecking = new SqlConnection();
                    OleDbConnection connectionOLEChecking = new OleDbConnection();
                    SQLiteConnection connectionSQLiteMaxSessionId = (SQLiteConnection)myCurrentDbConnectionObject;
                    if (!DoesTableExistInDatabase(tableNameMobileDevice, connectionSqlChecking, connectionOLEChecking, connectionSQLiteMaxSessionId, (short)MailSuite.Support.Common.DbModeForLog.Sqlite))
                    {
                        // The SQLite form of the same schema. The session number and the three
                        // date columns keep int and datetime types, so the reads below can use
                        // Field<DateTime>.
                        SQLiteCommand commanSQLiteCreateTableUserMailbox = new SQLiteCommand("CREATE TABLE " + tableNameMobileDevice + " " + "([User Name] " + "[nvarchar]" + " NULL" + ", " + "[Mobile Name]" + "[nvarchar] NULL" + ", " + "[IMEI Number]" + "[nvarchar] NULL" + ", " + "[Device OS] " + "[nvarchar]  NULL" + ", " + "[Mobile Operator]" + " " + "[nvarchar]" + " NULL" + ", " + " [OS Language] " + "[nvarchar]" + " NULL" + ", " + "[Mobile Number]" + "[nvarchar] NULL" + ", " + "[Device Type] " + "[nvarchar]  NULL" + ", " + "[DeviceUserAgent]" + " " + "[nvarchar]" + " NULL" + ", " + "[Device Model] " + "[nvarchar]" + " NULL" + ", " + "[First Time Sync]" + "[datetime] NULL" + ", " + "[Device Access State] " + "[nvarchar]  NULL" + ", " + "[Device Access State Reason] " + "[nvarchar]" + " NULL" + ", " + "[Client Version] " + "[nvarchar] NULL" + ", " + "[Client Type]" + "[nvarchar] NULL" + ", " + "[IsDisabled]" + " " + "[nvarchar]" + " NULL" + ", " + "[Identity]" + " " + "[nvarchar]" + " NULL" + ", " + "[Created Date]" + " " + "[datetime] NULL" + ", " + "[Modified Date]" + " " + "[datetime] NULL" + ", " + "[MSession IndexID]" + " [int] NULL, " + "[Refreshed On]" + " " + "[datetime] NULL" + ")", connectionSQLiteMaxSessionId);
                        commanSQLiteCreateTableUserMailbox.ExecuteNonQuery();
                    }
                    else
                    {
                        Thread.Sleep(500);
                        SQLiteCommand commanSQLiteMaxSessionId = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableNameMobileDevice, connectionSQLiteMaxSessionId);
                        oriMaxSessionId = commanSQLiteMaxSessionId.ExecuteScalar();
                    }

                }
                // An empty value means the table was just created, or it holds no rows (DBNull),
                // so data is collected instead of loaded.
                if (!string.IsNullOrEmpty(oriMaxSessionId.ToString()))
                {
                    if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.MsAccess)
                    {
                        // A second Access connection is opened for the SELECT, again from
                        // accessdblocation.
                        OleDbConnection connectionOleMaxSessionIdLoading = new OleDbConnection();
                        connectionOleMaxSessionIdLoading.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + MailSuite.Support.Valuestore.accessdblocation;
                        connectionOleMaxSessionIdLoading.Open();

                        Thread.Sleep(500);
                        // The session number is unboxed with (int) and placed straight into the
                        // WHERE clause, so exactly one session's rows are loaded.
                        OleDbCommand commanOleFetchDatatableUserMailbox = new OleDbCommand("select * from " + tableNameMobileDevice + " " + "where [MSession IndexID] = " + (int)oriMaxSessionId, connectionOleMaxSessionIdLoading);
                        using (OleDbDataAdapter adapterOleFetchDatatableUserMailbox = new OleDbDataAdapter(commanOleFetchDatatableUserMailbox))
                        {
                            adapterOleFetchDatatableUserMailbox.Fill(grdUserTable);
                        }
                    }
                    else if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.MsSql)
                    {

                        // For SQL Server, the MAX result is also unboxed with (int) before it is
                        // put into the WHERE clause.
                        SqlConnection connectionSqlMaxSessionLoading = (SqlConnection)myCurrentDbConnectionObject;
                        SqlCommand commanSqlFetchDatatableUserMailbox = new SqlCommand("select * from " + tableNameMobileDevice + " " + "where [MSession IndexID] = " + (int)oriMaxSessionId, connectionSqlMaxSessionLoading);
                        using (SqlDataAdapter adapterSqlFetchDatatableUserMailbox = new SqlDataAdapter(commanSqlFetchDatatableUserMailbox))
                        {
                            adapterSqlFetchDatatableUserMailbox.Fill(grdUserTable);
                        }
                    }
                    else if (runningDbMode == (short)MailSuite.Support.Common.DbModeForLog.Sqlite)
                    {
                        SQLiteConnection connectionSQLiteMaxSessionLoading = (SQLiteConnection)myCurrentDbConnectionObject;
                        // For SQLite, the session number is parsed from its text instead of
                        // unboxed with (int), which works whatever integer type the provider
                        // returns for MAX.
                        int sessionID = int.Parse(oriMaxSessionId.ToString());
                        SQLiteCommand commanSQLiteFetchDatatableUserMailbox = new SQLiteCommand("select * from " + tableNameMobileDevice + " " + "where [MSession IndexID] = " + sessionID, connectionSQLiteMaxSessionLoading);
                        using (SQLiteDataAdapter adapterSQLiteFetchDatatableUserMailbox = new SQLiteDataAdapter(commanSQLiteFetchDatatableUserMailbox))
                        {
                            adapterSQLiteFetchDatatableUserMailbox.Fill(grdUserTable);
                        }
                    }
                    if (grdUserTable.Rows.Count != 0)//Since the dogrid is not binded, we cannot check number of rows directly from datagrid
                    {
                        // Export and Email are turned on only when the loaded session has rows.
                        // Otherwise DataNotAvailable handles the empty case.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            btnExport.IsEnabled = true;
                            btnEmail.IsEnabled = true;
                        }));
                        // Every row of a session shares one Refreshed On value, so reading the
                        // last row gives the time of that run. The value is kept as text in
                        // txtDateTime for the age check below.
                        txtDateTime = grdUserTable.Rows[grdUserTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                        // ControlRearrange runs only while isAdded is true and then clears it, so
                        // later loads skip it until the flag is set to true again.
                        if (isAdded)
                        {
                            ControlRearrange();//To add a control on load the second time and every other subsequent loads, we have added the code when first time drawing is expected.
                            isAdded = false;
                        }
                        Thread.Sleep(500);

                        // Data is shown only while its age in whole days is below
                        // DataRetentionSettings. For example, with a setting of 7, data refreshed
                        // 3 days ago is shown, while data refreshed 10 days ago leads to a new
                        // collection through EnumerateMobileDevice.
                        if ((DateTime.Now - Convert.ToDateTime(txtDateTime)).Days < MailSuite.Support.Valuestore.DataRetentionSettings)
                        {
                            // Grid columns and items are rebuilt on the dispatcher thread, because
                            // WPF controls can only be changed there.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                            {
                                // Columns are cleared and ItemsSource is set to null before
                                // columns are added again, so repeated loads do not pile up
                                // duplicate columns.
                                grdUser.Columns.Clear();
                                grdUser.ItemsSource = null;
                                if (grdUserTable.Rows.Count > 0)
                                {
                                    // One text column is built per DataTable column, bound by
                                    // column name. For this reason the grid's headers are the
                                    // database column names, such as "User Name" and "MSession
                                    // IndexID".
                                    foreach (DataColumn column in grdUserTable.Columns)
                                    {
                                        DataGridTextColumn textColumn = new DataGridTextColumn();
                                        textColumn.Header = column.ColumnName;


                                        textColumn.Binding = new System.Windows.Data.Binding(column.ColumnName);
                                        // Columns size to their cell content but stay between 150
                                        // and 300 pixels wide. Longer text wraps, in both the
                                        // display style and the editing style below.
                                        textColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                                        textColumn.MaxWidth = 300;
                                        textColumn.MinWidth = 150;

                                        Style cellStyle = new Style(typeof(TextBlock));
                                        cellStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                        textColumn.ElementStyle = cellStyle;

                                        Style RowcellStyle = new Style(typeof(TextBox));
                                        RowcellStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                        textColumn.EditingElementStyle = RowcellStyle;

                                        grdUser.Columns.Add(textColumn);


                                    }
                                }

                                System.Data.DataView view = grdUserTable.DefaultView;
                                // The grid shows the rows through the table's DefaultView, sorted
                                // by the "User Name" column, and not in the order they were
                                // inserted.
                                view.Sort = "User Name asc";

                                grdUser.ItemsSource = view;

                                // dtDialogBox1 gets a copy of the sorted rows taken from the
                                // grid's view. The four named columns are then passed to
                                // RemoveColumns.
                                dtDialogBox1 = (grdUser.ItemsSource as DataView).ToTable();
                                dtDialogBox1.Columns.RemoveColumns(new string[] { "DeviceUserAgent", "Device Model", "Refreshed On", "MSession IndexID" });
                                
                                lblNumDays1.Content = "List of Mobile Devices";
                                // The refresh label shows the same last-row Refreshed On value
                                // that the age check used.
                                lblChartRefreshText.Text = grdUserTable.Rows[grdUserTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                            }));
                        }
                        else
                        {
                            // Stale data is collected again with the stored user name and
                            // password, with the panel left untouched and the grid shown. After it
                            // inserts rows, EnumerateMobileDevice calls
                            // FillMobileDeviceGrid(false) again.
                            EnumerateMobileDevice(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), false, false);
                        }
                    }
                    else
                    {
                        // A session number was found but the SELECT returned no rows, so the empty
                        // state is shown instead of collecting data again.
                        DataNotAvailable();
                    }
                }
                else
                {
                    // No session is stored yet, so the first collection runs here. Its
                    // FillMobileDeviceGrid(false) call afterwards then finds the session it just
                    // wrote.
                    EnumerateMobileDevice(MailSuite.Support.Valuestore.UserName.ToString(), MailSuite.Support.Valuestore.Password.ToString(), false, false);
                }
                // Only a call with doStart true stops the panel here. The inner call with false
                // leaves the panel to the outer caller.
                if (doStart)
                    LoadingPanelStop(false);
            }
            catch (Exception ex)
            {
                // Any failure while reading from the database, creating the table or loading the
                // grid ends up here and is only logged. The panel is not stopped on this path.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMobileDeviceGrid - End ", ex.Message);
            }
        }
        #endregion
    }
}
