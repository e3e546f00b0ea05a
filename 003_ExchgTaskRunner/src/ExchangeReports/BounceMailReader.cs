/*
 * Collects per-mailbox usage figures from Exchange Online through remote PowerShell and stores
 * them as one numbered session of rows in the GetMailStatus_tbl_1 table. EnumerateMailCount and
 * EnumerateMailSize run the same steps and differ only in the method name they log under. Each one
 * loads the database connection from the server settings XML, reads the highest stored session
 * index and adds one, then opens or reuses a runspace. It pages through Get-Mailbox 100 mailboxes
 * at a time, calls Get-MailboxStatistics for each mailbox, and builds one MailboxUsagePropertyBag
 * per statistics result. WriteToDatabase then inserts the collected bags row by row, and
 * FormatSize turns a kilobyte figure into the megabyte text stored as storage used. When MFA is
 * on, the runspace lives in Valuestore.RegularRunspace and is shared across calls; otherwise each
 * call opens and disposes its own.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Diagnostics;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using SPOnlineReporter;
using System.IO;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;
using MailboxUsagePropertyBag = MailSuite.Support.GraphProperties.MailboxProperties.MailboxUsagePropertyBag;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        #region"GetMailCount"
        private bool reportDispatched = false;
        /// <summary>
        /// Builds a new report session in which every row written by one call carries the same
        /// session index and the same execution timestamp, so a session can later be selected by
        /// either. Failures are logged rather than thrown, at several nested levels: a bad
        /// statistics row, a bad mailbox, a failed page loop or a failure before collection each
        /// end only their own scope.
        /// </summary>
        public void EnumerateMailCount(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {
            try
            {
                #region"variable declaration"
                int count;
                object session_index = "";
                // Both report methods use this one table, so their rows share a single running
                // sequence of session indices.
                string mailcount = "GetMailStatus_tbl_1";
                DatabaseSettings databaseSettings = new DatabaseSettings();
                string xmlfile = string.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string Server_name = string.Empty;
                string database_name = string.Empty;
                string instance_name = string.Empty;
                short Auth_type = 0;
                short db_type = 0;
                // Reads the settings file for the current tenant and fills db_type by reference;
                // the provider branch below and every ConvertValueToDbtype call further down
                // depend on it. The returned connection object is used as is, with no Open call in
                // this class, by the session query here and later by WriteToDatabase.
                object mConnection = databaseSettings.GetSqlServerSettingsFromXML(xmlfile, ref Auth_type, ref Server_name, ref database_name, ref instance_name, ref db_type, Valuestore.TenantName);
                // Taken once, so every row collected in this run gets the same Current Date value.
                DateTime ExecutedTime = DateTime.Now;
                string columns_output_date_timestamp = MailSuite.Support.Common.ConvertValueToDbtype(ExecutedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", db_type);

                try
                {
                    // db_type picks the provider: 0 is OleDb, 1 is SqlClient and 2 is SQLite, and
                    // the connection object is cast to the matching type. Any other value runs no
                    // query and leaves session_index as the empty string.
                    if (db_type == 0)
                    {
                        System.Data.OleDb.OleDbConnection Con = (System.Data.OleDb.OleDbConnection)mConnection;
                        SqlConnection aCon = new SqlConnection();
                        // MAX over the whole table returns a single value: the highest session
                        // index stored so far, or a database null when the table has no rows.
                        using (System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand("select MAX([Session Index]) from " + mailcount, Con))
                        {
                            session_index = cmd.ExecuteScalar();
                        }
                    }
                    else if (db_type == 1)
                    {
                        System.Data.SqlClient.SqlConnection Con = (System.Data.SqlClient.SqlConnection)mConnection;
                        OleDbConnection aCon = new OleDbConnection();
                        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + mailcount, Con))
                        {
                            session_index = cmd.ExecuteScalar();
                        }
                    }
                    else if (db_type == 2)
                    {
                        System.Data.SQLite.SQLiteConnection Con = (System.Data.SQLite.SQLiteConnection)mConnection;
                        OleDbConnection aCon = new OleDbConnection();
                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + mailcount, Con))
                        {
                            session_index = cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed query is only logged; session_index keeps its empty-string start
                    // value, so the run falls back to session 1.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message);
                }
                // A database null turns into an empty string here, as does the untouched initial
                // value, and both give session 1. Otherwise the stored maximum is parsed and
                // incremented: a table whose highest index is 7 gives 8 for this run. A value that
                // int.Parse cannot read throws and is logged by the outermost catch, and nothing
                // is collected.
                if (!string.IsNullOrEmpty(session_index.ToString()))
                {
                    count = int.Parse(session_index.ToString());
                    count = count + 1;
                }
                else
                {
                    count = 1;
                }
                #endregion
                // Declared outside the try so the finally block can still reach and dispose it.
                Runspace RemoteRunspace = null;
                try
                {
                    List<MailboxUsagePropertyBag> Mailbox_Properties = new List<MailboxUsagePropertyBag>();
                    SecureString securepassword = new SecureString();

                    // Without MFA a fresh runspace is opened against the Exchange Online remote
                    // PowerShell endpoint with the given credentials; with MFA, UserName and
                    // Password are not used and the shared runspace is taken instead.
                    if (MailSuite.Support.Valuestore.UseMFA == false)
                    {
                        string ModuleLoader = "https://outlook.office365.com/powershell-liveid/";

                        WSManConnectionInfo azure = null;
                        MailSuite.Support.Common.OpenRunspace(UserName, Password, ModuleLoader, out RemoteRunspace, azure, "WildCard");

                        if (RemoteRunspace.RunspaceStateInfo.State == RunspaceState.Broken)
                        {
                            RemoteRunspace.Open();
                        }
                    }
                    else
                    {
                        string tenantID = string.Empty;
                        // The first MFA call creates the shared runspace and stores it, so later
                        // calls, including those of the other report method, reuse the same
                        // connection.
                        if (Valuestore.RegularRunspace == null)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref tenantID, out RemoteRunspace, "WildCard");
                            Valuestore.RegularRunspace = RemoteRunspace;
                        }
                        else
                        {
                            RemoteRunspace = Valuestore.RegularRunspace;
                            // The runspace is shared. A broken or closed one cannot be opened again,
                            // so it is replaced by a new connection; a failure there is logged by
                            // the enclosing catch.
                            if (RemoteRunspace.RunspaceStateInfo.State == RunspaceState.Broken || RemoteRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Valuestore.RegularRunspace = null;
                                RemoteRunspace.Dispose();
                                MailSuite.Support.Common.ConnectToMFA(ref tenantID, out RemoteRunspace, "WildCard");
                                Valuestore.RegularRunspace = RemoteRunspace;
                            }
                        }
                    }

                    // Paging state: the first pass uses a skip of 0 and every later pass adds 100,
                    // so each pass asks for the next block of 100 mailboxes.
                    bool get_data = true;
                    int Ski = 0;
                    bool skip = false;
                    // The loop runs until a page comes back empty. With 250 mailboxes the passes
                    // skip 0, 100, 200 and 300 and return 100, 100, 50 and 0 results, and the
                    // fourth pass ends the loop. Each pass runs Get-Mailbox over all mailboxes
                    // again and keeps only its window, so pages line up only while the mailbox
                    // order stays the same between passes.
                    while (get_data)
                    {
                        string script = string.Empty;
                        if (skip == false)
                        {
                            skip = true;
                            Ski = 0;
                        }
                        else
                        {
                            Ski = Ski + 100;
                        }
                        script = string.Format("Get-Mailbox -ResultSize unlimited | Select-Object -Skip {0} -First 100", Ski);
                        PowerShell powershell = PowerShell.Create().AddScript(script.ToString());
                        powershell.Runspace = RemoteRunspace;
                        Collection<PSObject> results = new System.Collections.ObjectModel.Collection<PSObject>();
                        // An exception from Invoke is not caught per page. It ends the whole loop
                        // through the outer catch, and because the write step is then skipped,
                        // mailboxes collected on earlier pages are not stored.
                        results = powershell.Invoke();
                        if (results.Count > 0)
                        {
                            foreach (var smtpaddr in results)
                            {
                                try
                                {
                                    // Each property is read through ToString on its Value, so a
                                    // mailbox with a null DisplayName, UserPrincipalName or
                                    // WhenCreated throws here and is skipped, after logging, by
                                    // the per-mailbox catch.
                                    string UserDisplayName = smtpaddr.Properties["DisplayName"].Value.ToString();
                                    string UserPrinipalname = smtpaddr.Properties["UserPrincipalName"].Value.ToString();
                                    string UserCreatedDate = smtpaddr.Properties["WhenCreated"].Value.ToString();
                                    Collection<PSObject> resultsstatus = null;

                                    // Statistics are fetched per mailbox in a separate pipeline on
                                    // the same runspace, keyed by the user principal name read
                                    // above.
                                    Command getstatus = new Command("Get-MailboxStatistics");
                                    getstatus.Parameters.Add("-Identity", UserPrinipalname);

                                    Pipeline pipeline = RemoteRunspace.CreatePipeline();
                                    pipeline.Commands.Add(getstatus);
                                    try
                                    {
                                        resultsstatus = pipeline.Invoke();
                                    }
                                    catch (RemoteException ex)
                                    {
                                        // A remote failure for one mailbox leaves resultsstatus
                                        // null, so that mailbox adds no row and the loop moves on;
                                        // other exception types go to the per-mailbox catch
                                        // instead.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratemailcount-RemoteException", ex.Message);
                                    }

                                    if (resultsstatus != null)
                                    {
                                        if (resultsstatus.Count > 0)
                                        {
                                            // Each statistics object becomes one row that combines
                                            // its fields with the name, principal name and
                                            // creation date read from the mailbox above.
                                            foreach (var smtpaddr1 in resultsstatus)
                                            {
                                                try
                                                {
                                                    MailboxUsagePropertyBag MailboxUsagePropertyBag = new MailboxUsagePropertyBag();
                                                    MailboxUsagePropertyBag.CreatedDate = UserCreatedDate;
                                                    MailboxUsagePropertyBag.DisplayName = UserDisplayName;
                                                    // ItemCount, StorageUsed, SessionIndex and
                                                    // CurrentDate are converted for db_type because
                                                    // WriteToDatabase places these four into the SQL
                                                    // text as they are. The text fields stay raw because
                                                    // they are bound as parameters.
                                                    MailboxUsagePropertyBag.ItemCount = MailSuite.Support.Common.ConvertValueToDbtype(smtpaddr1.Properties["ItemCount"].Value.ToString(), "System.Int32", db_type);
                                                    MailboxUsagePropertyBag.LastActivityDate = smtpaddr1.Properties["LastInteractionTime"].Value.ToString();
                                                    // TotalItemSize is parsed from its text form by
                                                    // taking the part after the first '(' up to the
                                                    // first 'b' and removing commas. For "1.234 GB
                                                    // (1,325,000,000 bytes)" that gives 1325000000, and
                                                    // dividing by 1024 gives 1293945, a kilobyte count.
                                                    // Text with no '(' throws an index error, and a
                                                    // kilobyte count above Int32.MaxValue makes
                                                    // Convert.ToInt32 throw; in both cases the row is
                                                    // skipped after logging.
                                                    int sizeinbytes = Convert.ToInt32(Convert.ToInt64(smtpaddr1.Properties["TotalItemSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1].Split('b')[0].Trim().Replace(",", "")) / 1024);
                                                    // FormatSize divides by 1024 again, so the stored
                                                    // figure is in megabytes with four decimals: 1293945
                                                    // KB becomes 1,263.6182 under a culture that uses
                                                    // comma grouping.
                                                    MailboxUsagePropertyBag.StorageUsed = MailSuite.Support.Common.ConvertValueToDbtype(FormatSize(sizeinbytes, 4), "System.Double", db_type);
                                                    MailboxUsagePropertyBag.UserPrincipalName = UserPrinipalname;
                                                    MailboxUsagePropertyBag.SessionIndex = MailSuite.Support.Common.ConvertValueToDbtype(count.ToString(), "System.Int32", db_type);
                                                    MailboxUsagePropertyBag.CurrentDate = MailSuite.Support.Common.ConvertValueToDbtype(ExecutedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", db_type);
                                                    Mailbox_Properties.Add(MailboxUsagePropertyBag);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message);
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                }
                            }
                        }
                        else
                        {
                            get_data = false;
                        }
                    }
                    // All pages are gathered in memory first and written in a single call. An
                    // empty collection writes nothing, so the next run computes the same session
                    // index again.
                    if (Mailbox_Properties.Count > 0)
                    {
                        WriteToDatabase(mConnection, Mailbox_Properties, mailcount);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message);
                }
                finally
                {
                    // Only a runspace opened for this call is disposed; the MFA runspace stays in
                    // Valuestore.RegularRunspace for the next call.
                    if (MailSuite.Support.Valuestore.UseMFA == false && RemoteRunspace != null)
                    {
                        RemoteRunspace.Dispose();
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailCount", ex.Message);
            }
        }
        #endregion
        #region "MailSizeReport"
        /// <summary>
        /// Runs exactly the same steps as EnumerateMailCount and writes to the same table with the
        /// same columns, differing only in the method name passed to the error log. The two stay in
        /// step only if both are changed together.
        /// </summary>
        public void EnumerateMailSize(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {
            try
            {
                #region"variable declaration"
                int count;
                object session_index = "";
                string mailcount = "GetMailStatus_tbl_1";
                DatabaseSettings databaseSettings = new DatabaseSettings();
                string xmlfile = string.Format("{0}\\{1}\\{2}.XML", MailSuite.Support.Common.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string Server_name = string.Empty;
                string database_name = string.Empty;
                string instance_name = string.Empty;
                short Auth_type = 0;
                short db_type = 0;
                // Same settings file and tenant as EnumerateMailCount, so both methods read from
                // and write to the same database.
                object mConnection = databaseSettings.GetSqlServerSettingsFromXML(xmlfile, ref Auth_type, ref Server_name, ref database_name, ref instance_name, ref db_type, Valuestore.TenantName);
                DateTime ExecutedTime = DateTime.Now;
                string columns_output_date_timestamp = MailSuite.Support.Common.ConvertValueToDbtype(ExecutedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", db_type);

                try
                {
                    if (db_type == 0)
                    {
                        System.Data.OleDb.OleDbConnection Con = (System.Data.OleDb.OleDbConnection)mConnection;
                        SqlConnection aCon = new SqlConnection();
                        using (System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand("select MAX([Session Index]) from " + mailcount, Con))
                        {
                            session_index = cmd.ExecuteScalar();
                        }
                    }
                    else if (db_type == 1)
                    {
                        System.Data.SqlClient.SqlConnection Con = (System.Data.SqlClient.SqlConnection)mConnection;
                        OleDbConnection aCon = new OleDbConnection();
                        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + mailcount, Con))
                        {
                            session_index = cmd.ExecuteScalar();
                        }
                    }
                    else if (db_type == 2)
                    {
                        System.Data.SQLite.SQLiteConnection Con = (System.Data.SQLite.SQLiteConnection)mConnection;
                        OleDbConnection aCon = new OleDbConnection();
                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + mailcount, Con))
                        {
                            session_index = cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", ex.Message);
                }
                // Because both methods share GetMailStatus_tbl_1, calling them one after the other
                // gives consecutive session numbers when the first one wrote rows, for example 8
                // for a count run and 9 for the size run that follows.
                if (!string.IsNullOrEmpty(session_index.ToString()))
                {
                    count = int.Parse(session_index.ToString());
                    count = count + 1;
                }
                else
                {
                    count = 1;
                }
                #endregion
                Runspace RemoteRunspace = null;
                try
                {
                    List<MailboxUsagePropertyBag> Mailbox_Properties = new List<MailboxUsagePropertyBag>();
                    SecureString securepassword = new SecureString();

                    if (MailSuite.Support.Valuestore.UseMFA == false)
                    {
                        string ModuleLoader = "https://outlook.office365.com/powershell-liveid/";

                        WSManConnectionInfo azure = null;
                        MailSuite.Support.Common.OpenRunspace(UserName, Password, ModuleLoader, out RemoteRunspace, azure, "WildCard");

                        if (RemoteRunspace.RunspaceStateInfo.State == RunspaceState.Broken)
                        {
                            RemoteRunspace.Open();
                        }
                    }
                    else
                    {
                        string tenantID = string.Empty;
                        if (Valuestore.RegularRunspace == null)
                        {
                            MailSuite.Support.Common.ConnectToMFA(ref tenantID, out RemoteRunspace, "WildCard");
                            Valuestore.RegularRunspace = RemoteRunspace;
                        }
                        else
                        {
                            RemoteRunspace = Valuestore.RegularRunspace;
                            // Valuestore is cleared before the dispose and reconnect. If
                            // ConnectToMFA then throws, later calls find null and build a new
                            // runspace instead of picking up the disposed one.
                            if (RemoteRunspace.RunspaceStateInfo.State == RunspaceState.Broken || RemoteRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                Valuestore.RegularRunspace = null;
                                RemoteRunspace.Dispose();
                                MailSuite.Support.Common.ConnectToMFA(ref tenantID, out RemoteRunspace, "WildCard");
                                Valuestore.RegularRunspace = RemoteRunspace;
                            }
                        }
                    }

                    bool get_data = true;
                    int Ski = 0;
                    bool skip = false;
                    while (get_data)
                    {
                        string script = string.Empty;
                        if (skip == false)
                        {
                            skip = true;
                            Ski = 0;
                        }
                        else
                        {
                            Ski = Ski + 100;
                        }
                        // Select-Object runs inside the remote session on the output of
                        // Get-Mailbox; with Ski at 200 the pass returns mailboxes 201 to 300.
                        script = string.Format("Get-Mailbox -ResultSize unlimited | Select-Object -Skip {0} -First 100", Ski);
                        PowerShell powershell = PowerShell.Create().AddScript(script.ToString());
                        powershell.Runspace = RemoteRunspace;
                        Collection<PSObject> results = new System.Collections.ObjectModel.Collection<PSObject>();
                        results = powershell.Invoke();
                        // A page shorter than 100 is still processed in full, and the following
                        // empty page is what stops the loop.
                        if (results.Count > 0)
                        {
                            foreach (var smtpaddr in results)
                            {
                                try
                                {
                                    string UserDisplayName = smtpaddr.Properties["DisplayName"].Value.ToString();
                                    string UserPrinipalname = smtpaddr.Properties["UserPrincipalName"].Value.ToString();
                                    string UserCreatedDate = smtpaddr.Properties["WhenCreated"].Value.ToString();
                                    Collection<PSObject> resultsstatus = null;

                                    Command getstatus = new Command("Get-MailboxStatistics");
                                    getstatus.Parameters.Add("-Identity", UserPrinipalname);

                                    Pipeline pipeline = RemoteRunspace.CreatePipeline();
                                    pipeline.Commands.Add(getstatus);
                                    try
                                    {
                                        resultsstatus = pipeline.Invoke();
                                    }
                                    catch (RemoteException ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize-RemoteException", ex.Message);
                                    }

                                    if (resultsstatus != null)
                                    {
                                        if (resultsstatus.Count > 0)
                                        {
                                            foreach (var smtpaddr1 in resultsstatus)
                                            {
                                                try
                                                {
                                                    MailboxUsagePropertyBag MailboxUsagePropertyBag = new MailboxUsagePropertyBag();
                                                    MailboxUsagePropertyBag.CreatedDate = UserCreatedDate;
                                                    MailboxUsagePropertyBag.DisplayName = UserDisplayName;
                                                    MailboxUsagePropertyBag.ItemCount = MailSuite.Support.Common.ConvertValueToDbtype(smtpaddr1.Properties["ItemCount"].Value.ToString(), "System.Int32", db_type);
                                                    MailboxUsagePropertyBag.LastActivityDate = smtpaddr1.Properties["LastInteractionTime"].Value.ToString();
                                                    // Same TotalItemSize parsing as in
                                                    // EnumerateMailCount: "512 KB (524,288 bytes)"
                                                    // yields 524288, and 524288 / 1024 gives 512
                                                    // kilobytes.
                                                    int sizeinbytes = Convert.ToInt32(Convert.ToInt64(smtpaddr1.Properties["TotalItemSize"].Value.ToString().Split(new string[] { "(" }, StringSplitOptions.None)[1].Split('b')[0].Trim().Replace(",", "")) / 1024);
                                                    // FormatSize(512) gives 0.5000, which is then stored
                                                    // as storage used in megabytes.
                                                    MailboxUsagePropertyBag.StorageUsed = MailSuite.Support.Common.ConvertValueToDbtype(FormatSize(sizeinbytes, 4), "System.Double", db_type);
                                                    MailboxUsagePropertyBag.UserPrincipalName = UserPrinipalname;
                                                    // Every row of this run shares the session index
                                                    // computed above.
                                                    MailboxUsagePropertyBag.SessionIndex = MailSuite.Support.Common.ConvertValueToDbtype(count.ToString(), "System.Int32", db_type);
                                                    MailboxUsagePropertyBag.CurrentDate = MailSuite.Support.Common.ConvertValueToDbtype(ExecutedTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", db_type);
                                                    Mailbox_Properties.Add(MailboxUsagePropertyBag);
                                                }
                                                catch (Exception ex)
                                                {
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", ex.Message);
                                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", ex.Message);
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
                                }
                            }
                        }
                        else
                        {
                            get_data = false;
                        }
                    }
                    if (Mailbox_Properties.Count > 0)
                    {
                        WriteToDatabase(mConnection, Mailbox_Properties, mailcount);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", ex.Message);
                }
                finally
                {
                    if (MailSuite.Support.Valuestore.UseMFA == false && RemoteRunspace != null)
                    {
                        RemoteRunspace.Dispose();
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Inserts one row per bag into tableName, each with its own INSERT and with no
        /// transaction, so a failed row is logged and skipped while the others still go in. The
        /// first four columns are bound as parameters. The last four are written into the SQL text
        /// as the strings the caller prepared, so those must already be valid SQL literals for the
        /// target database.
        /// </summary>
        private void WriteToDatabase(object connectionstring, List<MailboxUsagePropertyBag> WriteObjectlist, string tableName)
        {
            try
            {
                // This order drives both the column list and the value list, so the n-th name
                // always lines up with the n-th value. Adding a column needs a matching case in
                // the switch below.
                string[] mailcounttablearray = { "Display Name", "User Principal Name", "Mailbox Created Date", "Last Activity Date", "Item Count", "Storage Used(MB)", "Session Index", "Current Date" };
                // The provider is chosen from the connection object's ToString, which for a
                // SqlConnection includes its type name. Any other object, including a null one
                // that throws here, takes a different path: non-null objects are cast to
                // SQLiteConnection.
                if (connectionstring.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection con = (SqlConnection)connectionstring;
                    try
                    {
                        foreach (MailboxUsagePropertyBag sd in WriteObjectlist)
                        {
                            try
                            {
                                StringBuilder Querystring = new StringBuilder();
                                Querystring.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                Querystring.Append("(");
                                foreach (var item in mailcounttablearray)
                                {
                                    try
                                    {
                                        Querystring.Append(string.Format("[{0}], ", item));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "WritetoDatabase", ex.Message);
                                    }
                                }
                                // Removes the comma of the trailing ", " so the list ends
                                // "[Current Date] )"; the leftover space before the bracket is
                                // harmless in SQL.
                                Querystring.Remove(Querystring.Length - 2, 1);
                                Querystring.Append(")");

                                Querystring.Append(" VALUES (");

                                List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
                                foreach (var item in mailcounttablearray)
                                {
                                    object value = null;
                                    bool bindValue = false;
                                    switch (item)
                                    {
                                        case "Display Name": value = sd.DisplayName; bindValue = true; break;
                                        case "User Principal Name": value = sd.UserPrincipalName; bindValue = true; break;
                                        case "Mailbox Created Date": value = sd.CreatedDate; bindValue = true; break;
                                        case "Last Activity Date": value = sd.LastActivityDate; bindValue = true; break;
                                        case "Item Count": value = sd.ItemCount; break;
                                        case "Storage Used(MB)": value = sd.StorageUsed; break;
                                        case "Session Index": value = sd.SessionIndex; break;
                                        case "Current Date": value = sd.CurrentDate; break;
                                    }
                                    if (bindValue)
                                    {
                                        // Parameter names come from the running count, so the four
                                        // text columns get @p0 to @p3 in column order, and a null
                                        // value is sent as DBNull.
                                        string parameterName = "@p" + parameters.Count;
                                        parameters.Add(new KeyValuePair<string, object>(parameterName, value ?? DBNull.Value));
                                        Querystring.Append(string.Format("{0}, ", parameterName));
                                    }
                                    else
                                    {
                                        // Unbound values are written as their string form; a null
                                        // here is formatted as an empty string.
                                        Querystring.Append(string.Format("{0}, ", value));
                                    }
                                }
                                // Drops the final comma in the same way as for the column list.
                                Querystring.Remove(Querystring.Length - 2, 1);
                                Querystring.Append(")");
                                string commandstr = Querystring.ToString();
                                // Collapses doubled brackets across the whole command, so a table
                                // name already passed as "[name]" still ends up as "[name]". The
                                // replacement also applies to any inlined value that contains
                                // them.
                                if (commandstr.ToLower().Contains("[["))
                                {
                                    commandstr = commandstr.Replace("[[", "[");
                                }
                                if (commandstr.ToLower().Contains("]]"))
                                {
                                    commandstr = commandstr.Replace("]]", "]");
                                }
                                // Parameters are added in the order they were built; AddWithValue
                                // infers the SQL type from the value, which here is a string or
                                // DBNull.
                                SqlCommand cmd = new SqlCommand(commandstr, con);
                                foreach (KeyValuePair<string, object> parameter in parameters)
                                {
                                    cmd.Parameters.AddWithValue(parameter.Key, parameter.Value);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // One row's failure is logged, and the loop continues with the
                                // next bag.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabase", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabase", ex.Message);
                    }
                }
                else
                {
                    // Builds the same statement as the SqlClient branch and binds the same @p
                    // names through SQLiteCommand, which accepts @-prefixed names in the text.
                    SQLiteConnection con = (SQLiteConnection)connectionstring;
                    try
                    {
                        foreach (MailboxUsagePropertyBag sd in WriteObjectlist)
                        {
                            try
                            {
                                StringBuilder Querystring = new StringBuilder();
                                Querystring.Append(string.Format("INSERT INTO [{0}] ", tableName));
                                Querystring.Append("(");
                                foreach (var item in mailcounttablearray)
                                {
                                    try
                                    {
                                        Querystring.Append(string.Format("[{0}], ", item));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "WritetoDatabase", ex.Message);
                                    }
                                }
                                Querystring.Remove(Querystring.Length - 2, 1);
                                Querystring.Append(")");

                                Querystring.Append(" VALUES (");

                                List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
                                foreach (var item in mailcounttablearray)
                                {
                                    object value = null;
                                    bool bindValue = false;
                                    switch (item)
                                    {
                                        case "Display Name": value = sd.DisplayName; bindValue = true; break;
                                        case "User Principal Name": value = sd.UserPrincipalName; bindValue = true; break;
                                        case "Mailbox Created Date": value = sd.CreatedDate; bindValue = true; break;
                                        case "Last Activity Date": value = sd.LastActivityDate; bindValue = true; break;
                                        case "Item Count": value = sd.ItemCount; break;
                                        case "Storage Used(MB)": value = sd.StorageUsed; break;
                                        case "Session Index": value = sd.SessionIndex; break;
                                        case "Current Date": value = sd.CurrentDate; break;
                                    }
                                    if (bindValue)
                                    {
                                        string parameterName = "@p" + parameters.Count;
                                        parameters.Add(new KeyValuePair<string, object>(parameterName, value ?? DBNull.Value));
                                        Querystring.Append(string.Format("{0}, ", parameterName));
                                    }
                                    else
                                    {
                                        Querystring.Append(string.Format("{0}, ", value));
                                    }
                                }
                                Querystring.Remove(Querystring.Length - 2, 1);
                                Querystring.Append(")");
                                string commandstr = Querystring.ToString();
                                if (commandstr.ToLower().Contains("[["))
                                {
                                    commandstr = commandstr.Replace("[[", "[");
                                }
                                if (commandstr.ToLower().Contains("]]"))
                                {
                                    commandstr = commandstr.Replace("]]", "]");
                                }
                                SQLiteCommand cmd = new SQLiteCommand(commandstr, con);
                                foreach (KeyValuePair<string, object> parameter in parameters)
                                {
                                    cmd.Parameters.AddWithValue(parameter.Key, parameter.Value);
                                }
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabase", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "writetodatabase", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the provider check or the connection cast fails; no rows are
                // written in that case.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "WritetoDatabase", ex.Message);
            }
        }
        /// <summary>
        /// Turns a kilobyte count into megabyte text by dividing by 1024 and formatting with
        /// decimalPlaces digits and the current culture's separators, so 2048 gives 2.0000.
        /// Negative input recurses once with the positive value and gets a leading minus.
        /// </summary>
        private string FormatSize(Int64 value, int decimalPlaces = 4)
        {
            try
            {
                if (value < 0) { return "-" + FormatSize(-value, 4); }

                decimal size = (decimal)value;
                // As KB has a set size,we just divide by number of bytes per KB
                size = size / 1024;
                // The text of sizeUnits[2] is appended after a space, and any " MB" in the result
                // is then removed before returning.
                return String.Format("{0:n" + decimalPlaces + "} {1}", size, sizeUnits[2]).Replace(" MB", "");
            }
            catch (Exception ex)
            {
                // On any exception the error is logged and an empty string is returned, so the
                // caller carries on with empty text instead of a number.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "SizeSuffix", ex.Message);
                return string.Empty;
            }
        }
    }
}
