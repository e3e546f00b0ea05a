/*
 * Builds an inactive distribution group report for Exchange Online and keeps each run in a
 * database table before exporting it. EnumerateInActiveDistributionGroup gets an OleDb, SQL Server
 * or SQLite connection from the server settings XML and creates GetInactiveDistributionGroup_tbl
 * if it is missing. It numbers the run one past the highest stored session ID. It then opens a
 * remote PowerShell runspace, lists the distribution groups and runs a 30-day message trace for
 * each one, writing one row per traced message, or one undated row for a group with none, all
 * tagged with that session ID. FillInactiveDistributionGroup reads back only that session's rows
 * and keeps groups whose latest message is missing or older than the configured inactive days,
 * then passes them to the local and email exporters. The shared reportDispatched flag tells the
 * first method whether the second has already run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Pelvera.Office.Application.Logging;
using System.Data.OleDb;
using SPOnlineReporter;
using MailSuite.Support;
using System.Net.Http;
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;
using ExchgTaskRunner;
using System.Runtime.CompilerServices;
using Pelvera.Office.Application;
using IxneVio;

namespace ExchangeReports
{
    internal partial class BounceMailReader
    {
        #region MethodNames

        /// <summary>
        /// Failures inside the remote session and the per-row writes are logged and swallowed, but
        /// errors while reading settings, checking or creating the table, or parsing the stored
        /// session ID happen before the try block and propagate to the caller.
        /// </summary>
        public void EnumerateInActiveDistributionGroup(string UserName, string Password, XmlDetails xmlData)
        {
            // Stays an empty string when the table was just created or the backend code is not 0,
            // 1 or 2, which later yields session 1.
            object sessionID = "";
            // FillInactiveDistributionGroup uses the same table name to read the rows back.
            string Tablename = "GetInactiveDistributionGroup_tbl";

            // One timestamp for the whole run: it ends the message trace window and fills
            // Refreshed On in every row, so all rows of a run share it.
            object previousData = (ConvertValueToDbType(
                        DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime"));

            // Start of the trace window, midnight 30 days before today; Convert.ToDateTime on a
            // DateTime value returns it unchanged.
            DateTime pDate = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture).AddDays(-30);

            SPOnlineReporter.DatabaseSettings objDatabaseSettings = new SPOnlineReporter.DatabaseSettings();
            string pstrLogLocation = getLogFOlder();
            string pstrXmlFilePath = string.Format(@"{0}\{1}\{2}.XML", pstrLogLocation, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string pstrServerName = string.Empty;
            string pstrDatabaseName = string.Empty;
            string pstrAuthentication = string.Empty;
            short pintDecryption = 0;
            short pintConnectionAvailable = 0;
            // The returned object is the connection the branches below cast by pintDecryption: 0
            // means OleDb, 1 SqlConnection and 2 SQLite.
            object oResult = objDatabaseSettings.GetSqlServerSettingsFromXML(pstrXmlFilePath, ref pintConnectionAvailable, ref pstrServerName, ref pstrDatabaseName, ref pstrAuthentication, ref pintDecryption, Valuestore.TenantName);
            if (pintDecryption == 0)
            {
                OleDbConnection oleDbConnection = (OleDbConnection)oResult;

                SqlConnection connection1 = new SqlConnection();
                SQLiteConnection sqliConnection = new SQLiteConnection();

                // DoesTableExistInDatabase takes one connection of each kind and uses the final
                // code to pick which one to use; the other two are empty placeholders.
                if (!DoesTableExistInDatabase(Tablename, connection1, oleDbConnection, sqliConnection, 0))
                {
                    // Column names and order match the DataTable built later, which the INSERT
                    // builders copy column by column.
                    using (OleDbCommand command1 = new OleDbCommand("CREATE TABLE [" + Tablename + "] ([Group Name] LONGTEXT, [Identity] LONGTEXT, [Display Name] LONGTEXT, [Recipient Type] LONGTEXT,  [Group Type] LONGTEXT, [Created Date] datetime, [Last Accessed Date] datetime, [Sender Address] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)", oleDbConnection))
                    {
                        command1.ExecuteNonQuery();
                    }
                }
                else
                {
                    // MAX returns a single DBNull when the table exists but is empty; its ToString
                    // is empty, so numbering restarts at 1.
                    using (OleDbCommand sessionIDCmd = new OleDbCommand("select MAX([MSession IndexID]) from " + Tablename, oleDbConnection))
                    {
                        sessionID = sessionIDCmd.ExecuteScalar();
                    }
                }

            }
            else if (pintDecryption == 1)
            {
                SqlConnection oleDbConnection = (SqlConnection)oResult;
                OleDbConnection CheckConnection234 = new OleDbConnection();
                SQLiteConnection CheckConnection23 = new SQLiteConnection();
                if (!DoesTableExistInDatabase(Tablename, oleDbConnection, CheckConnection234, CheckConnection23, 1))
                {
                    // SqlBulkCopy without column mappings copies by ordinal, so this column order
                    // must stay aligned with the DataTable columns added later.
                    using (SqlCommand command1 = new SqlCommand("CREATE TABLE " + Tablename + " ([Group Name] [nvarchar](max) NULL, [Identity] [nvarchar](max) NULL, [Display Name] [nvarchar](max) NULL, [Recipient Type] [nvarchar](max) NULL, [Group Type] [nvarchar](max) NULL, [Created Date] [datetime] NULL, [Last Accessed Date] [datetime] NULL,  [Sender Address] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL) ", oleDbConnection))
                    {
                        command1.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqlCommand sessionIDCmd = new SqlCommand("select MAX([MSession IndexID]) from " + Tablename, oleDbConnection))
                    {
                        sessionID = sessionIDCmd.ExecuteScalar();
                    }
                }
            }
            else if (pintDecryption == 2)
            {
                SQLiteConnection oleDbConnection = (SQLiteConnection)oResult;
                SqlConnection CheckConnection234 = new SqlConnection();
                OleDbConnection CheckConnection23 = new OleDbConnection();
                if (!DoesTableExistInDatabase(Tablename, CheckConnection234, CheckConnection23, oleDbConnection, pintDecryption))
                {
                    // SQLite version of the same schema, with the same column order.
                    using (SQLiteCommand command1 = new SQLiteCommand("CREATE TABLE " + Tablename + " ([Group Name] [nvarchar] NULL, [Identity] [nvarchar] NULL, [Display Name] [nvarchar] NULL, [Recipient Type] [nvarchar] NULL, [Group Type] [nvarchar] NULL, [Created Date] [datetime] NULL, [Last Accessed Date] [datetime] NULL,  [Sender Address] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL) ", oleDbConnection))
                    {
                        command1.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand sessionIDCmd = new SQLiteCommand("select MAX([MSession IndexID]) from " + Tablename, oleDbConnection))
                    {
                        sessionID = sessionIDCmd.ExecuteScalar();
                    }
                }
            }

            int SessionID;
            // If the stored maximum is 4, this run becomes session 5, and an empty result starts
            // at 1; int.Parse throws on any other non-numeric text, which is outside the try and
            // fails the whole call.
            if (!string.IsNullOrEmpty(sessionID.ToString()))
            {
                SessionID = int.Parse(sessionID.ToString());
                SessionID++;
            }
            else
            {
                SessionID = 1;
            }
            try
            {


                // A null Password throws here, and the outer catch logs it under PsCredentials.
                System.Security.SecureString securePassword = new System.Security.SecureString();
                foreach (char c in Password)
                {
                    securePassword.AppendChar(c);
                }
                PSCredential credential = new PSCredential(UserName, securePassword);

                WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"),
                    "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                    credential);
                // Basic authentication against the Exchange Online remote PowerShell endpoint; the
                // proxy is taken from the IE settings only when HasDefaultProxy reports one.
                connectionInfo.AuthenticationMechanism = System.Management.Automation.Runspaces.AuthenticationMechanism.Basic;
                if (HasDefaultProxy())
                {
                    connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                }
                // Allows up to four redirections and 50000 ms, that is 50 seconds, both for
                // opening the session and for each operation.
                connectionInfo.MaximumConnectionRedirectionCount = 4;
                connectionInfo.OpenTimeout = 50000;
                connectionInfo.OperationTimeout = 50000;
                // Only creates the runspace; the network connection happens in Open inside the
                // try, so open failures reach the catches below.
                Runspace runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                PowerShell powerShell = null;

                try
                {
                    runspace.Open();
                    // One PowerShell instance serves every command: its Commands are replaced
                    // before each Invoke, all on the same runspace.
                    powerShell = PowerShell.Create();

                    PSCommand command = new PSCommand();
                    // ResultSize Unlimited returns all groups rather than the cmdlet's
                    // default-sized page.
                    command.AddCommand("Get-DistributionGroup");
                    command.AddParameter("ResultSize", "Unlimited");
                    powerShell.Commands = command;
                    powerShell.Runspace = runspace;
                    Collection<PSObject> PSOutput = powerShell.Invoke();
                    // With no groups nothing is stored and FillInactiveDistributionGroup is not
                    // called, so the fallback export at the end of the method runs.
                    if (PSOutput.Count > 0)
                    {
                        // Columns without an explicit DataType default to string, so Created Date
                        // is kept as text, while Last Accessed Date and the session ID are typed
                        // for sorting and inserting.
                        DataTable dataTable = new DataTable();
                        dataTable.Columns.Add("Group Name");
                        dataTable.Columns.Add("Identity");
                        dataTable.Columns.Add("Display Name");
                        dataTable.Columns.Add("Recipient Type");
                        dataTable.Columns.Add("Group Type");
                        dataTable.Columns.Add("Created Date");
                        dataTable.Columns.Add("Last Accessed Date");
                        dataTable.Columns["Last Accessed Date"].DataType = typeof(DateTime);

                        dataTable.Columns.Add("Sender Address");
                        dataTable.Columns.Add("MSession IndexID");
                        dataTable.Columns["MSession IndexID"].DataType = typeof(int);

                        dataTable.Columns.Add("Refreshed On");
                        foreach (PSObject prop in PSOutput)
                        {
                            // The group's primary SMTP address is the recipient filter for its
                            // trace.
                            string mailAdd = (string)(ConvertValueToDbType(prop.Properties["PrimarySmtpAddress"].Value, "System.String"));
                            
                            try
                            {
                                PSCommand command1 = new PSCommand();
                                command1.AddCommand("Get-MessageTrace");
                                command1.AddParameter("RecipientAddress", mailAdd);
                                // The window runs from midnight 30 days ago to the run timestamp,
                                // with both ends formatted month first in the invariant culture.
                                command1.AddParameter("StartDate", pDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                                command1.AddParameter("EndDate", Convert.ToDateTime(previousData, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));                                
                                powerShell.Commands = command1;
                                powerShell.Runspace = runspace;
                                Collection<PSObject> psOutput1 = powerShell.Invoke();

                                // Each received message produces one row per group, so an active
                                // group can have many rows; the report filter later keeps only each
                                // group's latest message.
                                if (psOutput1.Count > 0)
                                {                                   
                                    foreach (PSObject propEvent in psOutput1)
                                    {
                                        try
                                        {
                                            // Any failure while building or adding one event's row
                                            // is swallowed, so that message is skipped without a
                                            // log entry.
                                            DataRow row = dataTable.NewRow();
                                            row["Group Name"] = (ConvertValueToDbType(prop.Properties["Name"].Value, "System.String"));
                                            row["Identity"] = (ConvertValueToDbType(prop.Properties["Identity"].Value, "System.String"));
                                            row["Display Name"] = (ConvertValueToDbType(prop.Properties["DisplayName"].Value, "System.String"));
                                            row["Recipient Type"] = (ConvertValueToDbType(prop.Properties["RecipientType"].Value, "System.String"));
                                            row["Group Type"] = (ConvertValueToDbType(prop.Properties["GroupType"].Value, "System.String"));
                                            row["Created Date"] = prop.Properties["WhenCreated"].Value;
                                            // Received time of this message;
                                            // FillInactiveDistributionGroup compares these per
                                            // group against its cutoff.
                                            row["Last Accessed Date"] = propEvent.Properties["Received"].Value;
                                            row["Sender Address"] = (ConvertValueToDbType(propEvent.Properties["SenderAddress"].Value, "System.String"));
                                            row["MSession IndexID"] = SessionID;
                                            row["Refreshed On"] = previousData;
                                            dataTable.Rows.Add(row);
                                            dataTable.AcceptChanges();
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    // Placeholder row for a group with no mail in the window; its
                                    // null Last Accessed Date makes it count as inactive whatever
                                    // the configured days are.
                                    DataRow row = dataTable.NewRow();
                                    row["Group Name"] = (ConvertValueToDbType(prop.Properties["Name"].Value, "System.String"));
                                    row["Identity"] = (ConvertValueToDbType(prop.Properties["Identity"].Value, "System.String"));
                                    row["Display Name"] = (ConvertValueToDbType(prop.Properties["DisplayName"].Value, "System.String"));
                                    row["Recipient Type"] = (ConvertValueToDbType(prop.Properties["RecipientType"].Value, "System.String"));
                                    row["Group Type"] = (ConvertValueToDbType(prop.Properties["GroupType"].Value, "System.String"));
                                    row["Created Date"] = prop.Properties["WhenCreated"].Value;
                                    row["Last Accessed Date"] = System.DBNull.Value;
                                    row["Sender Address"] = "";
                                    row["MSession IndexID"] = SessionID;
                                    row["Refreshed On"] = previousData;
                                    dataTable.Rows.Add(row);
                                    dataTable.AcceptChanges();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed trace for one group is logged and the loop moves on, so
                                // that group gets no row at all and cannot appear in this run's
                                // report.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - Foreach", (ex.Message));
                            }
                        }
                        if (dataTable.Rows.Count > 0)
                        {
                            // The backend is chosen from the connection's type name rather than
                            // from pintDecryption; a SQLite connection's lowercased name contains
                            // sqliteconnection, which matches neither check, so it falls to the
                            // last branch.
                            if (oResult.ToString().ToLower().Contains("sqlconnection"))
                            {
                                using (SqlBulkCopy objbulk = new SqlBulkCopy((SqlConnection)oResult))
                                {
                                    // Rows are sent in batches of 100, and a BulkCopyTimeout of 0
                                    // means no time limit.
                                    objbulk.BatchSize = 100;
                                    objbulk.BulkCopyTimeout = 0;
                                    objbulk.DestinationTableName = Tablename;
                                    objbulk.WriteToServer(dataTable);
                                }

                            }
                            else if (oResult.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection cn = (OleDbConnection)oResult;
                                // Each row gets its own INSERT; a failing row is logged and the
                                // remaining rows are still written.
                                foreach (DataRow row in dataTable.Rows)
                                {
                                    try
                                    {
                                        System.Text.StringBuilder query = new System.Text.StringBuilder();
                                        List<object> values = new List<object>();
                                        query.Append(string.Format("INSERT INTO [{0}] ", Tablename));
                                        query.Append("(");
                                        foreach (DataColumn column in dataTable.Columns)
                                        {
                                            try
                                            {
                                                query.Append(string.Format("[{0}], ", column.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "InactiveDistributionGroup - GetUsersInList", (ex.Message));
                                            }
                                        }
                                        // Removes only the trailing comma and keeps its space:
                                        // "[A], [B], " becomes "[A], [B] " before the closing
                                        // parenthesis.
                                        query.Remove(query.Length - 2, 1);
                                        query.Append(")");
                                        query.Append(" VALUES (");
                                        foreach (DataColumn column in dataTable.Columns)
                                        {
                                            // Every value passes through its text form: empty
                                            // text, which a DBNull also yields, or the word Null
                                            // becomes a literal Null in the SQL, and anything else
                                            // is converted back to the column's type and sent as a
                                            // parameter.
                                            string sColValue = row[column.ColumnName].ToString();
                                            if (sColValue == "" || sColValue == "Null")
                                            {
                                                sColValue = null;
                                            }
                                            object sValue = (ConvertValueToDbType(sColValue, column.DataType.FullName));
                                            if (sColValue != null)
                                            {
                                                // OleDb parameters bind by position, so the ? marks
                                                // take values in the order they are added, and the
                                                // @p names given below serve only as labels.
                                                query.Append("?, ");
                                                values.Add(sValue ?? DBNull.Value);
                                            }
                                            else
                                            {
                                                query.Append(string.Format("{0}, ", "Null"));
                                            }
                                        }
                                        query.Remove(query.Length - 2, 1);
                                        string str = query.Append(")").ToString();
                                        // Collapses doubled brackets, which would appear if a
                                        // column name already carried its own brackets inside the
                                        // added ones.
                                        if (str.ToLower().Contains("[["))
                                        {
                                            str = str.Replace("[[", "[");
                                        }
                                        if (str.ToLower().Contains("]]"))
                                        {
                                            str = str.Replace("]]", "]");
                                        }
                                        OleDbCommand cmddd = new OleDbCommand(str, cn);
                                        for (int paramIndex = 0; paramIndex < values.Count; paramIndex++)
                                        {
                                            cmddd.Parameters.AddWithValue("@p" + paramIndex, values[paramIndex]);
                                        }
                                        cmddd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetUsersInList", (ex.Message));
                                    }
                                }
                            }
                            else
                            {
                                SQLiteConnection cn = (SQLiteConnection)oResult;
                                foreach (DataRow row in dataTable.Rows)
                                {
                                    try
                                    {
                                        System.Text.StringBuilder query = new System.Text.StringBuilder();
                                        List<object> values = new List<object>();
                                        query.Append(string.Format("INSERT INTO [{0}] ", Tablename));
                                        query.Append("(");
                                        foreach (DataColumn column in dataTable.Columns)
                                        {
                                            try
                                            {
                                                query.Append(string.Format("[{0}], ", column.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "InactiveDistributionGroup - GetUsersInList", (ex.Message));
                                            }
                                        }
                                        query.Remove(query.Length - 2, 1);
                                        query.Append(")");
                                        query.Append(" VALUES (");
                                        foreach (DataColumn column in dataTable.Columns)
                                        {
                                            string sColValue = row[column.ColumnName].ToString();
                                            if (sColValue == "" || sColValue == "Null")
                                            {
                                                sColValue = null;
                                            }
                                            object sValue = (ConvertValueToDbType(sColValue, column.DataType.FullName));
                                            if (sColValue != null)
                                            {
                                                // The index comes from values.Count before the add,
                                                // so names stay consecutive when Null literals are
                                                // skipped: for a placeholder row the six text
                                                // columns get @p0 to @p5, Last Accessed Date and
                                                // Sender Address become Null, and the session ID and
                                                // Refreshed On get @p6 and @p7.
                                                query.Append(string.Format("@p{0}, ", values.Count));
                                                values.Add(sValue ?? DBNull.Value);
                                            }
                                            else
                                            {
                                                query.Append(string.Format("{0}, ", "Null"));
                                            }
                                        }
                                        query.Remove(query.Length - 2, 1);
                                        string str = query.Append(")").ToString();
                                        if (str.ToLower().Contains("[["))
                                        {
                                            str = str.Replace("[[", "[");
                                        }
                                        if (str.ToLower().Contains("]]"))
                                        {
                                            str = str.Replace("]]", "]");
                                        }
                                        SQLiteCommand cmddd = new SQLiteCommand(str, cn);
                                        for (int paramIndex = 0; paramIndex < values.Count; paramIndex++)
                                        {
                                            cmddd.Parameters.AddWithValue("@p" + paramIndex, values[paramIndex]);
                                        }
                                        // As in the OleDb branch, each row is executed separately
                                        // and a failure skips only that row.
                                        cmddd.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetUsersInList", (ex.Message));
                                    }
                                }
                            }
                        }
                        // Runs whenever groups were returned, even if no row reached the table,
                        // and only after the inserts, so the read-back finds this session's rows.
                        FillInactiveDistributionGroup(xmlData,SessionID);
                    }
                }
                catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
                {
                    // Raised when the remote session cannot be opened or its transport fails; the
                    // report step is skipped and the fallback export below runs.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - ConnectionNotAvailable ", (ex.Message));
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - RunSpaceOpen", (ex.Message));
                }
                finally
                {
                    try
                    {
                        // The runspace is local to this call, so it is always closed and disposed
                        // here.
                        if (runspace != null)
                        {
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        if (powerShell != null)
                        {
                            powerShell.Dispose();
                        }
                        powerShell = null;
                        credential = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - RunSpaceClose", (ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures while building the credential or the connection info, before
                // any runspace exists.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - PsCredentials", (ex.Message));
            }
            // FillInactiveDistributionGroup sets reportDispatched, so this fallback export runs only
            // when no groups were fetched or an error happened before it was reached.
            if (!reportDispatched)
            {
                DispatchExports(xmlData, "Inactive Distribution Groups", reportTable);
            }
        }

        /// <summary>
        /// Reads one session's rows back and exports the inactive groups. It sets reportDispatched
        /// before anything else, so once it is entered the caller's fallback export is skipped,
        /// even if no group qualifies or a later step throws.
        /// </summary>
        public void FillInactiveDistributionGroup(XmlDetails details, int SessionID)
        {
            string Tablename = "GetInactiveDistributionGroup_tbl";
            reportDispatched = true;
            SPOnlineReporter.DatabaseSettings objDatabaseSettings = new SPOnlineReporter.DatabaseSettings();
            string pstrLogLocation = getLogFOlder();
            DateTime pdate = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
            // The cutoff is midnight InactiveDays before today: with InactiveDays 10, a group last
            // mailed 12 days ago is kept and one mailed 3 days ago is dropped. Because traces
            // cover only 30 days, a value above 30 keeps only groups with no traced mail.
            DateTime pastDate = pdate.AddDays(-details.InactiveDays);
            DataTable objData1 = new DataTable();

            string pstrXmlFilePath = string.Format(@"{0}\{1}\{2}.XML", pstrLogLocation, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string pstrServerName = string.Empty;
            string pstrDatabaseName = string.Empty;
            string pstrAuthentication = string.Empty;
            short pintConnectionAvailable = 0;
            short pintDecryption = 0;
            object oResult = objDatabaseSettings.GetSqlServerSettingsFromXML(pstrXmlFilePath, ref pintConnectionAvailable, ref pstrServerName, ref pstrDatabaseName, ref pstrAuthentication, ref pintDecryption, Valuestore.TenantName);
            if (pintDecryption == 0)
            {
                OleDbConnection cn = (OleDbConnection)oResult;
                // The session filter limits the read to the current run; rows from earlier runs
                // stay in the table and are ignored.
                using (OleDbCommand objSqlCmd1 = new OleDbCommand("select * from " + Tablename + " where [MSession IndexID] = " + SessionID, cn))
                {
                    using (OleDbDataAdapter da1 = new OleDbDataAdapter(objSqlCmd1))
                    {
                        da1.Fill(objData1);
                    }
                }

            }
            else if (pintDecryption == 1)
            {
                SqlConnection cn = (SqlConnection)oResult;
                using (SqlCommand cmd1 = new SqlCommand("select * from " + Tablename + " where [MSession IndexID] = " + SessionID, cn))
                {
                    using (SqlDataAdapter objAdptr1 = new SqlDataAdapter(cmd1))
                    {
                        objAdptr1.Fill(objData1);
                    }
                }
            }
            else if (pintDecryption == 2)
            {
                SQLiteConnection cn = (SQLiteConnection)oResult;

                using (SQLiteCommand objSqlCmd1 = new SQLiteCommand("select * from " + Tablename + " where [MSession IndexID] = " + SessionID, cn))
                {
                    using (SQLiteDataAdapter objAdptr1 = new SQLiteDataAdapter(objSqlCmd1))
                    {
                        objAdptr1.Fill(objData1);
                    }
                }
            }
            // Only each group's latest row is considered. Groups with no traced mail, or whose
            // last message falls on or before the cutoff, are kept, sorted with the oldest first.
            HashSet<DataRow> latestRows = new HashSet<DataRow>(objData1.AsEnumerable()
                .GroupBy(r => r["Identity"].ToString())
                .Select(g => g.OrderByDescending(r => r.Field<DateTime?>("Last Accessed Date")).First()));
            // Nullable ordering puts null dates lowest, so the descending pick above chooses a
            // dated row whenever a group has one, and here groups with no traced mail sort ahead
            // of the dated ones.
            EnumerableRowCollection<DataRow> query = from row in objData1.AsEnumerable()
                                                     where latestRows.Contains(row) && (row.Field<DateTime?>("Last Accessed Date") == null || pastDate >= row.Field<DateTime?>("Last Accessed Date"))
                                                     orderby row.Field<DateTime?>("Last Accessed Date")
                                                     select row;
            // When no group qualifies, nothing is exported, and because reportDispatched is
            // already set the caller's fallback export does not run either.
            if (query.Count() != 0)
            {
                
                // CopyToDataTable keeps the source schema and the sorted row order.
                DataTable dt1 = query.CopyToDataTable();
                // The session ID and refresh timestamp are bookkeeping columns and are dropped
                // before export.
                dt1.Columns.RemoveColumns(new string[] { "Refreshed On", "MSession IndexID" });
                // The two export flags are independent, so both exports, one of them or neither
                // may run.
                if (details.ExportChecked)
                {
                    ExportToLocal(details, dt1, "Inactive Distribution Groups", "");
                }
                if (details.EmailChecked)
                {
                    ExportByEmail(details, dt1, "Inactive Distribution Groups", "");
                }
            }
        }
        #endregion
    }
}
