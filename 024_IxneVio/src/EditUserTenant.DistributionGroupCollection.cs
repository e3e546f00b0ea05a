/*
 * Collects Exchange Online users and distribution groups through a remote PowerShell runspace and
 * stores them as a numbered snapshot in the database the settings select: OleDb, SQL Server or
 * SQLite. EnumerateFillDistribution reads the connection from the settings XML, creates the user
 * table if needed and takes the next session index. It then runs Get-User, Get-DistributionGroup
 * and one Get-DistributionGroupMember per group on a single PowerShell instance, resolving owners
 * against the users fetched first. Rows are written with a shared session index and timestamp, and
 * the grid may then be refilled. The other methods map column headers, show failure messages on
 * the UI thread, check credentials and database before work starts, convert values for query
 * parameters and detect a proxy.
 */
using System;
using System.IO;
using System.Linq;
using System.Data;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Globalization;
using System.Text;

#region Pelvera_Namespace
using Pelvera.Office.Application.Exchange;
using Pelvera.Office.Application.Common;
using Pelvera.Office.Application.Lic;
using Pelvera.Office.Application.Lic.License;
using Pelvera.Office.Application.DatabaseManager;
using Pelvera.Office.Application.Logging;
using System.Windows.Media.Animation;
using MailSuite.Support;
using SPOnlineReporter;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Collections.ObjectModel;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using Microsoft.Exchange.WebServices.Data;
using System.Net;
using Microsoft.SharePoint.Client;
using System.Runtime.Remoting;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Pelvera.Office.Application.Exchange.Fasterlnventory;
using Microsoft.Exchange.WebServices.Autodiscover;

#endregion



namespace IxneVio
{
    /// <summary>
    /// Interaction logic for EditUserTenant.xaml
    /// </summary>
    public partial class EditUserTenant : UserControl
    {
        #region Fill Distributiongroup records
        /// <summary>
        /// Runs one full collection pass. doCheck decides whether the loading panel is shown and
        /// later hidden, and doHide skips the grid refresh at the end. Every failure is logged
        /// rather than thrown, so a caller gets no signal of partial results. The settings
        /// connection is disposed in the outer finally, so nothing may use it after this method
        /// returns.
        /// </summary>
        void EnumerateFillDistribution(bool doCheck,bool doHide)
        {
            if (doCheck)
            {
                LoadingPanelStart();
            }
            GroupPickerDialogMain.isEnumerate = false;

            // sessionMaxId starts as an empty string, so an unknown dbType, where no branch below
            // assigns it, gives the same result as an empty table.
            int MsessionId;
            object sessionMaxId = "";
            // sessionTable receives the group snapshot and supplies the MAX session index. It is
            // never created here, so the MAX query needs it to exist already. dataTable holds the
            // user list and is created on demand.
            var sessionTable = "EditBulkDistGroup_tbl";
            var dataTable = "GetManagedByUser_tbl";
            DataTable distributionTable = new DataTable();
            distributionTable = new DataTable();
            // Column order matters here. SqlBulkCopy has no column mappings below, so it matches
            // these seven columns to sessionTable by ordinal, while the OleDb and SQLite paths
            // name each column in the INSERT.
            distributionTable.Columns.Add("Display Name");
            distributionTable.Columns.Add("Owners");
            distributionTable.Columns.Add("Members");
            distributionTable.Columns.Add("ObjectID");
            distributionTable.Columns.Add("Identity");
            distributionTable.Columns.Add("MSession IndexID");
            // Typed as int so the session index travels as a number, not text, in the bulk copy
            // and the row parameters.
            distributionTable.Columns["MSession IndexID"].DataType = typeof(int);
            distributionTable.Columns.Add("Refreshed On");
            DatabaseSettings databaseSettings = new DatabaseSettings();
            // One timestamp is taken per run and written on every user row and group row, so rows
            // from the same pass share both session index and time.
            var recordInsertedTime = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            
            #region Get Database string
            string logFolder = getLogFOlder();
            // The settings file sits in a fixed subfolder of the log folder and is named
            // ServerSettings.XML.
            string serverSettingFilePath = String.Format("{0}\\{1}\\{2}.XML", logFolder,
            "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string sqlServerName = string.Empty;
            string sqlUserName = string.Empty;
            string sqlPassword = string.Empty;
            short sqlAuthentication = 0;
            short dbType = 0;
            // The connection comes back as object, and dbType decides the cast below: 0 OleDb, 1
            // SQL Server, 2 SQLite. No Open call is made in this method, so the connection must
            // arrive ready for commands.
            object connection = databaseSettings.GetSqlServerSettingsFromXML(serverSettingFilePath, ref sqlAuthentication, ref sqlServerName, ref sqlUserName, ref sqlPassword, ref dbType, Valuestore.TenantName);
            if (dbType == 0)
            {
                // DoesTableExistInDatabase takes one connection of each provider type plus the
                // type code. In this branch only the OleDb one comes from the settings.
                OleDbConnection fla = (OleDbConnection)connection;
                SqlConnection sqlServerConn = new SqlConnection();
                SQLiteConnection sqliteCon = new SQLiteConnection();
                if (!DoesTableExistInDatabase(dataTable, sqlServerConn, fla,sqliteCon,0))
                {
                    // Column order matches the positional inserts further down: name, identity,
                    // mail address, session index, refresh time.
                    using (OleDbCommand cmd = new OleDbCommand("CREATE TABLE [" + dataTable + "] ([Display Name] LONGTEXT, [Identity] LONGTEXT, [Mail Address] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)",fla))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                // The table name is concatenated into the SQL unquoted, so it must stay a plain
                // identifier without spaces.
                using (OleDbCommand comm = new OleDbCommand("select MAX([MSession IndexID]) from " + sessionTable, fla))
                {
                    sessionMaxId = comm.ExecuteScalar();
                }
            }
            else if (dbType == 1)
            {
                SqlConnection sqlServerConn = (SqlConnection)connection;
                OleDbConnection fla = new OleDbConnection();
                SQLiteConnection sqliteCon = new SQLiteConnection();
                if (!DoesTableExistInDatabase(dataTable, sqlServerConn, fla,sqliteCon,1))
                {
                    // Same schema as the OleDb branch, in SQL Server types. The bracketless table
                    // name works because it has no spaces.
                    using (SqlCommand cmd = new SqlCommand("CREATE TABLE " + dataTable + " ([Display Name] [nvarchar](max) NULL, [Identity] [nvarchar](max) NULL, [Mail Address] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)",sqlServerConn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                using (SqlCommand comm = new SqlCommand("select MAX([MSession IndexID]) from " + sessionTable, sqlServerConn))
                {
                    sessionMaxId = comm.ExecuteScalar();
                }
            }
            else if (dbType == 2)
            {
                SqlConnection sqlServerConn = new SqlConnection();
                OleDbConnection fla = new OleDbConnection();
                SQLiteConnection sqliteCon = (SQLiteConnection)connection;
                if (!DoesTableExistInDatabase(dataTable, sqlServerConn, fla,sqliteCon,2))
                {
                    // SQLite variant of the same five-column schema. SQLite accepts the bracketed
                    // type names as declared types.
                    using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE " + dataTable + " ([Display Name] [nvarchar] NULL, [Identity] [nvarchar] NULL, [Mail Address] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)",sqliteCon))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                using (SQLiteCommand comm = new SQLiteCommand("select MAX([MSession IndexID]) from " + sessionTable, sqliteCon))
                {
                    sessionMaxId = comm.ExecuteScalar();
                }
            }
            #endregion
            // The next session index is MAX plus one, so a stored maximum of 7 gives 8. An empty
            // table returns DBNull, whose text is empty, and an unknown dbType leaves the initial
            // empty string; both give 1.
            if (!string.IsNullOrEmpty(sessionMaxId.ToString()))
            {
                MsessionId = int.Parse(sessionMaxId.ToString());
                MsessionId++;
            }
            else
            {
                MsessionId = 1;
            }
            try
            {
                // The plain password is copied character by character into a SecureString because
                // PSCredential takes one.
                SecureString SecurePassword = new SecureString();
                foreach (char c in Valuestore.Password)
                {
                    SecurePassword.AppendChar(c);
                }
                PSCredential PSCreds = new PSCredential(Valuestore.UserName, SecurePassword);
                // Opens a remote session to the Exchange Online PowerShell endpoint with Basic
                // authentication. Both URIs are fixed.
                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", PSCreds);
                connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                // When a system proxy is found, the remote connection follows the Internet
                // Explorer proxy settings.
                if (getproxy())
                {
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                // Certificate revocation is not checked, up to four redirects are followed, and
                // opening and each operation time out after 50000 ms, which is 50 seconds.
                connectionInfo.SkipRevocationCheck = true;
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;
                // The runspace is created outside the inner try so its finally can close it
                // whatever happens after Open.
                Runspace runSpace = RunspaceFactory.CreateRunspace(connectionInfo);

                PowerShell Powershell = null;
                try
                {
                    // Open makes the remote connection. A transport failure here is caught by the
                    // PSRemotingTransportException handler below.
                    runSpace.Open();
                    // A single PowerShell instance serves every command in this method. Each call
                    // replaces Commands and reattaches the same runspace before Invoke.
                    Powershell = PowerShell.Create();                    
                    PSCommand _psCommand = new PSCommand();
                    // ResultSize Unlimited returns every user rather than the default first page,
                    // so any owner can be resolved against the full list.
                    _psCommand.AddCommand("Get-User");
                    _psCommand.AddParameter("ResultSize", "Unlimited");
                    Powershell.Commands = _psCommand;
                    Powershell.Runspace = runSpace;


                    #region Get ManagedByUser               

                    // userDataTable is an in-memory index of users, used only for the ManagedBy
                    // lookup below. Its Identity column is the lookup key.
                    DataTable userDataTable = new DataTable();
                    userDataTable.Columns.Add("User Name");
                    userDataTable.Columns.Add("Identity");
                    userDataTable.Columns.Add("Email Address");
                    // Invoke runs synchronously, so the whole user list is in memory before any
                    // row is stored.
                    Collection<PSObject> PSOutput1 = Powershell.Invoke();
                    if (PSOutput1.Count > 0)
                    {
                        List<object> lists = new List<object>();
                        foreach (PSObject outputItem in PSOutput1)
                        {
                            // Each user is handled in its own try, so a bad record is logged and
                            // skipped without stopping the rest.
                            try
                            {
                                DataRow newrow = userDataTable.NewRow();
                                newrow["User Name"] = ConvertValueToDbtype(outputItem.Properties["DisplayName"].Value, "System.String");
                                newrow["Identity"] = ConvertValueToDbtype(outputItem.Properties["Identity"].Value, "System.String"); ;
                                newrow["Email Address"] = ConvertValueToDbtype(outputItem.Properties["UserPrincipalName"].Value, "System.String"); ;
                                userDataTable.Rows.Add(newrow);
                                userDataTable.AcceptChanges();

                                #region database
                                // lists holds the five parameter values in table column order and
                                // is reused for every user, hence the Clear.
                                lists.Clear();
                                lists.Add(ToDbParameterValue(outputItem.Properties["DisplayName"].Value));
                                lists.Add(ToDbParameterValue(outputItem.Properties["Identity"].Value));
                                lists.Add(ToDbParameterValue(outputItem.Properties["UserPrincipalName"].Value));
                                lists.Add(MsessionId);
                                // The cast to object makes the null-coalescing valid; a null
                                // timestamp becomes DBNull.
                                lists.Add((object)recordInsertedTime ?? DBNull.Value);
                                string[] parameterNames = { "@DisplayName", "@Identity", "@MailAddress", "@MSessionIndexID", "@RefreshedOn" };
                                // SQL Server and SQLite bind the @ names in this text. OleDb
                                // ignores parameter names and binds by position, so it gets its
                                // own ? text and relies on lists being in column order.
                                var dbValues = string.Format("Insert into {0} Values({1})", dataTable, string.Join(", ", parameterNames));
                                if (dbType == 0)
                                {
                                    OleDbConnection fla = (OleDbConnection)connection;
                                    using (OleDbCommand cmd = new OleDbCommand(string.Format("Insert into {0} Values(?, ?, ?, ?, ?)", dataTable), fla))
                                    {
                                        for (int p = 0; p < parameterNames.Length; p++)
                                        {
                                            cmd.Parameters.AddWithValue(parameterNames[p], lists[p]);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                                else if (dbType == 1)
                                {
                                    SqlConnection sqlServerConn = (SqlConnection)connection;
                                    using (SqlCommand cmd = new SqlCommand(dbValues, sqlServerConn))
                                    {
                                        for (int p = 0; p < parameterNames.Length; p++)
                                        {
                                            cmd.Parameters.AddWithValue(parameterNames[p], lists[p]);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                                else if (dbType == 2)
                                {
                                    SQLiteConnection sqliteCon = (SQLiteConnection)connection;
                                    using (SQLiteCommand cmd = new SQLiteCommand(dbValues, sqliteCon))
                                    {
                                        for (int p = 0; p < parameterNames.Length; p++)
                                        {
                                            cmd.Parameters.AddWithValue(parameterNames[p], lists[p]);
                                        }
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                                #endregion
                            }
                            catch (Exception em)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DataTableManagedBy - Foreach", em.Message);
                            }
                        }
                      
                    }
                    #endregion

                    PSCommand command = new PSCommand();
                    // Distribution groups are read only after every user is stored, because owner
                    // names are looked up in userDataTable.
                    command.AddCommand("Get-DistributionGroup");
                    command.AddParameter("ResultSize", "Unlimited");
                    Powershell.Commands = command;
                    Powershell.Runspace = runSpace;

                    Collection<PSObject> PSOutput = Powershell.Invoke();
                    if (PSOutput.Count > 0)
                    {
                        foreach (PSObject outputItem in PSOutput)
                        {
                            // Groups with an empty ExternalDirectoryObjectId are skipped. That id
                            // is what Get-DistributionGroupMember receives as Identity.
                            if ((outputItem.Properties["ExternalDirectoryObjectId"].Value).ToString() != string.Empty)
                            {
                                String members = string.Empty;
                                string owners = string.Empty;

                                // A failure while reading members or building the row drops only
                                // this group and is logged under the second label.
                                try
                                {
                                    PSCommand allUserCommand = new PSCommand();
                                    allUserCommand.AddCommand("Get-DistributionGroupMember");
                                    allUserCommand.AddParameter("Identity", outputItem.Properties["ExternalDirectoryObjectId"].Value);
                                    Powershell.Commands = allUserCommand;
                                    Powershell.Runspace = runSpace;
                                    // One Invoke per group, so the number of remote calls grows
                                    // with the number of groups.
                                    Collection<PSObject> PSallUser = Powershell.Invoke();
                                    
                                    #region Store Users

                                    // If ManagedBy is missing or is not an ArrayList, or a lookup
                                    // finds no user, the catch logs it. The group then keeps
                                    // whatever owner names were resolved before the failure.
                                    try
                                    {
                                        // ManagedBy is read one entry per owner. Each entry must
                                        // equal a user's Identity exactly or the lookup fails.
                                        string[] ListManagers = ((outputItem.Properties["ManagedBy"].Value as PSObject).BaseObject as System.Collections.ArrayList).Cast<object>().Select(m => m.ToString()).ToArray();
                                        for (int i = 0; i < ListManagers.Length; i++)
                                        {
                                            string manager = ListManagers[i];

                                            // Matches the ManagedBy text against the Identity text
                                            // from Get-User and returns that user's display name.
                                            // First throws when nothing matches, which ends the
                                            // owner loop.
                                            var values = userDataTable.AsEnumerable().Where(row => row.Field<string>("Identity") == manager).Select(row => row.Field<string>("User Name")).First();


                                            // Each name is followed by " , ", so two owners X and
                                            // Y give "X , Y , " before trimming.
                                            owners = owners + values + " , ";
                                        }
                                    }
                                    catch (Exception em)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersInList - First", em.Message);
                                    }

                                    #endregion

                                    #region Store users
                                    foreach (PSObject Member in PSallUser)
                                    {
                                        // Members use the same separator. A group with no members
                                        // leaves members empty, which is later stored as DBNull.
                                        members = members + (Member.Properties["DisplayName"].Value).ToString() + " , ";
                                    }

                                    // TrimEnd removes the trailing separator, so "X , Y , "
                                    // becomes "X , Y". Any commas or spaces that end the last name
                                    // itself are removed too.
                                    char[] charsToTrim = { ',', ' ' };
                                    string op = owners.TrimEnd(charsToTrim);
                                    string mem = members.TrimEnd(charsToTrim);
                                    DataRow newrow = distributionTable.NewRow();
                                    newrow["Display Name"] = outputItem.Properties["DisplayName"].Value;
                                    newrow["Owners"] = op;
                                    newrow["Members"] = mem;
                                    newrow["ObjectID"] = outputItem.Properties["ExternalDirectoryObjectId"].Value;
                                    newrow["Identity"] = outputItem.Properties["Identity"].Value;
                                    // Every group row of this pass gets the same session index and
                                    // refresh time as the user rows.
                                    newrow["MSession IndexID"] = MsessionId;
                                    newrow["Refreshed On"] = recordInsertedTime;
                                    distributionTable.Rows.Add(newrow);
                                    distributionTable.AcceptChanges();
                                    #endregion
                                }
                                catch (Exception em)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersInList - Second", em.Message);
                                }
                            }
                        }
                    }

                    // When no group produced a row, nothing is written and the grid is not
                    // refreshed.
                    if (distributionTable.Rows.Count > 0)
                    {


                        #region insert database

                        #region sql
                        // The provider is chosen from the connection's type name as returned by
                        // ToString, not from dbType. The SQL Server and OleDb checks lower-case
                        // the name; the SQLite check matches case exactly.
                        if (connection.ToString().ToLower().Contains("sqlconnection"))
                        {
                            using (SqlBulkCopy copy = new SqlBulkCopy((SqlConnection)connection))
                            {
                                // Rows are sent in batches of 100, and a BulkCopyTimeout of 0
                                // removes the time limit for the whole copy.
                                copy.BatchSize = 100;
                                copy.BulkCopyTimeout = 0;//default 30
                                copy.DestinationTableName = sessionTable;
                                copy.WriteToServer(distributionTable);
                            }
                        }
                        #endregion
                        #region access
                        else if (connection.ToString().ToLower().Contains("oledbconnection"))
                        {
                            // The OleDb path inserts row by row. A failing row is logged and the
                            // next row still runs.
                            OleDbConnection fla = (OleDbConnection)connection;
                            foreach (DataRow row in distributionTable.Rows)
                            {
                                try
                                {
                                    List<object> rowValues = new List<object>();
                                    StringBuilder builder = new StringBuilder();
                                    // The column list is rebuilt for each row from
                                    // distributionTable's columns. Each name is wrapped in
                                    // brackets because the names contain spaces.
                                    builder.Append(string.Format("INSERT INTO [{0}] ", sessionTable));
                                    builder.Append("(");
                                    foreach (DataColumn item in distributionTable.Columns)
                                    {
                                        try
                                        {
                                            builder.Append(string.Format("[{0}], ", item.ColumnName));
                                        }
                                        catch (Exception em)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersInList - Third", em.Message);
                                        }
                                    }
                                    // Removes the last comma but keeps its space, so "[A], [B], "
                                    // becomes "[A], [B] " before the closing parenthesis.
                                    builder.Remove(builder.Length - 2, 1);
                                    builder.Append(")");
                                    builder.Append(" VALUES (");
                                    foreach (DataColumn item in distributionTable.Columns)
                                    {
                                        // Empty text, including an empty Owners or Members string,
                                        // is stored as DBNull rather than as an empty string.
                                        var value = row[item.ColumnName].ToString();
                                        if (value == "")
                                        {
                                            value = null;
                                        }
                                        rowValues.Add(value == null ? DBNull.Value : row[item.ColumnName]);
                                        // OleDb placeholders are positional, so one ? is added per
                                        // column in the same loop that fills rowValues, keeping
                                        // both in the same order.
                                        builder.Append("?, ");
                                    }
                                    builder.Remove(builder.Length - 2, 1);
                                    var sql = builder.Append(")").ToString();
                                    // Collapses doubled brackets, so a column name that already
                                    // carried its own brackets is wrapped only once.
                                    if (sql.ToLower().Contains("[["))
                                    {
                                        sql = sql.Replace("[[", "[");
                                    }
                                    if (sql.ToLower().Contains("]]"))
                                    {
                                        sql = sql.Replace("]]", "]");
                                    }
                                    OleDbCommand myDbCommand = new OleDbCommand(sql, fla);
                                    for (int p = 0; p < rowValues.Count; p++)
                                    {
                                        // OleDb ignores the @p names; only the order in which
                                        // parameters are added decides which ? each value fills.
                                        myDbCommand.Parameters.AddWithValue("@p" + p, rowValues[p]);
                                    }
                                    myDbCommand.ExecuteNonQuery();
                                }
                                catch (Exception em)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersInList - Fourth", em.Message);
                                }
                            }
                        }
                        #endregion
                        #region sqlite
                        else if (connection.ToString().Contains("SQLiteConnection"))
                        {                            
                            // Mirrors the OleDb path, except that the placeholders are named.
                            SQLiteConnection sqliteCon = (SQLiteConnection)connection;
                            foreach (DataRow row in distributionTable.Rows)
                            {
                                try
                                {
                                    List<object> rowValues = new List<object>();
                                    StringBuilder builder = new StringBuilder();
                                    builder.Append(string.Format("INSERT INTO [{0}] ", sessionTable));
                                    builder.Append("(");
                                    foreach (DataColumn item in distributionTable.Columns)
                                    {
                                        try
                                        {
                                            builder.Append(string.Format("[{0}], ", item.ColumnName));
                                        }
                                        catch (Exception em)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersInList - Third", em.Message);
                                        }
                                    }
                                    builder.Remove(builder.Length - 2, 1);
                                    builder.Append(")");
                                    builder.Append(" VALUES (");
                                    foreach (DataColumn item in distributionTable.Columns)
                                    {
                                        var value = row[item.ColumnName].ToString();
                                        if (value == "")
                                        {
                                            value = null;
                                        }
                                        // The placeholder number is taken from rowValues.Count
                                        // before the value is added, so @p0 to @p6 line up with
                                        // the value added right after each one.
                                        builder.Append(string.Format("@p{0}, ", rowValues.Count));
                                        rowValues.Add(value == null ? DBNull.Value : row[item.ColumnName]);
                                    }

                                    builder.Remove(builder.Length - 2, 1);
                                    String sql;
                                    sql = builder.Append(")").ToString();
                                    if (sql.ToLower().Contains("[["))
                                    {
                                        sql = sql.Replace("[[", "[");
                                    }
                                    if (sql.ToLower().Contains("]]"))
                                    {
                                        sql = sql.Replace("]]", "]");
                                    }
                                    SQLiteCommand myDbCommand = new SQLiteCommand(sql, sqliteCon);
                                    for (int p = 0; p < rowValues.Count; p++)
                                    {
                                        // Parameters are bound by the same @p names written into
                                        // the SQL text, so here the names matter and the order
                                        // does not.
                                        myDbCommand.Parameters.AddWithValue("@p" + p, rowValues[p]);
                                    }
                                    myDbCommand.ExecuteNonQuery();
                                }
                                catch (Exception em)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersInList - Fourth", em.Message);
                                }
                            }
                        }
                        #endregion

                        // The grid is refilled from the stored data only when the caller did not
                        // ask to stay hidden and at least one group row was written.
                        if (!doHide)
                        {
                           
                            FillDistribution(false);
                           
                        }
                        #endregion
                    }
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                {
                    // Remoting transport failures are logged under their own label. No message is
                    // shown to the user from here.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateFillDistribution - PSRemotingTransportException", ex.Message);

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateFillDistribution - RunSpaceOpen", ex.Message);
                }
                finally
                {
                    // The loading panel is stopped here, on success and on error alike.
                    if (doCheck)
                    {
                        LoadingPanelStop(true);
                    }
                    try
                    {
                        // The runspace is created for this call, so it is closed here with or
                        // without MFA.
                        if (runSpace != null)
                        {
                            runSpace.Close();
                            runSpace.Dispose();
                            runSpace = null;
                        }
                        Powershell.Dispose();
                        Powershell = null;
                        PSCreds = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateFillDistribution - RunSpaceClose", ex.Message);
                    }
                }


            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateFillDistribution - Last", ex.Message);
            }
            finally
            {
                // The as IDisposable cast covers all three connection types and skips disposal
                // when connection is null.
                IDisposable disposableCon = connection as IDisposable;
                if (disposableCon != null)
                {
                    disposableCon.Dispose();
                }
            }
        }        
       

        #endregion

        #region Column Header
        /// <summary>
        /// Turns a property name into a grid header with spaces, so "MobilePhone" gives "Mobile
        /// Phone". Names not listed, such as "Title", come back unchanged.
        /// </summary>
        string ColumnHeader(string colName)
        {
            string RetValue = string.Empty;
            switch (colName)
            {
                case "DisplayName":
                    RetValue = "Display Name";
                    break;
                case "FirstName":
                    RetValue = "First Name";
                    break;
                case "LastName":
                    RetValue = "Last Name";
                    break;
                case "MobilePhone":
                    RetValue = "Mobile Phone";
                    break;
                case "OfficePhone":
                    RetValue = "Office Phone";
                    break;
                case "StreetAddress":
                    RetValue = "Street Address";
                    break;
                default:
                    RetValue = colName;

                    break;

            }
            return RetValue;
        }
        #endregion

        #region DataNotAvailable
        /// <summary>
        /// Replaces the user grid with a red "No records to display" message. The work is posted to
        /// the dispatcher, so it can be called from a background thread and returns before the UI
        /// changes. The catch covers only the scheduling, not errors inside the delegate.
        /// </summary>
        private void DataNotAvailable()
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       new Action(delegate
                                       {
                                           // The refresh label gets the current time but is then
                                           // hidden, together with the collection label, toolbar,
                                           // commit panel and grid.
                                           var Date = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                           lblChartRefreshText.Text = Date.ToString();
                                           lblDateTimeCollectionText.Visibility = Visibility.Hidden;
                                           lblChartRefreshText.Visibility = Visibility.Hidden;
                                           toolbarPanel.Visibility = Visibility.Hidden;
                                           stckCommit.Visibility = Visibility.Hidden;
                                           wpGridUser.Visibility = Visibility.Hidden;
                                           lblDetails.Visibility = Visibility.Visible;
                                           // lblDetails is detached from grdEditTenant first
                                           // because a WPF element can have only one parent, and
                                           // adding it to the new grid while still attached would
                                           // throw.
                                           if (grdEditTenant.Children.Contains(lblDetails))
                                           {
                                               grdEditTenant.Children.Remove(lblDetails);
                                           }
                                           // A new single-row grid, 150 units high, holds the
                                           // message. It is placed in wpGridUser's grid row so the
                                           // message appears where the grid was.
                                           Grid grd2 = new Grid();
                                           RowDefinition row1 = new RowDefinition();
                                           row1.Height = new System.Windows.GridLength(150);
                                           grd2.RowDefinitions.Add(row1);
                                           lblDetails.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                                           lblDetails.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                                           lblDetails.Content = "No records to display";
                                           lblDetails.FontSize = 14;
                                           lblDetails.Foreground = System.Windows.Media.Brushes.Red;
                                           Grid.SetRow(lblDetails, 0);

                                           // The label is added only when it has no visual parent
                                           // at this point. If it still sits in a grid from an
                                           // earlier call, it stays there.
                                           if (System.Windows.Media.VisualTreeHelper.GetParent(lblDetails) == null)
                                           {
                                               grd2.Children.Add(lblDetails);
                                           }
                                           // The row index is read from wpGridUser, so moving that
                                           // grid in the layout also moves the message.
                                           int addRow = Grid.GetRow(wpGridUser);
                                           Grid.SetRow(grd2, addRow);
                                           if (!grdEditTenant.Children.Contains(grd2))
                                           {
                                               grdEditTenant.Children.Add(grd2);
                                           }
                                           return;

                                       }));
            }
            catch (Exception em)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DataNotAvailable", em.Message);
            }
        }
        #endregion        

        #region ConnectionNotAvailable
        /// <summary>
        /// Same layout steps as DataNotAvailable but with a network failure message. Errors here
        /// are logged under the DataNotAvailable label.
        /// </summary>
        private void ConnectionNotAvailable()
        {
            try
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                       new Action(delegate
                                       {
                                           var Date = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                           lblChartRefreshText.Text = Date.ToString();
                                           lblDateTimeCollectionText.Visibility = Visibility.Hidden;
                                           lblChartRefreshText.Visibility = Visibility.Hidden;
                                           toolbarPanel.Visibility = Visibility.Hidden;
                                           stckCommit.Visibility = Visibility.Hidden;
                                           wpGridUser.Visibility = Visibility.Hidden;
                                           lblDetails.Visibility = Visibility.Visible;
                                           if (grdEditTenant.Children.Contains(lblDetails))
                                           {
                                               grdEditTenant.Children.Remove(lblDetails);
                                           }
                                           Grid grd2 = new Grid();
                                           RowDefinition row1 = new RowDefinition();
                                           row1.Height = new System.Windows.GridLength(150);
                                           grd2.RowDefinitions.Add(row1);
                                           lblDetails.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                                           lblDetails.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                                           lblDetails.Content = "Unable to connect with your Office365 tenant. Please check your network connection and try again.";
                                           lblDetails.FontSize = 14;
                                           lblDetails.Foreground = System.Windows.Media.Brushes.Red;
                                           Grid.SetRow(lblDetails, 0);

                                           if (System.Windows.Media.VisualTreeHelper.GetParent(lblDetails) == null)
                                           {
                                               grd2.Children.Add(lblDetails);
                                           }
                                           int addRow = Grid.GetRow(wpGridUser);
                                           Grid.SetRow(grd2, addRow);
                                           if (!grdEditTenant.Children.Contains(grd2))
                                           {
                                               grdEditTenant.Children.Add(grd2);
                                           }
                                           return;

                                       }));
            }
            catch (Exception em)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "DataNotAvailable", em.Message);
            }
        }
        #endregion

        #region CheckCredValues
        /// <summary>
        /// Checks settings before any collection. Tenant name and user name are required, then a
        /// password unless MFA is on, then the selected database. Every failed check shows an
        /// information box and yields false; only an existing database of the selected type yields
        /// true.
        /// </summary>
        bool CheckCredValues()
        {
            bool result = false;
            try
            {
                if (!string.IsNullOrEmpty(Valuestore.TenantName) && (!string.IsNullOrEmpty(Valuestore.UserName)))
                {
                    // With MFA enabled, an empty password is accepted here.
                    if (!string.IsNullOrEmpty(Valuestore.Password) || Valuestore.UseMFA)
                    {
                        // A SQL Server name is required only for DBType 1; types 0 and 2 are file
                        // databases checked by path below. For any other DBType with a server name
                        // set, no branch matches and the result stays false without a message.
                        if (!string.IsNullOrEmpty(Valuestore.SqlServerName) || (Valuestore.DBType == 0) || (Valuestore.DBType == 2))
                        {
                            if (Valuestore.DBType == 0)
                            {
                                // DBType 0 checks the configured database file location. The same
                                // file check is used for SQLite below.
                                if (Common.DoesMDBExist(Valuestore.accessdblocation))
                                {
                                    result = true;
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show(String.Format("This Module requires MS Access database to proceed. Click Settings and Click Database settings to provide MS Access settings."), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "MDB-Database does not exist");
                                }
                            }
                            else if (Valuestore.DBType == 2)
                            {
                                if (Common.DoesMDBExist(Valuestore.SqliteDbLocation))
                                {
                                    result = true;
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show(String.Format("SQLite database doesn't exist"), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQLite database does not exist");
                                }
                            }
                            else if (Valuestore.DBType == 1)
                            {
                                string error = string.Empty;
                                // For SQL Server, the report database name is derived from the
                                // tenant name and must exist on the configured server. The error
                                // text is returned by ref and appended to the log entry.
                                if (Common.DoesDatabaseExist(Common.GetReportDataBaseName(Valuestore.TenantName, ""), Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, ref error))
                                {
                                    result = true;
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show(String.Format("This Module requires SQL database to proceed. Click Settings and Click Database settings to provide SQL Server settings. "), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQl-Database does not exist" + error);
                                }
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(String.Format("This Module requires Tenant settings to proceed. Click Settings to provide Tenant settings, Database settings and Exchange settings. "), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(String.Format("This Module requires Tenant settings to proceed. Click Settings to provide Tenant settings, Database settings and Exchange settings. "), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(String.Format("This Module requires Tenant settings to proceed. Click Settings to provide Tenant settings, Database settings and Exchange settings. "), "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                }

            }
            catch (Exception em)
            {
                // Any exception is logged and the method returns false without a message box.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues", em.Message);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Converts a PowerShell property value into a query parameter value. null and DBNull
        /// become DBNull, and anything else becomes its ToString text, so an Identity object is
        /// stored in its string form.
        /// </summary>
        private static object ToDbParameterValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return DBNull.Value;
            }
            return value.ToString();
        }

        /// <summary>
        /// Reports whether a default system proxy with a non-empty address exists. Any exception
        /// during the check yields false.
        /// </summary>
        bool getproxy()
        {
            bool result = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }  

    }
}
