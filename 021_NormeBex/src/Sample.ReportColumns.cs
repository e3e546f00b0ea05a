using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MailSuite.Support;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// Adds to the table the columns of report number tableIndex, named as the collectors of
        /// that report fill them and in the order of the report's database table (SqlBulkCopy
        /// matches columns by position). SessionIndex is an integer and CurrentDate a date; the
        /// other columns hold text.
        /// </summary>
        private void AddReportColumns(DataTable table, int tableIndex)
        {
            string[] names;
            switch (tableIndex)
            {
                case 0: // Sample.cs
                    names = new string[] { "Object Path", "Object Name", "Display Name", "Alias", "E-mail", "Mailbox Plan",
                        "Managed Folder Mailbox Policy", "Retention Start Date", "Retention End Date",
                        "Outgoing Message Size (KB)", "Incoming Message Size (KB)",
                        "Accept Messages From", "Reject Messages From",
                        "Require That All Senders Are Authenticated", "Home Server",
                        "Issue warning at (KB)", "Prohibit send at (KB)",
                        "Prohibit send and receive at (KB)", "Deleted Item Retention Settings",
                        "Keep Deleted Item For (days)", "Forwarding Address To",
                        "Give Send On Behalf Of Permission To",
                        "Deliver Messages To Both Forwarding Address And Mailbox",
                        "Do Not Permanently Delete Items", "Recipient Limits",
                        "Mailboxes hidden from Address Book", "Use Default DB Quota",
                        "Account is disabled", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 1: // Sample.MailboxSizeAndLogon.cs, Sample.MailboxFolders.cs
                    names = new string[] { "Server Name", "Object Path", "Object Name", "Display Name", "Mailbox Type",
                        "Windows NT Account", "Database Name", "Total Size (KB)",
                        "Total number of items", "Last Logon Time", "Last Logoff Time",
                        "Deleted Items (KB)", "Full Mailbox Directory Name", "Storage Limits",
                        "Total number of associated messages", "Total number of deleted items",
                        "Last Logged On User Account", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 2: // Sample.cs
                    names = new string[] { "Object Path", "Object Name", "Display Name", "Alias", "Initials", "First Name",
                        "Last Name", "Office", "Manager", "Assistant Name", "Department", "Company",
                        "E-mail", "Notes", "Web Page", "Phone", "Home Phone", "Mobile Phone", "Fax",
                        "Pager", "Other Mobile Phone", "Other Home Phone", "Other Telephone",
                        "Other Fax", "Street Address", "State or Province", "Postal Code",
                        "Post Office Box", "City", "Country or Region", "Created", "Modified",
                        "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 3: // Sample.DistributionGroups.cs, Sample.ContactsAndPublicFolders.cs, Sample.PublicFolderPermissionsAndUsage.cs, Sample.cs
                    names = new string[] { "Object Path", "Object Name", "Display Name", "Alias", "Email Address Type",
                        "Email Address", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 4: // Sample.MailboxSizeAndLogon.cs
                    names = new string[] { "Object Name", "User", "Type", "Permission", "Inherited", "State",
                        "Inheritance Type", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 5: // Sample.MailboxFolders.cs
                    names = new string[] { "Object Path", "Folder Name", "Folder Path", "First Activity Date",
                        "Last Activity Date", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 6: // Sample.MailboxFolders.cs
                    names = new string[] { "Object Path", "Folder Name", "Folder Path", "Account Name", "Permission Level",
                        "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 7: // Sample.MailboxFolders.cs
                    names = new string[] { "Object Path", "Folder Name", "Folder Path", "Total Size (KB)", "Created Date",
                        "Folder Type", "Items in Folder", "Deleted Items in Folder",
                        "Items in Folder and Subfolders", "Deleted Items in Folder and Subfolders",
                        "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 8: // Sample.SendAsItems.cs
                    names = new string[] { "Object Path", "Object Name", "Display Name", "Alias", "E-mail", "RecipientType",
                        "Outgoing Message Size (KB)", "Incoming Message Size (KB)",
                        "Accept Messages From", "Reject Messages From",
                        "Require That All Senders Are Authenticated", "Forwarding Address To",
                        "Give Send On Behalf Of Permission To",
                        "Deliver Messages To Both Forwarding Address And Mailbox", "Recipient Limits",
                        "Mailboxes hidden from Address Book", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 9: // Sample.DistributionGroups.cs
                    names = new string[] { "Object Path", "Object Name", "Display Name", "Alias", "E-mail",
                        "Recipient Type", "Group Type", "Managed By", "Member Join Restriction",
                        "Member Depart Restriction", "Outgoing Message Size (KB)",
                        "Incoming Message Size (KB)", "Accept Messages From", "Reject Messages From",
                        "Require That All Senders Are Authenticated",
                        "Give Send On Behalf Of Permission To", "Mailboxes hidden from Address Book",
                        "Created", "Modified", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 10: // Sample.DistributionGroups.cs
                    names = new string[] { "Object Path", "Object Name", "Member Name", "Alias", "First Name", "Last Name",
                        "E-mail", "Company", "Number of members", "Timestamp", "SessionIndex",
                        "CurrentDate" };
                    break;
                case 11: // Sample.ContactsAndPublicFolders.cs
                    names = new string[] { "Object Path", "Object Name", "Display Name", "Alias", "E-mail",
                        "Recipient Type", "Outgoing Message Size (KB)", "Incoming Message Size (KB)",
                        "Accept Messages From", "Reject Messages From",
                        "Require That All Senders Are Authenticated",
                        "Give Send On Behalf Of Permission To", "Mailboxes hidden from Address Book",
                        "Created", "Modified", "Max Recipient Per Message", "Use Mapi Rich Text Format",
                        "Use Prefer Message Format", "Message Format", "Message Body Format",
                        "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 12: // Sample.ContactsAndPublicFolders.cs
                    names = new string[] { "Object Path", "Object Name", "Display name", "Alias name", "E-mail address",
                        "Folder name", "Recipient type", "Outgoing message size (KB)",
                        "Incoming message size (KB)", "Accept messages from", "Reject messages from",
                        "Require that all senders are authenticated", "Forwarding address to",
                        "Give send on behalf of permission to",
                        "Deliver messages to both forwarding address and mailbox",
                        "Mailboxes hidden from address book", "Created", "Modified",
                        "Address list membership", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 13: // Sample.ContactsAndPublicFolders.cs
                    names = new string[] { "Object Path", "Object Name", "Display name", "Alias name", "Folder name",
                        "E-mail Address Type", "E-mail address", "Timestamp", "SessionIndex",
                        "CurrentDate" };
                    break;
                case 14: // Sample.ContactsAndPublicFolders.cs
                    names = new string[] { "Object Path", "Folder name", "Folder path", "Issue warning quota at (KB)",
                        "Prohibit post quota at (KB)", "Keep Deleted Item For (days)",
                        "Maximum item size", "Age limit", "Mail enabled", "Timestamp", "SessionIndex",
                        "CurrentDate" };
                    break;
                case 15: // Sample.ContactsAndPublicFolders.cs, Sample.PublicFolderPermissionsAndUsage.cs
                    names = new string[] { "Object Path", "Folder name", "Folder path", "Contact count", "Owner count",
                        "Total Size (KB)", "Total number of items", "Created time", "Last modified time",
                        "Deleted Items (KB)", "Total number of associated messages",
                        "Total number of deleted items", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 16: // Sample.PublicFolderPermissionsAndUsage.cs
                    names = new string[] { "Object Path", "Folder name", "Folder path", "Permissions", "Timestamp",
                        "SessionIndex", "CurrentDate" };
                    break;
                case 17: // Sample.PublicFolderPermissionsAndUsage.cs
                    names = new string[] { "Tenant name", "Date", "Total number of active mailboxes",
                        "Number of accounts created", "Number of accounts deleted", "Timestamp",
                        "SessionIndex", "CurrentDate" };
                    break;
                case 18: // Sample.PublicFolderPermissionsAndUsage.cs
                    names = new string[] { "Tenant name", "Date", "Group created", "Group deleted", "Timestamp",
                        "SessionIndex", "CurrentDate" };
                    break;
                case 19: // Sample.PublicFolderPermissionsAndUsage.cs
                    names = new string[] { "Tenant name", "Date", "Total number of mailboxes",
                        "Total number of inactive mailboxes",
                        "Number of mailboxes exceeded warning size",
                        "Number of mailboxes which uses less than 25% of its quota", "Timestamp",
                        "SessionIndex", "CurrentDate" };
                    break;
                case 20: // Sample.PublicFolderPermissionsAndUsage.cs
                    names = new string[] { "Tenant name", "Date", "User name", "E-mail address", "Mailbox plan",
                        "Mailbox size (bytes)", "Current mailbox size (bytes)", "Percentage used",
                        "Inactive", "Issue warning when exceeds (bytes)", "Exceeded warning quota",
                        "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 21: // Sample.LicenseInfoOrganization.cs
                    names = new string[] { "Sku Part Number", "Sku id", "License Id", "License Applies To",
                        "Capability Status", "Active Units", "Consumed Units", "Suspended units",
                        "Warning units", "Service Plan Name", "Service Plan Id", "Provisioning Status",
                        "Service Applies To", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 22: // Sample.LicenseCount.cs, Sample.LicenseInfoUsers.cs
                    names = new string[] { "Display name", "First name", "Last name", "E-mail address", "Mobile phone",
                        "Department", "Licensed", "Sku Part Number", "Sku id", "Service Plan Name",
                        "Provisioning Status", "Usage location", "Timestamp", "SessionIndex",
                        "CurrentDate" };
                    break;
                case 23: // Sample.LicenseCount.cs
                    names = new string[] { "Sku Part Number", "Service name", "Service status", "Assigned License Count",
                        "SessionIndex", "CurrentDate" };
                    break;
                case 24: // Sample.MailboxPermissionChanges.cs
                    names = new string[] { "Object Name", "User Name", "Access Type", "Access Rights", "Status" };
                    break;
                case 25: // Sample.GroupAndRolePermissionChanges.cs
                    names = new string[] { "Object Name", "Alias Name", "Email Address", "User Name", "Access Rights",
                        "Status" };
                    break;
                case 29: // Sample.MailboxUserReports.cs
                    names = new string[] { "Account Name", "Mailbox Name", "Mailbox E-mail Address", "Identity",
                        "User E-mail Address", "AccessRights", "SessionIndex", "CurrentDate" };
                    break;
                case 30: // Sample.MailboxUserReports.cs
                    names = new string[] { "Account Name", "Folder Name", "Folder Path", "Identity", "User E-mail Address",
                        "AccessRights", "SessionIndex", "CurrentDate" };
                    break;
                case 32: // Sample.Teams.cs
                    names = new string[] { "Display name", "Mail Id", "Description", "Created Date", "Visibility",
                        "Number of Channels", "Number of Members", "SessionIndex", "CurrentDate" };
                    break;
                case 33: // Sample.TeamMembers.cs
                    names = new string[] { "Teams Name", "Address of Teams", "Member Name", "Number of Members", "Mail Id",
                        "SessionIndex", "CurrentDate" };
                    break;
                case 34: // Sample.TeamsUsers.cs
                    names = new string[] { "User Name", "Mail Address", "Name of the Teams", "Address of the Teams",
                        "SessionIndex", "CurrentDate" };
                    break;
                case 35: // Sample.TeamsChannels.cs
                    names = new string[] { "Teams Name", "Address of Teams", "Number of Channels", "Channel Name",
                        "Mail Address", "Membership Type", "SessionIndex", "CurrentDate" };
                    break;
                case 36: // Sample.TeamsUsers.cs
                    names = new string[] { "User Name", "Mail Address", "SessionIndex", "CurrentDate" };
                    break;
                case 37: // Sample.TeamOwners.cs
                    names = new string[] { "Teams Name", "Address of Teams", "Number of Owners", "Owner Name",
                        "Mail Address", "SessionIndex", "CurrentDate" };
                    break;
                case 38: // Sample.TeamsUsers.cs
                    names = new string[] { "Display Name", "Mail Address", "Description", "Created Date", "Deleted Date",
                        "Visibility", "SessionIndex", "CurrentDate" };
                    break;
                case 39: // Sample.TeamMembers.cs
                    names = new string[] { "Teams Name", "Address of Teams", "Member Name", "Mail Id", "SessionIndex",
                        "CurrentDate" };
                    break;
                case 40: // Sample.TeamOwners.cs
                    names = new string[] { "Teams Name", "Address of Teams", "Member Name", "Mail Id", "SessionIndex",
                        "CurrentDate" };
                    break;
                case 41: // Sample.TeamsMeetings.cs
                    names = new string[] { "Teams Name", "Address of Teams", "Start Time", "End Time", "Location",
                        "Subject", "Importance", "Reminder before start (in mins)", "Organizer",
                        "Required Attendees", "Optional Attendees", "Recurrence", "SessionIndex",
                        "CurrentDate" };
                    break;
                case 42: // Sample.TeamsApplications.cs
                    names = new string[] { "Teams Name", "Application Name", "Version", "SessionIndex", "CurrentDate" };
                    break;
                case 43: // Sample.TeamsTabs.cs
                    names = new string[] { "Teams Name", "Channel Name", "Tab Name", "Tab Type", "Web Url", "Content Url",
                        "Distribution Method", "SessionIndex", "CurrentDate" };
                    break;
                case 44: // Sample.TeamOwnersNotMembers.cs
                    names = new string[] { "Teams Name", "Address of Teams", "Owner Name", "Mail Address", "SessionIndex",
                        "CurrentDate" };
                    break;
                case 45: // Sample.TeamsEventAnalytics.cs
                    names = new string[] { "Teams Name", "Address of Teams", "Total Number of Meetings",
                        "Total Meeting Hours", "Total Meeting Hours (per day)", "Active User",
                        "Start Time", "End Time", "Location", "Subject", "Importance",
                        "Reminder before start (in mins)", "Organizer", "Required Attendees",
                        "Optional Attendees", "Recurrence", "SessionIndex", "CurrentDate" };
                    break;
                case 47: // Sample.LicenseCountByGroups.cs
                    names = new string[] { "Group Name", "Group Address", "Service Plan Name", "Sku Part Number",
                        "Total Count", "Timestamp", "SessionIndex", "CurrentDate" };
                    break;
                case 48: // Sample.TeamsMeetingMessages.cs
                    names = new string[] { "Teams Name", "Address of Teams", "Subject", "Channel", "Start Time", "End Time",
                        "Location", "Organizer", "Sender", "Count", "Total Count", "SessionIndex",
                        "CurrentDate" };
                    break;
                default:
                    names = new string[0];
                    break;
            }
            foreach (string name in names)
            {
                if (name == "SessionIndex")
                    table.Columns.Add(name, typeof(int));
                else if (name == "CurrentDate")
                    table.Columns.Add(name, typeof(DateTime));
                else
                    table.Columns.Add(name, typeof(string));
            }
        }
        /// <summary>
        /// Filter of ManagerOneDriveProvisionedUsers: the entries of the user details whose key is
        /// the user's address.
        /// </summary>
        private sealed class UserEmailDetails
        {
            public string UserEmailaddr;

            public bool MatchesUserEmailKey(KeyValuePair<string, string[]> entry)
            {
                return string.Equals(entry.Key, UserEmailaddr, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Filter of the licence collector: the tenant's package rows of an assigned service plan.
        /// </summary>
        private sealed class ServicePlanFilter
        {
            public string planId;

            public bool MatchesServicePlanId(MailSuite.Support.GraphProperties.LicensePropertyBag license)
            {
                return string.Equals(license.servicePlanId, planId, StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// The folder numbers of ConnectExchService, by name.
        /// </summary>
        private static class ENUM_FOLDER_TYPE
        {
            public const short Inbox = 0;
            public const short Root_Folders = 1;
            public const short DeletedItems = 2;
            public const short SentItems = 4;
        }
        /// <summary>
        /// Writes the rows of the table into the table TableName of the SQLite report database
        /// (Valuestore.accessdblocation); each row's failure is logged.
        /// </summary>
        private void SaveDatatableInSQLite(DataTable table, string TableName)
        {
            System.Data.SqlClient.SqlConnection connection;
            System.Data.OleDb.OleDbConnection oledbconn;
            SQLiteConnection sqliteConn;
            if (!Common.OpenSQLConnection("", "", "", 0, "", out connection, out oledbconn, out sqliteConn, 2, "SaveDatatableInSQLite", Valuestore.accessdblocation))
                return;
            using (sqliteConn)
            {
                reportTable = table;
                InsertIntoSqlite(sqliteConn, TableName);
                reportTable = null;
            }
        }

        /// <summary>
        /// The chosen date range of the mail item reports as "from & to".
        /// </summary>
        private string GetDates()
        {
            return string.Format("{0} & {1}", Valuestore.MailItemFromDate, Valuestore.MailItemToDate);
        }

        /// <summary>
        /// Certificate check of the EWS connections: the server's certificate must be valid.
        /// </summary>
        private static bool ValidateServerCertificateEWS(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
