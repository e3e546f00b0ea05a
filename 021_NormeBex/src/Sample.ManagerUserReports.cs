using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace NormeBex
{
    /// <summary>
    /// The collectors of the manager's security impact report for users (ManagerTaskRunner), one
    /// table each as ManagerFunctions creates it: the groups, distribution groups and admin roles
    /// a user belongs to, the other users' mailboxes a user can open, a user's licences, and the
    /// permissions on the files of a user's OneDrive. Each stores its rows like the shared and
    /// public folder mailbox reports beside it, under the current session index.
    /// </summary>
    public partial class Sample
    {
        /// <summary>Members of every Microsoft 365 and security group, one row per member (Graph).</summary>
        public void GetGroupMemberUserReport(string UserName, string Password, string TableName, string ObjectPath, string ObjectName,
            SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            StartManagerUserReport("Account Name", "Group Name", "Group Type", "Member Name", "Member Type", "E-mail Address");
            try
            {
                Microsoft.Graph.GraphServiceClient client = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
                for (var groups = client.Groups.Request().GetAsync().Result; groups != null; groups = groups.NextPageRequest == null ? null : groups.NextPageRequest.GetAsync().Result)
                foreach (Microsoft.Graph.Group group in groups.CurrentPage)
                {
                    bool unified = group.GroupTypes != null && group.GroupTypes.Contains("Unified");
                    if (!unified && group.SecurityEnabled != true)
                    {
                        continue;
                    }
                    for (var members = client.Groups[group.Id].Members.Request().GetAsync().Result; members != null; members = members.NextPageRequest == null ? null : members.NextPageRequest.GetAsync().Result)
                    foreach (Microsoft.Graph.DirectoryObject member in members.CurrentPage)
                    {
                        Microsoft.Graph.User user = member as Microsoft.Graph.User;
                        Microsoft.Graph.Group memberGroup = member as Microsoft.Graph.Group;
                        string name = user != null ? user.DisplayName : memberGroup != null ? memberGroup.DisplayName : member.Id;
                        string mail = user != null ? user.UserPrincipalName : memberGroup != null ? memberGroup.Mail : string.Empty;
                        AddManagerUserReportRow(name, group.DisplayName, unified ? "Microsoft 365" : "Security", name, user != null ? "User" : "Group", mail);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetGroupMemberUserReport", ex.Message);
            }
            SaveManagerUserReport(TableName, Connection, oledbconn, sqliteConn, DBType, "GetGroupMemberUserReport");
        }

        /// <summary>Members of every distribution group, one row per member (Exchange Online).</summary>
        public void GetDistGroupMemberUserReport(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace,
            SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            StartManagerUserReport("Account Name", "Group Name", "Number of members", "Member Name", "Alias", "E-mail Address");
            try
            {
                foreach (PSObject group in InvokeCommand(runspace, "Get-DistributionGroup", "Identity", null))
                {
                    Collection<PSObject> members = InvokeCommand(runspace, "Get-DistributionGroupMember", "Identity", Property(group, "Identity"));
                    foreach (PSObject member in members)
                    {
                        AddManagerUserReportRow(Property(member, "DisplayName"), Property(group, "DisplayName"), members.Count,
                            Property(member, "DisplayName"), Property(member, "Alias"), Property(member, "PrimarySmtpAddress") ?? Property(member, "UserPrincipalName"));
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDistGroupMemberUserReport", ex.Message);
            }
            SaveManagerUserReport(TableName, Connection, oledbconn, sqliteConn, DBType, "GetDistGroupMemberUserReport");
        }

        /// <summary>Members of every directory role, one row per member (Graph).</summary>
        public void GetAdminRoleUserReport(string UserName, string Password, string TableName, string ObjectPath, string ObjectName,
            SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy)
        {
            StartManagerUserReport("Account Name", "Role Name", "Member Name", "RoleMember Type", "E-mail Address");
            try
            {
                Microsoft.Graph.GraphServiceClient client = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
                for (var roles = client.DirectoryRoles.Request().GetAsync().Result; roles != null; roles = roles.NextPageRequest == null ? null : roles.NextPageRequest.GetAsync().Result)
                foreach (Microsoft.Graph.DirectoryRole role in roles.CurrentPage)
                {
                    for (var members = client.DirectoryRoles[role.Id].Members.Request().GetAsync().Result; members != null; members = members.NextPageRequest == null ? null : members.NextPageRequest.GetAsync().Result)
                    foreach (Microsoft.Graph.DirectoryObject member in members.CurrentPage)
                    {
                        Microsoft.Graph.User user = member as Microsoft.Graph.User;
                        Microsoft.Graph.Group memberGroup = member as Microsoft.Graph.Group;
                        string name = user != null ? user.DisplayName : memberGroup != null ? memberGroup.DisplayName : member.Id;
                        AddManagerUserReportRow(name, role.DisplayName, name, user != null ? "User" : memberGroup != null ? "Group" : "ServicePrincipal",
                            user != null ? user.UserPrincipalName : memberGroup != null ? memberGroup.Mail : string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetAdminRoleUserReport", ex.Message);
            }
            SaveManagerUserReport(TableName, Connection, oledbconn, sqliteConn, DBType, "GetAdminRoleUserReport");
        }

        /// <summary>
        /// Rights that users were given on other users' mailboxes (full access and send-as), not
        /// inherited ones nor a mailbox's own; the trustee is named as lstUserPropertiesDetails
        /// (keyed by user principal name) names it, and a trustee it doesn't know is left out.
        /// </summary>
        public void GetOtherMailboxAccessUserReport(string UserName, string Password, string TableName, string ObjectPath, string ObjectName, Runspace runspace,
            SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy,
            Dictionary<string, string[]> lstUserPropertiesDetails)
        {
            StartManagerUserReport("Account Name", "Mailbox Name", "Mailbox E-mail Address", "Identity", "User E-mail Address", "AccessRights");
            try
            {
                foreach (PSObject mailbox in InvokeCommand(runspace, "Get-Mailbox", "RecipientTypeDetails", "UserMailbox"))
                {
                    string identity = Property(mailbox, "Identity");
                    foreach (string[] entry in new[] { new[] { "Get-MailboxPermission", "User" }, new[] { "Get-RecipientPermission", "Trustee" } })
                    {
                        foreach (PSObject permission in InvokeCommand(runspace, entry[0], "Identity", identity))
                        {
                            string trustee = Property(permission, entry[1]);
                            if (string.Equals(Property(permission, "IsInherited"), "True", StringComparison.InvariantCultureIgnoreCase)
                                || string.Equals(trustee, "NT AUTHORITY\\SELF", StringComparison.InvariantCultureIgnoreCase))
                            {
                                continue;
                            }
                            KeyValuePair<string, string[]> user = lstUserPropertiesDetails.FirstOrDefault(u => u.Key.Equals(trustee, StringComparison.InvariantCultureIgnoreCase));
                            if (user.Key != null)
                            {
                                AddManagerUserReportRow(user.Value[0], Property(mailbox, "DisplayName"), Property(mailbox, "UserPrincipalName"),
                                    identity, trustee, Property(permission, "AccessRights"));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetOtherMailboxAccessUserReport", ex.Message);
            }
            SaveManagerUserReport(TableName, Connection, oledbconn, sqliteConn, DBType, "GetOtherMailboxAccessUserReport");
        }

        /// <summary>The licences of the given users, one row per service plan (the licence users' list of GetLicenseInfoUsers).</summary>
        public void GetLicenseInfoManagerUsersReport(string UserName, string Password, string TableName, SqlConnection Connection, OleDbConnection oledbconn,
            SQLiteConnection sqliteConn, short DBType, string Timestamp, Dictionary<short, string[]> dicProxy, List<Microsoft.Graph.User> lstUsers)
        {
            StartManagerUserReport("Account Name", "Licensed", "Service Name", "Service Type", "Service Status", "E-mail Address", "Usage Location");
            try
            {
                HashSet<string> wanted = new HashSet<string>(lstUsers.Select(u => u.UserPrincipalName), StringComparer.InvariantCultureIgnoreCase);
                foreach (UsersInformation user in GetLicenseInfoUsers(UserName, Password, null).Where(u => wanted.Contains(u.EmailAddress)))
                {
                    foreach (ServiceDetails service in user.ServiceInformation)
                    {
                        AddManagerUserReportRow(user.DisplayName, user.Licensed, service.ServiceName, service.ServiceType, service.ServiceStatus, user.EmailAddress, user.UsageLocation);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoManagerUsersReport", ex.Message);
            }
            SaveManagerUserReport(TableName, Connection, oledbconn, sqliteConn, DBType, "GetLicenseInfoManagerUsersReport");
        }

        void StartManagerUserReport(params string[] columns)
        {
            reportTable = new DataTable();
            foreach (string column in columns)
            {
                reportTable.Columns.Add(column);
            }
            reportTable.Columns.Add("SessionIndex", typeof(int));
            reportTable.Columns.Add("CurrentDate", typeof(DateTime));
        }

        void AddManagerUserReportRow(params object[] values)
        {
            DataRow row = reportTable.NewRow();
            for (int i = 0; i < values.Length; i++)
            {
                row[i] = values[i] ?? DBNull.Value;
            }
            row["SessionIndex"] = sessionIndex;
            row["CurrentDate"] = DateTime.Now;
            reportTable.Rows.Add(row);
        }

        /// <summary>Stores the collected rows as the other user reports do (SQL Server, Access or SQLite).</summary>
        void SaveManagerUserReport(string TableName, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, string procedure)
        {
            try
            {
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
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, procedure, "SqlCopy-Method " + ex.Message);
            }
            reportTable = null;
        }

        /// <summary>A property's value as text, or null where the object lacks it.</summary>
        internal static string Property(PSObject item, string name)
        {
            PSPropertyInfo property = item.Properties[name];
            return property == null || property.Value == null ? null : property.Value.ToString();
        }

        internal static Collection<PSObject> InvokeCommand(Runspace runspace, string cmdlet, string parameter, string value)
        {
            Command command = new Command(cmdlet);
            if (value != null)
            {
                command.Parameters.Add(parameter, value);
            }
            command.Parameters.Add("ResultSize", "Unlimited");
            Pipeline pipeline = runspace.CreatePipeline();
            pipeline.Commands.Add(command);
            return pipeline.Invoke();
        }
    }
}
