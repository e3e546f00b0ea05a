/*
 * Runs Exchange PowerShell cmdlets and writes each result row straight into a report table in
 * Access (OleDb), SQL Server or SQLite. Each report method follows the same order. It first sets
 * the shared reportTableName and passes CheckAndCreateDatabaseTables a CREATE TABLE text for the
 * active database type; that call creates the table if it is missing and settles the shared
 * sessionIndex. It then shapes a DataTable whose columns become the INSERT column list, and sends
 * every kept row to WritetoDatabase. GetSessionIndex reads the largest stored SessionIndex and
 * CurrentDate from a table, so a new run continues the numbering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Windows;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Linq;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;


namespace Mail_Analytics
{
    /// <summary>
    /// All the Data Collection activity happens here.
    /// </summary>
    public partial class AnalyticsDataCollection
    {
        #region Private methods and function

        #region Reports

        #region Analytics

        /// <summary>
        /// This method collects the Top Senders and Receivers by mail count.
        /// </summary>
        public void TopSendersReceiversbyMailCountReport(Collection<PSObject> MailboxColl, System.Management.Automation.Runspaces.Runspace runspace, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection)
        {
            try
            {
                // reportTableName is a field shared with WritetoDatabase, which inserts into
                // whatever table it names at the moment of the write, so it has to be set before
                // any row is written.
                reportTableName = "tblTopSendersReceiversbyMailCount";
                string commandString = string.Empty;
                // The CREATE TABLE text differs only in the column types each engine accepts. If
                // DBType matches none of the three values, commandString stays empty and is still
                // passed on.
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    commandString = "create table  " + reportTableName + "([Mailbox Name] LONGTEXT, [Email Address] LONGTEXT, [AccountType] LONGTEXT, [Direction] LONGTEXT, [Total Mail Count] integer, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    commandString = "create table  " + reportTableName + "([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [AccountType] nvarchar(max), [Direction] nvarchar(max), [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    commandString = "create table  " + reportTableName + "([Mailbox Name] nvarchar, [Email Address] nvarchar, [AccountType] nvarchar, [Direction] nvarchar, [Total Mail Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                }

                // This must run before any row is built, because it may create the table and sets
                // the sessionIndex value that every row below stores.
                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, commandString, reportTableName, Valuestore.DBType);
                // The columns added here become the INSERT column list in WritetoDatabase, and
                // their types decide how each value is sent. String columns go as parameters,
                // while the int column is written into the SQL text. SessionIndex and CurrentDate
                // are added without a type, so they are string columns and are sent as text
                // parameters.
                reportTable = new DataTable();
                reportTable.Columns.Add("Mailbox Name", typeof(string));
                reportTable.Columns.Add("Email Address", typeof(string));
                reportTable.Columns.Add("AccountType", typeof(string));
                reportTable.Columns.Add("Direction", typeof(string));
                reportTable.Columns.Add("Total Mail Count", typeof(int));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate");
                DataRow collectionTable;

                // The timestamp is taken once, so every row written by this call shares the same
                // CurrentDate. If the conversion throws, the value stays null.
                object insertDateTime = null;
                try
                {
                    insertDateTime = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                }
                catch { }

                try
                {
                    Collection<PSObject> result = null;
                    // Get-MailTrafficTopReport with AggregateBy Summary returns one object per
                    // account and direction, with Name, Direction, MessageCount and EventType
                    // properties read below.
                    Command objCommand = new Command("Get-MailTrafficTopReport");
                    objCommand.Parameters.Add("AggregateBy", "Summary");
                    // A runspace that is not Opened is replaced before use. Because runspace is a
                    // value parameter, the new one replaces only this method's copy; the caller's
                    // variable keeps the old object.
                    if (runspace.RunspaceStateInfo.State != System.Management.Automation.Runspaces.RunspaceState.Opened)
                    {
                        System.Management.Automation.Runspaces.WSManConnectionInfo connectionInfo = null;
                        if (!Valuestore.UseMFA)
                        {
                            // Without MFA, a fresh runspace is opened from the stored user name,
                            // password and URL. It is opened once more if it comes back Closed.
                            Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out runspace, connectionInfo, "");
                            if (runspace.RunspaceStateInfo.State == System.Management.Automation.Runspaces.RunspaceState.Closed)
                                runspace.Open();
                        }
                        else
                        {
                            string exchangeAdminEmail = string.Empty;
                            // With MFA, the shared Valuestore.RegularRunspace is reused when
                            // present. A new MFA connection is made only when none is stored or
                            // the stored one is Closed, and the new runspace is saved back for
                            // later callers.
                            if (Valuestore.RegularRunspace == null)
                            {
                                Common.ConnectToMFA(ref exchangeAdminEmail, out runspace, "");
                                Valuestore.RegularRunspace = runspace;
                            }
                            else
                            {
                                runspace = Valuestore.RegularRunspace;
                                if (runspace.RunspaceStateInfo.State == System.Management.Automation.Runspaces.RunspaceState.Closed)
                                {
                                    Common.ConnectToMFA(ref exchangeAdminEmail, out runspace, "");
                                    Valuestore.RegularRunspace = runspace;
                                }
                            }
                        }
                    }


                    System.Management.Automation.Runspaces.Pipeline newPipeline = runspace.CreatePipeline();
                    newPipeline.Commands.Add(objCommand);
                    try
                    {
                        // If the cmdlet raises a RemoteException, it is logged and result stays
                        // null, so no rows are written. Any other exception from Invoke reaches
                        // the catch at the end of this block instead.
                        result = newPipeline.Invoke();
                    }
                    catch (RemoteException rex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxAnalyticsFolderDetails-RemoteException", rex.Message);
                    }
                    // Maps lower-cased UserPrincipalName to DisplayName and is used only to tell
                    // users from groups. A duplicate key makes Add throw; the inner catch swallows
                    // it, so the first entry wins. If Get-User fails as a whole, the map stays
                    // empty and every sender below counts as a group.
                    Dictionary<string, string> userdetails = new Dictionary<string, string>();
                    try
                    {
                        Command gcmd = new Command("Get-User");
                        gcmd.Parameters.Add("-ResultSize", "unlimited");
                        System.Management.Automation.Runspaces.Pipeline gpipeline = runspace.CreatePipeline();
                        gpipeline.Commands.Add(gcmd);
                        Collection<PSObject> gresults = gpipeline.Invoke();
                        if (gresults.Count > 0)
                        {
                            foreach (PSObject psObject in gresults)
                            {
                                try
                                {
                                    string accDispname = psObject.Properties["DisplayName"].Value.ToString();
                                    string accUsername = psObject.Properties["UserPrincipalName"].Value.ToString();
                                    userdetails.Add(accUsername.ToLower(), accDispname);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    catch (Exception) { }
                    // A null or empty result writes nothing, but the table may already have been
                    // created above.
                    if ((result != null) && (result.Count > 0))
                    {
                        foreach (PSObject obj in result)
                        {
                            try
                            {
                                string acctype = string.Empty;
                                string email = obj.Properties["Name"].Value.ToString();
                                if (!userdetails.Keys.Contains(email.ToLower()))
                                    acctype = "group";
                                else
                                    acctype = "user";
                                string accountname = email.Split(new char[] { '@' })[0].Replace("YOUR_TENANT_GUID", string.Empty).ToString();
                                string direction = obj.Properties["Direction"].Value.ToString();
                                // The comparison is exact and case-sensitive. Only "Inbound" maps
                                // to Incoming; every other Direction value, including null-free
                                // odd casing such as "inbound", becomes Outgoing.
                                if (direction.ToString() == "Inbound")
                                {
                                    direction = "Incoming";
                                }
                                else { direction = "Outgoing"; }
                                // A MessageCount that is not a whole number makes Convert.ToInt32
                                // throw. The row is then logged and skipped. This happens before
                                // the EventType filter, so rows that would be dropped can still
                                // log.
                                int mailcount = Convert.ToInt32(obj.Properties["MessageCount"].Value.ToString());
                                // Only TopMailUser events become rows; every other EventType is
                                // dropped without a log entry.
                                if (obj.Properties["EventType"].Value.ToString() == "TopMailUser")
                                {

                                    collectionTable = reportTable.NewRow();
                                    collectionTable["Mailbox Name"] = accountname;
                                    collectionTable["Email Address"] = email;
                                    collectionTable["AccountType"] = acctype;
                                    collectionTable["Direction"] = direction;
                                    collectionTable["Total Mail Count"] = mailcount;
                                    collectionTable["SessionIndex"] = sessionIndex;
                                    collectionTable["CurrentDate"] = insertDateTime;
                                    reportTable.Rows.Add(collectionTable);
                                    // Each row is inserted as soon as it is built. A failed insert
                                    // is logged inside WritetoDatabase and does not stop the loop.
                                    WritetoDatabase(collectionTable, SqlConnection, OleDbConnection, SqliteConnection, reportTable);
                                }
                            }
                            catch (System.Exception ce)
                            {

                                // A missing property (null Value) or a bad count on one object
                                // lands here. The error is logged and the loop moves on to the
                                // next object.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxStatistics", ce.Message);
                            }
                        }

                    }
                }
                catch (System.Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMailboxStatistics", ex.Message);
                }

            }
            catch (System.Exception ex)
            {
                // Outermost guard for this report. Any rows already inserted stay in the database.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "TopSendersReceiversbyMailCountReport()", ex.Message);
            }

        }


        #region User Growth
        /// <summary>
        /// This method will give results in dtaatable .
        /// </summary>
        public void AnalyticsUserGrowthReport(string UserName, string Password, System.Management.Automation.Runspaces.Runspace runspace, SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection, string reporttype, bool blnSharedMailbox)
        {
            try
            {
                // Shared field read by WritetoDatabase; every reporttype writes into this one
                // table and is told apart by the Type column.
                reportTableName = "tblAnalyticsGrowthReport";
                string commandString = string.Empty;
                if (Valuestore.DBType == Database_Type.Microsoft_Access)
                {
                    commandString = "create table  " + reportTableName + "([Display Name] LONGTEXT, [Email Address] LONGTEXT, [Type] LONGTEXT, [Created Date] datetime, [SessionIndex] integer, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    commandString = "create table  " + reportTableName + "([Display Name] nvarchar(max), [Email Address] nvarchar(max), [Type] nvarchar(max), [Created Date] datetime, [SessionIndex] int, [CurrentDate] datetime)";
                }
                else if (Valuestore.DBType == Database_Type.SQLite)
                {
                    commandString = "create table  " + reportTableName + "([Display Name] nvarchar, [Email Address] nvarchar, [Type] nvarchar, [Created Date] datetime, [SessionIndex] int, [CurrentDate] datetime)";
                }

                CheckAndCreateDatabaseTables(SqlConnection, OleDbConnection, SqliteConnection, commandString, reportTableName, Valuestore.DBType);
                // Created Date and CurrentDate are typed DateTime, so WritetoDatabase reformats
                // them and sends them as date parameters. The other columns are untyped, which
                // makes them strings, and they go as text parameters.
                reportTable = new DataTable();
                reportTable.Columns.Add("Display Name");
                reportTable.Columns.Add("Email Address");
                reportTable.Columns.Add("Type");
                reportTable.Columns.Add("Created Date", typeof(DateTime));
                reportTable.Columns.Add("SessionIndex");
                reportTable.Columns.Add("CurrentDate", typeof(DateTime));
                DataRow collectionTable;
                // Taken once, so all rows of one call share a single CurrentDate.
                DateTime dtCurrentDateTime = DateTime.Now;
                string report = string.Empty;

                SecureString securetext = new SecureString();
                // A null Password makes this loop throw. The outer catch then logs it, and nothing
                // is fetched or written.
                foreach (char c in Password)
                {
                    securetext.AppendChar(c);
                }
                PSCredential credentials = new PSCredential(UserName, securetext);
                string CmdLet = string.Empty;
                // Maps reporttype to the Type label stored in each row and to the cmdlet to page
                // through. An unrecognised reporttype leaves both report and CmdLet empty.
                if (reporttype == "usergrowth")
                {
                    report = "USER";
                    CmdLet = "Get-User -ResultSize Unlimited";
                }
                else if (reporttype == "groupgrowth")
                {
                    report = "GROUP";
                    CmdLet = "Get-Group -ResultSize Unlimited";
                }
                else if (reporttype == "distgroupgrowth" || reporttype == "secgroupgrowth")
                {
                    if (reporttype == "distgroupgrowth")
                    {
                        report = "DISTRIBUTION GROUP";
                    }
                    else
                    {
                        report = "SECURITY GROUP";
                    }
                    // Distribution and security groups are fetched with the same cmdlet; they are
                    // told apart later by RecipientTypeDetails.
                    CmdLet = "Get-DistributionGroup -ResultSize Unlimited";
                }
                else if (reporttype == "mailboxgrowth" || reporttype == "sharedmailboxgrowth")
                {
                    // When blnSharedMailbox is true, it takes priority over which of the two
                    // mailbox report types was asked for, and both kinds of mailbox are kept.
                    if (blnSharedMailbox == true)
                    {
                        report = "MAILBOX AND SHARED";
                    }
                    else if (reporttype == "mailboxgrowth")
                    {
                        report = "MAILBOX";
                    }
                    else if (reporttype == "sharedmailboxgrowth")
                    {
                        report = "SHARED MAILBOX";
                    }
                    CmdLet = "Get-Mailbox -ResultSize Unlimited";
                }
                else if (reporttype == "publicfoldergrowth")
                {
                    report = "PUBLIC FOLDER";
                    CmdLet = "Get-MailPublicFolder -ResultSize Unlimited";
                }

                // Pages are fetched 100 at a time. The first pass skips 0 and each later pass
                // skips 100 more. The loop ends only when a page comes back empty. With 250
                // mailboxes, the passes skip 0, 100 and 200 and return 100, 100 and 50; the pass
                // at 300 returns 0 and stops the loop.
                int first = 0;
                bool modify = false;
                bool end = true;
                while (end == true)
                {
                    string cmdText = string.Empty;
                    if (modify == false)
                    {
                        modify = true;
                        first = 0;
                    }
                    else { first = first + 100; }
                    // For example, "Get-Mailbox -ResultSize Unlimited | Select-Object -Skip 200
                    // -First 100".
                    cmdText = string.Format("{0} | Select-Object -Skip {1} -First 100", CmdLet, first);
                    System.Management.Automation.PowerShell PowerShellInstance1 = System.Management.Automation.PowerShell.Create().AddScript(cmdText.ToString());
                    // The runspace is used as given. Unlike the top-senders report, its state is
                    // not checked or reopened here, so an exception from Invoke goes to the outer
                    // catch and ends the whole report.
                    PowerShellInstance1.Runspace = runspace;
                    Collection<PSObject> psOutput1 = new Collection<PSObject>();
                    psOutput1 = PowerShellInstance1.Invoke();
                    // An empty page stops the loop once this pass finishes; the rows of a
                    // non-empty page are still processed below.
                    if (psOutput1.Count == 0)
                    {
                        end = false;
                    }
                    PowerShellInstance1.Dispose();
                    if (psOutput1 != null && psOutput1.Count > 0)
                    {
                        foreach (PSObject _psobject in psOutput1)
                        {
                            try
                            {
                                // A row skipped by continue below is created but never added or
                                // written, so it leaves no trace in the table.
                                collectionTable = reportTable.NewRow();
                                collectionTable["Display Name"] = _psobject.Properties["DisplayName"].Value.ToString();

                                // Each report type keeps only matching objects and takes the
                                // e-mail address from a different property. User reports drop the
                                // discovery mailbox by its display name.
                                if (report.ToUpper() == "USER")
                                {
                                    if (_psobject.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox")
                                        collectionTable["Email Address"] = _psobject.Properties["UserPrincipalName"].Value.ToString();
                                    else
                                        continue;
                                }
                                else if (report.ToUpper() == "GROUP")
                                {
                                    // GROUP filters on RecipientType, while the two kinds of
                                    // distribution report below filter on RecipientTypeDetails.
                                    if (_psobject.Properties["RecipientType"].Value.ToString() == "MailUniversalDistributionGroup")
                                        collectionTable["Email Address"] = _psobject.Properties["WindowsEmailAddress"].Value.ToString();
                                    else continue;
                                }
                                else if (report.ToUpper() == "DISTRIBUTION GROUP")
                                {
                                    if (_psobject.Properties["RecipientTypeDetails"].Value.ToString() == "MailUniversalDistributionGroup")
                                        collectionTable["Email Address"] = _psobject.Properties["WindowsEmailAddress"].Value.ToString();
                                    else continue;
                                }
                                else if (report.ToUpper() == "SECURITY GROUP")
                                {
                                    if (_psobject.Properties["RecipientTypeDetails"].Value.ToString() == "MailUniversalSecurityGroup")
                                        collectionTable["Email Address"] = _psobject.Properties["WindowsEmailAddress"].Value.ToString();
                                    else continue;
                                }
                                else if (report.ToUpper() == "MAILBOX")
                                {
                                    string isShared = _psobject.Properties["IsShared"].Value.ToString();
                                    string displayName = _psobject.Properties["DisplayName"].Value.ToString();
                                    // Keeps only non-shared mailboxes, comparing IsShared as text
                                    // without regard to case, and drops the discovery mailbox.
                                    if (isShared.ToLower() == "false" && displayName != "Discovery Search Mailbox")
                                        collectionTable["Email Address"] = _psobject.Properties["UserPrincipalName"].Value.ToString();
                                    else continue;
                                }
                                else if (report.ToUpper() == "SHARED MAILBOX")
                                {
                                    string isShared = _psobject.Properties["IsShared"].Value.ToString();
                                    string displayName = _psobject.Properties["DisplayName"].Value.ToString();
                                    // Keeps only shared mailboxes; the display name is read but
                                    // plays no part in the filter.
                                    if (isShared.ToLower() == "true")
                                        collectionTable["Email Address"] = _psobject.Properties["UserPrincipalName"].Value.ToString();
                                    else continue;
                                }
                                else if (report.ToUpper() == "MAILBOX AND SHARED")
                                {
                                    string isShared = _psobject.Properties["IsShared"].Value.ToString();
                                    string displayName = _psobject.Properties["DisplayName"].Value.ToString();
                                    // Keeps every mailbox, shared or not, except the discovery
                                    // mailbox.
                                    if (displayName != "Discovery Search Mailbox")
                                        collectionTable["Email Address"] = _psobject.Properties["UserPrincipalName"].Value.ToString();
                                    else continue;
                                }
                                else if (report.ToUpper() == "PUBLIC FOLDER")
                                {
                                    // Public folders are never filtered.
                                    collectionTable["Email Address"] = _psobject.Properties["WindowsEmailAddress"].Value.ToString();
                                }
                                // The stored Type is the report label, so one table can hold rows
                                // from every reporttype.
                                collectionTable["Type"] = report;



                                // WhenCreated is stored as returned into a DateTime column. A
                                // value the column cannot take throws, and the row is logged and
                                // skipped.
                                collectionTable["Created Date"] = _psobject.Properties["WhenCreated"].Value;
                                collectionTable["SessionIndex"] = sessionIndex;
                                collectionTable["CurrentDate"] = dtCurrentDateTime;
                                reportTable.Rows.Add(collectionTable);
                                // Inserted at once; insert failures are handled inside
                                // WritetoDatabase.
                                WritetoDatabase(collectionTable, SqlConnection, OleDbConnection, SqliteConnection, reportTable);

                            }
                            catch (System.Exception ce)
                            {

                                // Covers a missing property (null Value) or a bad date on one
                                // object. That row is skipped and paging carries on.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AnalyticsUserGrowthReport", ce.Message);
                            }
                        }

                    }
                }
            }
            catch (Exception cex)
            {
                // Reached by a failed page Invoke or a bad Password. Paging stops, and rows
                // written so far stay in the table.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AnalyticsUserGrowthReport", cex.Message);
            }
        }

        #endregion
        #endregion

        #endregion

        #endregion

        #region common functions
        /// <summary>
        /// Creates CurrentTableName with CommandText if it does not exist, then sets the shared
        /// sessionIndex. A new table starts at 1; an existing one reads its next index through
        /// GetSessionIndex, which for some report names uses a fixed summary table. Errors are
        /// logged and added once to Valuestore.errorMessages.
        /// </summary>
        public void CheckAndCreateDatabaseTables(SqlConnection SqlConnection, OleDbConnection OleDbConnection, SQLiteConnection SqliteConnection, string CommandText, string CurrentTableName, short DBType)
        {
            try
            {
                string databaseName = Common.GetReportDataBaseName(Valuestore.TenantName);

                // When all three connections are null, nothing is checked or created and
                // sessionIndex is left as it was.
                if (SqlConnection != null || OleDbConnection != null || SqliteConnection != null)
                {

                    if (Common.DoesTableExistInDatabase(CurrentTableName, SqlConnection, OleDbConnection, SqliteConnection, DBType) == false)
                    {
                        // DBType 0 uses the OleDb connection, 1 the SqlClient connection, and any
                        // other value the SQLite connection. A null connection for the chosen type
                        // throws and ends in the catch below.
                        if (DBType == 0)
                        {
                            if (OleDbConnection.State == ConnectionState.Closed)
                                OleDbConnection.Open();
                            if (OleDbConnection.State == ConnectionState.Open)
                            {
                                OleDbCommand sqlCommand1 = new OleDbCommand();
                                sqlCommand1.Connection = OleDbConnection;
                                sqlCommand1.CommandText = CommandText;
                                sqlCommand1.ExecuteNonQuery();
                                sqlCommand1.Dispose();
                                // The connection is closed after the CREATE, so later steps that
                                // need it open have to reopen it.
                                OleDbConnection.Close();
                            }
                        }
                        else if (DBType == 1)
                        {
                            if (SqlConnection.State == ConnectionState.Closed)
                                SqlConnection.Open();
                            if (SqlConnection.State == ConnectionState.Open)
                            {
                                SqlCommand sqlCommand1 = new SqlCommand();
                                sqlCommand1.Connection = SqlConnection;
                                sqlCommand1.CommandText = CommandText;
                                sqlCommand1.ExecuteNonQuery();
                                sqlCommand1.Dispose();
                                SqlConnection.Close();
                            }
                        }
                        else
                        {
                            if (SqliteConnection.State == ConnectionState.Closed)
                                SqliteConnection.Open();
                            if (SqliteConnection.State == ConnectionState.Open)
                            {
                                SQLiteCommand sqlCommand2 = new SQLiteCommand();
                                sqlCommand2.Connection = SqliteConnection;
                                sqlCommand2.CommandText = CommandText;
                                sqlCommand2.ExecuteNonQuery();
                                sqlCommand2.Dispose();
                                SqliteConnection.Close();
                            }
                        }

                        // A table that was just created holds no sessions, so numbering starts at
                        // 1. Clearing blnSessionindex stops a later call in the generic branch
                        // from reading the index again.
                        sessionIndex = 1;
                        blnSessionindex = false;
                    }
                    else if (Valuestore.ReportName == "ResponseTimeSummaryDistributionGroup" || Valuestore.ReportName == "Response Time Summary for Distribution Group")
                    {
                        if (CurrentTableName == "TBL_DistributionMemberInboxMails_1" || CurrentTableName == "TBL_DisGroupSendAsUserSentMailsTable")
                        {
                            // These two tables keep their own numbering; every other table in this
                            // report follows the summary table.
                            GetSessionIndex(CurrentTableName, SqlConnection, OleDbConnection, SqliteConnection, DBType);
                        }
                        else
                        {
                            // The third connection argument here is reportOleDbConnection, not the OleDbConnection
                            // parameter.
                            GetSessionIndex("TBL_DistributionAnalytics_Summary_4", SqlConnection, reportOleDbConnection, SqliteConnection, DBType);
                        }
                        blnSessionindex = false;
                    }
                    else if (Valuestore.ReportName == "Response_Time_Shared_Mailbox_Summary" || Valuestore.ReportName == "Response Time Summary for Shared Mailbox")
                    {
                        // Every table of the shared-mailbox summary report takes its index from
                        // one fixed summary table.
                        GetSessionIndex("TBL_AnalyticsSummary_SharedMB_1", SqlConnection, OleDbConnection, SqliteConnection, DBType);

                        blnSessionindex = false;
                    }
                    else
                    {
                        // In the generic case the index is read only while blnSessionindex is
                        // true, then the flag is cleared. Later tables in the same run therefore
                        // reuse the index already read.
                        if (blnSessionindex == true && (Valuestore.ReportName == "Resp_Time_Summary" || Valuestore.ReportName == "ResponseTimeformailsfromExternalusers"))
                        {
                            GetSessionIndex("TBL_InboxConversation_Analytics_7", SqlConnection, OleDbConnection, SqliteConnection, DBType);

                            blnSessionindex = false;
                        }
                        else if (blnSessionindex == true)
                        {
                            GetSessionIndex(CurrentTableName, SqlConnection, OleDbConnection, SqliteConnection, DBType);
                            blnSessionindex = false;
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                // The message is added to the shared error list only if an identical one is not
                // already there.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckAndCreateDatabaseTables", ex.Message);
                if (!MailSuite.Support.Valuestore.errorMessages.Contains(ex.Message.ToString()))
                {
                    MailSuite.Support.Valuestore.errorMessages.Add(ex.Message);
                }
            }
        }

        /// <summary>
        /// Inserts one row into the table named by reportTableName, listing columns in the order of
        /// dtTable.Columns. collectionTable must belong to, or match, dtTable's schema. Failures
        /// are logged and added to Valuestore.errorMessages once per distinct message, and are
        /// never rethrown, so the caller carries on with the next row.
        /// </summary>
        public void WritetoDatabase(DataRow collectionTable, SqlConnection sqlConnection, OleDbConnection oleDbConnection, SQLiteConnection SqliteConnection, DataTable dtTable)
        {
            string databaseName = Common.GetReportDataBaseName(Valuestore.TenantName);
            // For this report id the target table comes from Valuestore.CurrentTable rather than
            // the table last set up by the caller. The change to reportTableName stays in place for later
            // writes.
            if (Valuestore.ReportId == "lbiRoomTopUsers")
            {
                reportTableName = Valuestore.CurrentTable;
            }
            try
            {
                // Only Microsoft_SQL writes through SqlConnection. Any other DBType takes the else
                // branch and writes through SqliteConnection.
                if (Valuestore.DBType == Database_Type.Microsoft_SQL)
                {

                    try
                    {
                        // A failed Open is swallowed here; the later ExecuteNonQuery then throws,
                        // and that error is logged.
                        if (sqlConnection.State == ConnectionState.Closed)
                            sqlConnection.Open();
                    }
                    catch { }
                    try
                    {
                        // Builds "INSERT INTO [table] ([col1], [col2]) VALUES (...)". Column names
                        // are taken from dtTable in order, and values are taken from
                        // collectionTable by the same names.
                        StringBuilder insertString = new StringBuilder();
                        insertString.Append(string.Format("INSERT INTO [{0}] ", reportTableName));
                        insertString.Append("(");

                        foreach (DataColumn dc in dtTable.Columns)
                        {
                            try
                            {
                                insertString.Append(string.Format("[{0}], ", dc.ColumnName));
                            }
                            catch (System.Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase", ex.Message);
                                if (!MailSuite.Support.Valuestore.errorMessages.Contains(ex.Message.ToString()))
                                {
                                    MailSuite.Support.Valuestore.errorMessages.Add(ex.Message);
                                }
                            }
                        }
                        // Each name is followed by ", ". Removing the character two from the end
                        // drops only the last comma. "[a], [b], " becomes "[a], [b] ", and the
                        // stray space before ")" is harmless.
                        insertString.Remove(insertString.Length - 2, 1);
                        insertString.Append(")");
                        insertString.Append(" VALUES (");
                        List<SqlParameter> insertParameters = new List<SqlParameter>();
                        foreach (DataColumn dc in dtTable.Columns)
                        {
                            // Every cell is read as text first. An empty string, which includes
                            // DBNull, becomes null and is sent as DBNull.Value for string columns.
                            string FinalValue = collectionTable[dc.ColumnName].ToString();
                            if (FinalValue == "")
                                FinalValue = null;
                            if (dc.DataType == typeof(string))
                            {
                                // Parameter names come from the running parameter count, so only
                                // parameterised columns use numbers. For columns string, int,
                                // string, the names are @p0 and @p1, and the int is written inline
                                // between them.
                                string parameterName = "@p" + insertParameters.Count;
                                insertParameters.Add(new SqlParameter(parameterName, (object)FinalValue ?? DBNull.Value));
                                insertString.Append(string.Format("{0}, ", parameterName));
                                continue;
                            }
                            if (dc.DataType.FullName == "System.DateTime")
                            {
                                // Reads the value in the current culture and rewrites it as
                                // MM/dd/yyyy HH:mm:ss. A null value (an empty cell) comes out as
                                // DateTime.MinValue from Convert.ToDateTime, and an unreadable one
                                // throws, so the row is not written.
                                FinalValue = Convert.ToDateTime(FinalValue, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            // The third argument, 1 here and 2 in the SQLite branch, is passed to
                            // the conversion helper for this database type.
                            var value = Common.ConvertValueToDbtype(FinalValue, dc.DataType.FullName, 1);
                            if (dc.DataType.FullName == "System.DateTime")
                            {
                                // A date is a text literal: it goes in as a parameter, as the strings do.
                                string dateParameter = "@p" + insertParameters.Count;
                                insertParameters.Add(new SqlParameter(dateParameter, value));
                                insertString.Append(string.Format("{0}, ", dateParameter));
                                continue;
                            }
                            // Columns that are neither string nor DateTime, such as the int mail
                            // count, are written into the SQL text as formatted by string.Format.
                            // A count of 42 appears as "42".
                            insertString.Append(string.Format("{0}, ", value));
                        }
                        insertString.Remove(insertString.Length - 2, 1);
                        var commandstring = insertString.Append(")").ToString();
                        // Collapses doubled brackets in the statement text. A table name already
                        // given as "[tblX]" would otherwise become "[[tblX]]". Parameter values
                        // are not part of this text, so they are not changed.
                        if (commandstring.ToLower().Contains("[["))
                        {
                            commandstring = commandstring.Replace("[[", "[");
                        }
                        if (commandstring.ToLower().Contains("]]"))
                        {
                            commandstring = commandstring.Replace("]]", "]");
                        }
                        // The connection is left open after the insert, so the next row's write
                        // finds it already open.
                        SqlCommand insertorderDetails = new SqlCommand(commandstring, sqlConnection);
                        insertorderDetails.Parameters.AddRange(insertParameters.ToArray());
                        insertorderDetails.ExecuteNonQuery();
                    }
                    catch (System.Exception ex)
                    {
                        // A failed row is logged and recorded once per distinct message, and the
                        // caller goes on to the next row.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "writetodatabase", ex.Message);
                        if (!MailSuite.Support.Valuestore.errorMessages.Contains(ex.Message.ToString()))
                        {
                            MailSuite.Support.Valuestore.errorMessages.Add(ex.Message);
                        }
                    }
                }
                else
                {

                    try
                    {
                        // This branch builds the statement in the same way as the SQL Server one,
                        // with SQLite parameters.
                        StringBuilder insertString = new StringBuilder();
                        insertString.Append(string.Format("INSERT INTO [{0}] ", reportTableName));
                        insertString.Append("(");

                        foreach (DataColumn dc in dtTable.Columns)
                        {
                            try
                            {
                                insertString.Append(string.Format("[{0}], ", dc.ColumnName));
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase", ex.Message);
                                if (!MailSuite.Support.Valuestore.errorMessages.Contains(ex.Message.ToString()))
                                {
                                    MailSuite.Support.Valuestore.errorMessages.Add(ex.Message);
                                }
                            }
                        }
                        insertString.Remove(insertString.Length - 2, 1);
                        insertString.Append(")");
                        insertString.Append(" VALUES (");
                        List<SQLiteParameter> insertParameters = new List<SQLiteParameter>();
                        foreach (DataColumn dc in dtTable.Columns)
                        {
                            string FinalValue = collectionTable[dc.ColumnName].ToString();
                            if (FinalValue == "")
                                FinalValue = null;
                            if (dc.DataType == typeof(string))
                            {
                                string parameterName = "@p" + insertParameters.Count;
                                insertParameters.Add(new SQLiteParameter(parameterName, (object)FinalValue ?? DBNull.Value));
                                insertString.Append(string.Format("{0}, ", parameterName));
                                continue;
                            }
                            if (dc.DataType.FullName == "System.DateTime")
                            {
                                FinalValue = Convert.ToDateTime(FinalValue, CultureInfo.CurrentCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            }
                            var value = Common.ConvertValueToDbtype(FinalValue, dc.DataType.FullName, 2);
                            if (dc.DataType.FullName == "System.DateTime")
                            {
                                // A date is a text literal: it goes in as a parameter, as the strings do.
                                string dateParameter = "@p" + insertParameters.Count;
                                insertParameters.Add(new SQLiteParameter(dateParameter, value));
                                insertString.Append(string.Format("{0}, ", dateParameter));
                                continue;
                            }
                            insertString.Append(string.Format("{0}, ", value));
                        }
                        insertString.Remove(insertString.Length - 2, 1);
                        var commandstring = insertString.Append(")").ToString();
                        if (commandstring.ToLower().Contains("[["))
                        {
                            commandstring = commandstring.Replace("[[", "[");
                        }
                        if (commandstring.ToLower().Contains("]]"))
                        {
                            commandstring = commandstring.Replace("]]", "]");
                        }

                        // The connection is opened here only if it is Closed, and it is left open
                        // afterwards.
                        if (SqliteConnection.State == ConnectionState.Closed)
                            SqliteConnection.Open();
                        SQLiteCommand insertorderDetails = new SQLiteCommand(commandstring, SqliteConnection);
                        insertorderDetails.Parameters.AddRange(insertParameters.ToArray());
                        insertorderDetails.ExecuteNonQuery();
                    }
                    catch (System.Exception ex)
                    {
                        // As in the SQL Server branch, the error is logged, recorded once per
                        // distinct message, and not rethrown.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "writetodatabase", ex.Message);
                        if (!MailSuite.Support.Valuestore.errorMessages.Contains(ex.Message.ToString()))
                        {
                            MailSuite.Support.Valuestore.errorMessages.Add(ex.Message);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WritetoDatabase", ex.Message);
                if (!MailSuite.Support.Valuestore.errorMessages.Contains(ex.Message.ToString()))
                {
                    MailSuite.Support.Valuestore.errorMessages.Add(ex.Message);
                }
            }
        }
        /// <summary>
        /// Sets the static sessionIndex to one more than the largest SessionIndex in
        /// CurrentTableName, or to 1 if it cannot be read. It also sets the static
        /// dateCollectionTime to the largest CurrentDate. Both are static, so every instance shares
        /// them. Connections are used in whatever state they are passed in and are not opened here.
        /// </summary>
        public static void GetSessionIndex(string CurrentTableName, SqlConnection sqlCOnnection, OleDbConnection oledbconn, SQLiteConnection SqliteConnection, short dbType)
        {
            try
            {
                // Reset first, so any failed read below leaves 1, which is also the value for an
                // empty table, where MAX gives DBNull and the cast throws.
                sessionIndex = 1;
                if (dbType == 0)
                {
                    using (OleDbCommand getMaxSesionIndex = new OleDbCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", CurrentTableName), oledbconn))
                    {
                        try
                        {
                            // For example, a stored maximum of 4 gives sessionIndex 5 for the new
                            // run.
                            sessionIndex = (int)getMaxSesionIndex.ExecuteScalar();
                            sessionIndex++;
                        }
                        catch (System.Exception e)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "GetSessionIndex", e.Message);
                        }
                    }

                    //CollectionDateTime
                    using (OleDbCommand getMaxSesionIndexed = new OleDbCommand(string.Format("SELECT Max([CurrentDate]) FROM [{0}]", CurrentTableName), oledbconn))
                    {
                        try
                        {
                            // On failure, dateCollectionTime keeps whatever value it held before,
                            // because it is not reset at the start.
                            dateCollectionTime = (DateTime)getMaxSesionIndexed.ExecuteScalar();

                        }
                        catch (System.Exception e)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "GetSessionIndex", e.Message);
                        }
                    }
                }
                else if (dbType == 1)
                {
                    // SQL Server queries name the dbo schema. Failures in this branch are dropped
                    // without logging.
                    using (SqlCommand getMaxSesionIndex = new SqlCommand(string.Format("SELECT Max([SessionIndex]) FROM [dbo].[{0}]", CurrentTableName), sqlCOnnection))
                    {
                        try
                        {
                            sessionIndex = (int)(getMaxSesionIndex.ExecuteScalar());
                            sessionIndex++;
                        }
                        catch { }
                    }

                    //CollectionDateTime
                    using (SqlCommand getMaxSesionIndexed = new SqlCommand(string.Format("SELECT Max([CurrentDate]) FROM [dbo].[{0}]", CurrentTableName), sqlCOnnection))
                    {
                        try
                        {
                            dateCollectionTime = (DateTime)getMaxSesionIndexed.ExecuteScalar();

                        }
                        catch { }
                    }
                }
                else
                {
                    using (SQLiteCommand getMaxSesionIndex = new SQLiteCommand(string.Format("SELECT Max([SessionIndex]) FROM [{0}]", CurrentTableName), SqliteConnection))
                    {
                        try
                        {
                            // SQLite may return the value as another numeric type, so it is read
                            // through its text form. DBNull gives an empty string, and int.Parse
                            // then throws and leaves sessionIndex at 1.
                            sessionIndex = int.Parse(getMaxSesionIndex.ExecuteScalar().ToString());
                            sessionIndex++;
                        }
                        catch { }
                    }

                    //CollectionDateTime
                    using (SQLiteCommand getMaxSesionIndexed = new SQLiteCommand(string.Format("SELECT Max([CurrentDate]) FROM [{0}]", CurrentTableName), SqliteConnection))
                    {
                        try
                        {
                            // Parsed from text in the current culture. An empty table or an
                            // unreadable value leaves dateCollectionTime unchanged.
                            dateCollectionTime = DateTime.Parse(getMaxSesionIndexed.ExecuteScalar().ToString());
                        }
                        catch { }
                    }
                }

            }
            catch (System.Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSessionIndex()", ex.Message);
            }
        }
        #endregion
    }
}
