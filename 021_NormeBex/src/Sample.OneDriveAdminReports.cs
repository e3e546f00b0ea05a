/*
 * Builds OneDrive report rows in the shared reportTable field and writes them to one of three
 * database back ends. The admin-permissions method takes one of two paths through a SharePoint
 * client context: it reads the site's users or the web's role assignments. The provisioned-users
 * method fills a single row from a Microsoft Graph user, plus dates looked up in a dictionary. The
 * item helper adds one row per role assignment on a list item, into a table whose columns are
 * created elsewhere. Both public methods recreate reportTable at the start, then in finally hand
 * it to SQL Server, Access or SQLite according to DBType, clear it and set it to null, so calls on
 * one instance have to run one at a time.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Maps exportFolderPath, in either its space-free or its spaced spelling, to the spaced
        /// label. For example, "Specifiedsiteanditssubsite" and "Specified site and its subsite"
        /// both return "Specified site and its subsite".
        /// </summary>
        private string NormalizeListScope()
        {
            // Matching is exact and case-sensitive, so a value such as "specific list only" or
            // null falls through to the default and yields "Specific List Only".
            switch (exportFolderPath)
            {
                case "Specificlistonly":
                case "Specific List Only":
                    return "Specific List Only";
                case "Alllistsintheconnectedsite":
                case "All lists in the specified site":
                    return "All lists in the specified site";
                case "Alllistsintheconnectedsiteanditssubsite":
                case "All lists in the specified site and its subsite":
                    return "All lists in the specified site and its subsite";
                case "Specifiedsiteonly":
                case "Specified site only":
                    return "Specified site only";
                case "Specifiedsiteanditssubsite":
                case "Specified site and its subsite":
                    return "Specified site and its subsite";
                default:
                    return "Specific List Only";
            }
        }

        /// <summary>
        /// Appends one row to reportTable for each role assignment on the item. It issues no query
        /// itself, so the caller must already have loaded RoleAssignments with their Member and
        /// RoleDefinitionBindings, HasUniqueRoleAssignments and FieldValuesAsText. Accessing an
        /// unloaded client property throws, which the catch below logs. reportTable must already
        /// have every column written here.
        /// </summary>
        private void AddItemPermissionRows(ClientContext context, ListItem item, List lstObject, double size, string UserDisplayName, string ObjectType)
        {
            try
            {
                // An item with three role assignments produces three rows that share the same item
                // fields and differ only in the account columns.
                foreach (RoleAssignment role in item.RoleAssignments)
                {
                    bool isExternal = false;
                    DataRow _drow = reportTable.NewRow();
                    _drow["Account Name"] = role.Member.Title;
                    string permlevels;
                    if (role.Member.PrincipalType.ToString().ToLower() == "user")
                    {
                        string[] spl = role.Member.LoginName.ToString().Split('|');
                        string email = spl[spl.Length - 1];
                        _drow["Email Address"] = email;
                        // Guest accounts carry "#ext#" in their login. The ToLower makes the check
                        // case-insensitive, and only user principals can be marked external.
                        if (email.ToLower().Contains("#ext#"))
                        {
                            isExternal = true;
                        }
                    }
                    else
                    {
                        _drow["Email Address"] = string.Empty;
                    }
                    // Document libraries are named by FileLeafRef, the file or folder name; every
                    // other list type falls back to the item's Title.
                    if (lstObject.BaseType == BaseType.DocumentLibrary)
                    {
                        _drow["Folder or File Name"] = item.FieldValuesAsText["FileLeafRef"];
                    }
                    else
                    {
                        _drow["Folder or File Name"] = item.FieldValuesAsText["Title"];
                    }
                    _drow["Object Type"] = ObjectType;
                    _drow["Folder or File URL"] = item.FieldValuesAsText["FileRef"];
                    // Only the User principal type counts as USER. Security groups, SharePoint
                    // groups and any other type are all reported as GROUP.
                    if (role.Member.PrincipalType.ToString().ToLower() == "user")
                    {
                        _drow["Account Type"] = "USER";
                    }
                    else
                    {
                        _drow["Account Type"] = "GROUP";
                    }
                    // This flag belongs to the item, not the assignment, so every row for one item
                    // gets the same Permission Type.
                    if (item.HasUniqueRoleAssignments)
                    {
                        _drow["Permission Type"] = "Unique";
                    }
                    else
                    {
                        _drow["Permission Type"] = "Inherited";
                    }
                    // Each binding is prefixed with ", " and the leading comma and spaces are
                    // trimmed afterwards. Bindings Full Control and Read build ", Full Control,
                    // Read", which becomes " Full Control, Read" and then "Full Control, Read".
                    // With no bindings the column gets an empty string.
                    permlevels = string.Empty;
                    foreach (RoleDefinition roleDefinition in role.RoleDefinitionBindings)
                    {
                        permlevels = string.Format("{0}, {1}", permlevels, roleDefinition.Name);
                    }
                    permlevels = permlevels.TrimStart(',');
                    _drow["Permission Level"] = permlevels.Trim();
                    _drow["Author"] = item.FieldValuesAsText["Author"];
                    _drow["Editor"] = item.FieldValuesAsText["Editor"];
                    _drow["User DisplayName"] = UserDisplayName;
                    if (isExternal)
                    {
                        _drow["External"] = "external";
                    }
                    else
                    {
                        _drow["External"] = "internal";
                    }
                    _drow["SessionIndex"] = sessionIndex;
                    // The timestamp is formatted with an invariant culture in a fixed pattern
                    // before being passed, with the target type name, to ConvertValueToDbType. It
                    // is taken per row, so rows for one item can differ by a second.
                    _drow["CurrentDate"] = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    // A size of exactly zero leaves the column unassigned, so it stays DBNull
                    // rather than 0.
                    if (size != 0)
                    {
                        _drow["Size (in MB)"] = ConvertValueToDbType(size.ToString(), "System.Single");
                    }
                    reportTable.Rows.Add(_drow);
                    // Accepting after each add leaves every row in the Unchanged state.
                    reportTable.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                // One failing assignment ends the loop for the whole item. Rows added before the
                // failure stay in reportTable.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OneDriveListItemCollection", ex.Message);
            }
        }
        /// <summary>
        /// Builds one of two reports for a single personal site, chosen by ReportName, and then
        /// writes reportTable to the database selected by DBType. Failures while building are
        /// logged and never rethrown, so the write in finally still runs with whatever rows were
        /// added.
        /// </summary>
        public void ManagerOneDriveAdminPermissionsReport(ClientContext context, string TableName, SqlConnection SqlConnection, OleDbConnection oledbconn, SQLiteConnection sqliteConn,
                           short DBType, string UserDisplayName, string UserEmail, string PersonalURL, bool blnIsSiteAdmin, string AdminUserName, string ReportName)
        {
            try
            {
                // Each call starts a fresh table, discarding anything left from a previous report.
                reportTable = new DataTable();
                // Only this exact title selects the admin-access layout; any other ReportName
                // produces the role-assignment layout.
                if (ReportName == "Site Collection Administrator Access")
                {
                    reportTable.Columns.Add("Personal Site Of (User)");
                    reportTable.Columns.Add("Personal site Email");
                    reportTable.Columns.Add("Personal Site URL");
                    reportTable.Columns.Add("Site Admin Access");
                    reportTable.Columns.Add("SessionIndex");
                    reportTable.Columns.Add("CurrentDate");
                    string SiteAdmins = string.Empty;
                    // One round trip loads every site user together with its IsSiteAdmin flag.
                    UserCollection siteUsers = context.Web.SiteUsers;
                    context.Load(siteUsers);
                    context.ExecuteQuery();
                    foreach (User siteuser in siteUsers)
                    {
                        if (siteuser.IsSiteAdmin)
                        {
                            // When blnIsSiteAdmin is false, the admin whose Email matches
                            // MailboxCategory.UserName, ignoring case, is left out of the list;
                            // otherwise every site admin is listed.
                            if (blnIsSiteAdmin)
                            {
                                SiteAdmins = string.Format("{0};{1}", SiteAdmins, siteuser.Title);
                            }
                            else
                            {
                                if (!string.Equals(siteuser.Email, MailboxCategory.UserName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    SiteAdmins = string.Format("{0};{1}", SiteAdmins, siteuser.Title);
                                }
                            }
                        }
                    }
                    // Each title was prefixed with ';', so ";Admin1;Admin2" becomes
                    // "Admin1;Admin2". With no admins the value is an empty string, and the row is
                    // still added.
                    SiteAdmins = SiteAdmins.TrimStart(';');
                    // This branch always adds exactly one row per call.
                    DataRow FullControltable = reportTable.NewRow();
                    FullControltable["Personal Site Of (User)"] = UserDisplayName;
                    FullControltable["Personal Site Email"] = UserEmail;
                    FullControltable["Personal Site URL"] = PersonalURL;
                    FullControltable["Site Admin Access"] = SiteAdmins;
                    FullControltable["SessionIndex"] = sessionIndex;
                    FullControltable["CurrentDate"] = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    reportTable.Rows.Add(FullControltable);
                    reportTable.AcceptChanges();
                }
                else
                {
                    reportTable.Columns.Add("Personal Site Of (User)");
                    reportTable.Columns.Add("Personal Site Email");
                    reportTable.Columns.Add("Personal Site URL");
                    reportTable.Columns.Add("User or Group Name");
                    reportTable.Columns.Add("Email Address");
                    reportTable.Columns.Add("Type");
                    reportTable.Columns.Add("Permission Levels");
                    reportTable.Columns.Add("External");
                    reportTable.Columns.Add("SessionIndex");
                    reportTable.Columns.Add("CurrentDate");
                    // This first query loads only the assignments. Their Member and bindings are
                    // fetched one by one inside the loop.
                    RoleAssignmentCollection roleAssignCollection = context.Web.RoleAssignments;
                    context.Load(roleAssignCollection);
                    context.ExecuteQuery();
                    foreach (RoleAssignment objRoleAssign in roleAssignCollection)
                    {
                        string RoleValue = string.Empty;
                        bool isExternal = false;
                        // Each assignment costs its own ExecuteQuery round trip. This inner try
                        // means a failure skips only that assignment, and the loop moves on to the
                        // next.
                        try
                        {
                            context.Load(objRoleAssign.Member);
                            context.Load(objRoleAssign.RoleDefinitionBindings);
                            context.ExecuteQuery();
                            foreach (RoleDefinition roleDefinition in objRoleAssign.RoleDefinitionBindings)
                            {
                                // Unlike the item helper, entries are joined with a bare comma:
                                // Full Control and Read give ",Full Control,Read", trimmed to
                                // "Full Control,Read".
                                RoleValue = string.Format("{0},{1}", RoleValue, roleDefinition.Name);
                            }
                            RoleValue = RoleValue.TrimStart(',');
                            DataRow dr9 = reportTable.NewRow();
                            dr9["Personal Site Of (User)"] = UserDisplayName;
                            dr9["Personal Site Email"] = UserEmail;
                            dr9["Personal Site URL"] = PersonalURL;
                            dr9["User or Group Name"] = objRoleAssign.Member.Title;
                            if (objRoleAssign.Member.PrincipalType.ToString().ToLower() == "user")
                            {
                                // Same email and "#ext#" rules as the item helper: the text after
                                // the last '|' of the login, for user principals only.
                                string[] spl = objRoleAssign.Member.LoginName.ToString().Split('|');
                                string email = spl[spl.Length - 1];
                                dr9["Email Address"] = email;
                                if (email.ToLower().Contains("#ext#"))
                                {
                                    isExternal = true;
                                }
                            }
                            else
                            {
                                dr9["Email Address"] = string.Empty;
                            }
                            string type = string.Empty;
                            if (objRoleAssign.Member.PrincipalType.ToString().ToLower() == "user")
                            {
                                type = "USER";
                            }
                            else
                            {
                                type = "GROUP";
                            }
                            dr9["Type"] = type;
                            dr9["Permission Levels"] = RoleValue;
                            if (isExternal)
                            {
                                dr9["External"] = "external";
                            }
                            else
                            {
                                dr9["External"] = "internal";
                            }
                            dr9["SessionIndex"] = sessionIndex;
                            dr9["CurrentDate"] = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            reportTable.Rows.Add(dr9);
                            reportTable.AcceptChanges();
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManagerOneDriveAdminPermissionsReport", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManagerOneDriveAdminPermissionsReport", ex.Message);
            }
            finally
            {
                try
                {
                    // Only the SQL Server path checks for rows before copying.
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        // If the try block failed before reportTable was created, this throws.
                        // The catch below logs it as a copy error.
                        if (reportTable.Rows.Count > 0)
                        {
                            BulkCopyToSql(TableName, reportTable, SqlConnection);
                        }
                    }
                    else if (DBType == (short)MailSuite.Support.DBType.Access)
                    {
                        // The Access and SQLite writers receive only the connection and table
                        // name. They are called even when reportTable is empty, and run before the
                        // cleanup below clears it.
                        InsertIntoMdb(oledbconn, TableName);
                    }
                    else
                    {
                        InsertIntoSqlite(sqliteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    // The same "SqlCopy-Method" prefix is logged whichever of the three back ends
                    // failed.
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManagerOneDriveAdminPermissionsReport", "SqlCopy-Method " + ex.Message);
                }
                // Cleanup has its own try so that a null reportTable, or any error here, is
                // swallowed instead of escaping finally. It runs after the write so the writers
                // still see the rows.
                try
                {
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Adds one row describing a Graph user and writes it to the database selected by DBType.
        /// Created and Modified dates come from lstUserDetails entries matched by the user's
        /// principal name, and default to the current time when nothing matches.
        /// </summary>
        public void ManagerOneDriveProvisionedUsers(string TableName, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection liteConn, short DBType, Microsoft.Graph.User UserProperties, Dictionary<string, string[]> lstUserDetails)
        {
            try
            {
                // userFilter carries the principal name that the MatchesUserEmailKey predicate
                // compares against each dictionary entry.
                UserEmailDetails userFilter = new UserEmailDetails();
                reportTable = new DataTable();
                {
                    reportTable.Columns.Add("Display Name");
                    reportTable.Columns.Add("First Name");
                    reportTable.Columns.Add("Last Name");
                    reportTable.Columns.Add("E-mail Address");
                    reportTable.Columns.Add("Identity");
                    reportTable.Columns.Add("Mobile Phone");
                    reportTable.Columns.Add("Fax");
                    reportTable.Columns.Add("Office");
                    reportTable.Columns.Add("Title");
                    reportTable.Columns.Add("Department");
                    reportTable.Columns.Add("Blackberry User");
                    reportTable.Columns.Add("Licensed");
                    reportTable.Columns.Add("Street Address");
                    reportTable.Columns.Add("Postal Code");
                    reportTable.Columns.Add("City");
                    reportTable.Columns.Add("State or Province");
                    reportTable.Columns.Add("Country or Region");
                    reportTable.Columns.Add("Usage Location");
                    reportTable.Columns.Add("Last Password Change");
                    reportTable.Columns.Add("Created Date");
                    reportTable.Columns.Add("Modified Date");
                    reportTable.Columns.Add("SessionIndex");
                    reportTable.Columns.Add("CurrentDate");

                    DataRow dr1;

                    object CurrentDate = null;

                    // The timestamp is computed once for the single row. If the conversion throws,
                    // CurrentDate stays null.
                    try
                    {
                        CurrentDate = ConvertValueToDbType(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    }
                    catch
                    {
                    }

                    // These defaults are kept whenever no entry matches or its dates fail to
                    // parse.
                    DateTime Created_Date = DateTime.Now;
                    DateTime Modified_Date = DateTime.Now;
                    string lstPasswrdChng = string.Empty;
                    userFilter.UserEmailaddr = UserProperties.UserPrincipalName;
                    // The Where is deferred, so the predicate runs over lstUserDetails once for
                    // the count check and again in the foreach.
                    var results = lstUserDetails.Where(userFilter.MatchesUserEmailKey);

                    if (results.ToList().Count > 0)
                    {
                        foreach (var item in results)
                        {
                            try
                            {
                                // Array slots 2 and 3 hold the created and modified dates, parsed
                                // with the current culture, and the last matching entry wins.
                                // Created is assigned first, so if only slot 3 fails to parse,
                                // Created is updated while Modified keeps its earlier value.
                                Created_Date = Convert.ToDateTime(item.Value[2], CultureInfo.CurrentCulture);
                                Modified_Date = Convert.ToDateTime(item.Value[3], CultureInfo.CurrentCulture);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    dr1 = reportTable.NewRow();
                    dr1["Display Name"] = UserProperties.DisplayName;
                    dr1["First Name"] = UserProperties.GivenName;
                    dr1["Last Name"] = UserProperties.Surname;
                    dr1["E-mail Address"] = UserProperties.UserPrincipalName;
                    dr1["Identity"] = UserProperties.Id;
                    dr1["Mobile Phone"] = UserProperties.MobilePhone;
                    // Fax, Blackberry User and Last Password Change are written as fixed values,
                    // not read from the Graph user.
                    dr1["Fax"] = string.Empty;
                    dr1["Office"] = UserProperties.OfficeLocation;
                    dr1["Title"] = UserProperties.JobTitle;
                    dr1["Department"] = UserProperties.Department;
                    dr1["Blackberry User"] = "false";
                    // Any assigned license at all marks the user licensed. A null AssignedLicenses
                    // makes Count() throw, which the outer catch logs, and no row is added.
                    if (UserProperties.AssignedLicenses.Count() > 0)
                    {
                        dr1["Licensed"] = "true";
                    }
                    else
                    {
                        dr1["Licensed"] = "false";
                    }
                    dr1["Street Address"] = UserProperties.StreetAddress;
                    dr1["Postal Code"] = UserProperties.PostalCode;
                    dr1["City"] = UserProperties.City;
                    dr1["State or Province"] = UserProperties.State;
                    dr1["Country or Region"] = UserProperties.Country;
                    dr1["Usage Location"] = UserProperties.UsageLocation;
                    dr1["Last Password Change"] = lstPasswrdChng;
                    dr1["Created Date"] = Created_Date;
                    dr1["Modified Date"] = Modified_Date;
                    dr1["SessionIndex"] = sessionIndex;
                    dr1["CurrentDate"] = CurrentDate;
                    // Unlike the permission reports, no AcceptChanges follows, so the row is still
                    // in the Added state when it reaches the writers.
                    reportTable.Rows.Add(dr1);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManagerOneDriveProvisionedUsers", ex.Message);
            }
            finally
            {
                try
                {
                    if (DBType == (short)MailSuite.Support.DBType.SQLServer)
                    {
                        // As in the permissions report, only SQL Server skips the write when the
                        // table is empty. That happens when building failed before the row was
                        // added.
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
                        InsertIntoSqlite(liteConn, TableName);
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManagerOneDriveProvisionedUsers", "SqlCopy-Method " + ex.Message);
                }
                try
                {
                    // Same cleanup as the permissions report. If reportTable was never created,
                    // the exception is swallowed here.
                    reportTable.Rows.Clear();
                    reportTable = null;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
