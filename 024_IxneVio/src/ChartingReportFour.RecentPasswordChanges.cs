/*
 * Collects each Office 365 user's last password change through PowerShell, stores the results in a
 * database table as one numbered session, and shows the newest session in the report grid. The
 * database kind is read from the server settings XML as a number: 0 uses OleDb, 1 uses SqlClient
 * and 2 uses SQLite, and both methods branch on it for every query. FillRecentPasswordChangeGrid
 * creates the table if it is missing and loads the rows of the highest session ID. It calls
 * EnumerateRecentPasswordChange when there is no session yet or the newest one is too old.
 * EnumerateRecentPasswordChange writes a new session numbered one above the current maximum and,
 * when rows were stored and doHide is false, calls back into FillRecentPasswordChangeGrid to
 * display them. UI changes go through Dispatcher.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportFour.xaml
    /// </summary>
    public partial class ChartingReportFour : UserControl
    {
        /// <summary>
        /// Gathers users with Get-MsolUser and inserts one row per user under a new session ID.
        /// docheck wraps the run in LoadingPanelStart and LoadingPanelStop. doHide false lets it
        /// show the grid, or the no-data view, when it finishes. Errors are logged at three levels
        /// (per user, per PowerShell run, and around runspace setup), so the method itself never
        /// throws.
        /// </summary>
        private void EnumerateRecentPasswordChange(string UserName,string Password,bool docheck,bool doHide)
        {
            if(docheck)
            {
                this.LoadingPanelStart();
            }
            try
            {
                // The status text is queued on the dispatcher, so it may appear after the work
                // below has started; a failure to queue it is only logged.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    this.objStatusUpdater.OnProcessStatusUpdate("Collecting report data...");
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "EnumerateRecentPasswordChange - Collecting Data ", ex.Message);
            }
           
            int sessionServerId;
            // Starts as an empty string, so if the MAX query below throws, the check after it sees
            // an empty value and the session ID falls back to 1.
            object ssServer = "";
            string TableName = "GetRecentPasswordChange_tbl";
            SPOnlineReporter.DatabaseSettings serversettings = new SPOnlineReporter.DatabaseSettings();
            string strLogPath = MailSuite.Support.Common.getLogFOlder();
            string strXMLPathServer = string.Format(@"{0}\{1}\{2}.XML", strLogPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string AtSchemaName = string.Empty;
            string strAtDbName = String.Empty;
            string strAtserver = String.Empty;
            short nAtAuthenticationType = 0;
            short nAFnDbType = 0;
            // Returns the configured connection as a plain object and fills the ref values.
            // nAFnDbType decides which connection type each branch casts it to; that connection is
            // used as returned and is never opened or closed here.
            object OBJconnsetting = serversettings.GetSqlServerSettingsFromXML(strXMLPathServer, ref nAtAuthenticationType, ref strAtserver, ref AtSchemaName, ref strAtDbName, ref nAFnDbType, Valuestore.TenantName);

             // Taken once per run and written into the last column (Refreshed On) of every
             // inserted row, so all rows of one session share the same refresh time.
             object SqlSessionID = Common.ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", nAFnDbType);
            // Reads the highest session ID already stored. An empty table gives DBNull, whose
            // ToString is empty, and any failure is swallowed, leaving ssServer empty.
            try
            {
                #region RetrieveSessionID
                //Finding Session ID
                if (nAFnDbType == 0)
                {
                    OleDbConnection Con = (OleDbConnection)OBJconnsetting;
                    SqlConnection conn = new SqlConnection();
                    using (OleDbCommand cmdESID = new OleDbCommand("select MAX([MSession IndexID]) from " + TableName, Con))
                    {
                        ssServer = cmdESID.ExecuteScalar();
                    }
                }
                else if (nAFnDbType == 1)
                {
                    SqlConnection conn = (SqlConnection)OBJconnsetting;
                    OleDbConnection Con = new OleDbConnection();
                    using (SqlCommand cmdESID = new SqlCommand("select MAX([MSession IndexID]) from " + TableName, conn))
                    {
                        ssServer = cmdESID.ExecuteScalar();
                    }
                }
                else if (nAFnDbType == (short)2)
                {
                    SQLiteConnection Scon = (SQLiteConnection)OBJconnsetting;
                    OleDbConnection Ncom = new OleDbConnection();
                    using (SQLiteCommand cmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + TableName, Scon))
                    {
                        ssServer = cmd.ExecuteScalar();
                    }

                }
                #endregion
            }
            catch
            {
            }
            //if Enumeration has been done,In Ambiguous condition where Monitoring dashboard shows no data,need to collect new session data
            if (!string.IsNullOrEmpty(ssServer.ToString()))
            {
                // For example, a stored maximum of 4 makes this run session 5, so
                // FillRecentPasswordChangeGrid, which reads the maximum, will pick up this run's
                // rows.
                sessionServerId = int.Parse(ssServer.ToString());
                sessionServerId = sessionServerId + 1;
            }
            else
            {
                sessionServerId = 1;
            }
            try
            {
                
                //Create Powershell to execute Powershell cmdlet
                //Create Credentials to use for Remote Powershell Connection
                System.Security.SecureString _pass = new System.Security.SecureString();
                PSCredential _credentials = null;
                Runspace runspace = null;
                // Without MFA a fresh runspace is built from the stored name and password and
                // closed again in the finally block. With MFA one shared runspace is kept in
                // Valuestore and only replaced when it is closed, so it is not disposed here.
                if(!Valuestore.UseMFA)
                {
                // The plain password is copied character by character into a SecureString, because
                // PSCredential takes the password in that form.
                foreach (char c in Password)
                {
                    _pass.AppendChar(c);
                }
                _credentials = new PSCredential(UserName, _pass);
                //Using runspace to invoke Powershell command in Restricted RunspaceOne
                InitialSessionState Initial = InitialSessionState.CreateDefault();
                // Importing MSOnline makes Connect-MsolService and Get-MsolUser available in the
                // new runspace.
                Initial.ImportPSModule(new[] { "MSOnline" });
                runspace = RunspaceFactory.CreateRunspace(Initial);
                runspace.Open();
                }
                else
                {
                    string TokenString = string.Empty;
                    // The first MFA call connects and stores the runspace. Later calls reuse it
                    // and reconnect only when its state is Closed, so other states are used as
                    // they are.
                    if (Valuestore.RegularRunspace == null)
                    {
                        Common.ConnectToMFA(ref TokenString, out runspace);
                        Valuestore.RegularRunspace = runspace;
                    }
                    else
                    {
                        runspace = Valuestore.RegularRunspace;
                        if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                        {
                            Common.ConnectToMFA(ref TokenString, out runspace);
                            Valuestore.RegularRunspace = runspace;
                        }
                    }
                    
                }
                // Declared outside the try so the finally block can dispose it.
                PowerShell ps = null;
                //Connecting to Office365 tenant using the credentials
                try
                {
                     ps = PowerShell.Create();
                PSCommand command = new PSCommand();
                // Both commands run in the same runspace, so Get-MsolUser uses the session that
                // Connect-MsolService opened. In the MFA branch _credentials is still null at this
                // point.
                command.AddCommand("Connect-MsolService");
                command.AddParameter("Credential", _credentials);
                ps.Commands = command;
                ps.Runspace = runspace;
                ps.Invoke();
                command = new PSCommand();
                command.AddCommand("Get-MsolUser");
                // The All switch asks for every user in the tenant instead of a limited first
                // batch.
                command.AddParameter("All");
                ps.Commands = command;
                ps.Runspace = runspace;
                Collection<PSObject> PSOutput = ps.Invoke();

                //Processing the result
                if (PSOutput.Count > 0)
                {
                    // Export and email are enabled as soon as any user is returned, before any row
                    // has been stored.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                         this.btnExport.IsEnabled = true;
                        this.btnEmail.IsEnabled = true;
                    }));
                    // One list is reused for every user and cleared on each pass. Its eleven
                    // positions follow the table's first eleven columns, from User Name to
                    // Country.
                    List<object> PachangeData = new List<object>();
                    //Loop for iterating the result
                    foreach (PSObject singlePSOutput in PSOutput)
                        {
                            try
                            {
                                // A cancel request is passed on to the status updater. The insert
                                // below is then gated only by isProcessEnded, so the loop still
                                // walks the remaining output but stores nothing once that flag is
                                // set.
                                if (this.objStatusUpdater.IsCancelRequested)
                                {
                                    this.objStatusUpdater.CancelProcess();
                                }
                                if (this.isProcessEnded==false)
                                {
                                    PachangeData.Clear();
                                    //Getting the filed from resulted object
                                    PachangeData.Add(singlePSOutput.Properties["DisplayName"].Value == null ? null : singlePSOutput.Properties["DisplayName"].Value.ToString());
                                    // Kept as the raw property value, not a string, because it is
                                    // turned into a DateTime for the insert below.
                                    PachangeData.Add(singlePSOutput.Properties["LastPasswordChangeTimestamp"].Value);
                                    PachangeData.Add(singlePSOutput.Properties["FirstName"].Value == null ? null : singlePSOutput.Properties["FirstName"].Value.ToString());
                                    PachangeData.Add(singlePSOutput.Properties["LastName"].Value == null ? null : singlePSOutput.Properties["LastName"].Value.ToString());
                                    PachangeData.Add(singlePSOutput.Properties["MobilePhone"].Value == null ? null : singlePSOutput.Properties["MobilePhone"].Value.ToString());
                                    PachangeData.Add(singlePSOutput.Properties["Title"].Value == null ? null : singlePSOutput.Properties["Title"].Value.ToString());
                                    PachangeData.Add(singlePSOutput.Properties["Department"].Value == null ? null : singlePSOutput.Properties["Department"].Value.ToString());
                                    PachangeData.Add(singlePSOutput.Properties["Office"].Value == null ? null : singlePSOutput.Properties["Office"].Value.ToString());
                                    PachangeData.Add(singlePSOutput.Properties["StreetAddress"].Value == null ? null : singlePSOutput.Properties["StreetAddress"].Value.ToString());
                                    PachangeData.Add(singlePSOutput.Properties["City"].Value == null ? null : singlePSOutput.Properties["City"].Value.ToString());
                                    PachangeData.Add(singlePSOutput.Properties["Country"].Value == null ? null : singlePSOutput.Properties["Country"].Value.ToString());
                                    //Saving the result into database
                                    object DateRefreshed = Common.ConvertValueToDbtype((Convert.ToDateTime(PachangeData[1], CultureInfo.InvariantCulture)).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", nAFnDbType);
                                    string[] textParams = new string[PachangeData.Count];
                                    for (int p = 0; p < textParams.Length; p++)
                                    {
                                        // Slot 1 gets no parameter because the date is written
                                        // inline. With SqlClient the names are @p0, null, @p2 …
                                        // @p10. With OleDb every name is "?" and the values bind
                                        // by position, which works because AddTextParameters adds
                                        // them in index order 0, 2, 3 … 10.
                                        textParams[p] = p == 1 ? null : (nAFnDbType == 0 ? "?" : "@p" + p);
                                    }
                                    // The value order must match the CREATE TABLE column order in
                                    // FillRecentPasswordChangeGrid: eleven user fields, then the
                                    // session ID, then SqlSessionID as Refreshed On. For SqlClient
                                    // the SQL reads "Values(@p0,<date>,@p2,…,@p10,5,<time>)" when
                                    // the session is 5.
                                    string strSqlPwdChange = "Insert into " + TableName + " Values(" + textParams[0] + "," + DateRefreshed + "," + textParams[2] + "," + textParams[3] + "," + textParams[4] + "," + textParams[5] + "," + textParams[6] + "," + textParams[7] + "," + textParams[8] + "," + textParams[9] + "," + textParams[10] + "," + sessionServerId + "," + SqlSessionID + ")";
                                    if (nAFnDbType == 0)
                                    {
                                        OleDbConnection Con = (OleDbConnection)OBJconnsetting;
                                        using (OleDbCommand cmdM = new OleDbCommand(strSqlPwdChange, Con))
                                        {
                                            // Attaches the ten text values; slot 1 is skipped
                                            // because its name is null.
                                            AddTextParameters(cmdM, PachangeData, textParams);
                                            cmdM.ExecuteNonQuery();
                                        }
                                    }
                                    else if (nAFnDbType == 1)
                                    {

                                        SqlConnection conn = (SqlConnection)OBJconnsetting;
                                        using (SqlCommand cmd = new SqlCommand(strSqlPwdChange, conn))
                                        {
                                            AddTextParameters(cmd, PachangeData, textParams);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                    else if (nAFnDbType == (short)2)
                                    {
                                        SQLiteConnection Scon = (SQLiteConnection)OBJconnsetting;
                                        using (SQLiteCommand cmd = new SQLiteCommand(strSqlPwdChange, Scon))
                                        {
                                            AddTextParameters(cmd, PachangeData, textParams);
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                    // iCount only counts rows that were actually inserted. The
                                    // grid fill below depends on it being non-zero.
                                    iCount++;
                                }
                               
                            }
                            catch (Exception aex)
                            {
                                // A user whose row fails to build or insert is logged and skipped,
                                // and the loop goes on with the next user.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "EnumerateRecentPasswordChange - foreach", aex.Message);
                            }
                        }
                        //Triggering the UI which fill the data in Grid

                        if (doHide == false && iCount != 0)
                        {
                            // Runs only when doHide is false and iCount is not zero. With doHide
                            // true, rows are stored but the grid is not refreshed.
                            this.FillRecentPasswordChangeGrid(false);
                        }

                    }
                    else
                    {
                        //Showing NoDataAvailable UI
                        if (doHide == false)
                        {
                            // Reached only when Get-MsolUser returned nothing. In that case no
                            // rows are written and the session number is not used.
                            DataNotAvailable();
                        }

                    }
                }
                catch (Exception aex)
                {
                    // Catches failures in the connect and query steps, such as a rejected login,
                    // after the runspace has been created.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "EnumerateRecentPasswordChange - RunSpaceOpen", aex.Message);
                }
                finally
                {
                    //Dispoing the runspaces
                    try
                    {
                        // Only the runspace created for this call is closed and disposed. The
                        // shared MFA runspace stays open for later reports.
                        if (!Valuestore.UseMFA)
                        {
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        // Runs in the same try as the runspace cleanup, so an exception here is
                        // logged rather than thrown to the caller.
                        ps.Dispose();
                        ps = null;
                        _credentials = null;
                    }
                    catch (Exception aex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "EnumerateRecentPasswordChange - RunSpaceClose", aex.Message);
                    }
                }
            }
            catch (Exception aex)
            {
                // Catches failures while building the credentials, opening the runspace or
                // connecting through MFA. In those cases no PowerShell command is run.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "EnumerateRecentPasswordChange - PsCredentials", aex.Message);
            }
            // The loading panel is stopped whatever was stored; DataNotAvailable keeps its
            // message in place of the grid.
            if (docheck)
            {
                // Pairs with the LoadingPanelStart at the top of the method, so both depend on the
                // same docheck flag.
                this.LoadingPanelStop(false);
            }
        }
        /// <summary>
        /// Adds one parameter per non-null name, taking the value at the same index. Working
        /// through IDbCommand lets the OleDb, SqlClient and SQLite commands share this code. values
        /// must have at least as many entries as names.
        /// </summary>
        private static void AddTextParameters(IDbCommand command, List<object> values, string[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                // A null name marks a value that is already written into the SQL text, so no
                // parameter is added for it.
                if (names[i] == null)
                {
                    continue;
                }
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = names[i];
                // Null property values are stored as DBNull.Value, which becomes a database NULL.
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }
        /// <summary>
        /// Shows the newest stored session, creating the table first if needed. It starts a new
        /// enumeration when there is no session or the data is too old. doStart only chooses the
        /// status text and whether the loading panel is stopped at the end.
        /// </summary>
        public void FillRecentPasswordChangeGrid(bool doStart)
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // doStart true marks the first load. Otherwise the message depends on whether
                    // a cancellation has ended the process.
                    if (doStart)
                    {
                        this.objStatusUpdater.OnProcessStatusUpdate("Checking report data from last run...");
                    }
                    else
                    {
                        if (this.isProcessEnded == true)
                        {
                            this.objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                        }
                        else
                        {
                            this.objStatusUpdater.OnProcessStatusUpdate("Loading report data...");
                        }
                    }

                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillRecentPasswordChangeGrid - Loading Report ", ex.Message);
            }
            try
            {
                System.Data.DataTable grdGroupTable = new System.Data.DataTable();
                //Excute query and check the existance of table
                string TableName = "GetRecentPasswordChange_tbl";
                string[] Groupcolumns = new string[] { };
                // Stays empty when the table is created just below, which sends control to a fresh
                // enumeration further down.
                object ssServer = "";
                SPOnlineReporter.DatabaseSettings serversettings = new SPOnlineReporter.DatabaseSettings();
                string strLogPath = MailSuite.Support.Common.getLogFOlder();
                string strXMLPathServer = string.Format(@"{0}\{1}\{2}.XML", strLogPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string AtSchemaName = string.Empty;
                string strAtDbName = String.Empty;
                string strAtserver = String.Empty;
                short nAtAuthenticationType = 0;
                short nAFnDbType = 0;
                // Reads the same settings file as EnumerateRecentPasswordChange, so both methods
                // work against the same database.
                object OBJconnsetting = serversettings.GetSqlServerSettingsFromXML(strXMLPathServer, ref nAtAuthenticationType, ref strAtserver, ref AtSchemaName, ref strAtDbName, ref nAFnDbType, Valuestore.TenantName);
                if (nAFnDbType == 0)
                {
                    OleDbConnection Ncon = (OleDbConnection)OBJconnsetting;
                    SqlConnection scon = new SqlConnection();
                    SQLiteConnection scon1 = new SQLiteConnection();
                    // DoesTableExistInDatabase receives one connection of each kind plus the type
                    // number. Only the connection cast from the settings object is the configured
                    // one.
                    if (this.DoesTableExistInDatabase(TableName, scon, Ncon, scon1, 0) == false)
                    {
                        // Defines thirteen columns in the order the insert writes them; MSession
                        // IndexID and Refreshed On come last.
                        using (OleDbCommand cmd = new OleDbCommand("CREATE TABLE [" + TableName + "] ([User Name] LONGTEXT, [Password Change Datetime] datetime, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Mobile] LONGTEXT, [Title] LONGTEXT, [Department] LONGTEXT, [Office] LONGTEXT, [Address] LONGTEXT, [City] LONGTEXT, [Country] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)", Ncon))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (OleDbCommand cmdM = new OleDbCommand("select MAX([MSession IndexID]) from " + TableName, Ncon))
                        {
                            ssServer = cmdM.ExecuteScalar();
                        }
                    }
                }
                else if (nAFnDbType == 1)
                {
                    SqlConnection conn = (SqlConnection)OBJconnsetting;
                    System.Data.OleDb.OleDbConnection Ncon = new System.Data.OleDb.OleDbConnection();
                    SQLiteConnection scon1 = new SQLiteConnection();
                    if (this.DoesTableExistInDatabase(TableName, conn, Ncon, scon1, 1) == false)
                    {
                        // The SQL Server form of the same thirteen-column table, with every column
                        // nullable.
                        using (SqlCommand cmd = new SqlCommand("CREATE TABLE " + TableName + " ([User Name] [nvarchar](max) NULL, [Password Change Datetime] [datetime] NULL, [First Name] [nvarchar](max) NULL, [Last Name] [nvarchar](max) NULL, [Mobile] [nvarchar](max) NULL, [Title] [nvarchar](max) NULL, [Department] [nvarchar](max) NULL, [Office] [nvarchar](max) NULL, [Address] [nvarchar](max) NULL, [City] [nvarchar](max) NULL, [Country] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SqlCommand cmdM = new SqlCommand("select MAX([MSession IndexID]) from " + TableName, conn))
                        {
                            ssServer = cmdM.ExecuteScalar();
                        }
                    }
                }
                else if (nAFnDbType == (short)2)
                {
                    SqlConnection scon = new SqlConnection();
                    OleDbConnection ncon = new OleDbConnection();
                    SQLiteConnection sqlcon = (SQLiteConnection)OBJconnsetting;
                    if (this.DoesTableExistInDatabase(TableName, scon, ncon, sqlcon, nAFnDbType) == false)
                    {
                        // The SQLite form of the same thirteen-column table.
                        using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE " + TableName + " ([User Name] [nvarchar] NULL, [Password Change Datetime] [datetime] NULL, [First Name] [nvarchar] NULL, [Last Name] [nvarchar] NULL, [Mobile] [nvarchar] NULL, [Title] [nvarchar] NULL, [Department] [nvarchar] NULL, [Office] [nvarchar] NULL, [Address] [nvarchar] NULL, [City] [nvarchar] NULL, [Country] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", sqlcon))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        using (SQLiteCommand cmdM = new SQLiteCommand("select MAX([MSession IndexID]) from " + TableName, sqlcon))
                        {
                            ssServer = cmdM.ExecuteScalar();
                        }
                    }
                }
                //Take the table data if SesionId is exist
                if (!string.IsNullOrEmpty(ssServer.ToString()))
                {
                    // Loads only the rows of the highest session ID, so earlier sessions stay in
                    // the table but are not shown.
                    if (nAFnDbType == 0)
                    {
                        OleDbConnection con = (OleDbConnection)OBJconnsetting;
                        // The (int) cast unboxes the scalar, so it depends on the provider
                        // returning a boxed int for the MAX value.
                        using (OleDbCommand cmd = new OleDbCommand("select * from " + TableName + " where [MSession IndexID] = " + (int)ssServer, con))
                        {
                            using (OleDbDataAdapter adap = new OleDbDataAdapter(cmd))
                            {
                                adap.Fill(grdGroupTable);
                            }
                        }
                    }
                    else if (nAFnDbType == 1)
                    {
                        SqlConnection conn = (SqlConnection)OBJconnsetting;
                        using (SqlCommand cmd = new SqlCommand("select * from " + TableName + " where [MSession IndexID] = " + (int)ssServer, conn))
                        {
                            using (SqlDataAdapter adap = new SqlDataAdapter(cmd))
                            {
                                adap.Fill(grdGroupTable);
                            }
                        }
                    }
                    else if (nAFnDbType == (short)2)
                    {
                        SQLiteConnection con = (SQLiteConnection)OBJconnsetting;
                        // The SQLite branch parses the value's text instead of unboxing it, so it
                        // does not depend on which numeric type the provider returns.
                        int intSesseionID = int.Parse(ssServer.ToString());
                        using (SQLiteCommand cmd = new SQLiteCommand("select * from " + TableName + " where [MSession IndexID] = " + intSesseionID, con))
                        {
                            using (SQLiteDataAdapter adap = new SQLiteDataAdapter(cmd))
                            {
                                adap.Fill(grdGroupTable);
                            }
                        }
                    }
                    if (grdGroupTable.Rows.Count > 0)
                    {
                        // Export and email are enabled whenever the stored session has at least
                        // one row.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            this.btnExport.IsEnabled = true;
                            this.btnEmail.IsEnabled = true;
                        }));
                        // Every row of a session carries the same Refreshed On, so the last row
                        // gives the session's refresh time. It is kept as text and parsed again in
                        // the age check below.
                        txtDateTime = grdGroupTable.Rows[(grdGroupTable.Rows.Count - 1)].Field<DateTime>("Refreshed On").ToString();
                        //Invoking the rearrange control method 
                        if (isAdded == true)
                        {
                            // Runs once: isAdded is cleared right after, so later refreshes skip
                            // the rearrangement.
                            ControlRearrange();
                            isAdded = false;
                        }
                        //checking the last refershed date and comparing with Settings SendtoInbox  
                        if ((DateTime.Now - Convert.ToDateTime(txtDateTime)).Days < Valuestore.DataRetentionSettings)
                        {
                            // Reached when the data is newer than DataRetentionSettings whole
                            // days. For example, data refreshed 10 days ago is shown when the
                            // setting is 30 and enumerated again when it is 7. Rows just written
                            // by EnumerateRecentPasswordChange are 0 days old, so they take this
                            // branch whenever the setting is above 0.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                lblNumDays1.Visibility = Visibility.Visible;
                                cmUserSelect1.Visibility = Visibility.Visible;
                                String[] selectionDaysAct = new String[] { "7 days", "15 days", "30 days", "60 days", "90 days", "180 days" };
                                int selectionIndex = cmUserSelect1.SelectedIndex;
                                // The source is set to null and then reassigned so the combo box
                                // rebuilds its items, and the saved index is restored afterwards.
                                cmUserSelect1.ItemsSource = null;
                                cmUserSelect1.ItemsSource = selectionDaysAct;
                                cmUserSelect1.Tag = "Password Change";
                                if (selectionIndex < 0)
                                {
                                    // With no earlier choice, index 4 selects "90 days" from the
                                    // six choices above.
                                    cmUserSelect1.SelectedIndex = 4;
                                }
                                else
                                {
                                    cmUserSelect1.SelectedIndex = selectionIndex;
                                }
                                lblNumDays1.Content = "Recent Password Changes - in the last";
                                // Shows the same refresh time as txtDateTime, read again from the
                                // last row.
                                lblChartRefreshText.Text = grdGroupTable.Rows[(grdGroupTable.Rows.Count - 1)].Field<DateTime>("Refreshed On").ToString();
                            }));
                        }
                        else
                        {
                            // The stored session is too old, so a fresh collection runs without
                            // the loading panel. With doHide false, it calls back here to show the
                            // new rows when any are stored.
                            this.EnumerateRecentPasswordChange(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false, false);
                        }
                    }
                    else
                    {
                        // A session ID exists but has no rows, so the no-data view is shown
                        // instead of the grid.
                        DataNotAvailable();
                    }
                }
                else
                {
                    // No session is stored yet, either because the table was just created or
                    // because it is empty, so collection starts here.
                    this.EnumerateRecentPasswordChange(Valuestore.UserName.ToString(), Valuestore.Password.ToString(), false, false);
                }
                if (doStart)
                {
                    // Only the doStart call stops the loading panel. Calls with doStart false
                    // leave that to EnumerateRecentPasswordChange.
                    this.LoadingPanelStop(false);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "FillRecentMailboxGrid - End", ex.Message);
            }
        }
    }
}
