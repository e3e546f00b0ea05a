/*
 * Prepares an empty table for one report in the program's database and then runs the collector
 * that fills it, with both chosen by the CategoryName and ReportName properties that the caller
 * sets beforehand. CollectResultantData first calls CheckandCreateDBandTable. That method creates
 * the database if it is missing, drops any table left by an earlier run of the same report, and
 * calls CreateTable. Only then is a collector object built, given the same database, category,
 * report and server values, and told to collect. CreateTable asks DataBaseTables which backend is
 * in use and issues either SQLite or SQL Server CREATE TABLE text, so each report has two parallel
 * schemas here. All three methods catch every exception and write only its message to the error
 * log, so no failure reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.IO;
using Microsoft.Exchange.WebServices.Data;
using O365Planning.Common;
using System.DirectoryServices;
using System.Data;
using System.Data.SQLite;
using Pelvera.Office.Application.Logging;


namespace O365Planning.Collection
{
    /// <summary>
    /// Holds no connection and no collected data of its own. Each call builds fresh DataBaseTables
    /// and collector objects from the current property values, so every property a report needs
    /// must be set before any method is called.
    /// </summary>
    public class DelegateReportCollection
    {
        /// <summary>
        /// Passed as the first argument of every log entry written by the catch blocks below, so
        /// log lines from this class can be found under this value.
        /// </summary>
        private string ClassName = "DelegateReportCollection";

        #region private variable
        private bool mResizeImage = false;
        private bool mDownloadPhoto = false;
        #endregion


        #region public variable
        /// <summary>
        /// Selects the report within its category and is also the name of the table that is
        /// checked, dropped and created for it. Outlook_Usage is the exception: it maps to six
        /// tables with other names.
        /// </summary>
        public string ReportName { get; set; }
        /// <summary>
        /// Copied to the collector unchanged; nothing in this class reads it.
        /// </summary>
        public string ReportText { get; set; }
        /// <summary>
        /// Handed to every collector; this class does not use it otherwise.
        /// </summary>
        public string SelectedServerFQDN { get; set; }
        /// <summary>
        /// Chooses the collector class in CollectResultantData and the group of schemas in
        /// CreateTable. The comparisons are ordinal and case-sensitive, so a value such as
        /// "mailbox_report" matches no branch at all.
        /// </summary>
        public string CategoryName { get; set; }
        public string CategoryText { get; set; }
        /// <summary>
        /// Database identifier passed to every DataBaseTables call here and to each collector, so
        /// table preparation and collection work on the same database only if nothing changes it
        /// between the two steps.
        /// </summary>
        public string DBName { get; set; }
        /// <summary>
        /// Lookback window in days. It is read only for the Inactive_or_Dormant_Mailboxes and
        /// Unused_PublicFolders reports, where it becomes a cutoff time; every other report ignores
        /// it.
        /// </summary>
        public Int32 TotalNumberofDays { get; set; }
        public StatusUpdater objStatusUpdater = new StatusUpdater();
        #endregion

        /// <summary>
        /// Entry point for one report run. getpolicy and gpotype are only forwarded, and only for
        /// the GrouppolicyPermission report; every other path ignores them, so they can stay null
        /// there.
        /// </summary>
        public void CollectResultantData(List<string> getpolicy = null,Dictionary<string,string> gpotype=null)
        {
            // One try block covers both table preparation and collection, so an exception from any
            // collector ends the run and is logged instead of being thrown to the caller.
            try
            {
                // Runs first so that the report's table exists and is empty before a collector
                // writes to it. It catches its own errors, so the collection below still runs even
                // if preparation failed.
                CheckandCreateDBandTable();
                // The chain tests CategoryName with exact string equality. A category that matches
                // none of the branches only has its table prepared, and no data is collected for
                // it.
                if (CategoryName == "Active_Directory_Analysis")
                {
                    // Every branch follows the same pattern: build the collector, copy DBName,
                    // category, report and server values, then call CollectData. The table step
                    // above used this object's DBName and ReportName, so a collector must receive
                    // those same values to write where the table was prepared.
                    Active_Directory_Analysis objADAnalysis = new Active_Directory_Analysis();
                    objADAnalysis.DBName = this.DBName;
                    objADAnalysis.CategoryName = this.CategoryName; objADAnalysis.CategoryText = this.CategoryText;
                    objADAnalysis.ReportName = this.ReportName; objADAnalysis.ReportText = this.ReportText;
                    objADAnalysis.SelectedServerFQDN = this.SelectedServerFQDN;
                    // Called only after every property is set, because this CollectData takes no
                    // arguments and relies only on the collector's properties.
                    objADAnalysis.CollectData();
                }
                else if (CategoryName == "Permission_Report")
                {
                    // Same sequence as the directory branch, applied to permission reports; no
                    // cutoff time is passed.
                    Permission_Report objPermission = new Permission_Report();
                    objPermission.DBName = this.DBName;
                    objPermission.CategoryName = this.CategoryName;
                    objPermission.CategoryText = this.CategoryText;
                    objPermission.ReportName = this.ReportName; objPermission.ReportText = this.ReportText;
                    objPermission.SelectedServerFQDN = this.SelectedServerFQDN;
                    objPermission.CollectData();
                }
                else if (CategoryName == "Exchange_Settings")
                {
                    // Same sequence for Exchange configuration reports; TotalNumberofDays is not
                    // passed to this collector.
                    Exchange_Settings objExchangeSettings = new Exchange_Settings();
                    objExchangeSettings.DBName = this.DBName;
                    objExchangeSettings.CategoryName = this.CategoryName;
                    objExchangeSettings.CategoryText = this.CategoryText;
                    objExchangeSettings.ReportName = this.ReportName; objExchangeSettings.ReportText = this.ReportText;
                    objExchangeSettings.SelectedServerFQDN = this.SelectedServerFQDN;
                    objExchangeSettings.CollectData();
                }
                else if (CategoryName == "Mailbox_Report")
                {
                    // Mailbox reports use the same pattern and add a cutoff for one report only.
                    Mailbox_Report objMbxReport = new Mailbox_Report();
                    objMbxReport.DBName = this.DBName;
                    objMbxReport.CategoryName = this.CategoryName;
                    objMbxReport.CategoryText = this.CategoryText;
                    objMbxReport.ReportName = this.ReportName; objMbxReport.ReportText = this.ReportText;
                    objMbxReport.SelectedServerFQDN = this.SelectedServerFQDN;
                    // Only this mailbox report receives a cutoff; for other mailbox reports, this
                    // class leaves NoOfDays unset.
                    if (ReportName == "Inactive_or_Dormant_Mailboxes")
                    {
                        // NoOfDays receives a point in time, not a count: the current local time
                        // moved back by TotalNumberofDays days. With TotalNumberofDays = 30, the
                        // cutoff is exactly 30 days before now. A value of 0 gives the current
                        // moment, and a negative value puts the cutoff in the future.
                        objMbxReport.NoOfDays = DateTime.Now.AddDays(TotalNumberofDays * -1);
                    }
                    // Runs after NoOfDays is assigned, so the cutoff must be set before this line
                    // for the dormant-mailbox report to see it.
                    objMbxReport.CollectData();
                }
                else if (CategoryName == "PublicFolder_Analysis")
                {
                    // Reached through the GroupPolicyReports namespace qualifier even though this
                    // branch handles public-folder reports; the qualifier is what locates the
                    // type.
                    GroupPolicyReports.PublicFolderCollector objPublicFolder = new GroupPolicyReports.PublicFolderCollector();
                    objPublicFolder.DBName = this.DBName;
                    objPublicFolder.CategoryName = this.CategoryName;
                    objPublicFolder.CategoryText = this.CategoryText;
                    objPublicFolder.ReportName = this.ReportName; objPublicFolder.ReportText = this.ReportText;
                    objPublicFolder.SelectedServerFQDN = this.SelectedServerFQDN;
                    // As with dormant mailboxes, only this public-folder report receives a cutoff.
                    if (ReportName == "Unused_PublicFolders")
                    {
                        // Same arithmetic as the dormant-mailbox case: with TotalNumberofDays =
                        // 180, CollectdateGreaterThan becomes the current local time minus 180
                        // days, as a DateTime.
                        objPublicFolder.CollectdateGreaterThan = DateTime.Now.AddDays(TotalNumberofDays * -1);
                    }
                    objPublicFolder.CollectData();
                }
                else if (CategoryName=="Group_Policy")
                {
                    // This collector's CollectData takes two arguments, unlike the other
                    // collectors, so the report name decides what is passed in.
                    GroupPolicyReports.GroupPolicyReport objExchange = new GroupPolicyReports.GroupPolicyReport();
                    objExchange.DBName = this.DBName;
                    objExchange.CategoryName = this.CategoryName;
                    objExchange.CategoryText = this.CategoryText;
                    objExchange.ReportName = this.ReportName; objExchange.ReportText = this.ReportText;
                    objExchange.SelectedServerFQDN = this.SelectedServerFQDN;
                    // Any other report name in Group_Policy creates and configures the collector
                    // but never calls CollectData, even though the table step above has already
                    // run for it.
                    if(this.ReportName=="ListofGroupPolicy")
                    {
                        // The plain list of policies is collected with both arguments null,
                        // whatever the caller supplied to this method.
                        objExchange.CollectData(null, null);
                    }
                    else if(this.ReportName == "GrouppolicyPermission")
                    {
                        // Forwards the caller's list and dictionary unchanged; what they must
                        // contain is decided inside GroupPolicyReport, not here.
                        objExchange.CollectData(getpolicy,gpotype);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only the exception message, without stack trace or inner exceptions, and
                // returns normally, so the caller cannot tell a failed run from a successful one.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CollectResultantData", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Ensures the database exists and that the report starts from a freshly created, empty
        /// table. When no exception occurs, every path through this method ends in exactly one call
        /// to CreateTable.
        /// </summary>
        public void CheckandCreateDBandTable()
        {
            try
            {
                // A new helper object is built on each call; this class keeps no connection or
                // handle between calls.
                DataBaseTables objDatabase = new DataBaseTables();
                // Existing database: the report's table is dropped if present and then recreated.
                // Missing database: the database is created first, then its table.
                if (objDatabase.CheckDBExists(DBName))
                {
                    // A table named after the report means an earlier run left rows behind. It is
                    // dropped and rebuilt so the new run starts with no rows and with the schema
                    // CreateTable defines now.
                    if (objDatabase.CheckTableExists(DBName, this.ReportName))
                    {
                        objDatabase.deleteTable(DBName, this.ReportName);
                        CreateTable();
                    }
                    else
                    {
                        // Outlook_Usage never creates a table under its own name, so the check
                        // above never matches it. Instead, the presence of
                        // Shared_Mailbox_Settings, the first of its six tables, decides whether
                        // the previous set has to be dropped.
                        if (ReportName == "Outlook_Usage")
                        {
                            if (objDatabase.CheckTableExists(DBName, "Shared_Mailbox_Settings"))
                            {
                                // All six tables are dropped together because the first one
                                // exists. This list has to stay in step with the six CREATE
                                // statements in CreateTable's Outlook_Usage branches, or a rerun
                                // would try to create a table that still exists.
                                objDatabase.deleteTable(DBName, "Shared_Mailbox_Settings");
                                objDatabase.deleteTable(DBName, "Shared_Mailbox_Usage");
                                objDatabase.deleteTable(DBName, "Calender_Info_Settings");
                                objDatabase.deleteTable(DBName, "Calender_Info_Usage");
                                objDatabase.deleteTable(DBName, "Public_Folder_Settings");
                                objDatabase.deleteTable(DBName, "Public_Folder_Usage");
                            }
                            // Recreates all six tables, whether or not the previous set was just
                            // dropped.
                            CreateTable();
                        }
                        else if (ReportName == "DNS_Settings_Report")
                        {
                            // These two tables are dropped only when DNS_Settings_Report itself is
                            // absent, and without first checking that they exist. If
                            // DNS_Settings_Report already exists, the earlier branch runs instead
                            // and these two are left as they are. Neither table is created
                            // anywhere in this class.
                            objDatabase.deleteTable(DBName, "Settings_Report");
                            objDatabase.deleteTable(DBName, "Server_Zone");
                            CreateTable();
                        }
                        else
                        {
                            // Any other report whose table is absent is simply created, with
                            // nothing dropped.
                            CreateTable();
                        }
                    }
                }
                else
                {
                    // A newly created database has no tables, so there is nothing to drop before
                    // creating the report's table.
                    objDatabase.CreateDB(DBName);
                    CreateTable();
                }
            }
            catch (Exception ex)
            {
                // Entries from this method are written under this label, not under the method's
                // own name, so search the log for the label.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CheckandCreteDB", ex.Message.ToString());
            }
        }

        /// <summary>
        /// Builds one CREATE TABLE statement for the current CategoryName and ReportName and runs
        /// it; for Outlook_Usage it runs six. This method only creates tables. Dropping an earlier
        /// copy is left to CheckandCreateDBandTable, which is why that method has to run first.
        /// </summary>
        public void CreateTable()
        {
            try
            {
                DataBaseTables objdatabase = new DataBaseTables();
                // The backend label reported by DataBaseTables. Only the two exact values tested
                // below lead to any statement being built or run; any other value leaves the
                // method without doing anything.
                string DBType = objdatabase.CheckDBType();
                // Set by the matching branch, then executed once after the chain, except for
                // Outlook_Usage.
                string oQuery = string.Empty;
                // The statements in this branch use SQLite syntax, such as COLLATE NOCASE and
                // loosely typed columns, in line with the System.Data.SQLite reference. The SQL
                // branch further down repeats every table with SQL Server types.
                if (DBType == "Application_Database")
                {
                    if (CategoryName == "Active_Directory_Analysis")
                    {
                        // CheckandCreateDBandTable looks up tables by ReportName, so the table
                        // name in each statement must equal the report name character for
                        // character.
                        if (ReportName == "List_of_Recipients")
                        {
                            // Square brackets quote identifiers in both SQLite and SQL Server,
                            // which is what allows column names containing spaces. In SQLite,
                            // nvarchar columns get TEXT affinity and DateTime columns get NUMERIC
                            // affinity. COLLATE NOCASE makes equality tests and sorting on those
                            // columns ignore the case of ASCII letters.
                            oQuery = "Create Table [List_of_Recipients] ([Name] nvarchar Collate NOCASE, [First Name] nvarchar Collate NOCASE, [Last Name] nvarchar Collate NOCASE, [User name] nvarchar Collate NOCASE, [Description] nvarchar Collate NOCASE, [Last Logon] DateTime, [Last Logoff] DateTime, [Location] nvarchar Collate NOCASE, [Home Phone] nvarchar Collate NOCASE, [Mobile Phone] nvarchar Collate NOCASE, [Street Address] nvarchar Collate NOCASE,[State] nvarchar Collate NOCASE, [When Created] DateTime, [When Changed] DateTime)";
                        }
                        else if (ReportName == "Lst_of_remote_Workers_like_to_use_Office365")
                        {
                            // SQLite ignores the length in Text(255) and gives Long columns
                            // NUMERIC affinity, since that type name contains none of INT, CHAR,
                            // TEXT, REAL or DOUB. These declarations neither truncate nor reject
                            // values.
                            oQuery = "Create Table [Lst_of_remote_Workers_like_to_use_Office365] ([Src] Text(255), [TargetHost] Text(255), [ReportName] Text(100), [ErrorNumber] Long, [ErrorItemName] Long, [ErrorMessage] Long)";
                        }
                        else if (ReportName == "Lst_Client_Summary")
                        {
                            // This schema does not fix the meaning of Header2 to Header12; they
                            // are generic text slots that whatever writes the rows fills in.
                            oQuery = "Create Table [Lst_Client_Summary] ([ParentExpanderName] nvarchar Collate NOCASE,[ChildExpanderName] nvarchar Collate NOCASE,[Header2] nvarchar Collate NOCASE, [Header3] nvarchar Collate NOCASE, [Header4] nvarchar Collate NOCASE, [Header5] nvarchar Collate NOCASE, [Header6] nvarchar Collate NOCASE, [Header7] nvarchar Collate NOCASE, [Header8] nvarchar Collate NOCASE, [Header9] nvarchar Collate NOCASE, [Header10] nvarchar Collate NOCASE, [Header11] nvarchar Collate NOCASE, [Header12] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "Lst_Group_With_No_Members")
                        {
                            // Same pattern as List_of_Recipients: case-insensitive text columns,
                            // with the two timestamps declared DateTime.
                            oQuery = "Create Table [Lst_Group_With_No_Members] ([Name] nvarchar Collate NOCASE,[Group Type] nvarchar Collate NOCASE,[ADS Path] nvarchar Collate NOCASE,[Member of] nvarchar Collate NOCASE, [Managed By] nvarchar Collate NOCASE, [When Created] DateTime, [When Changed] DateTime)";
                        }
                        else if (ReportName == "Lst_Mailbox_that_can_be_moved_to_Distribution_Groups")
                        {
                            // The three Text(n) columns have no NOCASE collation, so comparisons
                            // on them are case-sensitive, unlike the nvarchar NOCASE columns that
                            // follow in the same table.
                            oQuery = "Create Table [Lst_Mailbox_that_can_be_moved_to_Distribution_Groups] ([Distribution Group Name] Text(255), [User That Can be Moved to the Distribution Group] Text(255), [User Principal Name] Text(100), [Account Disabled] nvarchar Collate NOCASE, [Company] nvarchar Collate NOCASE, [Department] nvarchar Collate NOCASE, [First Name] nvarchar Collate NOCASE, [Last Name] nvarchar Collate NOCASE, [Office] nvarchar Collate NOCASE, [Title] nvarchar Collate NOCASE, [Reason] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "AD_Summary")
                        {
                            // int gives [count] INTEGER affinity in SQLite, so a numeric string
                            // such as '42' written into it is stored as the integer 42.
                            oQuery = "Create Table [AD_Summary] ([Type] nvarchar Collate NOCASE,[Description] nvarchar Collate NOCASE,[count] int)";
                        }
                        else if (ReportName == "Desktop_Inventory")
                        {
                            // A Name, Column, Value layout: each property of a machine is stored
                            // as its own row rather than as a separate column.
                            oQuery = "Create Table [Desktop_Inventory] ([Name] nvarchar Collate NOCASE,[Column] nvarchar Collate NOCASE,[Value] nvarchar Collate NOCASE)";
                        }
                    }
                    else if (CategoryName == "Permission_Report")
                    {
                        // The report name here is matched exactly as written, so this table name
                        // has to keep the same spelling as the ReportName value that selects it.
                        if (ReportName == "Lst_Mailbox_having_ubnormal_or_non_Normal_standard_Report")
                        {
                            oQuery = "Create Table [Lst_Mailbox_having_ubnormal_or_non_Normal_standard_Report]  ([Mailbox Name] nvarchar Collate NOCASE, [Email Address] nvarchar Collate NOCASE, [UserName] nvarchar Collate NOCASE, [User Email-ID] nvarchar Collate NOCASE, [Access Rights] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "Permission_Summary")
                        {
                            // Every permission field is stored as case-insensitive text, including
                            // the Deny and Is Inherited flags.
                            oQuery = "Create Table [Permission_Summary] ([Name] nvarchar Collate NOCASE,[Access Rights] nvarchar Collate NOCASE,[Deny] nvarchar Collate NOCASE,[Inheritance Type] nvarchar Collate NOCASE,[User] nvarchar Collate NOCASE,[Identity] nvarchar Collate NOCASE,[Is Inherited] nvarchar Collate NOCASE)";
                        }
                    }
                    else if (CategoryName == "Exchange_Settings")
                    {
                        // Only the main DNS table is created here. The Settings_Report and
                        // Server_Zone tables that CheckandCreateDBandTable drops for this report
                        // are not created in this method.
                        if (ReportName == "DNS_Settings_Report")
                        {
                            oQuery = "Create Table [DNS_Settings_Report] ([Name] nvarchar Collate NOCASE,[Zone Name] nvarchar Collate NOCASE,[Zone Type] nvarchar Collate NOCASE,[PS Computer Name] nvarchar Collate NOCASE,[Show Computer Name] nvarchar Collate NOCASE,[Distinguished Name] nvarchar Collate NOCASE,[Is Auto Created] nvarchar Collate NOCASE,[Is Ds Integrated] nvarchar Collate NOCASE,[Is Paused] nvarchar Collate NOCASE,[Is Read Only] nvarchar Collate NOCASE,[Is ReverseLookup Zone] nvarchar Collate NOCASE,[Is ShutDown] nvarchar Collate NOCASE,[Directory Partition Name] nvarchar Collate NOCASE,[Dynamic Update] nvarchar Collate NOCASE,[Is Plugin Enabled] nvarchar Collate NOCASE,[Notify] nvarchar Collate NOCASE,[Replication Scope] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "Exchange_Security_Certificate_list")
                        {
                            // The certificate validity bounds and key size are stored as text, not
                            // as dates or numbers, so any comparison on them is a text comparison.
                            oQuery = "Create Table [Exchange_Security_Certificate_list] ([Issuer] nvarchar Collate NOCASE,[Subject] nvarchar Collate NOCASE,[Friendly Name] nvarchar Collate NOCASE,[Not After] nvarchar Collate NOCASE,[Not Before] nvarchar Collate NOCASE,[Status] nvarchar Collate NOCASE,[Certificate Domains] nvarchar Collate NOCASE,[Certificate Request] nvarchar Collate NOCASE,[Self Signed] nvarchar Collate NOCASE,[Root CA type] nvarchar Collate NOCASE,[Services] nvarchar Collate NOCASE,[Private Key Exportable] nvarchar Collate NOCASE,[Public Key Size] nvarchar Collate NOCASE,[Version] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "Outlook_anywhere_enabled_report_with_external_host_name_with_SSL_info")
                        {
                            // Two-column Column, Value layout: one row per setting instead of one
                            // column per setting.
                            oQuery = "Create Table [Outlook_anywhere_enabled_report_with_external_host_name_with_SSL_info]  ([Column] nvarchar Collate NOCASE,[Value] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "Current_Exchange_configuration")
                        {
                            // Same two-column layout as the Outlook Anywhere table.
                            oQuery = "Create Table [Current_Exchange_configuration] ([Column] nvarchar Collate NOCASE,[Value] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "MX_reports")
                        {
                            // Every field is text, including Preference and Time-To-Live, so
                            // sorting on them is textual: a preference of 10 sorts before 5.
                            oQuery = "Create Table [MX_reports] ([Name] nvarchar Collate NOCASE,[Query Type] nvarchar Collate NOCASE,[Exchange] nvarchar Collate NOCASE,[Exchange FQDN] nvarchar Collate NOCASE,[Preference] nvarchar Collate NOCASE,[Type] nvarchar Collate NOCASE,[Data Length] nvarchar Collate NOCASE,[Time-To-Live (TTL)] nvarchar Collate NOCASE,[Address] nvarchar Collate NOCASE,[IPAddress] nvarchar Collate NOCASE,[IP4Address] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "Auto_discover_reports")
                        {
                            // Same two-column Column, Value layout as the other configuration
                            // tables.
                            oQuery = "Create Table [Auto_discover_reports] ([Column] nvarchar Collate NOCASE,[Value] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "MailFlowRules")
                        {
                            // [When Modified] is the only date column. Priority is text, so
                            // ordering by it puts 10 before 2.
                            oQuery = "Create Table [MailFlowRules] ([Rule Name] nvarchar Collate NOCASE,[When Modified] DateTime,[Description] nvarchar Collate NOCASE,[Comments] nvarchar Collate NOCASE,[Priority] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "RetentionPolicies")
                        {
                            // RetentionPolicyTagLinks is held in a single text column, whatever
                            // number of tags it lists.
                            oQuery = "Create Table [RetentionPolicies] ([Name] nvarchar Collate NOCASE,[RetentionPolicyTagLinks] nvarchar Collate NOCASE,[When Created] DateTime,[When Modified] DateTime,[Originating Server] nvarchar Collate NOCASE)";
                        }
                        else if(ReportName == "RetentionTags")
                        {
                            // The retention period is free text here, and so is Retention Enable.
                            oQuery = "Create Table [RetentionTags] ([Name] nvarchar Collate NOCASE,[Type] nvarchar Collate NOCASE,[Retention Period] nvarchar Collate NOCASE,[Retention Action] nvarchar Collate NOCASE,[Trigger] nvarchar Collate NOCASE,[When Created] DateTime,[When Modified] DateTime,[Retention Enable] nvarchar Collate NOCASE,[Server] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "JournalRule")
                        {
                            // Conditions are stored as a single text value for each rule.
                            oQuery = "Create Table [JournalRule] ([Name] nvarchar Collate NOCASE,[User] nvarchar Collate NOCASE,[Send Journal ReportsTo] nvarchar Collate NOCASE,[Conditions] nvarchar Collate NOCASE,[When Modified] DateTime)";
                        }
                        else if(ReportName == "MalwareFilters")
                        {
                            // Both the creation and modification times are DateTime; Priority is
                            // text, as it is for mail flow rules.
                            oQuery = "Create Table [MalwareFilters] ([Name] nvarchar Collate NOCASE,[Perform Action] nvarchar Collate NOCASE,[Applied To] nvarchar Collate NOCASE,[Comments] nvarchar Collate NOCASE,[Priority] nvarchar Collate NOCASE,[When Created] DateTime,[When Modified] DateTime,[Server Name] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "Spam")
                        {
                            // These column names follow the property names without spaces, unlike
                            // most other tables in this method.
                            oQuery = "Create Table [Spam] ([Name] nvarchar Collate NOCASE,[JunkEmailconfigurationEnabled] nvarchar Collate NOCASE,[BlockedSendersAndDomains] nvarchar Collate NOCASE,[ContactsTrusted] nvarchar Collate NOCASE,[TrustedListsOnly] nvarchar Collate NOCASE,[TrustedSendersAndDomains] nvarchar Collate NOCASE,[TrustedRecipientsAndDomains] nvarchar Collate NOCASE )";
                        }
                    }
                    else if (CategoryName == "Mailbox_Report")
                    {
                        // The only report that spans several tables. Each statement is executed as
                        // soon as it is built inside this block, instead of being left in oQuery
                        // for the shared execute step at the end.
                        if (ReportName == "Outlook_Usage")
                        {
                            // Inner try: if one CREATE fails, the remaining statements in the
                            // sequence are skipped, the error is logged, and the method continues
                            // after this branch.
                            try
                            {
                                // These six table names must match the six names
                                // CheckandCreateDBandTable drops for Outlook_Usage, or a rerun
                                // would try to create a table that still exists.
                                oQuery = "Create Table [Shared_Mailbox_Settings] ([Name] nvarchar Collate NOCASE, [Display Name] nvarchar Collate NOCASE, [Alias] nvarchar Collate NOCASE, [Account Disabled] nvarchar Collate NOCASE, [Archive Quota] nvarchar Collate NOCASE, [Sharing Policy] nvarchar Collate NOCASE, [Role Assignment Policy] nvarchar Collate NOCASE, [Rules Quota] nvarchar Collate NOCASE, [Is Linked] nvarchar Collate NOCASE, [Recoverable Items Quota] nvarchar Collate NOCASE, [Calendar Logging Quota] nvarchar Collate NOCASE, [Retain Deleted Items] nvarchar Collate NOCASE, [Exchange User Account Control] nvarchar Collate NOCASE, [Database] nvarchar Collate NOCASE, [When Created] DateTime, [When Changed] DateTime)";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                                oQuery = "Create Table [Shared_Mailbox_Usage] ([Name] nvarchar Collate NOCASE, [Folder Name] nvarchar Collate NOCASE, [Folder Path] nvarchar Collate NOCASE, [Folder Type] nvarchar Collate NOCASE, [Movable] nvarchar Collate NOCASE, [Recoverable Items Folder] nvarchar Collate NOCASE, [Items In Folder] nvarchar Collate NOCASE, [deleted Items In Folder] nvarchar Collate NOCASE, [Folder Size (KB)] nvarchar Collate NOCASE, [Items In Folder And Subfolders] nvarchar Collate NOCASE, [Folder And Subfolder Size] nvarchar Collate NOCASE)";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                                // Calender_Info_Settings and Calender_Info_Usage have identical
                                // column lists. Phone and fax numbers are declared long, which
                                // SQLite treats with NUMERIC affinity.
                                oQuery = "Create Table [Calender_Info_Settings] ([Name] nvarchar Collate NOCASE, [First Name] nvarchar Collate NOCASE, [Last Name] nvarchar Collate NOCASE, [User name] nvarchar Collate NOCASE, [Location] nvarchar Collate NOCASE, [Job Title] nvarchar Collate NOCASE, [Department] nvarchar Collate NOCASE, [Office] nvarchar Collate NOCASE, [Office Phone] long, [Mobile Phone] long, [Fax Number] long, [Street Address] nvarchar Collate NOCASE, [City] nvarchar Collate NOCASE, [State] nvarchar Collate NOCASE, [Postal code] nvarchar Collate NOCASE, [Country] nvarchar Collate NOCASE)";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                                oQuery = "Create Table [Calender_Info_Usage] ([Name] nvarchar Collate NOCASE, [First Name] nvarchar Collate NOCASE, [Last Name] nvarchar Collate NOCASE, [User name] nvarchar Collate NOCASE, [Location] nvarchar Collate NOCASE, [Job Title] nvarchar Collate NOCASE, [Department] nvarchar Collate NOCASE, [Office] nvarchar Collate NOCASE, [Office Phone] long, [Mobile Phone] long, [Fax Number] long, [Street Address] nvarchar Collate NOCASE, [City] nvarchar Collate NOCASE, [State] nvarchar Collate NOCASE, [Postal code] nvarchar Collate NOCASE, [Country] nvarchar Collate NOCASE)";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                                oQuery = "Create Table [Public_Folder_Settings] ([Name] nvarchar Collate NOCASE, [Folder Path] nvarchar Collate NOCASE, [Mail Enabled] nvarchar Collate NOCASE, [Parent Path] nvarchar Collate NOCASE, [content Mailbox Name] nvarchar Collate NOCASE, [Age Limit] nvarchar Collate NOCASE, [Retain Deleted Items] nvarchar Collate NOCASE, [Max Item Size] nvarchar Collate NOCASE, [Folder Size (KB)] nvarchar Collate NOCASE, [Has Sub-folders] nvarchar Collate NOCASE, [Mailbox Owner ID] nvarchar Collate NOCASE)";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                                // The size columns are declared double, which gives them REAL
                                // affinity, so they can hold fractional kilobytes. oQuery still
                                // holds this last statement when the branch ends.
                                oQuery = "Create Table [Public_Folder_Usage] ([Name] nvarchar Collate NOCASE, [Contact Count] nvarchar Collate NOCASE, [Owner Count] nvarchar Collate NOCASE, [Deleted Item Count] nvarchar Collate NOCASE, [Item Count] nvarchar Collate NOCASE, [Associated Item Count] nvarchar Collate NOCASE, [Folder path] nvarchar Collate NOCASE, [Total Associated Item Size] nvarchar Collate NOCASE, [Total Deleted Item Size (KB)] double, [Total Item Size (KB)] double, [Mailbox Owner ID] nvarchar Collate NOCASE, [Creation Time] DateTime)";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                            }
                            catch (Exception ex)
                            {
                                // Logged under the method's own name. The shared execute step
                                // below is skipped for this report whether or not this catch ran.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CreateTable", ex.Message.ToString());
                            }
                        }
                        else if (ReportName == "Mailbox_Size_Reports")
                        {
                            // Sizes are double here but nvarchar(max) in the SQL schema for the
                            // same table, so code that reads Total Item Size cannot assume a
                            // numeric type across both backends.
                            oQuery = "Create Table [Mailbox_Size_Reports] ([Display Name] nvarchar Collate NOCASE, [Item Count] nvarchar Collate NOCASE, [Total Item Size (KB)] double, [Total Deleted Item Size (KB)] double, [Last Logon Time] DateTime, [Last Logoff Time] DateTime, [Is ArchiveMailbox] nvarchar Collate NOCASE,[Mailbox Type] nvarchar Collate NOCASE,[Associated Item Count] nvarchar Collate NOCASE,[Deleted Item Count] nvarchar Collate NOCASE,[Originating Server] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "Mailbox_Attachment_Size_Reports")
                        {
                            // Only the attachment size is numeric; the message size stays text.
                            oQuery = "Create Table [Mailbox_Attachment_Size_Reports] ([Name] nvarchar Collate NOCASE, [Email Address] nvarchar Collate NOCASE, [Folder Path] nvarchar Collate NOCASE, [Folder Name] nvarchar Collate NOCASE, [Message Subject] nvarchar Collate NOCASE, [Message Size (KB)] nvarchar Collate NOCASE, [Attachment File Name] nvarchar Collate NOCASE, [Extension Type] nvarchar Collate NOCASE, [Attachment Size (KB)] double)";
                        }
                        else if (ReportName == "List_of_Mobile_Devices")
                        {

                        }
                        else if (ReportName == "Inactive_or_Dormant_Mailboxes")
                        {
                            // Same columns as Mailbox_Size_Reports, except that the archive flag
                            // is spelled [Is Archive Mailbox] here.
                            oQuery = "Create Table [Inactive_or_Dormant_Mailboxes] ([Display Name] nvarchar Collate NOCASE, [Item Count] nvarchar Collate NOCASE, [Total Item Size (KB)] double, [Total Deleted Item Size (KB)] double, [Last Logon Time] DateTime, [Last Logoff Time] DateTime, [Is Archive Mailbox] nvarchar Collate NOCASE,[Mailbox Type] nvarchar Collate NOCASE,[Associated Item Count] nvarchar Collate NOCASE,[Deleted Item Count] nvarchar Collate NOCASE,[Originating Server] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "Distribution_Group_Summary")
                        {
                            // Membership and delivery restrictions are each flattened into one
                            // text column.
                            oQuery = "Create Table [Distribution_Group_Summary] ([Name] nvarchar Collate NOCASE, [Group Type] nvarchar Collate NOCASE, [Managed By] nvarchar Collate NOCASE, [Member Join Restriction] nvarchar Collate NOCASE, [Member Depart Restriction] nvarchar Collate NOCASE, [Accept Messages Only From] nvarchar Collate NOCASE, [Accept Messages Only From Senders Or Members] nvarchar Collate NOCASE, [Reject Messages From] nvarchar Collate NOCASE, [Report To Manager Enabled] nvarchar Collate NOCASE, [Report To Originator Enabled] nvarchar Collate NOCASE, [Grant SendOnBehalf To] nvarchar Collate NOCASE, [Max Send Size] nvarchar Collate NOCASE, [Max Receive Size] nvarchar Collate NOCASE,[Moderation Enabled] nvarchar Collate NOCASE,[Moderated By] nvarchar Collate NOCASE,[Windows Email Address] nvarchar Collate NOCASE,[When Changed] DateTime,[When Created] DateTime)";
                        }
                        else if (ReportName == "Total_Number_of_Mailboxes")
                        {
                            // Eighteen columns, mostly text flags and limits, with the two
                            // timestamps last.
                            oQuery = "Create Table [Total_Number_of_Mailboxes]  ([Name] nvarchar Collate NOCASE, [Display Name] nvarchar Collate NOCASE, [Organizational Unit] nvarchar Collate NOCASE, [Audit Enabled] nvarchar Collate NOCASE,[Recipients Limits] nvarchar Collate NOCASE,[Is shared] nvarchar Collate NOCASE,[Is Mailbox Enabled] nvarchar Collate NOCASE,[Max Send Size] nvarchar Collate NOCASE,[Max Receive Size] nvarchar Collate NOCASE,[Accept Messages Only From] nvarchar Collate NOCASE,[Accept Messages Only From Senders Or Members] nvarchar Collate NOCASE,[Recipient Type Details] nvarchar Collate NOCASE,[Exchange User Control] nvarchar Collate NOCASE,[Role Assignment Policy] nvarchar Collate NOCASE,[Remote Recipient Type] nvarchar Collate NOCASE,[Office] nvarchar Collate NOCASE,[When Created] DateTime,[When Changed] DateTime)";
                        }
                        else if (ReportName == "Mailbox_having_More_Size")
                        {
                            // Same layout as the remote-workers table, except that TargetHost is
                            // nvarchar NOCASE instead of Text(255).
                            oQuery = "Create Table [Mailbox_having_More_Size]  ([Src] Text(255), [TargetHost] nvarchar Collate NOCASE, [ReportName] Text(100), [ErrorNumber] Long, [ErrorItemName] Long, [ErrorMessage] Long)";
                        }
                        else if (ReportName == "Mailbox_that_can_be_Moved_to_Distribution_Group")
                        {
                            // Three text columns, all compared case-insensitively.
                            oQuery = "Create Table [Mailbox_that_can_be_Moved_to_Distribution_Group] ([Name] nvarchar Collate NOCASE, [Distribution Group Name] nvarchar Collate NOCASE, [Reason] nvarchar Collate NOCASE)";
                        }
                    }
                    else if (CategoryName == "PublicFolder_Analysis")
                    {
                        // Public-folder tables record sizes as double in SQLite and as
                        // Decimal(30,2) in the SQL branch.
                        if (ReportName == "List_of_Public_Folders")
                        {
                            // Folder size is in megabytes here, whereas the other public-folder
                            // tables record kilobytes. Has Sub folders is Text(20), which SQLite
                            // does not limit to 20 characters.
                            oQuery = "Create Table [List_of_Public_Folders] ([Name] nvarchar Collate NOCASE, [Folder Path] nvarchar Collate NOCASE, [Mail Enabled] nvarchar Collate NOCASE, [Parent Path] nvarchar Collate NOCASE,[Folder Size (MB)] double,[Has Sub folders] Text(20),[Prohibit Post Quota] nvarchar Collate NOCASE,[Max Item Size] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "Unused_PublicFolders")
                        {
                            // Counts are text while the two sizes are double, so only the sizes
                            // compare numerically.
                            oQuery = "Create Table [Unused_PublicFolders] ([Name] nvarchar Collate NOCASE, [Folder Path] nvarchar Collate NOCASE, [Mail Item Count] nvarchar Collate NOCASE, [Contact Count] nvarchar Collate NOCASE, [Owner Count] nvarchar Collate NOCASE, [Total Item Size (KB)] double,[Deleted Item Count] nvarchar Collate NOCASE,[Total Deleted Item Size (KB)] double)";
                        }
                        else if (ReportName == "PublicFolder_Permissions")
                        {
                            // Four text columns: one row for each user entry on a folder.
                            oQuery = "Create Table [PublicFolder_Permissions] ([Name] nvarchar Collate NOCASE, [Identity] nvarchar Collate NOCASE, [User] nvarchar Collate NOCASE, [Access Rights] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "PublicFolder_OwnerShip")
                        {
                            // Same four columns as PublicFolder_Permissions.
                            oQuery = "Create Table [PublicFolder_OwnerShip]  ([Name] nvarchar Collate NOCASE, [Identity] nvarchar Collate NOCASE, [User] nvarchar Collate NOCASE, [Access Rights] nvarchar Collate NOCASE)";
                        }
                        else if (ReportName == "PublicFolder_SizeReport")
                        {
                            // Both kilobyte sizes are double; the quotas and maximum item size
                            // stay text.
                            oQuery = "Create Table [PublicFolder_SizeReport]  ([Name] nvarchar Collate NOCASE, [Folder Path] nvarchar Collate NOCASE, [Mail Item Count] nvarchar Collate NOCASE, [Mail Enabled] nvarchar Collate NOCASE, [Total Item Size (KB)] double, [Prohibit Post Quota] nvarchar Collate NOCASE, [Issue Warning Quota] nvarchar Collate NOCASE,[Max Item Size] nvarchar Collate NOCASE,[Deleted Item Count] nvarchar Collate NOCASE,[Total Deleted Item Size (KB)] double,[When Created] DateTime)";
                        }
                    }
                    else if(CategoryName== "Group_Policy")
                    {
                        if(ReportName=="ListofGroupPolicy")
                        {
                            // Policy creation and modification times are DateTime; Status is text.
                            oQuery = "Create Table [ListofGroupPolicy] ([Name] nvarchar Collate NOCASE,[DomainName] nvarchar Collate NOCASE,[OwnerName] nvarchar Collate NOCASE,[CreationTime] DateTime,[ModifiedTime] DateTime,[Status] nvarchar Collate NOCASE)";
                        }
                        else if(ReportName=="GrouppolicyPermission")
                        {
                            // These columns declare only a collation and no type, which SQLite
                            // accepts. Columns with no declared type have BLOB affinity, so values
                            // are stored as bound, while NOCASE still applies when text values are
                            // compared.
                            oQuery = "Create Table [GrouppolicyPermission] ([PolicyName] Collate NOCASE,[Name] Collate NOCASE,[Permission] Collate NOCASE,[Type] Collate NOCASE,[IsInherited] Collate NOCASE)";
                        }
                    }
                    // Outlook_Usage has already executed its six statements inside its own branch,
                    // and oQuery still holds the last of them. Running it again here would try to
                    // create Public_Folder_Usage a second time.
                    if (ReportName != "Outlook_Usage")
                    {
                        // Runs the single statement chosen above against the database that
                        // CheckandCreateDBandTable has just prepared.
                        objdatabase.ExecuteQuery(DBName, oQuery);
                    }
                }

                else if (DBType == "SQL")
                {
                    // This branch repeats each table of the SQLite branch with SQL Server types:
                    // nvarchar(max) for text, BIGINT where SQLite declared long, and Decimal(30,2)
                    // for some sizes. A new report needs its statement added in both branches.
                    if (CategoryName == "Active_Directory_Analysis")
                    {
                        if (ReportName == "List_of_Recipients")
                        {
                            // No collation is given, so case sensitivity follows the database's
                            // default collation rather than a per-column NOCASE.
                            oQuery = "Create Table [List_of_Recipients] ([Name] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [User name] nvarchar(max), [Description] nvarchar(max), [Last Logon] DateTime, [Last Logoff] DateTime, [Location] nvarchar(max), [Home Phone] nvarchar(max), [Mobile Phone] nvarchar(max), [Street Address] nvarchar(max),[State] nvarchar(max), [When Created] DateTime, [When Changed] DateTime)";
                        }
                        else if (ReportName == "Lst_of_remote_Workers_like_to_use_Office365")
                        {
                            // BIGINT takes the place of the SQLite Long columns; the Text(n)
                            // columns become nvarchar(max).
                            oQuery = "Create Table [Lst_of_remote_Workers_like_to_use_Office365]  ([Src] nvarchar(max), [TargetHost] nvarchar(max), [ReportName] nvarchar(max), [ErrorNumber] BIGINT, [ErrorItemName] BIGINT, [ErrorMessage] BIGINT)";
                        }
                        else if (ReportName == "Lst_Client_Summary")
                        {
                            // Same generic Header slots as the SQLite version, all unbounded text.
                            oQuery = "Create Table [Lst_Client_Summary] ([ParentExpanderName] nvarchar(max),[ChildExpanderName] nvarchar(max),[Header2] nvarchar(max), [Header3] nvarchar(max), [Header4] nvarchar(max), [Header5] nvarchar(max), [Header6] nvarchar(max), [Header7] nvarchar(max), [Header8] nvarchar(max), [Header9] nvarchar(max), [Header10] nvarchar(max), [Header11] nvarchar(max), [Header12] nvarchar(max))";
                        }
                        else if (ReportName == "Lst_Group_With_No_Members")
                        {
                            // Same columns as the SQLite version, with the timestamps kept as
                            // DateTime.
                            oQuery = "Create Table [Lst_Group_With_No_Members] ([Name] nvarchar(max),[Group Type] nvarchar(max),[ADS Path] nvarchar(max),[Member of] nvarchar(max), [Managed By] nvarchar(max), [When Created] DateTime, [When Changed] DateTime)";
                        }
                        else if (ReportName == "Lst_Mailbox_that_can_be_moved_to_Distribution_Groups")
                        {
                            // In this backend every column is nvarchar(max), including the three
                            // that are Text(n) in SQLite.
                            oQuery = "Create Table [Lst_Mailbox_that_can_be_moved_to_Distribution_Groups] ([Distribution Group Name] nvarchar(max), [User That Can be Moved to the Distribution Group] nvarchar(max), [User Principal Name] nvarchar(max), [Account Disabled] nvarchar(max), [Company] nvarchar(max), [Department] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [Office] nvarchar(max), [Title] nvarchar(max), [Reason] nvarchar(max))";
                        }
                        else if (ReportName == "AD_Summary")
                        {
                            // [count] stays an int, as in the SQLite schema.
                            oQuery = "Create Table [AD_Summary] ([Type] nvarchar(max),[Description] nvarchar(max),[count] int)";
                        }
                        else if (ReportName == "Desktop_Inventory")
                        {
                            // Same Name, Column, Value layout as the SQLite desktop inventory
                            // table.
                            oQuery = "Create Table [Desktop_Inventory] ([Name] nvarchar(max),[Column] nvarchar(max),[Value] nvarchar(max))";
                        }
                    }
                    else if (CategoryName == "Permission_Report")
                    {
                        if (ReportName == "Lst_Mailbox_having_ubnormal_or_non_Normal_standard_Report")
                        {
                            // Five text columns, matching the SQLite table name exactly.
                            oQuery = "Create Table [Lst_Mailbox_having_ubnormal_or_non_Normal_standard_Report]  ([Mailbox Name] nvarchar(max), [Email Address] nvarchar(max), [UserName] nvarchar(max), [User Email-ID] nvarchar(max), [Access Rights] nvarchar(max))";
                        }
                        else if (ReportName == "Permission_Summary")
                        {
                            // Same seven permission fields as the SQLite version.
                            oQuery = "Create Table [Permission_Summary] ([Name] nvarchar(max),[Access Rights] nvarchar(max),[Deny] nvarchar(max),[Inheritance Type] nvarchar(max),[User] nvarchar(max),[Identity] nvarchar(max),[Is Inherited] nvarchar(max))";
                        }
                    }
                    else if (CategoryName == "Exchange_Settings")
                    {
                        if (ReportName == "DNS_Settings_Report")
                        {
                            // Same seventeen DNS zone fields, all text.
                            oQuery = "Create Table [DNS_Settings_Report] ([Name] nvarchar(max),[Zone Name] nvarchar(max),[Zone Type] nvarchar(max),[PS Computer Name] nvarchar(max),[Show Computer Name] nvarchar(max),[Distinguished Name] nvarchar(max),[Is Auto Created] nvarchar(max),[Is Ds Integrated] nvarchar(max),[Is Paused] nvarchar(max),[Is Read Only] nvarchar(max),[Is ReverseLookup Zone] nvarchar(max),[Is ShutDown] nvarchar(max),[Directory Partition Name] nvarchar(max),[Dynamic Update] nvarchar(max),[Is Plugin Enabled] nvarchar(max),[Notify] nvarchar(max),[Replication Scope] nvarchar(max))";
                        }
                        else if (ReportName == "Exchange_Security_Certificate_list")
                        {
                            // Certificate dates remain text in this backend as well.
                            oQuery = "Create Table [Exchange_Security_Certificate_list] ([Issuer] nvarchar(max),[Subject] nvarchar(max),[Friendly Name] nvarchar(max),[Not After] nvarchar(max),[Not Before] nvarchar(max),[Status] nvarchar(max),[Certificate Domains] nvarchar(max),[Certificate Request] nvarchar(max),[Self Signed] nvarchar(max),[Root CA type] nvarchar(max),[Services] nvarchar(max),[Private Key Exportable] nvarchar(max),[Public Key Size] nvarchar(max),[Version] nvarchar(max))";
                        }
                        else if (ReportName == "Current_Exchange_configuration")
                        {
                            // These two branches come in a different order than in the SQLite
                            // branch; since only one name can match, the order has no effect.
                            oQuery = "Create Table [Current_Exchange_configuration] ([Column] nvarchar(max),[Value] nvarchar(max))";
                        }
                        else if (ReportName == "Outlook_anywhere_enabled_report_with_external_host_name_with_SSL_info")
                        {
                            oQuery = "Create Table [Outlook_anywhere_enabled_report_with_external_host_name_with_SSL_info]  ([Column] nvarchar(max),[Value] nvarchar(max))";
                        }
                        else if (ReportName == "MX_reports")
                        {
                            // Preference and TTL are text here too.
                            oQuery = "Create Table [MX_reports] ([Name] nvarchar(max),[Query Type] nvarchar(max),[Exchange] nvarchar(max),[Exchange FQDN] nvarchar(max),[Preference] nvarchar(max),[Type] nvarchar(max),[Data Length] nvarchar(max),[Time-To-Live (TTL)] nvarchar(max),[Address] nvarchar(max),[IPAddress] nvarchar(max),[IP4Address] nvarchar(max))";
                        }
                        else if (ReportName == "Auto_discover_reports")
                        {
                            oQuery = "Create Table [Auto_discover_reports] ([Column] nvarchar(max),[Value] nvarchar(max))";
                        }
                        else if (ReportName == "MailFlowRules")
                        {
                            // Same mail flow rule columns, with [When Modified] as DateTime.
                            oQuery = "Create Table [MailFlowRules] ([Rule Name] nvarchar(max),[When Modified] DateTime,[Description] nvarchar(max),[Comments] nvarchar(max),[Priority] nvarchar(max))";
                        }
                        else if (ReportName == "RetentionPolicies")
                        {
                            // Same columns as the SQLite version, with both timestamps as
                            // DateTime.
                            oQuery = "Create Table [RetentionPolicies] ([Name] nvarchar(max),[RetentionPolicyTagLinks] nvarchar(max),[When Created] DateTime,[When Modified] DateTime,[Originating Server] nvarchar(max))";
                        }
                        else if (ReportName == "RetentionTags")
                        {
                            // Same nine retention tag fields as the SQLite version.
                            oQuery = "Create Table [RetentionTags] ([Name] nvarchar(max),[Type] nvarchar(max),[Retention Period] nvarchar(max),[Retention Action] nvarchar(max),[Trigger] nvarchar(max),[When Created] DateTime,[When Modified] DateTime,[Retention Enable] nvarchar(max),[Server] nvarchar(max))";
                        }
                        else if (ReportName == "JournalRule")
                        {
                            // Same five journal rule fields.
                            oQuery = "Create Table [JournalRule] ([Name] nvarchar(max),[User] nvarchar(max),[Send Journal ReportsTo] nvarchar(max),[Conditions] nvarchar(max),[When Modified] DateTime)";
                        }
                        else if (ReportName == "MalwareFilters")
                        {
                            // Same eight malware filter fields, with two DateTime columns.
                            oQuery = "Create Table [MalwareFilters] ([Name] nvarchar(max),[Perform Action] nvarchar(max),[Applied To] nvarchar(max),[Comments] nvarchar(max),[Priority] nvarchar(max),[When Created] DateTime,[When Modified] DateTime,[Server Name] nvarchar(max))";
                        }
                        else if (ReportName == "Spam")
                        {
                            // Same seven junk-mail settings, all text.
                            oQuery = "Create Table [Spam] ([Name] nvarchar(max),[JunkEmailconfigurationEnabled] nvarchar(max),[BlockedSendersAndDomains] nvarchar(max),[ContactsTrusted] nvarchar(max),[TrustedListsOnly] nvarchar(max),[TrustedSendersAndDomains] nvarchar(max),[TrustedRecipientsAndDomains] nvarchar(max))";
                        }

                    }
                    else if (CategoryName == "Mailbox_Report")
                    {
                        // Same six tables and the same inner try as in the SQLite branch, now with
                        // SQL Server types.
                        if (ReportName == "Outlook_Usage")
                        {
                            try
                            {
                                // Unlike the SQLite version, [When Created] and [When Changed] are
                                // nvarchar(max) here, so this backend stores those values as text.
                                oQuery = "Create Table [Shared_Mailbox_Settings] ([Name] nvarchar(max), [Display Name] nvarchar(max), [Alias] nvarchar(max), [Account Disabled] nvarchar(max), [Archive Quota] nvarchar(max), [Sharing Policy] nvarchar(max), [Role Assignment Policy] nvarchar(max), [Rules Quota] nvarchar(max), [Is Linked] nvarchar(max), [Recoverable Items Quota] nvarchar(max), [Calendar Logging Quota] nvarchar(max), [Retain Deleted Items] nvarchar(max), [Exchange User Account Control] nvarchar(max), [Database] nvarchar(max), [When Created] nvarchar(max), [When Changed] nvarchar(max))";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                                oQuery = "Create Table [Shared_Mailbox_Usage] ([Name] nvarchar(max), [Folder Name] nvarchar(max), [Folder Path] nvarchar(max), [Folder Type] nvarchar(max), [Movable] nvarchar(max), [Recoverable Items Folder] nvarchar(max), [Items In Folder] nvarchar(max), [deleted Items In Folder] nvarchar(max), [Folder Size (KB)] nvarchar(max), [Items In Folder And Subfolders] nvarchar(max), [Folder And Subfolder Size] nvarchar(max))";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                                // Phone and fax columns are BIGINT, so only whole-number values
                                // fit in them in this backend.
                                oQuery = "Create Table [Calender_Info_Settings] ([Name] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [User name] nvarchar(max), [Location] nvarchar(max), [Job Title] nvarchar(max), [Department] nvarchar(max), [Office] nvarchar(max), [Office Phone] BIGINT, [Mobile Phone] BIGINT, [Fax Number] BIGINT, [Street Address] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Postal code] nvarchar(max), [Country] nvarchar(max))";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                                oQuery = "Create Table [Calender_Info_Usage] ([Name] nvarchar(max), [First Name] nvarchar(max), [Last Name] nvarchar(max), [User name] nvarchar(max), [Location] nvarchar(max), [Job Title] nvarchar(max), [Department] nvarchar(max), [Office] nvarchar(max), [Office Phone] BIGINT, [Mobile Phone] BIGINT, [Fax Number] BIGINT, [Street Address] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Postal code] nvarchar(max), [Country] nvarchar(max))";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                                oQuery = "Create Table [Public_Folder_Settings] ([Name] nvarchar(max), [Folder Path] nvarchar(max), [Mail Enabled] nvarchar(max), [Parent Path] nvarchar(max), [content Mailbox Name] nvarchar(max), [Age Limit] nvarchar(max), [Retain Deleted Items] nvarchar(max), [Max Item Size] nvarchar(max), [Folder Size (KB)] nvarchar(max), [Has Sub-folders] nvarchar(max), [Mailbox Owner ID] nvarchar(max))";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                                // The two total size columns are nvarchar(max) here but double in
                                // the SQLite schema; Creation Time is DateTime in both.
                                oQuery = "Create Table [Public_Folder_Usage] ([Name] nvarchar(max), [Contact Count] nvarchar(max), [Owner Count] nvarchar(max), [Deleted Item Count] nvarchar(max), [Item Count] nvarchar(max), [Associated Item Count] nvarchar(max), [Folder path] nvarchar(max), [Total Associated Item Size] nvarchar(max), [Total Deleted Item Size (KB)] nvarchar(max), [Total Item Size (KB)] nvarchar(max), [Mailbox Owner ID] nvarchar(max), [Creation Time] DateTime)";
                                objdatabase.ExecuteQuery(DBName, oQuery);
                            }
                            catch (Exception ex)
                            {
                                // A failed CREATE skips the remaining Outlook_Usage tables in this
                                // backend as well.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CreateTable", ex.Message.ToString());
                            }
                        }
                        else if (ReportName == "Mailbox_Size_Reports")
                        {
                            // Sizes are text in this backend. Decimal(30,2) is used only in the
                            // attachment and public-folder tables.
                            oQuery = "Create Table [Mailbox_Size_Reports] ([Display Name] nvarchar(max), [Item Count] nvarchar(max), [Total Item Size (KB)] nvarchar(max), [Total Deleted Item Size (KB)] nvarchar(max), [Last Logon Time] DateTime, [Last Logoff Time] DateTime, [Is ArchiveMailbox] nvarchar(max),[Mailbox Type] nvarchar(max),[Associated Item Count] nvarchar(max),[Deleted Item Count] nvarchar(max),[Originating Server] nvarchar(max))";
                        }
                        else if (ReportName == "Mailbox_Attachment_Size_Reports")
                        {
                            // Decimal(30,2) keeps two decimal places, so an attachment size of
                            // 12.345 KB cannot keep all three digits after the point.
                            oQuery = "Create Table [Mailbox_Attachment_Size_Reports] ([Name] nvarchar(max), [Email Address] nvarchar(max), [Folder Path] nvarchar(max), [Folder Name] nvarchar(max), [Message Subject] nvarchar(max), [Message Size (KB)] nvarchar(max), [Attachment File Name] nvarchar(max), [Extension Type] nvarchar(max), [Attachment Size (KB)] Decimal(30,2))";
                        }
                        else if (ReportName == "List_of_Mobile_Devices")
                        {

                        }
                        else if (ReportName == "Inactive_or_Dormant_Mailboxes")
                        {
                            // Same layout as Mailbox_Size_Reports in this backend, with sizes as
                            // text.
                            oQuery = "Create Table [Inactive_or_Dormant_Mailboxes] ([Display Name] nvarchar(max), [Item Count] nvarchar(max), [Total Item Size (KB)] nvarchar(max), [Total Deleted Item Size (KB)] nvarchar(max), [Last Logon Time] DateTime, [Last Logoff Time] DateTime, [Is Archive Mailbox] nvarchar(max),[Mailbox Type] nvarchar(max),[Associated Item Count] nvarchar(max),[Deleted Item Count] nvarchar(max),[Originating Server] nvarchar(max))";
                        }
                        else if (ReportName == "Distribution_Group_Summary")
                        {
                            // Same eighteen distribution group fields, with both timestamps as
                            // DateTime.
                            oQuery = "Create Table [Distribution_Group_Summary] ([Name] nvarchar(max), [Group Type] nvarchar(max), [Managed By] nvarchar(max), [Member Join Restriction] nvarchar(max), [Member Depart Restriction] nvarchar(max), [Accept Messages Only From] nvarchar(max), [Accept Messages Only From Senders Or Members] nvarchar(max), [Reject Messages From] nvarchar(max), [Report To Manager Enabled] nvarchar(max), [Report To Originator Enabled] nvarchar(max), [Grant SendOnBehalf To] nvarchar(max), [Max Send Size] nvarchar(max), [Max Receive Size] nvarchar(max),[Moderation Enabled] nvarchar(max),[Moderated By] nvarchar(max),[Windows Email Address] nvarchar(max),[When Changed] DateTime,[When Created] DateTime)";
                        }
                        else if (ReportName == "Total_Number_of_Mailboxes")
                        {
                            // Same mailbox inventory columns as the SQLite version.
                            oQuery = "Create Table [Total_Number_of_Mailboxes]  ([Name] nvarchar(max), [Display Name] nvarchar(max), [Organizational Unit] nvarchar(max), [Audit Enabled] nvarchar(max),[Recipients Limits] nvarchar(max),[Is shared] nvarchar(max),[Is Mailbox Enabled] nvarchar(max),[Max Send Size] nvarchar(max),[Max Receive Size] nvarchar(max),[Accept Messages Only From] nvarchar(max),[Accept Messages Only From Senders Or Members] nvarchar(max),[Recipient Type Details] nvarchar(max),[Exchange User Control] nvarchar(max),[Role Assignment Policy] nvarchar(max),[Remote Recipient Type] nvarchar(max),[Office] nvarchar(max),[When Created] DateTime,[When Changed] DateTime)";
                        }
                        else if (ReportName == "Mailbox_having_More_Size")
                        {
                            // BIGINT takes the place of the three SQLite Long columns.
                            oQuery = "Create Table [Mailbox_having_More_Size]  ([Src] nvarchar(max), [TargetHost] nvarchar(max), [ReportName] nvarchar(max), [ErrorNumber] BIGINT, [ErrorItemName] BIGINT, [ErrorMessage] BIGINT)";
                        }
                        else if (ReportName == "Mailbox_that_can_be_Moved_to_Distribution_Group")
                        {
                            // Three unbounded text columns.
                            oQuery = "Create Table [Mailbox_that_can_be_Moved_to_Distribution_Group] ([Name] nvarchar(max), [Distribution Group Name] nvarchar(max), [Reason] nvarchar(max))";
                        }
                    }
                    else if (CategoryName == "PublicFolder_Analysis")
                    {
                        if (ReportName == "List_of_Public_Folders")
                        {
                            // Folder size uses Decimal(30,2). Has Sub folders is limited to 20
                            // characters here, so a longer value does not fit in this backend.
                            oQuery = "Create Table [List_of_Public_Folders] ([Name] nvarchar(max), [Folder Path] nvarchar(max), [Mail Enabled] nvarchar(max), [Parent Path] nvarchar(max),[Folder Size (MB)] Decimal(30,2),[Has Sub folders] nvarchar(20),[Prohibit Post Quota] nvarchar(max),[Max Item Size] nvarchar(max))";
                        }
                        // Starts a new if chain rather than continuing the one above; since
                        // ReportName can equal only one of these names, the same statement is
                        // chosen either way.
                        if (ReportName == "Unused_PublicFolders")
                        {
                            // Both kilobyte sizes are Decimal(30,2), so they round to two decimal
                            // places.
                            oQuery = "Create Table [Unused_PublicFolders] ([Name] nvarchar(max), [Folder Path] nvarchar(max), [Mail Item Count] nvarchar(max), [Contact Count] nvarchar(max), [Owner Count] nvarchar(max), [Total Item Size (KB)] Decimal(30,2),[Deleted Item Count] nvarchar(max),[Total Deleted Item Size (KB)] Decimal(30,2))";
                        }
                        else if (ReportName == "PublicFolder_Permissions")
                        {
                            // Same four text columns as the SQLite version.
                            oQuery = "Create Table [PublicFolder_Permissions] ([Name] nvarchar(max), [Identity] nvarchar(max), [User] nvarchar(max), [Access Rights] nvarchar(max))";
                        }
                        else if (ReportName == "PublicFolder_OwnerShip")
                        {
                            // Same four columns as PublicFolder_Permissions.
                            oQuery = "Create Table [PublicFolder_OwnerShip]  ([Name] nvarchar(max), [Identity] nvarchar(max), [User] nvarchar(max), [Access Rights] nvarchar(max))";
                        }
                        else if (ReportName == "PublicFolder_SizeReport")
                        {
                            // Sizes are Decimal(30,2) and [When Created] is DateTime.
                            oQuery = "Create Table [PublicFolder_SizeReport]  ([Name] nvarchar(max), [Folder Path] nvarchar(max), [Mail Item Count] nvarchar(max), [Mail Enabled] nvarchar(max), [Total Item Size (KB)] Decimal(30,2), [Prohibit Post Quota] nvarchar(max), [Issue Warning Quota] nvarchar(max),[Max Item Size] nvarchar(max),[Deleted Item Count] nvarchar(max),[Total Deleted Item Size (KB)] Decimal(30,2),[When Created] DateTime)";
                        }
                    }
                    else if(CategoryName=="Group_Policy")
                    {
                        if (ReportName == "ListofGroupPolicy")
                        {
                            // Same six group policy fields, with the two times as DateTime.
                            oQuery = "Create Table [ListofGroupPolicy] ([Name] nvarchar(max),[DomainName] nvarchar(max),[OwnerName] nvarchar(max),[CreationTime] DateTime,[ModifiedTime] DateTime,[Status] nvarchar(max))";
                        }
                        else if (ReportName == "GrouppolicyPermission")
                        {
                            // Here every column has an explicit nvarchar(max) type, unlike the
                            // untyped columns of the SQLite version.
                            oQuery = "Create Table [GrouppolicyPermission] ([PolicyName] nvarchar(max),[Name] nvarchar(max),[Permission] nvarchar(max),[Type] nvarchar(max),[IsInherited] nvarchar(max))";
                        }
                    }
                    // Skips Outlook_Usage for the same reason as in the SQLite branch: its
                    // statements have already run.
                    if (ReportName != "Outlook_Usage")
                    {
                        // Executes the chosen statement against DBName in the SQL backend.
                        objdatabase.ExecuteQuery(DBName, oQuery);
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the Outlook_Usage inner try, including the shared
                // execute step and the backend lookup, and logs them under this label.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ClassName, "CheckandCreteTable", ex.Message.ToString());
            }
        }
    }
}
