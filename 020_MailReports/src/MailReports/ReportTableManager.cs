/*
 * Prepares the tables of a local report database for a report run, on one of three back ends
 * picked by DBType: 0 uses OLE DB, 1 uses SqlClient and 2 uses SQLite. GetTableNames turns a
 * report id and category into the tables that report fills. ClearData empties the ones that
 * already exist, and CheckAndCreateTable creates one absent table, often adding an [Object Path]
 * index. ClearTableContent truncates every table of one fixed-name SqlClient database, and GetData
 * forwards report settings to TeamsTaskRunner. ClearData, CheckAndCreateTable and
 * ClearTableContent log exceptions instead of throwing them.
 */
using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using TeamsTaskRunner;
using Microsoft.Exchange.WebServices.Data;

namespace MailReports
{
    /// <summary>
    /// Has no instance fields, so each instance method works only from its arguments, the static
    /// Common helpers and the shared error log. Any instance therefore gives the same results, and
    /// one instance can serve every report. Connections are never stored. ClearData and
    /// CheckAndCreateTable use whatever the caller passes in, while ClearTableContent opens its own
    /// through Common.OpenSQLConnection.
    /// </summary>
    class ReportTableManager
    {
        /// <summary>
        /// Source label for every ErrorLog entry written by this class. CheckAndCreateTable appends
        /// a hyphen and its caller-supplied function name, so a caller passing Load is logged as
        /// TeamsTaskRunner_TeamsFunction-Load. The value is only ever used as log text and is never
        /// compared or parsed here.
        /// </summary>
        const string classname = "TeamsTaskRunner_TeamsFunction";

        /// <summary>
        /// Empties every table that GetTableNames lists for the report, without dropping any of
        /// them, using only the connection that DBType selects: 0 the OleDbConnection, 1 the
        /// SqlConnection, 2 the SQLiteConnection. The other two connections are still passed to the
        /// existence check, so they may be null. ReportName goes to GetTableNames, which never
        /// reads it. A DBType outside 0 to 2 matches no branch, and an unknown report id yields an
        /// empty list; either way nothing is deleted.
        /// </summary>
        public void ClearData(string ReportID, string ReportCategory, string ReportName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            try
            {
                string sqlString = string.Empty;
                // GetTableNames always assigns a brand-new list through its out parameter, so
                // tableName is never null after this call, even for an unknown category or id. The
                // null initializer exists only because the variable must be declared before the
                // out call.
                List<string> tableName = null;
                GetTableNames(ReportID, ReportCategory, ReportName, out tableName);

                // The three branches run the same loop with provider-specific command types. Rows
                // are deleted only when the name is non-empty and Common.DoesTableExistInDatabase,
                // given the same DBType, returns true. A report whose tables were never created is
                // therefore skipped quietly instead of failing.
                if (DBType == 0)
                {
                    foreach (string table in tableName)
                    {
                        // Checking existence first keeps DELETE away from a missing table. Such a
                        // DELETE would throw, and the outer catch would then abandon every table
                        // after it in the list. The empty-name guard covers list entries that are
                        // empty strings, although GetTableNames adds only fixed, non-empty names.
                        if (!string.IsNullOrEmpty(table) && Common.DoesTableExistInDatabase(table, connection, oledbconn, liteConn, 0))
                        {
                            // The table name goes inside square brackets, the same quoting
                            // CheckAndCreateTable uses in its CREATE TABLE text, so names are used
                            // exactly as GetTableNames returns them. DELETE with no WHERE clause
                            // removes all rows but keeps the table, its columns and any index
                            // created earlier.
                            var cmd = new OleDbCommand("DELETE FROM [" + table + "]", oledbconn);
                            // For OLE DB and SqlClient commands, a CommandTimeout of zero means no
                            // time limit. Deleting from a very large table is therefore never cut
                            // off by the default limit of thirty seconds.
                            cmd.CommandTimeout = 0;
                            cmd.ExecuteNonQuery();
                            // Dispose is reached only when ExecuteNonQuery returns normally. If
                            // the delete throws, control jumps straight to the catch and the
                            // remaining tables in the list are not cleared on this call.
                            cmd.Dispose();
                        }
                    }
                }
                else if (DBType == 1)
                {
                    // The SqlClient branch matches the OLE DB loop but runs on the SqlConnection.
                    // That connection must already be open, because nothing in this method opens
                    // or closes it.
                    foreach (string table in tableName)
                    {
                        if (!string.IsNullOrEmpty(table) && Common.DoesTableExistInDatabase(table, connection, oledbconn, liteConn, 1))
                        {
                            // Example: report MB3 in category Mailbox gives MailboxGeneral and
                            // then MailboxEmail. This loop therefore issues DELETE FROM
                            // [MailboxGeneral] followed by DELETE FROM [MailboxEmail], each only
                            // after the existence check for that table succeeds.
                            var cmd = new SqlCommand("DELETE FROM [" + table + "]", connection);
                            cmd.CommandTimeout = 0;
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }
                }
                else if (DBType == 2)
                {
                    // The SQLite branch uses liteConn with the same guards and order. Tables are
                    // processed in the order GetTableNames added them, so MailboxGeneral, listed
                    // first for most mailbox and item reports, is always cleared before its detail
                    // table.
                    foreach (string table in tableName)
                    {
                        if (!string.IsNullOrEmpty(table) && Common.DoesTableExistInDatabase(table, connection, oledbconn, liteConn, 2))
                        {
                            // SQLite accepts the same bracket-quoted DELETE FROM [name] form. As
                            // in the other branches, the table remains and only its rows go.
                            // Example: report OT1 in category Other clears only
                            // OtherMailboxActivity.
                            var cmd = new SQLiteCommand("DELETE FROM [" + table + "]", liteConn);
                            cmd.CommandTimeout = 0;
                            cmd.ExecuteNonQuery();
                            cmd.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from GetTableNames or the existence check, is
                // reduced to its message and logged under ClearData. The caller gets no signal, so
                // a partly cleared set of tables looks the same to it as a fully cleared one.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(classname, "ClearData", ex.Message);
            }
        }

        /// <summary>
        /// Pure lookup from report category and report id to the ordered names of the tables that
        /// report uses; it touches no database and never reads ReportName. Most categories accept
        /// two spellings, such as Mailbox or mailbox1, compared with case-sensitive string
        /// equality, so MAILBOX matches nothing. An unknown category, or an id not listed under its
        /// category, leaves TableNames empty rather than null.
        /// </summary>
        public static void GetTableNames(string ReportId, string ReportCategory, string ReportName, out List<string> TableNames)
        {
            // A fresh list is created before any test, which is why callers can iterate the out
            // value without a null check. The order of the Add calls is the order in which
            // ClearData later clears the tables.
            TableNames = new List<string>();

            // Mailbox reports: most ids pair the shared MailboxGeneral table with one detail
            // table. Example: MB9 falls through the MB4 to MB9 case labels and yields
            // MailboxGeneral and MailboxQuota, in that order.
            if (ReportCategory == "Mailbox" || ReportCategory == "mailbox1")
            {
                switch (ReportId)
                {
                    // Case labels stacked over one body all share that body, so MB1 and MB2 both
                    // map to MailboxGeneral alone.
                    case "MB1":
                    case "MB2":
                        TableNames.Add("MailboxGeneral");
                        break;
                    // MB3 adds MailboxEmail, the per-address table, after MailboxGeneral.
                    case "MB3":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxEmail");
                        break;
                    // Six ids, MB4 through MB9, share one mapping: MailboxGeneral followed by
                    // MailboxQuota.
                    case "MB4":
                    case "MB5":
                    case "MB6":
                    case "MB7":
                    case "MB8":
                    case "MB9":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxQuota");
                        break;
                    // MB10 pairs MailboxGeneral with MailboxPermission.
                    case "MB10":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxPermission");
                        break;
                    // MB11, MB12 and MB13, like MB16 further on, return MailboxQuota alone,
                    // without MailboxGeneral, so ClearData leaves MailboxGeneral untouched for
                    // them.
                    case "MB11":
                    case "MB12":
                    case "MB13":
                        TableNames.Add("MailboxQuota");
                        break;
                    // MB14 is the only Mailbox id that returns three tables: MailboxGeneral,
                    // MailboxQuota and MailboxSize.
                    case "MB14":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxQuota");
                        TableNames.Add("MailboxSize");
                        break;
                    // MBL20 and MB20 are different ids, because string case labels match whole
                    // values. MBL20 yields MailboxLastLogon alone, while MB20 yields
                    // MailboxGeneral with InactiveMailboxes.
                    case "MBL20":
                        TableNames.Add("MailboxLastLogon");
                        break;
                    // MB15 adds MailboxFolderSecurity, the per-folder account and permission-level
                    // table.
                    case "MB15":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxFolderSecurity");
                        break;
                    // MB16 has its own case but the same result as MB11 to MB13: MailboxQuota
                    // only.
                    case "MB16":
                        TableNames.Add("MailboxQuota");
                        break;
                    // MB17 adds MailboxFolderProperties, the folder size and item-count table.
                    case "MB17":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxFolderProperties");
                        break;
                    // MB18 adds MailboxFolderAttachment.
                    case "MB18":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxFolderAttachment");
                        break;
                    // MB19 pairs MailboxGeneral with MailboxSize. MB14 also uses MailboxSize but
                    // includes MailboxQuota as well.
                    case "MB19":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxSize");
                        break;
                    // MB20 pairs MailboxGeneral with InactiveMailboxes. That table shares
                    // MailboxSize's columns but stores logon times as dates.
                    case "MB20":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("InactiveMailboxes");
                        break;
                }
            }
            else if (ReportCategory == "MailUser" || ReportCategory == "users1")
            {
                // Mail user reports accept category MailUser or users1. Every MU id except MU7
                // includes MailUserGeneral, and MU3 adds MailUserEmail.
                switch (ReportId)
                {
                    // MU1 and MU2 share one body, so both give MailUserGeneral only.
                    case "MU1":
                    case "MU2":
                        TableNames.Add("MailUserGeneral");
                        break;
                    case "MU3":
                        TableNames.Add("MailUserGeneral");
                        TableNames.Add("MailUserEmail");
                        break;
                    // MU4, MU5 and MU6 give MailUserGeneral followed by MailUserExSettings.
                    case "MU4":
                    case "MU5":
                    case "MU6":
                        TableNames.Add("MailUserGeneral");
                        TableNames.Add("MailUserExSettings");
                        break;
                    // MU7 returns MailUserExSettings alone, without the general table.
                    case "MU7":
                        TableNames.Add("MailUserExSettings");
                        break;
                }
            }
            else if (ReportCategory == "MailItem" || ReportCategory == "mailitem1")
            {
                // Mail item reports accept MailItem or mailitem1. Every id here returns
                // MailboxGeneral first and then exactly one item table, so clearing an item report
                // also empties MailboxGeneral.
                switch (ReportId)
                {
                    case "MI1":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("ReadMailItem");
                        break;
                    case "MI2":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("UnreadMailItem");
                        break;
                    case "MI3":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("DeletedMailItem");
                        break;
                    // DMI3 is a different id from MI3 above. It maps to RecoverDeletedMailItem,
                    // while MI3 maps to DeletedMailItem.
                    case "DMI3":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("RecoverDeletedMailItem");
                        break;
                    case "MI4":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("HighMailItem");
                        break;
                    case "MI5":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("LowMailItem");
                        break;
                    case "MI6":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("JunkMailItem");
                        break;
                    // The External tables carry a trailing 1 in their names, and
                    // CheckAndCreateTable creates them under the same spelling. The suffix must
                    // stay identical in both places for ClearData's existence check to find a
                    // created table.
                    case "MI7":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("ExternalInboxItem1");
                        break;
                    case "MI8":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("ExternalSentItem1");
                        break;
                    case "MI9":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailItemSummary");
                        break;
                    // MI10 pairs MailboxGeneral with MailSendAs, which has the same column layout
                    // as the read and unread item tables.
                    case "MI10":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailSendAs");
                        break;
                }
            }
            else if (ReportCategory == "DistributionGroup" || ReportCategory == "groups1")
            {
                // Group reports accept DistributionGroup or groups1. The ids in the first case are
                // not consecutive because DG3 and DG8 need different tables.
                switch (ReportId)
                {
                    case "DG1":
                    case "DG2":
                    case "DG4":
                    case "DG5":
                    case "DG6":
                    case "DG7":
                    case "DG9":
                        TableNames.Add("DistributionGroupGeneral");
                        break;
                    // DG3 is the only group id that omits DistributionGroupGeneral; it returns
                    // DistributionGroupEmail alone.
                    case "DG3":
                        TableNames.Add("DistributionGroupEmail");
                        break;
                    // DG8 adds DistributionGroupMember after the general table, so clearing it
                    // empties both.
                    case "DG8":
                        TableNames.Add("DistributionGroupGeneral");
                        TableNames.Add("DistributionGroupMember");
                        break;
                }
            }
            else if (ReportCategory == "MailContact" || ReportCategory == "contacts1")
            {
                // Contact reports accept MailContact or contacts1. MC3 returns MailContactEmail
                // alone, and every other listed MC id returns MailContactGeneral.
                switch (ReportId)
                {
                    case "MC1":
                    case "MC2":
                    case "MC4":
                    case "MC5":
                    case "MC6":
                    case "MC7":
                        TableNames.Add("MailContactGeneral");
                        break;
                    // MC3 is the single contact id mapped to the address table.
                    case "MC3":
                        TableNames.Add("MailContactEmail");
                        break;
                }
            }
            else if (ReportCategory == "PublicFolder" || ReportCategory == "publicfolders1")
            {
                // Public folder reports accept PublicFolder or publicfolders1. The six ids in the
                // first case return PublicFolderGeneral only.
                switch (ReportId)
                {
                    case "PF1":
                    case "PF2":
                    case "PF5":
                    case "PF6":
                    case "PF7":
                    case "PF8":
                        TableNames.Add("PublicFolderGeneral");
                        break;
                    case "PF3":
                        TableNames.Add("PublicFolderEmail");
                        break;
                    // PF4 and PF12 both use PublicFolderQuota, but only PF4 also lists
                    // PublicFolderGeneral.
                    case "PF4":
                        TableNames.Add("PublicFolderGeneral");
                        TableNames.Add("PublicFolderQuota");
                        break;
                    // PF9 adds PublicFolderPermission after the general table.
                    case "PF9":
                        TableNames.Add("PublicFolderGeneral");
                        TableNames.Add("PublicFolderPermission");
                        break;
                    // PF10 and PF11 share one body: PublicFolderGeneral followed by
                    // PublicFolderSize.
                    case "PF10":
                    case "PF11":
                        TableNames.Add("PublicFolderGeneral");
                        TableNames.Add("PublicFolderSize");
                        break;
                    // PF12 returns only the quota table.
                    case "PF12":
                        TableNames.Add("PublicFolderQuota");
                        break;
                }
            }
            else if (ReportCategory == "Other" || ReportCategory == "mailboxstats1")
            {
                // Category Other, or mailboxstats1, maps each OT id to exactly one tenant-level
                // table. None of these ids includes MailboxGeneral.
                switch (ReportId)
                {
                    case "OT1":
                        TableNames.Add("OtherMailboxActivity");
                        break;
                    case "OT2":
                        TableNames.Add("OtherGroupActivity");
                        break;
                    case "OT3":
                        TableNames.Add("OtherMailboxUsage");
                        break;
                    case "OT4":
                        TableNames.Add("OtherMailboxDetailUsage");
                        break;
                }
            }
            else if (ReportCategory == "License" || ReportCategory == "license1" || ReportCategory == "license2")
            {
                // License reports accept three spellings: License, license1 and license2. Each L
                // id maps to one table whose name ends in a numeric suffix, which must match the
                // case name in CheckAndCreateTable exactly.
                switch (ReportId)
                {
                    // Example: category license2 with id L1 gives LicenseinfoOrganization_1, the
                    // same result as category License with L1.
                    case "L1":
                        TableNames.Add("LicenseinfoOrganization_1");
                        break;

                    case "L2":
                        TableNames.Add("LicenseinfoUsers_2");
                        break;

                    case "L3":
                        TableNames.Add("LicenseinfoUsersByLicense_1");
                        break;

                    case "L4":
                        TableNames.Add("LicenseCountbyLicenseType_1");
                        break;

                }
            }
            else if (ReportCategory == "lstteams" || ReportCategory == "lstteamsSecurity" || ReportCategory == "TeamsGeneralInformation" || ReportCategory == "TeamsSecurityReports" )
            {
                // Four category spellings lead to the Teams tables. Most tables here can be
                // reached by two ids, one old-style name ending in LstBoxItem or similar and one
                // beginning with Lst, and each id returns a single table.
                switch (ReportId)
                {
                    // TeamsLstBoxItem and LstTeams share one body, so either id clears only
                    // TeamsGeneral.
                    case "TeamsLstBoxItem":
                    case "LstTeams":
                        TableNames.Add("TeamsGeneral");
                        break;
                    case "TeamsDeletedLstBoxItem":
                    case "LstDeletedTeams":
                        TableNames.Add("TeamsDeletedGeneral");
                        break;
                    case "TeamMembersLstBoxItem":
                    case "LstTeamsMembers":
                        TableNames.Add("TeamMembersGeneral");
                        break;
                    case "TeamsOwnersLstBoxItem":
                    case "LstTeamOwners":
                        TableNames.Add("TeamsOwnersGeneral_1");
                        break;
                    case "TeamsUserMembershipLstBoxItem":
                    case "LstMembership":
                        TableNames.Add("TeamsUserMembership");
                        break;
                    // Here the id TeamsUsers is the same string as the table it maps to.
                    // LstEnabledTeams reaches the same table.
                    case "TeamsUsers":
                    case "LstEnabledTeams":
                        TableNames.Add("TeamsUsers");
                        break;
                    case "TeamsChannelsLstBoxItem":
                    case "LstTeamChannels":
                        TableNames.Add("TeamsChannelsGeneral_1");
                        break;
                    case "TeamExternalMembersLstBoxItem":
                    case "LstExternalMembers":
                        TableNames.Add("TeamExternalMembers");
                        break;
                    case "TeamExternalOwnersLstBoxItem":
                    case "LstExternalOwners":
                        TableNames.Add("TeamExternalOwners");
                        break;
                    // LstOwnersNotMember is the one Teams table with a single id and no LstBoxItem
                    // alternative.
                    case "LstOwnersNotMember":
                        TableNames.Add("TeamsOwnersNotMembersGeneral");
                        break;
                    case "TeamsMeetingsLstBoxItem":
                    case "LstMeetings":
                        TableNames.Add("TeamsMeetingsGeneral_1");
                        break;
                    case "TeamsApplicationsLstBoxItem":
                    case "LstTeamApps":
                        TableNames.Add("TeamsApplicationsGeneral");
                        break;
                    case "TeamsTabsLstBoxItem":
                    case "LstChannelTabs":
                        TableNames.Add("TeamsTabsGeneral");
                        break;
                }
            }
            else if (ReportCategory == "Bulk Users")
            {
                // The remaining categories each have exactly one id, tested with if instead of
                // switch. Their category names contain spaces and have no alternate spelling. A
                // wrong id leaves the list empty.
                if (ReportId == "BU1")
                    TableNames.Add("BulkUsers");
            }
            else if (ReportCategory == "Shared Mailbox")
            {
                // Category Shared Mailbox with id SM1 gives the SharedMailbox table.
                if (ReportId == "SM1")
                    TableNames.Add("SharedMailbox");
            }
            else if (ReportCategory == "Mailbox Permissions")
            {
                // Example: category Mailbox Permissions with id MP1 gives SetMailboxPermission.
                if (ReportId == "MP1")
                    TableNames.Add("SetMailboxPermission");
            }
            else if (ReportCategory == "Mailbox Folder Permissions")
            {
                // Category Mailbox Folder Permissions accepts only MF1.
                if (ReportId == "MF1")
                    TableNames.Add("SetMailboxFolderPermission");
            }
            else if (ReportCategory == "Migrate Permissions")
            {
                // Category Migrate Permissions accepts only MGP1.
                if (ReportId == "MGP1")
                    TableNames.Add("SetMigratePermission");
            }
            else if (ReportCategory == "SecurityImpactReport")
            {
                // SecurityImpactReport has two ids, each mapped to its own access-report table;
                // any other id adds nothing.
                if (ReportId == "EMNO1")
                    TableNames.Add("NonOwnerMailboxAccessReport_1");
                else if (ReportId == "ESMA1")
                    TableNames.Add("SharedMailboxAccessReport_1");
            }
        }

        /// <summary>
        /// Creates TableName on the connection that DBType selects, but only when
        /// Common.DoesTableExistInDatabase reports the table absent. An existing table therefore
        /// keeps its current columns even after the schema text here changes. The switch fills cmd
        /// with CREATE TABLE text for the chosen dialect and, for many tables, cmd2 with an index
        /// on [Object Path]; the step after the switch runs cmd and then cmd2. CallingFunctionName
        /// is used only to label the log entry.
        /// </summary>
        public void CheckAndCreateTable(string TableName, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType, string CallingFunctionName)
        {
            // cmd and cmd2 start empty. An empty cmd2 is how the execution step knows there is no
            // index to build. cmd stays empty when the table name has no case, or its case has no
            // branch for this DBType.
            string cmd = string.Empty;
            string cmd2 = string.Empty;

            try
            {
                // Only one of the three connections needs to be non-null to pass this test. The
                // connection matching DBType must be that non-null one, because its State is read
                // before executing and a null reference there ends in the catch block.
                if (Connection != null || oledbconn != null || liteConn != null)
                {
                    // The existence check comes first, so calling this before every report run is
                    // cheap once the tables exist and never overwrites stored rows. Column changes
                    // made in this switch never reach a table that already exists.
                    if (!Common.DoesTableExistInDatabase(TableName, Connection, oledbconn, liteConn, DBType))
                    {
                        // The switch matches the exact, case-sensitive table name. Each case picks
                        // a schema string by DBType using if and else if, so a DBType other than
                        // 0, 1 or 2 leaves cmd empty in every case.
                        switch (TableName)
                        {
                            // MailboxGeneral holds 32 contact-style attribute columns, from
                            // [Object Path] to [Modified], then [Timestamp], [SessionIndex] and
                            // [CurrentDate]. In all three dialects [E-mail] is bounded at 255
                            // characters, while nearly every other text column is unbounded.
                            case "MailboxGeneral":

                                // OLE DB schema: LONGTEXT for the attribute text, TEXT(255) for
                                // [Timestamp], integer for [SessionIndex]. No DBType 0 branch in
                                // this switch sets cmd2, so OLE DB tables are created without any
                                // index.
                                if (DBType == 0)
                                    cmd = "create table MailboxGeneral(" +
                                        "[Object Path] LONGTEXT," +
                                        "[Object Name] LONGTEXT," +
                                        "[Display Name] LONGTEXT," +
                                        "[Alias] LONGTEXT," +
                                        "[Initials] LONGTEXT," +
                                        "[First Name] LONGTEXT," +
                                        "[Last Name] LONGTEXT," +
                                        "[Office] LONGTEXT," +
                                        "[Manager] LONGTEXT," +
                                        "[Assistant Name] LONGTEXT," +
                                        "[Department] LONGTEXT," +
                                        "[Company] LONGTEXT," +
                                        "[E-mail] nvarchar(255)," +
                                        "[Notes] LONGTEXT," +
                                        "[Web Page] LONGTEXT," +
                                        "[Phone] LONGTEXT," +
                                        "[Home Phone] LONGTEXT," +
                                        "[Mobile Phone] LONGTEXT," +
                                        "[Fax] LONGTEXT," +
                                        "[Pager] LONGTEXT," +
                                        "[Other Mobile Phone] LONGTEXT," +
                                        "[Other Home Phone] LONGTEXT," +
                                        "[Other Telephone] LONGTEXT," +
                                        "[Other Fax] LONGTEXT," +
                                        "[Street Address] LONGTEXT," +
                                        "[State or Province] LONGTEXT," +
                                        "[Postal Code] LONGTEXT," +
                                        "[Post Office Box] LONGTEXT," +
                                        "[City] LONGTEXT," +
                                        "[Country or Region] LONGTEXT," +
                                        "[Created] LONGTEXT," +
                                        "[Modified] LONGTEXT," +
                                        "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // SqlClient schema: [Object Path] is nvarchar(3096) rather
                                    // than nvarchar(max) because SQL Server cannot use an
                                    // nvarchar(max) column as an index key, and cmd2 indexes that
                                    // column.
                                    cmd = "create table MailboxGeneral(" +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Object Name] nvarchar(max)," +
                                        "[Display Name] nvarchar(max)," +
                                        "[Alias] nvarchar(max)," +
                                        "[Initials] nvarchar(max)," +
                                        "[First Name] nvarchar(max)," +
                                        "[Last Name] nvarchar(max)," +
                                        "[Office] nvarchar(max)," +
                                        "[Manager] nvarchar(max)," +
                                        "[Assistant Name] nvarchar(max)," +
                                        "[Department] nvarchar(max)," +
                                        "[Company] nvarchar(max)," +
                                        "[E-mail] nvarchar(255)," +
                                        "[Notes] nvarchar(max)," +
                                        "[Web Page] nvarchar(max)," +
                                        "[Phone] nvarchar(max)," +
                                        "[Home Phone] nvarchar(max)," +
                                        "[Mobile Phone] nvarchar(max)," +
                                        "[Fax] nvarchar(max)," +
                                        "[Pager] nvarchar(max)," +
                                        "[Other Mobile Phone] nvarchar(max)," +
                                        "[Other Home Phone] nvarchar(max)," +
                                        "[Other Telephone] nvarchar(max)," +
                                        "[Other Fax] nvarchar(max)," +
                                        "[Street Address] nvarchar(max)," +
                                        "[State or Province] nvarchar(max)," +
                                        "[Postal Code] nvarchar(max)," +
                                        "[Post Office Box] nvarchar(max)," +
                                        "[City] nvarchar(max)," +
                                        "[Country or Region] nvarchar(max)," +
                                        "[Created] nvarchar(max)," +
                                        "[Modified] nvarchar(max)," +
                                        "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    // SQL Server index names need only be unique within their
                                    // table, so sharing idxObjectPath1 across SqlClient tables is
                                    // allowed. The index speeds lookups and joins on [Object
                                    // Path], which the mailbox detail tables also carry.
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxGeneral ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    // SQLite schema: declared types are only affinity hints. Any
                                    // type containing CHAR gets TEXT affinity, so nvarchar,
                                    // nvarchar(255) and nvarchar(3096) behave alike and no length
                                    // is enforced; a 5000-character path is stored whole.
                                    cmd = "create table MailboxGeneral(" +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Object Name] nvarchar," +
                                        "[Display Name] nvarchar," +
                                        "[Alias] nvarchar," +
                                        "[Initials] nvarchar," +
                                        "[First Name] nvarchar," +
                                        "[Last Name] nvarchar," +
                                        "[Office] nvarchar," +
                                        "[Manager] nvarchar," +
                                        "[Assistant Name] nvarchar," +
                                        "[Department] nvarchar," +
                                        "[Company] nvarchar," +
                                        "[E-mail] nvarchar(255)," +
                                        "[Notes] nvarchar," +
                                        "[Web Page] nvarchar," +
                                        "[Phone] nvarchar," +
                                        "[Home Phone] nvarchar," +
                                        "[Mobile Phone] nvarchar," +
                                        "[Fax] nvarchar," +
                                        "[Pager] nvarchar," +
                                        "[Other Mobile Phone] nvarchar," +
                                        "[Other Home Phone] nvarchar," +
                                        "[Other Telephone] nvarchar," +
                                        "[Other Fax] nvarchar," +
                                        "[Street Address] nvarchar," +
                                        "[State or Province] nvarchar," +
                                        "[Postal Code] nvarchar," +
                                        "[Post Office Box] nvarchar," +
                                        "[City] nvarchar," +
                                        "[Country or Region] nvarchar," +
                                        "[Created] nvarchar," +
                                        "[Modified] nvarchar," +
                                        "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    // The SQLite index statement runs on the same command object,
                                    // immediately after the CREATE TABLE succeeds.
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxGeneral ([Object Path])";
                                }


                                // Every case ends with break after setting the strings. Nothing
                                // runs inside the switch; the single execution step after it sends
                                // whatever cmd and cmd2 now hold.
                                break;

                            // MailUserGeneral has the same 32 attribute columns, types and index
                            // as MailboxGeneral under a different name. GetTableNames lists it for
                            // MU1 to MU6.
                            case "MailUserGeneral":

                                if (DBType == 0)
                                    cmd = "create table MailUserGeneral(" +
                                        "[Object Path] LONGTEXT," +
                                        "[Object Name] LONGTEXT," +
                                        "[Display Name] LONGTEXT," +
                                        "[Alias] LONGTEXT," +
                                        "[Initials] LONGTEXT," +
                                        "[First Name] LONGTEXT," +
                                        "[Last Name] LONGTEXT," +
                                        "[Office] LONGTEXT," +
                                        "[Manager] LONGTEXT," +
                                        "[Assistant Name] LONGTEXT," +
                                        "[Department] LONGTEXT," +
                                        "[Company] LONGTEXT," +
                                        "[E-mail] nvarchar(255)," +
                                        "[Notes] LONGTEXT," +
                                        "[Web Page] LONGTEXT," +
                                        "[Phone] LONGTEXT," +
                                        "[Home Phone] LONGTEXT," +
                                        "[Mobile Phone] LONGTEXT," +
                                        "[Fax] LONGTEXT," +
                                        "[Pager] LONGTEXT," +
                                        "[Other Mobile Phone] LONGTEXT," +
                                        "[Other Home Phone] LONGTEXT," +
                                        "[Other Telephone] LONGTEXT," +
                                        "[Other Fax] LONGTEXT," +
                                        "[Street Address] LONGTEXT," +
                                        "[State or Province] LONGTEXT," +
                                        "[Postal Code] LONGTEXT," +
                                        "[Post Office Box] LONGTEXT," +
                                        "[City] LONGTEXT," +
                                        "[Country or Region] LONGTEXT," +
                                        "[Created] LONGTEXT," +
                                        "[Modified] LONGTEXT," +
                                        "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // The SqlClient variant matches MailboxGeneral's, with [Object
                                    // Path] bounded so that cmd2 can index it.
                                    cmd = "create table MailUserGeneral(" +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Object Name] nvarchar(max)," +
                                        "[Display Name] nvarchar(max)," +
                                        "[Alias] nvarchar(max)," +
                                        "[Initials] nvarchar(max)," +
                                        "[First Name] nvarchar(max)," +
                                        "[Last Name] nvarchar(max)," +
                                        "[Office] nvarchar(max)," +
                                        "[Manager] nvarchar(max)," +
                                        "[Assistant Name] nvarchar(max)," +
                                        "[Department] nvarchar(max)," +
                                        "[Company] nvarchar(max)," +
                                        "[E-mail] nvarchar(255)," +
                                        "[Notes] nvarchar(max)," +
                                        "[Web Page] nvarchar(max)," +
                                        "[Phone] nvarchar(max)," +
                                        "[Home Phone] nvarchar(max)," +
                                        "[Mobile Phone] nvarchar(max)," +
                                        "[Fax] nvarchar(max)," +
                                        "[Pager] nvarchar(max)," +
                                        "[Other Mobile Phone] nvarchar(max)," +
                                        "[Other Home Phone] nvarchar(max)," +
                                        "[Other Telephone] nvarchar(max)," +
                                        "[Other Fax] nvarchar(max)," +
                                        "[Street Address] nvarchar(max)," +
                                        "[State or Province] nvarchar(max)," +
                                        "[Postal Code] nvarchar(max)," +
                                        "[Post Office Box] nvarchar(max)," +
                                        "[City] nvarchar(max)," +
                                        "[Country or Region] nvarchar(max)," +
                                        "[Created] nvarchar(max)," +
                                        "[Modified] nvarchar(max)," +
                                        "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    // Index on the bounded [Object Path] column; it is created
                                    // only on the first call, when the table itself is new.
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailUserGeneral ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    // SQLite variant. [Object Path] keeps its nvarchar(3096)
                                    // label, but SQLite does not enforce that length.
                                    cmd = "create table MailUserGeneral(" +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Object Name] nvarchar," +
                                        "[Display Name] nvarchar," +
                                        "[Alias] nvarchar," +
                                        "[Initials] nvarchar," +
                                        "[First Name] nvarchar," +
                                        "[Last Name] nvarchar," +
                                        "[Office] nvarchar," +
                                        "[Manager] nvarchar," +
                                        "[Assistant Name] nvarchar," +
                                        "[Department] nvarchar," +
                                        "[Company] nvarchar," +
                                        "[E-mail] nvarchar(255)," +
                                        "[Notes] nvarchar," +
                                        "[Web Page] nvarchar," +
                                        "[Phone] nvarchar," +
                                        "[Home Phone] nvarchar," +
                                        "[Mobile Phone] nvarchar," +
                                        "[Fax] nvarchar," +
                                        "[Pager] nvarchar," +
                                        "[Other Mobile Phone] nvarchar," +
                                        "[Other Home Phone] nvarchar," +
                                        "[Other Telephone] nvarchar," +
                                        "[Other Fax] nvarchar," +
                                        "[Street Address] nvarchar," +
                                        "[State or Province] nvarchar," +
                                        "[Postal Code] nvarchar," +
                                        "[Post Office Box] nvarchar," +
                                        "[City] nvarchar," +
                                        "[Country or Region] nvarchar," +
                                        "[Created] nvarchar," +
                                        "[Modified] nvarchar," +
                                        "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailUserGeneral ([Object Path])";
                                }
                                break;

                            // MailboxEmail stores [Email Address Type] and [Email Address] next to
                            // the identifying name columns. MB3 lists it. The same layout is
                            // repeated for MailUserEmail and DistributionGroupEmail.
                            case "MailboxEmail":

                                if (DBType == 0)
                                    cmd = "create table MailboxEmail(" +
                                        "[Object Path] LONGTEXT," +
                                        "[Object Name] LONGTEXT," +
                                        "[Display Name] LONGTEXT," +
                                        "[Alias] LONGTEXT," +
                                        "[Email Address Type] LONGTEXT," +
                                        "[Email Address] LONGTEXT," +
                                        "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // In the SqlClient variant both address columns are
                                    // nvarchar(max); only [Object Path] is bounded, because it is
                                    // the indexed column.
                                    cmd = "create table MailboxEmail(" +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Object Name] nvarchar(max)," +
                                        "[Display Name] nvarchar(max)," +
                                        "[Alias] nvarchar(max)," +
                                        "[Email Address Type] nvarchar(max)," +
                                        "[Email Address] nvarchar(max)," +
                                        "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxEmail ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    // In the SQLite variant every text column except [Object Path]
                                    // is a bare nvarchar, which still gets TEXT affinity.
                                    cmd = "create table MailboxEmail(" +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Object Name] nvarchar," +
                                        "[Display Name] nvarchar," +
                                        "[Alias] nvarchar," +
                                        "[Email Address Type] nvarchar," +
                                        "[Email Address] nvarchar," +
                                        "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxEmail ([Object Path])";
                                }
                                break;

                            // MailboxActivity stores first and last activity dates per folder as
                            // text, not datetime. No report id in GetTableNames maps to it, so
                            // ClearData never empties it; it is created only when a caller names
                            // it directly.
                            case "MailboxActivity":

                                if (DBType == 0)
                                    cmd = "create table MailboxActivity(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Folder Name] LONGTEXT," +
                                    "[Folder Path] LONGTEXT," +
                                    "[First Activity Date] LONGTEXT," +
                                    "[Last Activity Date] LONGTEXT," +
                                    "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // SqlClient variant: the activity dates are nvarchar(max)
                                    // strings, so date ordering and filtering work on text, not on
                                    // date values.
                                    cmd = "create table MailboxActivity(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Folder Name] nvarchar(max)," +
                                    "[Folder Path] nvarchar(max)," +
                                    "[First Activity Date] nvarchar(max)," +
                                    "[Last Activity Date] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxActivity ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    // The SQLite variant matches the others, with bare nvarchar
                                    // text columns.
                                    cmd = "create table MailboxActivity(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Folder Name] nvarchar," +
                                    "[Folder Path] nvarchar," +
                                    "[First Activity Date] nvarchar," +
                                    "[Last Activity Date] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxActivity ([Object Path])";
                                }
                                break;

                            // Unlike the general tables, MailboxQuota stores five size limits as
                            // integers in every dialect: outgoing and incoming message size, and
                            // the warning, prohibit send, and prohibit send-and-receive
                            // thresholds, all in KB. Flag columns such as [Use Default DB Quota]
                            // are five-character text. MB4 to MB9, MB11 to MB14 and MB16 list this
                            // table.
                            case "MailboxQuota":

                                // OLE DB variant: [E-mail] is LONGTEXT here, whereas the SqlClient
                                // and SQLite variants bound it at 255 characters.
                                if (DBType == 0)
                                    cmd = "create table MailboxQuota(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] LONGTEXT," +
                                    "[Display Name] LONGTEXT," +
                                    "[Alias] LONGTEXT," +
                                    "[E-mail] LONGTEXT," +
                                    "[Mailbox Plan] LONGTEXT," +
                                    "[Managed Folder Mailbox Policy] LONGTEXT," +
                                    "[Retention Start Date] LONGTEXT," +
                                    "[Retention End Date] LONGTEXT," +
                                    "[Outgoing Message Size (KB)] Integer," +
                                    "[Incoming Message Size (KB)] Integer," +
                                    "[Accept Messages From] LONGTEXT," +
                                    "[Reject Messages From] LONGTEXT," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Home Server] LONGTEXT," +
                                    "[Issue warning at (KB)] Integer," +
                                    "[Prohibit send at (KB)] Integer," +
                                    "[Prohibit send and receive at (KB)] Integer," +
                                    "[Deleted Item Retention Settings] nvarchar(32)," +
                                    "[Keep deleted item for (days)] LONGTEXT," +
                                    "[Forwarding address to] LONGTEXT," +
                                    "[Give Send on behalf of permission to] LONGTEXT," +
                                    "[Deliver messages to both forwarding address and mailbox] nvarchar(5)," +
                                    "[Do not permanently delete items] nvarchar(5)," +
                                    "[Recipient Limits] LONGTEXT," +
                                    "[Mailboxes hidden from Address Book] LONGTEXT," +
                                    "[Use Default DB Quota] nvarchar(5)," +
                                    "[Account is disabled] nvarchar(5)," +
                                    "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // In this SqlClient variant, [Forwarding address to] and [Give
                                    // Send on behalf of permission to] are capped at 255
                                    // characters; the OLE DB variant leaves both as LONGTEXT. The
                                    // KB columns are 32-bit int, so their largest value is
                                    // 2,147,483,647.
                                    cmd = "create table MailboxQuota(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Display Name] nvarchar(max)," +
                                    "[Alias] nvarchar(max)," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Mailbox Plan] nvarchar(max)," +
                                    "[Managed Folder Mailbox Policy] nvarchar(max)," +
                                    "[Retention Start Date] nvarchar(max)," +
                                    "[Retention End Date] nvarchar(max)," +
                                    "[Outgoing Message Size (KB)] int," +
                                    "[Incoming Message Size (KB)] int," +
                                    "[Accept Messages From] nvarchar(max)," +
                                    "[Reject Messages From] nvarchar(max)," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Home Server] nvarchar(max)," +
                                    "[Issue warning at (KB)] int," +
                                    "[Prohibit send at (KB)] int," +
                                    "[Prohibit send and receive at (KB)] int," +
                                    "[Deleted Item Retention Settings] nvarchar(32)," +
                                    "[Keep deleted item for (days)] nvarchar(max)," +
                                    "[Forwarding address to] nvarchar(255)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Deliver messages to both forwarding address and mailbox] nvarchar(5)," +
                                    "[Do not permanently delete items] nvarchar(5)," +
                                    "[Recipient Limits] nvarchar(max)," +
                                    "[Mailboxes hidden from Address Book] nvarchar(max)," +
                                    "[Use Default DB Quota] nvarchar(5)," +
                                    "[Account is disabled] nvarchar(5)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxQuota ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    // SQLite variant. The int columns get INTEGER affinity, so
                                    // numeric strings such as 10240 are stored as numbers.
                                    cmd = "create table MailboxQuota(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar," +
                                    "[Display Name] nvarchar," +
                                    "[Alias] nvarchar," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Mailbox Plan] nvarchar," +
                                    "[Managed Folder Mailbox Policy] nvarchar," +
                                    "[Retention Start Date] nvarchar," +
                                    "[Retention End Date] nvarchar," +
                                    "[Outgoing Message Size (KB)] int," +
                                    "[Incoming Message Size (KB)] int," +
                                    "[Accept Messages From] nvarchar," +
                                    "[Reject Messages From] nvarchar," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Home Server] nvarchar," +
                                    "[Issue warning at (KB)] int," +
                                    "[Prohibit send at (KB)] int," +
                                    "[Prohibit send and receive at (KB)] int," +
                                    "[Deleted Item Retention Settings] nvarchar(32)," +
                                    "[Keep deleted item for (days)] nvarchar," +
                                    "[Forwarding address to] nvarchar(255)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Deliver messages to both forwarding address and mailbox] nvarchar(5)," +
                                    "[Do not permanently delete items] nvarchar(5)," +
                                    "[Recipient Limits] nvarchar," +
                                    "[Mailboxes hidden from Address Book] nvarchar," +
                                    "[Use Default DB Quota] nvarchar(5)," +
                                    "[Account is disabled] nvarchar(5)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxQuota ([Object Path])";
                                }
                                break;

                            // MailboxPermission has seven text columns, [Object Name] through
                            // [Inheritance Type], plus the session columns. MB10 lists it
                            // alongside MailboxGeneral. SetMailboxPermission further on has the
                            // same seven columns without [SessionIndex] and [CurrentDate].
                            case "MailboxPermission":

                                if (DBType == 0)
                                    cmd = "create table MailboxPermission(" +
                                    "[Object Name] LONGTEXT," +
                                    "[User] LONGTEXT," +
                                    "[Type] LONGTEXT," +
                                    "[Permission] LONGTEXT," +
                                    "[Inherited] LONGTEXT," +
                                    "[State] LONGTEXT," +
                                    "[Inheritance Type] LONGTEXT," +
                                    "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // SqlClient variant with every permission column as
                                    // nvarchar(max).
                                    cmd = "create table MailboxPermission(" +
                                    "[Object Name] nvarchar(max)," +
                                    "[User] nvarchar(max)," +
                                    "[Type] nvarchar(max)," +
                                    "[Permission] nvarchar(max)," +
                                    "[Inherited] nvarchar(max)," +
                                    "[State] nvarchar(max)," +
                                    "[Inheritance Type] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxPermission ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    // SQLite variant with every permission column as bare
                                    // nvarchar.
                                    cmd = "create table MailboxPermission(" +
                                    "[Object Name] nvarchar," +
                                    "[User] nvarchar," +
                                    "[Type] nvarchar," +
                                    "[Permission] nvarchar," +
                                    "[Inherited] nvarchar," +
                                    "[State] nvarchar," +
                                    "[Inheritance Type] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxPermission ([Object Path])";
                                }
                                break;

                            // MailboxSize keeps five integer statistics: total size and deleted
                            // items in KB, and counts of items, associated messages and deleted
                            // items. Logon and logoff times are 30-character text, not dates. MB14
                            // and MB19 list it.
                            case "MailboxSize":

                                if (DBType == 0)
                                    cmd = "create table MailboxSize(" +
                                    "[Server Name] nvarchar(100)," +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] LONGTEXT," +
                                    "[Display Name] LONGTEXT," +
                                    "[Mailbox Type] nvarchar(255)," +
                                    "[Windows NT Account] nvarchar(255)," +
                                    "[Database Name] nvarchar(255)," +
                                    "[Total Size (KB)] Integer," +
                                    "[Total number of items] Integer," +
                                    "[Last Logon Time] nvarchar(30)," +
                                    "[Last Logoff Time] nvarchar(30)," +
                                    "[Deleted Items (KB)] Integer," +
                                    "[Full Mailbox Directory Name] LONGTEXT," +
                                    "[Storage Limits] nvarchar(50)," +
                                    "[Total number of associated messages] Integer," +
                                    "[Total number of deleted items] Integer," +
                                    "[Last Logged On User Account] LONGTEXT," +

                                    "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // In the SqlClient variant, [Object Name] is nvarchar(255)
                                    // while [Display Name] and the directory and account columns
                                    // are nvarchar(max).
                                    cmd = "create table MailboxSize(" +
                                    "[Server Name] nvarchar(100)," +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Display Name] nvarchar(max)," +
                                    "[Mailbox Type] nvarchar(255)," +
                                    "[Windows NT Account] nvarchar(255)," +
                                    "[Database Name] nvarchar(255)," +
                                    "[Total Size (KB)] int," +
                                    "[Total number of items] int," +
                                    "[Last Logon Time] nvarchar(30)," +
                                    "[Last Logoff Time] nvarchar(30)," +
                                    "[Deleted Items (KB)] int," +
                                    "[Full Mailbox Directory Name] nvarchar(max)," +
                                    "[Storage Limits] nvarchar(50)," +
                                    "[Total number of associated messages] int," +
                                    "[Total number of deleted items] int," +
                                    "[Last Logged On User Account] nvarchar(max)," +

                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxSize ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    // SQLite variant. Sizes above 2,147,483,647 fit here because
                                    // SQLite integers are 64-bit, unlike the SqlClient int
                                    // columns.
                                    cmd = "create table MailboxSize(" +
                                    "[Server Name] nvarchar(100)," +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Display Name] nvarchar," +
                                    "[Mailbox Type] nvarchar(255)," +
                                    "[Windows NT Account] nvarchar(255)," +
                                    "[Database Name] nvarchar(255)," +
                                    "[Total Size (KB)] int," +
                                    "[Total number of items] int," +
                                    "[Last Logon Time] nvarchar(30)," +
                                    "[Last Logoff Time] nvarchar(30)," +
                                    "[Deleted Items (KB)] int," +
                                    "[Full Mailbox Directory Name] nvarchar," +
                                    "[Storage Limits] nvarchar(50)," +
                                    "[Total number of associated messages] int," +
                                    "[Total number of deleted items] int," +
                                    "[Last Logged On User Account] nvarchar," +

                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxSize ([Object Path])";
                                }
                                break;

                            // Unlike MailboxSize, MailboxLastLogon stores logon, logoff, created
                            // and modified times as datetime, so inserted values must be dates or
                            // null. MBL20 is the only report id that lists it.
                            case "MailboxLastLogon":

                                if (DBType == 0)
                                    cmd = "create table MailboxLastLogon(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] LONGTEXT," +
                                    "[Display Name] LONGTEXT," +
                                    "[Alias] LONGTEXT," +
                                    "[Email Address] LONGTEXT," +
                                    "[Last Logon Time] datetime, " +
                                    "[Last Logoff Time] datetime, " +
                                    "[Created Date] datetime, " +
                                    "[Modified Date] datetime, " +
                                    "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // The SqlClient variant uses datetime for the four time
                                    // columns and nvarchar(max) for the identifying text.
                                    cmd = "create table MailboxLastLogon(" +
                                    "[Object Path] nvarchar(max)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Display Name] nvarchar(max)," +
                                    "[Alias] nvarchar(max)," +
                                    "[Email Address] nvarchar(max)," +
                                    "[Last Logon Time] datetime, " +
                                    "[Last Logoff Time] datetime, " +
                                    "[Created Date] datetime, " +
                                    "[Modified Date] datetime, " +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxLastLogon ([Object Path])";
                                }
                                else if (DBType == 2)
                                    cmd = "create table MailboxLastLogon(" +
                                    "[Object Path] nvarchar," +
                                    "[Object Name] nvarchar," +
                                    "[Display Name] nvarchar," +
                                    "[Alias] nvarchar," +
                                    "[Email Address] nvarchar," +
                                    "[Last Logon Time] datetime, " +
                                    "[Last Logoff Time] datetime, " +
                                    "[Created Date] datetime, " +
                                    "[Modified Date] datetime, " +
                                    "[Timestamp] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                                // The SQLite variant sets no index statement, so for DBType 2 only
                                // the CREATE TABLE runs for this table.
                                break;

                            // InactiveMailboxes has the same 17 data columns as MailboxSize,
                            // except that [Last Logon Time] and [Last Logoff Time] are datetime
                            // instead of 30-character text. MB20 lists it.
                            case "InactiveMailboxes":

                                if (DBType == 0)
                                    cmd = "create table InactiveMailboxes(" +
                                    "[Server Name] nvarchar(100)," +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] LONGTEXT," +
                                    "[Display Name] LONGTEXT," +
                                    "[Mailbox Type] nvarchar(255)," +
                                    "[Windows NT Account] nvarchar(255)," +
                                    "[Database Name] nvarchar(255)," +
                                    "[Total Size (KB)] Integer," +
                                    "[Total number of items] Integer," +
                                    "[Last Logon Time] datetime," +
                                    "[Last Logoff Time] datetime," +
                                    "[Deleted Items (KB)] Integer," +
                                    "[Full Mailbox Directory Name] LONGTEXT," +
                                    "[Storage Limits] nvarchar(50)," +
                                    "[Total number of associated messages] Integer," +
                                    "[Total number of deleted items] Integer," +
                                    "[Last Logged On User Account] LONGTEXT," +

                                    "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // The SqlClient variant bounds [Object Path] at 3096 and
                                    // [Object Name] at 255, matching MailboxSize.
                                    cmd = "create table InactiveMailboxes(" +
                                    "[Server Name] nvarchar(100)," +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Display Name] nvarchar(max)," +
                                    "[Mailbox Type] nvarchar(255)," +
                                    "[Windows NT Account] nvarchar(255)," +
                                    "[Database Name] nvarchar(255)," +
                                    "[Total Size (KB)] int," +
                                    "[Total number of items] int," +
                                    "[Last Logon Time] datetime," +
                                    "[Last Logoff Time] datetime," +
                                    "[Deleted Items (KB)] int," +
                                    "[Full Mailbox Directory Name] nvarchar(max)," +
                                    "[Storage Limits] nvarchar(50)," +
                                    "[Total number of associated messages] int," +
                                    "[Total number of deleted items] int," +
                                    "[Last Logged On User Account] nvarchar(max)," +

                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON InactiveMailboxes ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table InactiveMailboxes(" +
                                    "[Server Name] nvarchar(100)," +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Display Name] nvarchar," +
                                    "[Mailbox Type] nvarchar(255)," +
                                    "[Windows NT Account] nvarchar(255)," +
                                    "[Database Name] nvarchar(255)," +
                                    "[Total Size (KB)] int," +
                                    "[Total number of items] int," +
                                    "[Last Logon Time] datetime," +
                                    "[Last Logoff Time] datetime," +
                                    "[Deleted Items (KB)] int," +
                                    "[Full Mailbox Directory Name] nvarchar," +
                                    "[Storage Limits] nvarchar(50)," +
                                    "[Total number of associated messages] int," +
                                    "[Total number of deleted items] int," +
                                    "[Last Logged On User Account] nvarchar," +

                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON InactiveMailboxes ([Object Path])";
                                }
                                break;

                            // MailboxFolderSecurity has one row shape per folder: folder name and
                            // path, [Account Name] and [Permission Level], all text. MB15 lists
                            // it.
                            case "MailboxFolderSecurity":

                                if (DBType == 0)
                                    cmd = "create table MailboxFolderSecurity(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Folder Name] LONGTEXT," +
                                    "[Folder Path] LONGTEXT," +
                                    "[Account Name] LONGTEXT," +
                                    "[Permission Level] LONGTEXT," +
                                    "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // The SqlClient variant keeps everything except [Object Path]
                                    // as nvarchar(max).
                                    cmd = "create table MailboxFolderSecurity(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Folder Name] nvarchar(max)," +
                                    "[Folder Path] nvarchar(max)," +
                                    "[Account Name] nvarchar(max)," +
                                    "[Permission Level] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxFolderSecurity ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table MailboxFolderSecurity(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Folder Name] nvarchar," +
                                    "[Folder Path] nvarchar," +
                                    "[Account Name] nvarchar," +
                                    "[Permission Level] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxFolderSecurity ([Object Path])";
                                }
                                break;

                            // ExternalInboxItem1 has item columns from [From] to [Item Last
                            // Modified Time], with dates stored as 255-character text and size as
                            // an integer in KB. Its last data column comes straight before
                            // [SessionIndex]; there is no [Timestamp] column, so inserts must not
                            // name one. MI7 lists it.
                            case "ExternalInboxItem1":

                                if (DBType == 0)
                                    cmd = "create table ExternalInboxItem1(" +
                                        "[Object Path] LONGTEXT," +
                                        "[From] nvarchar(255)," +
                                        "[To] nvarchar(255)," +
                                        "[Subject] LONGTEXT," +
                                        "[Folder Name] LONGTEXT," +
                                        "[Folder Path] LONGTEXT," +
                                        "[Item Size (KB)] Integer," +
                                        "[Has Attachments] nvarchar(5)," +
                                        "[Item Created Date] nvarchar(255)," +
                                        "[Item Received Date] nvarchar(255)," +
                                        "[Item Sent Date] nvarchar(255)," +
                                        "[Item Last Modified Name] nvarchar(255)," +
                                        "[Item Last Modified Time] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // SqlClient variant: [From] and [To] are capped at 255
                                    // characters, while [Subject] is nvarchar(max).
                                    cmd = "create table ExternalInboxItem1(" +
                                        "[Object Path] nvarchar(3096)," +
                                        "[From] nvarchar(255)," +
                                        "[To] nvarchar(255)," +
                                        "[Subject] nvarchar(max)," +
                                        "[Folder Name] nvarchar(max)," +
                                        "[Folder Path] nvarchar(max)," +
                                        "[Item Size (KB)] int," +
                                        "[Has Attachments] nvarchar(5)," +
                                        "[Item Created Date] nvarchar(255)," +
                                        "[Item Received Date] nvarchar(255)," +
                                        "[Item Sent Date] nvarchar(255)," +
                                        "[Item Last Modified Name] nvarchar(255)," +
                                        "[Item Last Modified Time] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ExternalInboxItem1 ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table ExternalInboxItem1(" +
                                        "[Object Path] nvarchar(3096)," +
                                        "[From] nvarchar(255)," +
                                        "[To] nvarchar(255)," +
                                        "[Subject] nvarchar," +
                                        "[Folder Name] nvarchar," +
                                        "[Folder Path] nvarchar," +
                                        "[Item Size (KB)] int," +
                                        "[Has Attachments] nvarchar(5)," +
                                        "[Item Created Date] nvarchar(255)," +
                                        "[Item Received Date] nvarchar(255)," +
                                        "[Item Sent Date] nvarchar(255)," +
                                        "[Item Last Modified Name] nvarchar(255)," +
                                        "[Item Last Modified Time] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ExternalInboxItem1 ([Object Path])";
                                }
                                break;

                            // ExternalSentItem1 has the same columns and types as
                            // ExternalInboxItem1, including the absence of [Timestamp]. MI8 lists
                            // it.
                            case "ExternalSentItem1":

                                if (DBType == 0)
                                    cmd = "create table ExternalSentItem1(" +
                                        "[Object Path] LONGTEXT, " +
                                        "[From] nvarchar(255)," +
                                        "[To] nvarchar(255)," +
                                        "[Subject] LONGTEXT," +
                                        "[Folder Name] LONGTEXT," +
                                        "[Folder Path] LONGTEXT," +
                                        "[Item Size (KB)] Integer," +
                                        "[Has Attachments] nvarchar(5)," +
                                        "[Item Created Date] nvarchar(255)," +
                                        "[Item Received Date] nvarchar(255)," +
                                        "[Item Sent Date] nvarchar(255)," +
                                        "[Item Last Modified Name] nvarchar(255)," +
                                        "[Item Last Modified Time] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table ExternalSentItem1(" +
                                        "[Object Path] nvarchar(3096), " +
                                        "[From] nvarchar(255)," +
                                        "[To] nvarchar(255)," +
                                        "[Subject] nvarchar(max)," +
                                        "[Folder Name] nvarchar(max)," +
                                        "[Folder Path] nvarchar(max)," +
                                        "[Item Size (KB)] int," +
                                        "[Has Attachments] nvarchar(5)," +
                                        "[Item Created Date] nvarchar(255)," +
                                        "[Item Received Date] nvarchar(255)," +
                                        "[Item Sent Date] nvarchar(255)," +
                                        "[Item Last Modified Name] nvarchar(255)," +
                                        "[Item Last Modified Time] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ExternalSentItem1 ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table ExternalSentItem1(" +
                                        "[Object Path] nvarchar(3096), " +
                                        "[From] nvarchar(255)," +
                                        "[To] nvarchar(255)," +
                                        "[Subject] nvarchar," +
                                        "[Folder Name] nvarchar," +
                                        "[Folder Path] nvarchar," +
                                        "[Item Size (KB)] int," +
                                        "[Has Attachments] nvarchar(5)," +
                                        "[Item Created Date] nvarchar(255)," +
                                        "[Item Received Date] nvarchar(255)," +
                                        "[Item Sent Date] nvarchar(255)," +
                                        "[Item Last Modified Name] nvarchar(255)," +
                                        "[Item Last Modified Time] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ExternalSentItem1 ([Object Path])";
                                }
                                break;

                            // MailboxFolderAttachment stores attachment name, extension, path,
                            // size and last access time per folder. [Attachment Size] is
                            // 255-character text, not a number, so sums or sorts on it work on
                            // strings. MB18 lists it.
                            case "MailboxFolderAttachment":

                                if (DBType == 0)
                                    cmd = "create table MailboxFolderAttachment(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Folder Name] LONGTEXT," +
                                    "[Folder Path] LONGTEXT," +
                                    "[Attachment Name] LONGTEXT," +
                                    "[Attachment Extension] LONGTEXT," +
                                    "[Attachment Path] LONGTEXT," +
                                    "[Attachment Size] nvarchar(255)," +
                                    "[Last Access Time] LONGTEXT," +
                                    "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // The SqlClient variant keeps [Attachment Size] at
                                    // nvarchar(255) and makes the other attachment columns
                                    // nvarchar(max).
                                    cmd = "create table MailboxFolderAttachment(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Folder Name] nvarchar(max)," +
                                    "[Folder Path] nvarchar(max)," +
                                    "[Attachment Name] nvarchar(max)," +
                                    "[Attachment Extension] nvarchar(max)," +
                                    "[Attachment Path] nvarchar(max)," +
                                    "[Attachment Size] nvarchar(255)," +
                                    "[Last Access Time] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxFolderAttachment ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table MailboxFolderAttachment(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Folder Name] nvarchar," +
                                    "[Folder Path] nvarchar," +
                                    "[Attachment Name] nvarchar," +
                                    "[Attachment Extension] nvarchar," +
                                    "[Attachment Path] nvarchar," +
                                    "[Attachment Size] nvarchar(255)," +
                                    "[Last Access Time] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxFolderAttachment ([Object Path])";
                                }
                                break;

                            // MailboxFolderProperties keeps five integer counts per folder: total
                            // size in KB, items and deleted items in the folder, and the same two
                            // counts including subfolders. [Created Date] is text. MB17 lists it.
                            case "MailboxFolderProperties":

                                if (DBType == 0)
                                    cmd = "create table MailboxFolderProperties(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Folder Name] LONGTEXT," +
                                    "[Folder Path] LONGTEXT," +
                                    "[Total Size (KB)] Integer," +
                                    "[Created Date] nvarchar(255)," +
                                    "[Folder Type] nvarchar(255)," +
                                    "[Items in Folder] Integer," +
                                    "[Deleted Items in Folder] Integer," +
                                    "[Items in Folder and Subfolders] Integer," +
                                    "[Deleted Items in Folder and Subfolders] Integer," +
                                    "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // In the SqlClient variant, [Created Date] and [Folder Type]
                                    // are nvarchar(max), whereas the OLE DB variant bounds both at
                                    // 255.
                                    cmd = "create table MailboxFolderProperties(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Folder Name] nvarchar(max)," +
                                    "[Folder Path] nvarchar(max)," +
                                    "[Total Size (KB)] int," +
                                    "[Created Date] nvarchar(max)," +
                                    "[Folder Type] nvarchar(max)," +
                                    "[Items in Folder] int," +
                                    "[Deleted Items in Folder] int," +
                                    "[Items in Folder and Subfolders] int," +
                                    "[Deleted Items in Folder and Subfolders] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxFolderProperties ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table MailboxFolderProperties(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Folder Name] nvarchar," +
                                    "[Folder Path] nvarchar," +
                                    "[Total Size (KB)] int," +
                                    "[Created Date] nvarchar," +
                                    "[Folder Type] nvarchar," +
                                    "[Items in Folder] int," +
                                    "[Deleted Items in Folder] int," +
                                    "[Items in Folder and Subfolders] int," +
                                    "[Deleted Items in Folder and Subfolders] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailboxFolderProperties ([Object Path])";
                                }
                                break;

                            // MailUserEmail mirrors MailboxEmail column for column, for mail
                            // users. MU3 lists it.
                            case "MailUserEmail":

                                if (DBType == 0)
                                    cmd = "create table MailUserEmail(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] LONGTEXT," +
                                    "[Display Name] LONGTEXT," +
                                    "[Alias] LONGTEXT," +
                                    "[Email Address Type] LONGTEXT," +
                                    "[Email Address] LONGTEXT," +
                                    "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table MailUserEmail(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Display Name] nvarchar(max)," +
                                    "[Alias] nvarchar(max)," +
                                    "[Email Address Type] nvarchar(max)," +
                                    "[Email Address] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailUserEmail ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table MailUserEmail(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar," +
                                    "[Display Name] nvarchar," +
                                    "[Alias] nvarchar," +
                                    "[Email Address Type] nvarchar," +
                                    "[Email Address] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailUserEmail ([Object Path])";
                                }
                                break;

                            // MailUserExSettings carries message limits as text, unlike the
                            // integer limits in MailboxQuota. Its column is spelled
                            // [RecipientType] without a space, while the group and contact tables
                            // use [Recipient Type]. MU4 to MU7 list it.
                            case "MailUserExSettings":

                                if (DBType == 0)
                                    cmd = "create table MailUserExSettings(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] LONGTEXT," +
                                    "[Display Name] LONGTEXT," +
                                    "[Alias] LONGTEXT," +
                                    "[E-mail] nvarchar(255)," +
                                    "[RecipientType] nvarchar(255)," +
                                    "[Outgoing Message Size (KB)] nvarchar(255)," +
                                    "[Incoming Message Size (KB)] LONGTEXT," +
                                    "[Accept Messages From] LONGTEXT," +
                                    "[Reject Messages From] LONGTEXT," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Forwarding address to] nvarchar(255)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Deliver messages to both forwarding address and mailbox] nvarchar(5)," +
                                    "[Recipient Limits] LONGTEXT," +
                                    "[Mailboxes hidden from Address Book] LONGTEXT," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // In the SqlClient variant, the two message-size columns are
                                    // nvarchar(max) text.
                                    cmd = "create table MailUserExSettings(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Display Name] nvarchar(max)," +
                                    "[Alias] nvarchar(max)," +
                                    "[E-mail] nvarchar(255)," +
                                    "[RecipientType] nvarchar(max)," +
                                    "[Outgoing Message Size (KB)] nvarchar(max)," +
                                    "[Incoming Message Size (KB)] nvarchar(max)," +
                                    "[Accept Messages From] nvarchar(max)," +
                                    "[Reject Messages From] nvarchar(max)," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Forwarding address to] nvarchar(255)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Deliver messages to both forwarding address and mailbox] nvarchar(5)," +
                                    "[Recipient Limits] nvarchar(max)," +
                                    "[Mailboxes hidden from Address Book] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailUserExSettings ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    // SQLite variant. The bounded lengths, 255, 10 and 5, are
                                    // labels only and are not enforced.
                                    cmd = "create table MailUserExSettings(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar," +
                                    "[Display Name] nvarchar," +
                                    "[Alias] nvarchar," +
                                    "[E-mail] nvarchar(255)," +
                                    "[RecipientType] nvarchar," +
                                    "[Outgoing Message Size (KB)] nvarchar," +
                                    "[Incoming Message Size (KB)] nvarchar," +
                                    "[Accept Messages From] nvarchar," +
                                    "[Reject Messages From] nvarchar," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Forwarding address to] nvarchar(255)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Deliver messages to both forwarding address and mailbox] nvarchar(5)," +
                                    "[Recipient Limits] nvarchar," +
                                    "[Mailboxes hidden from Address Book] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailUserExSettings ([Object Path])";
                                }
                                break;

                            // ReadMailItem defines the item layout shared by eight tables:
                            // ReadMailItem, MailSendAs, UnreadMailItem, DeletedMailItem,
                            // RecoverDeletedMailItem, HighMailItem, LowMailItem and JunkMailItem.
                            // Each has 15 data columns, with [Count] and [Item Size (KB)] as
                            // integers and every date as 255-character text. MI1 lists this table.
                            case "ReadMailItem":

                                if (DBType == 0)
                                    cmd = "create table ReadMailItem(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] Integer," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] LONGTEXT," +
                                    "[Item Size (KB)] Integer," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // SqlClient variant: only [Subject] is nvarchar(max); the
                                    // address, folder and date columns are capped at 255
                                    // characters.
                                    cmd = "create table ReadMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar(max)," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ReadMailItem ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    // SQLite variant of the shared item layout. The doubled space
                                    // after [Folder Name] is ordinary whitespace and changes
                                    // nothing.
                                    cmd = "create table ReadMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ReadMailItem ([Object Path])";
                                }
                                break;
                            // MailSendAs repeats ReadMailItem's column list exactly, for report
                            // MI10.
                            case "MailSendAs":

                                if (DBType == 0)
                                    cmd = "create table MailSendAs(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] Integer," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] LONGTEXT," +
                                    "[Item Size (KB)] Integer," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table MailSendAs(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar(max)," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailSendAs ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table MailSendAs(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailSendAs ([Object Path])";
                                }
                                break;
                            // MailItemDetails_2 has only SqlClient and SQLite variants, so DBType
                            // 0 leaves cmd empty. It extends the item layout to 22 data columns,
                            // adding From, To and Cc address columns, attachment name and size,
                            // and an [Is Read] flag. No index is set, and no report id in
                            // GetTableNames maps to it.
                            case "MailItemDetails_2":
                                // In the SqlClient variant every text column, [Timestamp]
                                // included, is nvarchar(max). The two KB size columns are float,
                                // so a value such as 12.5 is kept rather than rounded.
                                if (DBType == 1)
                                {
                                    cmd = "create table MailItemDetails_2(" +
                                        "[Object Path] nvarchar(max)," +
                                        "[Email Address] nvarchar(max)," +
                                        "[Folder Name]  nvarchar(max)," +
                                        "[Folder Path]  nvarchar(max)," +
                                        "[Count] int," +
                                        "[From] nvarchar(max)," +
                                        "[From Address] nvarchar(max)," +
                                        "[To] nvarchar(max)," +
                                        "[To Address] nvarchar(max)," +
                                        "[Cc] nvarchar(max)," +
                                        "[Cc Address] nvarchar(max)," +
                                        "[Subject] nvarchar(max)," +
                                        "[Item Size (KB)] float," +
                                        "[Has Attachments] nvarchar(max)," +
                                        "[Attachment Name] nvarchar(max)," +
                                        "[Attachment Size (KB)] float," +
                                        "[Is Read] nvarchar(max)," +
                                        "[Item Created Date] nvarchar(max)," +
                                        "[Item Received Date] nvarchar(max)," +
                                        "[Item Sent Date] nvarchar(max)," +
                                        "[Item Last Modified Name] nvarchar(max)," +
                                        "[Item Last Modified Time] nvarchar(max)," +
                                        "[Timestamp] nvarchar(max), [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                else if (DBType == 2)
                                {
                                    // In the SQLite variant the float columns get REAL affinity,
                                    // and every other text column is a bare nvarchar.
                                    cmd = "create table MailItemDetails_2(" +
                                        "[Object Path] nvarchar," +
                                        "[Email Address] nvarchar," +
                                        "[Folder Name]  nvarchar," +
                                        "[Folder Path]  nvarchar," +
                                        "[Count] int," +
                                        "[From] nvarchar," +
                                        "[From Address] nvarchar," +
                                        "[To] nvarchar," +
                                        "[To Address] nvarchar," +
                                        "[Cc] nvarchar," +
                                        "[Cc Address] nvarchar," +
                                        "[Subject] nvarchar," +
                                        "[Item Size (KB)] float," +
                                        "[Has Attachments] nvarchar,"+
                                        "[Attachment Name] nvarchar,"+
                                        "[Attachment Size (KB)] float," +
                                        "[Is Read] nvarchar,"+
                                        "[Item Created Date] nvarchar," +
                                        "[Item Received Date] nvarchar," +
                                        "[Item Sent Date] nvarchar," +
                                        "[Item Last Modified Name] nvarchar," +
                                        "[Item Last Modified Time] nvarchar," +
                                        "[Timestamp] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            // UnreadMailItem uses the shared item layout, for report MI2.
                            case "UnreadMailItem":

                                if (DBType == 0)
                                    cmd = "create table UnreadMailItem(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] Integer," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] LONGTEXT," +
                                    "[Item Size (KB)] Integer," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table UnreadMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar(max)," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON UnreadMailItem ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table UnreadMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON UnreadMailItem ([Object Path])";
                                }
                                break;

                            // DeletedMailItem uses the shared item layout, for report MI3.
                            case "DeletedMailItem":

                                if (DBType == 0)
                                    cmd = "create table DeletedMailItem(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] Integer," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] LONGTEXT," +
                                    "[Item Size (KB)] Integer," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table DeletedMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar(max)," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON DeletedMailItem ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table DeletedMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON DeletedMailItem ([Object Path])";
                                }
                                break;

                            // RecoverDeletedMailItem uses the shared item layout, for report DMI3.
                            case "RecoverDeletedMailItem":

                                if (DBType == 0)
                                    cmd = "create table RecoverDeletedMailItem(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] Integer," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] LONGTEXT," +
                                    "[Item Size (KB)] Integer," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table RecoverDeletedMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar(max)," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON RecoverDeletedMailItem ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table RecoverDeletedMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON RecoverDeletedMailItem ([Object Path])";
                                }
                                break;

                            // HighMailItem uses the shared item layout, for report MI4.
                            case "HighMailItem":

                                if (DBType == 0)
                                    cmd = "create table HighMailItem(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] Integer," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] LONGTEXT," +
                                    "[Item Size (KB)] Integer," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table HighMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar(max)," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON HighMailItem ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table HighMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON HighMailItem ([Object Path])";
                                }
                                break;

                            // LowMailItem uses the shared item layout, for report MI5.
                            case "LowMailItem":

                                if (DBType == 0)
                                    cmd = "create table LowMailItem(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] Integer," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] LONGTEXT," +
                                    "[Item Size (KB)] Integer," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table LowMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar(max)," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON LowMailItem ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table LowMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON LowMailItem ([Object Path])";
                                }
                                break;

                            // JunkMailItem uses the shared item layout, for report MI6.
                            case "JunkMailItem":

                                if (DBType == 0)
                                    cmd = "create table JunkMailItem(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] Integer," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] LONGTEXT," +
                                    "[Item Size (KB)] Integer," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table JunkMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar(max)," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON JunkMailItem ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table JunkMailItem(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Folder Name]  nvarchar(255)," +
                                    "[Folder Path]  nvarchar(255)," +
                                    "[Count] int," +
                                    "[From] nvarchar(255)," +
                                    "[To] nvarchar(255)," +
                                    "[Subject] nvarchar," +
                                    "[Item Size (KB)] int," +
                                    "[Has Attachments] nvarchar(5)," +
                                    "[Item Created Date] nvarchar(255)," +
                                    "[Item Received Date] nvarchar(255)," +
                                    "[Item Sent Date] nvarchar(255)," +
                                    "[Item Last Modified Name] nvarchar(255)," +
                                    "[Item Last Modified Time] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON JunkMailItem ([Object Path])";
                                }
                                break;

                            // MailItemSummary combines mailbox-wide totals (folders, items, read,
                            // unread, appointments, tasks, contacts) with per-folder counts in one
                            // row shape, eleven integer columns in all. MI9 lists it.
                            case "MailItemSummary":

                                if (DBType == 0)
                                    cmd = "create table MailItemSummary(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Total number of folders] int," +
                                    "[Total number of items] Integer," +
                                    "[Total number of read items] Integer," +
                                    "[Total number of unread items] int," +
                                    "[Total number of appointments] Integer," +
                                    "[Total number of tasks] Integer," +
                                    "[Total number of contacts] Integer," +
                                    "[Folder name] nvarchar(255)," +
                                    "[Folder path] nvarchar(255)," +
                                    "[Number of Subfolders] Integer," +
                                    "[Number of items] Integer," +
                                    "[Number of read items] Integer," +
                                    "[Number of unread items] Integer," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // In the SqlClient variant, [Object Path] is nvarchar(max) and
                                    // the eleven counts are int.
                                    cmd = "create table MailItemSummary(" +
                                    "[Object Path] nvarchar(max)," +
                                    "[Email Address] nvarchar(max)," +
                                    "[Total number of folders] int," +
                                    "[Total number of items] int," +
                                    "[Total number of read items] int," +
                                    "[Total number of unread items] int," +
                                    "[Total number of appointments] int," +
                                    "[Total number of tasks] int," +
                                    "[Total number of contacts] int," +
                                    "[Folder name] nvarchar(max)," +
                                    "[Folder path] nvarchar(max)," +
                                    "[Number of Subfolders] int," +
                                    "[Number of items] int," +
                                    "[Number of read items] int," +
                                    "[Number of unread items] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailItemSummary ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table MailItemSummary(" +
                                    "[Object Path] nvarchar," +
                                    "[Email Address] nvarchar," +
                                    "[Total number of folders] int," +
                                    "[Total number of items] int," +
                                    "[Total number of read items] int," +
                                    "[Total number of unread items] int," +
                                    "[Total number of appointments] int," +
                                    "[Total number of tasks] int," +
                                    "[Total number of contacts] int," +
                                    "[Folder name] nvarchar," +
                                    "[Folder path] nvarchar," +
                                    "[Number of Subfolders] int," +
                                    "[Number of items] int," +
                                    "[Number of read items] int," +
                                    "[Number of unread items] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailItemSummary ([Object Path])";
                                }
                                break;

                            // DistributionGroupGeneral has 19 data columns describing a group:
                            // type, manager, join and depart restrictions, message limits and
                            // sender filters. In the OLE DB variant nearly all of them are bounded
                            // at 255 characters instead of LONGTEXT. Every DG id except DG3 lists
                            // it.
                            case "DistributionGroupGeneral":

                                if (DBType == 0)
                                    cmd = "create table DistributionGroupGeneral(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Display Name] nvarchar(255)," +
                                    "[Alias] nvarchar(255)," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Recipient Type] nvarchar(255)," +
                                    "[Group Type] nvarchar(255)," +
                                    "[Managed By] nvarchar(255)," +
                                    "[Member Join Restriction] nvarchar(255)," +
                                    "[Member Depart Restriction] nvarchar(255)," +
                                    "[Outgoing Message Size (KB)] nvarchar(255)," +
                                    "[Incoming Message Size (KB)] nvarchar(255)," +
                                    "[Accept Messages From] nvarchar(255)," +
                                    "[Reject Messages From] nvarchar(255)," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Mailboxes hidden from Address Book] nvarchar(255)," +
                                    "[Created] nvarchar(255)," +
                                    "[Modified] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    // SqlClient variant: message-size limits are nvarchar(max)
                                    // text, and only [E-mail] and [Give Send on behalf of
                                    // permission to] keep a 255 bound.
                                    cmd = "create table DistributionGroupGeneral(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Display Name] nvarchar(max)," +
                                    "[Alias] nvarchar(max)," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Recipient Type] nvarchar(max)," +
                                    "[Group Type] nvarchar(max)," +
                                    "[Managed By] nvarchar(max)," +
                                    "[Member Join Restriction] nvarchar(max)," +
                                    "[Member Depart Restriction] nvarchar(max)," +
                                    "[Outgoing Message Size (KB)] nvarchar(max)," +
                                    "[Incoming Message Size (KB)] nvarchar(max)," +
                                    "[Accept Messages From] nvarchar(max)," +
                                    "[Reject Messages From] nvarchar(max)," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Mailboxes hidden from Address Book] nvarchar(max)," +
                                    "[Created] nvarchar(max)," +
                                    "[Modified] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON DistributionGroupGeneral ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table DistributionGroupGeneral(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar," +
                                    "[Display Name] nvarchar," +
                                    "[Alias] nvarchar," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Recipient Type] nvarchar," +
                                    "[Group Type] nvarchar," +
                                    "[Managed By] nvarchar," +
                                    "[Member Join Restriction] nvarchar," +
                                    "[Member Depart Restriction] nvarchar," +
                                    "[Outgoing Message Size (KB)] nvarchar," +
                                    "[Incoming Message Size (KB)] nvarchar," +
                                    "[Accept Messages From] nvarchar," +
                                    "[Reject Messages From] nvarchar," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Mailboxes hidden from Address Book] nvarchar," +
                                    "[Created] nvarchar," +
                                    "[Modified] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON DistributionGroupGeneral ([Object Path])";
                                }
                                break;

                            // DistributionGroupEmail is the per-address table for groups, with the
                            // same seven-column shape as MailboxEmail. DG3 lists it.
                            case "DistributionGroupEmail":

                                if (DBType == 0)
                                    cmd = "create table DistributionGroupEmail(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Display Name] nvarchar(255)," +
                                    "[Alias] nvarchar(255)," +
                                    "[Email Address Type] nvarchar(255)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table DistributionGroupEmail(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Display Name] nvarchar(max)," +
                                    "[Alias] nvarchar(max)," +
                                    "[Email Address Type] nvarchar(max)," +
                                    "[Email Address] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON DistributionGroupEmail ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table DistributionGroupEmail(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar," +
                                    "[Display Name] nvarchar," +
                                    "[Alias] nvarchar," +
                                    "[Email Address Type] nvarchar," +
                                    "[Email Address] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON DistributionGroupEmail ([Object Path])";
                                }
                                break;

                            // DistributionGroupMember stores member name, alias, names, e-mail and
                            // company, plus an integer [Number of members]. DG8 lists it.
                            case "DistributionGroupMember":

                                if (DBType == 0)
                                    cmd = "create table DistributionGroupMember(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Member Name] nvarchar(255)," +
                                    "[Alias] nvarchar(255)," +
                                    "[First Name] nvarchar(255)," +
                                    "[Last Name] nvarchar(255)," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Company] nvarchar(255)," +
                                    "[Number of members] Integer," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table DistributionGroupMember(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Member Name] nvarchar(max)," +
                                    "[Alias] nvarchar(max)," +
                                    "[First Name] nvarchar(max)," +
                                    "[Last Name] nvarchar(max)," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Company] nvarchar(max)," +
                                    "[Number of members] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON DistributionGroupMember ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table DistributionGroupMember(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar," +
                                    "[Member Name] nvarchar," +
                                    "[Alias] nvarchar," +
                                    "[First Name] nvarchar," +
                                    "[Last Name] nvarchar," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Company] nvarchar," +
                                    "[Number of members] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON DistributionGroupMember ([Object Path])";
                                }
                                break;

                            // MailContactGeneral has 20 data columns, ending with four
                            // message-format settings. Every contact id except MC3 lists it.
                            case "MailContactGeneral":

                                if (DBType == 0)
                                    cmd = "create table MailContactGeneral(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Display Name] nvarchar(255)," +
                                    "[Alias] nvarchar(255)," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Recipient Type] nvarchar(255)," +
                                    "[Outgoing Message Size (KB)] nvarchar(255)," +
                                    "[Incoming Message Size (KB)] nvarchar(255)," +
                                    "[Accept Messages From] nvarchar(255)," +
                                    "[Reject Messages From] nvarchar(255)," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Mailboxes hidden from Address Book] nvarchar(255)," +
                                    "[Created] nvarchar(255)," +
                                    "[Modified] nvarchar(255)," +
                                    "[Max Recipient Per Message] nvarchar(255)," +
                                    "[Use Mapi Rich Text Format] nvarchar(255)," +
                                    "[Use Prefer Message Format] nvarchar(255)," +
                                    "[Message Format] nvarchar(255)," +
                                    "[Message Body Format] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table MailContactGeneral(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Display Name] nvarchar(max)," +
                                    "[Alias] nvarchar(max)," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Recipient Type] nvarchar(max)," +
                                    "[Outgoing Message Size (KB)] nvarchar(max)," +
                                    "[Incoming Message Size (KB)] nvarchar(max)," +
                                    "[Accept Messages From] nvarchar(max)," +
                                    "[Reject Messages From] nvarchar(max)," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Mailboxes hidden from Address Book] nvarchar(max)," +
                                    "[Created] nvarchar(max)," +
                                    "[Modified] nvarchar(max)," +
                                    "[Max Recipient Per Message] nvarchar(max)," +
                                    "[Use Mapi Rich Text Format] nvarchar(max)," +
                                    "[Use Prefer Message Format] nvarchar(max)," +
                                    "[Message Format] nvarchar(max)," +
                                    "[Message Body Format] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailContactGeneral ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table MailContactGeneral(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar," +
                                    "[Display Name] nvarchar," +
                                    "[Alias] nvarchar," +
                                    "[E-mail] nvarchar(255)," +
                                    "[Recipient Type] nvarchar," +
                                    "[Outgoing Message Size (KB)] nvarchar," +
                                    "[Incoming Message Size (KB)] nvarchar," +
                                    "[Accept Messages From] nvarchar," +
                                    "[Reject Messages From] nvarchar," +
                                    "[Require That All Senders Are Authenticated] nvarchar(10)," +
                                    "[Give Send on behalf of permission to] nvarchar(255)," +
                                    "[Mailboxes hidden from Address Book] nvarchar," +
                                    "[Created] nvarchar," +
                                    "[Modified] nvarchar," +
                                    "[Max Recipient Per Message] nvarchar," +
                                    "[Use Mapi Rich Text Format] nvarchar," +
                                    "[Use Prefer Message Format] nvarchar," +
                                    "[Message Format] nvarchar," +
                                    "[Message Body Format] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailContactGeneral ([Object Path])";
                                }
                                break;

                            // MailContactEmail is the contact version of the email-address table,
                            // for report MC3.
                            case "MailContactEmail":

                                if (DBType == 0)
                                    cmd = "create table MailContactEmail(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Display Name] nvarchar(255)," +
                                    "[Alias] nvarchar(255)," +
                                    "[Email Address Type] nvarchar(255)," +
                                    "[Email Address] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table MailContactEmail(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Display Name] nvarchar(max)," +
                                    "[Alias] nvarchar(max)," +
                                    "[Email Address Type] nvarchar(max)," +
                                    "[Email Address] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailContactEmail ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table MailContactEmail(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar," +
                                    "[Display Name] nvarchar," +
                                    "[Alias] nvarchar," +
                                    "[Email Address Type] nvarchar," +
                                    "[Email Address] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON MailContactEmail ([Object Path])";
                                }
                                break;

                            // PublicFolderGeneral uses sentence-case names such as [Display name],
                            // [Alias name] and [E-mail address], so code that builds column lists
                            // for the mailbox tables cannot reuse them here unchanged. It has 19
                            // data columns, and PF1, PF2, PF4 to PF11 list it.
                            case "PublicFolderGeneral":

                                if (DBType == 0)
                                    cmd = "create table PublicFolderGeneral(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Display name] nvarchar(255)," +
                                    "[Alias name] nvarchar(255)," +
                                    "[E-mail address] nvarchar(255)," +
                                    "[Folder name] nvarchar(255)," +
                                    "[Recipient type] nvarchar(255)," +
                                    "[Outgoing message size (KB)] nvarchar(255)," +
                                    "[Incoming message size (KB)] nvarchar(255)," +
                                    "[Accept messages from] nvarchar(255)," +
                                    "[Reject messages from] nvarchar(255)," +
                                    "[Require that all senders are authenticated] nvarchar(10)," +
                                    "[Forwarding address to] nvarchar(255)," +
                                    "[Give send on behalf of permission to] nvarchar(255)," +
                                    "[Deliver messages to both forwarding address and mailbox] nvarchar(5)," +
                                    "[Mailboxes hidden from address book] nvarchar(255)," +
                                    "[Created] nvarchar(255)," +
                                    "[Modified] nvarchar(255)," +
                                    "[Address list membership] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table PublicFolderGeneral(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Display name] nvarchar(max)," +
                                    "[Alias name] nvarchar(max)," +
                                    "[E-mail address] nvarchar(255)," +
                                    "[Folder name] nvarchar(max)," +
                                    "[Recipient type] nvarchar(max)," +
                                    "[Outgoing message size (KB)] nvarchar(max)," +
                                    "[Incoming message size (KB)] nvarchar(max)," +
                                    "[Accept messages from] nvarchar(max)," +
                                    "[Reject messages from] nvarchar(max)," +
                                    "[Require that all senders are authenticated] nvarchar(10)," +
                                    "[Forwarding address to] nvarchar(255)," +
                                    "[Give send on behalf of permission to] nvarchar(255)," +
                                    "[Deliver messages to both forwarding address and mailbox] nvarchar(5)," +
                                    "[Mailboxes hidden from address book] nvarchar(max)," +
                                    "[Created] nvarchar(max)," +
                                    "[Modified] nvarchar(max)," +
                                    "[Address list membership] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON PublicFolderGeneral ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table PublicFolderGeneral(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar," +
                                    "[Display name] nvarchar," +
                                    "[Alias name] nvarchar," +
                                    "[E-mail address] nvarchar(255)," +
                                    "[Folder name] nvarchar," +
                                    "[Recipient type] nvarchar," +
                                    "[Outgoing message size (KB)] nvarchar," +
                                    "[Incoming message size (KB)] nvarchar," +
                                    "[Accept messages from] nvarchar," +
                                    "[Reject messages from] nvarchar," +
                                    "[Require that all senders are authenticated] nvarchar(10)," +
                                    "[Forwarding address to] nvarchar(255)," +
                                    "[Give send on behalf of permission to] nvarchar(255)," +
                                    "[Deliver messages to both forwarding address and mailbox] nvarchar(5)," +
                                    "[Mailboxes hidden from address book] nvarchar," +
                                    "[Created] nvarchar," +
                                    "[Modified] nvarchar," +
                                    "[Address list membership] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON PublicFolderGeneral ([Object Path])";
                                }
                                break;

                            // PublicFolderEmail adds [Folder name] to the usual address-table
                            // shape, giving eight data columns.
                            case "PublicFolderEmail":

                                if (DBType == 0)
                                    cmd = "create table PublicFolderEmail(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Object Name] nvarchar(255)," +
                                    "[Display name] nvarchar(255)," +
                                    "[Alias name] nvarchar(255)," +
                                    "[Folder name] nvarchar(255)," +
                                    "[E-mail address type] nvarchar(255)," +
                                    "[E-mail address] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table PublicFolderEmail(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar(max)," +
                                    "[Display name] nvarchar(max)," +
                                    "[Alias name] nvarchar(max)," +
                                    "[Folder name] nvarchar(max)," +
                                    "[E-mail address type] nvarchar(max)," +
                                    "[E-mail address] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON PublicFolderEmail ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table PublicFolderEmail(" +
                                    "[Object Path] nvarchar(3096)," +
                                    "[Object Name] nvarchar," +
                                    "[Display name] nvarchar," +
                                    "[Alias name] nvarchar," +
                                    "[Folder name] nvarchar," +
                                    "[E-mail address type] nvarchar," +
                                    "[E-mail address] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON PublicFolderEmail ([Object Path])";
                                }
                                break;

                            // PublicFolderQuota keeps all nine data columns as text, including the
                            // KB thresholds and retention days. PF4 and PF12 list it.
                            case "PublicFolderQuota":

                                if (DBType == 0)
                                    cmd = "create table PublicFolderQuota(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Folder name] nvarchar(25)," +
                                    "[Folder path] nvarchar(255)," +
                                    "[Issue warning quota at (KB)] nvarchar(255)," +
                                    "[Prohibit post quota at (KB)] nvarchar(255)," +
                                    "[Keep deleted item for (days)] nvarchar(255)," +
                                    "[Maximum item size] nvarchar(255)," +
                                    "[Age limit] nvarchar(255)," +
                                    "[Mail enabled] nvarchar(5)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table PublicFolderQuota(" +
                                    "[Object Path] nvarchar(max)," +
                                    "[Folder name] nvarchar(max)," +
                                    "[Folder path] nvarchar(max)," +
                                    "[Issue warning quota at (KB)] nvarchar(max)," +
                                    "[Prohibit post quota at (KB)] nvarchar(max)," +
                                    "[Keep deleted item for (days)] nvarchar(max)," +
                                    "[Maximum item size] nvarchar(max)," +
                                    "[Age limit] nvarchar(max)," +
                                    "[Mail enabled] nvarchar(5)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON PublicFolderQuota ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table PublicFolderQuota(" +
                                    "[Object Path] nvarchar," +
                                    "[Folder name] nvarchar," +
                                    "[Folder path] nvarchar," +
                                    "[Issue warning quota at (KB)] nvarchar," +
                                    "[Prohibit post quota at (KB)] nvarchar," +
                                    "[Keep deleted item for (days)] nvarchar," +
                                    "[Maximum item size] nvarchar," +
                                    "[Age limit] nvarchar," +
                                    "[Mail enabled] nvarchar(5)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON PublicFolderQuota ([Object Path])";
                                }
                                break;

                            // PublicFolderPermission stores every permission of a folder in a
                            // single [Permissions] text column. PF9 lists it.
                            case "PublicFolderPermission":

                                if (DBType == 0)
                                    cmd = "create table PublicFolderPermission(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Folder name] nvarchar(255)," +
                                    "[Folder path] nvarchar(255)," +
                                    "[Permissions] nvarchar(255)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table PublicFolderPermission(" +
                                    "[Object Path] nvarchar(max)," +
                                    "[Folder name] nvarchar(max)," +
                                    "[Folder path] nvarchar(max)," +
                                    "[Permissions] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON PublicFolderPermission ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table PublicFolderPermission(" +
                                    "[Object Path] nvarchar," +
                                    "[Folder name] nvarchar," +
                                    "[Folder path] nvarchar," +
                                    "[Permissions] nvarchar," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON PublicFolderPermission ([Object Path])";
                                }
                                break;

                            // PublicFolderSize has seven integer columns: contact and owner
                            // counts, total and deleted sizes in KB, and counts of items,
                            // associated messages and deleted items. Times are 30-character text.
                            // PF10 and PF11 list it.
                            case "PublicFolderSize":

                                if (DBType == 0)
                                    cmd = "create table PublicFolderSize(" +
                                    "[Object Path] LONGTEXT," +
                                    "[Folder name] nvarchar(255)," +
                                    "[Folder path] nvarchar(255)," +
                                    "[Contact count] Integer," +
                                    "[Owner count] Integer," +
                                    "[Total Size (KB)] Integer," +
                                    "[Total number of items] Integer," +
                                    "[Created time] nvarchar(30)," +
                                    "[Last modified time] nvarchar(30)," +
                                    "[Deleted Items (KB)] Integer," +
                                    "[Total number of associated messages] Integer," +
                                    "[Total number of deleted items] Integer," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table PublicFolderSize(" +
                                    "[Object Path] nvarchar(max)," +
                                    "[Folder name] nvarchar(max)," +
                                    "[Folder path] nvarchar(max)," +
                                    "[Contact count] int," +
                                    "[Owner count] int," +
                                    "[Total Size (KB)] int," +
                                    "[Total number of items] int," +
                                    "[Created time] nvarchar(30)," +
                                    "[Last modified time] nvarchar(30)," +
                                    "[Deleted Items (KB)] int," +
                                    "[Total number of associated messages] int," +
                                    "[Total number of deleted items] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON PublicFolderSize ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table PublicFolderSize(" +
                                    "[Object Path] nvarchar," +
                                    "[Folder name] nvarchar," +
                                    "[Folder path] nvarchar," +
                                    "[Contact count] int," +
                                    "[Owner count] int," +
                                    "[Total Size (KB)] int," +
                                    "[Total number of items] int," +
                                    "[Created time] nvarchar(30)," +
                                    "[Last modified time] nvarchar(30)," +
                                    "[Deleted Items (KB)] int," +
                                    "[Total number of associated messages] int," +
                                    "[Total number of deleted items] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON PublicFolderSize ([Object Path])";
                                }
                                break;

                            // OtherMailboxActivity is a tenant-level table keyed by [Tenant name]
                            // and a datetime [Date]. It has no [Object Path], so no dialect sets
                            // an index. OT1 lists it.
                            case "OtherMailboxActivity":

                                if (DBType == 0)
                                    cmd = "create table OtherMailboxActivity(" +
                                    "[Tenant name] LONGTEXT," +
                                    "[Date] DateTime," +
                                    "[Total number of active mailboxes] Integer," +
                                    "[Number of accounts created] Integer," +
                                    "[Number of accounts deleted] Integer," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table OtherMailboxActivity(" +
                                    "[Tenant name] nvarchar(max)," +
                                    "[Date] DateTime," +
                                    "[Total number of active mailboxes] int," +
                                    "[Number of accounts created] int," +
                                    "[Number of accounts deleted] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table OtherMailboxActivity(" +
                                    "[Tenant name] nvarchar," +
                                    "[Date] DateTime," +
                                    "[Total number of active mailboxes] int," +
                                    "[Number of accounts created] int," +
                                    "[Number of accounts deleted] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                break;

                            // OtherGroupActivity stores daily integer counts of groups created and
                            // deleted, for report OT2.
                            case "OtherGroupActivity":

                                if (DBType == 0)
                                    cmd = "create table OtherGroupActivity(" +
                                    "[Tenant name] LONGTEXT," +
                                    "[Date] DateTime," +
                                    "[Group created] Integer," +
                                    "[Group deleted] Integer," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table OtherGroupActivity(" +
                                    "[Tenant name] nvarchar(max)," +
                                    "[Date] DateTime," +
                                    "[Group created] int," +
                                    "[Group deleted] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table OtherGroupActivity(" +
                                    "[Tenant name] nvarchar," +
                                    "[Date] DateTime," +
                                    "[Group created] int," +
                                    "[Group deleted] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                break;

                            // OtherMailboxUsage is read by OT3. The percent sign inside the
                            // bracketed column name is a literal character, not a wildcard,
                            // because the name is quoted.
                            case "OtherMailboxUsage":

                                if (DBType == 0)
                                    cmd = "create table OtherMailboxUsage(" +
                                    "[Tenant name] LONGTEXT," +
                                    "[Date] DateTime," +
                                    "[Total number of mailboxes] Integer," +
                                    "[Total number of inactive mailboxes] Integer," +
                                    "[Number of mailboxes exceeded warning size] Integer," +
                                    "[Number of mailboxes which uses less than 25% of its quota] Integer," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table OtherMailboxUsage(" +
                                    "[Tenant name] nvarchar(max)," +
                                    "[Date] DateTime," +
                                    "[Total number of mailboxes] int," +
                                    "[Total number of inactive mailboxes] int," +
                                    "[Number of mailboxes exceeded warning size] int," +
                                    "[Number of mailboxes which uses less than 25% of its quota] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table OtherMailboxUsage(" +
                                    "[Tenant name] nvarchar," +
                                    "[Date] DateTime," +
                                    "[Total number of mailboxes] int," +
                                    "[Total number of inactive mailboxes] int," +
                                    "[Number of mailboxes exceeded warning size] int," +
                                    "[Number of mailboxes which uses less than 25% of its quota] int," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                break;

                            // OtherMailboxDetailUsage has four integer columns: two byte sizes, a
                            // percentage and a warning threshold. In the SqlClient variant these
                            // are int, whose largest value is 2,147,483,647. OT4 lists it.
                            case "OtherMailboxDetailUsage":

                                if (DBType == 0)
                                    cmd = "create table OtherMailboxDetailUsage(" +
                                    "[Tenant name] LONGTEXT," +
                                    "[Date] DateTime," +
                                    "[User name] nvarchar(255)," +
                                    "[E-mail address] nvarchar(255)," +
                                    "[Mailbox plan] nvarchar(255)," +
                                    "[Mailbox size (bytes)] Integer," +
                                    "[Current mailbox size (bytes)] Integer," +
                                    "[Percentage used] Integer," +
                                    "[Inactive] nvarchar(5)," +
                                    "[Issue warning when exceeds (bytes)] Integer," +
                                    "[Exceeded warning quota] nvarchar(5)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table OtherMailboxDetailUsage(" +
                                    "[Tenant name] nvarchar(max)," +
                                    "[Date] DateTime," +
                                    "[User name] nvarchar(max)," +
                                    "[E-mail address] nvarchar(max)," +
                                    "[Mailbox plan] nvarchar(max)," +
                                    "[Mailbox size (bytes)] int," +
                                    "[Current mailbox size (bytes)] int," +
                                    "[Percentage used] int," +
                                    "[Inactive] nvarchar(5)," +
                                    "[Issue warning when exceeds (bytes)] int," +
                                    "[Exceeded warning quota] nvarchar(5)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table OtherMailboxDetailUsage(" +
                                    "[Tenant name] nvarchar," +
                                    "[Date] DateTime," +
                                    "[User name] nvarchar," +
                                    "[E-mail address] nvarchar," +
                                    "[Mailbox plan] nvarchar," +
                                    "[Mailbox size (bytes)] int," +
                                    "[Current mailbox size (bytes)] int," +
                                    "[Percentage used] int," +
                                    "[Inactive] nvarchar(5)," +
                                    "[Issue warning when exceeds (bytes)] int," +
                                    "[Exceeded warning quota] nvarchar(5)," +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // LicenseinfoOrganization_1 has one row per SKU and service plan, with
                            // four integer unit counts: active, consumed, suspended and warning.
                            // It has only SqlClient and SQLite variants, so DBType 0 leaves cmd
                            // empty. L1 lists it.
                            case "LicenseinfoOrganization_1":
                                if (DBType == 1)
                                    cmd = "create table LicenseinfoOrganization_1 " +
                                    "([Sku Part Number] nvarchar(max), " +
                                    "[Sku id] nvarchar(max), " +
                                    "[License Id] nvarchar(max), " +
                                    "[License Applies To] nvarchar(max), " +
                                    "[Capability Status] nvarchar(max), " +
                                    "[Active Units] int, " +
                                    "[Consumed Units] int, " +
                                    "[Suspended units] int, " +
                                    "[Warning units] int, " +
                                    "[Service Plan Name] nvarchar(max), " +
                                    "[Service Plan Id] nvarchar(max), " +
                                    "[Provisioning Status] nvarchar(max), " +
                                    "[Service Applies To] nvarchar(max), " +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table LicenseinfoOrganization_1 " +
                                    "([Sku Part Number] nvarchar, " +
                                    "[Sku id] nvarchar, " +
                                    "[License Id] nvarchar, " +
                                    "[License Applies To] nvarchar, " +
                                    "[Capability Status] nvarchar, " +
                                    "[Active Units] int, " +
                                    "[Consumed Units] int, " +
                                    "[Suspended units] int, " +
                                    "[Warning units] int, " +
                                    "[Service Plan Name] nvarchar, " +
                                    "[Service Plan Id] nvarchar, " +
                                    "[Provisioning Status] nvarchar, " +
                                    "[Service Applies To] nvarchar, " +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // The Teams tables, from here on, define only DBType 2 and 1 variants,
                            // so DBType 0 leaves cmd empty for them. They have no [Timestamp]
                            // column, and TeamsGeneral keeps its channel and member counts as
                            // text. TeamsLstBoxItem and LstTeams list it.
                            case "TeamsGeneral":
                                if (DBType == 2)
                                    cmd = "create table TeamsGeneral (" +
                                    "[Display Name] nvarchar, " +
                                    "[Mail Id] nvarchar, " +
                                    "[Description] nvarchar, " +
                                    "[Created Date] datetime, " +
                                    "[Visibility] nvarchar, " +
                                    "[Number of Channels] nvarchar, " +
                                    "[Number of Members] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamsGeneral (" +
                                    "[Display Name] nvarchar(max), " +
                                    "[Mail Id] nvarchar(max), " +
                                    "[Description] nvarchar(max), " +
                                    "[Created Date] datetime, " +
                                    "[Visibility] nvarchar(max), " +
                                    "[Number of Channels] nvarchar(max), " +
                                    "[Number of Members] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamsDeletedGeneral stores created and deleted dates as datetime.
                            // TeamsDeletedLstBoxItem and LstDeletedTeams list it.
                            case "TeamsDeletedGeneral":
                                if (DBType == 2)
                                    cmd = "create table TeamsDeletedGeneral (" +
                                    "[Display Name] nvarchar, " +
                                    "[Mail Address] nvarchar, " +
                                    "[Description] nvarchar, " +
                                    "[Created Date] datetime," +
                                    "[Deleted Date] datetime, " +
                                    "[Visibility] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamsDeletedGeneral (" +
                                    "[Display Name] nvarchar(max), " +
                                    "[Mail Address] nvarchar(max), " +
                                    "[Description] nvarchar(max), " +
                                    "[Created Date] datetime, " +
                                    "[Deleted Date] datetime, " +
                                    "[Visibility] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamsUserMembership has one row per user and team, all text, for
                            // TeamsUserMembershipLstBoxItem and LstMembership.
                            case "TeamsUserMembership":
                                if (DBType == 2)
                                    cmd = "create table TeamsUserMembership (" +
                                    "[User Name] nvarchar, " +
                                    "[Mail Address] nvarchar, " +
                                    "[Name of the Teams] nvarchar, " +
                                    "[Address of the Teams] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamsUserMembership (" +
                                    "[User Name] nvarchar(max), " +
                                    "[Mail Address] nvarchar(max), " +
                                    "[Name of the Teams] nvarchar(max), " +
                                    "[Address of the Teams] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamMembersGeneral repeats [Number of Members] as text on each
                            // member row. TeamMembersLstBoxItem and LstTeamsMembers list it.
                            case "TeamMembersGeneral":
                                if (DBType == 2)
                                    cmd = "create table TeamMembersGeneral (" +
                                    "[Teams Name] nvarchar, " +
                                    "[Address of Teams] nvarchar," +
                                    "[Member Name] nvarchar, " +
                                    "[Number of Members] nvarchar, " +
                                    "[Mail Id] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if(DBType == 1)
                                    cmd = "create table TeamMembersGeneral (" +
                                    "[Teams Name] nvarchar(max), " +
                                    "[Address of Teams] nvarchar(max)," +
                                    "[Member Name] nvarchar(max), " +
                                    "[Number of Members] nvarchar(max), " +
                                    "[Mail Id] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamExternalMembers has four text columns, for
                            // TeamExternalMembersLstBoxItem and LstExternalMembers.
                            case "TeamExternalMembers":
                                if (DBType == 2)
                                    cmd = "create table TeamExternalMembers (" +
                                    "[Teams Name] nvarchar, " +
                                    "[Address of Teams] nvarchar," +
                                    "[Member Name] nvarchar, " +
                                    "[Mail Id] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamExternalMembers (" +
                                    "[Teams Name] nvarchar(max), " +
                                    "[Address of Teams] nvarchar(max)," +
                                    "[Member Name] nvarchar(max), " +
                                    "[Mail Id] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamExternalOwners has the same four columns as TeamExternalMembers,
                            // with the owner stored under [Member Name], for
                            // TeamExternalOwnersLstBoxItem and LstExternalOwners.
                            case "TeamExternalOwners":
                                if (DBType == 2)
                                    cmd = "create table TeamExternalOwners (" +
                                    "[Teams Name] nvarchar, " +
                                    "[Address of Teams] nvarchar," +
                                    "[Member Name] nvarchar, " +
                                    "[Mail Id] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamExternalOwners (" +
                                    "[Teams Name] nvarchar(max), " +
                                    "[Address of Teams] nvarchar(max)," +
                                    "[Member Name] nvarchar(max), " +
                                    "[Mail Id] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamsOwnersGeneral_1 adds [Number of Owners] as text before each
                            // owner row. TeamsOwnersLstBoxItem and LstTeamOwners list it.
                            case "TeamsOwnersGeneral_1":
                                if (DBType == 2)
                                    cmd = "create table TeamsOwnersGeneral_1 (" +
                                    "[Teams Name] nvarchar, " +
                                    "[Address of Teams] nvarchar, " +
                                    "[Number of Owners] nvarchar," +
                                    "[Owner Name] nvarchar, " +
                                    "[Mail Address] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamsOwnersGeneral_1 (" +
                                    "[Teams Name] nvarchar(max), " +
                                    "[Address of Teams] nvarchar(max), " +
                                    "[Number of Owners] nvarchar(max)," +
                                    "[Owner Name] nvarchar(max), " +
                                    "[Mail Address] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamsOwnersNotMembersGeneral has four text columns, for the single
                            // id LstOwnersNotMember.
                            case "TeamsOwnersNotMembersGeneral":
                                if (DBType == 2)
                                    cmd = "create table TeamsOwnersNotMembersGeneral (" +
                                    "[Teams Name] nvarchar, " +
                                    "[Address of Teams] nvarchar," +
                                    "[Owner Name] nvarchar, " +
                                    "[Mail Address] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamsOwnersNotMembersGeneral (" +
                                    "[Teams Name] nvarchar(max), " +
                                    "[Address of Teams] nvarchar(max)," +
                                    "[Owner Name] nvarchar(max), " +
                                    "[Mail Address] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamsChannelsGeneral_1 stores per-channel name, mail address and
                            // [Membership Type], with the channel count as text.
                            // TeamsChannelsLstBoxItem and LstTeamChannels list it.
                            case "TeamsChannelsGeneral_1":
                                if (DBType == 2)
                                    cmd = "create table TeamsChannelsGeneral_1 (" +
                                    "[Teams Name] nvarchar, " +
                                    "[Address of Teams] nvarchar," +
                                    "[Number of Channels] nvarchar," +
                                    "[Channel Name] nvarchar, " +
                                    "[Mail Address] nvarchar," +
                                    "[Membership Type] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamsChannelsGeneral_1 (" +
                                    "[Teams Name] nvarchar(max), " +
                                    "[Address of Teams] nvarchar(max)," +
                                    "[Number of Channels] nvarchar(max)," +
                                    "[Channel Name] nvarchar(max), " +
                                    "[Mail Address] nvarchar(max)," +
                                    "[Membership Type] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamsUsers has two text columns, user name and mail address, plus
                            // the session columns.
                            case "TeamsUsers":
                                if (DBType == 2)
                                    cmd = "create table TeamsUsers (" +
                                    "[User Name] nvarchar, " +
                                    "[Mail Address] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamsUsers (" +
                                    "[User Name] nvarchar(max), " +
                                    "[Mail Address] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamsMeetingsGeneral_1 keeps start and end as datetime, while
                            // [Reminder before start (in mins)] is text. TeamsMeetingsLstBoxItem
                            // and LstMeetings list it.
                            case "TeamsMeetingsGeneral_1":
                                if (DBType == 2)
                                    cmd = "create table TeamsMeetingsGeneral_1 (" +
                                    "[Subject] nvarchar, " +
                                    "[Start Time] datetime," +
                                    "[End Time] datetime," +
                                    "[Recurrence] nvarchar, " +
                                    "[Location] nvarchar," +
                                    "[Organizer] nvarchar," +
                                    "[Required Attendees] nvarchar," +
                                    "[Optional Attendees] nvarchar," +
                                    "[Importance] nvarchar," +
                                    "[Reminder before start (in mins)] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamsMeetingsGeneral_1 (" +
                                    "[Subject] nvarchar(max), " +
                                    "[Start Time] datetime," +
                                    "[End Time] datetime," +
                                    "[Recurrence] nvarchar(max), " +
                                    "[Location] nvarchar(max)," +
                                    "[Organizer] nvarchar(max)," +
                                    "[Required Attendees] nvarchar(max)," +
                                    "[Optional Attendees] nvarchar(max)," +
                                    "[Importance] nvarchar(max)," +
                                    "[Reminder before start (in mins)] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamsApplicationsGeneral stores team, application name and [Version]
                            // as text. TeamsApplicationsLstBoxItem and LstTeamApps list it.
                            case "TeamsApplicationsGeneral":
                                if (DBType == 2)
                                    cmd = "create table TeamsApplicationsGeneral (" +
                                    "[Teams Name] nvarchar, " +
                                    "[Application Name] nvarchar, " +
                                    "[Version] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamsApplicationsGeneral (" +
                                    "[Teams Name] nvarchar(max), " +
                                    "[Application Name] nvarchar(max), " +
                                    "[Version] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // TeamsTabsGeneral stores seven text columns per tab, including both
                            // URLs. TeamsTabsLstBoxItem and LstChannelTabs list it.
                            case "TeamsTabsGeneral":
                                if (DBType == 2)
                                    cmd = "create table TeamsTabsGeneral (" +
                                    "[Teams Name] nvarchar, " +
                                    "[Channel Name] nvarchar," +
                                    "[Tab Name] nvarchar," +
                                    "[Tab Type] nvarchar, " +
                                    "[Web Url] nvarchar," +
                                    "[Content Url] nvarchar," +
                                    "[Distribution Method] nvarchar, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table TeamsTabsGeneral (" +
                                    "[Teams Name] nvarchar(max), " +
                                    "[Channel Name] nvarchar(max)," +
                                    "[Tab Name] nvarchar(max)," +
                                    "[Tab Type] nvarchar(max), " +
                                    "[Web Url] nvarchar(max)," +
                                    "[Content Url] nvarchar(max)," +
                                    "[Distribution Method] nvarchar(max), " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // LicenseinfoUsers_2 has twelve per-user license columns plus
                            // [Timestamp], in SqlClient and SQLite only. L2 lists it.
                            case "LicenseinfoUsers_2":
                                if (DBType == 1)
                                    cmd = "create table LicenseinfoUsers_2" +
                                    "([Display name] nvarchar(max)," +
                                    "[First name] nvarchar(max)," +
                                    "[Last name] nvarchar(max)," +
                                    "[E-mail address] nvarchar(max)," +
                                    "[Mobile phone] nvarchar(max), " +
                                    "[Department] nvarchar(max), " +
                                    "[Licensed] nvarchar(max), " +
                                    "[Sku Part Number] nvarchar(max)," +
                                    "[Sku id] nvarchar(max)," +
                                    "[Service Plan Name] nvarchar(max), " +
                                    "[Provisioning Status] nvarchar(max), " +
                                    "[Usage location] nvarchar(max), " +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table LicenseinfoUsers_2" +
                                    "([Display name] nvarchar," +
                                    "[First name] nvarchar," +
                                    "[Last name] nvarchar," +
                                    "[E-mail address] nvarchar," +
                                    "[Mobile phone] nvarchar, " +
                                    "[Department] nvarchar, " +
                                    "[Licensed] nvarchar, " +
                                    "[Sku Part Number] nvarchar," +
                                    "[Sku id] nvarchar," +
                                    "[Service Plan Name] nvarchar, " +
                                    "[Provisioning Status] nvarchar, " +
                                    "[Usage location] nvarchar, " +
                                    "[Timestamp] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // LicenseinfoUsersByLicense_1 has the same twelve columns as
                            // LicenseinfoUsers_2 under a different name, for report L3.
                            case "LicenseinfoUsersByLicense_1":
                                if (DBType == 1)
                                    cmd = "create table LicenseinfoUsersByLicense_1" +
                                    "([Display name] nvarchar(max)," +
                                    "[First name] nvarchar(max)," +
                                    "[Last name] nvarchar(max)," +
                                    "[E-mail address] nvarchar(max)," +
                                    "[Mobile phone] nvarchar(max), " +
                                    "[Department] nvarchar(max), " +
                                    "[Licensed] nvarchar(max), " +
                                    "[Sku Part Number] nvarchar(max)," +
                                    "[Sku id] nvarchar(max)," +
                                    "[Service Plan Name] nvarchar(max), " +
                                    "[Provisioning Status] nvarchar(max), " +
                                    "[Usage location] nvarchar(max), " +
                                    "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table LicenseinfoUsersByLicense_1" +
                                    "([Display name] nvarchar," +
                                    "[First name] nvarchar," +
                                    "[Last name] nvarchar," +
                                    "[E-mail address] nvarchar, " +
                                    "[Mobile phone] nvarchar, " +
                                    "[Department] nvarchar, " +
                                    "[Licensed] nvarchar, " +
                                    "[Sku Part Number] nvarchar," +
                                    "[Sku id] nvarchar," +
                                    "[Service Plan Name] nvarchar, " +
                                    "[Provisioning Status] nvarchar, " +
                                    "[Usage location] nvarchar, " +
                                    "[Timestamp] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // LicenseCountbyLicenseType_1 uses identical text for both dialects;
                            // SQLite treats nvarchar(255) as TEXT. It has an integer [Assigned
                            // License Count] and no [Timestamp]. L4 lists it.
                            case "LicenseCountbyLicenseType_1":
                                if (DBType == 1)
                                    cmd = "create table LicenseCountbyLicenseType_1" +
                                    "([Sku Part Number] nvarchar(255), " +
                                    "[Service name] nvarchar(255), " +
                                    "[Service status] nvarchar(255), " +
                                    "[Assigned License Count] int, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table LicenseCountbyLicenseType_1" +
                                    "([Sku Part Number] nvarchar(255), " +
                                    "[Service name] nvarchar(255), " +
                                    "[Service status] nvarchar(255), " +
                                    "[Assigned License Count] int, " +
                                    "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // BulkUsers has only [Script] and [Timestamp], with no session
                            // columns, in all three dialects. BU1 lists it.
                            case "BulkUsers":
                                if (DBType == 0)
                                    cmd = "create table BulkUsers(" +
                                    "[Script] LONGTEXT," +
                                    "[Timestamp] nvarchar(255))";
                                else if (DBType == 1)
                                    cmd = "create table BulkUsers(" +
                                    "[Script] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255))";
                                else if (DBType == 2)
                                    cmd = "create table BulkUsers(" +
                                    "[Script] nvarchar," +
                                    "[Timestamp] nvarchar(255))";
                                break;

                            // SharedMailbox has the same two-column shape as BulkUsers, for report
                            // SM1.
                            case "SharedMailbox":
                                if (DBType == 0)
                                    cmd = "create table SharedMailbox(" +
                                    "[Script] LONGTEXT," +
                                    "[Timestamp] nvarchar(255))";
                                else if (DBType == 1)
                                    cmd = "create table SharedMailbox(" +
                                    "[Script] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255))";
                                else if (DBType == 2)
                                    cmd = "create table SharedMailbox(" +
                                    "[Script] nvarchar," +
                                    "[Timestamp] nvarchar(255))";
                                break;
                            // SetMailboxPermission has MailboxPermission's seven columns plus
                            // [Timestamp], without [SessionIndex] or [CurrentDate]. MP1 lists it.
                            case "SetMailboxPermission":
                                if (DBType == 0)
                                    cmd = "create table SetMailboxPermission(" +
                                    "[Object Name] LONGTEXT," +
                                    "[User] LONGTEXT," +
                                    "[Type] LONGTEXT," +
                                    "[Permission] LONGTEXT," +
                                    "[Inherited] LONGTEXT," +
                                    "[State] LONGTEXT," +
                                    "[Inheritance Type] LONGTEXT," +
                                    "[Timestamp] TEXT(255))";
                                else if (DBType == 1)
                                {
                                    cmd = "create table SetMailboxPermission(" +
                                    "[Object Name] nvarchar(max)," +
                                    "[User] nvarchar(max)," +
                                    "[Type] nvarchar(max)," +
                                    "[Permission] nvarchar(max)," +
                                    "[Inherited] nvarchar(max)," +
                                    "[State] nvarchar(max)," +
                                    "[Inheritance Type] nvarchar(max)," +
                                    "[Timestamp] nvarchar(255))";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON SetMailboxPermission ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table SetMailboxPermission(" +
                                    "[Object Name] nvarchar," +
                                    "[User] nvarchar," +
                                    "[Type] nvarchar," +
                                    "[Permission] nvarchar," +
                                    "[Inherited] nvarchar," +
                                    "[State] nvarchar," +
                                    "[Inheritance Type] nvarchar," +
                                    "[Timestamp] nvarchar(255))";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON SetMailboxPermission ([Object Path])";
                                }
                                break;

                            // The Manager security tables from here on start with [User Name]. No
                            // report id in GetTableNames maps to any of them, so ClearData never
                            // empties them. In SqlClient and SQLite, [User Name] and [Object Path]
                            // are bounded at 3096.
                            case "ManagerGroupSecurityReport":
                                if (DBType == 0)
                                    cmd = "create table ManagerGroupSecurityReport(" +
                                        "[User Name] LONGTEXT," +
                                        "[Group Name] LONGTEXT," +
                                        "[Group Type] LONGTEXT," +
                                        "[Object Path] LONGTEXT," +
                                        "[Member Name] LONGTEXT," +
                                        "[Member Type] LONGTEXT," +
                                        "[E-mail Address] LONGTEXT," +
                                        "[SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table ManagerGroupSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Group Name] nvarchar(max)," +
                                        "[Group Type] nvarchar(max)," +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Member Name] nvarchar(max)," +
                                        "[Member Type] nvarchar(max)," +
                                        "[E-mail Address] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerGroupSecurityReport ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table ManagerGroupSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Group Name] nvarchar," +
                                        "[Group Type] nvarchar," +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Member Name] nvarchar," +
                                        "[Member Type] nvarchar," +
                                        "[E-mail Address] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerGroupSecurityReport ([Object Path])";
                                }
                                break;

                            // ManagerDistGroupSecurityReport adds an integer [Number of members]
                            // and member name columns to the manager key.
                            case "ManagerDistGroupSecurityReport":
                                if (DBType == 0)
                                    cmd = "create table ManagerDistGroupSecurityReport(" +
                                        "[User Name] LONGTEXT," +
                                        "[Group Name] LONGTEXT," +
                                        "[Number of members] Integer," +
                                        "[Object Path] LONGTEXT," +
                                        "[Member Name] LONGTEXT," +
                                        "[Alias] LONGTEXT," +
                                        "[First Name] LONGTEXT," +
                                        "[Last Name] LONGTEXT," +
                                        "[E-mail Address] LONGTEXT," +
                                        "[SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table ManagerDistGroupSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Group Name] nvarchar(max)," +
                                        "[Number of members] int," +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Member Name] nvarchar(max)," +
                                        "[Alias] nvarchar(max)," +
                                        "[First Name] nvarchar(max)," +
                                        "[Last Name] nvarchar(max)," +
                                        "[E-mail Address] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerDistGroupSecurityReport ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table ManagerDistGroupSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Group Name] nvarchar," +
                                        "[Number of members] int," +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Member Name] nvarchar," +
                                        "[Alias] nvarchar," +
                                        "[First Name] nvarchar," +
                                        "[Last Name] nvarchar," +
                                        "[E-mail Address] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerDistGroupSecurityReport ([Object Path])";
                                }
                                break;

                            // ManagerMBSecurityReport pairs [Identity] with [AccessRights], which
                            // is capped at 255 in SqlClient and SQLite.
                            case "ManagerMBSecurityReport":
                                if (DBType == 0)
                                    cmd = "create table ManagerMBSecurityReport(" +
                                        "[User Name] LONGTEXT," +
                                        "[Object Name] LONGTEXT," +
                                        "[Object Path] LONGTEXT," +
                                        "[User] LONGTEXT," +
                                        "[Identity] LONGTEXT," +
                                        "[AccessRights] LONGTEXT," +
                                        "[SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table ManagerMBSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Object Name] nvarchar(max)," +
                                        "[Object Path] nvarchar(3096)," +
                                        "[User] nvarchar(max)," +
                                        "[Identity] nvarchar(max)," +
                                        "[AccessRights] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerMBSecurityReport ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table ManagerMBSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Object Name] nvarchar," +
                                        "[Object Path] nvarchar(3096)," +
                                        "[User] nvarchar," +
                                        "[Identity] nvarchar," +
                                        "[AccessRights] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerMBSecurityReport ([Object Path])";
                                }
                                break;

                            // ManagerAdminSecurityReport lists role members with [Role Name] and
                            // [RoleMember Type].
                            case "ManagerAdminSecurityReport":
                                if (DBType == 0)
                                    cmd = "create table ManagerAdminSecurityReport(" +
                                        "[User Name] LONGTEXT," +
                                        "[Role Name] LONGTEXT," +
                                        "[Object Path] LONGTEXT," +
                                        "[Member Name] LONGTEXT," +
                                        "[RoleMember Type] LONGTEXT," +
                                        "[E-mail Address] LONGTEXT," +
                                        "[SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table ManagerAdminSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Role Name] nvarchar(max)," +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Member Name] nvarchar(max)," +
                                        "[RoleMember Type] nvarchar(max)," +
                                        "[E-mail Address] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerAdminSecurityReport ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table ManagerAdminSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Role Name] nvarchar," +
                                        "[Object Path] nvarchar(3096)," +
                                        "[Member Name] nvarchar," +
                                        "[RoleMember Type] nvarchar," +
                                        "[E-mail Address] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerAdminSecurityReport ([Object Path])";
                                }
                                break;

                            // ManagerSharesMBSecurityReport repeats ManagerMBSecurityReport's
                            // columns under its own name.
                            case "ManagerSharesMBSecurityReport":
                                if (DBType == 0)
                                    cmd = "create table ManagerSharesMBSecurityReport(" +
                                        "[User Name] LONGTEXT," +
                                        "[Object Name] LONGTEXT," +
                                        "[Object Path] LONGTEXT," +
                                        "[User] LONGTEXT," +
                                        "[Identity] LONGTEXT," +
                                        "[AccessRights] LONGTEXT," +
                                        "[SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table ManagerSharesMBSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Object Name] nvarchar(max)," +
                                        "[Object Path] nvarchar(3096)," +
                                        "[User] nvarchar(max)," +
                                        "[Identity] nvarchar(max)," +
                                        "[AccessRights] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerSharesMBSecurityReport ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table ManagerSharesMBSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Object Name] nvarchar," +
                                        "[Object Path] nvarchar(3096)," +
                                        "[User] nvarchar," +
                                        "[Identity] nvarchar," +
                                        "[AccessRights] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerSharesMBSecurityReport ([Object Path])";
                                }
                                break;
                            // ManagerPubFoldSecurityReport uses [Folder Name] and [Folder Path] in
                            // place of the object columns.
                            case "ManagerPubFoldSecurityReport":
                                if (DBType == 0)
                                    cmd = "create table ManagerPubFoldSecurityReport(" +
                                        "[User Name] LONGTEXT," +
                                        "[Folder Name] LONGTEXT," +
                                        "[Folder Path] LONGTEXT," +
                                        "[User] LONGTEXT," +
                                        "[Identity] LONGTEXT," +
                                        "[AccessRights] LONGTEXT," +
                                        "[SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                {
                                    cmd = "create table ManagerPubFoldSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Folder Name] nvarchar(max)," +
                                        "[Folder Path] nvarchar(3096)," +
                                        "[User] nvarchar(max)," +
                                        "[Identity] nvarchar(max)," +
                                        "[AccessRights] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerPubFoldSecurityReport ([Object Path])";
                                }
                                else if (DBType == 2)
                                {
                                    cmd = "create table ManagerPubFoldSecurityReport(" +
                                        "[User Name] nvarchar(3096)," +
                                        "[Folder Name] nvarchar," +
                                        "[Folder Path] nvarchar(3096)," +
                                        "[User] nvarchar," +
                                        "[Identity] nvarchar," +
                                        "[AccessRights] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                    cmd2 = "CREATE INDEX idxObjectPath1 ON ManagerPubFoldSecurityReport ([Object Path])";
                                }
                                break;
                            // ManagerLicenseSecurityReport is unbounded text in every dialect and
                            // sets no index statement.
                            case "ManagerLicenseSecurityReport":
                                if (DBType == 0)
                                    cmd = "create table ManagerLicenseSecurityReport(" +
                                        "[User Name] LONGTEXT," +
                                        "[First Name] LONGTEXT," +
                                        "[Last Name] LONGTEXT," +
                                        "[E-mail Address] LONGTEXT," +
                                        "[Licensed] LONGTEXT," +
                                        "[Service Name] LONGTEXT," +
                                        "[Service Type] LONGTEXT," +
                                        "[Service Status] LONGTEXT," +
                                        "[Usage Location] LONGTEXT, " +
                                        "[SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table ManagerLicenseSecurityReport(" +
                                        "[User Name] nvarchar(max)," +
                                        "[First Name] nvarchar(max)," +
                                        "[Last Name] nvarchar(max)," +
                                        "[E-mail Address] nvarchar(max)," +
                                        "[Licensed] nvarchar(max)," +
                                        "[Service Name] nvarchar(max)," +
                                        "[Service Type] nvarchar(max)," +
                                        "[Service Status] nvarchar(max)," +
                                        "[Usage Location] nvarchar(max), " +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table ManagerLicenseSecurityReport(" +
                                        "[User Name] nvarchar," +
                                        "[First Name] nvarchar," +
                                        "[Last Name] nvarchar," +
                                        "[E-mail Address] nvarchar," +
                                        "[Licensed] nvarchar," +
                                        "[Service Name] nvarchar," +
                                        "[Service Type] nvarchar," +
                                        "[Service Status] nvarchar," +
                                        "[Usage Location] nvarchar, " +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                            // CommonGridForSecurityReport is a generic grid of positional
                            // [HeaderN] text columns, with no session or timestamp columns. The
                            // OLE DB and SqlClient variants declare Header1 to Header13.
                            case "CommonGridForSecurityReport":
                                if (DBType == 0)
                                    cmd = "create table CommonGridForSecurityReport(" +
                                        "[Header1] LONGTEXT," +
                                        "[Header2] LONGTEXT," +
                                        "[Header3] LONGTEXT," +
                                        "[Header4] LONGTEXT," +
                                        "[Header5] LONGTEXT," +
                                        "[Header6] LONGTEXT," +
                                        "[Header7] LONGTEXT," +
                                        "[Header8] LONGTEXT," +
                                        "[Header9] LONGTEXT, [Header10] LONGTEXT, [Header11] LONGTEXT, [Header12] LONGTEXT, [Header13] LONGTEXT)";

                                else if (DBType == 1)
                                    cmd = "create table CommonGridForSecurityReport(" +
                                        "[Header1] nvarchar(max)," +
                                        "[Header2] nvarchar(max)," +
                                        "[Header3] nvarchar(max)," +
                                        "[Header4] nvarchar(max)," +
                                        "[Header5] nvarchar(max)," +
                                        "[Header6] nvarchar(max)," +
                                        "[Header7] nvarchar(max)," +
                                        "[Header8] nvarchar(max)," +
                                        "[Header9] nvarchar(max), [Header10] nvarchar(max), [Header11] nvarchar(max), [Header12] nvarchar(max), [header13] nvarchar(max))";
                                else if (DBType == 2)
                                    cmd = "create table CommonGridForSecurityReport(" +
                                        "[Header1] nvarchar," +
                                        "[Header2] nvarchar," +
                                        "[Header3] nvarchar," +
                                        "[Header4] nvarchar," +
                                        "[Header5] nvarchar," +
                                        "[Header6] nvarchar," +
                                        "[Header7] nvarchar," +
                                        "[Header8] nvarchar," +
                                        "[Header9] nvarchar, [Header10] nvarchar)";

                                break;

                            // NonOwnerMailboxAccessReport_1 is listed by EMNO1. [Account Type] is
                            // capped at 50 and [Access Rights] at 255 in SqlClient and SQLite, and
                            // no dialect sets an index.
                            case "NonOwnerMailboxAccessReport_1":
                                if (DBType == 0)
                                    cmd = "create table NonOwnerMailboxAccessReport_1(" +
                                        "[Mailbox Name] LONGTEXT," +
                                        "[Mailbox E-mail Address] LONGTEXT," +
                                        "[Identity] LONGTEXT, " +
                                        "[User or Group Name] LONGTEXT, " +
                                        "[Account Type] LONGTEXT, " +
                                        "[User or Group E-mail Address] LONGTEXT," +
                                        "[Access Rights] LONGTEXT," +
                                        "[SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table NonOwnerMailboxAccessReport_1(" +
                                        "[Mailbox Name] nvarchar(max)," +
                                        "[Mailbox E-mail Address] nvarchar(max)," +
                                        "[Identity] nvarchar(max), " +
                                        "[User or Group Name] nvarchar(max), " +
                                        "[Account Type] nvarchar(50), " +
                                        "[User or Group E-mail Address] nvarchar(max)," +
                                        "[Access Rights] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table NonOwnerMailboxAccessReport_1(" +
                                        "[Mailbox Name] nvarchar," +
                                        "[Mailbox E-mail Address] nvarchar," +
                                        "[Identity] nvarchar, " +
                                        "[User or Group Name] nvarchar, " +
                                        "[Account Type] nvarchar(50), " +
                                        "[User or Group E-mail Address] nvarchar," +
                                        "[Access Rights] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                break;

                            // SharedMailboxAccessReport_1 has the same columns as the non-owner
                            // report, for ESMA1.
                            case "SharedMailboxAccessReport_1":
                                if (DBType == 0)
                                    cmd = "create table SharedMailboxAccessReport_1(" +
                                        "[Mailbox Name] LONGTEXT," +
                                        "[Mailbox E-mail Address] LONGTEXT," +
                                        "[Identity] LONGTEXT, " +
                                        "[User or Group Name] LONGTEXT, " +
                                        "[Account Type] LONGTEXT, " +
                                        "[User or Group E-mail Address] LONGTEXT," +
                                        "[Access Rights] LONGTEXT," +
                                        "[SessionIndex] integer, [CurrentDate] datetime)";
                                else if (DBType == 1)
                                    cmd = "create table SharedMailboxAccessReport_1(" +
                                        "[Mailbox Name] nvarchar(max)," +
                                        "[Mailbox E-mail Address] nvarchar(max)," +
                                        "[Identity] nvarchar(max), " +
                                        "[User or Group Name] nvarchar(max), " +
                                        "[Account Type] nvarchar(50), " +
                                        "[User or Group E-mail Address] nvarchar(max)," +
                                        "[Access Rights] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                else if (DBType == 2)
                                    cmd = "create table SharedMailboxAccessReport_1(" +
                                        "[Mailbox Name] nvarchar," +
                                        "[Mailbox E-mail Address] nvarchar," +
                                        "[Identity] nvarchar, " +
                                        "[User or Group Name] nvarchar, " +
                                        "[Account Type] nvarchar(50), " +
                                        "[User or Group E-mail Address] nvarchar," +
                                        "[Access Rights] nvarchar(255)," +
                                        "[SessionIndex] int, [CurrentDate] datetime)";
                                break;
                        }

                        // Only the connection matching DBType is used, and only while its State is
                        // Open. A closed connection means nothing is created and nothing is
                        // logged, so the table stays missing until a later call finds the
                        // connection open.
                        if (DBType == 0)
                        {
                            // The OLE DB path runs cmd alone. Because no DBType 0 schema sets
                            // cmd2, there is never an index to add here.
                            if (oledbconn.State == ConnectionState.Open)
                            {
                                var cmdTable = new OleDbCommand();
                                cmdTable.Connection = oledbconn;
                                cmdTable.CommandText = cmd;
                                // An empty cmd, left by a table with no OLE DB variant, still
                                // reaches ExecuteNonQuery, and any resulting exception goes to the
                                // catch.
                                cmdTable.ExecuteNonQuery();

                                cmdTable.Dispose();
                            }
                        }
                        else if (DBType == 1)
                        {
                            // SqlClient path; Connection must be non-null here.
                            if (Connection.State == ConnectionState.Open)
                            {
                                var cmdTable = new SqlCommand();
                                cmdTable.Connection = Connection;
                                cmdTable.CommandText = cmd;
                                // CREATE TABLE runs first because the index in cmd2 refers to the
                                // new table. If it throws, cmd2 is skipped and the catch logs the
                                // message.
                                cmdTable.ExecuteNonQuery();
                                // An empty cmd2 means the schema has no index, as for the Teams,
                                // License and Other tables.
                                if (!string.IsNullOrEmpty(cmd2))
                                {
                                    // The same command object is reused with new text. If the
                                    // index statement fails, the table stays created without its
                                    // index, and because it now exists, later calls skip creation
                                    // entirely.
                                    cmdTable.CommandText = cmd2;
                                    cmdTable.ExecuteNonQuery();
                                }

                                // Disposal is reached only when both statements succeed.
                                cmdTable.Dispose();
                            }
                        }
                        else if (DBType == 2)
                        {
                            // SQLite path, with the same order: table, then optional index.
                            if (liteConn.State == ConnectionState.Open)
                            {
                                var cmdTable = new SQLiteCommand();
                                cmdTable.Connection = liteConn;
                                cmdTable.CommandText = cmd;
                                // Runs the CREATE TABLE text; SQLite accepts the bracket-quoted
                                // names and the SQL Server-style type names as affinity hints.
                                cmdTable.ExecuteNonQuery();
                                if (!string.IsNullOrEmpty(cmd2))
                                {
                                    cmdTable.CommandText = cmd2;
                                    // Index creation on the SQLite table, reached only when the
                                    // schema set cmd2.
                                    cmdTable.ExecuteNonQuery();
                                }

                                cmdTable.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log source joins classname and CallingFunctionName with a hyphen, so entries
                // show which caller asked for the table. Example: caller Load gives
                // TeamsTaskRunner_TeamsFunction-Load.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(classname + "-" + CallingFunctionName, "CheckAndCreateTable()", ex.Message);
            }
        }

        /// <summary>
        /// Removes all rows from every table in one database, but only when DatabaseName equals,
        /// ignoring case, a fixed name ending in a hyphen and this machine's name; any other name
        /// returns without opening anything. It always opens with DBType 1, so only a SqlClient
        /// database is ever truncated here.
        /// </summary>
        public void ClearTableContent(string SqlServerName, string SqlUserName, string SqlPassword, Int16 SqlAuthentication, string DatabaseName)
        {
            // All three connection variables start as null and are filled through
            // Common.OpenSQLConnection's out parameters; only _con is used afterwards.
            SqlConnection _con = null;
            OleDbConnection oledbconn = null;
            SQLiteConnection liteConn = null;
            try
            {
                // Invariant-culture, ignore-case comparison: on a machine named PC01, the fixed
                // prefix followed by -PC01 matches in any letter case. string.Compare returns 0
                // only for a match, and a null DatabaseName compares as less than the literal, so
                // it does nothing.
                if (string.Compare(DatabaseName, "Pelvera Office 365 Management Suite-Data-" + Environment.MachineName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Passes DBType 1 and two empty strings, and continues only when the helper
                    // returns true.
                    if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, DatabaseName, out _con, out oledbconn, out liteConn, 1, "", ""))
                    {
                        // The extra State check stops the truncation if the helper returns true
                        // without an open SqlConnection.
                        if (_con != null && _con.State == ConnectionState.Open)
                        {
                            // The list comes from Common.GetAllTableNamesinDB for DBType 1. It
                            // therefore covers every table the helper reports, not only the report
                            // tables named in GetTableNames.
                            var tableList = Common.GetAllTableNamesinDB(_con, oledbconn, liteConn, 1);

                            foreach (string name in tableList)
                            {
                                // TRUNCATE TABLE empties a table faster than DELETE and resets
                                // identity seeds, but SQL Server refuses it on a table referenced
                                // by a foreign key. Any such failure ends the loop through the
                                // catch, leaving the remaining tables untouched.
                                var cmd = new SqlCommand("TRUNCATE TABLE [" + name + "]", _con);
                                // A timeout of zero lets a large truncation run with no time
                                // limit.
                                cmd.CommandTimeout = 0;
                                cmd.ExecuteNonQuery();
                                cmd.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, under ClearTableContent, and the caller
                // gets no indication of failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(classname, "ClearTableContent", ex.Message);
            }
        }

        /// <summary>
        /// Has no logic of its own: it passes its arguments, in the same order, to
        /// TeamsTaskRunner.GetParameters and inserts Valuestore.accessdblocation right after
        /// DBType. Nothing here catches exceptions, so whatever the call throws reaches the caller.
        /// </summary>
        public void GetData(string TenantName, string Url, string UserName, string Password, string SqlServerName, string SqlUserName, string SqlPassword, Int16 SqlAuthentication, Int16 DBType, string ReportId, string ReportCategory, string ReportName, bool AllMailboxes, bool SpecificMailboxes, Dictionary<string, string[]> RecipientCollection, SearchFilter.SearchFilterCollection ItemSearchFilterCollection, Dictionary<short, string[]> dicProxy, string OthReportTypeValue, DateTime StartDate, DateTime EndDate, string Timestamp, string ImportedCsvFileName, string ExportedCsvFileName, string LicensePlanName, string CurrentLocation, List<string> lstLicensePlan, Dictionary<int, string[]> diclicenseplans, bool SendAsPermission, bool FullAccessPermission)
        {
            // The argument order must match GetParameters' parameter list exactly. Many
            // neighbouring parameters share a type, such as the run of strings from TenantName to
            // SqlPassword and the two DateTime values, so a swap would compile and go unnoticed.
            TeamsTaskRunner.TeamsTaskRunner.GetParameters(TenantName, Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, DBType, Valuestore.accessdblocation, ReportId, ReportCategory, ReportName, AllMailboxes, SpecificMailboxes, RecipientCollection, ItemSearchFilterCollection, dicProxy, OthReportTypeValue, StartDate, EndDate, Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, lstLicensePlan, diclicenseplans, SendAsPermission, FullAccessPermission);
        }
    }
}
