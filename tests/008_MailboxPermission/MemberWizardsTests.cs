using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MailSuite.Support;
using MailboxPermission;
using Newtonsoft.Json.Linq;
using Pelvera.Office.Application.Logging;
using Xunit;

namespace Tests.MailboxPermission
{
    // The group members, admin role members, reset and folder permission wizards, as their
    // MainWindow step runs each (AddUsertoGroup, AddUsertoRole, ResetMailboxNonOwnerAccessPermissions,
    // AddorManageFolderPermissions → SetInfoForUsers): the report's table, then GetData, whose status
    // window makes the change in Exchange Online (the PowerShell stand-in over a small tenant folder)
    // and records it. The tenant folder and the job's statics are process-wide: "ErrorLog" collection.
    [Collection("ErrorLog")]
    public class MemberWizardsTests : IDisposable
    {
        const string Url = "https://outlook.office365.com/powershell-liveid/";
        const string Admin = "admin@contoso.example";
        const short SQLite = (short)Enumerators.DBTypes.SQLiteDB;

        readonly string tenant = Path.Combine(Path.GetTempPath(), "mbwizards-" + Guid.NewGuid().ToString("N"));
        readonly string database;
        SqlConnection sql;
        OleDbConnection ole;
        SQLiteConnection lite;

        public MemberWizardsTests()
        {
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{}");
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), "[" + Mailbox("sales", "Sales") + "," + Mailbox("alexw", "Alex Wilber") + "]");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[{\"Identity\":\"Alex Wilber\",\"Name\":\"Alex Wilber\",\"DisplayName\":\"Alex Wilber\","
                + "\"UserPrincipalName\":\"alexw@contoso.example\",\"WindowsEmailAddress\":\"alexw@contoso.example\",\"RecipientType\":\"UserMailbox\"}]");
            File.WriteAllText(Path.Combine(tenant, "groups.json"), "["
                + "{\"Identity\":\"Sales Team\",\"Name\":\"Sales Team\",\"DisplayName\":\"Sales Team\",\"Alias\":\"salesteam\",\"PrimarySmtpAddress\":\"salesteam@contoso.example\","
                + "\"RecipientTypeDetails\":\"MailUniversalDistributionGroup\",\"Members\":[]},"
                + "{\"Identity\":\"Helpdesk Administrator\",\"Name\":\"Helpdesk Administrator\",\"DisplayName\":\"Helpdesk Administrator\","
                + "\"RecipientTypeDetails\":\"RoleGroup\",\"Members\":[]},"
                + "{\"Identity\":\"Mail Recipients\",\"Name\":\"Mail Recipients\",\"DisplayName\":\"Mail Recipients\","
                + "\"RecipientTypeDetails\":\"RoleGroup\",\"Members\":[\"alexw@contoso.example\"]}]");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            ErrorLogWriter log = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            log.ErrorLogPath = Path.Combine(tenant, "Log");
            Valuestore.UseMFA = false;
            database = Path.Combine(tenant, "DB", "report.sqlite");
            Valuestore.accessdblocation = database;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, SQLite, "Test", database));
        }

        public void Dispose()
        {
            lite.Dispose();
            SQLiteConnection.ClearAllPools();
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            Directory.Delete(tenant, true);
        }

        static string Mailbox(string alias, string name)
        {
            return "{\"Identity\":\"" + name + "\",\"Name\":\"" + name + "\",\"Alias\":\"" + alias + "\",\"DisplayName\":\"" + name + "\","
                + "\"PrimarySmtpAddress\":\"" + alias + "@contoso.example\",\"UserPrincipalName\":\"" + alias + "@contoso.example\","
                + "\"RecipientTypeDetails\":\"UserMailbox\",\"GrantSendOnBehalfTo\":[],\"MailboxPermissions\":[],\"RecipientPermissions\":[]}";
        }

        JObject Stored(string kind, string name)
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(tenant, kind + ".json"))).Cast<JObject>().Single(o => (string)o["Name"] == name);
        }

        List<string[]> Rows(string table)
        {
            var rows = new List<string[]>();
            using (var command = new SQLiteCommand("SELECT * FROM " + table, lite))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i))).ToArray());
            return rows;
        }

        // One wizard's run, as MainWindow.SetInfoForUsers makes it from the Valuestore values the
        // wizard's step set.
        void Run(string id, string category, string name, Dictionary<string, string[]> recipients, Dictionary<string, string[]> users,
                 bool grant, bool remove, string folderPermission = "", Dictionary<string, string[]> folderUsers = null, List<string> customRights = null)
        {
            FunctionsOfMA fn = new FunctionsOfMA();
            fn.ClearData(id, category, name, sql, ole, lite, SQLite);
            List<string> tables;
            FunctionsOfMA.GetTableNames(id, category, name, out tables);
            foreach (string table in tables)
                fn.CheckAndCreateTable(table, sql, ole, lite, SQLite, "");
            Workers.OnPoolContext(() => fn.GetData("contoso", Url, Admin, "pw", "", "", "", 0, SQLite, id, category, name,
                false, true, recipients, null, null, "", DateTime.Now, DateTime.Now, DateTime.Now.ToString(), "", "", "", "", null, null,
                false, false, false, users, folderPermission, folderUsers, grant, remove, null, "", customRights ?? new List<string>()));
        }

        [Fact]
        public void GroupMembersAreAddedAndThenRemoved()
        {
            // As the Manage Group Members wizard hands them on: the picked groups (name, e-mail,
            // type, identity) and the picked users keyed by name with their address.
            var groups = new Dictionary<string, string[]> { { "Sales Team", new[] { "Sales Team", "salesteam@contoso.example", "Distribution", "Sales Team" } } };
            var users = new Dictionary<string, string[]> { { "Alex Wilber", new[] { "alexw@contoso.example" } } };

            Run("MGU1", "Group Members", "Manage Group Members", groups, users, true, false);
            Assert.Equal(new[] { "alexw@contoso.example" }, Stored("groups", "Sales Team")["Members"].Select(m => (string)m));
            var row = Assert.Single(Rows("ManageGroupMembers"));
            Assert.Equal(new[] { "Sales Team", "Alex Wilber", "alexw@contoso.example", "Grant", "Success" }, new[] { row[0], row[3], row[4], row[5], row[6] });

            Run("MGU1", "Group Members", "Manage Group Members", groups, users, false, true);
            Assert.Empty(Stored("groups", "Sales Team")["Members"]);
            Assert.Equal("Remove", Assert.Single(Rows("ManageGroupMembers"))[5]);
        }

        [Fact]
        public void AUserIsAddedToAnAdminRoleGroup()
        {
            var roles = new Dictionary<string, string[]> { { "Helpdesk Administrator", new[] { "", "CN=Helpdesk Administrator", "HelpdeskAdministrator", "Helpdesk Administrator" } } };
            var users = new Dictionary<string, string[]> { { "Alex Wilber", new[] { "alexw@contoso.example" } } };

            Run("MAR1", "Admin Role Members", "Manage Admin Role Members", roles, users, true, false);

            Assert.Equal(new[] { "alexw@contoso.example" }, Stored("groups", "Helpdesk Administrator")["Members"].Select(m => (string)m));
            Assert.Empty(Stored("groups", "Sales Team")["Members"]);
            Assert.Equal(new[] { "Helpdesk Administrator", "Alex Wilber", "alexw@contoso.example", "Success" }, Assert.Single(Rows("ManageAdminRoleMembers")));
        }

        [Fact]
        public void ResettingAMailboxTakesAwayTheGrantedFullAccessAndSendAs()
        {
            JArray mailboxes = JArray.Parse(File.ReadAllText(Path.Combine(tenant, "mailboxes.json")));
            JObject sales = mailboxes.Cast<JObject>().Single(m => (string)m["Alias"] == "sales");
            sales["MailboxPermissions"] = JArray.Parse("[{\"User\":\"NT AUTHORITY\\\\SELF\",\"AccessRights\":[\"FullAccess\"],\"IsInherited\":false,\"Deny\":false},"
                + "{\"User\":\"alexw@contoso.example\",\"AccessRights\":[\"FullAccess\"],\"IsInherited\":false,\"Deny\":false}]");
            sales["RecipientPermissions"] = JArray.Parse("[{\"Trustee\":\"alexw@contoso.example\",\"AccessRights\":[\"SendAs\"],\"IsInherited\":false}]");
            File.WriteAllText(Path.Combine(tenant, "mailboxes.json"), mailboxes.ToString());

            // As the reset page keys the ticked mailboxes: by address, with the name twice.
            Run("MRN1", "Reset Non-Owner Access", "Reset Non-Owner Mailbox Access",
                new Dictionary<string, string[]> { { "sales@contoso.example", new[] { "Sales", "Sales" } } }, null, false, true);

            sales = Stored("mailboxes", "Sales");
            Assert.Equal(new[] { "NT AUTHORITY\\SELF" }, sales["MailboxPermissions"].Select(p => (string)p["User"]));
            Assert.Empty(sales["RecipientPermissions"]);
            Assert.Equal(new[] { "Sales", "sales@contoso.example" }, Assert.Single(Rows("ResetNonOwnerMailboxAccess")));
        }

        [Fact]
        public void CopyingRolePermissionsAddsThePickedUserToTheRoleGroupTheCopyTakes()
        {
            // As the Copy Role Permissions page hands the picked users on: by name, address first.
            Run("CRP1", "Copy Role Permissions", "Copy Role Permissions",
                new Dictionary<string, string[]> { { "Sales", new[] { "sales@contoso.example", "CN=Sales", "sales", "Sales" } } }, null, false, false);

            Assert.Equal(new[] { "alexw@contoso.example", "sales@contoso.example" }, Stored("groups", "Mail Recipients")["Members"].Select(m => (string)m));
        }

        [Fact]
        public void AFolderPermissionLevelIsGrantedToTheChosenUser()
        {
            Directory.CreateDirectory(Path.Combine(tenant, "mail", "sales@contoso.example", "Calendar"));
            // The folder page's picked folders (mailbox:\folder) and the users and groups given rights.
            var folders = new Dictionary<string, string[]> { { "Sales:\\Calendar", new[] { "Sales:\\Calendar" } } };
            var users = new Dictionary<string, string[]> { { "Alex Wilber", new[] { "Users" } } };

            Run("MF1", "Mailbox Folder Permissions", "Set Mailbox Folder Permissions", folders, null, true, false, "Reviewer", users);

            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(tenant, "mail", "sales@contoso.example", "Calendar", ".folder.json")));
            Assert.Contains(settings["Permissions"], p => (string)p["UserId"] == "alexw@contoso.example" && (string)p["PermissionLevel"] == "Reviewer");
            string[] row = Assert.Single(Rows("SetMailboxFolderPermission"));
            Assert.Equal(new[] { "Sales:\\Calendar", "Grant", "Reviewer", "Success" }, new[] { row[0], row[2], row[3], row[4] });
        }
    }
}
