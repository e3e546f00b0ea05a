using MailSuite.Support;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// Prepares report tables across three store types. DBType selects the store: 0 is Access over
    /// OLE DB, 1 is SQL Server and 2 is SQLite. Each method uses only the connection that matches
    /// that value. The main program's report windows hand a run's settings on with the mailbox
    /// permission FunctionsOfMA's GetData (to NormeBex.MailboxCategory); a task runner's
    /// ManagerFunctions hands them to its own collection.
    /// </summary>
    public class FunctionsOfMA : MailboxPermission.FunctionsOfMA
    {
        private const string ca = "ManagerFunctions";

        /// <summary>
        /// Empties, without dropping, every table that GetTableNames maps to this report. Table
        /// names come only from that fixed list. They are still wrapped in brackets because many
        /// names could be reserved words. Any failure, including one midway through the list, is
        /// logged and swallowed. Tables already cleared stay empty, and the caller is never told.
        /// </summary>
        public void ClearData(string ReportID, string ReportCategory, string ReportName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType) {
            try {
                string aadata;
                List<string> batableNames;
                // Categories or report ids that are not recognised leave the list empty, so
                // nothing is deleted.
                GetTableNames(ReportID, ReportCategory, ReportName, out batableNames);
                // DBType values other than 0, 1 and 2 match no branch and delete nothing.
                if (DBType == 0) { //Access database
                    foreach (string batable in batableNames) {
                        // The existence check skips tables that were never created for this store.
                        // Without it, DELETE on a missing table would throw, and the catch would
                        // abandon the rest of the list.
                        if (!string.IsNullOrEmpty(batable) && Common.DoesTableExistInDatabase(batable, connection, oledbconn, liteConn, 0)) {
                            aadata = "DELETE FROM [" + batable + "]";
                            OleDbCommand bbdata = new OleDbCommand(aadata, oledbconn);
                            // A timeout of 0 means no limit, so a large report table can take as
                            // long as it needs to empty.
                            bbdata.CommandTimeout = 0;
                            bbdata.ExecuteNonQuery();
                            bbdata.Dispose();
                        }
                    }
                } else if (DBType == 1) { //SQL database
                    // Uses the SqlConnection. It must already be open, because this method never
                    // opens or closes it.
                    foreach (string batable in batableNames) {
                        if (!string.IsNullOrEmpty(batable) && Common.DoesTableExistInDatabase(batable, connection, oledbconn, liteConn, 1)) {
                            aadata = "DELETE FROM [" + batable + "]";
                            SqlCommand bbdata = new SqlCommand(aadata, connection);
                            bbdata.CommandTimeout = 0;
                            bbdata.ExecuteNonQuery();
                            bbdata.Dispose();
                        }
                    }
                } else if (DBType == 2) { //SQLite
                    // Uses the SQLiteConnection. It must already be open, because this method
                    // never opens or closes it.
                    foreach (string batable in batableNames) {
                        if (!string.IsNullOrEmpty(batable) && Common.DoesTableExistInDatabase(batable, connection, oledbconn, liteConn, 2)) {
                            aadata = "DELETE FROM [" + batable + "]";
                            SQLiteCommand bbdata = new SQLiteCommand(aadata, liteConn);
                            bbdata.CommandTimeout = 0;
                            bbdata.ExecuteNonQuery();
                            bbdata.Dispose();
                        }
                    }
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerFunctions", "ClearData", ex.Message);
            }
        }

        /// <summary>
        /// Maps a report to the tables that hold its rows. Each category accepts two spellings, for
        /// example "Mailbox" or "mailbox1", so callers can use either. ReportName is not read. The
        /// list is always new and non-null. It is empty when the category or id is not listed.
        /// Several reports share a table, for example MB1, MB2 and every MI report list
        /// MailboxGeneral. Clearing one of these reports therefore also empties data shown by the
        /// others.
        /// </summary>
        public static void GetTableNames(string ReportId, string ReportCategory, string ReportName, out List<string> TableNames) {
            TableNames = new List<string>();

            #region "Mailbox"

            // Matching is exact and case-sensitive, so "mailbox" matches neither spelling.
            if (ReportCategory == "Mailbox" || ReportCategory == "mailbox1") {
                switch (ReportId) {
                    case "MB1":
                    case "MB2":
                        TableNames.Add("MailboxGeneral");
                        break;
                    case "MB3":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxEmail");
                        break;
                    case "MB4":
                    case "MB5":
                    case "MB6":
                    case "MB7":
                    case "MB8":
                    case "MB9":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxQuota");
                        break;
                    case "MB10":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxPermission");
                        break;
                    case "MB11":
                    case "MB12":
                    case "MB13":
                        TableNames.Add("MailboxQuota");
                        break;
                    case "MB14":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxQuota");
                        TableNames.Add("MailboxSize");
                        break;
                    case "MB15":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxFolderSecurity");
                        break;
                    case "MB16":
                        TableNames.Add("MailboxQuota");
                        break;
                    case "MB17":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxFolderProperties");
                        break;
                    case "MB18":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxFolderAttachment");
                        break;
                    case "MB19":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailboxSize");
                        break;
                    case "MB20":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("InactiveMailboxes");
                        break;
                }
            }

            #endregion

            #region "MailUser"

            else if (ReportCategory == "MailUser" || ReportCategory == "users1") {
                switch (ReportId) {
                    case "MU1":
                    case "MU2":
                        TableNames.Add("MailUserGeneral");
                        break;
                    case "MU3":
                        TableNames.Add("MailUserGeneral");
                        TableNames.Add("MailUserEmail");
                        break;
                    case "MU4":
                    case "MU5":
                    case "MU6":
                        TableNames.Add("MailUserGeneral");
                        TableNames.Add("MailUserExSettings");
                        break;
                    case "MU7":
                        TableNames.Add("MailUserExSettings");
                        break;
                }
            }

            #endregion

            #region "MailItem"

            else if (ReportCategory == "MailItem" || ReportCategory == "mailitem1") {
                switch (ReportId) {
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
                    case "MI7":
                        TableNames.Add("MailboxGeneral");
                        TableNames.Add("MailItemSummary");
                        break;
                }
            }

            #endregion

            #region "DistributionGroup"

            else if (ReportCategory == "DistributionGroup" || ReportCategory == "groups1") {
                switch (ReportId) {
                    case "DG1":
                    case "DG2":
                    case "DG4":
                    case "DG5":
                    case "DG6":
                    case "DG7":
                    case "DG9":
                        TableNames.Add("DistributionGroupGeneral");
                        break;
                    case "DG3":
                        TableNames.Add("DistributionGroupEmail");
                        break;
                    case "DG8":
                        TableNames.Add("DistributionGroupGeneral");
                        TableNames.Add("DistributionGroupMember");
                        break;
                }
            }

            #endregion

            #region "MailContact"

            else if (ReportCategory == "MailContact" || ReportCategory == "contacts1") {
                switch (ReportId) {
                    case "MC1":
                    case "MC2":
                    case "MC4":
                    case "MC5":
                    case "MC6":
                    case "MC7":
                        TableNames.Add("MailContactGeneral");
                        break;
                    case "MC3":
                        TableNames.Add("MailContactEmail");
                        break;
                }
            }

            #endregion

            #region "PublicFolder"

            else if (ReportCategory == "PublicFolder" || ReportCategory == "publicfolders1") {
                switch (ReportId) {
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
                    case "PF4":
                        TableNames.Add("PublicFolderGeneral");
                        TableNames.Add("PublicFolderQuota");
                        break;
                    case "PF9":
                        TableNames.Add("PublicFolderGeneral");
                        TableNames.Add("PublicFolderPermission");
                        break;
                    case "PF10":
                    case "PF11":
                        TableNames.Add("PublicFolderGeneral");
                        TableNames.Add("PublicFolderSize");
                        break;
                    case "PF12":
                        TableNames.Add("PublicFolderQuota");
                        break;
                }
            }

            #endregion

            #region "Other"

            else if (ReportCategory == "Other" || ReportCategory == "mailboxstats1") {
                switch (ReportId) {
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

            #endregion

            #region "License"

            else if (ReportCategory == "License" || ReportCategory == "license1" || ReportCategory == "license2") {
                switch (ReportId) {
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

                    case "L11":
                        TableNames.Add("LicenseCountbyGroups");
                        break;
                }
            }

            #endregion

            #region "BulkUsers"

            else if (ReportCategory == "Bulk Users") {
                switch (ReportId) {
                    case "BU1":
                        TableNames.Add("BulkUsers");
                        break;
                }
            }

            #endregion

            #region "Shared Mailbox"

            else if (ReportCategory == "Shared Mailbox") {
                switch (ReportId) {
                    case "SM1":
                        TableNames.Add("SharedMailbox");
                        break;
                }
            }

            #endregion

            #region "Mailbox Permissions"

            else if (ReportCategory == "Mailbox Permissions") {
                switch (ReportId) {
                    case "MP1":
                        TableNames.Add("SetMailboxPermission");
                        break;
                }
            }

            #endregion

            #region "Mailbox Folder Permissions"

            else if (ReportCategory == "Mailbox Folder Permissions") {
                switch (ReportId) {
                    case "MF1":
                        TableNames.Add("SetMailboxFolderPermission");
                        break;
                }
            }

            #endregion

            #region "Migrate Permissions"

            else if (ReportCategory == "Migrate Permissions") {
                switch (ReportId) {
                    case "MGP1":
                        TableNames.Add("SetMigratePermission");
                        break;
                }
            }

            #endregion

            #region "Security Impact report"

            else if (ReportCategory == "SecurityImpactReport" || ReportCategory == "OneDrive") {
                switch (ReportId) {
                    case "MUR1":
                        TableNames.Add("ManagerGroupSecurityReport");
                        TableNames.Add("ManagerDistGroupSecurityReport");
                        TableNames.Add("ManagerAdminSecurityReport");
                        TableNames.Add("ManagerMBSecurityReport");
                        TableNames.Add("ManagerSharesMBSecurityReport");
                        TableNames.Add("ManagerPubFoldSecurityReport");
                        TableNames.Add("ManagerLicenseSecurityReport");
                        break;
                    case "SPOD1":
                    case "MOD1":
                    case "MODF1":
                        TableNames.Add("ManagerOneDriveSecurityReport");
                        break;
                    case "MNO1":
                    case "EMNO1":
                        TableNames.Add("NonOwnerMailboxAccessReport_1");
                        break;
                    case "SMA1":
                    case "ESMA1":
                        TableNames.Add("SharedMailboxAccessReport_1");
                        break;
                    case "SPSAP1":
                    case "MSAP1":
                        TableNames.Add("SiteCollectionAdminReport");
                        break;
                    case "MODAP1":
                    case "SPODAP1":
                        TableNames.Add("SiteODPermissionsReport");
                        break;
                }
            }

            #endregion
        }

        /// <summary>
        /// Creates TableName in the selected store if it is missing, and adds an index on [Object
        /// Path] where the code defines one. Nothing happens when all three connections are null or
        /// the table already exists. A name with no case below leaves the statement unset. Every
        /// error is logged under the caller's name and not rethrown, so callers cannot tell whether
        /// the table now exists.
        /// </summary>
        public void CheckAndCreateTable(string TableName, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType, string CallingFunctionName) {
            string batable = string.Empty, caquery = string.Empty;
            try {
                if (Connection != null || oledbconn != null || liteConn != null) {
                    // The existence check comes first, so calling this before every run does not
                    // recreate or wipe a table that already has data.
                    if (!Common.DoesTableExistInDatabase(TableName, Connection, oledbconn, liteConn, DBType)) {
                        switch (TableName) {
                            #region "MailboxDB"

                            case "MailboxGeneral":
                                // Access uses LONGTEXT where SQL Server uses nvarchar(max) and
                                // SQLite uses plain nvarchar. When changing one variant, the same
                                // columns must be kept in all three so report code can read each
                                // store alike.
                                if (DBType == 0) {
                                    batable = "create table MailboxGeneral([Object Path] LONGTEXT,[Object Name] LONGTEXT,"
                                    + "[Display Name] LONGTEXT,[Alias] LONGTEXT,[Initials] LONGTEXT,[First Name] LONGTEXT,[Last Name] LONGTEXT,"
                                    + "[Office] LONGTEXT,[Manager] LONGTEXT,[Assistant Name] LONGTEXT,[Department] LONGTEXT,[Company] LONGTEXT,"
                                    + "[E-mail] nvarchar(255),[Notes] LONGTEXT,[Web Page] LONGTEXT,[Phone] LONGTEXT,[Home Phone] LONGTEXT,"
                                    + "[Mobile Phone] LONGTEXT,[Fax] LONGTEXT,[Pager] LONGTEXT,[Other Mobile Phone] LONGTEXT,[Other Home Phone] LONGTEXT,"
                                    + "[Other Telephone] LONGTEXT,[Other Fax] LONGTEXT,[Street Address] LONGTEXT,[State or Province] LONGTEXT,"
                                    + "[Postal Code] LONGTEXT,[Post Office Box] LONGTEXT,[City] LONGTEXT,[Country or Region] LONGTEXT,[Created] LONGTEXT,[Modified] LONGTEXT,"
                                    + "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    // [Object Path] is capped at 3096 rather than max so it can
                                    // carry the index built below, because SQL Server cannot use
                                    // nvarchar(max) as an index key.
                                    batable = "create table MailboxGeneral([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                    + "[Display Name] nvarchar(max),[Alias] nvarchar(max),[Initials] nvarchar(max),[First Name] nvarchar(max),"
                                    + "[Last Name] nvarchar(max),[Office] nvarchar(max),[Manager] nvarchar(max),[Assistant Name] nvarchar(max),"
                                    + "[Department] nvarchar(max),[Company] nvarchar(max),[E-mail] nvarchar(255),[Notes] nvarchar(max),"
                                    + "[Web Page] nvarchar(max),[Phone] nvarchar(max),[Home Phone] nvarchar(max),[Mobile Phone] nvarchar(max),"
                                    + "[Fax] nvarchar(max),[Pager] nvarchar(max),[Other Mobile Phone] nvarchar(max),[Other Home Phone] nvarchar(max),"
                                    + "[Other Telephone] nvarchar(max),[Other Fax] nvarchar(max),[Street Address] nvarchar(max),[State or Province] nvarchar(max),"
                                    + "[Postal Code] nvarchar(max),[Post Office Box] nvarchar(max),[City] nvarchar(max),[Country or Region] nvarchar(max),[Created] nvarchar(max),[Modified] nvarchar(max),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxGeneral ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailboxGeneral([Object Path] nvarchar(3096),[Object Name] nvarchar,"
                                    + "[Display Name] nvarchar,[Alias] nvarchar,[Initials] nvarchar,[First Name] nvarchar,"
                                    + "[Last Name] nvarchar,[Office] nvarchar,[Manager] nvarchar,[Assistant Name] nvarchar,"
                                    + "[Department] nvarchar,[Company] nvarchar,[E-mail] nvarchar(255),[Notes] nvarchar,"
                                    + "[Web Page] nvarchar,[Phone] nvarchar,[Home Phone] nvarchar,[Mobile Phone] nvarchar,"
                                    + "[Fax] nvarchar,[Pager] nvarchar,[Other Mobile Phone] nvarchar,[Other Home Phone] nvarchar,"
                                    + "[Other Telephone] nvarchar,[Other Fax] nvarchar,[Street Address] nvarchar,[State or Province] nvarchar,"
                                    + "[Postal Code] nvarchar,[Post Office Box] nvarchar,[City] nvarchar,[Country or Region] nvarchar,[Created] nvarchar,[Modified] nvarchar,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxGeneral ([Object Path])";
                                }
                                break;

                            case "MailUserGeneral":
                                if (DBType == 0) {
                                    batable = "create table MailUserGeneral([Object Path] LONGTEXT,[Object Name] LONGTEXT,"
                                    + "[Display Name] LONGTEXT,[Alias] LONGTEXT,[Initials] LONGTEXT,[First Name] LONGTEXT,[Last Name] LONGTEXT,"
                                    + "[Office] LONGTEXT,[Manager] LONGTEXT,[Assistant Name] LONGTEXT,[Department] LONGTEXT,[Company] LONGTEXT,"
                                    + "[E-mail] nvarchar(255),[Notes] LONGTEXT,[Web Page] LONGTEXT,[Phone] LONGTEXT,[Home Phone] LONGTEXT,"
                                    + "[Mobile Phone] LONGTEXT,[Fax] LONGTEXT,[Pager] LONGTEXT,[Other Mobile Phone] LONGTEXT,[Other Home Phone] LONGTEXT,"
                                    + "[Other Telephone] LONGTEXT,[Other Fax] LONGTEXT,[Street Address] LONGTEXT,[State or Province] LONGTEXT,"
                                    + "[Postal Code] LONGTEXT,[Post Office Box] LONGTEXT,[City] LONGTEXT,[Country or Region] LONGTEXT,[Created] LONGTEXT,[Modified] LONGTEXT,"
                                    + "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailUserGeneral([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                    + "[Display Name] nvarchar(max),[Alias] nvarchar(max),[Initials] nvarchar(max),[First Name] nvarchar(max),"
                                    + "[Last Name] nvarchar(max),[Office] nvarchar(max),[Manager] nvarchar(max),[Assistant Name] nvarchar(max),"
                                    + "[Department] nvarchar(max),[Company] nvarchar(max),[E-mail] nvarchar(255),[Notes] nvarchar(max),"
                                    + "[Web Page] nvarchar(max),[Phone] nvarchar(max),[Home Phone] nvarchar(max),[Mobile Phone] nvarchar(max),"
                                    + "[Fax] nvarchar(max),[Pager] nvarchar(max),[Other Mobile Phone] nvarchar(max),[Other Home Phone] nvarchar(max),"
                                    + "[Other Telephone] nvarchar(max),[Other Fax] nvarchar(max),[Street Address] nvarchar(max),[State or Province] nvarchar(max),"
                                    + "[Postal Code] nvarchar(max),[Post Office Box] nvarchar(max),[City] nvarchar(max),[Country or Region] nvarchar(max),"
                                    + "[Created] nvarchar(max),[Modified] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailUserGeneral ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailUserGeneral([Object Path] nvarchar(3096),[Object Name] nvarchar,"
                                    + "[Display Name] nvarchar,[Alias] nvarchar,[Initials] nvarchar,[First Name] nvarchar,"
                                    + "[Last Name] nvarchar,[Office] nvarchar,[Manager] nvarchar,[Assistant Name] nvarchar,"
                                    + "[Department] nvarchar,[Company] nvarchar,[E-mail] nvarchar(255),[Notes] nvarchar,"
                                    + "[Web Page] nvarchar,[Phone] nvarchar,[Home Phone] nvarchar,[Mobile Phone] nvarchar,"
                                    + "[Fax] nvarchar,[Pager] nvarchar,[Other Mobile Phone] nvarchar,[Other Home Phone] nvarchar,"
                                    + "[Other Telephone] nvarchar,[Other Fax] nvarchar,[Street Address] nvarchar,[State or Province] nvarchar,"
                                    + "[Postal Code] nvarchar,[Post Office Box] nvarchar,[City] nvarchar,[Country or Region] nvarchar,"
                                    + "[Created] nvarchar,[Modified] nvarchar,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailUserGeneral ([Object Path])";
                                }
                                break;

                            case "MailboxEmail":
                                if (DBType == 0) {
                                    batable = "create table MailboxEmail([Object Path] LONGTEXT,[Object Name] LONGTEXT,"
                                    + "[Display Name] LONGTEXT,[Alias] LONGTEXT,[Email Address Type] LONGTEXT,"
                                    + "[Email Address] LONGTEXT,[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailboxEmail([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                    + "[Display Name] nvarchar(max),[Alias] nvarchar(max),[Email Address Type] nvarchar(max),"
                                    + "[Email Address] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxEmail ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailboxEmail([Object Path] nvarchar(3096),[Object Name] nvarchar,"
                                    + "[Display Name] nvarchar,[Alias] nvarchar,[Email Address Type] nvarchar,"
                                    + "[Email Address] nvarchar,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxEmail ([Object Path])";
                                }
                                break;

                            case "MailboxActivity":
                                if (DBType == 0) {
                                    batable = "create table MailboxActivity([Object Path] LONGTEXT,[Folder Name] LONGTEXT,"
                                    + "[Folder Path] LONGTEXT,[First Activity Date] LONGTEXT,[Last Activity Date] LONGTEXT,[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailboxActivity([Object Path] nvarchar(3096),[Folder Name] nvarchar(max),"
                                    + "[Folder Path] nvarchar(max),[First Activity Date] nvarchar(max),"
                                    + "[Last Activity Date] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxActivity ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailboxActivity([Object Path] nvarchar(3096),[Folder Name] nvarchar,"
                                    + "[Folder Path] nvarchar,[First Activity Date] nvarchar,"
                                    + "[Last Activity Date] nvarchar,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxActivity ([Object Path])";
                                }
                                break;

                            case "MailboxQuota":
                                if (DBType == 0) {
                                    batable = "create table MailboxQuota([Object Path] LONGTEXT,[Object Name] LONGTEXT,"
                                    + "[Display Name] LONGTEXT,[Alias] LONGTEXT,[E-mail] LONGTEXT,"
                                    + "[Mailbox Plan] LONGTEXT,[Managed Folder Mailbox Policy] LONGTEXT,"
                                    + "[Retention Start Date] LONGTEXT,[Retention End Date] LONGTEXT,"
                                    + "[Outgoing Message Size (KB)] Integer,[Incoming Message Size (KB)] Integer,"
                                    + "[Accept Messages From] LONGTEXT,[Reject Messages From] LONGTEXT,"
                                    + "[Require That All Senders Are Authenticated] nvarchar(10),[Home Server] LONGTEXT,"
                                    + "[Issue warning at (KB)] Integer,[Prohibit send at (KB)] Integer,"
                                    + "[Prohibit send and receive at (KB)] Integer,[Deleted Item Retention Settings] nvarchar(32),"
                                    + "[Keep deleted item for (days)] LONGTEXT,[Forwarding address to] LONGTEXT,"
                                    + "[Give Send on behalf of permission to] LONGTEXT,"
                                    + "[Deliver messages to both forwarding address and mailbox] nvarchar(5),"
                                    + "[Do not permanently delete items] nvarchar(5),[Recipient Limits] LONGTEXT,"
                                    + "[Mailboxes hidden from Address Book] LONGTEXT,[Use Default DB Quota] nvarchar(5),"
                                    + "[Account is disabled] nvarchar(5),[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailboxQuota([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                    + "[Display Name] nvarchar(max),[Alias] nvarchar(max),[E-mail] nvarchar(255),"
                                    + "[Mailbox Plan] nvarchar(max),[Managed Folder Mailbox Policy] nvarchar(max),"
                                    + "[Retention Start Date] nvarchar(max),[Retention End Date] nvarchar(max),[Outgoing Message Size (KB)] int,"
                                    + "[Incoming Message Size (KB)] int,[Accept Messages From] nvarchar(max),[Reject Messages From] nvarchar(max),"
                                    + "[Require That All Senders Are Authenticated] nvarchar(10),[Home Server] nvarchar(max),"
                                    + "[Issue warning at (KB)] int,[Prohibit send at (KB)] int,[Prohibit send and receive at (KB)] int,"
                                    + "[Deleted Item Retention Settings] nvarchar(32),[Keep deleted item for (days)] nvarchar(max),"
                                    + "[Forwarding address to] nvarchar(255),[Give Send on behalf of permission to] nvarchar(255),"
                                    + "[Deliver messages to both forwarding address and mailbox] nvarchar(5),[Do not permanently delete items] nvarchar(5),"
                                    + "[Recipient Limits] nvarchar(max),[Mailboxes hidden from Address Book] nvarchar(max),"
                                    + "[Use Default DB Quota] nvarchar(5),[Account is disabled] nvarchar(5),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxQuota ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailboxQuota([Object Path] nvarchar(3096),[Object Name] nvarchar,"
                                    + "[Display Name] nvarchar,[Alias] nvarchar,[E-mail] nvarchar(255),"
                                    + "[Mailbox Plan] nvarchar,[Managed Folder Mailbox Policy] nvarchar,"
                                    + "[Retention Start Date] nvarchar,[Retention End Date] nvarchar,[Outgoing Message Size (KB)] int,"
                                    + "[Incoming Message Size (KB)] int,[Accept Messages From] nvarchar,[Reject Messages From] nvarchar,"
                                    + "[Require That All Senders Are Authenticated] nvarchar(10),[Home Server] nvarchar,"
                                    + "[Issue warning at (KB)] int,[Prohibit send at (KB)] int,[Prohibit send and receive at (KB)] int,"
                                    + "[Deleted Item Retention Settings] nvarchar(32),[Keep deleted item for (days)] nvarchar,"
                                    + "[Forwarding address to] nvarchar(255),[Give Send on behalf of permission to] nvarchar(255),"
                                    + "[Deliver messages to both forwarding address and mailbox] nvarchar(5),[Do not permanently delete items] nvarchar(5),"
                                    + "[Recipient Limits] nvarchar,[Mailboxes hidden from Address Book] nvarchar,"
                                    + "[Use Default DB Quota] nvarchar(5),[Account is disabled] nvarchar(5),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxQuota ([Object Path])";
                                }
                                break;

                            case "MailboxPermission":
                                if (DBType == 0) {
                                    batable = "create table MailboxPermission([Object Name] LONGTEXT,[User] LONGTEXT,"
                                    + "[Type] LONGTEXT,[Permission] LONGTEXT,[Inherited] LONGTEXT,[State] LONGTEXT,"
                                    + "[Inheritance Type] LONGTEXT,[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailboxPermission([Object Name] nvarchar(max),[User] nvarchar(max),"
                                    + "[Type] nvarchar(max),[Permission] nvarchar(max),[Inherited] nvarchar(max),[State] nvarchar(max),"
                                    + "[Inheritance Type] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxPermission ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailboxPermission([Object Name] nvarchar,[User] nvarchar,"
                                    + "[Type] nvarchar,[Permission] nvarchar,[Inherited] nvarchar,[State] nvarchar,"
                                    + "[Inheritance Type] nvarchar,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxPermission ([Object Path])";
                                }
                                break;

                            case "MailboxSize":
                                if (DBType == 0) {
                                    batable = "create table MailboxSize([Server Name] nvarchar(100),[Object Path] LONGTEXT,"
                                    + "[Object Name] LONGTEXT,[Display Name] LONGTEXT,[Mailbox Type] nvarchar(255),"
                                    + "[Windows NT Account] nvarchar(255),[Database Name] nvarchar(255),"
                                    + "[Total Size (KB)] Integer,[Total number of items] Integer,[Last Logon Time] nvarchar(30),"
                                    + "[Last Logoff Time] nvarchar(30),[Deleted Items (KB)] Integer,[Full Mailbox Directory Name] LONGTEXT,"
                                    + "[Storage Limits] nvarchar(50),[Total number of associated messages] Integer,"
                                    + "[Total number of deleted items] Integer,[Last Logged On User Account] LONGTEXT,[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailboxSize([Server Name] nvarchar(100),[Object Path] nvarchar(3096),"
                                    + "[Object Name] nvarchar(255),[Display Name] nvarchar(max),[Mailbox Type] nvarchar(255),"
                                    + "[Windows NT Account] nvarchar(255),[Database Name] nvarchar(255),"
                                    + "[Total Size (KB)] int,[Total number of items] int,[Last Logon Time] nvarchar(30),"
                                    + "[Last Logoff Time] nvarchar(30),[Deleted Items (KB)] int,"
                                    + "[Full Mailbox Directory Name] nvarchar(max),[Storage Limits] nvarchar(50),"
                                    + "[Total number of associated messages] int,[Total number of deleted items] int,"
                                    + "[Last Logged On User Account] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxSize ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailboxSize([Server Name] nvarchar(100),[Object Path] nvarchar(3096),"
                                    + "[Object Name] nvarchar(255),[Display Name] nvarchar,[Mailbox Type] nvarchar(255),"
                                    + "[Windows NT Account] nvarchar(255),[Database Name] nvarchar(255),"
                                    + "[Total Size (KB)] int,[Total number of items] int,[Last Logon Time] nvarchar(30),"
                                    + "[Last Logoff Time] nvarchar(30),[Deleted Items (KB)] int,"
                                    + "[Full Mailbox Directory Name] nvarchar,[Storage Limits] nvarchar(50),"
                                    + "[Total number of associated messages] int,[Total number of deleted items] int,"
                                    + "[Last Logged On User Account] nvarchar,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxSize ([Object Path])";
                                }
                                break;

                            case "InactiveMailboxes":
                                if (DBType == 0) {
                                    batable = "create table InactiveMailboxes([Server Name] nvarchar(100),[Object Path] LONGTEXT,"
                                    + "[Object Name] LONGTEXT,[Display Name] LONGTEXT,[Mailbox Type] nvarchar(255),"
                                    + "[Windows NT Account] nvarchar(255),[Database Name] nvarchar(255),"
                                    + "[Total Size (KB)] Integer,[Total number of items] Integer,[Last Logon Time] datetime,"
                                    + "[Last Logoff Time] datetime,[Deleted Items (KB)] Integer,[Full Mailbox Directory Name] LONGTEXT,"
                                    + "[Storage Limits] nvarchar(50),[Total number of associated messages] Integer,"
                                    + "[Total number of deleted items] Integer,[Last Logged On User Account] LONGTEXT,"
                                    + "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table InactiveMailboxes([Server Name] nvarchar(100),[Object Path] nvarchar(3096),"
                                    + "[Object Name] nvarchar(255),[Display Name] nvarchar(max),[Mailbox Type] nvarchar(255),"
                                    + "[Windows NT Account] nvarchar(255),[Database Name] nvarchar(255),"
                                    + "[Total Size (KB)] int,[Total number of items] int,[Last Logon Time] datetime,"
                                    + "[Last Logoff Time] datetime,[Deleted Items (KB)] int,"
                                    + "[Full Mailbox Directory Name] nvarchar(max),[Storage Limits] nvarchar(50),"
                                    + "[Total number of associated messages] int,[Total number of deleted items] int,"
                                    + "[Last Logged On User Account] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON InactiveMailboxes ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table InactiveMailboxes([Server Name] nvarchar(100),[Object Path] nvarchar(3096),"
                                    + "[Object Name] nvarchar(255),[Display Name] nvarchar,[Mailbox Type] nvarchar(255),"
                                    + "[Windows NT Account] nvarchar(255),[Database Name] nvarchar(255),"
                                    + "[Total Size (KB)] int,[Total number of items] int,[Last Logon Time] datetime,"
                                    + "[Last Logoff Time] datetime,[Deleted Items (KB)] int,"
                                    + "[Full Mailbox Directory Name] nvarchar,[Storage Limits] nvarchar(50),"
                                    + "[Total number of associated messages] int,[Total number of deleted items] int,"
                                    + "[Last Logged On User Account] nvarchar,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON InactiveMailboxes ([Object Path])";
                                }
                                break;

                            case "MailboxFolderSecurity":
                                if (DBType == 0) {
                                    batable = "create table MailboxFolderSecurity([Object Path] LONGTEXT,[Folder Name] LONGTEXT,"
                                    + "[Folder Path] LONGTEXT,[Account Name] LONGTEXT,[Permission Level] LONGTEXT,[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailboxFolderSecurity([Object Path] nvarchar(3096),[Folder Name] nvarchar(max),"
                                    + "[Folder Path] nvarchar(max),[Account Name] nvarchar(max),[Permission Level] nvarchar(max),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxFolderSecurity ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailboxFolderSecurity([Object Path] nvarchar(3096),[Folder Name] nvarchar,"
                                    + "[Folder Path] nvarchar,[Account Name] nvarchar,[Permission Level] nvarchar,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxFolderSecurity ([Object Path])";
                                }
                                break;

                            case "MailboxFolderAttachment":
                                if (DBType == 0) {
                                    batable = "create table MailboxFolderAttachment([Object Path] LONGTEXT,[Folder Name] LONGTEXT,"
                                    + "[Folder Path] LONGTEXT,[Attachment Name] LONGTEXT,[Attachment Extension] LONGTEXT,"
                                    + "[Attachment Path] LONGTEXT,[Attachment Size] nvarchar(255),[Last Access Time] LONGTEXT,[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailboxFolderAttachment([Object Path] nvarchar(3096),[Folder Name] nvarchar(max),"
                                    + "[Folder Path] nvarchar(max),[Attachment Name] nvarchar(max),[Attachment Extension] nvarchar(max),"
                                    + "[Attachment Path] nvarchar(max),[Attachment Size] nvarchar(255),[Last Access Time] nvarchar(max),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxFolderAttachment ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailboxFolderAttachment([Object Path] nvarchar(3096),[Folder Name] nvarchar,"
                                    + "[Folder Path] nvarchar,[Attachment Name] nvarchar,[Attachment Extension] nvarchar,"
                                    + "[Attachment Path] nvarchar,[Attachment Size] nvarchar(255),[Last Access Time] nvarchar,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxFolderAttachment ([Object Path])";
                                }
                                break;

                            case "MailboxFolderProperties":
                                if (DBType == 0) {
                                    batable = "create table MailboxFolderProperties([Object Path] LONGTEXT,[Folder Name] LONGTEXT,"
                                    + "[Folder Path] LONGTEXT,[Total Size (KB)] Integer,[Created Date] nvarchar(255),"
                                    + "[Folder Type] nvarchar(255),[Items in Folder] Integer,[Deleted Items in Folder] Integer,"
                                    + "[Items in Folder and Subfolders] Integer,[Deleted Items in Folder and Subfolders] Integer,"
                                    + "[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailboxFolderProperties([Object Path] nvarchar(3096),[Folder Name] nvarchar(max),"
                                    + "[Folder Path] nvarchar(max),[Total Size (KB)] int,[Created Date] nvarchar(max),"
                                    + "[Folder Type] nvarchar(max),[Items in Folder] int,[Deleted Items in Folder] int,"
                                    + "[Items in Folder and Subfolders] int,[Deleted Items in Folder and Subfolders] int,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxFolderProperties ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailboxFolderProperties([Object Path] nvarchar(3096),[Folder Name] nvarchar,"
                                    + "[Folder Path] nvarchar,[Total Size (KB)] int,[Created Date] nvarchar,"
                                    + "[Folder Type] nvarchar,[Items in Folder] int,[Deleted Items in Folder] int,"
                                    + "[Items in Folder and Subfolders] int,[Deleted Items in Folder and Subfolders] int,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailboxFolderProperties ([Object Path])";
                                }
                                break;

                            case "MailUserEmail":
                                if (DBType == 0) {
                                    batable = "create table MailUserEmail([Object Path] LONGTEXT,[Object Name] LONGTEXT,"
                                    + "[Display Name] LONGTEXT,[Alias] LONGTEXT,[Email Address Type] LONGTEXT,"
                                    + "[Email Address] LONGTEXT,[Timestamp] TEXT(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailUserEmail([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                    + "[Display Name] nvarchar(max),[Alias] nvarchar(max),[Email Address Type] nvarchar(max),"
                                    + "[Email Address] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailUserEmail ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailUserEmail([Object Path] nvarchar(3096),[Object Name] nvarchar,"
                                    + "[Display Name] nvarchar,[Alias] nvarchar,"
                                    + "[Email Address Type] nvarchar,"
                                    + "[Email Address] nvarchar,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailUserEmail ([Object Path])";
                                }
                                break;

                            case "MailUserExSettings":
                                if (DBType == 0) {
                                    batable = "create table MailUserExSettings([Object Path] LONGTEXT,[Object Name] LONGTEXT,"
                                    + "[Display Name] LONGTEXT,[Alias] LONGTEXT,[E-mail] nvarchar(255),"
                                    + "[RecipientType] nvarchar(255),[Outgoing Message Size (KB)] nvarchar(255),"
                                    + "[Incoming Message Size (KB)] LONGTEXT,[Accept Messages From] LONGTEXT,"
                                    + "[Reject Messages From] LONGTEXT,[Require That All Senders Are Authenticated] nvarchar(10),"
                                    + "[Forwarding address to] nvarchar(255),[Give Send on behalf of permission to] nvarchar(255),"
                                    + "[Deliver messages to both forwarding address and mailbox] nvarchar(5),"
                                    + "[Recipient Limits] LONGTEXT,[Mailboxes hidden from Address Book] LONGTEXT,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailUserExSettings([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                    + "[Display Name] nvarchar(max),[Alias] nvarchar(max),[E-mail] nvarchar(255),"
                                    + "[RecipientType] nvarchar(max),[Outgoing Message Size (KB)] nvarchar(max),"
                                    + "[Incoming Message Size (KB)] nvarchar(max),[Accept Messages From] nvarchar(max),"
                                    + "[Reject Messages From] nvarchar(max),[Require That All Senders Are Authenticated] nvarchar(10),"
                                    + "[Forwarding address to] nvarchar(255),[Give Send on behalf of permission to] nvarchar(255),"
                                    + "[Deliver messages to both forwarding address and mailbox] nvarchar(5),"
                                    + "[Recipient Limits] nvarchar(max),[Mailboxes hidden from Address Book] nvarchar(max),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailUserExSettings ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailUserExSettings([Object Path] nvarchar(3096),[Object Name] nvarchar,"
                                    + "[Display Name] nvarchar,[Alias] nvarchar,[E-mail] nvarchar(255),"
                                    + "[RecipientType] nvarchar,[Outgoing Message Size (KB)] nvarchar,"
                                    + "[Incoming Message Size (KB)] nvarchar,[Accept Messages From] nvarchar,"
                                    + "[Reject Messages From] nvarchar,[Require That All Senders Are Authenticated] nvarchar(10),"
                                    + "[Forwarding address to] nvarchar(255),[Give Send on behalf of permission to] nvarchar(255),"
                                    + "[Deliver messages to both forwarding address and mailbox] nvarchar(5),"
                                    + "[Recipient Limits] nvarchar,[Mailboxes hidden from Address Book] nvarchar,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailUserExSettings ([Object Path])";
                                }
                                break;

                            case "ReadMailItem":
                                if (DBType == 0) {
                                    batable = "create table ReadMailItem([Object Path] LONGTEXT,"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] Integer,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] LONGTEXT,[Item Size (KB)] Integer,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table ReadMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar(max),[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ReadMailItem ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table ReadMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar,[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ReadMailItem ([Object Path])";
                                }
                                break;

                            case "UnreadMailItem":
                                if (DBType == 0) {
                                    batable = "create table UnreadMailItem([Object Path] LONGTEXT,"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] Integer,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] LONGTEXT,[Item Size (KB)] Integer,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table UnreadMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar(max),[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON UnreadMailItem ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table UnreadMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar,[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON UnreadMailItem ([Object Path])";
                                }
                                break;

                            case "DeletedMailItem":
                                if (DBType == 0) {
                                    batable = "create table DeletedMailItem([Object Path] LONGTEXT,"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] Integer,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] LONGTEXT,[Item Size (KB)] Integer,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table DeletedMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar(max),[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON DeletedMailItem ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table DeletedMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar,[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON DeletedMailItem ([Object Path])";
                                }
                                break;

                            case "HighMailItem":
                                if (DBType == 0) {
                                    batable = "create table HighMailItem([Object Path] LONGTEXT,"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] Integer,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] LONGTEXT,[Item Size (KB)] Integer,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table HighMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar(max),[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON HighMailItem ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table HighMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar,[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON HighMailItem ([Object Path])";
                                }
                                break;

                            case "LowMailItem":
                                if (DBType == 0) {
                                    batable = "create table LowMailItem([Object Path] LONGTEXT,"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] Integer,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] LONGTEXT,[Item Size (KB)] Integer,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table LowMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar(max),[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON LowMailItem ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table LowMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar,[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON LowMailItem ([Object Path])";
                                }
                                break;

                            case "JunkMailItem":
                                if (DBType == 0) {
                                    batable = "create table JunkMailItem([Object Path] LONGTEXT,"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] Integer,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] LONGTEXT,[Item Size (KB)] Integer,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table JunkMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar(max),[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON JunkMailItem ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table JunkMailItem([Object Path] nvarchar(3096),"
                                    + "[Email Address] nvarchar(255),[Folder Name]  nvarchar(255),"
                                    + "[Folder Path]  nvarchar(255),[Count] int,[From] nvarchar(255),"
                                    + "[To] nvarchar(255),[Subject] nvarchar,[Item Size (KB)] int,"
                                    + "[Has Attachments] nvarchar(5),[Item Created Date] nvarchar(255),"
                                    + "[Item Received Date] nvarchar(255),[Item Sent Date] nvarchar(255),"
                                    + "[Item Last Modified Name] nvarchar(255),[Item Last Modified Time] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON JunkMailItem ([Object Path])";
                                }
                                break;

                            case "MailItemSummary":
                                if (DBType == 0) {
                                    batable = "create table MailItemSummary([Object Path] LONGTEXT,[Email Address] nvarchar(255),"
                                    + "[Total number of folders] int,[Total number of items] Integer,[Total number of read items] Integer,"
                                    + "[Total number of unread items] int,[Total number of appointments] Integer,"
                                    + "[Total number of tasks] Integer,[Total number of contacts] Integer,[Folder name] nvarchar(255),"
                                    + "[Folder path] nvarchar(255),[Number of Subfolders] Integer,[Number of items] Integer,"
                                    + "[Number of read items] Integer,[Number of unread items] Integer,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailItemSummary([Object Path] nvarchar(max),"
                                    + "[Email Address] nvarchar(max),[Total number of folders] int,[Total number of items] int,"
                                    + "[Total number of read items] int,[Total number of unread items] int,[Total number of appointments] int,"
                                    + "[Total number of tasks] int,[Total number of contacts] int,[Folder name] nvarchar(max),"
                                    + "[Folder path] nvarchar(max),[Number of Subfolders] int,[Number of items] int,"
                                    + "[Number of read items] int,[Number of unread items] int,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailItemSummary ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailItemSummary([Object Path] nvarchar,"
                                    + "[Email Address] nvarchar,[Total number of folders] int,[Total number of items] int,"
                                    + "[Total number of read items] int,[Total number of unread items] int,[Total number of appointments] int,"
                                    + "[Total number of tasks] int,[Total number of contacts] int,[Folder name] nvarchar,"
                                    + "[Folder path] nvarchar,[Number of Subfolders] int,[Number of items] int,"
                                    + "[Number of read items] int,[Number of unread items] int,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailItemSummary ([Object Path])";
                                }
                                break;

                            #endregion

                            #region "Group"

                            case "DistributionGroupGeneral":
                                if (DBType == 0) {
                                    batable = "create table DistributionGroupGeneral([Object Path] LONGTEXT,"
                                    + "[Object Name] nvarchar(255),[Display Name] nvarchar(255),"
                                    + "[Alias] nvarchar(255),[E-mail] nvarchar(255),[Recipient Type] nvarchar(255),[Group Type] nvarchar(255),"
                                    + "[Managed By] nvarchar(255),[Member Join Restriction] nvarchar(255),"
                                    + "[Member Depart Restriction] nvarchar(255),[Outgoing Message Size (KB)] nvarchar(255),"
                                    + "[Incoming Message Size (KB)] nvarchar(255),[Accept Messages From] nvarchar(255),"
                                    + "[Reject Messages From] nvarchar(255),[Require That All Senders Are Authenticated] nvarchar(10),"
                                    + "[Give Send on behalf of permission to] nvarchar(255),[Mailboxes hidden from Address Book] nvarchar(255),"
                                    + "[Created] nvarchar(255),[Modified] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table DistributionGroupGeneral([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                    + "[Display Name] nvarchar(max),[Alias] nvarchar(max),[E-mail] nvarchar(255),"
                                    + "[Recipient Type] nvarchar(max),[Group Type] nvarchar(max),[Managed By] nvarchar(max),"
                                    + "[Member Join Restriction] nvarchar(max),[Member Depart Restriction] nvarchar(max),"
                                    + "[Outgoing Message Size (KB)] nvarchar(max),[Incoming Message Size (KB)] nvarchar(max),"
                                    + "[Accept Messages From] nvarchar(max),[Reject Messages From] nvarchar(max),"
                                    + "[Require That All Senders Are Authenticated] nvarchar(10),"
                                    + "[Give Send on behalf of permission to] nvarchar(255),"
                                    + "[Mailboxes hidden from Address Book] nvarchar(max),"
                                    + "[Created] nvarchar(max),[Modified] nvarchar(max),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON DistributionGroupGeneral ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table DistributionGroupGeneral([Object Path] nvarchar(3096),"
                                    + "[Object Name] nvarchar,[Display Name] nvarchar,"
                                    + "[Alias] nvarchar,[E-mail] nvarchar(255),[Recipient Type] nvarchar,"
                                    + "[Group Type] nvarchar,[Managed By] nvarchar,"
                                    + "[Member Join Restriction] nvarchar,[Member Depart Restriction] nvarchar,"
                                    + "[Outgoing Message Size (KB)] nvarchar,[Incoming Message Size (KB)] nvarchar,"
                                    + "[Accept Messages From] nvarchar,[Reject Messages From] nvarchar,"
                                    + "[Require That All Senders Are Authenticated] nvarchar(10),"
                                    + "[Give Send on behalf of permission to] nvarchar(255),"
                                    + "[Mailboxes hidden from Address Book] nvarchar,"
                                    + "[Created] nvarchar,[Modified] nvarchar,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON DistributionGroupGeneral ([Object Path])";
                                }
                                break;

                            case "DistributionGroupEmail":
                                if (DBType == 0) {
                                    batable = "create table DistributionGroupEmail([Object Path] LONGTEXT,"
                                    + "[Object Name] nvarchar(255),[Display Name] nvarchar(255),"
                                    + "[Alias] nvarchar(255),[Email Address Type] nvarchar(255),"
                                    + "[Email Address] nvarchar(255),[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table DistributionGroupEmail([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                    + "[Display Name] nvarchar(max),[Alias] nvarchar(max),[Email Address Type] nvarchar(max),"
                                    + "[Email Address] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON DistributionGroupEmail ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table DistributionGroupEmail([Object Path] nvarchar(3096),[Object Name] nvarchar,"
                                    + "[Display Name] nvarchar,[Alias] nvarchar,[Email Address Type] nvarchar,"
                                    + "[Email Address] nvarchar,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON DistributionGroupEmail ([Object Path])";
                                }
                                break;

                            case "DistributionGroupMember":
                                if (DBType == 0) {
                                    batable = "create table DistributionGroupMember([Object Path] LONGTEXT,"
                                    + "[Object Name] nvarchar(255),[Member Name] nvarchar(255),"
                                    + "[Alias] nvarchar(255),"
                                    + "[First Name] nvarchar(255),[Last Name] nvarchar(255),"
                                    + "[E-mail] nvarchar(255),[Company] nvarchar(255),"
                                    + "[Number of members] Integer,[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table DistributionGroupMember([Object Path] nvarchar(3096),"
                                    + "[Object Name] nvarchar(max),[Member Name] nvarchar(max),[Alias] nvarchar(max),[First Name] nvarchar(max),"
                                    + "[Last Name] nvarchar(max),[E-mail] nvarchar(255),[Company] nvarchar(max),"
                                    + "[Number of members] int,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON DistributionGroupMember ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table DistributionGroupMember([Object Path] nvarchar(3096),"
                                    + "[Object Name] nvarchar,[Member Name] nvarchar,[Alias] nvarchar,"
                                    + "[First Name] nvarchar,[Last Name] nvarchar,"
                                    + "[E-mail] nvarchar(255),[Company] nvarchar,"
                                    + "[Number of members] int,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON DistributionGroupMember ([Object Path])";
                                }
                                break;

                            #endregion

                            #region "Contact"

                            case "MailContactGeneral":
                                if (DBType == 0) {
                                    batable = "create table MailContactGeneral([Object Path] LONGTEXT,[Object Name] nvarchar(255),"
                                    + "[Display Name] nvarchar(255),[Alias] nvarchar(255),[E-mail] nvarchar(255),[Recipient Type] nvarchar(255),"
                                    + "[Outgoing Message Size (KB)] nvarchar(255),[Incoming Message Size (KB)] nvarchar(255),"
                                    + "[Accept Messages From] nvarchar(255),[Reject Messages From] nvarchar(255),"
                                    + "[Require That All Senders Are Authenticated] nvarchar(10)"
                                    + ",[Give Send on behalf of permission to] nvarchar(255),"
                                    + "[Mailboxes hidden from Address Book] nvarchar(255),"
                                    + "[Created] nvarchar(255),[Modified] nvarchar(255),[Max Recipient Per Message] nvarchar(255),"
                                    + "[Use Mapi Rich Text Format] nvarchar(255),[Use Prefer Message Format] nvarchar(255),"
                                    + "[Message Format] nvarchar(255),[Message Body Format] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailContactGeneral([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                    + "[Display Name] nvarchar(max),[Alias] nvarchar(max),[E-mail] nvarchar(255),"
                                    + "[Recipient Type] nvarchar(max),[Outgoing Message Size (KB)] nvarchar(max),"
                                    + "[Incoming Message Size (KB)] nvarchar(max),[Accept Messages From] nvarchar(max),"
                                    + "[Reject Messages From] nvarchar(max),"
                                    + "[Require That All Senders Are Authenticated] nvarchar(10)"
                                    + ",[Give Send on behalf of permission to] nvarchar(255),"
                                    + "[Mailboxes hidden from Address Book] nvarchar(max),"
                                    + "[Created] nvarchar(max),[Modified] nvarchar(max),"
                                    + "[Max Recipient Per Message] nvarchar(max),"
                                    + "[Use Mapi Rich Text Format] nvarchar(max),"
                                    + "[Use Prefer Message Format] nvarchar(max),"
                                    + "[Message Format] nvarchar(max),"
                                    + "[Message Body Format] nvarchar(max),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailContactGeneral ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailContactGeneral([Object Path] nvarchar(3096),[Object Name] nvarchar,"
                                    + "[Display Name] nvarchar,[Alias] nvarchar,[E-mail] nvarchar(255),[Recipient Type] nvarchar,"
                                    + "[Outgoing Message Size (KB)] nvarchar,[Incoming Message Size (KB)] nvarchar,"
                                    + "[Accept Messages From] nvarchar,[Reject Messages From] nvarchar,"
                                    + "[Require That All Senders Are Authenticated] nvarchar(10)"
                                    + ",[Give Send on behalf of permission to] nvarchar(255),"
                                    + "[Mailboxes hidden from Address Book] nvarchar,"
                                    + "[Created] nvarchar,[Modified] nvarchar,[Max Recipient Per Message] nvarchar,"
                                    + "[Use Mapi Rich Text Format] nvarchar,[Use Prefer Message Format] nvarchar,"
                                    + "[Message Format] nvarchar,[Message Body Format] nvarchar,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailContactGeneral ([Object Path])";
                                }
                                break;

                            case "MailContactEmail":
                                if (DBType == 0) {
                                    batable = "create table MailContactEmail([Object Path] LONGTEXT,[Object Name] nvarchar(255),"
                                    + "[Display Name] nvarchar(255),[Alias] nvarchar(255),"
                                    + "[Email Address Type] nvarchar(255),[Email Address] nvarchar(255),"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table MailContactEmail([Object Path] nvarchar(3096),"
                                    + "[Object Name] nvarchar(max),[Display Name] nvarchar(max),[Alias] nvarchar(max),"
                                    + "[Email Address Type] nvarchar(max),[Email Address] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailContactEmail ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table MailContactEmail([Object Path] nvarchar(3096),"
                                    + "[Object Name] nvarchar,[Display Name] nvarchar,[Alias] nvarchar,"
                                    + "[Email Address Type] nvarchar,[Email Address] nvarchar,"
                                    + "[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON MailContactEmail ([Object Path])";
                                }
                                break;
                            #endregion

                            #region "PublicFolder"

                            case "PublicFolderGeneral":
                                if (DBType == 0) {
                                    batable = "create table PublicFolderGeneral([Object Path] LONGTEXT,[Object Name] nvarchar(255),"
                                        + "[Display name] nvarchar(255),[Alias name] nvarchar(255),[E-mail address] nvarchar(255),"
                                        + "[Folder name] nvarchar(255),[Recipient type] nvarchar(255),[Outgoing message size (KB)] nvarchar(255),"
                                        + "[Incoming message size (KB)] nvarchar(255),[Accept messages from] nvarchar(255),[Reject messages from] nvarchar(255),"
                                        + "[Require that all senders are authenticated] nvarchar(10),[Forwarding address to] nvarchar(255),"
                                        + "[Give send on behalf of permission to] nvarchar(255),[Deliver messages to both forwarding address and mailbox] nvarchar(5),"
                                        + "[Mailboxes hidden from address book] nvarchar(255),[Created] nvarchar(255),[Modified] nvarchar(255),"
                                        + "[Address list membership] nvarchar(255),[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table PublicFolderGeneral([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                        + "[Display name] nvarchar(max),[Alias name] nvarchar(max),[E-mail address] nvarchar(255),"
                                        + "[Folder name] nvarchar(max),[Recipient type] nvarchar(max),[Outgoing message size (KB)] nvarchar(max),"
                                        + "[Incoming message size (KB)] nvarchar(max),[Accept messages from] nvarchar(max),[Reject messages from] nvarchar(max),"
                                        + "[Require that all senders are authenticated] nvarchar(10),[Forwarding address to] nvarchar(255),"
                                        + "[Give send on behalf of permission to] nvarchar(255),[Deliver messages to both forwarding address and mailbox] nvarchar(5),"
                                        + "[Mailboxes hidden from address book] nvarchar(max),[Created] nvarchar(max),[Modified] nvarchar(max),"
                                        + "[Address list membership] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON PublicFolderGeneral ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table PublicFolderGeneral([Object Path] nvarchar(3096),[Object Name] nvarchar,"
                                        + "[Display name] nvarchar,[Alias name] nvarchar,[E-mail address] nvarchar(255),"
                                        + "[Folder name] nvarchar,[Recipient type] nvarchar,[Outgoing message size (KB)] nvarchar,"
                                        + "[Incoming message size (KB)] nvarchar,[Accept messages from] nvarchar,[Reject messages from] nvarchar,"
                                        + "[Require that all senders are authenticated] nvarchar(10),[Forwarding address to] nvarchar(255),"
                                        + "[Give send on behalf of permission to] nvarchar(255),[Deliver messages to both forwarding address and mailbox] nvarchar(5),"
                                        + "[Mailboxes hidden from address book] nvarchar,[Created] nvarchar,[Modified] nvarchar,"
                                        + "[Address list membership] nvarchar,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON PublicFolderGeneral ([Object Path])";
                                }
                                break;

                            case "PublicFolderEmail":
                                if (DBType == 0) {
                                    batable = "create table PublicFolderEmail([Object Path] LONGTEXT,[Object Name] nvarchar(255),"
                                        + "[Display name] nvarchar(255),[Alias name] nvarchar(255),[Folder name] nvarchar(255),"
                                        + "[E-mail address type] nvarchar(255),[E-mail address] nvarchar(255),[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table PublicFolderEmail([Object Path] nvarchar(3096),[Object Name] nvarchar(max),"
                                        + "[Display name] nvarchar(max),[Alias name] nvarchar(max),[Folder name] nvarchar(max),"
                                        + "[E-mail address type] nvarchar(max),[E-mail address] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON PublicFolderEmail ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table PublicFolderEmail([Object Path] nvarchar(3096),[Object Name] nvarchar,"
                                        + "[Display name] nvarchar,[Alias name] nvarchar,[Folder name] nvarchar,"
                                        + "[E-mail address type] nvarchar,[E-mail address] nvarchar,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON PublicFolderEmail ([Object Path])";
                                }
                                break;

                            case "PublicFolderQuota":
                                if (DBType == 0) {
                                    batable = "create table PublicFolderQuota([Object Path] LONGTEXT,[Folder name] nvarchar(25),"
                                        + "[Folder path] nvarchar(255),[Issue warning quota at (KB)] nvarchar(255),"
                                        + "[Prohibit post quota at (KB)] nvarchar(255),[Keep deleted item for (days)] nvarchar(255),"
                                        + "[Maximum item size] nvarchar(255),[Age limit] nvarchar(255),"
                                        + "[Mail enabled] nvarchar(5),[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table PublicFolderQuota([Object Path] nvarchar(max),[Folder name] nvarchar(max),"
                                        + "[Folder path] nvarchar(max),[Issue warning quota at (KB)] nvarchar(max),"
                                        + "[Prohibit post quota at (KB)] nvarchar(max),[Keep deleted item for (days)] nvarchar(max),"
                                        + "[Maximum item size] nvarchar(max),[Age limit] nvarchar(max),"
                                        + "[Mail enabled] nvarchar(5),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON PublicFolderQuota ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table PublicFolderQuota([Object Path] nvarchar,[Folder name] nvarchar,"
                                        + "[Folder path] nvarchar,[Issue warning quota at (KB)] nvarchar,"
                                        + "[Prohibit post quota at (KB)] nvarchar,[Keep deleted item for (days)] nvarchar,"
                                        + "[Maximum item size] nvarchar,[Age limit] nvarchar,"
                                        + "[Mail enabled] nvarchar(5),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON PublicFolderQuota ([Object Path])";
                                }
                                break;

                            case "PublicFolderPermission":
                                if (DBType == 0) {
                                    batable = "create table PublicFolderPermission([Object Path] LONGTEXT,"
                                        + "[Folder name] nvarchar(255),[Folder path] nvarchar(255),[Permissions] nvarchar(255),[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table PublicFolderPermission([Object Path] nvarchar(max),"
                                        + "[Folder name] nvarchar(max),[Folder path] nvarchar(max),[Permissions] nvarchar(max),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON PublicFolderPermission ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table PublicFolderPermission([Object Path] nvarchar,"
                                        + "[Folder name] nvarchar,[Folder path] nvarchar,[Permissions] nvarchar,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON PublicFolderPermission ([Object Path])";
                                }
                                break;

                            case "PublicFolderSize":
                                if (DBType == 0) {
                                    batable = "create table PublicFolderSize([Object Path] LONGTEXT,"
                                        + "[Folder name] nvarchar(255),[Folder path] nvarchar(255),[Contact count] Integer,"
                                        + "[Owner count] Integer,[Total Size (KB)] Integer,[Total number of items] Integer,"
                                        + "[Created time] nvarchar(30),[Last modified time] nvarchar(30),"
                                        + "[Deleted Items (KB)] Integer,[Total number of associated messages] Integer,"
                                        + "[Total number of deleted items] Integer,[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table PublicFolderSize([Object Path] nvarchar(max),"
                                        + "[Folder name] nvarchar(max),[Folder path] nvarchar(max),[Contact count] int,"
                                        + "[Owner count] int,[Total Size (KB)] int,[Total number of items] int,"
                                        + "[Created time] nvarchar(30),[Last modified time] nvarchar(30),"
                                        + "[Deleted Items (KB)] int,[Total number of associated messages] int,"
                                        + "[Total number of deleted items] int,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON PublicFolderSize ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table PublicFolderSize([Object Path] nvarchar,"
                                        + "[Folder name] nvarchar,[Folder path] nvarchar,[Contact count] int,"
                                        + "[Owner count] int,[Total Size (KB)] int,[Total number of items] int,"
                                        + "[Created time] nvarchar(30),[Last modified time] nvarchar(30),"
                                        + "[Deleted Items (KB)] int,[Total number of associated messages] int,"
                                        + "[Total number of deleted items] int,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON PublicFolderSize ([Object Path])";
                                }
                                break;
                            #endregion

                            #region "Other mailbox activity"

                            case "OtherMailboxActivity":
                                if (DBType == 0) {
                                    batable = "create table OtherMailboxActivity([Tenant name] LONGTEXT,[Date] DateTime,"
                                       + "[Total number of active mailboxes] Integer,[Number of accounts created] Integer,"
                                       + "[Number of accounts deleted] Integer,[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table OtherMailboxActivity([Tenant name] nvarchar(max),[Date] DateTime,"
                                       + "[Total number of active mailboxes] int,[Number of accounts created] int,"
                                       + "[Number of accounts deleted] int,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table OtherMailboxActivity([Tenant name] nvarchar,[Date] DateTime,"
                                       + "[Total number of active mailboxes] int,[Number of accounts created] int,"
                                       + "[Number of accounts deleted] int,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            #endregion

                            #region "Other group activity"

                            case "OtherGroupActivity":
                                if (DBType == 0) {
                                    batable = "create table OtherGroupActivity([Tenant name] LONGTEXT,[Date] DateTime,"
                                        + "[Group created] Integer,[Group deleted] Integer,[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table OtherGroupActivity([Tenant name] nvarchar(max),[Date] DateTime,"
                                      + "[Group created] int,[Group deleted] int,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table OtherGroupActivity([Tenant name] nvarchar,[Date] DateTime,"
                                      + "[Group created] int,[Group deleted] int,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            #endregion

                            #region "Other mailbox usage"

                            case "OtherMailboxUsage":
                                if (DBType == 0) {
                                    batable = "create table OtherMailboxUsage([Tenant name] LONGTEXT,[Date] DateTime,"
                                        + "[Total number of mailboxes] Integer,[Total number of inactive mailboxes] Integer,"
                                        + "[Number of mailboxes exceeded warning size] Integer,"
                                        + "[Number of mailboxes which uses less than 25% of its quota] Integer,[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table OtherMailboxUsage([Tenant name] nvarchar(max),[Date] DateTime,"
                                        + "[Total number of mailboxes] int,[Total number of inactive mailboxes] int,"
                                        + "[Number of mailboxes exceeded warning size] int,"
                                        + "[Number of mailboxes which uses less than 25% of its quota] int,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table OtherMailboxUsage([Tenant name] nvarchar,[Date] DateTime,"
                                        + "[Total number of mailboxes] int,[Total number of inactive mailboxes] int,"
                                        + "[Number of mailboxes exceeded warning size] int,"
                                        + "[Number of mailboxes which uses less than 25% of its quota] int,[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            #endregion

                            #region "M365 mailbox usage"

                            case "OtherMailboxDetailUsage":
                                if (DBType == 0) {
                                    batable = "create table OtherMailboxDetailUsage([Tenant name] LONGTEXT,[Date] DateTime,"
                                        + "[User name] nvarchar(255),[E-mail address] nvarchar(255),"
                                        + "[Mailbox plan] nvarchar(255),[Mailbox size (bytes)] Integer,"
                                        + "[Current mailbox size (bytes)] Integer,[Percentage used] Integer,"
                                        + "[Inactive] nvarchar(5),[Issue warning when exceeds (bytes)] Integer,"
                                        + "[Exceeded warning quota] nvarchar(5),[Timestamp] nvarchar(255), [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table OtherMailboxDetailUsage([Tenant name] nvarchar(max),[Date] DateTime,"
                                        + "[User name] nvarchar(max),[E-mail address] nvarchar(max),"
                                        + "[Mailbox plan] nvarchar(max),[Mailbox size (bytes)] int,"
                                        + "[Current mailbox size (bytes)] int,[Percentage used] int,"
                                        + "[Inactive] nvarchar(5),[Issue warning when exceeds (bytes)] int,"
                                        + "[Exceeded warning quota] nvarchar(5),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table OtherMailboxDetailUsage([Tenant name] nvarchar,[Date] DateTime,"
                                        + "[User name] nvarchar,[E-mail address] nvarchar,"
                                        + "[Mailbox plan] nvarchar,[Mailbox size (bytes)] int,"
                                        + "[Current mailbox size (bytes)] int,[Percentage used] int,"
                                        + "[Inactive] nvarchar(5),[Issue warning when exceeds (bytes)] int,"
                                        + "[Exceeded warning quota] nvarchar(5),[Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            #endregion

                            #region "License Info reports"

                            // Only SQL Server and SQLite have definitions here. For DBType 0 no
                            // create statement is built.
                            case "LicenseinfoOrganization_1":
                                if (DBType == 1) {
                                    batable = "create table LicenseinfoOrganization_1 ([Sku Part Number] nvarchar(max), "
                                        + "[Sku id] nvarchar(max), [License Id] nvarchar(max), [License Applies To] nvarchar(max), [Capability Status] nvarchar(max), "
                                        + "[Active Units] int, [Consumed Units] int, [Suspended units] int, [Warning units] int, "
                                        + "[Service Plan Name] nvarchar(max), [Service Plan Id] nvarchar(max), [Provisioning Status] nvarchar(max), "
                                        + "[Service Applies To] nvarchar(max), [Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table LicenseinfoOrganization_1 ([Sku Part Number] nvarchar, "
                                      + "[Sku id] nvarchar, [License Id] nvarchar, [License Applies To] nvarchar, [Capability Status] nvarchar, "
                                      + "[Active Units] int, [Consumed Units] int, [Suspended units] int, [Warning units] int, "
                                      + "[Service Plan Name] nvarchar, [Service Plan Id] nvarchar, [Provisioning Status] nvarchar, "
                                      + "[Service Applies To] nvarchar, [Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            case "LicenseinfoUsers_2":
                                if (DBType == 1) {
                                    batable = "create table LicenseinfoUsers_2([Display name] nvarchar(max),"
                                        + "[First name] nvarchar(max),[Last name] nvarchar(max),"
                                        + "[E-mail address] nvarchar(max),[Mobile phone] nvarchar(max), "
                                        + "[Department] nvarchar(max), [Licensed] nvarchar(max), [Sku Part Number] nvarchar(max),"
                                        + "[Sku id] nvarchar(max),[Service Plan Name] nvarchar(max), [Provisioning Status] nvarchar(max), "
                                        + "[Usage location] nvarchar(max), [Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table LicenseinfoUsers_2([Display name] nvarchar,"
                                        + "[First name] nvarchar,[Last name] nvarchar,"
                                        + "[E-mail address] nvarchar,[Mobile phone] nvarchar, "
                                        + "[Department] nvarchar, [Licensed] nvarchar, [Sku Part Number] nvarchar,"
                                        + "[Sku id] nvarchar,[Service Plan Name] nvarchar, [Provisioning Status] nvarchar, "
                                        + "[Usage location] nvarchar, [Timestamp] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            case "LicenseinfoUsersByLicense_1":
                                if (DBType == 1) {
                                    batable = "create table LicenseinfoUsersByLicense_1([Display name] nvarchar(max),"
                                        + "[First name] nvarchar(max),[Last name] nvarchar(max),"
                                        + "[E-mail address] nvarchar(max),[Mobile phone] nvarchar(max), "
                                        + "[Department] nvarchar(max), [Licensed] nvarchar(max), [Sku Part Number] nvarchar(max),"
                                        + "[Sku id] nvarchar(max),[Service Plan Name] nvarchar(max), [Provisioning Status] nvarchar(max), "
                                        + "[Usage location] nvarchar(max), [Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table LicenseinfoUsersByLicense_1([Display name] nvarchar,"
                                        + "[First name] nvarchar,[Last name] nvarchar,"
                                        + "[E-mail address] nvarchar, [Mobile phone] nvarchar, "
                                        + "[Department] nvarchar, [Licensed] nvarchar, [Sku Part Number] nvarchar,"
                                        + "[Sku id] nvarchar,[Service Plan Name] nvarchar, [Provisioning Status] nvarchar, "
                                        + "[Usage location] nvarchar, [Timestamp] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            case "LicenseCountbyGroups":
                                if (DBType == 1) {
                                    batable = "create table LicenseCountbyGroups([Group Name] nvarchar(max),"
                                        + "[Group Address] nvarchar(max),[Service Plan Name] nvarchar(max), [Sku Part Number] nvarchar(max),"
                                        + "[Total Count] nvarchar(max), [Timestamp] nvarchar(255), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table LicenseCountbyGroups([Group Name] nvarchar,"
                                        + "[Group Address] nvarchar,[Service Plan Name] nvarchar,[Sku Part Number] nvarchar,"
                                        + "[Total Count] nvarchar, [Timestamp] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            case "LicenseCountbyLicenseType_1":
                                if (DBType == 1) {
                                    batable = "create table LicenseCountbyLicenseType_1([Sku Part Number] nvarchar(255), [Service name] nvarchar(255), "
                                        + "[Service status] nvarchar(255), [Assigned License Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table LicenseCountbyLicenseType_1([Sku Part Number] nvarchar(255), "
                                        + "[Service name] nvarchar(255), [Service status] nvarchar(255), "
                                        + "[Assigned License Count] int, [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;
                            #endregion

                            #region "Bulk Users"

                            // The script tables hold only generated script text and a timestamp.
                            // They have no SessionIndex or CurrentDate columns.
                            case "BulkUsers":
                                if (DBType == 0) {
                                    batable = "create table BulkUsers([Script] LONGTEXT,[Timestamp] nvarchar(255))";
                                } else if (DBType == 1) {
                                    batable = "create table BulkUsers([Script] nvarchar(max),[Timestamp] nvarchar(255))";
                                } else if (DBType == 2) {
                                    batable = "create table BulkUsers([Script] nvarchar,[Timestamp] nvarchar(255))";
                                }
                                break;
                            #endregion

                            #region "Shared Mailbox"

                            case "SharedMailbox":
                                if (DBType == 0) {
                                    batable = "create table SharedMailbox([Script] LONGTEXT,[Timestamp] nvarchar(255))";
                                } else if (DBType == 1) {
                                    batable = "create table SharedMailbox([Script] nvarchar(max),[Timestamp] nvarchar(255))";
                                } else if (DBType == 2) {
                                    batable = "create table SharedMailbox([Script] nvarchar,[Timestamp] nvarchar(255))";
                                }
                                break;
                            #endregion

                            #region "Set Mailbox Permissions"

                            case "SetMailboxPermission":
                                if (DBType == 0) {
                                    batable = "create table SetMailboxPermission([Object Name] LONGTEXT,[User] LONGTEXT,"
                                    + "[Type] LONGTEXT,[Permission] LONGTEXT,[Inherited] LONGTEXT,[State] LONGTEXT,"
                                    + "[Inheritance Type] LONGTEXT,[Timestamp] TEXT(255))";
                                } else if (DBType == 1) {
                                    batable = "create table SetMailboxPermission([Object Name] nvarchar(max),[User] nvarchar(max),"
                                    + "[Type] nvarchar(max),[Permission] nvarchar(max),[Inherited] nvarchar(max),[State] nvarchar(max),"
                                    + "[Inheritance Type] nvarchar(max),[Timestamp] nvarchar(255))";
                                    caquery = "CREATE INDEX idxObjectPath1 ON SetMailboxPermission ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table SetMailboxPermission([Object Name] nvarchar,[User] nvarchar,"
                                    + "[Type] nvarchar,[Permission] nvarchar,[Inherited] nvarchar,[State] nvarchar,"
                                    + "[Inheritance Type] nvarchar,[Timestamp] nvarchar(255))";
                                    caquery = "CREATE INDEX idxObjectPath1 ON SetMailboxPermission ([Object Path])";
                                }
                                break;
                            #endregion

                            #region "Report filter"

                            // The filter dialogs insert without a column list, in this order.
                            case "Filter_2":
                                if (DBType == 0) {
                                    batable = "create table Filter_2([Report ID] LONGTEXT,[Report Name] LONGTEXT,[User Name] LONGTEXT,[Report Condition] LONGTEXT)";
                                } else if (DBType == 1) {
                                    batable = "create table Filter_2([Report ID] nvarchar(max),[Report Name] nvarchar(max),[User Name] nvarchar(max),[Report Condition] nvarchar(max))";
                                } else if (DBType == 2) {
                                    batable = "create table Filter_2([Report ID] nvarchar,[Report Name] nvarchar,[User Name] nvarchar,[Report Condition] nvarchar)";
                                }
                                break;
                            #endregion

                            #region "Security impact report"

                            case "ManagerGroupSecurityReport":
                                if (DBType == 0) {
                                    batable = "create table ManagerGroupSecurityReport([Account Name] LONGTEXT,[Group Name] LONGTEXT,"
                                        + "[Group Type] LONGTEXT,[Member Name] LONGTEXT,"
                                        + "[Member Type] LONGTEXT,[E-mail Address] LONGTEXT,[SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table ManagerGroupSecurityReport([Account Name] nvarchar(3096),[Group Name] nvarchar(max),"
                                        + "[Group Type] nvarchar(max),[Member Name] nvarchar(max),"
                                        + "[Member Type] nvarchar(max),[E-mail Address] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerGroupSecurityReport ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table ManagerGroupSecurityReport([Account Name] nvarchar(3096),[Group Name] nvarchar,"
                                        + "[Group Type] nvarchar,[Member Name] nvarchar,"
                                        + "[Member Type] nvarchar,[E-mail Address] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerGroupSecurityReport ([Object Path])";
                                }
                                break;

                            case "ManagerDistGroupSecurityReport":
                                if (DBType == 0) {
                                    batable = "create table ManagerDistGroupSecurityReport([Account Name] LONGTEXT,[Group Name] LONGTEXT,[Number of members] Integer,"
                                        + "[Member Name] LONGTEXT,[Alias] LONGTEXT,[E-mail Address] LONGTEXT,[SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table ManagerDistGroupSecurityReport([Account Name] nvarchar(3096),[Group Name] nvarchar(max),[Number of members] int,"
                                        + "[Member Name] nvarchar(max),[Alias] nvarchar(max),[E-mail Address] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerDistGroupSecurityReport ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table ManagerDistGroupSecurityReport([Account Name] nvarchar(3096),[Group Name] nvarchar,[Number of members] int,"
                                        + "[Member Name] nvarchar,[Alias] nvarchar,[E-mail Address] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerDistGroupSecurityReport ([Object Path])";
                                }
                                break;

                            case "ManagerMBSecurityReport":
                                if (DBType == 0) {
                                    batable = "create table ManagerMBSecurityReport([Account Name] LONGTEXT,[Mailbox Name] LONGTEXT,"
                                        + "[Mailbox E-mail Address] LONGTEXT,[Identity] LONGTEXT,"
                                        + "[User E-mail Address] LONGTEXT,[AccessRights] LONGTEXT,[SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table ManagerMBSecurityReport([Account Name] nvarchar(3096),[Mailbox Name] nvarchar(max),"
                                        + "[Mailbox E-mail Address] nvarchar(max),[Identity] nvarchar(max),"
                                        + "[User E-mail Address] nvarchar(max),[AccessRights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerMBSecurityReport ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table ManagerMBSecurityReport([Account Name] nvarchar(3096),[Mailbox Name] nvarchar,"
                                        + "[Mailbox E-mail Address] nvarchar,[Identity] nvarchar,"
                                        + "[User E-mail Address] nvarchar,[AccessRights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerMBSecurityReport ([Object Path])";
                                }
                                break;

                            case "ManagerAdminSecurityReport":
                                if (DBType == 0) {
                                    batable = "create table ManagerAdminSecurityReport([Account Name] LONGTEXT,[Role Name] LONGTEXT,"
                                        + "[Member Name] LONGTEXT,[RoleMember Type] LONGTEXT,[E-mail Address] LONGTEXT,[SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table ManagerAdminSecurityReport([Account Name] nvarchar(3096),[Role Name] nvarchar(max),"
                                        + "[Member Name] nvarchar(max),[RoleMember Type] nvarchar(max),[E-mail Address] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerAdminSecurityReport ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table ManagerAdminSecurityReport([Account Name] nvarchar(3096),[Role Name] nvarchar,"
                                        + "[Member Name] nvarchar,[RoleMember Type] nvarchar,[E-mail Address] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerAdminSecurityReport ([Object Path])";
                                }
                                break;

                            case "ManagerSharesMBSecurityReport":
                                if (DBType == 0) {
                                    batable = "create table ManagerSharesMBSecurityReport([Account Name] LONGTEXT,[Mailbox Name] LONGTEXT,"
                                        + "[Mailbox E-mail Address] LONGTEXT,[Identity] LONGTEXT,"
                                        + "[User E-mail Address] LONGTEXT,[AccessRights] LONGTEXT,[SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table ManagerSharesMBSecurityReport([Account Name] nvarchar(3096),[Mailbox Name] nvarchar(max),"
                                        + "[Mailbox E-mail Address] nvarchar(max),[Identity] nvarchar(max),"
                                        + "[User E-mail Address] nvarchar(max),[AccessRights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerSharesMBSecurityReport ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table ManagerSharesMBSecurityReport([Account Name] nvarchar(3096),[Mailbox Name] nvarchar,"
                                        + "[Mailbox E-mail Address] nvarchar,[Identity] nvarchar,"
                                        + "[User E-mail Address] nvarchar,[AccessRights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerSharesMBSecurityReport ([Object Path])";
                                }
                                break;

                            case "ManagerPubFoldSecurityReport":
                                if (DBType == 0) {
                                    batable = "create table ManagerPubFoldSecurityReport([Account Name] LONGTEXT,[Folder Name] LONGTEXT,"
                                        + "[Folder Path] LONGTEXT,[Identity] LONGTEXT,"
                                        + "[User E-mail Address] LONGTEXT,[AccessRights] LONGTEXT,[SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table ManagerPubFoldSecurityReport([Account Name] nvarchar(3096),[Folder Name] nvarchar(max),"
                                        + "[Folder Path] nvarchar(3096),[Identity] nvarchar(max),"
                                        + "[User E-mail Address] nvarchar(max),[AccessRights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerPubFoldSecurityReport ([Object Path])";
                                } else if (DBType == 2) {
                                    batable = "create table ManagerPubFoldSecurityReport([Account Name] nvarchar(3096),[Folder Name] nvarchar,"
                                        + "[Folder Path] nvarchar(3096),[Identity] nvarchar,"
                                        + "[User E-mail Address] nvarchar,[AccessRights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                    caquery = "CREATE INDEX idxObjectPath1 ON ManagerPubFoldSecurityReport ([Object Path])";
                                }
                                break;

                            case "ManagerLicenseSecurityReport":
                                if (DBType == 0) {
                                    batable = "create table ManagerLicenseSecurityReport([Account Name] LONGTEXT,[Licensed] LONGTEXT,"
                                        + "[Service Name] LONGTEXT,[Service Type] LONGTEXT,"
                                        + "[Service Status] LONGTEXT,[E-mail Address] LONGTEXT,[Usage Location] LONGTEXT, [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table ManagerLicenseSecurityReport([Account Name] nvarchar(max),[Licensed] nvarchar(max),"
                                        + "[Service Name] nvarchar(max),[Service Type] nvarchar(max),"
                                        + "[Service Status] nvarchar(max),[E-mail Address] nvarchar(max),[Usage Location] nvarchar(max), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table ManagerLicenseSecurityReport([Account Name] nvarchar,[Licensed] nvarchar,"
                                        + "[Service Name] nvarchar,[Service Type] nvarchar,"
                                        + "[Service Status] nvarchar,[E-mail Address] nvarchar,[Usage Location] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            case "ManagerOneDriveSecurityReport":
                                if (DBType == 0) {
                                    batable = "create table ManagerOneDriveSecurityReport([Account Name] LONGTEXT, [Email Address] LONGTEXT, "
                                        + "[Folder or File Name] LONGTEXT, [Object Type] LONGTEXT, [Folder or File URL] LONGTEXT, "
                                        + "[Account Type] LONGTEXT, [Permission Type] LONGTEXT, [Permission Level] LONGTEXT, "
                                        + "[Author] LONGTEXT, [Editor] LONGTEXT, [Size (in MB)] float, [User DisplayName] LONGTEXT, [External] LONGTEXT, [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table ManagerOneDriveSecurityReport([Account Name] nvarchar(max), [Email Address] nvarchar(max), "
                                        + "[Folder or File Name] nvarchar(max), [Object Type] nvarchar(max), [Folder or File URL] nvarchar(max), "
                                        + "[Account Type] nvarchar(max), [Permission Type] nvarchar(max), [Permission Level] nvarchar(max), "
                                        + "[Author] nvarchar(max), [Editor] nvarchar(max), [Size (in MB)] float, [User DisplayName] nvarchar(max), "
                                        + "[External] nvarchar(max),  [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table ManagerOneDriveSecurityReport([Account Name] nvarchar, [Email Address] nvarchar, "
                                        + "[Folder or File Name] nvarchar, [Object Type] nvarchar, [Folder or File URL] nvarchar, " 
                                        + "[Account Type] nvarchar, [Permission Type] nvarchar, [Permission Level] nvarchar, "
                                        + "[Author] nvarchar, [Editor] nvarchar, [Size (in MB)] float, [User DisplayName] nvarchar, "
                                        + "[External] nvarchar,  [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            // This is a generic 14-column grid with positional headers. It is not
                            // listed in GetTableNames, so ClearData never empties it.
                            case "CommonGridForSecurityReport":
                                if (DBType == 0) {
                                    batable = "create table CommonGridForSecurityReport([Header1] LONGTEXT,[Header2] LONGTEXT,"
                                        + "[Header3] LONGTEXT,[Header4] LONGTEXT,[Header5] LONGTEXT,[Header6] LONGTEXT,"
                                        + "[Header7] LONGTEXT,[Header8] LONGTEXT,[Header9] LONGTEXT, [Header10] LONGTEXT, "
                                        + "[Header11] LONGTEXT, [Header12] LONGTEXT, [Header13] LONGTEXT, [Header14] LONGTEXT)";
                                } else if (DBType == 1) {
                                    batable = "create table CommonGridForSecurityReport([Header1] nvarchar(max),[Header2] nvarchar(max),"
                                        + "[Header3] nvarchar(max),[Header4] nvarchar(max),[Header5] nvarchar(max),[Header6] nvarchar(max),"
                                        + "[Header7] nvarchar(max),[Header8] nvarchar(max),[Header9] nvarchar(max), [Header10] nvarchar(max), "
                                        + "[Header11] nvarchar(max), [Header12] nvarchar(max), [Header13] nvarchar(max), [Header14] nvarchar(max))";
                                } else if (DBType == 2) {
                                    batable = "create table CommonGridForSecurityReport([Header1] nvarchar,[Header2] nvarchar,"
                                        + "[Header3] nvarchar,[Header4] nvarchar,[Header5] nvarchar,[Header6] nvarchar,"
                                        + "[Header7] nvarchar,[Header8] nvarchar,[Header9] nvarchar, [Header10] nvarchar, "
                                        + "[Header11] nvarchar, [Header12] nvarchar, [Header13] nvarchar, [Header14] nvarchar)";
                                }
                                break;

                            case "NonOwnerMailboxAccessReport_1":
                                if (DBType == 0) {
                                    batable = "create table NonOwnerMailboxAccessReport_1([Mailbox Name] LONGTEXT,"
                                        + "[Mailbox E-mail Address] LONGTEXT,[Identity] LONGTEXT, "
                                        + "[User or Group Name] LONGTEXT, [Account Type] LONGTEXT, "
                                        + "[User or Group E-mail Address] LONGTEXT,[Access Rights] LONGTEXT,[SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table NonOwnerMailboxAccessReport_1([Mailbox Name] nvarchar(max),"
                                        + "[Mailbox E-mail Address] nvarchar(max),[Identity] nvarchar(max), "
                                        + "[User or Group Name] nvarchar(max), [Account Type] nvarchar(50), "
                                        + "[User or Group E-mail Address] nvarchar(max),[Access Rights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table NonOwnerMailboxAccessReport_1([Mailbox Name] nvarchar,"
                                        + "[Mailbox E-mail Address] nvarchar,[Identity] nvarchar, "
                                        + "[User or Group Name] nvarchar, [Account Type] nvarchar(50), "
                                        + "[User or Group E-mail Address] nvarchar,[Access Rights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            case "SharedMailboxAccessReport_1":
                                if (DBType == 0) {
                                    batable = "create table SharedMailboxAccessReport_1([Mailbox Name] LONGTEXT,"
                                        + "[Mailbox E-mail Address] LONGTEXT,[Identity] LONGTEXT, "
                                        + "[User or Group Name] LONGTEXT, [Account Type] nvarchar(50), "
                                        + "[User or Group E-mail Address] LONGTEXT,[Access Rights] LONGTEXT,[SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table SharedMailboxAccessReport_1([Mailbox Name] nvarchar(max),"
                                        + "[Mailbox E-mail Address] nvarchar(max),[Identity] nvarchar(max), "
                                        + "[User or Group Name] nvarchar(max), [Account Type] nvarchar(50), "
                                        + "[User or Group E-mail Address] nvarchar(max),[Access Rights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table SharedMailboxAccessReport_1([Mailbox Name] nvarchar,"
                                        + "[Mailbox E-mail Address] nvarchar,[Identity] nvarchar, "
                                        + "[User or Group Name] nvarchar, [Account Type] nvarchar(50), "
                                        + "[User or Group E-mail Address] nvarchar,[Access Rights] nvarchar(255),[SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            case "SiteCollectionAdminReport":
                                if (DBType == 0) {
                                    batable = "create table SiteCollectionAdminReport([Personal Site Of (User)] LONGTEXT, "
                                        + "[Personal Site Email] LONGTEXT, [Personal Site URL] LONGTEXT, [Site Admin Access] LONGTEXT, [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table SiteCollectionAdminReport([Personal Site Of (User)] nvarchar(max), "
                                        + "[Personal Site Email] nvarchar(max), [Personal Site URL] nvarchar(max), [Site Admin Access] nvarchar(max), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table SiteCollectionAdminReport([Personal Site Of (User)] nvarchar, "
                                        + "[Personal Site Email] nvarchar, [Personal Site URL] nvarchar, [Site Admin Access] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                            case "SiteODPermissionsReport":
                                if (DBType == 0) {
                                    batable = "create table SiteODPermissionsReport([Personal Site Of (User)] LONGTEXT, "
                                        + "[Personal Site Email] LONGTEXT, [Personal Site URL] LONGTEXT, [User or Group Name] LONGTEXT, "
                                        + "[Email Address] LONGTEXT, [Type] LONGTEXT, [Permission Levels] LONGTEXT, "
                                        + "[External] LONGTEXT, [SessionIndex] integer, [CurrentDate] datetime)";
                                } else if (DBType == 1) {
                                    batable = "create table SiteODPermissionsReport([Personal Site Of (User)] nvarchar(max), "
                                        + "[Personal Site Email] nvarchar(max), [Personal Site URL] nvarchar(max), [User or Group Name] nvarchar(max), "
                                        + "[Email Address] nvarchar(max), [Type] nvarchar(max), [Permission Levels] nvarchar(max), "
                                        + "[External] nvarchar(max), [SessionIndex] int, [CurrentDate] datetime)";
                                } else if (DBType == 2) {
                                    batable = "create table SiteODPermissionsReport([Personal Site Of (User)] nvarchar, "
                                        + "[Personal Site Email] nvarchar, [Personal Site URL] nvarchar, [User or Group Name] nvarchar, "
                                        + "[Email Address] nvarchar, [Type] nvarchar, [Permission Levels] nvarchar, "
                                        + "[External] nvarchar, [SessionIndex] int, [CurrentDate] datetime)";
                                }
                                break;

                                #endregion
                        }

                        // The create runs only on a connection that is already open. A closed
                        // connection is skipped silently and the table stays missing.
                        if (DBType == 0) {
                            if (oledbconn.State == ConnectionState.Open) {
                                OleDbCommand bbdata = new OleDbCommand();
                                bbdata.Connection = oledbconn;
                                bbdata.CommandText = batable;
                                bbdata.ExecuteNonQuery();
                                bbdata.Dispose();
                            }
                        } else if (DBType == 1) {
                            if (Connection.State == ConnectionState.Open) {
                                SqlCommand bbdata = new SqlCommand();
                                bbdata.Connection = Connection;
                                bbdata.CommandText = batable;
                                bbdata.ExecuteNonQuery();
                                bbdata.CommandText = caquery;
                                bbdata.ExecuteNonQuery();
                                bbdata.Dispose();
                            }
                        } else if (DBType == 2) {
                            if (liteConn.State == ConnectionState.Open) {
                                SQLiteCommand bbdata = new SQLiteCommand();
                                bbdata.Connection = liteConn;
                                bbdata.CommandText = batable;
                                bbdata.ExecuteNonQuery();
                                bbdata.CommandText = caquery;
                                bbdata.ExecuteNonQuery();
                                bbdata.Dispose();
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerFunctions-" + CallingFunctionName, "CheckAndCreateTable()", ex.Message);
            }
        }

        /// <summary>
        /// Empties every table in the suite's SQL Server database. It acts only when DatabaseName
        /// equals the suite's per-machine database name, compared without regard to case. Any other
        /// name is ignored, so a wrong database cannot be truncated by mistake. It opens its own
        /// connections and does not close them here.
        /// </summary>
        public void ClearTableContent(string SqlServerName, string SqlUserName, string SqlPassword, short SqlAuthentication, string DatabaseName) {
            SqlConnection aadata = null; OleDbConnection bbdata = null; SQLiteConnection cadata = null;
            try {
                if (string.Compare(DatabaseName, "Pelvera Office 365 Management Suite-Data-" + Environment.MachineName, StringComparison.InvariantCultureIgnoreCase) == 0) {
                    // The 1 selects a SQL Server connection. The other outputs are expected to
                    // stay unused.
                    if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, DatabaseName, out aadata, out bbdata, out cadata, 1, "", "")) {
                        if (aadata != null && aadata.State == ConnectionState.Open) {
                            List<string> dadata = Common.GetAllTableNamesinDB(aadata, bbdata, cadata, 1);
                            foreach (string tableName in dadata) {
                                // TRUNCATE removes all rows without logging each one. On SQL
                                // Server it fails on a table referenced by a foreign key. The
                                // catch then stops the loop and leaves the remaining tables
                                // untouched.
                                string eadata = "TRUNCATE TABLE [" + tableName + "]";
                                SqlCommand sqlCommand = new SqlCommand(eadata, aadata);
                                sqlCommand.CommandTimeout = 0;
                                sqlCommand.ExecuteNonQuery();
                                sqlCommand.Dispose();
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerFunctions", "ClearTableContent", ex.Message);
            }
        }
    }
}
