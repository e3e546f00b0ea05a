/*
 * Runs Exchange and MSOnline administration through PowerShell runspaces and Exchange Web
 * Services, and saves a report of bulk user creation. CreateBulkUsers signs in with
 * Connect-MsolService, runs a script that BuildImportScript builds from a CSV header, records that
 * script in the shared reportTable and then hands the table to a SQL Server, Access or SQLite
 * writer. EnumerateRecipients goes through ConnecttoServerPS, which turns a command number into
 * one cmdlet, opens a temporary remote runspace with OpenRunspace when the given one is not open,
 * and returns the raw results or null. ConnectExchService binds a well-known mailbox folder over
 * EWS through a proxy from CreateWebProxy. Errors are logged and swallowed, so callers see null,
 * false or an empty dictionary rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using static MailSuite.Support.Valuestore;
using ExchangeMailExtractor;
using MailSuite.Support;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Creates users in bulk from a CSV file through the MSOnline cmdlets in the given runspace
        /// and records the run. Progress is judged by the error stream rather than by exceptions:
        /// an error from Connect-MsolService stops the run after it is logged, and a report row for
        /// the import script is added only when that script's error stream is empty. Whatever the
        /// outcome, the finally block writes the report to the store chosen by DBType and then
        /// releases reportTable.
        /// </summary>
        public void CreateBulkUsers(string UserName, string Password,
            string TableName, Runspace runspace,
            SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType,
            string Timestamp, string ImportedCsvFileName, string ExportedCsvFileName, string LicensePlanName,
            string CurrentLocation, List<string> LicensePlan, Dictionary<int, string[]> dicLicensePlans,
            Dictionary<short, string[]> dicProxy)
        {
            try
            {
                String result = String.Empty;
                object objStarttime = null;
                try
                {
                    objStarttime = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch (Exception ex)
                {
                }
                // reportTable is a field, so it is rebuilt on every call and set to null in the
                // finally block. Its two columns, Script then Timestamp, in that order, are what
                // BulkCopyToSql copies.
                reportTable = new DataTable();
                DataColumn dtColumn = new DataColumn("Script");
                reportTable.Columns.Add(dtColumn);
                dtColumn = new DataColumn("Timestamp");
                reportTable.Columns.Add(dtColumn);

                DataRow row;

                SecureString SecureString = new SecureString();

                // The plain password is copied character by character into a SecureString because
                // PSCredential takes its password only in that form.
                foreach (char c in Password)
                {
                    SecureString.AppendChar(c);
                }

                PSCredential Credential = new PSCredential(UserName, SecureString);

                Command Command = new Command("Connect-MsolService");
                Command.Parameters.Add(new CommandParameter("Credential", Credential));
                Pipeline Pipeline = runspace.CreatePipeline();
                Pipeline.Commands.Add(Command);
                // Invoke does not throw for non-terminating cmdlet errors, so success is judged by
                // draining the pipeline's Error stream right afterwards. Only the first error
                // record is logged.
                Pipeline.Invoke();
                Collection<Object> ErrorStream = Pipeline.Error.ReadToEnd();
                if (ErrorStream.Count > 0)
                {
                    String ErrorInfo = ErrorStream[0].ToString();
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                    "CreateBulkUsers-Connect-MsolService", ErrorInfo);
                }
                else
                {
                    // A second pipeline is needed because a pipeline can be invoked only once.
                    // Both pipelines run in the same runspace, so the session opened by
                    // Connect-MsolService carries over to the import script.
                    Pipeline Pipeline1 = runspace.CreatePipeline();
                    // The CSV header is read here, before anything runs; an empty header line
                    // yields an empty script.
                    string Script = BuildImportScript(ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, LicensePlan, dicLicensePlans);

                    Pipeline1.Commands.AddScript(Script);
                    try
                    {
                        Pipeline1.Invoke();
                        Collection<Object> ErrorStream1 = Pipeline1.Error.ReadToEnd();
                        if (ErrorStream1.Count > 0)
                        {
                            result = ErrorStream1[0].ToString();
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                            "CreateBulkUsers-Script", result);
                        }
                        else
                        {
                            // The row holds the full script text and the caller's Timestamp
                            // string, not the time at which the script ran.
                            row = reportTable.NewRow();
                            row["Script"] = Script;
                            row["Timestamp"] = Timestamp;
                            reportTable.Rows.Add(row);
                        }
                    }
                    catch (Exception ex1)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                    "CreateBulkUsers", ex.Message);
            }
            finally
            {
                try
                {
                    // DBType selects the writer. SQL Server receives reportTable through a bulk
                    // copy, which is skipped when no row was added. The Access and SQLite writers
                    // are called in every case, with only their connection and the table name.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, Connection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                        "CreateBulkUsers", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // This runs even when the write failed, so no rows are kept for a later call.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Wraps a value as a PowerShell single-quoted literal. Inside such literals PowerShell
        /// treats the straight quote and the curly single quotes alike and reads a doubled one as a
        /// single literal character, so the $0$0 replacement doubles each match. Example: it's
        /// becomes 'it''s', and null becomes ''.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return "'" + Regex.Replace(value ?? string.Empty, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
        }
        /// <summary>
        /// Builds the PowerShell text that creates one user per CSV row. Only the header line of
        /// ImportedCsvFileName is read here. Each column name becomes a New-MsolUser parameter fed
        /// from the same property of the current row, and every path, plan name and location is
        /// quoted with QuoteLiteral.
        /// </summary>
        private string BuildImportScript(string ImportedCsvFileName, string ExportedCsvFileName, string LicensePlanName,
            string CurrentLocation, List<string> LicensePlan, Dictionary<int, string[]> dicLicensePlans)
        {
            string Script = string.Empty;
            string License = string.Empty;
            var Delimiter = ",";
            // Splits on each comma that is followed by an even number of double quotes up to the
            // end of the line, so commas inside quoted header fields are kept. The capturing group
            // makes Regex.Split return each comma as its own element, and the Where filter then
            // drops those elements.
            Regex CSVParser = new Regex("(" + Delimiter + ")(?=(?:[^\"]|\"[^\"]*\")*$)");
            using (var reader = new StreamReader(ImportedCsvFileName))
            {
                String line = null;
                line = reader.ReadLine();
                if (string.IsNullOrEmpty(line))
                {
                    return Script;
                }
                // Example: the header UserPrincipalName,DisplayName,"First, Last" splits into
                // UserPrincipalName, DisplayName and "First, Last".
                string[] Columns = CSVParser.Split(line).Where(x => x != Delimiter).ToArray();
                string commands = string.Empty;
                foreach (string Column in Columns)
                {
                    // Columns that are not plain identifiers, such as quoted names or names with
                    // spaces, are left out and never reach the script as parameter names. With the
                    // header above, commands becomes -UserPrincipalName  $_.UserPrincipalName
                    // -DisplayName  $_.DisplayName.
                    if (!Regex.IsMatch(Column, "^[A-Za-z0-9_]+$"))
                        continue;
                    if (string.IsNullOrEmpty(commands))
                        commands = "-" + Column + "  $_." + Column;
                    else
                        commands = commands + "  -" + Column + "  $_." + Column;
                }
                // The plan names become a comma-separated PowerShell array of quoted strings; for
                // A and B the text is 'A','B'. A null or empty list leaves License empty.
                if (LicensePlan != null && LicensePlan.Count > 0)
                {
                    foreach (string license in LicensePlan)
                    {
                        if (string.IsNullOrEmpty(License))
                            License = QuoteLiteral(license);
                        else
                            License = License + "," + QuoteLiteral(license);
                    }
                }
                // When there are plans to disable, the script first builds $Licenseoptns with
                // New-MsolLicenseOptions on a separate line and passes it to each New-MsolUser.
                // Otherwise only the license and the usage location are set. In both forms the
                // created users are piped to Export-Csv at ExportedCsvFileName.
                if (!string.IsNullOrWhiteSpace(License))
                {
                    Script = "$Licenseoptns = New-MsolLicenseOptions -AccountSkuId " + QuoteLiteral(LicensePlanName) +
                         " -DisabledPlans " + License + "\n Import-Csv " + QuoteLiteral(ImportedCsvFileName) +
                         " | ForEach-Object { New-MsolUser " + commands + " -LicenseAssignment " +
                         QuoteLiteral(LicensePlanName) + " -LicenseOptions $Licenseoptns -UsageLocation " + QuoteLiteral(CurrentLocation) + " } | Export-Csv " + QuoteLiteral(ExportedCsvFileName);
                }
                else
                {
                    Script = "Import-Csv " + QuoteLiteral(ImportedCsvFileName) + " | ForEach-Object { New-MsolUser " + commands + "  -LicenseAssignment " +
                         QuoteLiteral(LicensePlanName)
                         + " -UsageLocation " + QuoteLiteral(CurrentLocation) + " } | Export-Csv " + QuoteLiteral(ExportedCsvFileName);
                }
                return Script;
            }
        }
        /// <summary>
        /// Fills RecipientCollection with one entry per recipient of the kind named by
        /// ReportCategory, keyed by primary SMTP address. Each value array holds display name,
        /// distinguished name, alias and identity, in that order. The dictionary is created first,
        /// so the out value is empty rather than null when the query fails.
        /// </summary>
        public void EnumerateRecipients(string UserName, string Password, Runspace runspace, out Dictionary<string, string[]> RecipientCollection, string ReportCategory, Dictionary<short, string[]> dicProxy)
        {
            RecipientCollection = new Dictionary<string, string[]>();
            short ReportID1 = 0;
            // Categories are compared without regard to case. users1 maps to 1, groups1 to 2,
            // contacts1 to 3 and publicfolders1 to 4. Any other text keeps 0, for which
            // ConnecttoServerPS runs Get-Mailbox.
            if (String.Compare(ReportCategory, "users1", StringComparison.InvariantCultureIgnoreCase) == 0)
                ReportID1 = 1;
            else if (String.Compare(ReportCategory, "groups1", StringComparison.InvariantCultureIgnoreCase) == 0)
                ReportID1 = 2;
            else if (String.Compare(ReportCategory, "contacts1", StringComparison.InvariantCultureIgnoreCase) == 0)
                ReportID1 = 3;
            else if (String.Compare(ReportCategory, "publicfolders1", StringComparison.InvariantCultureIgnoreCase) == 0)
                ReportID1 = 4;
            try
            {
                // CmdNo 1 with ForAllRecipients set makes ConnecttoServerPS choose the cmdlet by
                // ReportID1 alone, with no identity. A null result makes the foreach throw, and
                // the outer catch logs it.
                foreach (PSObject current in ConnecttoServerPS(UserName, Password, 1, "", "", runspace, dicProxy, true, ReportID1, ""))
                {
                    try
                    {
                        // A recipient with a missing property, or with a primary address already
                        // in the dictionary, throws here and is skipped, so the first recipient
                        // with a given address is the one kept.
                        RecipientCollection.Add(current.Properties["primarysmtpaddress"].Value.ToString(), new string[]
						{
							current.Properties["DisplayName"].Value.ToString(),
							current.Properties["DistinguishedName"].Value.ToString(),
							current.Properties["Alias"].Value.ToString(),
							current.Properties["Identity"].Value.ToString()
						});
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex1)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateRecipients", ex1.Message);
            }
        }
        /// <summary>
        /// Runs one Exchange cmdlet chosen by CmdNo and returns its objects. It returns null when
        /// no cmdlet matches, when a terminating error occurs or when the run fails. ObjectName is
        /// the identity for single-object commands. Report picks the cmdlet when CmdNo is 1 and
        /// ForAllRecipients is set. ReportTypeValue, Startdate and Enddate feed the activity and
        /// usage reports.
        /// </summary>
        public Collection<PSObject> ConnecttoServerPS(string UserName, string Password, int CmdNo, string ObjectName, string ObjectType, Runspace runspace, Dictionary<short, string[]> dicProxy, bool ForAllRecipients = false, short Report = 0, string ReportTypeValue = "", DateTime? Startdate = null, DateTime? Enddate = null, string objectcomparision = null)
        {

            Collection<PSObject> Results1 = null;
            Pipeline Pipeline = null;
            Command Command = null;
            Runspace OpenedRunspace = null;
            try
            {
                // Each branch either sets Command or leaves it null. A CmdNo with no branch, or an
                // unmatched group below, ends at the null check further down and returns null.
                if (CmdNo == 0)
                {
                    if (!ForAllRecipients)
                    {
                        Command = new Command("Get-User");
                        Command.Parameters.Add("-Identity", ObjectName);
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                    else
                    {
                        Command = new Command("Get-User");
                        Command.Parameters.Add("-Identity", ObjectName);
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                }
                else if (CmdNo == 1)
                {
                    if (!ForAllRecipients)
                    {
                        Command = new Command("Get-Mailbox");
                        Command.Parameters.Add("-Identity", ObjectName);
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                    else if (Report == 0)
                    {
                        Command = new Command("Get-Mailbox");
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                    else if (Report == 1)
                    {
                        Command = new Command("Get-MailUser");
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                    else if (Report == 2)
                    {
                        Command = new Command("Get-DistributionGroup");
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                    else if (Report == 3)
                    {
                        Command = new Command("Get-MailContact");
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                    else if (Report == 4)
                    {
                        Command = new Command("Get-MailPublicFolder");
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                }
                else if (CmdNo == 2)
                {
                    Command = new Command("Get-MailboxStatistics");
                    Command.Parameters.Add("-Identity", ObjectName);
                }
                else if (CmdNo == 3)
                {
                    Command = new Command("Get-MailboxPermission");
                    Command.Parameters.Add("-Identity", ObjectName);
                }
                else if (CmdNo == 4)
                {
                    Command = new Command("Get-MailboxFolderStatistics");
                    Command.Parameters.Add("-Identity", ObjectName);
                }
                else if (CmdNo == 5)
                {
                    Command = new Command("Get-MailboxFolderPermission");
                    Command.Parameters.Add("-Identity", ObjectName);
                }
                else if (CmdNo == 6)
                {
                    Command = new Command("Get-PublicFolderStatistics");
                    Command.Parameters.Add("-Identity", ObjectName);
                }
                else if (CmdNo == 7)
                {
                    Command = new Command("Get-PublicFolderClientPermission");
                    Command.Parameters.Add("-Identity", ObjectName);
                }
                else if (CmdNo == 8)
                {
                    if (!ForAllRecipients)
                    {
                        Command = new Command("Get-MailUser");
                        Command.Parameters.Add("-Identity", ObjectName);
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                    else
                    {
                        Command = new Command("Get-MailUser");
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                }
                else if (CmdNo == 9)
                {
                    if (!ForAllRecipients)
                    {
                        // The group kind comes from the shared Type_of_Group store, whose key must
                        // equal ObjectName exactly. The first string of the value, compared in
                        // lower case, decides between Get-UnifiedGroup for office365groups and
                        // Get-DistributionGroup for anything else. With no matching key the method
                        // returns null.
                        foreach (var item in MailSuite.Support.Valuestore.Type_of_Group)
                        {
                            {

                                if (ObjectName == item.Key)
                                {
                                    if (item.Value[0].ToLower() == "office365groups")
                                    {
                                        Command = new Command("Get-UnifiedGroup");
                                        Command.Parameters.Add("-Identity", ObjectName);
                                        Command.Parameters.Add("-ResultSize", "unlimited");
                                    }
                                    else
                                    {
                                        Command = new Command("Get-DistributionGroup");
                                        Command.Parameters.Add("-Identity", ObjectName);
                                        Command.Parameters.Add("-ResultSize", "unlimited");
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Command = new Command("Get-DistributionGroup");
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                }
                else if (CmdNo == 11)
                {
                    if (!ForAllRecipients)
                    {
                        Command = new Command("Get-MailContact");
                        Command.Parameters.Add("-Identity", ObjectName);
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                    else
                    {
                        Command = new Command("Get-MailContact");
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                }
                else if (CmdNo == 12)
                {
                    Command = new Command("Get-MailPublicFolder");
                    Command.Parameters.Add("-Identity", ObjectName);
                    Command.Parameters.Add("-ResultSize", "unlimited");
                }
                else if (CmdNo == 13)
                {
                    // Report 1 lists every public folder recursively. Otherwise the name is made
                    // into a root path, so Sales becomes \Sales.
                    if (Report == 1)
                    {
                        Command = new Command("Get-PublicFolder");
                        Command.Parameters.Add("-Recurse", true);
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                    else
                    {
                        Command = new Command("Get-PublicFolder");
                        Command.Parameters.Add("-Identity", "\\" + ObjectName);
                        Command.Parameters.Add("-ResultSize", "unlimited");
                    }
                }
                else if (CmdNo == 14)
                {
                    Command = new Command("Get-PublicFolderStatistics");
                    Command.Parameters.Add("-Identity", ObjectName);
                }
                else if (CmdNo == 15)
                {
                    Command = new Command("Get-PublicFolderClientPermission");
                    Command.Parameters.Add("-Identity", ObjectName);
                }
                else if (CmdNo == 16)
                {
                    Command = new Command("Get-MailboxActivityReport");
                    Command.Parameters.Add("-ReportType", ReportTypeValue);
                    Command.Parameters.Add("-StartDate", Startdate);
                    Command.Parameters.Add("-EndDate", Enddate);
                    Command.Parameters.Add("-ResultSize", "unlimited");
                }
                else if (CmdNo == 17)
                {
                    Command = new Command("Get-GroupActivityReport");
                    Command.Parameters.Add("-ReportType", ReportTypeValue);
                    Command.Parameters.Add("-StartDate", Startdate);
                    Command.Parameters.Add("-EndDate", Enddate);
                    Command.Parameters.Add("-ResultSize", "unlimited");
                }
                else if (CmdNo == 18)
                {
                    Command = new Command("Get-MailboxUsageReport");
                    Command.Parameters.Add("-StartDate", Startdate);
                    Command.Parameters.Add("-EndDate", Enddate);
                    Command.Parameters.Add("-ResultSize", "unlimited");
                }
                else if (CmdNo == 19)
                {
                    Command = new Command("Get-MailboxUsageDetailReport");
                    Command.Parameters.Add("-StartDate", Startdate);
                    Command.Parameters.Add("-EndDate", Enddate);
                    Command.Parameters.Add("-ResultSize", "unlimited");
                }
                else if (CmdNo == 20)
                {
                    Command = new Command("Get-RecipientPermission");
                    Command.Parameters.Add("-Identity", ObjectName);
                }
                if (Command == null)
                {
                    return Results1;
                }
                // -ErrorAction Stop turns cmdlet errors into exceptions from Invoke; the inner
                // catch logs them and null is returned. CmdNo 4, folder statistics, does not get
                // this parameter, so its non-terminating errors do not abort the run and the
                // objects that were read still come back.
                if (CmdNo != 4)
                {
                    Command.Parameters.Add("-ErrorAction", "Stop");
                }

                // A runspace that is not open is replaced by one opened here. The runspace
                // parameter is a local copy, so the caller's variable is not changed. A null
                // runspace throws at this check and is logged by the outer catch.
                if (runspace.RunspaceStateInfo.State != RunspaceState.Opened)
                {
                    // CmdNo 10 uses the shared helpers. When MFA is in use, one runspace is cached
                    // in the store and reused, and replaced by a new connection only if it has been
                    // closed.
                    if (CmdNo == 10)
                    {
                        WSManConnectionInfo ConnectionInfo = null;
                        if (!MailSuite.Support.Valuestore.UseMFA)
                        {
                            MailSuite.Support.Common.OpenRunspace(MailboxCategory.UserName, MailboxCategory.Password, MailboxCategory.Url, out runspace, ConnectionInfo, "");
                            if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                runspace.Open();
                            }
                        }
                        else
                        {
                            string MFAResult = string.Empty;
                            if (MailSuite.Support.Valuestore.RegularRunspace == null)
                            {
                                MailSuite.Support.Common.ConnectToMFA(ref MFAResult, out runspace, "");
                                MailSuite.Support.Valuestore.RegularRunspace = runspace;
                            }
                            else
                            {
                                runspace = MailSuite.Support.Valuestore.RegularRunspace;
                                if (runspace.RunspaceStateInfo.State == RunspaceState.Closed)
                                {
                                    MailSuite.Support.Common.ConnectToMFA(ref MFAResult, out runspace, "");
                                    MailSuite.Support.Valuestore.RegularRunspace = runspace;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Credentials and URL come from MailboxCategory, not from UserName and
                        // Password, and the empty ReportID gives a remote Exchange runspace. The
                        // runspace is recorded in OpenedRunspace so it is disposed before
                        // returning; runspaces reached through the CmdNo 10 branch are not
                        // recorded there.
                        WSManConnectionInfo ConnectionInfo = null;
                        OpenRunspace(MailboxCategory.UserName, MailboxCategory.Password, MailboxCategory.Url, out runspace, ConnectionInfo, dicProxy, "");
                        OpenedRunspace = runspace;
                    }
                }
                // If OpenRunspace failed, runspace is null, so CreatePipeline throws into the
                // outer catch and the result is null.
                Pipeline = runspace.CreatePipeline();
                Pipeline.Commands.Add(Command);
                try
                {
                    Results1 = null;
                    Results1 = Pipeline.Invoke();
                }
                catch (RemoteException RemoteException)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnecttoServerPS-RemoteException", RemoteException.Message);
                }
                catch (Exception ex1)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnecttoServerPS", ex1.Message);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnecttoServerPS", ex.Message);
            }
            // Disposal comes after both catch blocks, so a temporary runspace is released even
            // when the command failed.
            if (OpenedRunspace != null)
            {
                OpenedRunspace.Dispose();
            }
            return Results1;
        }
        /// <summary>
        /// Creates and opens a runspace and returns whether Open succeeded. The out runspace is
        /// assigned before Open is called, so on failure it may hold a created but unopened
        /// runspace while false is returned. In the remote branch the connectionInfo argument is
        /// replaced, and its value on entry is never read.
        /// </summary>
        public bool OpenRunspace(string UserName, string Password, string Url, out Runspace runspace, WSManConnectionInfo connectionInfo, Dictionary<short, string[]> dicProxy, string ReportID = "")
        {
            bool Opened = false;
            runspace = null;
            try
            {
                SecureString SecureString = new SecureString();
                foreach (char c in Password)
                {
                    SecureString.AppendChar(c);
                }
                PSCredential Credential = new PSCredential(UserName, SecureString);
                // These ReportID values get a local runspace with the MSOnline module imported, so
                // MSOnline cmdlets such as Connect-MsolService can run in it. UserName, Password
                // and Url are not used in this branch.
                if (ReportID == "L1" || ReportID == "L2" || ReportID == "BU1" || ReportID == "L3" || ReportID == "L4")
                {
                    InitialSessionState SessionState = InitialSessionState.CreateDefault();
                    SessionState.ImportPSModule(new string[] { "MSOnline" });
                    runspace = RunspaceFactory.CreateRunspace(SessionState);
                    runspace.Open();
                    Opened = true;
                }
                else
                {
                    // Every other ReportID connects over WS-Management to Url, with the Exchange
                    // configuration name and Basic authentication. Proxy settings come from the
                    // system IE configuration only when HasDefaultProxy returns true. The timeouts
                    // are in milliseconds, so opening and each operation may take up to 50
                    // seconds, and up to four redirections are followed.
                    connectionInfo = new WSManConnectionInfo(new Uri(Url), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", Credential);
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    if (HasDefaultProxy())
                    {
                        connectionInfo.ProxyAccessType = ProxyAccessType.IEConfig;
                    }
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    connectionInfo.OpenTimeout = 50000;
                    connectionInfo.OperationTimeout = 50000;
                    runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                    runspace.Open();
                    Opened = true;
                }
            }
            catch (PSSnapInException SnapInException)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OpenRunspace-PSSnapInException", SnapInException.Message);
            }
            catch (PSRemotingTransportException TransportException)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OpenRunspace-PSRemotingTransportException", TransportException.Message);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OpenRunspace", ex.Message);
            }
            return Opened;
        }
        /// <summary>
        /// Binds one well-known folder of the mailbox ObjectMail through EWS and returns it. It
        /// returns null when impersonation is refused, when foldertype is outside 0 to 6, or when
        /// any step throws. Without MFA it signs in with UserName and Password; with MFA it asks
        /// the shared helper for an EWS access token.
        /// </summary>
        public async Task<Microsoft.Exchange.WebServices.Data.Folder> ConnectExchService(string UserName, string Password, string ObjectMail, Dictionary<short, string[]> dicProxy, short foldertype)
        {
            Folder fold = null;
            try
            {
                ExchangeService Service = new ExchangeService();
                if (!MailSuite.Support.Valuestore.UseMFA)
                {
                    Service.Credentials = new WebCredentials(UserName, Password);
                }
                else
                {
                    string AccessToken = "";
                    string AccessTokenValue = await MailSuite.Support.Common.GetAccessTokenforEWS("https://outlook.office.com/EWS.AccessAsUser.All");
                    AccessToken = AccessTokenValue;
                    // A null or empty token is only logged, and the service then carries on
                    // without credentials set here.
                    if (AccessToken != null && AccessToken != String.Empty)
                    {
                        Service.Credentials = new OAuthCredentials(AccessToken);
                    }
                    else
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectExchService", "EWS");
                    }
                }
                // The proxy from CreateWebProxy is set before the impersonation check, so that
                // check already goes through it.
                Service.WebProxy = CreateWebProxy(dicProxy);
                Service.TraceEnabled = true;
                Service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                // CheckImpersonation decides whether the account may act for ObjectMail. The
                // X-AnchorMailbox header routes the requests to that mailbox. HttpHeaders is a
                // dictionary, so any old entry is removed first to keep Add from throwing on a
                // repeated key.
                if (CheckImpersonation(Service, ObjectMail))
                {
                    Service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, ObjectMail);
                    try
                    {
                        Service.HttpHeaders.Remove("X-AnchorMailbox");
                        Service.HttpHeaders.Add("X-AnchorMailbox", ObjectMail);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // The impersonated ID is cleared, so the bind runs as the signed-in account;
                    // another mailbox gets no folder, and the log names it.
                    Service.ImpersonatedUserId = null;
                    // The signed-in account's own mailbox, compared without regard to case, still
                    // binds without impersonation.
                    if (!string.Equals(ObjectMail, UserName, StringComparison.OrdinalIgnoreCase))
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectExchService", ObjectMail + "::the mailbox cannot be impersonated");
                        return null;
                    }
                }
                // foldertype picks the folder: 0 Inbox, 1 the message folder root, 2 Deleted
                // Items, 3 Junk Email, 4 Sent Items, 5 the recoverable deletions folder and 6 the
                // recoverable purges folder. Any other value returns null without a bind.
                if (foldertype == 0)
                {
                    fold = Folder.Bind(Service, WellKnownFolderName.Inbox);
                }
                else if (foldertype == 1)
                {
                    fold = Folder.Bind(Service, WellKnownFolderName.MsgFolderRoot);
                }
                else if (foldertype == 2)
                {
                    fold = Folder.Bind(Service, WellKnownFolderName.DeletedItems);
                }
                else if (foldertype == 3)
                {
                    fold = Folder.Bind(Service, WellKnownFolderName.JunkEmail);
                }
                else if (foldertype == 4)
                {
                    fold = Folder.Bind(Service, WellKnownFolderName.SentItems);
                }
                else if (foldertype == 5)
                {
                    fold = Folder.Bind(Service, WellKnownFolderName.RecoverableItemsDeletions);
                }
                else if (foldertype == 6)
                {
                    fold = Folder.Bind(Service, WellKnownFolderName.RecoverableItemsPurges);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnectExchService", ObjectMail + "::" + ex.Message);
            }
            return fold;
        }
        private static bool AlwaysValid(string url)
        {
            return true;
        }
        /// <summary>
        /// Builds the EWS proxy from dicProxy, where each key picks a mode: 1 takes the system
        /// default proxy, 0 adds nothing, and 2 uses the details in the value array. Entries are
        /// applied in dictionary order, so a later entry replaces or changes the proxy set by an
        /// earlier one. A null dictionary falls back to the system default, while an empty one
        /// returns null.
        /// </summary>
        private WebProxy CreateWebProxy(Dictionary<short, string[]> dicProxy)
        {
            WebProxy Proxy = null;
            if (dicProxy != null)
            {
                if (dicProxy.Count > 0)
                {
                    foreach (KeyValuePair<short, string[]> _dicProxy in dicProxy)
                    {
                        short Option = _dicProxy.Key;
                        if (Option == 1)
                        {
                            // When the default proxy has an address, it gets the current user's
                            // network credentials. A copy is also set as
                            // WebRequest.DefaultWebProxy, which changes the process-wide default
                            // for later web requests.
                            Proxy = (WebProxy)WebProxy.GetDefaultProxy();
                            if (Proxy.Address != null)
                            {
                                Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                                WebRequest.DefaultWebProxy = new System.Net.WebProxy(Proxy.Address, Proxy.BypassProxyOnLocal, Proxy.BypassList, Proxy.Credentials);
                            }
                        }
                        else if (Option == 0)
                        {
                        }
                        else if (Option == 2)
                        {
                            string[] SpecifyProxyDetails = _dicProxy.Value;
                            try
                            {
                                if (Proxy == null)
                                {
                                    Proxy = new WebProxy();
                                }
                                Proxy.Address = new Uri(string.Format("http://{0}:{1}", SpecifyProxyDetails[0], SpecifyProxyDetails[1]));
                                if (SpecifyProxyDetails[2] != null)
                                {
                                    foreach (string bypassentry in SpecifyProxyDetails[2].Split(';'))
                                    {
                                        try
                                        {
                                            // A bad bypass pattern is logged and skipped, so the
                                            // remaining patterns are still added.
                                            Proxy.BypassArrayList.Add(bypassentry);
                                        }
                                        catch (Exception Exception)
                                        {
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "setProxy", "Bypass entries add-" + bypassentry + "-" + Exception.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    Proxy.BypassArrayList.Add(null);
                                }
                                if (SpecifyProxyDetails[3] == "true")
                                {
                                    Proxy.BypassProxyOnLocal = true;
                                }
                                else
                                {
                                    Proxy.BypassProxyOnLocal = false;
                                }
                                // Any value at 4 other than "0" or "1" leaves the proxy's
                                // credentials as they were.
                                if (SpecifyProxyDetails[4] == "0")
                                {
                                    Proxy.UseDefaultCredentials = true;
                                    Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                                }
                                else if (SpecifyProxyDetails[4] == "1")
                                {
                                    Proxy.UseDefaultCredentials = false;
                                    Proxy.Credentials = MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(SpecifyProxyDetails[5]);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A short array, an invalid host or port, or any other failure in
                                // this branch drops the custom settings. The proxy falls back to
                                // the system default, as with option 1, and the failure is logged.
                                try
                                {
                                    Proxy = (WebProxy)WebProxy.GetDefaultProxy();
                                    if (Proxy.Address != null)
                                    {
                                        Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                                        WebRequest.DefaultWebProxy = new System.Net.WebProxy(Proxy.Address, Proxy.BypassProxyOnLocal, Proxy.BypassList, Proxy.Credentials);
                                    }
                                }
                                catch (Exception ee)
                                {
                                }
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "setProxy", ex.Message + "Hence, reset to IE defaults");
                            }
                        }
                    }
                }
            }
            else
            {
                Proxy = (WebProxy)WebProxy.GetDefaultProxy();
                if (Proxy.Address != null)
                {
                    Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    WebRequest.DefaultWebProxy = new System.Net.WebProxy(Proxy.Address, Proxy.BypassProxyOnLocal, Proxy.BypassList, Proxy.Credentials);
                }
            }
            return Proxy;
        }

        /// <summary>
        /// Copies every row of Container into tableName on the given connection, which must already
        /// be open, in batches of 50 rows. No column mappings are set, so columns are matched by
        /// position: Script goes to the table's first column and Timestamp to its second. SQL
        /// errors and other failures are logged separately and not rethrown.
        /// </summary>
        private void BulkCopyToSql(String tableName, DataTable Container, SqlConnection Connection)
        {
            try
            {
                SqlBulkCopy SqlCopy = new SqlBulkCopy(Connection);
                SqlCopy.BatchSize = 50;
                SqlCopy.DestinationTableName = tableName;

                try
                {
                    SqlCopy.WriteToServer(Container);
                }
                catch (SqlException Ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SqlCopy", "Inside Sql Bulk Copy" + Ex.Message);
                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SqlCopy", Ex.Message);
            }
        }
    }
}
