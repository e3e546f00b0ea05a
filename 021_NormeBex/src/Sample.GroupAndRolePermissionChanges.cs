/*
 * Applies mailbox and group permission changes by running PowerShell cmdlets on a runspace
 * supplied by the caller, and records each outcome as a report row. ManageGroupMembers,
 * ResetNonOwnerMailboxAccessPermissions and SetMigratePermission handle report rows in one of two
 * ways. For the SQL Server store type they buffer rows in the shared reportTable field and send
 * them with BulkCopyToSql from their finally block. For the other store types they insert each row
 * at once through ExecuteQuery. CopyRolePermissionsforUserstoDatatable fills the shared
 * rolePermissionsTable field with role group members, and CopyRolePermissionsforUsers must run
 * after it because it reads that field to pick role groups. A failed cmdlet is logged, and the
 * method carries on instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using static MailSuite.Support.Common;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example
        /// O'Neil becomes O''Neil. A null value becomes an empty string, so a null field is stored
        /// as '' and not as NULL.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// Adds every user in UserCollection to the group in GroupCollection, or removes them from
        /// it, with one cmdlet call per user and one report row per user holding that call's
        /// outcome. One of GrantUser or RemoveUser must be true, and GrantUser wins when both are.
        /// GroupCollection.Value must hold the alias, email address and group type at indexes 0 to
        /// 2, and each UserCollection value must hold that user's email at index 0.
        /// </summary>
        public void ManageGroupMembers(
            string UserName,
            string Password,
            string TableName,
            string ObjectPath,
            string ObjectName,
            Runspace runspace,
            SqlConnection Connection,
            OleDbConnection oledbconn,
            SQLiteConnection sqliteConn,
            short DBType,
            Dictionary<string, string[]> UserCollection,
            KeyValuePair<string, string[]> GroupCollection,
            bool GrantUser,
            bool RemoveUser)
        {
            try
            {
                // Only the SQL Server store type buffers rows in memory here; the other store
                // types write each row straight away through ExecuteQuery inside the loop.
                if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    // These column names and their order mirror the seven values in the INSERT
                    // statements below, so both storage paths produce rows of the same shape.
                    reportTable = new DataTable();
                    reportTable.Columns.Add("Group Name");
                    reportTable.Columns.Add("Alias Name");
                    reportTable.Columns.Add("Group Email Address");
                    reportTable.Columns.Add("User Name");
                    reportTable.Columns.Add("User Email Address");
                    reportTable.Columns.Add("Type");
                    reportTable.Columns.Add("Status");
                }

                // The key is the group identity passed to the cmdlets. If Value has fewer than
                // three entries, the IndexOutOfRangeException goes to the outer catch before any
                // user is processed.
                string strObjName = GroupCollection.Key;
                string strAliasName = GroupCollection.Value[0];
                string strEmailAddress = GroupCollection.Value[1];
                string strGroupType = GroupCollection.Value[2];

                // status is shared across loop passes and is overwritten by each call's outcome
                // before that user's row is written.
                string status = string.Empty;
                Command command = null;
                PowerShell powerShellInstance = PowerShell.Create();

                // strType fills the report's Type column with Grant or Remove; it stays empty when
                // neither flag is set.
                string strType = string.Empty;
                if (GrantUser)
                {
                    strType = "Grant";
                }
                else if (RemoveUser)
                {
                    strType = "Remove";
                }

                // The comparison is exact and case-sensitive. Only the lowercase text
                // office365groups selects the unified group link cmdlets, and any other type,
                // including Office365Groups, uses the distribution group cmdlets.
                if (strGroupType != "office365groups")
                {
                    // Each user gets its own command, pipeline and row, so a failed call changes
                    // only that user's status.
                    foreach (KeyValuePair<string, string[]> el in UserCollection)
                    {
                        string strUserName = el.Key;
                        // Value[0] is the user's email for the report. An empty array throws here
                        // and ends the remaining users through the outer catch.
                        string strUserEmailAddress = el.Value[0];

                        if (GrantUser)
                        {
                            command = new Command("Add-DistributionGroupMember");
                        }
                        else if (RemoveUser)
                        {
                            command = new Command("Remove-DistributionGroupMember");
                        }

                        // Identity names the group and Member names the user key. Confirm false
                        // stops the cmdlet from waiting for an interactive confirmation.
                        command.Parameters.Add("Identity", strObjName);
                        command.Parameters.Add("Member", strUserName);
                        command.Parameters.Add("Confirm", false);
                        // With ErrorAction SilentlyContinue, non-terminating errors are not
                        // raised, so only terminating errors reach the catch below; otherwise the
                        // user is reported as Success.
                        command.Parameters.Add("ErrorAction", "SilentlyContinue");
                        Pipeline pipeline1 = null;
                        // A new pipeline is built for every user because a Pipeline object can be
                        // invoked only once.
                        pipeline1 = runspace.CreatePipeline();
                        pipeline1.Commands.Add(command);
                        try
                        {
                            pipeline1.Invoke();
                            status = "Success";
                        }
                        catch (Exception ex)
                        {
                            // The exception message itself becomes the Status value, so the report
                            // shows the reason for a failure, not a fixed word.
                            status = ex.Message.ToString();
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManageGroupMembers", ex.Message);
                        }
                        // Every text value is escaped and quoted, giving
                        // VALUES('group','alias',...,'Success') with seven values in the same
                        // order as the reportTable columns.
                        if (DBType == (short)MailSuite.Support.DBType.Access)
                        {
                            ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlLiteral(strObjName) + "','" + EscapeSqlLiteral(strAliasName) + "','" + EscapeSqlLiteral(strEmailAddress) + "','" + EscapeSqlLiteral(strUserName) + "','" + EscapeSqlLiteral(strUserEmailAddress) + "','" + EscapeSqlLiteral(strType) + "','" + EscapeSqlLiteral(status) + "')", Connection, oledbconn, sqliteConn, DBType, TableName);
                        }
                        else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                        {
                            // The row is only buffered here; it reaches SQL Server when the
                            // finally block runs after the loop.
                            DataRow dr = reportTable.NewRow();
                            dr["Group Name"] = strObjName;
                            dr["Alias Name"] = strAliasName;
                            dr["Group Email Address"] = strEmailAddress;
                            dr["User Name"] = strUserName;
                            dr["User Email Address"] = strUserEmailAddress;
                            dr["Type"] = strType;
                            dr["Status"] = status;
                            reportTable.Rows.Add(dr);
                        }
                        else
                        {
                            // Any store type other than Access and SQL Server takes this path,
                            // with the same statement as the Access branch.
                            ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlLiteral(strObjName) + "','" + EscapeSqlLiteral(strAliasName) + "','" + EscapeSqlLiteral(strEmailAddress) + "','" + EscapeSqlLiteral(strUserName) + "','" + EscapeSqlLiteral(strUserEmailAddress) + "','" + EscapeSqlLiteral(strType) + "','" + EscapeSqlLiteral(status) + "')", Connection, oledbconn, sqliteConn, DBType, TableName);
                        }
                    }
                }
                else
                {
                    // Unified groups follow the same per-user flow as above, with the link cmdlets
                    // in place of the distribution group cmdlets.
                    foreach (KeyValuePair<string, string[]> el in UserCollection)
                    {
                        string strUserName = el.Key;
                        string strUserEmailAddress = el.Value[0];

                        if (GrantUser)
                        {
                            command = new Command("Add-UnifiedGroupLinks");
                        }
                        else if (RemoveUser)
                        {
                            command = new Command("Remove-UnifiedGroupLinks");
                        }

                        command.Parameters.Add("Identity", strObjName);
                        // Links names the user, and LinkType Members makes the change apply to the
                        // group's member list.
                        command.Parameters.Add("Links", strUserName);
                        command.Parameters.Add("LinkType", "Members");
                        command.Parameters.Add("Confirm", false);
                        command.Parameters.Add("ErrorAction", "SilentlyContinue");
                        Pipeline pipeline1 = null;
                        pipeline1 = runspace.CreatePipeline();
                        pipeline1.Commands.Add(command);
                        try
                        {
                            pipeline1.Invoke();
                            status = "Success";
                        }
                        catch (Exception ex)
                        {
                            // As in the other branch, the failure message is stored as the status
                            // and also written to the error log.
                            status = ex.Message.ToString();
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManageGroupMembers", ex.Message);
                        }
                        // The row shape and store-type choice match the distribution group branch,
                        // so both group kinds land in the same report table.
                        if (DBType == (short)MailSuite.Support.DBType.Access)
                        {
                            ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlLiteral(strObjName) + "','" + EscapeSqlLiteral(strAliasName) + "','" + EscapeSqlLiteral(strEmailAddress) + "','" + EscapeSqlLiteral(strUserName) + "','" + EscapeSqlLiteral(strUserEmailAddress) + "','" + EscapeSqlLiteral(strType) + "','" + EscapeSqlLiteral(status) + "')", Connection, oledbconn, sqliteConn, DBType, TableName);
                        }
                        else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                        {
                            DataRow dr = reportTable.NewRow();
                            dr["Group Name"] = strObjName;
                            dr["Alias Name"] = strAliasName;
                            dr["Group Email Address"] = strEmailAddress;
                            dr["User Name"] = strUserName;
                            dr["User Email Address"] = strUserEmailAddress;
                            dr["Type"] = strType;
                            dr["Status"] = status;
                            reportTable.Rows.Add(dr);
                        }
                        else
                        {
                            ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlLiteral(strObjName) + "','" + EscapeSqlLiteral(strAliasName) + "','" + EscapeSqlLiteral(strEmailAddress) + "','" + EscapeSqlLiteral(strUserName) + "','" + EscapeSqlLiteral(strUserEmailAddress) + "','" + EscapeSqlLiteral(strType) + "','" + EscapeSqlLiteral(status) + "')", Connection, oledbconn, sqliteConn, DBType, TableName);
                        }
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // Failures outside the per-user try end up here and are logged, not thrown; one
                // example is a GroupCollection value that is too short.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManageGroupMembers", ex.Message);
            }
            finally
            {
                try
                {
                    // A finally block also runs after the return above, so buffered DBType 1 rows
                    // are bulk-copied once at the end. Rows added before an exception cut the loop
                    // short still get written. If reportTable is null, the resulting exception is
                    // caught and logged here.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer && reportTable.Rows.Count > 0)
                    {
                        BulkCopyToSql(TableName, reportTable, Connection);
                    }
                }
                catch (Exception ex)
                {
                    // The SqlCopy-Method prefix sets bulk copy failures apart from cmdlet failures
                    // in the log.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManageGroupMembers", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        // reportTable is a shared field that is emptied and nulled after every
                        // call, so each call must rebuild it before adding rows.
                        reportTable.Rows.Clear();
                        reportTable = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Removes non-default access from one mailbox in three steps: it resets FullAccess,
        /// removes explicit SendAs trustees and clears send-on-behalf. It then records one report
        /// row with the mailbox name and email. A step whose cmdlet fails is logged and the next
        /// step still runs, so the row is written even when steps fail.
        /// </summary>
        public void ResetNonOwnerMailboxAccessPermissions(
            string UserName,
            string Password,
            string TableName,
            string MailboxEmail,
            string MailboxName,
            Runspace runspace,
            SqlConnection Connection,
            OleDbConnection oledbconn,
            SQLiteConnection sqliteConn,
            short DBType,
            Dictionary<short, string[]> dicProxy)
        {
            try
            {
                // Two columns, in the same order as the two values in the INSERT statements below.
                if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    reportTable = new DataTable();
                    reportTable.Columns.Add("Mailbox Name");
                    reportTable.Columns.Add("Mailbox Email Address");
                }

                // All three flags are set to true here, so all three steps below run on every
                // call.
                Boolean FullAccess_Migrated = true;
                Boolean SendAs_Migrated = true;
                Boolean SendOnBehalf_Migrated = true;

                if (FullAccess_Migrated)
                {
                    Pipeline pipeline1 = null;

                    // With ResetDefault no User or AccessRights is given; the reset applies to the
                    // mailbox as a whole, not to one trustee.
                    Command command = new Command("Remove-MailboxPermission");
                    command.Parameters.Add("Identity", MailboxName);
                    command.Parameters.Add("ResetDefault", true);
                    command.Parameters.Add("Confirm", false);

                    pipeline1 = runspace.CreatePipeline();
                    pipeline1.Commands.Add(command);

                    try
                    {
                        pipeline1.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetNonOwnerMailboxAccessPermissions - FullAccess", ex.Message);
                    }
                }
                if (SendAs_Migrated)
                {
                    // The returned objects are read for IsInherited and Trustee, one per
                    // permission entry; a null or empty result skips SendAs removal entirely.
                    Collection<PSObject> results = ConnecttoServerPS(UserName, Password, 20, MailboxName, "", runspace, dicProxy);

                    if (results != null && results.Count > 0)
                    {
                        foreach (PSObject mailboxPermission in results)
                        {
                            // A missing or null property throws here with no per-entry catch, so
                            // the outer catch receives it. That skips the remaining entries, the
                            // send-on-behalf step and the report row.
                            string strIsInherited = mailboxPermission.Properties["IsInherited"].Value.ToString();
                            string strTrustee = mailboxPermission.Properties["Trustee"].Value.ToString();

                            // Only explicit grants are removed; inherited entries and the NT
                            // AUTHORITY\SELF trustee are kept. For example, a trustee Sales with
                            // IsInherited False is removed, but the same trustee with True is left
                            // alone.
                            if (string.Equals(strIsInherited, "False", StringComparison.InvariantCultureIgnoreCase) && !string.Equals("NT AUTHORITY\\SELF", strTrustee, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Pipeline pipeline1 = null;
                                Command commandSendAs = new Command("Remove-RecipientPermission");
                                commandSendAs.Parameters.Add("Identity", MailboxName);
                                commandSendAs.Parameters.Add("Trustee", strTrustee);
                                // Only the SendAs right of this one trustee is removed; other
                                // rights the trustee holds are untouched.
                                commandSendAs.Parameters.Add("AccessRights", "SendAs");
                                commandSendAs.Parameters.Add("Confirm", false);
                                pipeline1 = runspace.CreatePipeline();
                                pipeline1.Commands.Add(commandSendAs);

                                try
                                {
                                    pipeline1.Invoke();
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetNonOwnerMailboxAccessPermissions - SendAs", ex.Message);
                                }
                            }
                        }
                    }
                }
                if (SendOnBehalf_Migrated)
                {
                    Pipeline pipeline1 = null;
                    // Passing null for GrantSendOnBehalfTo clears the whole send-on-behalf list of
                    // the mailbox.
                    Command command = new Command("Set-Mailbox");
                    command.Parameters.Add("Identity", MailboxName);
                    command.Parameters.Add("GrantSendOnBehalfTo", null);

                    pipeline1 = runspace.CreatePipeline();
                    pipeline1.Commands.Add(command);

                    try
                    {
                        pipeline1.Invoke();
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetNonOwnerMailboxAccessPermissions - SendOnBehalf", ex.Message);
                    }
                }

                // The row is written after all three steps, whatever their outcome, because step
                // failures were caught above.
                if (DBType == (short)MailSuite.Support.DBType.Access)
                {
                    ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlLiteral(MailboxName) + "','" + EscapeSqlLiteral(MailboxEmail) + "')", Connection, oledbconn, sqliteConn, DBType, TableName);
                }
                else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    // Buffered for the bulk copy in the finally block; on this path each call adds
                    // exactly one row.
                    DataRow dr = reportTable.NewRow();
                    dr["Mailbox Name"] = MailboxName;
                    dr["Mailbox Email Address"] = MailboxEmail;
                    reportTable.Rows.Add(dr);
                }
                else
                {
                    ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlLiteral(MailboxName) + "','" + EscapeSqlLiteral(MailboxEmail) + "')", Connection, oledbconn, sqliteConn, DBType, TableName);
                }
                return;
            }
            catch (Exception ex)
            {
                // Failures outside the per-step catches, such as a bad permission property, land
                // here; no report row is written for them.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetNonOwnerMailboxAccessPermissions", ex.Message);
            }
            finally
            {
                // The same flush-then-release sequence as in ManageGroupMembers: bulk copy the
                // buffered row, then clear and null the shared table.
                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer && reportTable.Rows.Count > 0)
                    {
                        BulkCopyToSql(TableName, reportTable, Connection);
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ResetNonOwnerMailboxAccessPermissions", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        reportTable.Rows.Clear();
                        reportTable = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Adds MailboxName as a member of the role groups recorded in rolePermissionsTable that
        /// pass the filter below, with one Add-RoleGroupMember call per matching row. A failed call
        /// is logged and the next row is tried. Nothing is written to a report here.
        /// </summary>
        public void CopyRolePermissionsforUsers(
            string UserName,
            string Password,
            string TableName,
            string MailboxEmail,
            string MailboxName,
            Runspace runspace,
            SqlConnection Connection,
            OleDbConnection oledbconn,
            SQLiteConnection Sqliteconn,
            short DBType,
            Dictionary<short, string[]> dicProxy)
        {
            try
            {
                // rolePermissionsTable is the field filled by CopyRolePermissionsforUserstoDatatable. If
                // that has not run, or found no members, no role group is changed.
                if (rolePermissionsTable != null && rolePermissionsTable.Rows.Count > 0)
                {
                    // The filter compares the Role Identity column with the exact, case-sensitive
                    // text Mail Recipients. The LINQ query is deferred, so it runs once for ToList
                    // and again for the foreach.
                    IEnumerable<DataRow> filteredRowQuery2 = rolePermissionsTable.Rows.Cast<DataRow>().Where(row => row.Field<string>("Role Identity") == "Mail Recipients");
                    if (filteredRowQuery2.ToList().Count > 0)
                    {
                        foreach (DataRow dro in filteredRowQuery2)
                        {
                            try
                            {
                                // Index 1 is the Role Identity column, given the column order set
                                // in CopyRolePermissionsforUserstoDatatable, so this is the value
                                // the filter matched.
                                string roleIdentity = dro[1].ToString();
                                Command commandSendAs = new Command("Add-RoleGroupMember");
                                commandSendAs.Parameters.Add("Identity", roleIdentity);
                                // rolePermissionsTable holds one row per member of a role group,
                                // so the same Add call repeats once per recorded member; a group
                                // with three members yields three identical calls.
                                commandSendAs.Parameters.Add("Member", MailboxName);
                                commandSendAs.Parameters.Add("Confirm", false);
                                // A fresh pipeline for each row, since a pipeline cannot be
                                // invoked a second time.
                                Pipeline pipeline1 = runspace.CreatePipeline();
                                pipeline1.Commands.Add(commandSendAs);
                                pipeline1.Invoke();
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CopyExchangeAdminRolesToUsers", ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CopyRolePermissionsforUsers", ex.Message);
            }
        }

        /// <summary>
        /// Lists every role group and its members through the runspace and returns one row for each
        /// role group and member pair. The same table stays in rolePermissionsTable for
        /// CopyRolePermissionsforUsers. Role groups without members add no rows, and a failure
        /// while listing one group's members is logged before the next group is tried.
        /// </summary>
        public DataTable CopyRolePermissionsforUserstoDatatable(Runspace runspace)
        {
            // Replaces the shared rolePermissionsTable field, so rows from an earlier call are dropped.
            rolePermissionsTable = new DataTable();
            // Column order matters: CopyRolePermissionsforUsers reads Role Identity by index 1.
            rolePermissionsTable.Columns.Add("Display Name");
            rolePermissionsTable.Columns.Add("Role Identity");
            rolePermissionsTable.Columns.Add("Member Name");
            rolePermissionsTable.Columns.Add("Member Email Address");
            PowerShell powerShellInstance = null;
            try
            {
                // This uses the PowerShell API and not a Pipeline. Runspace is set before Invoke
                // so the command runs in the caller's session.
                powerShellInstance = PowerShell.Create().AddCommand("Get-RoleGroup");
                // ResultSize unlimited lifts the cmdlet's default cap on results, so every role
                // group is listed.
                powerShellInstance.AddParameter("-ResultSize", "unlimited");
                powerShellInstance.Runspace = runspace;
                Collection<PSObject> UserRoleGroupResults = powerShellInstance.Invoke();
                if (UserRoleGroupResults != null && UserRoleGroupResults.Count > 0)
                {
                    foreach (PSObject Permissions in UserRoleGroupResults)
                    {
                        // Name fills the Display Name column, and Identity is both stored and
                        // passed to Get-RoleGroupMember.
                        string RoleDisplayName = Permissions.Properties["Name"].Value.ToString();
                        string RoleIdentity = Permissions.Properties["Identity"].Value.ToString();

                        try
                        {
                            // Each role group gets its own PowerShell instance, bound to the same
                            // runspace.
                            PowerShell powerMembersShellInstance = PowerShell.Create().AddCommand("Get-RoleGroupMember");
                            powerMembersShellInstance.AddParameter("-Identity", RoleIdentity);
                            powerMembersShellInstance.AddParameter("-ResultSize", "unlimited");
                            powerMembersShellInstance.Runspace = runspace;
                            Collection<PSObject> results = powerMembersShellInstance.Invoke();
                            if (results != null && results.Count > 0)
                            {
                                foreach (PSObject objResult in results)
                                {
                                    try
                                    {
                                        DataRow dr = rolePermissionsTable.NewRow();
                                        dr["Display Name"] = RoleDisplayName;
                                        dr["Role Identity"] = RoleIdentity;
                                        // A member whose DisplayName or primarysmtpaddress is
                                        // missing or null throws here; the empty catch below then
                                        // skips that member without logging.
                                        dr["Member Name"] = objResult.Properties["DisplayName"].Value.ToString();

                                        // The primary SMTP address is preferred. When it is empty,
                                        // WindowsLiveId fills the email column instead, so a
                                        // member without an SMTP address is still given an
                                        // identifier.
                                        string strEmail = objResult.Properties["primarysmtpaddress"].Value.ToString();
                                        if (string.IsNullOrEmpty(strEmail))
                                        {
                                            dr["Member Email Address"] = objResult.Properties["WindowsLiveId"].Value.ToString();
                                        }
                                        else
                                        {
                                            dr["Member Email Address"] = strEmail;
                                        }

                                        rolePermissionsTable.Rows.Add(dr);
                                        // AcceptChanges commits each added row, so callers that
                                        // check RowState see the returned table with no pending
                                        // changes.
                                        rolePermissionsTable.AcceptChanges();
                                    }
                                    catch
                                    { }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The role group's display name is added to the log source, so the
                            // failing group can be identified.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CopyRolePermissionsforUserstoDatatable - " + RoleDisplayName, ex.Message);
                            continue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CopyRolePermissionsforUserstoDatatable", ex.Message);
            }
            finally
            {
                powerShellInstance.Dispose();
                powerShellInstance = null;
            }
            // The table is returned even after an error, holding the rows added before it.
            return rolePermissionsTable;
        }

        /// <summary>
        /// Looks up the mailbox ExchAliasName. For each returned mailbox that matches by alias,
        /// display name or email, it grants ExchUserAlias the one right named in ExchAccessRights.
        /// It then records one report row per matched mailbox with the status. ExchAccessRights
        /// must be exactly FullAccess, Send-As or SendOnBehalf (case-sensitive); any other text
        /// grants nothing but still writes a row with an empty status.
        /// </summary>
        public void SetMigratePermission(string UserName,
            string Password,
            string TableName,
            SqlConnection Connection,
            Runspace runspace,
            OleDbConnection oledbconn,
            SQLiteConnection sqliteConn,
            short DBType,
            string Timestamp,
            Dictionary<short, string[]> dicProxy,
            string ExchDisplayName,
            string ExchAliasName,
            string ExchEmail,
            string ExchUserName,
            string ExchUserAlias,
            string ExchUserEmail,
            string ExchAccessRights)
        {
            try
            {
                Boolean fullaccess = false;
                Boolean sendAs = false;
                Boolean sendonbehalf = false;
                string status = string.Empty;
                // AddReportColumns builds the columns. The row code below relies on it creating
                // Object Name, Alias Name, Email Address, User Name, Access Rights and Status.
                if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                {
                    reportTable = new DataTable();
                    AddReportColumns(reportTable, 25);
                }

                DataRow dr;
                Collection<PSObject> results = null;
                Pipeline pipeline1 = null;
                Command command = null;

                // The lookup uses ExchAliasName as Identity; each result is checked again below
                // against alias, display name and email before anything is granted.
                command = new Command("Get-Mailbox");
                command.Parameters.Add("-Identity", ExchAliasName);
                command.Parameters.Add("-ResultSize", "unlimited");
                command.Parameters.Add("-ErrorAction", "SilentlyContinue");
                pipeline1 = runspace.CreatePipeline();
                pipeline1.Commands.Add(command);

                try
                {
                    results = pipeline1.Invoke();
                }
                catch (RemoteException rmtex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnecttoServerPS-RemoteException", rmtex.Message);
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ConnecttoServerPS", ex.Message);
                }

                PowerShell.Create();

                    command = null;

                    string displayName1 = string.Empty;
                    string aliasName1 = string.Empty;
                    string addressEmailid = string.Empty;
                    // Each returned mailbox is checked and handled on its own and gets its own
                    // report row when it matches.
                    foreach (PSObject user in results)
                    {
                        displayName1 = user.Properties["DisplayName"].Value.ToString();
                        aliasName1 = user.Properties["Alias"].Value.ToString();
                        // The address list is split on commas, and each entry is split on colons
                        // to keep the part after its prefix; an entry such as SMTP:name yields
                        // name. Only the last entry's value survives the loop and is compared with
                        // ExchEmail below. An entry with no colon throws and goes to the outer
                        // catch.
                        string[] emails1 = user.Properties["EmailAddresses"].Value.ToString().Split(',');
                        if (emails1 != null && emails1.Length > 0)
                        {
                            foreach (string email in emails1)
                            {
                                string[] value = email.Split(':');
                                value[0].Replace("{", "");
                                value[0].Replace("}", "");
                                if (value.Count() > 2)
                                {
                                    addressEmailid = value[2].Replace("{", "");
                                    addressEmailid = value[2].Replace("}", "");
                                }
                                else
                                {
                                    addressEmailid = value[1].Replace("{", "");
                                    addressEmailid = value[1].Replace("}", "");
                                }
                            }

                        }
                        // A mailbox matches if any one of alias, display name or that last address
                        // equals the supplied value, ignoring case; a mailbox that does not match
                        // gets no grant and no row.
                        if (string.Equals(ExchAliasName,aliasName1, StringComparison.InvariantCultureIgnoreCase) || string.Equals(ExchDisplayName, displayName1, StringComparison.InvariantCultureIgnoreCase) || string.Equals(ExchEmail, addressEmailid, StringComparison.InvariantCultureIgnoreCase) )
                        {
                            // Each recognised value turns on exactly one flag and turns off the
                            // other two, so a single call never grants two rights.
                            if (ExchAccessRights == "FullAccess")
                            {
                                fullaccess = true;
                                sendAs = false;
                                sendonbehalf = false;
                            }
                            else if (ExchAccessRights == "Send-As")
                            {
                                sendAs = true;
                                fullaccess = false;
                                sendonbehalf = false;
                            }
                            else if (ExchAccessRights == "SendOnBehalf")
                            {
                                sendonbehalf = true;
                                sendAs = false;
                                fullaccess = false;
                                
                            }
                            if (fullaccess)
                            {
                                // FullAccess is granted to ExchUserAlias, and InheritanceType All
                                // extends the grant to the mailbox's child objects.
                                command = new Command("Add-MailboxPermission");
                                command.Parameters.Add("-Identity", ExchAliasName);
                                command.Parameters.Add("-User", ExchUserAlias);
                                command.Parameters.Add("-AccessRights", "FullAccess");
                                command.Parameters.Add("-InheritanceType", "All");
                                command.Parameters.Add("Confirm", false);
                                command.Parameters.Add("-ErrorAction", "SilentlyContinue");
                                Pipeline pipeline11 = null;
                                pipeline11 = runspace.CreatePipeline();
                                pipeline11.Commands.Add(command);
                                try
                                {
                                    pipeline11.Invoke();
                                    // Unlike ManageGroupMembers, this method records the fixed
                                    // words Success or Failed and keeps the exception text only in
                                    // the log.
                                    status = "Success";
                                }
                                catch (Exception ex)
                                {
                                    status = "Failed";
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FullAccess - MigratePermission", ex.Message);
                                }
                            }
                            if (sendAs)
                            {
                                // SendAs is granted through the recipient permission cmdlet, with
                                // the user as Trustee.
                                command = new Command("Add-RecipientPermission");
                                command.Parameters.Add("-Identity", ExchAliasName);
                                command.Parameters.Add("-AccessRights", "SendAs");
                                command.Parameters.Add("-Trustee", ExchUserAlias);
                                command.Parameters.Add("Confirm", false);
                                command.Parameters.Add("-ErrorAction", "SilentlyContinue");
                                Pipeline pipeline11 = null;
                                pipeline11 = runspace.CreatePipeline();
                                pipeline11.Commands.Add(command);
                                try
                                {
                                    pipeline11.Invoke();
                                    status = "Success";
                                }
                                catch (Exception ex)
                                {
                                    status = "Failed";
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendAs - MigratePermission", ex.Message);
                                }
                            }
                            if (sendonbehalf)
                            {
                                // Setting GrantSendOnBehalfTo to a single alias replaces the
                                // mailbox's existing send-on-behalf list and does not add to it.
                                command = new Command("Set-Mailbox");
                                command.Parameters.Add("-Identity", ExchAliasName);
                                command.Parameters.Add("-GrantSendOnBehalfTo", ExchUserAlias);
                                command.Parameters.Add("Confirm", false);
                                command.Parameters.Add("-ErrorAction", "SilentlyContinue");
                                Pipeline pipeline11 = null;
                                pipeline11 = runspace.CreatePipeline();
                                pipeline11.Commands.Add(command);
                                try
                                {
                                    pipeline11.Invoke();
                                    status = "Success";
                                }
                                catch (Exception ex)
                                {
                                    status = "Failed";
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "SendOnbahalf - MigratePermission", ex.Message);
                                }
                            }

                            // Six values in the same order as the report columns built for SQL
                            // Server, each escaped before quoting.
                            if (DBType == (short)MailSuite.Support.DBType.Access)
                            {
                                ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlLiteral(ExchDisplayName) + "','" + EscapeSqlLiteral(ExchAliasName) + "','" + EscapeSqlLiteral(ExchEmail) + "','" + EscapeSqlLiteral(ExchUserName) + "','" + EscapeSqlLiteral(ExchAccessRights) + "','" + EscapeSqlLiteral(status) + "')", Connection, oledbconn, sqliteConn, DBType, "SetMigratePermission");
                            }
                            else if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                            {
                                // Buffered for the bulk copy in the finally block, one row per
                                // matched mailbox.
                                dr = reportTable.NewRow();
                                dr["Object Name"] = ExchDisplayName;
                                dr["Alias Name"] = ExchAliasName;
                                dr["Email Address"] = ExchEmail;
                                dr["User Name"] = ExchUserName;
                                dr["Access Rights"] = ExchAccessRights;
                                dr["Status"] = status;
                                reportTable.Rows.Add(dr);
                            }
                            else
                            {
                                ExecuteQuery("INSERT INTO " + TableName + " VALUES('" + EscapeSqlLiteral(ExchDisplayName) + "','" + EscapeSqlLiteral(ExchAliasName) + "','" + EscapeSqlLiteral(ExchEmail) + "','" + EscapeSqlLiteral(ExchUserName) + "','" + EscapeSqlLiteral(ExchAccessRights) + "','" + EscapeSqlLiteral(status) + "')", Connection, oledbconn, sqliteConn, DBType, "SetMigratePermission");
                            }
                    }

                }
                
                return;
            }
            catch (Exception ex)
            {
                // Failures that no inner catch handles are logged here, such as an address entry
                // with no colon; rows already buffered are still flushed by the finally block.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MigratePermission", ex.Message);
            }
            finally
            {
                try
                {
                    // This is the same flush and release as in the other methods; a call that
                    // matched no mailbox has no rows, so the bulk copy is skipped.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer && reportTable.Rows.Count > 0)
                    {
                        BulkCopyToSql(TableName, reportTable, Connection);
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MigratePermission", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        reportTable.Rows.Clear();
                        reportTable = null;
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
