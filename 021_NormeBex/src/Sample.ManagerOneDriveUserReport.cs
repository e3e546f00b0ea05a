using System;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace NormeBex
{
    public partial class Sample
    {
        /// <summary>
        /// The permissions on the folders (and, with files, the files) of a user's OneDrive
        /// documents, one row per principal and object.
        /// </summary>
        public void ManagerOneDriveUserReport(ClientContext context, object folder, SPOnlineReporter.MainWindow.ReportScope scope, string fileName, bool bFolders,
            string TableName, string EmailAddress, SqlConnection Connection, OleDbConnection oledbconn, SQLiteConnection sqliteConn, short DBType, bool OneDriveFiles, string UserDisplayName)
        {
            StartManagerUserReport("Account Name", "Email Address", "Folder or File Name", "Object Type", "Folder or File URL", "Account Type", "Permission Type",
                "Permission Level", "Author", "Editor", "Size (in MB)", "User DisplayName", "External");
            try
            {
                List documents = context.Web.Lists.GetByTitle(fileName.Split('/')[0]);
                ListItemCollection items = documents.GetItems(CamlQuery.CreateAllItemsQuery());
                context.Load(items);
                context.ExecuteQuery();
                foreach (ListItem item in items)
                {
                    bool isFolder = item.FileSystemObjectType == FileSystemObjectType.Folder;
                    if ((isFolder && !bFolders) || (!isFolder && !OneDriveFiles))
                    {
                        continue;
                    }
                    context.Load(item.RoleAssignments);
                    context.ExecuteQuery();
                    foreach (RoleAssignment assignment in item.RoleAssignments)
                    {
                        context.Load(assignment.Member);
                        context.Load(assignment.RoleDefinitionBindings);
                        context.ExecuteQuery();
                        string login = assignment.Member.LoginName ?? string.Empty;
                        AddManagerUserReportRow(UserDisplayName, EmailAddress, item["FileLeafRef"], isFolder ? "Folder" : "File", item["FileRef"],
                            assignment.Member.PrincipalType.ToString(), item.HasUniqueRoleAssignments ? "Unique" : "Inherited",
                            string.Join(", ", assignment.RoleDefinitionBindings.Select(d => d.Name)), Convert.ToString(item["Author"]), Convert.ToString(item["Editor"]),
                            Convert.ToDouble(item["File_x0020_Size"] ?? 0, CultureInfo.InvariantCulture) / 1048576, assignment.Member.Title, login.ToLower().Contains("#ext#") ? "Yes" : "No");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ManagerOneDriveUserReport", ex.Message);
            }
            SaveManagerUserReport(TableName, Connection, oledbconn, sqliteConn, DBType, "ManagerOneDriveUserReport");
        }
    }
}
