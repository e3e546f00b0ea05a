/*
 * Maps report categories and report IDs to the database tables that hold their rows, and creates
 * and empties those tables on one of three back ends: an Access database through OLE DB, SQL
 * Server, or SQLite. Each database method takes all three connection objects plus a short type
 * code, and uses only the connection that the code selects. ClearData uses the static
 * GetTableNames lookup to decide which tables to empty, and Common.DoesTableExistInDatabase to
 * skip tables that were never created; CheckAndCreateTable makes the same existence check before
 * it issues a create statement. GetData hands its arguments to
 * NormeBex.MailboxCategory.GetParameters and then copies a recipient collection from that class
 * into the shared Valuestore. Exceptions in ClearData, CheckAndCreateTable and ClearTableContent
 * are caught and written to the error log rather than rethrown, so callers never see a failure
 * from them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Exchange.WebServices.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using MailSuite.Support;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace MailboxPermission
{
    /// <summary>
    /// Has no instance fields, only a constant, so instances carry no state between calls.
    /// GetTableNames is static and can be called without an instance.
    /// </summary>
    public class FunctionsOfMA
    {
        #region Constants

        /// <summary>
        /// Source prefix written with every error-log entry from this class; CheckAndCreateTable
        /// also appends the caller's function name after a hyphen.
        /// </summary>
        private const string CallingClassName = "FunctionOfMA";

        #endregion

        /// <summary>
        /// clear the data in the tables based on the report category name and report id
        /// </summary>
        /// <param name="ReportID">selected report id</param>
        /// <param name="ReportCategory">selected report categroy name</param>
        /// <param name="ReportName">selected report name</param>
        /// <param name="connection">SQLServer connection object </param>
        /// <param name="oledbconn">MSAccess connection object </param>
        /// <param name="DBType">0 for MS-Access 1 for SQL Server</param>
        public void ClearData(string ReportID, string ReportCategory, string ReportName, SqlConnection connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType)
        {
            // Any failure, whether in the existence check or in a DELETE, ends the loop at that
            // table and is only logged. Tables later in the list keep their rows, and the caller
            // gets no signal that anything failed.
            try
            {
                string SQLQuery = string.Empty;
                // Filled through the out parameter of GetTableNames with zero or one table name.
                // An unknown category or ID leaves the list empty, so none of the delete loops
                // below runs.
                List<string> TableNameslst = null;

                //STEP 1: Get the table names associated with the selected report category
                GetTableNames(ReportID, ReportCategory, ReportName, out TableNameslst);

                //STEP 2: Delete the data from the tables
                if (DBType == (short)Enumerators.DBTypes.MSAccess)
                {
                    // Access branch. The existence check comes first so that a report whose table
                    // was never created is skipped instead of making the DELETE throw.
                    foreach (string TableName in TableNameslst)
                    {
                        // GetTableNames never adds blank names, but this check means a blank entry
                        // could never produce a statement against an empty identifier.
                        if (!string.IsNullOrEmpty(TableName))
                        {
                            // The type code is passed as a fixed Access value rather than as
                            // DBType, so the check reads the OLE DB connection even though all
                            // three connections are handed over.
                            if (Common.DoesTableExistInDatabase(TableName, connection, oledbconn, liteConn, (short)Enumerators.DBTypes.MSAccess))
                            {
                                // DELETE without a WHERE clause removes every row but keeps the
                                // table and its columns, so CheckAndCreateTable does not have to
                                // run again before new rows are written. The name is
                                // bracket-quoted as an identifier.
                                OleDbCommand deletecmd = new OleDbCommand("DELETE FROM [" + TableName + "]", oledbconn);
                                // A timeout of zero means no limit, so deleting from a large table
                                // is not cut off partway through.
                                deletecmd.CommandTimeout = 0;
                                deletecmd.ExecuteNonQuery();
                                deletecmd.Dispose();
                            }
                        }
                    }
                }
                else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                {
                    // SQL Server branch. It follows the same pattern as the Access one, but on the
                    // SqlConnection argument.
                    foreach (string TableName in TableNameslst)
                    {
                        if (!string.IsNullOrEmpty(TableName))
                        {
                            if (Common.DoesTableExistInDatabase(TableName, connection, oledbconn, liteConn, (short)Enumerators.DBTypes.SQLServer))
                            {
                                // Same whole-table DELETE as the Access branch, issued through a
                                // SqlCommand on the SQL Server connection.
                                SqlCommand deleteCmd = new SqlCommand("DELETE FROM [" + TableName + "]", connection);
                                deleteCmd.CommandTimeout = 0;
                                deleteCmd.ExecuteNonQuery();
                                deleteCmd.Dispose();
                            }
                        }
                    }
                }
                else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                {
                    // SQLite branch, using liteConn. A DBType that matches none of the three codes
                    // deletes nothing and logs nothing.
                    foreach (string TableName in TableNameslst)
                    {
                        if (!string.IsNullOrEmpty(TableName))
                        {
                            if (Common.DoesTableExistInDatabase(TableName, connection, oledbconn, liteConn, (short)Enumerators.DBTypes.SQLiteDB))
                            {
                                SQLiteCommand deleteCmd = new SQLiteCommand("DELETE FROM [" + TableName + "]", liteConn);
                                deleteCmd.CommandTimeout = 0;
                                deleteCmd.ExecuteNonQuery();
                                deleteCmd.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // Only the exception message is logged, under the method name ClearData; the stack
                // trace is not recorded.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(FunctionsOfMA.CallingClassName, "ClearData", error.Message);
            }
        }

        /// <summary>
        /// get the table names based on the selected report category
        /// </summary>
        /// <param name="ReportId"></param>
        /// <param name="ReportCategory"></param>
        /// <param name="ReportName"></param>
        /// <param name="TableNames"></param>
        public static void GetTableNames(string ReportId, string ReportCategory, string ReportName, out List<string> TableNames)
        {
            // A new list is created on every call, so the out parameter is never null, even when
            // no category matches.
            TableNames = new List<string>();

            // Category text has to match exactly, including case and spaces, because == on strings
            // is an ordinal comparison. Example: "Shared Mailbox" with ID "SM1" gives
            // ["SharedMailbox"], while "Shared Mailbox" with "SM2", or "shared mailbox" with
            // "SM1", gives an empty list. ReportName is not consulted anywhere in the lookup.
            if (ReportCategory == "Bulk Users")
            {
                switch (ReportId)
                {
                    case "BU1":
                        TableNames.Add("BulkUsers");
                        break;

                    default:
                        break;
                }
            }
            else if (ReportCategory == "Shared Mailbox")
            {
                switch (ReportId)
                {
                    case "SM1":
                        TableNames.Add("SharedMailbox");
                        break;

                    default:
                        break;
                }
            }
            else if (ReportCategory == "Mailbox Permissions")
            {
                switch (ReportId)
                {
                    case "MP1":
                        TableNames.Add("SetMailboxPermission");
                        break;

                    default:
                        break;
                }
            }
            else if (ReportCategory == "Mailbox Folder Permissions")
            {
                switch (ReportId)
                {
                    case "MF1":
                        TableNames.Add("SetMailboxFolderPermission");
                        break;

                    default:
                        break;
                }
            }
            else if (ReportCategory == "Migrate Permissions")
            {
                // Written as an if rather than a switch, but it behaves the same as the other
                // categories: only the ID MGP1 adds a table name.
                if (ReportId == "MGP1")
                    TableNames.Add("SetMigratePermission");
            }
            else if (ReportCategory == "Group Members")
            {
                switch (ReportId)
                {
                    case "MGU1":
                        TableNames.Add("ManageGroupMembers");
                        break;

                    default:
                        break;
                }
            }
            else if (ReportCategory == "Admin Role Members")
            {
                switch (ReportId)
                {
                    case "MAR1":
                        TableNames.Add("ManageAdminRoleMembers");
                        break;

                    default:
                        break;
                }
            }
            else if (ReportCategory == "Reset Non-Owner Access")
            {
                switch (ReportId)
                {
                    case "MRN1":
                        TableNames.Add("ResetNonOwnerMailboxAccess");
                        break;

                    default:
                        break;
                }
            }
            else if (ReportCategory == "Copy Role Permissions")
            {
                // Unlike every other category, this one ignores the ID: any ReportId, including
                // null, yields CopyRolePermissions.
                TableNames.Add("CopyRolePermissions");
            }
        }

        /// <summary>
        /// creating the table if not exists
        /// </summary>
        /// <param name="TableName">table name</param>
        /// <param name="Connection">SQL Connection object</param>
        /// <param name="oledbconn">Access connection object</param>
        /// <param name="DBType">Database type</param>
        /// <param name="CallingFunctionName">function name</param>
        public void CheckAndCreateTable(string TableName, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType, string CallingFunctionName)
        {
            // Both strings stay empty unless the switch below assigns them. An index statement is
            // set only for some tables, and only in their SQL Server and SQLite forms.
            string CreateTableString = string.Empty;
            string CreateIndexString = string.Empty;
            try
            {
                // At least one connection must be non-null for anything to happen. After that,
                // only the connection that matches DBType is used; if that one is null, the State
                // access below throws and the exception is logged.
                if (Connection != null || oledbconn != null || liteConn != null)
                {
                    // An existing table is left exactly as it is, so calling this again for the
                    // same name does nothing, and the columns of a table created earlier are never
                    // changed.
                    if (!Common.DoesTableExistInDatabase(TableName, Connection, oledbconn, liteConn, (short)DBType))
                    {
                        // Column types differ by back end: Access uses LONGTEXT, SQL Server uses
                        // nvarchar(max), and SQLite uses plain nvarchar. The column names are the
                        // same on all three, and Timestamp is nvarchar(255) everywhere it appears.
                        switch (TableName)
                        {
                            case "BulkUsers":
                                if (DBType == (short)Enumerators.DBTypes.MSAccess)
                                {
                                    CreateTableString = "create table BulkUsers([Script] LONGTEXT,[Timestamp] nvarchar(255))";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                                {
                                    CreateTableString = "create table BulkUsers([Script] nvarchar(max),[Timestamp] nvarchar(255))";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                                {
                                    CreateTableString = "create table BulkUsers([Script] nvarchar,[Timestamp] nvarchar(255))";
                                }
                                break;

                            // SharedMailbox has the same two-column layout as BulkUsers: a Script
                            // text column and a Timestamp.
                            case "SharedMailbox":
                                if (DBType == (short)Enumerators.DBTypes.MSAccess)
                                {
                                    CreateTableString = "create table SharedMailbox([Script] LONGTEXT,[Timestamp] nvarchar(255))";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                                {
                                    CreateTableString = "create table SharedMailbox([Script] nvarchar(max),[Timestamp] nvarchar(255))";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                                {
                                    CreateTableString = "create table SharedMailbox([Script] nvarchar,[Timestamp] nvarchar(255))";
                                }
                                break;

                            // The two mailbox permission tables, SetMigratePermission and
                            // ManageGroupMembers are the only tables that also get an index
                            // statement, and only for SQL Server and SQLite; their Access forms
                            // have none.
                            case "SetMailboxPermission":
                                if (DBType == (short)Enumerators.DBTypes.MSAccess)
                                {
                                    CreateTableString = "create table SetMailboxPermission([Object Name] LONGTEXT,[User Name] LONGTEXT,[Access Type] LONGTEXT,[Access Rights] LONGTEXT,[Status] LONGTEXT)";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                                {
                                    CreateTableString = "create table SetMailboxPermission([Object Name] nvarchar(max),[User Name] nvarchar(max),[Access Type] nvarchar(max),[Access Rights] nvarchar(max),[Status] nvarchar(max))";
                                    CreateIndexString = "CREATE INDEX idxObjectPath1 ON SetMailboxPermission ([Object Path])";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                                {
                                    CreateTableString = "create table SetMailboxPermission([Object Name] nvarchar,[User Name] nvarchar,[Access Type] nvarchar,[Access Rights] nvarchar,[Status] nvarchar)";
                                    CreateIndexString = "CREATE INDEX idxObjectPath1 ON SetMailboxPermission ([Object Path])";
                                }
                                break;

                            case "SetMailboxFolderPermission":
                                if (DBType == (short)Enumerators.DBTypes.MSAccess)
                                {
                                    CreateTableString = "create table SetMailboxFolderPermission([Object Name] LONGTEXT,[User Name] LONGTEXT,[Access Type] LONGTEXT,[Access Rights] LONGTEXT,[Status] LONGTEXT)";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                                {
                                    CreateTableString = "create table SetMailboxFolderPermission([Object Name] nvarchar(max),[User Name] nvarchar(max),[Access Type] nvarchar(max),[Access Rights] nvarchar(max),[Status] nvarchar(max))";
                                    CreateIndexString = "CREATE INDEX idxObjectPath1 ON SetMailboxFolderPermission ([Object Path])";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                                {
                                    CreateTableString = "create table SetMailboxFolderPermission([Object Name] nvarchar,[User Name] nvarchar,[Access Type] nvarchar,[Access Rights] nvarchar,[Status] nvarchar)";
                                    CreateIndexString = "CREATE INDEX idxObjectPath1 ON SetMailboxFolderPermission ([Object Path])";
                                }
                                break;

                            // SetMigratePermission adds alias and email address columns and,
                            // unlike the two mailbox permission tables, has no Access Type column.
                            case "SetMigratePermission":
                                    if (DBType == (short)Enumerators.DBTypes.MSAccess)
                                {
                                    CreateTableString = "create table SetMigratePermission([Object Name] LONGTEXT, [Alias Name] LONGTEXT, [Email Address] LONGTEXT, [User Name] LONGTEXT,[Access Rights] LONGTEXT,[Status] LONGTEXT)";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                                {
                                    CreateTableString = "create table SetMigratePermission([Object Name] nvarchar(max), [Alias Name] nvarchar(max), [Email Address] nvarchar(max), [User Name] nvarchar(max),[Access Rights] nvarchar(max),[Status] nvarchar(max))";
                                    CreateIndexString = "CREATE INDEX idxObjectPath1 ON SetMigratePermission ([Object Path])";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                                {
                                    CreateTableString = "create table SetMigratePermission([Object Name] nvarchar, [Alias Name] nvarchar, [Email Address] nvarchar, [User Name] nvarchar,[Access Rights] nvarchar,[Status] nvarchar)";
                                    CreateIndexString = "CREATE INDEX idxObjectPath1 ON SetMigratePermission ([Object Path])";
                                }
                                break;

                            case "ManageGroupMembers":
                                if (DBType == (short)Enumerators.DBTypes.MSAccess)
                                {
                                    CreateTableString = "create table ManageGroupMembers([Group Name] LONGTEXT, [Alias Name] LONGTEXT, [Group Email Address] LONGTEXT, [User Name] LONGTEXT, [User Email Address] LONGTEXT, [Type] LONGTEXT, [Status] LONGTEXT)";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                                {
                                    CreateTableString = "create table ManageGroupMembers([Group Name] nvarchar(max), [Alias Name] nvarchar(max), [Group Email Address] nvarchar(max), [User Name] nvarchar(max), [User Email Address] nvarchar(max), [Type] nvarchar(max), [Status] nvarchar(max))";
                                    CreateIndexString = "CREATE INDEX idxObjectPath1 ON ManageGroupMembers ([Object Path])";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                                {
                                    CreateTableString = "create table ManageGroupMembers([Group Name] nvarchar, [Alias Name] nvarchar, [Group Email Address] nvarchar, [User Name] nvarchar, [User Email Address] nvarchar, [Type] nvarchar, [Status] nvarchar)";
                                    CreateIndexString = "CREATE INDEX idxObjectPath1 ON ManageGroupMembers ([Object Path])";
                                }
                                break;

                            // This table and the two after it have no index statement on any back
                            // end, so the index string keeps its initial empty value.
                            case "ManageAdminRoleMembers":
                                if (DBType == (short)Enumerators.DBTypes.MSAccess)
                                {
                                    CreateTableString = "create table ManageAdminRoleMembers([Role Name] LONGTEXT, [User Name] LONGTEXT, [User Email Address] LONGTEXT, [Status] LONGTEXT)";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                                {
                                    CreateTableString = "create table ManageAdminRoleMembers([Role Name] nvarchar(max), [User Name] nvarchar(max), [User Email Address] nvarchar(max), [Status] nvarchar(max))";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                                {
                                    CreateTableString = "create table ManageAdminRoleMembers([Role Name] nvarchar, [User Name] nvarchar, [User Email Address] nvarchar, [Status] nvarchar)";
                                }
                                break;

                            case "ResetNonOwnerMailboxAccess":
                                if (DBType == (short)Enumerators.DBTypes.MSAccess)
                                {
                                    CreateTableString = "create table ResetNonOwnerMailboxAccess([Mailbox Name] LONGTEXT, [Mailbox Email Address] LONGTEXT)";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                                {
                                    CreateTableString = "create table ResetNonOwnerMailboxAccess([Mailbox Name] nvarchar(max), [Mailbox Email Address] nvarchar(max))";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                                {
                                    CreateTableString = "create table ResetNonOwnerMailboxAccess([Mailbox Name] nvarchar, [Mailbox Email Address] nvarchar)";
                                }
                                break;

                            // This is the only case with a plain else: any type code other than
                            // Access or SQL Server gets the SQLite form. In the other cases such a
                            // code leaves the string empty.
                            case "CopyRolePermissions":
                                if (DBType == (short)Enumerators.DBTypes.MSAccess)
                                {
                                    CreateTableString = "create table CopyRolePermissions([Role Name] LONGTEXT, [Member Name] LONGTEXT, [Email Address] LONGTEXT)";
                                }
                                else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                                {
                                    CreateTableString = "create table CopyRolePermissions([Role Name] nvarchar(max), [Member Name] nvarchar(max), [Email Address] nvarchar(max))";
                                }
                                else
                                {
                                    CreateTableString = "create table CopyRolePermissions([Role Name] nvarchar, [Member Name] nvarchar, [Email Address] nvarchar)";
                                }
                                break;
                        }

                        // This method never opens a connection. If the selected connection is not
                        // already open, the statement is skipped without a log entry, and the
                        // table is still missing afterwards.
                        if (DBType == (short)Enumerators.DBTypes.MSAccess)
                        {
                            // The Access path runs only the create-table statement and never runs
                            // the index string.
                            if (oledbconn.State == ConnectionState.Open)
                            {
                                OleDbCommand TableCmd = new OleDbCommand();

                                TableCmd.Connection = oledbconn;
                                TableCmd.CommandText = CreateTableString;
                                TableCmd.ExecuteNonQuery();

                                TableCmd.Dispose();
                            }
                        }
                        else if (DBType == (short)Enumerators.DBTypes.SQLServer)
                        {
                            // The SQL Server path runs two statements on one command object: the
                            // create first, then the index.
                            if (Connection.State == ConnectionState.Open)
                            {
                                SqlCommand TableCmd = new SqlCommand();

                                TableCmd.Connection = Connection;
                                TableCmd.CommandText = CreateTableString;
                                TableCmd.ExecuteNonQuery();

                                // The index statement names the table that was just created, so it
                                // has to follow the create; running it first would fail because
                                // the table does not exist yet.
                                TableCmd.CommandText = CreateIndexString;
                                TableCmd.ExecuteNonQuery();

                                TableCmd.Dispose();
                            }
                        }
                        else if (DBType == (short)Enumerators.DBTypes.SQLiteDB)
                        {
                            // The SQLite path repeats the SQL Server order: the table first, then
                            // the index statement on the same command.
                            if (liteConn.State == ConnectionState.Open)
                            {
                                SQLiteCommand TableCmd = new SQLiteCommand();

                                TableCmd.Connection = liteConn;
                                TableCmd.CommandText = CreateTableString;
                                TableCmd.ExecuteNonQuery();

                                TableCmd.CommandText = CreateIndexString;
                                TableCmd.ExecuteNonQuery();

                                TableCmd.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // The log source joins this class's prefix with the caller's name. Example: a
                // CallingFunctionName of "Run" is logged under "FunctionOfMA-Run", with
                // "CheckAndCreateTable()" as the method.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(FunctionsOfMA.CallingClassName + "-" + CallingFunctionName, "CheckAndCreateTable()", error.Message);
            }
        }
        
        /// <summary>
        /// Empties every table of a SQL Server database, but only when DatabaseName matches a fixed
        /// name that ends in this computer's name; any other name makes the call do nothing. Access
        /// and SQLite databases are never touched here, whatever the caller uses elsewhere.
        /// </summary>
        public void ClearTableContent(string SqlServerName, string SqlUserName, string SqlPassword, short SqlAuthentication, string DatabaseName)
        {
            try
            {
                // All three connections start as null and are set through the out parameters of
                // OpenSQLConnection; only the SqlConnection is used afterwards.
                SqlConnection connection = null;
                OleDbConnection oledbconn = null;
                SQLiteConnection liteConn = null;

                // The comparison uses the invariant culture and ignores case, so the name matches
                // whatever capitalisation the database name or the machine name has.
                if (string.Compare(DatabaseName, "Pelvera Office 365 Management Suite-Data-" + Environment.MachineName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Only a SQL Server connection is requested. If OpenSQLConnection returns
                    // false, this method does nothing more and logs nothing itself.
                    if (Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAuthentication, DatabaseName, out connection, out oledbconn, out liteConn, (short)Enumerators.DBTypes.SQLServer, "", ""))
                    {
                        if (connection != null)
                        {
                            if (connection.State == ConnectionState.Open)
                            {
                                // The list comes from the database itself, not from GetTableNames,
                                // so every table is emptied, including tables that no report maps
                                // to.
                                List<string> TableNames = Common.GetAllTableNamesinDB(connection, oledbconn, liteConn, (short)Enumerators.DBTypes.SQLServer);

                                foreach (string TableName in TableNames)
                                {
                                    // TRUNCATE removes all rows in one statement. Doubling every
                                    // "]" keeps the bracket-quoted identifier intact: a table
                                    // named a]b is written as [a]]b].
                                    SqlCommand TableCmd = new SqlCommand("TRUNCATE TABLE [" + TableName.Replace("]", "]]") + "]", connection);
                                    // No time limit, as in ClearData, so truncating a large table
                                    // is not cut off. A failure on any table stops the loop, and
                                    // later tables keep their data.
                                    TableCmd.CommandTimeout = 0;
                                    TableCmd.ExecuteNonQuery();

                                    TableCmd.Dispose();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // Errors, including a failure to open the connection that throws, are logged under
                // ClearTableContent and not passed on to the caller.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(FunctionsOfMA.CallingClassName, "ClearTableContent", error.Message);
            }
        }

        /// <summary>
        /// Get the data if the selected report is load from DB
        /// </summary>
        /// <param name="TenantName"></param>
        /// <param name="Url"></param>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <param name="SqlServerName"></param>
        /// <param name="SqlUserName"></param>
        /// <param name="SqlPassword"></param>
        /// <param name="SqlAuthentication"></param>
        /// <param name="DBType"></param>
        /// <param name="ReportId"></param>
        /// <param name="ReportCategory"></param>
        /// <param name="ReportName"></param>
        /// <param name="AllMailboxes"></param>
        /// <param name="SpecificMailboxes"></param>
        /// <param name="RecipientCollection"></param>
        /// <param name="ItemSearchFilterCollection"></param>
        /// <param name="dicProxy"></param>
        /// <param name="OthReportTypeValue"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="Timestamp"></param>
        public void GetData(string TenantName, string Url, string UserName, string Password, string SqlServerName, string SqlUserName,
                            string SqlPassword, short SqlAuthentication, short DBType, string ReportId, string ReportCategory,
                            string ReportName, bool AllMailboxes, bool SpecificMailboxes, Dictionary<String, String[]> RecipientCollection,
                            SearchFilter.SearchFilterCollection ItemSearchFilterCollection, Dictionary<short, string[]> dicProxy, string OthReportTypeValue,
                            DateTime StartDate, DateTime EndDate, string Timestamp, string ImportedCsvFileName, string ExportedCsvFileName,
                            string LicensePlanName, string CurrentLocation, List<string> lstLicensePlan, Dictionary<int, string[]> diclicenseplans,
                            bool SendAsPermission, bool FullAccessPermission, bool SendOnBehalfOf, Dictionary<String, String[]> lstMailboxes,
                            string FoldPermission, Dictionary<String, String[]> FoldSelection, bool GrantMBPermission, bool RemoveMBPermission,
                            DataTable dtMigratePermission, string Accounttype, List<string> CustomFoldPerm)
        {
            // Passes most arguments unchanged, and adds the Access database location held in
            // Valuestore after DBType. GetData's CSV file names, license plan name, location,
            // license plan list and license plan dictionary are not passed on; four empty strings
            // and two nulls follow Timestamp instead. This call is not wrapped in a try, so its
            // exceptions reach the caller.
            NormeBex.MailboxCategory.GetParameters(TenantName, Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, SqlAuthentication,
                                        DBType, MailSuite.Support.Valuestore.accessdblocation, ReportId, ReportCategory, ReportName,
                                        AllMailboxes, SpecificMailboxes, RecipientCollection, ItemSearchFilterCollection, dicProxy, OthReportTypeValue,
                                        StartDate, EndDate, Timestamp, "", "", "", "", null, null,
                                        SendAsPermission, FullAccessPermission, SendOnBehalfOf, lstMailboxes, FoldPermission, FoldSelection, GrantMBPermission, RemoveMBPermission,dtMigratePermission, Accounttype,CustomFoldPerm);

            // Reads state that MailboxCategory holds after the call. The shared collection is
            // overwritten only when it is still null or the run was cancelled; otherwise the
            // collection already in Valuestore is kept.
            if (MailSuite.Support.Valuestore.RecipientCollection == null
                || NormeBex.MailboxCategory.blnCancel)
            {
                // blnCancel decides which of MailboxCategory's two collections is copied:
                // RecipientCollectionCancel after a cancel, even if Valuestore already held a
                // collection, and RecipientCollection when the store was only empty.
                if (NormeBex.MailboxCategory.blnCancel)
                {
                    MailSuite.Support.Valuestore.RecipientCollection = NormeBex.MailboxCategory.RecipientCollectionCancel;
                }
                else
                    MailSuite.Support.Valuestore.RecipientCollection = NormeBex.MailboxCategory.RecipientCollection;
            }
        }

    }
}
