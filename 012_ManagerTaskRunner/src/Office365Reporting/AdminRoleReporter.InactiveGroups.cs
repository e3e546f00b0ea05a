/*
 * Finds Exchange Online distribution groups that have received no recent mail and reports them.
 * EnumerateInActiveDistributionGroup makes sure the results table exists in the backend chosen by
 * the settings call and numbers the run as a new session. It then lists the groups over a remote
 * PowerShell runspace and stores one row per message trace from the last 30 days, or one undated
 * row for a group without traces. FillInactiveDistributionGroup reads that session back, keeps
 * each group's latest row, and exports or emails the groups past the configured cutoff. The shared
 * filledFromDatabase flag decides whether the final DeliverReport fallback runs.
 * BuildActiveInactiveStatus separately counts a given table's latest-session rows against a
 * two-day cutoff.
 */
using ManagerTaskRunner;
using MailSuite.Support;
using SPOnlineReporter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Text;
using Pelvera.Office.Application.Logging;
using IxneVio;

namespace Office365Reporting
{
    partial class AdminRoleReporter
    {
        /// <summary>
        /// Runs the whole collection pass for one tenant. Storage setup and session numbering
        /// happen before any remote call, so a failed connection still leaves the table in place.
        /// Exchange failures are logged, never thrown. The method ends either in
        /// FillInactiveDistributionGroup or in the DeliverReport fallback at the bottom.
        /// </summary>
        public void EnumerateInActiveDistributionGroup(string UserName, string Password, ManagerXmlDetails xmlData)
        {
            // Number stamped on every row written in this run. FillInactiveDistributionGroup reads
            // back only rows carrying this number, so earlier runs in the same table never mix
            // into the report.
            int SessionID;
            // Starts as an empty string rather than null. When no MAX query runs, because the
            // table was just created or dbType is not 0, 1 or 2, the ToString check below still
            // yields an empty string and the session becomes 1.
            object maxMSessionIndexID = "";

            string tableName = "GetInactiveDistributionGroup_tbl";
            // Current time as invariant MM/dd/yyyy text, passed through ConvertObjectToDbValue
            // with the DateTime type name. This one value stamps every row's Refreshed On and is
            // also the EndDate of each trace query, so rows and query window share one instant.
            object refreshedDate = ConvertObjectToDbValue(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
            // Start of the trace window: midnight 30 days before today, whatever time the run
            // starts.
            DateTime ymd = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture).AddDays(-30d);

            DatabaseSettings databaseSettings = new DatabaseSettings();
            string logFOlder = getLogFOlder();
            // The same settings path is built in all three methods of this file, and they must
            // stay in step to reach the same database.
            string xmlPath = string.Format("{0}\\{1}\\{2}.XML", logFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string sqlServer = string.Empty;
            string sqlUser = string.Empty;
            string sqlPassword = string.Empty;
            short authentication = 0;
            short dbType = 0;


            // dbType selects the storage backend: 0 is Access through OleDb, 1 is SQL Server and 2
            // is SQLite. connection holds the open connection of the matching type, and each branch below
            // casts it to that type.
            object connection = databaseSettings.GetSqlServerSettingsFromXML(xmlPath, ref authentication, ref sqlServer, ref sqlUser, ref sqlPassword, ref dbType, Valuestore.TenantName);

            // Only the OleDb object here is the real connection. The other two are new, unopened
            // objects passed alongside the type code 0 to fill DoesTableExistInDatabase's
            // parameter list.
            if (dbType == 0)
            {
                OleDbConnection oleDbConnection = (OleDbConnection)connection;
                SqlConnection sqlConnection = new SqlConnection();
                SQLiteConnection sqLiteConnection = new SQLiteConnection();
                if (!DoesTableExistInDatabase(tableName, sqlConnection, oleDbConnection, sqLiteConnection, 0))
                {
                    // Column order here matches the order of dtArch's columns below. SqlBulkCopy
                    // without mappings pairs columns by position, so changing one order without
                    // the other shifts data into the wrong columns.
                    using (OleDbCommand oleDbCommand = new OleDbCommand("CREATE TABLE [" + tableName + "] ([Group Name] LONGTEXT, [Identity] LONGTEXT, [Display Name] LONGTEXT, [Recipient Type] LONGTEXT,  [Group Type] LONGTEXT, [Created Date] datetime, [Last Accessed Date] datetime, [Sender Address] LONGTEXT, [MSession IndexID] integer, [Refreshed On] datetime)", oleDbConnection))
                    {
                        oleDbCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    // For an existing table, the highest stored session number is read so this run
                    // can take the next one.
                    using (OleDbCommand oleDbCommand2 = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, oleDbConnection))
                    {
                        maxMSessionIndexID = oleDbCommand2.ExecuteScalar();
                    }
                }
            }
            else if (dbType == 1)
            {
                SqlConnection sqlConnection2 = (SqlConnection)connection;
                OleDbConnection oleDbConnection2 = new OleDbConnection();
                SQLiteConnection sqLiteConnection2 = new SQLiteConnection();
                if (!DoesTableExistInDatabase(tableName, sqlConnection2, oleDbConnection2, sqLiteConnection2, 1))
                {
                    using (SqlCommand sqlCommand = new SqlCommand("CREATE TABLE " + tableName + " ([Group Name] [nvarchar](max) NULL, [Identity] [nvarchar](max) NULL, [Display Name] [nvarchar](max) NULL, [Recipient Type] [nvarchar](max) NULL, [Group Type] [nvarchar](max) NULL, [Created Date] [datetime] NULL, [Last Accessed Date] [datetime] NULL,  [Sender Address] [nvarchar](max) NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL) ", sqlConnection2))
                    {
                        sqlCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SqlCommand sqlCommand2 = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, sqlConnection2))
                    {
                        maxMSessionIndexID = sqlCommand2.ExecuteScalar();
                    }
                }
            }
            else if (dbType == 2)
            {
                SqlConnection sqlConnection3 = new SqlConnection();
                OleDbConnection oleDbConnection3 = new OleDbConnection();
                SQLiteConnection sqLiteConnection3 = (SQLiteConnection)connection;
                // The variable dbType, which equals 2 here, is passed instead of a literal as in
                // the other two branches.
                if (!DoesTableExistInDatabase(tableName, sqlConnection3, oleDbConnection3, sqLiteConnection3, dbType))
                {
                    using (SQLiteCommand sQLiteCommand = new SQLiteCommand("CREATE TABLE " + tableName + " ([Group Name] [nvarchar] NULL, [Identity] [nvarchar] NULL, [Display Name] [nvarchar] NULL, [Recipient Type] [nvarchar] NULL, [Group Type] [nvarchar] NULL, [Created Date] [datetime] NULL, [Last Accessed Date] [datetime] NULL,  [Sender Address] [nvarchar] NULL, [MSession IndexID] [int] NULL, [Refreshed On] [datetime] NULL) ", sqLiteConnection3))
                    {
                        sQLiteCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand sQLiteCommand2 = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, sqLiteConnection3))
                    {
                        maxMSessionIndexID = sQLiteCommand2.ExecuteScalar();
                    }
                }
            }



            // On an empty table MAX returns DBNull, whose ToString is an empty string, so the
            // first run gets 1. Example: if the stored maximum is 4, int.Parse gives 4 and this
            // run becomes 5.
            if (!string.IsNullOrEmpty(maxMSessionIndexID.ToString()))
            {
                SessionID = int.Parse(maxMSessionIndexID.ToString());
                SessionID++; // Session ID For this Tenant
            }
            else
            {
                SessionID = 1; // Session ID For this Tenant
            }

            try
            {

                // Get the distribution group list from Exchange Online.

                System.Security.SecureString securePassword = new System.Security.SecureString();
                // A null Password throws here. The outer catch then logs it under the
                // PsCredentials label, and no runspace is created.
                foreach (char c in Password)
                {
                    securePassword.AppendChar(c);
                }

                PSCredential credential = new PSCredential(UserName, securePassword);
                // Remote runspace to the Exchange Online PowerShell endpoint, authenticated with
                // basic credentials built from the SecureString above.
                WSManConnectionInfo info = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential);
                info.AuthenticationMechanism = AuthenticationMechanism.Basic;
                // When HasDefaultProxy returns true, the connection takes its proxy settings from
                // the Internet Explorer configuration instead of connecting directly.
                if (HasDefaultProxy())
                {
                    info.ProxyAccessType = ProxyAccessType.IEConfig; // Work with ProxyServer
                }
                info.SkipRevocationCheck = true;
                info.SkipCACheck = false;
                info.SkipCNCheck = false;
                info.MaximumConnectionRedirectionCount = 4;
                // Both timeouts are in milliseconds, so opening the runspace and each remote
                // operation may take up to 50 seconds before failing.
                info.OpenTimeout = 50000;
                info.OperationTimeout = 50000;
                // The runspace is created outside the inner try but opened inside it. A failure to
                // open is therefore logged as RunSpaceOpen or ConnectionNotAvailable, and the
                // finally block still runs.
                Runspace runspace = RunspaceFactory.CreateRunspace(info);
                PowerShell powershell = null;
                try
                {
                    try
                    {
                        runspace.Open();
                        powershell = PowerShell.Create();
                        PSCommand commands = new PSCommand();
                        // ResultSize Unlimited makes the cmdlet return every group rather than
                        // stopping at its default result cap.
                        commands.AddCommand("Get-DistributionGroup");
                        commands.AddParameter("ResultSize", "Unlimited");
                        powershell.Commands = commands;
                        powershell.Runspace = runspace;
                        ICollection<PSObject> psObjects = powershell.Invoke();
                        // When no groups come back, no rows are written and
                        // FillInactiveDistributionGroup is not called. filledFromDatabase is left
                        // unchanged, and the check at the end of the method decides delivery.
                        if (psObjects.Count > 0)
                        {

                            //Obtaining the Distribution Group
                            DataTable dtArch = new DataTable();
                            dtArch.Columns.Add("Group Name");
                            dtArch.Columns.Add("Identity");
                            dtArch.Columns.Add("Display Name");
                            dtArch.Columns.Add("Recipient Type");
                            dtArch.Columns.Add("Group Type");
                            dtArch.Columns.Add("Created Date");
                            dtArch.Columns.Add("Last Accessed Date");
                            dtArch.Columns["Last Accessed Date"].DataType = typeof(DateTime);
                            dtArch.Columns.Add("Sender Address");
                            dtArch.Columns.Add("MSession IndexID");
                            dtArch.Columns["MSession IndexID"].DataType = typeof(int);
                            dtArch.Columns.Add("Refreshed On");
                            foreach (var psObject in psObjects)
                            {
                                // The group's primary SMTP address becomes the recipient filter
                                // for its trace query.
                                var StrprimarySmtpAddress = (string)ConvertObjectToDbValue(psObject.Properties["PrimarySmtpAddress"].Value, "System.String");

                                try
                                {

                                    //Obtaining the Email Track Report
                                    PSCommand commands1 = new PSCommand();
                                    // The same PowerShell instance is reused for every group.
                                    // Assigning Commands replaces the previous command list, so
                                    // each Invoke runs only this group's Get-MessageTrace.
                                    commands1.AddCommand("Get-MessageTrace");
                                    commands1.AddParameter("RecipientAddress", StrprimarySmtpAddress);
                                    // Both dates are sent as MM/dd/yyyy text in the invariant
                                    // culture.
                                    commands1.AddParameter("StartDate", ymd.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                                    commands1.AddParameter("EndDate", Convert.ToDateTime(refreshedDate, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                                    powershell.Commands = commands1;
                                    powershell.Runspace = runspace;
                                    ICollection<PSObject> psObject1 = powershell.Invoke();
                                    // Each trace record becomes its own row, so a group that
                                    // received 7 messages in the window contributes 7 rows with
                                    // the same Identity. FillInactiveDistributionGroup later keeps
                                    // only the latest of them.
                                    if (psObject1.Count > 0)
                                    {
                                        foreach (var psObject2 in psObject1)
                                        {
                                            // A trace whose row cannot be built is skipped without
                                            // logging, and the remaining traces of the group are
                                            // still added.
                                            try
                                            {
                                                DataRow dr = dtArch.NewRow();
                                                dr["Group Name"] = ConvertObjectToDbValue(psObject.Properties["Name"].Value, "System.String");
                                                dr["Identity"] = ConvertObjectToDbValue(psObject.Properties["Identity"].Value, "System.String");
                                                dr["Display Name"] = ConvertObjectToDbValue(psObject.Properties["DisplayName"].Value, "System.String");
                                                dr["Recipient Type"] = ConvertObjectToDbValue(psObject.Properties["RecipientType"].Value, "System.String");
                                                dr["Group Type"] = ConvertObjectToDbValue(psObject.Properties["GroupType"].Value, "System.String");
                                                dr["Created Date"] = psObject.Properties["WhenCreated"].Value;
                                                dr["Last Accessed Date"] = psObject2.Properties["Received"].Value;
                                                dr["Sender Address"] = ConvertObjectToDbValue(psObject2.Properties["SenderAddress"].Value, "System.String");
                                                dr["MSession IndexID"] = SessionID;
                                                dr["Refreshed On"] = refreshedDate;
                                                dtArch.Rows.Add(dr);
                                                dtArch.AcceptChanges();
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A group with no traces in the window still gets exactly
                                        // one row. Its Last Accessed Date is null, so
                                        // FillInactiveDistributionGroup judges it by its creation
                                        // date alone.
                                        DataRow dr = dtArch.NewRow();
                                        dr["Group Name"] = ConvertObjectToDbValue(psObject.Properties["Name"].Value, "System.String");
                                        dr["Identity"] = ConvertObjectToDbValue(psObject.Properties["Identity"].Value, "System.String");
                                        dr["Display Name"] = ConvertObjectToDbValue(psObject.Properties["DisplayName"].Value, "System.String");
                                        dr["Recipient Type"] = ConvertObjectToDbValue(psObject.Properties["RecipientType"].Value, "System.String");
                                        dr["Group Type"] = ConvertObjectToDbValue(psObject.Properties["GroupType"].Value, "System.String");
                                        dr["Created Date"] = psObject.Properties["WhenCreated"].Value;
                                        dr["Last Accessed Date"] = DBNull.Value;
                                        dr["Sender Address"] = "";
                                        dr["MSession IndexID"] = SessionID;
                                        dr["Refreshed On"] = refreshedDate;
                                        dtArch.Rows.Add(dr);
                                        dtArch.AcceptChanges();
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure for one group is logged and the loop moves on to
                                    // the next group. Rows already added for the failing group
                                    // stay in dtArch.
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - Foreach", e.Message);
                                }

                            }
                            if (dtArch.Rows.Count > 0)
                            {

                                // The write path is chosen from the lowercased text of the
                                // connection object's ToString, which carries its type name, and
                                // not from dbType. Anything that is neither a SqlConnection nor an
                                // OleDbConnection falls to the SQLite cast in the last branch.
                                if (connection.ToString().ToLower().Contains("sqlconnection"))
                                {
                                    // Rows are sent in batches of 100.
                                    using (SqlBulkCopy sbc = new SqlBulkCopy(((SqlConnection)connection)))
                                    {
                                        //Set the database table name.
                                        sbc.BatchSize = 100;
                                        // A timeout of 0 lets the bulk copy run with no time
                                        // limit.
                                        sbc.BulkCopyTimeout = 0;
                                        sbc.DestinationTableName = tableName;
                                        sbc.WriteToServer(dtArch);
                                    }
                                }
                                else if (connection.ToString().ToLower().Contains("oledbconnection"))
                                {
                                    OleDbConnection oleDbConnection2 = (OleDbConnection)connection;
                                    // Each row is inserted with its own command. A failing row is
                                    // logged, and the rows after it are still written.
                                    foreach (DataRow dr in dtArch.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder qStringBuilder = new StringBuilder();
                                            OleDbCommand oleDbCommand = new OleDbCommand();
                                            qStringBuilder.Append($"INSERT INTO [{tableName}] ");
                                            qStringBuilder.Append("(");
                                            foreach (DataColumn dc in dtArch.Columns)
                                            {
                                                try
                                                {
                                                    qStringBuilder.Append($"[{dc.ColumnName}], ");
                                                }
                                                catch (Exception e)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "InactiveDistributionGroup - GetUsersInList", e.Message);
                                                }
                                            }
                                            // Removes only the comma of the trailing comma and
                                            // space. For example "[Refreshed On], " becomes
                                            // "[Refreshed On] " before the closing parenthesis.
                                            qStringBuilder.Remove(qStringBuilder.Length - 2, 1);
                                            qStringBuilder.Append(")");

                                            qStringBuilder.Append(" VALUES (");
                                            foreach (DataColumn dc in dtArch.Columns)
                                            {
                                                string sValue = dr[dc.ColumnName].ToString();
                                                // An empty cell, including DBNull, whose ToString is
                                                // empty, or the text Null is written as a literal
                                                // Null in the SQL and takes no parameter.
                                                if (sValue == "" || sValue == "Null")
                                                    sValue = null;
                                                // The cell's text is turned back into a value of the
                                                // column's type, using its full type name such as
                                                // System.DateTime or System.Int32.
                                                object columnValue = ConvertObjectToDbValue(sValue, dc.DataType.FullName);
                                                if (sValue != null)
                                                {
                                                    // OleDb binds "?" placeholders by position, so
                                                    // parameters must be added in the same order as the
                                                    // placeholders. Skipped Null columns add neither a
                                                    // placeholder nor a parameter, which keeps both
                                                    // lists aligned.
                                                    qStringBuilder.Append("?, ");
                                                    oleDbCommand.Parameters.AddWithValue("?", columnValue ?? DBNull.Value);
                                                }
                                                else
                                                {
                                                    qStringBuilder.Append($"{"Null"}, ");
                                                }
                                            }
                                            qStringBuilder.Remove(qStringBuilder.Length - 2, 1);
                                            string query = qStringBuilder.Append(")").ToString();
                                            // Collapses doubled brackets in case a column name
                                            // already carries its own brackets. The names in
                                            // dtArch carry none, so the query normally passes
                                            // through unchanged.
                                            if (query.ToLower().Contains("[[")) query = query.Replace("[[", "[");
                                            if (query.ToLower().Contains("]]")) query = query.Replace("]]", "]");
                                            oleDbCommand.CommandText = query;
                                            oleDbCommand.Connection = oleDbConnection2;
                                            oleDbCommand.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetUsersInList", ex.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    // Fallback for any connection not matched above. Rows are
                                    // written one by one, with named parameters instead of
                                    // positional ones.
                                    SQLiteConnection sqLiteConnection2 = (SQLiteConnection)connection;
                                    foreach (DataRow dr in dtArch.Rows)
                                    {
                                        try
                                        {
                                            StringBuilder qStringBuilder = new StringBuilder();
                                            SQLiteCommand oleDbCommand = new SQLiteCommand();
                                            qStringBuilder.Append($"INSERT INTO [{tableName}] ");
                                            qStringBuilder.Append("(");
                                            foreach (DataColumn dc in dtArch.Columns)
                                            {
                                                try
                                                {
                                                    qStringBuilder.Append($"[{dc.ColumnName}], ");
                                                }
                                                catch (Exception e)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "InactiveDistributionGroup - GetUsersInList", e.Message);
                                                }
                                            }
                                            qStringBuilder.Remove(qStringBuilder.Length - 2, 1);
                                            qStringBuilder.Append(")");

                                            qStringBuilder.Append(" VALUES (");
                                            foreach (DataColumn dc in dtArch.Columns)
                                            {
                                                string sValue = dr[dc.ColumnName].ToString();
                                                if (sValue == "" || sValue == "Null")
                                                    sValue = null;
                                                object columnValue = ConvertObjectToDbValue(sValue, dc.DataType.FullName);
                                                if (sValue != null)
                                                {
                                                    // The parameter name comes from the current
                                                    // parameter count, so numbering stays contiguous.
                                                    // Example: if Group Name and Identity are filled but
                                                    // Display Name is empty, they get @p0 and @p1,
                                                    // Display Name is written as Null, and Recipient
                                                    // Type gets @p2.
                                                    string parameterName = "@p" + oleDbCommand.Parameters.Count;
                                                    qStringBuilder.Append($"{parameterName}, ");
                                                    oleDbCommand.Parameters.AddWithValue(parameterName, columnValue ?? DBNull.Value);
                                                }
                                                else
                                                {
                                                    qStringBuilder.Append($"{"Null"}, ");
                                                }
                                            }
                                            qStringBuilder.Remove(qStringBuilder.Length - 2, 1);
                                            string query = qStringBuilder.Append(")").ToString();
                                            if (query.ToLower().Contains("[[")) query = query.Replace("[[", "[");
                                            if (query.ToLower().Contains("]]")) query = query.Replace("]]", "]");
                                            oleDbCommand.CommandText = query;
                                            oleDbCommand.Connection = sqLiteConnection2;
                                            oleDbCommand.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "GetUsersInList", ex.Message);
                                        }
                                    }
                                }
                            }
                            // Reads back exactly the rows just written under this SessionID. It
                            // runs even when no row could be written, and it sets
                            // filledFromDatabase so the fallback delivery at the end is skipped.
                            FillInactiveDistributionGroup(xmlData, SessionID);
                        }


                    }
                    catch (PSRemotingTransportException psRemoteEx)
                    {
                        // Transport failures, such as a refused connection or rejected credentials
                        // while opening the runspace, are logged separately from other errors.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - ConnectionNotAvailable ", psRemoteEx.Message);
                    }
                    catch (Exception e)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - RunSpaceOpen", e.Message);
                    }
                }
                finally
                {

                    // Close the runspace
                    try
                    {
                        // The runspace is closed here whether or not MFA is in use. The PowerShell
                        // instance is released too.
                        if (runspace != null)
                        {
                            // The runspace is closed and disposed on every path through the inner
                            // try, including after a failed open.
                            runspace.Close();
                            runspace.Dispose();
                            runspace = null;
                        }
                        // Local references are cleared after disposal. Any error raised while
                        // closing is logged, not rethrown.
                        powershell.Dispose();
                        powershell = null;
                        credential = null;
                    }
                    catch (Exception e)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - RunSpaceClose", e.Message);
                    }

                }

            }
            catch (Exception e)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateInactiveDistributionGroup - PsCredentials", e.Message);
            }



            // Fallback delivery of the reportTable field, used only when
            // FillInactiveDistributionGroup has not set filledFromDatabase. Nothing in this method
            // resets the flag to false.
            if (!this.filledFromDatabase)
            {
                DeliverReport(xmlData, "Inactive Distribution Groups", reportTable);
            }
        }

        /// <summary>
        /// Builds the inactive-groups report from one session's rows. It loads them from the same
        /// backend, reduces them to one row per group, keeps the groups past the InactiveDays
        /// cutoff, and exports and/or emails the result.
        /// </summary>
        public void FillInactiveDistributionGroup(ManagerXmlDetails details, int SessionID)
        {
            string tableName = "GetInactiveDistributionGroup_tbl";
            // The flag is set before anything is loaded, so the caller skips its fallback delivery
            // even when this method finds nothing to report.
            this.filledFromDatabase = true;

            DatabaseSettings databaseSettings = new DatabaseSettings();
            string logFOlder = getLogFOlder();
            DateTime d = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
            // Cutoff is midnight InactiveDays before today. Example: with InactiveDays 10, a group
            // whose latest trace was 12 days ago qualifies and one with a trace 3 days ago does
            // not. A traceless group created 100 days ago qualifies, while one created 5 days ago
            // does not.
            DateTime dtUserDefinedDate = d.AddDays((double)(-(double)details.InactiveDays));
            DataTable dataTable = new DataTable();
            string xmlPath = string.Format("{0}\\{1}\\{2}.XML", logFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string sqlServer = string.Empty;
            string sqlUser = string.Empty;
            string sqlPassword = string.Empty;
            short authentication = 0;
            short dbType = 0;
            

            object connection = databaseSettings.GetSqlServerSettingsFromXML(xmlPath, ref authentication, ref sqlServer, ref sqlUser, ref sqlPassword, ref dbType, Valuestore.TenantName);


            if (dbType == 0)
            {

                OleDbConnection oleDbConnection = (OleDbConnection)connection;
                // Only rows of the given session are loaded, so groups seen in earlier runs but
                // missing from this one never appear.
                using (OleDbCommand oleDbCommand = new OleDbCommand("select * from " + tableName + " where [MSession IndexID] = " + SessionID + "", oleDbConnection))
                {
                    using (OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(oleDbCommand))
                    {
                        oleDbDataAdapter.Fill(dataTable);
                    }
                }
            }


            else if (dbType == 1)
            {
                SqlConnection sqlConnection = (SqlConnection)connection;
                using (SqlCommand sqlCommand = new SqlCommand("select * from " + tableName + " where [MSession IndexID] = " + SessionID + "", sqlConnection))
                {
                    using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand))
                    {
                        sqlDataAdapter.Fill(dataTable);
                    }
                }
            }

            else if (dbType == 2)
            {
                SQLiteConnection sqLiteConnection = (SQLiteConnection)connection;
                using (SQLiteCommand sQLiteCommand = new SQLiteCommand("select * from " + tableName + " where [MSession IndexID] = " + SessionID + "", sqLiteConnection))
                {
                    using (SQLiteDataAdapter sQLiteDataAdapter = new SQLiteDataAdapter(sQLiteCommand))
                    {
                        sQLiteDataAdapter.Fill(dataTable);
                    }
                }
            }


            // Only each group's latest row is considered. It qualifies when its last access is on
            // or before the cutoff, or when it has no last access and its creation date is on or
            // before the cutoff, so groups without traces qualify only by age. Sorting by the nullable
            // date puts null last access dates first.
            HashSet<DataRow> latestRows = new HashSet<DataRow>(dataTable.AsEnumerable()
                .GroupBy(r => r["Identity"].ToString())
                .Select(g => g.OrderByDescending(r => r.Field<DateTime?>("Last Accessed Date")).First()));
            // latestRows takes, for each Identity, the first row after a descending sort on the
            // nullable last-access date. Null compares lower than any date, so a dated trace row
            // always wins over an undated one. The ascending orderby below lists rows with null
            // last access first, then the oldest access dates.
            var oResult =
        from procs in
        dataTable.AsEnumerable()
        where latestRows.Contains(procs) && ((dtUserDefinedDate >= procs.Field<DateTime?>("Last Accessed Date")) || (procs.Field<DateTime?>("Last Accessed Date") == null && dtUserDefinedDate >= procs.Field<DateTime?>("Created Date")))
        orderby procs.Field<DateTime?>("Last Accessed Date")
        select procs;
            // When no group passes the cutoff, nothing is exported or emailed. Because
            // filledFromDatabase is already set, the caller sends nothing either.
            if (oResult.Count<DataRow>() != 0)
            {
                // CopyToDataTable builds a new table, so the column removal below affects only the
                // report copy and not dataTable.
                DataTable inactiveGroups = oResult.CopyToDataTable<DataRow>();

                // The session number and refresh time are dropped from the report copy before it
                // goes out.
                inactiveGroups.Columns.RemoveColumns("Refreshed On", "MSession IndexID");
                if (details.ExportChecked)
                {
                    ExportReportToLocalPath(details, inactiveGroups, "Inactive Distribution Groups");
                }
                if (details.EmailChecked)
                {
                    ExportEmailToScheduler(details, inactiveGroups, "Inactive Distribution Groups");
                }
            }
        }


        /// <summary>
        /// Sends one table to each enabled channel. When both flags are set, the same data is both
        /// exported locally and emailed, each independently.
        /// </summary>
        private void DeliverReport(ManagerXmlDetails details, string reportName, DataTable reportData)
        {
            if (details.ExportChecked)
            {
                ExportReportToLocalPath(details, reportData, reportName);
            }
            if (details.EmailChecked)
            {
                ExportEmailToScheduler(details, reportData, reportName);
            }
        }

        /// <summary>
        /// Returns a two-row Status and User Count table for the latest session stored in
        /// tableName. The caller's dbType picks the query branch and must match the type of
        /// connection the settings call returns, or the cast fails. The queried table must have
        /// Last Login and MSession IndexID columns.
        /// </summary>
        private DataTable BuildActiveInactiveStatus(int dbType, string tableName)
        {
            object maxSession = "";
            DataTable dataTable = new DataTable();
            try
            {
                object totalCount = "";
                object inactiveCount = "";
                DateTime todaysDate = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
                // Cutoff is one second past midnight two days before today. Example: a run on the
                // 10th counts rows whose Last Login is at or before 00:00:01 on the 8th.
                DateTime cutoffDate = todaysDate.AddDays(-2.0);
                string cutoff = cutoffDate.ToString("yyyy-MM-dd 00:00:01");
                cutoff = string.Format("{0}", cutoff);
                DatabaseSettings databaseSettings = new DatabaseSettings();
                string logFOlder = getLogFOlder();
                string xmlPath = string.Format("{0}\\{1}\\{2}.XML", logFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string sqlServer = string.Empty;
                string sqlUser = string.Empty;
                string sqlPassword = string.Empty;
                short authentication = 0;
                short storedDbType = 0;


                // The backend type read from settings lands in storedDbType and is not used for
                // branching. The dbType argument decides the branch.
                object connection = databaseSettings.GetSqlServerSettingsFromXML(xmlPath, ref authentication, ref sqlServer, ref sqlUser, ref sqlPassword, ref storedDbType, Valuestore.TenantName);



                // An empty table makes MAX return DBNull, so the int cast in the queries below
                // throws. The catch then returns a table with no columns and no rows. A dbType
                // outside 0 to 2 ends the same way, when the empty-string counts are cast at the
                // subtraction.
                if (dbType == 0)
                {
                    OleDbConnection oleDbConnection = (OleDbConnection)connection;
                    using (OleDbCommand oleDbCommand = new OleDbCommand("select MAX([MSession IndexID]) from " + tableName, oleDbConnection))
                    {
                        maxSession = oleDbCommand.ExecuteScalar();
                    }
                    // Access takes date literals between # signs, while the SQL Server and SQLite
                    // branches quote the cutoff as text. Rows with a null Last Login fail the
                    // comparison, so they are never counted as inactive and end up in the active
                    // count.
                    using (OleDbCommand oleDbCommand2 = new OleDbCommand($"select Top 10 COUNT(*) from {tableName} where [Last Login] <= #{cutoff}# and [MSession IndexID] = {(int)maxSession}", oleDbConnection))
                    {
                        inactiveCount = (int)oleDbCommand2.ExecuteScalar();
                    }
                    using (OleDbCommand oleDbCommand3 = new OleDbCommand($"select Top 10 COUNT(*) from {tableName} where [MSession IndexID] = {(int)maxSession}", oleDbConnection))
                    {
                        totalCount = (int)oleDbCommand3.ExecuteScalar();
                    }
                }




                else if (dbType == 1)
                {
                    SqlConnection sqlConnection = (SqlConnection)connection;
                    using (SqlCommand sqlCommand = new SqlCommand("select MAX([MSession IndexID]) from " + tableName, sqlConnection))
                    {
                        maxSession = sqlCommand.ExecuteScalar();
                    }
                    using (SqlCommand sqlCommand2 = new SqlCommand($"select Top 10 COUNT(*) from {tableName} where [Last Login] <= '{cutoff}' and [MSession IndexID] = {(int)maxSession}", sqlConnection))
                    {
                        inactiveCount = Convert.ToInt32(sqlCommand2.ExecuteScalar());
                    }
                    using (SqlCommand sqlCommand3 = new SqlCommand($"select Top 10 COUNT(*) from {tableName} where [MSession IndexID] = {(int)maxSession}", sqlConnection))
                    {
                        totalCount = Convert.ToInt32(sqlCommand3.ExecuteScalar());
                    }
                }

                else if (dbType == 2)
                {
                    SQLiteConnection sqLiteConnection = (SQLiteConnection)connection;
                    using (SQLiteCommand SQLiteCommand = new SQLiteCommand("select MAX([MSession IndexID]) from " + tableName, sqLiteConnection))
                    {
                        // Convert.ToInt32 throws on the DBNull that MAX returns for an empty
                        // table, so this branch fails the same way the int casts do in the others.
                        maxSession = Convert.ToInt32(SQLiteCommand.ExecuteScalar());
                    }
                    using (SQLiteCommand SQLiteCommand2 = new SQLiteCommand($"select COUNT(*) from {tableName} where [Last Login] <= '{cutoff}' and [MSession IndexID] = {(int)maxSession}", sqLiteConnection))
                    {
                        inactiveCount = Convert.ToInt32(SQLiteCommand2.ExecuteScalar());
                    }
                    using (SQLiteCommand SQLiteCommand3 = new SQLiteCommand($"select COUNT(*) from {tableName} where [MSession IndexID] = {(int)maxSession}", sqLiteConnection))
                    {
                        totalCount = Convert.ToInt32(SQLiteCommand3.ExecuteScalar());
                    }
                }


                // Active is derived, not queried. Example: 50 rows in the latest session with 12
                // at or before the cutoff gives Active 38 and InActive 12.
                int activeCount = (int)totalCount - (int)inactiveCount;
                dataTable.Columns.Add(new DataColumn("Status", typeof(string)));
                dataTable.Columns.Add(new DataColumn("User Count", typeof(int)));
                dataTable.Rows.Add(new object[]
                {
                    "Active",
                    activeCount
                });
                dataTable.Rows.Add(new object[]
                {
                    "InActive",
                    inactiveCount
                });
                dataTable.AcceptChanges();
            }
            catch (Exception e)
            {
                // Failures are logged and the method still returns. Because the columns are added
                // only after every count succeeds, a failure always yields a table with no columns
                // and no rows.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "ActiveInActiveStatus", e.Message);
            }
            return dataTable;
        }
    }
}
