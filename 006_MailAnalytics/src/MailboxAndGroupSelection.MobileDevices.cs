/*
 * Builds a cache of users who own mobile devices and hands it to a background worker for
 * statistics. GetMobileDevicesUsers opens its own remote PowerShell runspace with the given
 * credentials and lists every mobile device. It resolves each device's user display name through
 * Get-User and collects one row per returned user in a nine-column table. Those rows are written
 * to the cache table through whichever connection type cacheConnection holds and read back into
 * the shared dtgetcache field, and the run's timestamp is stored in currentdate and shown in a
 * label. bgWorker4_DoWork later reads dtgetcache, so the cache load has to finish before that
 * worker runs.
 */
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MailboxAndGroupSelection.xaml
    /// </summary>
    public partial class MailboxAndGroupSelection : Window
    {

        #region "Get MobileDeviceUsers"

        /// <summary>
        /// Every failure is logged under ModuleName rather than thrown, so a caller cannot tell
        /// whether the cache was refreshed; only dtgetcache, currentdate and the label show the
        /// outcome.
        /// </summary>
        private void GetMobileDevicesUsers(string adminaccount, string password, string domain, WSManConnectionInfo existingConnection)
        {
            try
            {
                // Taken once, before any remote call, so every row from one run shares the same
                // Current Date and the label shows the start time of the run, not its finish.
                DateTime current = DateTime.Now;
                // Sets the shared cacheTableName field, which the write and read-back steps below
                // all use.
                cacheTableName = "Cache_MobileDevices";
                // Columns are added without a type, so each holds strings; their order also fixes
                // the parameter order used by the OleDb and SQLite inserts.
                DataTable subdt = new DataTable();
                subdt.Columns.Add("Display Name");
                subdt.Columns.Add("E-mail Address");
                subdt.Columns.Add("Distinguished Name");
                subdt.Columns.Add("Alias");
                subdt.Columns.Add("Identity");
                subdt.Columns.Add("ObjectType");
                subdt.Columns.Add("Session Index");
                subdt.Columns.Add("Current Date");
                subdt.Columns.Add("Context Login");
                // This inner catch logs a failure to write the cache, and the outer catch logs
                // anything else.
                try
                {
                    SecureString securestr = new SecureString();
                    foreach (char c in password)
                    {
                        securestr.AppendChar(c);
                    }
                    PSCredential admininfo1 = new PSCredential(adminaccount, securestr);
                    Uri u = new Uri("https://outlook.office365.com/powershell-liveid/");
                    // The second argument is the shell URI for the Exchange PowerShell
                    // configuration on the remote endpoint.
                    WSManConnectionInfo connectioninfo = new WSManConnectionInfo(u, "http://schemas.microsoft.com/powershell/Microsoft.Exchange", admininfo1);
                    connectioninfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    // When getproxy returns true the connection uses the Internet Explorer proxy
                    // settings; otherwise the default proxy access type is kept.
                    if (AnalyticsDataCollection.getproxy())
                    {
                        connectioninfo.ProxyAccessType = ProxyAccessType.IEConfig;
                    }
                    // All three certificate checks stay enabled: revocation, certificate authority
                    // and host name.
                    connectioninfo.SkipRevocationCheck = false;
                    connectioninfo.SkipCACheck = false;
                    connectioninfo.SkipCNCheck = false;
                    // Up to four redirects are followed, and both opening and each operation time
                    // out after 50000 ms, that is 50 seconds.
                    connectioninfo.MaximumConnectionRedirectionCount = 4;
                    connectioninfo.OpenTimeout = 50000;
                    connectioninfo.OperationTimeout = 50000;
                    Runspace rs = System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(connectioninfo);
                    PowerShell powershell = null;
                    try
                    {
                        rs.Open();
                        powershell = PowerShell.Create();
                        PSCommand psCmd = new PSCommand();
                        psCmd.AddCommand("Get-MobileDevice");
                        // With ResultSize unlimited, Get-MobileDevice returns every device rather
                        // than only a default-sized first batch.
                        psCmd.AddParameter("-ResultSize", "unlimited");
                        powershell.Commands = psCmd;
                        powershell.Runspace = rs;
                        Collection<PSObject> results = powershell.Invoke();
                        if (results.Count > 0)
                        {
                            foreach (PSObject o in results)
                            {
                                // A null UserDisplayName makes this line throw; the generic catch
                                // below then ends the loop, but rows already collected are still
                                // written to the cache.
                                string userdisplayname = o.Properties["UserDisplayName"].Value.ToString();
                                // One Get-User call runs per device in the same runspace, so a
                                // user with two devices is looked up twice and gets two rows, and
                                // a display name matching several users adds a row for each.
                                Command command = new Command("Get-User");
                                command.Parameters.Add("Identity", userdisplayname);
                                Pipeline pipeline = rs.CreatePipeline();
                                pipeline.Commands.Add(command);
                                Collection<PSObject> results1 = pipeline.Invoke();
                                if (results1.Count > 0)
                                {
                                    foreach (PSObject o1 in results1)
                                    {
                                        DataRow drw = subdt.NewRow();
                                        drw["Display Name"] = o1.Properties["DisplayName"].Value.ToString();
                                        // The E-mail Address column is filled from the user
                                        // principal name.
                                        drw["E-mail Address"] = o1.Properties["UserPrincipalName"].Value.ToString();
                                        drw["Distinguished Name"] = o1.Properties["DistinguishedName"].Value.ToString();
                                        // Alias and ObjectType are always empty; the OleDb and
                                        // SQLite inserts turn these empty strings into NULL, while
                                        // the bulk copy writes them as they are.
                                        drw["Alias"] = "";
                                        drw["Identity"] = o1.Properties["Identity"].Value.ToString();
                                        drw["ObjectType"] = "";
                                        // Every row is tagged with the next session index, sessionIndex
                                        // + 1. This code does not advance sessionIndex.
                                        drw["Session Index"] = sessionIndex + 1;
                                        // The timestamp is formatted as month/day/year with a
                                        // 24-hour clock under the invariant culture before
                                        // conversion, so the text does not depend on the machine's
                                        // regional settings.
                                        drw["Current Date"] = AnalyticsDataCollection.ConvertValueToDbtype(current.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                        drw["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                        subdt.Rows.Add(drw);
                                        // AcceptChanges only marks each added row as unchanged;
                                        // nothing reaches the database here.
                                        subdt.AcceptChanges();
                                    }
                                }
                            }
                        }
                    }

                    catch (PSRemotingTransportException exc1)
                    {
                        // Transport failures from the remote connection are logged with their own
                        // label; in either catch subdt keeps whatever rows were already added and
                        // the cache write below still runs.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - PSRemotingTransportException ", exc1.Message);
                    }
                    catch (Exception exc2)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - RunSpaceOpen", exc2.Message);
                    }
                    finally
                    {
                        // The runspace is local to this call, so it is always closed and disposed
                        // here.
                        if (rs != null)
                        {
                            rs.Close();
                            rs.Dispose();
                            rs = null;
                        }
                        if (powershell != null)
                        {
                            powershell.Dispose();
                            powershell = null;
                        }
                    }
                    // When no rows were collected nothing is written and dtgetcache keeps its
                    // previous value, yet currentdate and the label are still updated in the else
                    // branch.
                    if (subdt.Rows.Count > 0)
                    {
                        // The branch is chosen from the connection's type name: ToString on these
                        // connection classes gives the full type name, e.g.
                        // System.Data.SqlClient.SqlConnection, which contains "sqlconnection",
                        // whereas "sqliteconnection" does not, so a SQLite connection falls
                        // through to the last branch.
                        if (cacheConnection.ToString().ToLower().Contains("sqlconnection"))
                        {
                            SqlConnection conn = (SqlConnection)cacheConnection;
                            // Open throws when the connection is already open; that error is
                            // swallowed so an open connection is reused. Any other opening failure
                            // is swallowed too and surfaces at the first command.
                            try
                            {

                                conn.Open();
                            }
                            catch
                            { }
                            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                            {
                                // Rows are sent in batches of 100, and a timeout of 0 lets the
                                // copy run with no time limit.
                                bulkCopy.BatchSize = 100;
                                bulkCopy.BulkCopyTimeout = 0;
                                bulkCopy.DestinationTableName = cacheTableName;
                                bulkCopy.WriteToServer(subdt);
                            }
                            // The cached table is reloaded into dtgetcache so that bgWorker4 can process
                            // it.
                            dtgetcache = GetRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), conn, "");
                        }
                        else if (cacheConnection.ToString().ToLower().Contains("oledbconnection"))
                        {
                            // Same open-and-ignore handling as the SQL Server branch.
                            OleDbConnection conn = (OleDbConnection)cacheConnection;
                            try
                            {
                                conn.Open();
                            }
                            catch
                            { }
                            // Each row is inserted with its own command inside its own try, so a
                            // failing row is logged and the remaining rows are still inserted.
                            foreach (DataRow row in subdt.Rows)
                            {
                                try
                                {
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                    sb.Append("(");
                                    foreach (DataColumn column in subdt.Columns)
                                    {
                                        try
                                        {
                                            sb.Append(string.Format("[{0}], ", column.ColumnName));
                                        }
                                        catch (Exception exc)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", exc.Message);
                                        }

                                    }
                                    // Removes only the comma of the trailing ", ", e.g. "[A], [B],
                                    // " becomes "[A], [B] " before ")" closes the list.
                                    sb.Remove(sb.Length - 2, 1);
                                    sb.Append(")");
                                    sb.Append(" VALUES (");
                                    // OleDb binds "?" placeholders by position, so parameters must
                                    // be added in column order; the "?" name passed to
                                    // AddWithValue plays no part in matching.
                                    OleDbCommand cmd = new OleDbCommand();
                                    foreach (DataColumn column in subdt.Columns)
                                    {
                                        string value = row[column.ColumnName].ToString();
                                        // Empty strings become DBNull, e.g. an Alias of "" is
                                        // stored as NULL.
                                        if (value == "")
                                        { value = null; }
                                        sb.Append("?, ");
                                        cmd.Parameters.AddWithValue("?", (object)value ?? DBNull.Value);
                                    }
                                    sb.Remove(sb.Length - 2, 1);
                                    string sql = sb.Append(")").ToString();
                                    // If a name already carried its own brackets, the formatting
                                    // above would produce doubled brackets such as "[[x]]"; these
                                    // replacements collapse every doubled bracket in the statement
                                    // to a single one.
                                    if (sql.ToLower().Contains("[["))
                                    {
                                        sql = sql.Replace("[[", "[");
                                    }
                                    if (sql.ToLower().Contains("]]"))
                                    {
                                        sql = sql.Replace("]]", "]");
                                    }
                                    cmd.CommandText = sql;
                                    cmd.Connection = conn;
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception exc3)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", exc3.Message);
                                }
                            }
                            // dtgetcache is filled from the cache table only after every row has
                            // been attempted.
                            dtgetcache = GetRecordsFromMdb(cacheTableName, conn, "");
                        }
                        else
                        {
                            // Any connection that is neither SQL Server nor OleDb is cast to
                            // SQLiteConnection; another type would throw InvalidCastException
                            // here, which the CacheWrite catch logs.
                            SQLiteConnection conn = (SQLiteConnection)cacheConnection;
                            try
                            {

                                conn.Open();
                            }
                            catch
                            { }
                            foreach (DataRow row in subdt.Rows)
                            {
                                try
                                {
                                    StringBuilder sb = new StringBuilder();
                                    sb.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                    sb.Append("(");
                                    foreach (DataColumn column in subdt.Columns)
                                    {
                                        try
                                        {
                                            sb.Append(string.Format("[{0}], ", column.ColumnName));
                                        }
                                        catch (Exception exc)
                                        {
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", exc.Message);
                                        }

                                    }
                                    sb.Remove(sb.Length - 2, 1);
                                    sb.Append(")");
                                    sb.Append(" VALUES (");
                                    SQLiteCommand cmd = new SQLiteCommand();
                                    foreach (DataColumn column in subdt.Columns)
                                    {
                                        string value = row[column.ColumnName].ToString();
                                        if (value == "")
                                        { value = null; }
                                        // SQLite uses named parameters built from the column
                                        // ordinal, e.g. the third column, Distinguished Name,
                                        // becomes @p2, so placeholders and values pair by name
                                        // rather than by position.
                                        string parameterName = string.Format("@p{0}", column.Ordinal);
                                        sb.Append(string.Format("{0}, ", parameterName));
                                        cmd.Parameters.AddWithValue(parameterName, (object)value ?? DBNull.Value);
                                    }
                                    sb.Remove(sb.Length - 2, 1);
                                    string sql = sb.Append(")").ToString();
                                    if (sql.ToLower().Contains("[["))
                                    {
                                        sql = sql.Replace("[[", "[");
                                    }
                                    if (sql.ToLower().Contains("]]"))
                                    {
                                        sql = sql.Replace("]]", "]");
                                    }
                                    cmd.CommandText = sql;
                                    cmd.Connection = conn;
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception exc1)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", exc1.Message);
                                }
                            }
                            dtgetcache = GetRecordsFromSQLite(cacheTableName, conn, "");
                        }
                        // currentdate and the label change only after the write and read-back;
                        // Dispatcher.Invoke runs the label update on the window's thread and waits
                        // for it to finish.
                        currentdate = current;
                        this.Dispatcher.Invoke(() =>
                        {
                            lblExchangeMailboxCache.Content = currentdate.ToString();
                        });
                    }
                    else
                    {
                        currentdate = current;
                        this.Dispatcher.Invoke(() =>
                        {
                            lblExchangeMailboxCache.Content = currentdate.ToString();
                        });
                    }

                }
                catch (Exception excDb)
                {
                    // Reached by failures outside the runspace try, such as building the
                    // connection info, creating the runspace, the casts, the bulk copy or the
                    // read-back; the label is then not updated.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers - CacheWrite", excDb.Message);
                }
            }

            catch (Exception exc)
            {
                // Only the table setup above runs outside the inner try, so this catches failures
                // while building the columns.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMobileDevicesUsers", exc.Message);
            }
        }

        /// <summary>
        /// Do the Work
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgWorker4_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // dtgetcache has to be filled before it is read. If dtgetcache is still null when this line is
            // reached, reading it throws.
            EnumerateRecipients();
            // Statistics_addingData runs only when the cache holds rows; an empty table skips it.
            if (dtgetcache.Rows.Count > 0)
            {
                Statistics_addingData(dtgetcache);
            }
        }

        /// <summary>
        /// When the Thread is Completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgWorker4_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises RunWorkerCompleted once DoWork ends, including when DoWork
            // threw, so this runs in both cases.
            ShowRecipientsLoaded();
        }
        #endregion

    }
}
