using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter.UserControls;

namespace SPOnlineReporter
{
    /// <summary>
    /// The configuration reports, as GetInventory and GetSecurity do theirs: with generate set, the
    /// webs or lists in the report scope are read over CSOM and written to the report's table
    /// (Configuration_&lt;report&gt;) as a new session; without it, the last session is shown when
    /// it was made for the same scope, list and site. The rows come back narrowed by filterText.
    /// </summary>
    public class GetConfiguration
    {
        public static bool taskCancelled = false;
        public static string taskStatus = "Processing...";

        private static readonly string[] Bookkeeping = { "Session Index", "Current Date", "Context Login", "Requested User", "Report Scope", "Report List", "Report Site" };
        private static readonly string[] Gallery = { "Site Url", "Name", "Title", "Created Date", "Author", "Modified Date", "Editor" };
        private static readonly Dictionary<ConfigurationEnum, string[]> Columns = new Dictionary<ConfigurationEnum, string[]>
        {
            { ConfigurationEnum.lstgeneralsettings, new[] { "List Title", "List URL", "Description", "List Template", "Base Type", "Hidden", "Created Date", "Number Of List Items", "Number Of Columns" } },
            { ConfigurationEnum.lsttemplates, Gallery },
            { ConfigurationEnum.webparts, Gallery },
            { ConfigurationEnum.sitetemplates, Gallery },
            { ConfigurationEnum.sitecolumns, new[] { "Site Url", "Column Title", "Internal Name", "Type", "Group", "Hidden", "Read Only" } },
            { ConfigurationEnum.sitecontenttypes, new[] { "Site Url", "Content Type", "Group", "Description" } },
            { ConfigurationEnum.sitesettings, new[] { "Site Title", "Site Url", "Description", "Site Template", "Created Date", "Modified Date", "Number Of Lists", "Number Of Subwebs" } },
            { ConfigurationEnum.siteworkflowtemp, new[] { "Site Url", "Workflow Template", "Description", "Declarative" } },
            { ConfigurationEnum.siteworkflows, new[] { "Site Url", "List Name", "Workflow Name", "Enabled", "Created Date", "Modified Date", "Task List", "History List" } }
        };

        private DateTime collectionTime = DateTime.Now;

        public DataTable GetConfigCollection(ClientContext context, ConfigurationEnum configScope, MainWindow.ReportScope reportScope, string listName, string reportSite, string SPuserName, bool generate, string filterText, string tenantName, bool scheduleMode)
        {
            DataTable table = new DataTable();
            try
            {
                taskStatus = "Processing...";
                string fileName = String.Format(@"{0}\{1}\{2}.XML", GetInventory.getLogFOlder(), "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string hostname = string.Empty, username = string.Empty, password = string.Empty;
                short authMode = 0, dbType = 0;
                DbConnection connection = new DatabaseSettings().GetSqlServerSettingsFromXML(fileName, ref authMode, ref hostname, ref username, ref password, ref dbType, tenantName) as DbConnection;
                if (connection == null)
                    return table;
                using (connection)
                {
                    string tableName = "Configuration_" + configScope;
                    List<string> columns = Columns[configScope].Concat(Bookkeeping).ToList();
                    CreateTable(connection, tableName, columns);
                    string scope = ScopeText(reportScope);
                    string list = reportScope == MainWindow.ReportScope.Connectedlistonly ? listName : "";
                    int session = 0;
                    DateTime lastTime = collectionTime;
                    bool sameRequest = false;
                    using (DbCommand last = connection.CreateCommand())
                    {
                        last.CommandText = String.Format("SELECT [Session Index], [Current Date], [Report Scope], [Report List], [Report Site] FROM [{0}] ORDER BY [Session Index] DESC", tableName);
                        using (DbDataReader reader = last.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                session = Convert.ToInt32(reader[0], CultureInfo.InvariantCulture);
                                DateTime.TryParse(Convert.ToString(reader[1], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out lastTime);
                                sameRequest = Convert.ToString(reader[2]) == scope && Convert.ToString(reader[3]) == list && Convert.ToString(reader[4]) == reportSite;
                            }
                        }
                    }
                    if (!generate)
                    {
                        if (!sameRequest)
                            return table;
                        collectionTime = lastTime;
                    }
                    else
                    {
                        session = scheduleMode && session > 0 ? session : session + 1;
                        string[] context_ = { collectionTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), SPuserName, Environment.UserDomainName + "\\" + Environment.UserName, scope, list, reportSite };
                        foreach (string[] row in Collect(context, configScope, reportScope, listName))
                        {
                            if (taskCancelled)
                                break;
                            Insert(connection, tableName, columns, row.Concat(new[] { session.ToString(CultureInfo.InvariantCulture) }).Concat(context_).ToArray());
                        }
                    }
                    ReportViewer.collectionTime = collectionTime;
                    using (DbCommand read = connection.CreateCommand())
                    {
                        read.CommandText = String.Format("SELECT * FROM [{0}] WHERE [Session Index] = @session{1}", tableName, filterText == "" ? "" : " AND " + filterText);
                        DbParameter value = read.CreateParameter();
                        value.ParameterName = "@session";
                        value.Value = session;
                        read.Parameters.Add(value);
                        using (DbDataReader reader = read.ExecuteReader())
                            table.Load(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getconfiguration", "GetConfigCollection", ex.Message);
            }
            return table;
        }

        /// <summary>One row per web, list, column, content type, gallery file or workflow of the scope.</summary>
        private IEnumerable<string[]> Collect(ClientContext context, ConfigurationEnum configScope, MainWindow.ReportScope reportScope, string listName)
        {
            if (configScope == ConfigurationEnum.lstgeneralsettings)
            {
                foreach (List list in GetInventory.ListsInScope(context, reportScope, listName))
                    yield return new[] { list.Title, list.DefaultViewUrl, list.Description, ((ListTemplateType)list.BaseTemplate).ToString(), list.BaseType.ToString(), list.Hidden.ToString(), Date(list.Created), list.ItemCount.ToString(), list.Fields.Count.ToString() };
                yield break;
            }
            bool withSubsites = reportScope == MainWindow.ReportScope.Connectedsiteanditssubsite || reportScope == MainWindow.ReportScope.Alllistsintheconnectedsiteanditssubsite;
            foreach (Web web in GetInventory.WebsInScope(context, withSubsites))
            {
                context.Load(web);
                context.ExecuteQuery();
                taskStatus = String.Format("Processing {0}...", web.Title);
                switch (configScope)
                {
                    case ConfigurationEnum.sitesettings:
                        yield return new[] { web.Title, web.Url, web.Description, web.WebTemplate, Date(web.Created), Date(web.LastItemModifiedDate), web.Lists.Count.ToString(), web.Webs.Count.ToString() };
                        break;
                    case ConfigurationEnum.sitecolumns:
                        foreach (Field field in web.Fields)
                            yield return new[] { web.Url, field.Title, field.InternalName, field.TypeAsString, field.Group, field.Hidden.ToString(), field.ReadOnlyField.ToString() };
                        break;
                    case ConfigurationEnum.sitecontenttypes:
                        foreach (ContentType type in web.ContentTypes)
                            yield return new[] { web.Url, type.Name, type.Group, type.Description };
                        break;
                    case ConfigurationEnum.siteworkflowtemp:
                        foreach (Microsoft.SharePoint.Client.Workflow.WorkflowTemplate template in web.WorkflowTemplates)
                            yield return new[] { web.Url, template.Name, template.Description, template.IsDeclarative.ToString() };
                        break;
                    case ConfigurationEnum.siteworkflows:
                        foreach (var association in web.WorkflowAssociations)
                            yield return Workflow(web, "", association);
                        foreach (List list in web.Lists)
                            foreach (var association in list.WorkflowAssociations)
                                yield return Workflow(web, list.Title, association);
                        break;
                    case ConfigurationEnum.lsttemplates:
                    case ConfigurationEnum.webparts:
                    case ConfigurationEnum.sitetemplates:
                        ListTemplateType catalog = configScope == ConfigurationEnum.webparts ? ListTemplateType.WebPartCatalog : configScope == ConfigurationEnum.sitetemplates ? ListTemplateType.WebTemplateCatalog : ListTemplateType.ListTemplateCatalog;
                        if (!web.Lists.Any(l => l.BaseTemplate == (int)catalog))
                            break;
                        ListItemCollection files = web.GetCatalog((int)catalog).GetItems(CamlQuery.CreateAllItemsQuery());
                        context.Load(files);
                        context.ExecuteQuery();
                        foreach (ListItem file in files)
                            yield return new[] { web.Url, GetInventory.Text(file, "FileLeafRef"), GetInventory.Text(file, "Title"), ItemDate(file, "Created"), GetInventory.Text(file, "Author"), ItemDate(file, "Modified"), GetInventory.Text(file, "Editor") };
                        break;
                }
            }
        }

        private static string[] Workflow(Web web, string listTitle, Microsoft.SharePoint.Client.Workflow.WorkflowAssociation association)
        {
            return new[] { web.Url, listTitle, association.Name, association.Enabled.ToString(), Date(association.Created), Date(association.Modified), association.TaskListTitle, association.HistoryListTitle };
        }

        private static string Date(DateTime date)
        {
            return date.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static string ItemDate(ListItem item, string field)
        {
            return item.FieldValues.ContainsKey(field) && item[field] != null ? Date(Convert.ToDateTime(item[field], CultureInfo.InvariantCulture)) : "";
        }

        /// <summary>The scope as the other report tables store it.</summary>
        private static string ScopeText(MainWindow.ReportScope reportScope)
        {
            switch (reportScope)
            {
                case MainWindow.ReportScope.Alllistsintheconnectedsite: return "All lists in the specified site";
                case MainWindow.ReportScope.Alllistsintheconnectedsiteanditssubsite: return "All lists in the specified site and its subsite";
                case MainWindow.ReportScope.Connectedsiteonly: return "Specified site only";
                case MainWindow.ReportScope.Connectedsiteanditssubsite: return "Specified site and its subsite";
                default: return "Specific List Only";
            }
        }

        private static void CreateTable(DbConnection connection, string tableName, List<string> columns)
        {
            string text = connection is SqlConnection ? "nvarchar(max)" : connection is OleDbConnection ? "LONGTEXT" : "nvarchar";
            string definition = String.Join(", ", columns.Select(c => String.Format("[{0}] {1}", c, c == "Session Index" ? "int" : text)));
            string command;
            if (connection is SqlConnection)
                command = String.Format("IF NOT EXISTS (SELECT name FROM sysobjects WHERE name = '{0}') CREATE TABLE [{0}] ({1})", tableName, definition);
            else if (connection is SQLiteConnection)
                command = String.Format("CREATE TABLE IF NOT EXISTS [{0}] ({1})", tableName, definition);
            else if (connection.GetSchema("Tables").Rows.Cast<DataRow>().Any(r => r["TABLE_NAME"].ToString() == tableName))
                return;
            else
                command = String.Format("CREATE TABLE [{0}] ({1})", tableName, definition);
            using (DbCommand create = connection.CreateCommand())
            {
                create.CommandText = command;
                create.ExecuteNonQuery();
            }
        }

        private static void Insert(DbConnection connection, string tableName, List<string> columns, string[] values)
        {
            using (DbCommand insert = connection.CreateCommand())
            {
                insert.CommandText = String.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", tableName, String.Join(", ", columns.Select(c => "[" + c + "]")), String.Join(", ", columns.Select((c, i) => "@p" + i)));
                for (int i = 0; i < columns.Count; i++)
                {
                    DbParameter parameter = insert.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    parameter.Value = columns[i] == "Session Index" ? (object)int.Parse(values[i], CultureInfo.InvariantCulture) : (object)values[i] ?? DBNull.Value;
                    insert.Parameters.Add(parameter);
                }
                insert.ExecuteNonQuery();
            }
        }
    }
}
