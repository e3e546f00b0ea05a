using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;
using SPOnlineReporter.UserControls;

namespace SPOnlineReporter
{
    /// <summary>
    /// The three inventory collectors GetInventoryCollection dispatches to. With generate set, the
    /// sites, lists or list items in the report scope are read over CSOM and written to the report
    /// table as a new session; without it, the last stored session is shown, but only when it was
    /// made for the same scope, list and site (else an empty table, and the caller generates).
    /// Either way the rows of that collection are read back from the table, narrowed by filterText.
    /// </summary>
    public partial class GetInventory
    {
        private DataTable GetSiteInventoryCollection(ClientContext context, object connection, ref DataTable inputTable, MainWindow.ReportScope reportScope, bool generate)
        {
            try
            {
                masterTableName = "Inventory_SiteInventory_2";
                createtablewithsitesRecords(connection, generate);
                if (!generate)
                    return StoredRecords(connection, "");
                LoadColumnsinTable(new List<string> { "Site Title", "Site Url", "Created Date", "Modified Date", "Description", "Number Of Columns", "Number Of Subwebs", "Number Of Lists", "Number Of Groups", "Number Of Contenttypes", "Session Index", "Current Date", "Context Login", "Requested User", "Report Scope", "Report List", "Size", "Storage Quota", "Percent Used", "Report Site" }, ref inputTable);
                context.Load(context.Site, s => s.Usage);
                foreach (Web web in WebsInScope(context, reportScope == MainWindow.ReportScope.Connectedsiteanditssubsite))
                {
                    context.Load(web, w => w.Title, w => w.Url, w => w.Created, w => w.LastItemModifiedDate, w => w.Fields, w => w.Webs, w => w.Lists, w => w.SiteGroups, w => w.ContentTypes);
                    context.ExecuteQuery();
                    AddSitesRecordstoTable(context, web, ref inputTable, connection);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "GetSiteInventoryCollection", ex.Message);
            }
            return ReadRecords(connection);
        }

        private DataTable GetListInventoryCollection(ClientContext context, object connection, ref DataTable inputTable, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            try
            {
                masterTableName = "Inventory_ListInventory_2";
                createtablewithRecords(connection, generate);
                if (!generate)
                    return StoredRecords(connection, rptList);
                LoadColumnsinTable(new List<string> { "List Title", "List URL", "Description", "Created Date", "Modified Date", "List Template", "Base Type", "Number Of List Items", "Number Of Columns", "Session Index", "Current Date", "Context Login", "Requested User", "Report Scope", "Report List", "Size", "Report Site" }, ref inputTable);
                foreach (List list in ListsInScope(context, reportScope, listName))
                {
                    if (taskCancelled)
                        break;
                    AddListsRecordstoTable(context, list, ref inputTable, connection);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "GetListInventoryCollection", ex.Message);
            }
            return ReadRecords(connection);
        }

        private DataTable GetListItemInventoryCollection(ClientContext context, object connection, ref DataTable inputTable, MainWindow.ReportScope reportScope, string listName, bool generate)
        {
            try
            {
                masterTableName = "Inventory_ListItemInventory_2";
                createtablewithitemsRecords(connection, generate);
                if (!generate)
                    return StoredRecords(connection, rptList);
                LoadColumnsinTable(new List<string> { "List Name", "List Item Url", "List Item Id", "List Item Title", "Author", "Created Date", "Editor", "Modified Date", "File Directory", "File Type", "Version", "Session Index", "Current Date", "Context Login", "Requested User", "Report Scope", "Report List", "Size", "Report Site" }, ref inputTable);
                foreach (List list in ListsInScope(context, reportScope, listName))
                {
                    ListItemCollection items = list.GetItems(CamlQuery.CreateAllItemsQuery());
                    context.Load(items);
                    context.ExecuteQuery();
                    foreach (ListItem item in items)
                    {
                        if (taskCancelled)
                            return ReadRecords(connection);
                        taskStatus = String.Format("Processing {0}...", Text(item, "FileLeafRef") == "" ? Text(item, "Title") : Text(item, "FileLeafRef"));
                        DataRow dr = inputTable.NewRow();
                        dr["List Name"] = list.Title;
                        dr["List Item Url"] = Text(item, "FileRef");
                        dr["List Item Id"] = ConvertValueToDbType(item.Id.ToString(), "System.Int32");
                        dr["List Item Title"] = Text(item, "Title") == "" ? Text(item, "FileLeafRef") : Text(item, "Title");
                        dr["Author"] = Text(item, "Author");
                        dr["Created Date"] = ItemDate(item, "Created");
                        dr["Editor"] = Text(item, "Editor");
                        dr["Modified Date"] = ItemDate(item, "Modified");
                        dr["File Directory"] = Text(item, "FileDirRef");
                        dr["File Type"] = Text(item, "File_x0020_Type");
                        dr["Version"] = Text(item, "_UIVersionString");
                        dr["Current Date"] = ConvertValueToDbType(collectionTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                        dr["Session Index"] = sessionNumber + 1;
                        dr["Context Login"] = userNAme;
                        dr["Requested User"] = Environment.UserDomainName + "\\" + Environment.UserName;
                        dr["Report Scope"] = ConvertReportScopeToNormal();
                        dr["Report List"] = rptList;
                        double size = Text(item, "File_x0020_Size") == "" ? 0 : Math.Round(Convert.ToDouble(item["File_x0020_Size"]) / (1024 * 1024), 4);
                        dr["Size"] = ConvertValueToDbType(size.ToString(), "System.Single");
                        dr["Report Site"] = reportsite;
                        inputTable.Rows.Add(dr);
                        WritetoDatabase(connection, inputTable);
                        inputTable.Rows.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "GetListItemInventoryCollection", ex.Message);
            }
            return ReadRecords(connection);
        }

        /// <summary>
        /// The connected web, and with subsites every web below it.
        /// </summary>
        internal static List<Web> WebsInScope(ClientContext context, bool withSubsites)
        {
            List<Web> webs = new List<Web>();
            Queue<Web> pending = new Queue<Web>();
            pending.Enqueue(context.Web);
            while (pending.Count > 0 && !taskCancelled)
            {
                Web web = pending.Dequeue();
                webs.Add(web);
                if (!withSubsites)
                    break;
                context.Load(web.Webs);
                context.ExecuteQuery();
                foreach (Web sub in web.Webs)
                    pending.Enqueue(sub);
            }
            return webs;
        }

        /// <summary>
        /// The named list of the connected web, or all its visible lists, or those of its subsites too.
        /// </summary>
        internal static List<List> ListsInScope(ClientContext context, MainWindow.ReportScope reportScope, string listName)
        {
            List<List> lists = new List<List>();
            bool oneList = reportScope == MainWindow.ReportScope.Connectedlistonly;
            foreach (Web web in WebsInScope(context, reportScope == MainWindow.ReportScope.Alllistsintheconnectedsiteanditssubsite))
            {
                IEnumerable<List> candidates;
                if (oneList)
                {
                    candidates = new List<List> { web.Lists.GetByTitle(listName) };
                }
                else
                {
                    context.Load(web.Lists);
                    context.ExecuteQuery();
                    candidates = web.Lists.ToList();
                }
                foreach (List list in candidates)
                {
                    context.Load(list, l => l.Title, l => l.DefaultViewUrl, l => l.Description, l => l.Created, l => l.LastItemModifiedDate, l => l.BaseTemplate, l => l.BaseType, l => l.ItemCount, l => l.Hidden, l => l.Fields);
                    context.ExecuteQuery();
                    if (oneList || !list.Hidden)
                        lists.Add(list);
                }
            }
            return lists;
        }

        /// <summary>
        /// Without generate: the last session, when it was made for this scope, list and site.
        /// </summary>
        private DataTable StoredRecords(object connection, string reportList)
        {
            if (lastReportScope != ConvertReportScopeToNormal() || lastReportList != reportList || lastReportSite != reportsite)
                return new DataTable();
            collectionTime = maxDateQueryRun;
            ReportViewer.collectionTime = collectionTime;
            return ReadRecords(connection);
        }

        private DataTable ReadRecords(object connection)
        {
            if (connection is SqlConnection)
                return getRecordsFromSql(String.Format("[dbo].[{0}]", masterTableName), (SqlConnection)connection, filterText);
            if (connection is OleDbConnection)
                return getRecordsFromMdb(String.Format("[{0}]", masterTableName), (OleDbConnection)connection, filterText);
            if (connection is SQLiteConnection)
                return getRecordsFromSqlite(String.Format("[{0}]", masterTableName), (SQLiteConnection)connection, filterText);
            return new DataTable();
        }

        internal static string Text(ListItem item, string field)
        {
            return item.FieldValues.ContainsKey(field) ? Convert.ToString(item[field], CultureInfo.InvariantCulture) ?? "" : "";
        }

        private object ItemDate(ListItem item, string field)
        {
            if (!item.FieldValues.ContainsKey(field) || item[field] == null)
                return null;
            return ConvertValueToDbType(Convert.ToDateTime(item[field], CultureInfo.InvariantCulture).ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
        }
    }
}
