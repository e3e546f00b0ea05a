/*
 * Reads every mailbox of an Exchange Online tenant over remote PowerShell and stores each one as a
 * row in GetMailbox_tbl, then reads back the shared mailboxes and exports them. Each run tags its
 * rows with a session number one above the highest number already in the table, so later reads can
 * pick out the newest run. The database kind and its connection come from a server settings XML
 * file under the log folder, and every statement exists in three forms: OleDb, SQL Server and
 * SQLite. FillSharedFolderGrid calls EnumerateSharedFolder first, then finds the table's highest
 * session number, selects the rows of that session with IsShared = 'Yes', sorts them by user name
 * and passes them to DispatchExports.
 */
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using System.Security;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using SPOnlineReporter;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        /// <summary>
        /// Stores one new session of mailbox rows in three steps: it makes sure the table exists,
        /// works out the next session number, and then opens a remote runspace, runs Get-Mailbox
        /// and inserts one row per returned mailbox.
        /// </summary>
        public void EnumerateSharedFolder(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {
            int sessionIndex;
            // Starts as an empty string so that the check after the database branches falls back
            // to 1 when no MAX query runs, for example when the table has just been created or
            // dbType is outside 0 to 2.
            object maxSession = "";
            string tableName = "GetMailbox_tbl";
            // Computed once before the loop, so every row written in this run carries the same
            // Refreshed On value. The time is first written as text in a fixed invariant pattern
            // and then handed to ConvertValueToDbType with the System.DateTime type name.
            object cleanString = this.ConvertValueToDbType(global::System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", global::System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
            global::SPOnlineReporter.DatabaseSettings databaseSettings = new global::SPOnlineReporter.DatabaseSettings();
            string logFOlder = getLogFOlder();
            // FillSharedFolderGrid builds this path the same way, so both methods read their
            // connection from the same ServerSettings.XML file.
            string settingsPath = string.Format("{0}\\{1}\\{2}.XML", logFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string sqlServer = string.Empty;
            string sqlUser = string.Empty;
            string sqlPassword = string.Empty;
            short authentication = 0;
            short dbType = 0;
            // The out value in dbType chooses the database kind: 0 is an OleDb connection, 1 is SQL
            // Server and 2 is SQLite. connection is cast to the matching connection type in each branch,
            // so the two must agree.
            object connection = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref authentication, ref sqlServer, ref sqlUser, ref sqlPassword, ref dbType, Valuestore.TenantName);
            if (dbType == 0)
            {
                global::System.Data.OleDb.OleDbConnection oleDbConnection = (global::System.Data.OleDb.OleDbConnection)connection;
                global::System.Data.SqlClient.SqlConnection sqlConnection = new global::System.Data.SqlClient.SqlConnection();
                global::System.Data.SQLite.SQLiteConnection sqliteConnection = new global::System.Data.SQLite.SQLiteConnection();
                // The kind passed as the last argument matches the connection cast from the
                // settings on the line above.
                if (!DoesTableExistInDatabase(tableName, sqlConnection, oleDbConnection, sqliteConnection, 0))
                {
                    // Access-style schema with LONGTEXT columns. Inserts later fill the 13 columns
                    // by position, so this column order must match the order of insertValues.
                    using (OleDbCommand oleDbCommand = new OleDbCommand("CREATE TABLE [" + tableName + "] ([User Name] LONGTEXT, [Display Name] LONGTEXT, [Identity] LONGTEXT, [Alias] LONGTEXT, [Location] LONGTEXT, [Mail Address] LONGTEXT, [Account Disabled] LONGTEXT, [Created Date] datetime, [Mailbox When Created] datetime, [Modified Date] datetime, [IsShared] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)", oleDbConnection))
                    {
                        oleDbCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    // A new table skips this query, so maxSession stays an empty string and the session
                    // number starts at 1.
                    using (global::System.Data.OleDb.OleDbCommand oleDbCommand2 = new global::System.Data.OleDb.OleDbCommand("select MAX([MSession IndexID]) from " + tableName, oleDbConnection))
                    {
                        // On an existing but empty table, MAX returns a database null (DBNull),
                        // whose text form is empty, so the session number still starts at 1.
                        maxSession = oleDbCommand2.ExecuteScalar();
                    }
                }
            }
            else if (dbType == 1)
            {
                global::System.Data.SqlClient.SqlConnection sqlConnection2 = (global::System.Data.SqlClient.SqlConnection)connection;
                global::System.Data.OleDb.OleDbConnection oleDbConnection2 = new global::System.Data.OleDb.OleDbConnection();
                global::System.Data.SQLite.SQLiteConnection sqliteConnection2 = new global::System.Data.SQLite.SQLiteConnection();
                if (!DoesTableExistInDatabase(tableName, sqlConnection2, oleDbConnection2, sqliteConnection2, 1))
                {
                    // Same 13 columns in the same order as the OleDb schema, using nvarchar(max)
                    // for the text columns.
                    using (global::System.Data.SqlClient.SqlCommand sqlCommand = new global::System.Data.SqlClient.SqlCommand("CREATE TABLE " + tableName + " ([User Name] [nvarchar](max) NULL, [Display Name][nvarchar](max) NULL, [Identity][nvarchar](max) NULL, [Alias] [nvarchar](max)  NULL, [Location] [nvarchar](max) NULL, [Mail Address] [nvarchar](max) NULL, [Account Disabled] [nvarchar](max) NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", sqlConnection2))
                    {
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (global::System.Data.SqlClient.SqlCommand sqlCommand2 = new global::System.Data.SqlClient.SqlCommand("select MAX([MSession IndexID]) from " + tableName, sqlConnection2))
                    {
                        maxSession = sqlCommand2.ExecuteScalar();
                    }
                }
            }
            else if (dbType == 2)
            {
                global::System.Data.SqlClient.SqlConnection sqlConnection3 = new global::System.Data.SqlClient.SqlConnection();
                global::System.Data.OleDb.OleDbConnection oleDbConnection3 = new global::System.Data.OleDb.OleDbConnection();
                global::System.Data.SQLite.SQLiteConnection connectionObj = (global::System.Data.SQLite.SQLiteConnection)connection;
                if (!DoesTableExistInDatabase(tableName, sqlConnection3, oleDbConnection3, connectionObj, dbType))
                {
                    // SQLite form of the same schema. Here the text columns are declared as plain
                    // nvarchar with no length.
                    using (global::System.Data.SQLite.SQLiteCommand sQLiteCommand = new global::System.Data.SQLite.SQLiteCommand("CREATE TABLE " + tableName + " ([User Name] [nvarchar] NULL, [Display Name][nvarchar] NULL, [Identity][nvarchar] NULL, [Alias] [nvarchar]  NULL, [Location] [nvarchar] NULL, [Mail Address] [nvarchar] NULL, [Account Disabled] [nvarchar] NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", connectionObj))
                    {
                        sQLiteCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (global::System.Data.SQLite.SQLiteCommand sQLiteCommand2 = new global::System.Data.SQLite.SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, connectionObj))
                    {
                        maxSession = sQLiteCommand2.ExecuteScalar();
                    }
                }
            }
            // Example: if the stored MAX is 4, its text is "4", which is parsed and incremented,
            // so this run writes session 5. A DBNull or empty result gives an empty string and the
            // run starts at 1. This step is outside the try blocks, so a parse failure leaves the
            // method.
            if (!string.IsNullOrEmpty(maxSession.ToString()))
            {
                sessionIndex = int.Parse(maxSession.ToString());
                sessionIndex++;
            }
            else
            {
                sessionIndex = 1;
            }
            try
            {
                // PSCredential needs a SecureString, so the plain password is copied into one
                // character by character. A null Password throws at Length and ends up in the
                // outer catch, where it is logged as PsCredentials.
                SecureString secureString = new SecureString();
                string plainPassword = Password;
                for (int i = 0; i < plainPassword.Length; i++)
                {
                    char c = plainPassword[i];
                    secureString.AppendChar(c);
                }
                PSCredential psCredential = new PSCredential(UserName, secureString);
                // Connects to the Exchange Online remote PowerShell endpoint with the Exchange
                // configuration name. Commands sent over this runspace are Exchange cmdlets such
                // as Get-Mailbox.
                WSManConnectionInfo wSManConnectionInfo = new WSManConnectionInfo(new global::System.Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", psCredential);
                // Basic authentication sends the user name and password taken from the
                // SecureString built above.
                wSManConnectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;
                // The proxy is taken from the system's IE settings only when HasDefaultProxy
                // reports one. Otherwise the default proxy access type of WSManConnectionInfo
                // stays in effect.
                if (this.HasDefaultProxy())
                {
                    wSManConnectionInfo.ProxyAccessType = ProxyAccessType.IEConfig;
                }
                // Only the certificate revocation check is skipped. The certificate authority
                // check and the common-name check stay enabled.
                wSManConnectionInfo.SkipRevocationCheck = true;
                wSManConnectionInfo.SkipCACheck = false;
                wSManConnectionInfo.SkipCNCheck = false;
                wSManConnectionInfo.MaximumConnectionRedirectionCount = 4;
                // Both timeouts are in milliseconds, so opening the connection and each operation
                // are each allowed 50 seconds.
                wSManConnectionInfo.OpenTimeout = 50000;
                wSManConnectionInfo.OperationTimeout = 50000;
                // Creating the runspace does not connect to the server. The connection is made by
                // Open in the try below, so connection failures are caught there.
                Runspace runspace = RunspaceFactory.CreateRunspace(wSManConnectionInfo);
                PowerShell powerShell = null;
                try
                {
                    runspace.Open();
                    powerShell = PowerShell.Create();
                    PSCommand pSCommand = new PSCommand();
                    // Get-Mailbox with ResultSize Unlimited returns every mailbox, not only shared
                    // ones. Shared mailboxes are picked out later through the IsShared column.
                    pSCommand.AddCommand("Get-Mailbox");
                    pSCommand.AddParameter("ResultSize", "Unlimited");
                    powerShell.Commands = pSCommand;
                    powerShell.Runspace = runspace;
                    // Invoke blocks until all results have arrived. An empty result inserts
                    // nothing, so the next run computes the same session number again.
                    Collection<PSObject> collection = powerShell.Invoke();
                    if (collection.Count > 0)
                    {
                        // One list is reused for every mailbox and cleared at the start of each
                        // pass. Its indexes 0 to 10 are the positions that the lines below refer
                        // to.
                        List<object> list = new List<object>();
                        foreach (PSObject item in collection)
                        {
                            // Each mailbox has its own try, so a mailbox with a missing property
                            // or a failed insert is logged and the loop moves on to the next one.
                            try
                            {
                                list.Clear();
                                list.Add(this.ConvertValueToDbType(item.Properties["Name"].Value, "System.String"));
                                list.Add(this.ConvertValueToDbType(item.Properties["DisplayName"].Value, "System.String"));
                                list.Add(this.ConvertValueToDbType(item.Properties["Identity"].Value, "System.String"));
                                list.Add(this.ConvertValueToDbType(item.Properties["Alias"].Value, "System.String"));
                                list.Add(this.ConvertValueToDbType(item.Properties["UsageLocation"].Value, "System.String"));
                                list.Add(this.ConvertValueToDbType(item.Properties["PrimarySmtpAddress"].Value, "System.String"));
                                list.Add(this.ConvertValueToDbType(item.Properties["AccountDisabled"].Value, "System.String"));
                                // The three date properties are kept as raw objects (indexes 7, 8
                                // and 9) because they are converted to formatted dates just below.
                                list.Add(item.Properties["WhenMailboxCreated"].Value);
                                list.Add(item.Properties["WhenCreated"].Value);
                                list.Add(item.Properties["WhenChanged"].Value);
                                list.Add(this.ConvertValueToDbType(item.Properties["IsShared"].Value, "System.String"));
                                // Convert.ToDateTime returns DateTime.MinValue for a null value,
                                // so a mailbox without this date still gets a row rather than an
                                // exception.
                                object cleanString2 = this.ConvertValueToDbType(global::System.Convert.ToDateTime(list[7], global::System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", global::System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                object cleanString3 = this.ConvertValueToDbType(global::System.Convert.ToDateTime(list[8], global::System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", global::System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                object cleanString4 = this.ConvertValueToDbType(global::System.Convert.ToDateTime(list[9], global::System.Globalization.CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", global::System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                // Only the exact text "True" becomes "Yes". "False", an empty
                                // value or any other text becomes "No".
                                if (list[6].ToString() == "True")
                                {
                                    list[6] = "Yes";
                                }
                                else
                                {
                                    list[6] = "No";
                                }
                                // The shared flag is stored as "Yes" or "No", and
                                // FillSharedFolderGrid filters on the literal 'Yes'. The two must
                                // stay in step.
                                if (list[10].ToString() == "True")
                                {
                                    list[10] = "Yes";
                                }
                                else
                                {
                                    list[10] = "No";
                                }
                                // The statement names no columns, so the values land by position
                                // in the 13 table columns. The statement is the same text for all
                                // three database kinds.
                                string cmdText = "Insert into " + tableName + " Values(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12)";
                                // The converted dates at 7 to 9 replace the raw list values, index
                                // 11 is this run's session number, and index 12 is the shared
                                // Refreshed On time from the start of the method.
                                object[] insertValues = new object[] { list[0], list[1], list[2], list[3], list[4], list[5], list[6], cleanString2, cleanString3, cleanString4, list[10], sessionIndex, cleanString };
                                if (dbType == 0)
                                {
                                    global::System.Data.OleDb.OleDbConnection oleDbConnection4 = (global::System.Data.OleDb.OleDbConnection)connection;
                                    using (global::System.Data.OleDb.OleDbCommand oleDbCommand3 = new global::System.Data.OleDb.OleDbCommand(cmdText, oleDbConnection4))
                                    {
                                        AddInsertParameters(oleDbCommand3, insertValues);
                                        oleDbCommand3.ExecuteNonQuery();
                                        // continue skips the checks for the other database kinds.
                                        // The using block still disposes the command on the way
                                        // out.
                                        continue;
                                    }
                                }
                                if (dbType == 1)
                                {
                                    global::System.Data.SqlClient.SqlConnection sqlConnection4 = (global::System.Data.SqlClient.SqlConnection)connection;
                                    using (global::System.Data.SqlClient.SqlCommand sqlCommand3 = new global::System.Data.SqlClient.SqlCommand(cmdText, sqlConnection4))
                                    {
                                        AddInsertParameters(sqlCommand3, insertValues);
                                        sqlCommand3.ExecuteNonQuery();
                                        continue;
                                    }
                                }
                                if (dbType == 2)
                                {
                                    global::System.Data.SQLite.SQLiteConnection sqliteConnection5 = (global::System.Data.SQLite.SQLiteConnection)connection;
                                    using (global::System.Data.SQLite.SQLiteCommand sQLiteCommand3 = new global::System.Data.SQLite.SQLiteCommand(cmdText, sqliteConnection5))
                                    {
                                        AddInsertParameters(sQLiteCommand3, insertValues);
                                        sQLiteCommand3.ExecuteNonQuery();
                                    }
                                }
                            }
                            catch (global::System.Exception ex)
                            {
                                // Failures for one mailbox are logged with that mailbox's
                                // exception message, and the loop goes on with the next mailbox.
                                global::Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateSharedFolder - foreach", ex.Message);
                            }
                        }
                    }
                }
                catch (PSRemotingTransportException ex2)
                {
                    global::Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateSharedFolder - ConnectionNotAvailable ", ex2.Message);
                }
                catch (global::System.Exception ex3)
                {
                    global::Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateSharedFolder - RunSpaceOpen", ex3.Message);
                }
                finally
                {
                    // The cleanup has its own try, so an error while closing the runspace is
                    // logged and does not replace the outcome of the work above.
                    try
                    {
                        // The runspace is closed here whether or not MFA is in use.
                        if (runspace != null)
                        {
                            // Close ends the remote session before Dispose releases the runspace
                            // object.
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        powerShell.Dispose();
                        powerShell = null;
                        psCredential = null;
                    }
                    catch (global::System.Exception ex4)
                    {
                        global::Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateSharedFolder - RunSpaceClose", ex4.Message);
                    }
                }
            }
            catch (global::System.Exception ex5)
            {
                // Catches errors from building the credential and the connection settings, which
                // happen before the inner try begins.
                global::Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.logSource, "EnumerateSharedFolder - PsCredentials", ex5.Message);
            }
            // The export from reportTable only runs when reportDispatched is false.
            if (!this.reportDispatched)
            {
                // This method never fills reportTable. What gets exported here is whatever the
                // table already holds when this line runs.
                this.DispatchExports(xmlData, "List of Shared Mailboxes", this.reportTable);
            }
        }

        /// <summary>
        /// Runs the enumeration, reads the highest stored session number, makes sure the table
        /// exists, and then exports the shared mailboxes of SessionID sorted by user name.
        /// </summary>
        public void FillSharedFolderGrid(ExchgTaskRunner.XmlDetails details, int SessionID)
        {
            try
            {
                // Must name the same table that EnumerateSharedFolder writes to, because the
                // session number and the rows are read back from it.
                string tableName = "GetMailbox_tbl";
                // Data adapters append to a table when they fill it, so clearing the rows first
                // leaves only the rows selected in this call.
                this.reportTable.Rows.Clear();
                DatabaseSettings databaseSettings = new DatabaseSettings();
                string logFolder = Common.getLogFOlder();
                string settingsPath = string.Format("{0}\\{1}\\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string sqlServer = string.Empty;
                string sqlUser = string.Empty;
                string sqlPassword = string.Empty;
                short authentication = 0;
                short dbType = 0;
                // This method reads its own connection from the settings. EnumerateSharedFolder
                // reads the file again for its connection inside the call below.
                object connection = databaseSettings.GetSqlServerSettingsFromXML(settingsPath, ref authentication, ref sqlServer, ref sqlUser, ref sqlPassword, ref dbType, Valuestore.TenantName);
                // Uses the credentials held in Valuestore, not values passed in, and writes a new
                // session of rows before anything is read.
                EnumerateSharedFolder(Valuestore.UserName, Valuestore.Password, details);
                // Starts empty so that, when the database kind matches no branch, the caller's
                // SessionID is kept.
                object indexNo = "";
                try
                {
                    if (dbType == 0)
                    {
                        global::System.Data.OleDb.OleDbConnection oleDbConnection = (global::System.Data.OleDb.OleDbConnection)connection;
                        new global::System.Data.SqlClient.SqlConnection();
                        using (global::System.Data.OleDb.OleDbCommand oleDbCommand = new global::System.Data.OleDb.OleDbCommand("select MAX([MSession IndexID]) from " + tableName, oleDbConnection))
                        {
                            indexNo = oleDbCommand.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        global::System.Data.SqlClient.SqlConnection sqlConnection = (global::System.Data.SqlClient.SqlConnection)connection;
                        new global::System.Data.OleDb.OleDbConnection();
                        using (global::System.Data.SqlClient.SqlCommand sqlCommand = new global::System.Data.SqlClient.SqlCommand("select MAX([MSession IndexID]) from " + tableName, sqlConnection))
                        {
                            indexNo = sqlCommand.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        global::System.Data.SQLite.SQLiteConnection sqliteConnection = (global::System.Data.SQLite.SQLiteConnection)connection;
                        new global::System.Data.OleDb.OleDbConnection();
                        using (global::System.Data.SQLite.SQLiteCommand sQLiteCommand = new global::System.Data.SQLite.SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, sqliteConnection))
                        {
                            indexNo = sQLiteCommand.ExecuteScalar();
                        }
                    }
                    // The session number is read here, after EnumerateSharedFolder above has added
                    // the rows for a new session.
                    if (!string.IsNullOrEmpty(indexNo.ToString()))
                    {
                        // Replaces the SessionID passed in by the caller. Example: the caller
                        // passes 3 and the table's highest session after the new run is 7, so
                        // session 7 is read. The caller's value is used only when MAX is empty or
                        // this query fails.
                        SessionID = int.Parse(indexNo.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // A failed MAX query is logged, and the method goes on with the caller's
                    // SessionID.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillSharedFolderGrid", ex.Message);
                }
                // Only the SQL Server and SQLite kinds create the table at this point. With OleDb,
                // EnumerateSharedFolder above creates the table.
                if (dbType == 1)
                {
                    // Creates the table only when it is missing, with the same SQL Server schema
                    // that EnumerateSharedFolder uses, so the SELECT below can run even on a new
                    // database.
                    global::System.Data.SqlClient.SqlConnection sqlConnection2 = (global::System.Data.SqlClient.SqlConnection)connection;
                    global::System.Data.OleDb.OleDbConnection myaccessConnection = new global::System.Data.OleDb.OleDbConnection();
                    global::System.Data.SQLite.SQLiteConnection connectionObj = new global::System.Data.SQLite.SQLiteConnection();
                    if (!DoesTableExistInDatabase(tableName, sqlConnection2, myaccessConnection, connectionObj, 1))
                    {
                        using (global::System.Data.SqlClient.SqlCommand sqlCommand2 = new global::System.Data.SqlClient.SqlCommand("CREATE TABLE " + tableName + " ([User Name] [nvarchar](max) NULL, [Display Name][nvarchar](max) NULL, [Identity][nvarchar](max) NULL, [Alias] [nvarchar](max)  NULL, [Location] [nvarchar](max) NULL, [Mail Address] [nvarchar](max) NULL, [Account Disabled] [nvarchar](max) NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", sqlConnection2))
                        {
                            sqlCommand2.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    global::System.Data.SqlClient.SqlConnection myConnection = new global::System.Data.SqlClient.SqlConnection();
                    global::System.Data.OleDb.OleDbConnection myaccessConnection2 = new global::System.Data.OleDb.OleDbConnection();
                    global::System.Data.SQLite.SQLiteConnection connectionObj2 = (global::System.Data.SQLite.SQLiteConnection)connection;
                    // The SQLite form does the same thing, with the SQLite schema used in
                    // EnumerateSharedFolder.
                    if (!DoesTableExistInDatabase(tableName, myConnection, myaccessConnection2, connectionObj2, dbType))
                    {
                        using (global::System.Data.SQLite.SQLiteCommand sQLiteCommand2 = new global::System.Data.SQLite.SQLiteCommand("CREATE TABLE " + tableName + " ([User Name] [nvarchar] NULL, [Display Name][nvarchar] NULL, [Identity][nvarchar] NULL, [Alias] [nvarchar]  NULL, [Location] [nvarchar] NULL, [Mail Address] [nvarchar] NULL, [Account Disabled] [nvarchar] NULL, [Created Date] [datetime] NULL, [Mailbox When Created] [datetime] NULL, [Modified Date] [datetime] NULL, [IsShared] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL)", connectionObj2))
                        {
                            sQLiteCommand2.ExecuteNonQuery();
                        }
                    }
                }
                // SessionID is formatted straight into the SQL tableName. It is an int, so only digits
                // can reach the query.
                string selectQuery = string.Format("select * from [{0}] where [MSession IndexID] = {1} and [IsShared] = 'Yes'", tableName, SessionID);
                if (dbType == 0)
                {
                    global::System.Data.OleDb.OleDbConnection oleDbConnection2 = (global::System.Data.OleDb.OleDbConnection)connection;
                    using (global::System.Data.OleDb.OleDbCommand oleDbCommand2 = new global::System.Data.OleDb.OleDbCommand(selectQuery, oleDbConnection2))
                    {
                        using (global::System.Data.OleDb.OleDbDataAdapter oleDbDataAdapter = new global::System.Data.OleDb.OleDbDataAdapter(oleDbCommand2))
                        {
                            // Fill appends to reportTable and adds its columns from the result set
                            // when the table has none yet.
                            oleDbDataAdapter.Fill(this.reportTable);
                        }
                    }
                }
                else if (dbType == 1)
                {
                    global::System.Data.SqlClient.SqlConnection sqlConnection3 = (global::System.Data.SqlClient.SqlConnection)connection;
                    using (global::System.Data.SqlClient.SqlCommand sqlCommand3 = new global::System.Data.SqlClient.SqlCommand(selectQuery, sqlConnection3))
                    {
                        using (global::System.Data.SqlClient.SqlDataAdapter sqlDataAdapter = new global::System.Data.SqlClient.SqlDataAdapter(sqlCommand3))
                        {
                            sqlDataAdapter.Fill(this.reportTable);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    global::System.Data.SQLite.SQLiteConnection sqliteConnection2 = (global::System.Data.SQLite.SQLiteConnection)connection;
                    using (global::System.Data.SQLite.SQLiteCommand sQLiteCommand3 = new global::System.Data.SQLite.SQLiteCommand(selectQuery, sqliteConnection2))
                    {
                        using (global::System.Data.SQLite.SQLiteDataAdapter sQLiteDataAdapter = new global::System.Data.SQLite.SQLiteDataAdapter(sQLiteCommand3))
                        {
                            sQLiteDataAdapter.Fill(this.reportTable);
                        }
                    }
                }
                // When no rows are found, nothing is exported from this method.
                if (this.reportTable.Rows.Count != 0)
                {
                    DataView defaultView = this.reportTable.DefaultView;
                    // Sorting through the DefaultView does not reorder reportTable itself. ToTable
                    // copies the rows in sorted order into a new table, and that copy is what is
                    // exported.
                    defaultView.Sort = "User Name asc";
                    DataTable dt = defaultView.ToTable();
                    this.DispatchExports(details, "List of Shared Mailboxes", dt);
                }
            }
            catch (Exception ex2)
            {
                // Catches anything not handled above, including errors thrown by
                // EnumerateSharedFolder's table setup and session-number parse, which are outside
                // that method's own try blocks.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillSharedFolderGrid - End", ex2.Message);
            }
        }
    }
}
