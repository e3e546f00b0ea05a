/*
 * Collects SharePoint list, list-item and site inventory into a SQL Server, OLE DB or SQLite
 * database and reads the stored rows back. GetInventoryCollection reads the server settings file
 * from the folder that getLogFOlder resolves, gets a connection object and hands it to the
 * collector for the requested inventory scope. The row builders fill one DataRow at a time, pass
 * it to WritetoDatabase, which inserts into the table named by masterTableName, and then clear the
 * table. The createtable methods make sure the target table exists and load sessionNumber,
 * maxDateQueryRun and the last report scope, list and site from the newest stored session. The
 * getRecordsFrom methods then query rows by collection time or session index. Several of these
 * fields are static and shared by every instance, so runs on different instances see and change
 * the same session number, cancel flag and status text.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Text;
using System.Windows;
using System.Collections.Generic;
using System.Data.Sql;
using System.Data.SqlTypes;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Linq;
using Microsoft.SharePoint.Client;
using System.Xml.Linq;
using System.Xml.XPath;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.Windows;
using System.Security;
using System.IO;
using Microsoft.SharePoint.Client.UserProfiles;
using SPOnlineReporter.UserControls;
using System.Data.Common;
using System.Timers;

namespace SPOnlineReporter
{
    public partial class GetInventory
    {

        /// <summary>
        /// Log source tag used by some log calls here. Other calls pass literal source strings
        /// instead.
        /// </summary>
        private string ErrorSource = "SPOnlineReporter_GetInventory";
        /// <summary>
        /// Newest [Current Date] found in the target table by the createtable methods. It keeps its
        /// construction-time value when the table is empty or the query fails, because a DBNull
        /// result makes the cast throw and the exception is only logged.
        /// </summary>
        DateTime maxDateQueryRun = DateTime.Now;
        private SizeCalculator ds = new SizeCalculator();
        /// <summary>
        /// Static, so it is shared across instances and runs. Rows are written with sessionNumber +
        /// 1, so this holds the index of the previous session. Example: a stored maximum of 4
        /// loaded in schedule mode gives new rows the index 5.
        /// </summary>
        private static int sessionNumber = 0;
        /// <summary>
        /// SharePoint account name from the caller. It is written to every row's Context Login
        /// column.
        /// </summary>
        private string userNAme = string.Empty;
        /// <summary>
        /// Fixed when the instance is created, so every row written by one instance gets the same
        /// Current Date. getRecordsFromSql and getRecordsFromSqlite match on this exact value to
        /// find the rows of this run.
        /// </summary>
        private DateTime collectionTime = DateTime.Now;
        /// <summary>
        /// Holds the report scope text that ConvertReportScopeToNormal reads. Because it is static,
        /// the last caller on any instance decides the value for all of them.
        /// </summary>
        static string reportscope = string.Empty;
        /// <summary>
        /// Checked before each row is built and passed on to the size calculations. Setting it to
        /// true from outside stops further rows from being written, and nothing here sets it back
        /// to false.
        /// </summary>
        public static bool taskCancelled = false;
        /// <summary>
        /// Progress text that is reset when a collection starts and updated with the title of each
        /// list or site being processed.
        /// </summary>
        public static string taskStatus = "Processing...";
        static string rptList = string.Empty;
        string filterText = string.Empty;
        /// <summary>
        /// Name of the table that WritetoDatabase inserts into. It must hold the inventory table's
        /// name before any row is written, because every INSERT is built from it. It may already
        /// carry brackets, since doubled brackets are collapsed afterwards.
        /// </summary>
        static string masterTableName = string.Empty;
        static string reportsite = string.Empty;
        /// <summary>
        /// These three hold the Report Scope, Report List and Report Site of the newest stored
        /// session. They are set to empty strings when the table has no rows.
        /// </summary>
        private static string lastReportScope = string.Empty;
        private static string lastReportList = string.Empty;
        private static string lastReportSite = string.Empty;
        /// <summary>
        /// Decides how the first createtable call numbers the session. In schedule mode the number
        /// comes from the stored maximum; otherwise the in-memory counter is incremented.
        /// </summary>
        bool scheduleMode = false;
        /// <summary>
        /// Entry point: it stores the per-run settings, resolves the database connection from the
        /// settings XML and dispatches on inventoryScope. It returns the table produced by the
        /// chosen collector, or an empty table when the scope matches none of the three cases or
        /// when an exception occurs.
        /// </summary>
        public DataTable GetInventoryCollection(ClientContext context, InventoryEnum inventoryScope, MainWindow.ReportScope reportScope, string listName, string reportSite, string SPuserName, bool generate, string filterText, string tenantName, bool scheduleMode)
        {
            DataTable inputTable = new DataTable();
            try
            {
                DatabaseSettings settings = new DatabaseSettings();
                // These are stored on the instance before collection starts because the
                // createtable methods and the query methods read them later instead of taking them
                // as parameters.
                this.scheduleMode = scheduleMode;
                this.filterText = filterText;

                // Reset so that status text left over from an earlier run is not shown while this
                // run starts.
                taskStatus = "Processing...";
                string strLoc = getLogFOlder();
                userNAme = SPuserName;

                // The server settings file sits in a fixed subfolder of the data folder that
                // getLogFOlder resolves.
                string fileName = String.Format(@"{0}\{1}\{2}.XML", strLoc, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

                string hostname = string.Empty;
                string username = string.Empty;
                string password = string.Empty;
                short authenticationMode = 0;
                short connectionType = 0;
                // The enum name is stored first and then replaced by its display form.
                // ConvertReportScopeToNormal reads the static field, so the order of these two
                // lines matters. Example: Specificlistonly becomes Specific List Only.
                reportscope = reportScope.ToString();
                reportscope = ConvertReportScopeToNormal();
                //Read Configuration Settings from XML
                rptList = listName;
                reportsite = reportSite;
                // Returns the connection as a plain object. Later code picks the provider by
                // testing the lowercased ToString of this object for oledbconnection or
                // sqlconnection, and treats anything else as SQLite.
                object testConn = settings.GetSqlServerSettingsFromXML(fileName, ref authenticationMode, ref hostname, ref username, ref password, ref connectionType, tenantName);

                if (inventoryScope==InventoryEnum.listinventory)
                {
                    // The collector gets the table by ref and also returns it, and the returned
                    // value is the one kept.
                    inputTable = GetListInventoryCollection(context, testConn, ref inputTable, reportScope, listName, generate);
                }
                else if (inventoryScope == InventoryEnum.listiteminventory)
                {
                    inputTable = GetListItemInventoryCollection(context, testConn, ref inputTable, reportScope, listName, generate);
                }
                else if (inventoryScope == InventoryEnum.siteinventory)
                {
                    inputTable = GetSiteInventoryCollection(context, testConn, ref inputTable, reportScope, generate);
                }
            }
            catch (Exception general1)
            {
                // Failures are logged and not rethrown, so the caller cannot tell a failed run
                // from an empty result.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "GetInventoryCollection", general1.Message);
            }

            return inputTable;
        }
        /// <summary>
        /// Resolves and creates the data folder. A Location element inside an AppdataFolder element
        /// of settings.xml in the shared config folder takes precedence. Without settings.xml, a
        /// fixed subfolder of the common documents folder is used. An empty string is returned when
        /// the folder cannot be determined or created.
        /// </summary>
        public static string getLogFOlder()
        {
            string str = string.Empty;
            try
            {
                // The config folder under CommonApplicationData is created on first use, so the
                // settings.xml check below never fails on a missing directory.
                string folderlocSettings = String.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!System.IO.Directory.Exists(folderlocSettings))
                {
                    System.IO.Directory.CreateDirectory(folderlocSettings);
                }
                string appdatalocfile = string.Format(@"{0}\settings.xml", folderlocSettings);
                if (!System.IO.File.Exists(appdatalocfile))
                {
                    str = String.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Every AppdataFolder element is visited and each one overwrites str, so the
                    // last Location in the document wins.
                    XDocument xmldoc = XDocument.Load(appdatalocfile);
                    foreach (XElement xelem in xmldoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // An AppdataFolder element without a Location child throws a
                            // NullReferenceException here. It is logged, and str keeps the value
                            // from the element before it.
                            str = xelem.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                // When settings.xml exists but has no usable Location, str is still empty.
                // Directory.Exists returns false, CreateDirectory throws ArgumentException, the
                // outer catch logs it and the method returns an empty string.
                if (!System.IO.Directory.Exists(str))
                {
                    System.IO.Directory.CreateDirectory(str);
                }
            }
            catch (Exception general)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", general.Message);
            }
            return str;
        }

        /// <summary>
        /// Builds one inventory row for a SharePoint list and writes it straight away. The list's
        /// Title, DefaultViewUrl, Description, Created, LastItemModifiedDate, BaseTemplate,
        /// BaseType, ItemCount and Fields must already be loaded on the context, or reading them
        /// throws and the row is skipped with only a log entry.
        /// </summary>
        private void AddListsRecordstoTable(ClientContext _context, Microsoft.SharePoint.Client.List tLists, ref DataTable inputTable, object connection)
        {
            try
            {
                // A cancelled run returns without touching the table, so any remaining lists are
                // skipped quietly.
                if (!taskCancelled)
                {

                    taskStatus = String.Format("Processing {0}...", tLists.Title);
                    double listsize = ds.GetListSize(tLists, _context, taskCancelled);
                    DataRow dr = inputTable.NewRow();
                    dr["List Title"] = tLists.Title;
                    dr["List URL"] = tLists.DefaultViewUrl;
                    dr["Description"] = tLists.Description;
                    // The date is formatted as invariant MM/dd/yyyy HH:mm:ss local time and then
                    // parsed again by ConvertValueToDbType, which returns it as yyyy-MM-dd
                    // HH:mm:ss text. That form is both database-friendly and sortable.
                    dr["Created Date"] = ConvertValueToDbType((tLists.Created).ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    dr["Modified Date"] = ConvertValueToDbType((tLists.LastItemModifiedDate).ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    // The integer template id is cast to the ListTemplateType enum, so a known id
                    // is stored as its enum name. An id with no enum member stays a plain number.
                    dr["List Template"] = (ListTemplateType)(tLists.BaseTemplate);
                    dr["Base Type"] = tLists.BaseType;
                    // ConvertValueToDbType removes commas and periods before Int32.Parse. With a
                    // culture whose ToString adds a thousands separator, 1,234 still becomes 1234.
                    dr["Number Of List Items"] = ConvertValueToDbType(tLists.ItemCount.ToString(), "System.Int32");
                    dr["Number Of Columns"] = ConvertValueToDbType(tLists.Fields.Count.ToString(), "System.Int32");
                    dr["Current Date"] = ConvertValueToDbType(collectionTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    // Written as sessionNumber + 1 because the createtable methods load the last
                    // stored index into sessionNumber rather than the next one.
                    dr["Session Index"] = sessionNumber + 1;
                    dr["Context Login"] = userNAme;
                    dr["Requested User"] = Environment.UserDomainName + "\\" + Environment.UserName;
                    // Calling the normalizer again gives the same text as the one stored at the
                    // start, because display strings map to themselves.
                    dr["Report Scope"] = ConvertReportScopeToNormal();
                    dr["Report List"] = rptList;
                    // The size is parsed as Single and returned as text, so the row holds a string
                    // such as 12.5 rather than a float.
                    dr["Size"] = ConvertValueToDbType(listsize.ToString(), "System.Single");
                    dr["Report Site"] = reportsite;
                    // The row is added, written and then cleared, so the table never holds more
                    // than one row between calls. Every row in dt is sent by WritetoDatabase, and
                    // skipping the clear would insert earlier rows again on the next call.
                    inputTable.Rows.Add(dr);
                    WritetoDatabase(connection, inputTable);
                    inputTable.Rows.Clear();
                }
            }
            catch (Exception general)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listdatacollection", general.Message);
            }
        }
       
        /// <summary>
        /// Turns a value's text into something that can go into a SQL literal for the given .NET
        /// type name. Null input becomes the matching SqlTypes Null value, whose ToString is Null,
        /// or TimeSpan.Zero for TimeSpan. Numbers and booleans come back as typed values, while
        /// strings, bytes, Guids and TimeSpans come back wrapped in single quotes. If parsing
        /// fails, the exception is logged and the quote-escaped input string is returned unchanged.
        /// </summary>
        private object ConvertValueToDbType(string OriginalDataValue, string columnDataType)
        {
            // Single quotes are doubled before any type handling, so a value such as O'Neil
            // becomes 'O''Neil' in the default branch.
            try { if (OriginalDataValue != null && OriginalDataValue.Contains("'")) OriginalDataValue = OriginalDataValue.Replace("'", "''"); }
            catch (Exception general) { ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", general.Message); }

            object dbDataValue = OriginalDataValue;
            try
            {
                switch (columnDataType)
                {
                    case "System.Int64":
                        if (OriginalDataValue == null) dbDataValue = SqlInt64.Null;
                        else
                        {
                            // Example: 1,234 becomes 1234 before Int64.Parse. Periods are removed
                            // in the same way.
                            if (OriginalDataValue.Contains(",")) OriginalDataValue = OriginalDataValue.Replace(",", "");
                            if (OriginalDataValue.Contains(".")) OriginalDataValue = OriginalDataValue.Replace(".", "");
                            dbDataValue = Int64.Parse(OriginalDataValue);
                        }
                        break;
                    case "System.Byte[]":
                        if (OriginalDataValue == null) dbDataValue = SqlBytes.Null;
                        else
                        {
                            // The text is turned into ASCII bytes and then hex in quotes. Example:
                            // AB becomes the bytes 0x41 0x42 and then '4142'.
                            dbDataValue = System.Text.Encoding.ASCII.GetBytes(OriginalDataValue);
                            dbDataValue = string.Format("'{0}'", BitConverter.ToString((byte[])dbDataValue).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (OriginalDataValue == null) dbDataValue = SqlBoolean.Null;
                        else
                        {
                            // yes, no, 1 and 0 are mapped to true or false, in any letter case.
                            // Other text goes to Boolean.Parse, which ignores letter case, and
                            // anything it rejects throws and ends in the catch.
                            if (OriginalDataValue.ToLower() == "yes") OriginalDataValue = "true";
                            if (OriginalDataValue.ToLower() == "no") OriginalDataValue = "false";
                            if (OriginalDataValue.ToLower() == "1") OriginalDataValue = "true";
                            if (OriginalDataValue.ToLower() == "0") OriginalDataValue = "false";
                            dbDataValue = Boolean.Parse(OriginalDataValue);
                        }
                        break;
                    case "System.DateTime":
                        if (OriginalDataValue != null)
                        {
                            // The input is parsed with the invariant culture, so MM/dd/yyyy
                            // HH:mm:ss text is read month-first whatever the machine's culture.
                            // The result is yyyy-MM-dd HH:mm:ss without quotes; WritetoDatabase
                            // adds quotes only when the column type falls into the default branch.
                            dbDataValue = Convert.ToDateTime(OriginalDataValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            dbDataValue = string.Format("{0}", dbDataValue);
                        }
                        else dbDataValue = SqlDateTime.Null;
                        break;
                    case "System.DateTimeOffset":
                        if (OriginalDataValue == null) dbDataValue = SqlDateTime.Null;
                        else 
                        { 
                            dbDataValue = Convert.ToDateTime(OriginalDataValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss"); 
                            dbDataValue = string.Format("{0}", dbDataValue); 
                        }
                        break;
                    case "System.Decimal":
                        if (OriginalDataValue == null) dbDataValue = SqlDecimal.Null;
                        else
                        {
                            if (OriginalDataValue.Contains(",")) OriginalDataValue = OriginalDataValue.Replace(",", "");
                            // Commas are removed first and then the value is parsed with the
                            // invariant culture, so the period is the only decimal separator
                            // accepted. Example: 1,234.50 becomes 1234.50.
                            dbDataValue = Decimal.Parse(OriginalDataValue, CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (OriginalDataValue == null) dbDataValue = SqlDouble.Null;
                        else
                        {
                            if (OriginalDataValue.Contains(",")) OriginalDataValue = OriginalDataValue.Replace(",", "");
                            dbDataValue = Double.Parse(OriginalDataValue, CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (OriginalDataValue == null) dbDataValue = SqlInt32.Null;
                        else
                        {
                            if (OriginalDataValue.Contains(",")) OriginalDataValue = OriginalDataValue.Replace(",", "");
                            if (OriginalDataValue.Contains(".")) OriginalDataValue = OriginalDataValue.Replace(".", "");
                            dbDataValue = Int32.Parse(OriginalDataValue);
                        }
                        break;
                    case "System.Single":
                        if (OriginalDataValue == null) dbDataValue = SqlSingle.Null;
                        else
                        {
                            // Single.Parse is given no culture here, so the current culture
                            // decides the decimal separator. The parsed value is turned back into
                            // text.
                            dbDataValue = Single.Parse(OriginalDataValue);
                            dbDataValue = string.Format("{0}", dbDataValue);
                        }
                        break;
                    case "System.Int16":
                        if (OriginalDataValue == null) dbDataValue = SqlInt16.Null;
                        else
                        {
                            if (OriginalDataValue.Contains(",")) OriginalDataValue = OriginalDataValue.Replace(",", "");
                            if (OriginalDataValue.Contains(".")) OriginalDataValue = OriginalDataValue.Replace(".", "");
                            dbDataValue = Int16.Parse(OriginalDataValue);
                        }
                        break;
                    case "System.TimeSpan":
                        // A null TimeSpan becomes TimeSpan.Zero rather than a SQL null, and it is
                        // not quoted, unlike the parsed case below.
                        if (OriginalDataValue == null) dbDataValue = TimeSpan.Zero;
                        else
                        {
                            dbDataValue = TimeSpan.Parse(OriginalDataValue);
                            dbDataValue = string.Format("'{0}'", dbDataValue);
                        }
                        break;
                    case "System.Byte":
                        if (OriginalDataValue == null) dbDataValue = SqlByte.Null;
                        else
                        {
                            dbDataValue = byte.Parse(OriginalDataValue);
                            dbDataValue = string.Format("'{0}'", dbDataValue);
                        }
                        break;
                    case "System.Guid":
                        if (OriginalDataValue == null) dbDataValue = SqlGuid.Null;
                        else
                        {
                            dbDataValue = Guid.Parse(OriginalDataValue);
                            dbDataValue = string.Format("'{0}'", dbDataValue);
                        }
                        break;
                    // Any type name not listed above, including System.String, ends up here. The
                    // value is wrapped in single quotes, and the quotes inside it were already
                    // doubled at the start.
                    default:
                        if (OriginalDataValue == null) dbDataValue = SqlString.Null;
                        else
                        {
                            dbDataValue = OriginalDataValue;
                            dbDataValue = string.Format("'{0}'", dbDataValue);
                        }
                        break;
                }
            }
            catch (Exception general) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "ConvertValueToDbType", general.Message); }
            return dbDataValue;
        }
        /// <summary>
        /// Builds and writes one row for a SharePoint web in the same add, write and clear pattern
        /// as the list rows. It also records the storage quota and the percentage used. Those two
        /// values come from the context's site collection, not from the web passed in, so every web
        /// in one run gets the same two numbers.
        /// </summary>
        private void AddSitesRecordstoTable(ClientContext _context, Microsoft.SharePoint.Client.Web site, ref DataTable inputTable, object connection)
        {
            try
            {
                if (!taskCancelled)
                {
                    taskStatus = String.Format("Processing {0}...", site.Title);
                    double Sitesize = ds.getSiteSize(site, _context, taskCancelled);
                    // Rounded to four decimal places before it is turned into text. Example:
                    // 12.345678 becomes 12.3457.
                    Sitesize = Math.Round(Sitesize, 4);
                    DataRow dr = inputTable.NewRow();
                    dr["Site Title"] = site.Title;
                    dr["Site Url"] = site.Url;
                    dr["Created Date"] = ConvertValueToDbType(site.Created.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    dr["Modified Date"] = ConvertValueToDbType(site.LastItemModifiedDate.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    dr["Number Of Columns"] = ConvertValueToDbType(site.Fields.Count.ToString(), "System.Int32");
                    dr["Number Of Subwebs"] = ConvertValueToDbType(site.Webs.Count.ToString(), "System.Int32");
                    dr["Number Of Lists"] = ConvertValueToDbType(site.Lists.Count.ToString(), "System.Int32");
                    dr["Number Of Groups"] = ConvertValueToDbType(site.SiteGroups.Count.ToString(), "System.Int32");
                    dr["Number Of Contenttypes"] = ConvertValueToDbType(site.ContentTypes.Count.ToString(), "System.Int32");
                    dr["Current Date"] = ConvertValueToDbType(collectionTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    dr["Session Index"] = sessionNumber + 1;
                    dr["Context Login"] = userNAme;
                    dr["Requested User"] = Environment.UserDomainName + "\\" + Environment.UserName;
                    dr["Report Scope"] = ConvertReportScopeToNormal();
                    // Site rows have no list, so Report List is always an empty string here.
                    dr["Report List"] = "";
                    dr["Size"] = ConvertValueToDbType(Sitesize.ToString(), "System.Single");
                    dr["Report Site"] = reportsite;
                    double storageQuota = 0;
                    double percentUsed = 0;
                    try
                    {
                        // Storage is divided by 1,000,000 and then by the fraction of quota used,
                        // which gives the total quota in the same unit. Example: a Storage of
                        // 500,000,000 with StoragePercentageUsed of 0.05 gives 500 / 0.05 = 10000.
                        storageQuota = Math.Round((double.Parse(_context.Site.Usage.Storage.ToString()) / 1000000) / _context.Site.Usage.StoragePercentageUsed, 4);
                        // The fraction is turned into a percentage. Example: 0.05 becomes 5.
                        percentUsed = Math.Round(_context.Site.Usage.StoragePercentageUsed * 100, 4);
                        dr["Storage Quota"] = ConvertValueToDbType(storageQuota.ToString(), "System.Single");
                        dr["Percent Used"] = ConvertValueToDbType(percentUsed.ToString(), "System.Single");
                    }
                    catch(Exception generalexception) 
                    { 
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "sitedatacollection_storage", generalexception.Message); 
                        // When the usage figures cannot be read, both columns get 0, so the row is
                        // still written instead of being dropped.
                        dr["Storage Quota"] = 0; 
                        dr["Percent Used"] = 0; 
                    }
                    inputTable.Rows.Add(dr);
                    WritetoDatabase(connection, inputTable);
                    inputTable.Rows.Clear();
                }
            }
            catch (Exception general)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "sitedatacollection", general.Message);
            }
        }
        /// <summary>
        /// Prepares the list inventory table for the active provider, then loads the session
        /// number, the newest collection date and the last session's scope, list and site from it.
        /// firstrun controls how sessionNumber is set. Every step logs its own failure and lets the
        /// remaining steps run.
        /// </summary>
        private void createtablewithRecords(object mastercon, bool firstrun)
        {
            try
            {
                // The provider is chosen from the connection object's type name. For example,
                // System.Data.OleDb.OleDbConnection contains oledbconnection once lowercased.
                if (mastercon.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection cone = (OleDbConnection)mastercon;
                    // The fourth restriction limits the schema query to user tables. Column index
                    // 2 of each returned row is TABLE_NAME.
                    string[] restrictions = { null, null, null, "TABLE" };
                    var tables = cone.GetSchema("Tables", restrictions);
                    List<string> tablenames = new List<string>();
                    foreach (DataRow dr in tables.Rows)
                    {
                        try
                        {
                            tablenames.Add(dr.ItemArray[2].ToString());
                        }
                        catch (Exception generalenception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", generalenception.Message); }
                    }

                    // The table is created only when its name is missing from the schema list,
                    // because this OLE DB path runs a plain CREATE TABLE without an existence
                    // check.
                    if (!tablenames.Contains("Inventory_ListInventory_2"))
                    { string newtblcreate = "CREATE TABLE [Inventory_ListInventory_2] ([List Title] LONGTEXT, [List URL] LONGTEXT, [Description] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [List Template] LONGTEXT, [Base Type] LONGTEXT, [Number Of List Items] integer, [Number Of Columns] integer, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Size] float, [Report Site] LONGTEXT)"; using (OleDbCommand cmdcreate2 = new OleDbCommand(newtblcreate, cone)) { cmdcreate2.ExecuteNonQuery(); } }
                    using (OleDbCommand cmdsession = new OleDbCommand("SELECT Max([Session Index]) FROM [Inventory_ListInventory_2]", cone))
                    {
                        // Session numbering works as follows: on the first run in schedule mode
                        // the stored maximum is loaded; on the first run interactively the
                        // in-memory counter is incremented; on later runs the stored maximum is
                        // loaded again. An empty table returns DBNull, the int cast throws, and
                        // sessionNumber keeps its old value.
                        try { if (firstrun) { if (scheduleMode) { sessionNumber = (int)cmdsession.ExecuteScalar(); } else { sessionNumber = sessionNumber + 1; } } else { sessionNumber = (int)cmdsession.ExecuteScalar(); } }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate - sessionindex", generalexception.Message); }
                    }
                    using (OleDbCommand cmdcodate = new OleDbCommand("SELECT Max([Current Date]) FROM [Inventory_ListInventory_2]", cone))
                    {
                        // This gets the newest stored collection time. An empty table returns
                        // DBNull, the cast fails, and the failure is logged.
                        try { maxDateQueryRun = (DateTime)cmdcodate.ExecuteScalar(); }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate - maxdate", generalexception.Message); }
                    }
                    DataTable controltable = new DataTable();
                    // Gets the scope, list and site recorded by the newest session. Only the first
                    // returned row is used, and CommandTimeout 0 means the query never times out.
                    OleDbDataAdapter adaper1 = new OleDbDataAdapter(new OleDbCommand(String.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'Session Index' FROM {0})", "[Inventory_ListInventory_2]"), cone) {  CommandTimeout=0 });
                    adaper1.Fill(controltable);
                    adaper1.Dispose();
                    // When the table has no rows, all three values are cleared so that nothing is
                    // left over from another table or an earlier run.
                    if (controltable.Rows.Count > 0)
                    {
                        lastReportScope = controltable.Rows[0][0].ToString();
                        lastReportList = controltable.Rows[0][1].ToString();
                        lastReportSite = controltable.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (mastercon.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection cone = (SqlConnection)mastercon;
                    // On SQL Server the existence check is done against sysobjects inside the
                    // statement, so running it again on an existing table does nothing.
                    string tblcmd2 = "If not exists (select name from sysobjects where name = 'Inventory_ListInventory_2') CREATE TABLE Inventory_ListInventory_2" +
                             "([List Title] nvarchar(max)," +
                              "[List URL] nvarchar(max)," +
                              "[Description] nvarchar(max),[Created Date] datetime, [Modified Date] datetime, [List Template] nvarchar(max), [Base Type] nvarchar(max), [Number Of List Items] int, [Number Of Columns] int, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Size] float, [Report Site] nvarchar(max))";
                    using (SqlCommand cmdcreate2 = new SqlCommand(tblcmd2, cone)) { cmdcreate2.ExecuteNonQuery(); }
                    // Same session rule as the OLE DB branch, but the queries name the table with
                    // the dbo schema.
                    using (SqlCommand cmdsession = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Inventory_ListInventory_2]", cone))
                    { 
                        try 
                        { 
                            if (firstrun) 
                            { 
                                if (scheduleMode) 
                                { sessionNumber = (int)cmdsession.ExecuteScalar(); } 
                                else { sessionNumber = sessionNumber + 1; } 
                            } 
                            else { sessionNumber = (int)cmdsession.ExecuteScalar(); } 
                        }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate - sessionindex", generalexception.Message); }
                    }
                    using (SqlCommand cmdcodate = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Inventory_ListInventory_2]", cone))
                    {
                        try { maxDateQueryRun = (DateTime)cmdcodate.ExecuteScalar(); }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate - maxdate", generalexception.Message); }
                    }
                    DataTable scontroltable = new DataTable();
                    SqlDataAdapter adaper1 = new SqlDataAdapter(new SqlCommand(String.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Inventory_ListInventory_2]"), cone) {  CommandTimeout=0 });
                    adaper1.Fill(scontroltable);
                    adaper1.Dispose();
                    if (scontroltable.Rows.Count > 0)
                    {
                        lastReportScope = scontroltable.Rows[0][0].ToString();
                        lastReportList = scontroltable.Rows[0][1].ToString();
                        lastReportSite = scontroltable.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else
                {
                    // Any connection that is neither OLE DB nor SQL Server is cast to
                    // SQLiteConnection. Another type throws InvalidCastException, which only the
                    // outer catch logs.
                    SQLiteConnection cone = (SQLiteConnection)mastercon;
                    // SQLite supports CREATE TABLE IF NOT EXISTS, so no schema lookup is needed
                    // before creating the table.
                    string tblcmd2 = "CREATE TABLE If not exists Inventory_ListInventory_2" +
                              "([List Title] nvarchar," +
                              "[List URL] nvarchar," +
                              "[Description] nvarchar,[Created Date] datetime, [Modified Date] datetime, [List Template] nvarchar, [Base Type] nvarchar, [Number Of List Items] int, [Number Of Columns] int, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Size] float, [Report Site] nvarchar)";
                    using (SQLiteCommand cmdcreate2 = new SQLiteCommand(tblcmd2, cone)) { cmdcreate2.ExecuteNonQuery(); }
                    using (SQLiteCommand cmdsession = new SQLiteCommand("SELECT Max([Session Index]) FROM [Inventory_ListInventory_2]", cone))
                    {
                        // The scalar is parsed from its text form rather than cast, because SQLite
                        // does not return it as an int. On an empty table the DBNull text is
                        // empty, int.Parse throws, and sessionNumber is left unchanged.
                        try { if (firstrun) { if (scheduleMode) { sessionNumber = int.Parse(cmdsession.ExecuteScalar().ToString()); } else { sessionNumber = sessionNumber + 1; } } else { sessionNumber = int.Parse(cmdsession.ExecuteScalar().ToString()); } }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "listinventorytablecreate - sessionindex", generalexception.Message); }
                    }
                    using (SQLiteCommand cmdcodate = new SQLiteCommand("SELECT Max([Current Date]) FROM [Inventory_ListInventory_2]", cone))
                    {
                        // SQLite keeps the date as text, so it is parsed back with DateTime.Parse
                        // using the current culture.
                        try { maxDateQueryRun = DateTime.Parse(cmdcodate.ExecuteScalar().ToString()); }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "listinventorytablecreate - maxdate", generalexception.Message); }
                    }
                    DataTable controlTable = new DataTable();
                    SQLiteDataAdapter adaper1 = new SQLiteDataAdapter(new SQLiteCommand(String.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Inventory_ListInventory_2]"), cone) { CommandTimeout = 0 });
                    adaper1.Fill(controlTable);
                    adaper1.Dispose();
                    if (controlTable.Rows.Count > 0)
                    {
                        lastReportScope = controlTable.Rows[0][0].ToString();
                        lastReportList = controlTable.Rows[0][1].ToString();
                        lastReportSite = controlTable.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Copies this instance's collection time to ReportViewer's static collectionTime.
                // It runs after whichever branch ran, but not when an exception reached the outer
                // catch.
                ReportViewer.collectionTime = collectionTime;
            }
            catch (Exception general) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listinventorytablecreate", general.Message); }
        }
        /// <summary>
        /// Same preparation as createtablewithRecords, but for the list item inventory table and
        /// its columns. It shares the same session numbering, maximum-date lookup and last scope,
        /// list and site lookup.
        /// </summary>
        private void createtablewithitemsRecords(object mastercon, bool firstrun)
        {
            try
            {
                if (mastercon.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection cone = (OleDbConnection)mastercon;
                    string[] restrictions = { null, null, null, "TABLE" };
                    var tables = cone.GetSchema("Tables", restrictions);
                    List<string> tablenames = new List<string>();
                    foreach (DataRow dr in tables.Rows)
                    {
                        try
                        {
                            // A schema row whose name cannot be read is skipped without being
                            // logged, unlike in the list-table version.
                            tablenames.Add(dr.ItemArray[2].ToString());
                        }
                        catch { }
                    }

                    // The item table adds item id, title, author, editor, file directory, file
                    // type and version to the common session and report columns.
                    if (!tablenames.Contains("Inventory_ListItemInventory_2"))
                    { string newtblcreate = "CREATE TABLE [Inventory_ListItemInventory_2] ([List Name] LONGTEXT, [List Item Url] LONGTEXT, [List Item Id] integer, [List Item Title] LONGTEXT, [Author] LONGTEXT, [Created Date] datetime, [Editor] LONGTEXT, [Modified Date] datetime, [File Directory] LONGTEXT, [File Type] LONGTEXT, [Version] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Size] float, [Report Site] LONGTEXT)"; using (OleDbCommand cmdcreate2 = new OleDbCommand(newtblcreate, cone)) { cmdcreate2.ExecuteNonQuery(); } }
                    using (OleDbCommand cmdsession = new OleDbCommand("SELECT Max([Session Index]) FROM [Inventory_ListItemInventory_2]", cone))
                    {
                        // This uses the same first-run and schedule-mode rule as the list table.
                        // An empty table leaves sessionNumber as it was.
                        try { if (firstrun) { if (scheduleMode) { sessionNumber = (int)cmdsession.ExecuteScalar(); } else { sessionNumber = sessionNumber + 1; } } else { sessionNumber = (int)cmdsession.ExecuteScalar(); } }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "listiteminventorytablecreate - sessionindex", generalexception.Message); }
                    }
                    using (OleDbCommand cmdcodate = new OleDbCommand("SELECT Max([Current Date]) FROM [Inventory_ListItemInventory_2]", cone))
                    {
                        try { maxDateQueryRun = (DateTime)cmdcodate.ExecuteScalar(); }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "listiteminventorytablecreate - maxdate", generalexception.Message); }
                    }
                    DataTable controltable = new DataTable();
                    OleDbDataAdapter adaper1 = new OleDbDataAdapter(new OleDbCommand(String.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Inventory_ListItemInventory_2]"), cone) {  CommandTimeout=0 });
                    adaper1.Fill(controltable);
                    adaper1.Dispose();
                    if (controltable.Rows.Count > 0)
                    {
                        lastReportScope = controltable.Rows[0][0].ToString();
                        lastReportList = controltable.Rows[0][1].ToString();
                        lastReportSite = controltable.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (mastercon.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection cone = (SqlConnection)mastercon;
                    // The sysobjects check makes repeated runs leave an existing SQL Server table
                    // in place.
                    string tblcmd2 = "If not exists (select name from sysobjects where name = 'Inventory_ListItemInventory_2') CREATE TABLE Inventory_ListItemInventory_2" +
                             "([List Name] nvarchar(max)," +
                              "[List Item Url] nvarchar(max)," +
                              "[List Item Id] int,[List Item Title] nvarchar(max),[Author] nvarchar(max),[Created Date] datetime, [Editor] nvarchar(max), [Modified Date] datetime, [File Directory] nvarchar(max), [File Type] nvarchar(max), [Version] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Size] float, [Report Site] nvarchar(max))";
                    using (SqlCommand cmdcreate2 = new SqlCommand(tblcmd2, cone)) { cmdcreate2.ExecuteNonQuery(); }
                    using (SqlCommand cmdsession = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Inventory_ListItemInventory_2]", cone))
                    {
                        try { if (firstrun) { if (scheduleMode) { sessionNumber = (int)cmdsession.ExecuteScalar(); } else { sessionNumber = sessionNumber + 1; } } else { sessionNumber = (int)cmdsession.ExecuteScalar(); } }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "listiteminventorytablecreate - sessionindex", generalexception.Message); }
                    }
                    using (SqlCommand cmdcodate = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Inventory_ListItemInventory_2]", cone))
                    {
                        try { maxDateQueryRun = (DateTime)cmdcodate.ExecuteScalar(); }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "listiteminventorytablecreate - maxdate", generalexception.Message); }
                    }
                    DataTable scontroltable = new DataTable();
                    SqlDataAdapter adaper1 = new SqlDataAdapter(new SqlCommand(String.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Inventory_ListItemInventory_2]"), cone) {  CommandTimeout=0 });
                    adaper1.Fill(scontroltable);
                    adaper1.Dispose();
                    if (scontroltable.Rows.Count > 0)
                    {
                        lastReportScope = scontroltable.Rows[0][0].ToString();
                        lastReportList = scontroltable.Rows[0][1].ToString();
                        lastReportSite = scontroltable.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else
                {
                    SQLiteConnection cone = (SQLiteConnection)mastercon;
                    // The SQLite table is created only if it does not exist. nvarchar and datetime
                    // are accepted here as declared types.
                    string tblcmd2 = "CREATE TABLE If not exists Inventory_ListItemInventory_2" +
                              "([List Name] nvarchar," +
                              "[List Item Url] nvarchar," +
                              "[List Item Id] int,[List Item Title] nvarchar,[Author] nvarchar,[Created Date] datetime, [Editor] nvarchar, [Modified Date] datetime, [File Directory] nvarchar, [File Type] nvarchar, [Version] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Size] float, [Report Site] nvarchar)";
                    using (SQLiteCommand cmdcreate2 = new SQLiteCommand(tblcmd2, cone)) { cmdcreate2.ExecuteNonQuery(); }
                    using (SQLiteCommand cmdsession = new SQLiteCommand("SELECT Max([Session Index]) FROM [Inventory_ListItemInventory_2]", cone))
                    {
                        // The text form is parsed because SQLite does not hand the value back as
                        // an int, and an empty table causes a logged FormatException.
                        try { if (firstrun) { if (scheduleMode) { sessionNumber = int.Parse(cmdsession.ExecuteScalar().ToString()); } else { sessionNumber = sessionNumber + 1; } } else { sessionNumber = int.Parse(cmdsession.ExecuteScalar().ToString()); } }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "listiteminventorytablecreate - sessionindex", generalexception.Message); }
                    }
                    using (SQLiteCommand cmdcodate = new SQLiteCommand("SELECT Max([Current Date]) FROM [Inventory_ListItemInventory_2]", cone))
                    {
                        try { maxDateQueryRun = DateTime.Parse(cmdcodate.ExecuteScalar().ToString()); }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "listiteminventorytablecreate - maxdate", generalexception.Message); }
                    }
                    DataTable controlTable = new DataTable();
                    SQLiteDataAdapter adaper1 = new SQLiteDataAdapter(new SQLiteCommand(String.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Inventory_ListItemInventory_2]"), cone) { CommandTimeout = 0 });
                    adaper1.Fill(controlTable);
                    adaper1.Dispose();
                    if (controlTable.Rows.Count > 0)
                    {
                        lastReportScope = controlTable.Rows[0][0].ToString();
                        lastReportList = controlTable.Rows[0][1].ToString();
                        lastReportSite = controlTable.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Copies the collection time to the viewer's static field once the table has been
                // prepared.
                ReportViewer.collectionTime = collectionTime;
            }
            catch (Exception general) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "listiteminventorytablecreate", general.Message); }
        }
        /// <summary>
        /// Same preparation for the site inventory table, which alone has the Storage Quota and
        /// Percent Used columns that AddSitesRecordstoTable fills.
        /// </summary>
        private void createtablewithsitesRecords(object mastercon, bool firstrun)
        {
            try
            {
                if (mastercon.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection cone = (OleDbConnection)mastercon;
                    string[] restrictions = { null, null, null, "TABLE" };
                    var tables = cone.GetSchema("Tables", restrictions);
                    List<string> tablenames = new List<string>();
                    foreach (DataRow dr in tables.Rows)
                    {
                        try
                        {
                            tablenames.Add(dr.ItemArray[2].ToString());
                        }
                        catch { }
                    }

                    // The site table's columns must match the names that AddSitesRecordstoTable
                    // writes, because the INSERT names its columns from the DataTable.
                    if (!tablenames.Contains("Inventory_SiteInventory_2"))
                    { string newtblcreate = "CREATE TABLE [Inventory_SiteInventory_2] ([Site Title] LONGTEXT, [Site Url] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Description] LONGTEXT, [Number Of Columns] integer, [Number Of Subwebs] integer, [Number Of Lists] integer, [Number Of Groups] integer, [Number Of Contenttypes] integer, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Size] float, [Storage Quota] float, [Percent Used] float, [Report Site] LONGTEXT)"; using (OleDbCommand cmdcreate2 = new OleDbCommand(newtblcreate, cone)) { cmdcreate2.ExecuteNonQuery(); } }
                    using (OleDbCommand cmdsession = new OleDbCommand("SELECT Max([Session Index]) FROM [Inventory_SiteInventory_2]", cone))
                    {
                        // Same numbering rule again, so all three inventory tables keep separate
                        // maxima but share the one static counter.
                        try { if (firstrun) { if (scheduleMode) { sessionNumber = (int)cmdsession.ExecuteScalar(); } else { sessionNumber = sessionNumber + 1; } } else { sessionNumber = (int)cmdsession.ExecuteScalar(); } }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "siteinventorytablecreate - sessionindex", generalexception.Message); }
                    }
                    using (OleDbCommand cmdcodate = new OleDbCommand("SELECT Max([Current Date]) FROM [Inventory_SiteInventory_2]", cone))
                    {
                        try { maxDateQueryRun = (DateTime)cmdcodate.ExecuteScalar(); }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "siteinventorytablecreate - maxdate", generalexception.Message); }
                    }
                    DataTable controltable = new DataTable();
                    OleDbDataAdapter adaper1 = new OleDbDataAdapter(new OleDbCommand(String.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Inventory_SiteInventory_2]"), cone) { CommandTimeout = 0 });
                    adaper1.Fill(controltable);
                    adaper1.Dispose();
                    if (controltable.Rows.Count > 0)
                    {
                        lastReportScope = controltable.Rows[0][0].ToString();
                        lastReportList = controltable.Rows[0][1].ToString();
                        lastReportSite = controltable.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (mastercon.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection cone = (SqlConnection)mastercon;
                    // The existence check keeps the SQL Server table from being created a second
                    // time.
                    string tblcmd2 = "If not exists (select name from sysobjects where name = 'Inventory_SiteInventory_2') CREATE TABLE Inventory_SiteInventory_2" +
                             "([Site Title] nvarchar(max)," +
                              "[Site Url] nvarchar(max)," +
                              "[Created Date] datetime,"+
                              "[Modified Date] datetime,"+
                              "[Description] nvarchar(max),[Number Of Columns] int, [Number Of Subwebs] int, [Number Of Lists] int, [Number Of Groups] int, [Number Of Contenttypes] int, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Size] float, [Storage Quota] float, [Percent Used] float, [Report Site] nvarchar(max))";
                    using (SqlCommand cmdcreate2 = new SqlCommand(tblcmd2, cone)) { cmdcreate2.ExecuteNonQuery(); }
                    using (SqlCommand cmdsession = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Inventory_SiteInventory_2]", cone))
                    {
                        try { if (firstrun) { if (scheduleMode) { sessionNumber = (int)cmdsession.ExecuteScalar(); } else { sessionNumber = sessionNumber + 1; } } else { sessionNumber = (int)cmdsession.ExecuteScalar(); } }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "siteinventorytablecreate - sessionindex", generalexception.Message); }
                    }
                    using (SqlCommand cmdcodate = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Inventory_SiteInventory_2]", cone))
                    {
                        try { maxDateQueryRun = (DateTime)cmdcodate.ExecuteScalar(); }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "siteinventorytablecreate - maxdate", generalexception.Message); }
                    }
                    DataTable scontroltable = new DataTable();
                    SqlDataAdapter adaper1 = new SqlDataAdapter(new SqlCommand(String.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Inventory_SiteInventory_2]"), cone) { CommandTimeout = 0 });
                    adaper1.Fill(scontroltable);
                    adaper1.Dispose();
                    if (scontroltable.Rows.Count > 0)
                    {
                        lastReportScope = scontroltable.Rows[0][0].ToString();
                        lastReportList = scontroltable.Rows[0][1].ToString();
                        lastReportSite = scontroltable.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else
                {
                    SQLiteConnection cone = (SQLiteConnection)mastercon;
                    // IF NOT EXISTS makes the SQLite create statement do nothing once the table
                    // exists.
                    string tblcmd2 = "CREATE TABLE If not exists Inventory_SiteInventory_2" +
                              "([Site Title] nvarchar," +
                              "[Site Url] nvarchar," +
                              "[Created Date] datetime," +
                              "[Modified Date] datetime," +
                              "[Description] nvarchar,[Number Of Columns] int, [Number Of Subwebs] int, [Number Of Lists] int, [Number Of Groups] int, [Number Of Contenttypes] int, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Size] float, [Storage Quota] float, [Percent Used] float, [Report Site] nvarchar)";
                    using (SQLiteCommand cmdcreate2 = new SQLiteCommand(tblcmd2, cone)) { cmdcreate2.ExecuteNonQuery(); }
                    using (SQLiteCommand cmdsession = new SQLiteCommand("SELECT Max([Session Index]) FROM [Inventory_SiteInventory_2]", cone))
                    {
                        // Text parse of the scalar, for the same SQLite reason as in the other two
                        // tables.
                        try { if (firstrun) { if (scheduleMode) { sessionNumber = int.Parse(cmdsession.ExecuteScalar().ToString()); } else { sessionNumber = sessionNumber + 1; } } else { sessionNumber = int.Parse(cmdsession.ExecuteScalar().ToString()); } }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "siteinventorytablecreate - sessionindex", generalexception.Message); }
                    }
                    using (SQLiteCommand cmdcodate = new SQLiteCommand("SELECT Max([Current Date]) FROM [Inventory_SiteInventory_2]", cone))
                    {
                        try { maxDateQueryRun = DateTime.Parse(cmdcodate.ExecuteScalar().ToString()); }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "siteinventorytablecreate - maxdate", generalexception.Message); }
                    }
                    DataTable controlTable = new DataTable();
                    SQLiteDataAdapter adaper1 = new SQLiteDataAdapter(new SQLiteCommand(String.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Inventory_SiteInventory_2]"), cone) { CommandTimeout = 0 });
                    adaper1.Fill(controlTable);
                    adaper1.Dispose();
                    if (controlTable.Rows.Count > 0)
                    {
                        lastReportScope = controlTable.Rows[0][0].ToString();
                        lastReportList = controlTable.Rows[0][1].ToString();
                        lastReportSite = controlTable.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Copies the collection time to the viewer's static field after the site table has
                // been prepared.
                ReportViewer.collectionTime = collectionTime;
            }
            catch (Exception general) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "siteinventorytablecreate", general.Message); }
        }


        /// <summary>
        /// Reads rows back from SQL Server and then closes the connection, so the caller must
        /// reopen it before using it again. Any extra filter is appended with AND, and the built
        /// statement and the row count are logged each time.
        /// </summary>
        private DataTable getRecordsFromSql(string strTable, SqlConnection sqlcon, string filterstring)
        {
            DataTable dt1 = new DataTable();
            string strfilter = string.Empty;
            try
            {
                // The filter is expected as a bare condition. Example: [Size] > 1 becomes AND
                // [Size] > 1 in the WHERE clause.
                if (filterstring != "")
                {
                    strfilter = String.Format(" AND {0}", filterstring);
                }
                string cmdtext = string.Empty;
                // The table name must match one of these dbo-qualified strings exactly to be
                // filtered by collection time. Any other name is filtered by session index.
                if (strTable == "[dbo].[Inventory_ListInventory_2]" || strTable == "[dbo].[Inventory_ListItemInventory_2]" || strTable == "[dbo].[Inventory_SiteInventory_2]")
                {
                    // The time is formatted as yyyy-MM-dd HH:mm:ss, the same text
                    // ConvertValueToDbType produced for Current Date when the rows were written by
                    // this instance, so the equality match finds this run's rows.
                    cmdtext = String.Format("SELECT * FROM {0} where [Current Date] = '{1}' {2}", strTable, collectionTime.ToString("yyyy-MM-dd HH:mm:ss"), strfilter);
                }
                else 
                { 
                    // Tables outside the list above are matched on sessionNumber as it stands when
                    // this is called.
                    cmdtext = String.Format("SELECT * FROM {0} where [Session Index] = {1} {2}", strTable, sessionNumber, strfilter); 
                }
                SqlDataAdapter sqladapter = new SqlDataAdapter(new SqlCommand(cmdtext, sqlcon) { CommandTimeout = 0 });
                sqladapter.Fill(dt1);
                // The connection is closed right after the fill, before the adapter is disposed.
                sqlcon.Close();
                sqladapter.Dispose();
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "getRecordsFromSql - diag - cmdtext", cmdtext);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "getRecordsFromSql - diag - recordscount", dt1.Rows.Count);
            }
            catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", generalexception.Message); }
            return dt1;
        }
        /// <summary>
        /// The SQLite counterpart of getRecordsFromSql. It uses bracketed table names without the
        /// dbo schema and also closes the connection when it is done.
        /// </summary>
        private DataTable getRecordsFromSqlite(string strTable, SQLiteConnection sqlcon, string filterstring)
        {
            DataTable dt1 = new DataTable();
            string strfilter = string.Empty;
            try
            {
                if (filterstring != "")
                {
                    strfilter = String.Format(" AND {0}", filterstring);
                }
                string cmdtext = string.Empty;

                if (strTable == "[Inventory_ListInventory_2]" || strTable == "[Inventory_ListItemInventory_2]" || strTable == "[Inventory_SiteInventory_2]")
                {
                    // This relies on Current Date having been stored as yyyy-MM-dd HH:mm:ss text,
                    // because SQLite compares the two values as strings.
                    cmdtext = String.Format("SELECT * FROM {0} where [Current Date] = '{1}' {2}", strTable, collectionTime.ToString("yyyy-MM-dd HH:mm:ss"), strfilter);
                }
                else 
                { 
                    cmdtext = String.Format("SELECT * FROM {0} where [Session Index] = {1} {2}", strTable, sessionNumber, strfilter); 
                }
                SQLiteDataAdapter sqladapter = new SQLiteDataAdapter(new SQLiteCommand(cmdtext, sqlcon) { CommandTimeout = 0 }); 
                sqladapter.Fill(dt1);
                sqlcon.Close();
                sqladapter.Dispose();
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "getRecordsFromSqlite - diag - cmdtext", cmdtext);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ErrorSource, "getRecordsFromSqlite - diag - recordscount", dt1.Rows.Count);
            }
            catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", generalexception.Message); }
            return dt1;
        }
        /// <summary>
        /// Reads OLE DB rows by session index only; it has no collection-time branch. The
        /// connection is closed afterwards, and failures give back an empty table.
        /// </summary>
        private DataTable getRecordsFromMdb(string strTable, OleDbConnection mdbcon, string filterstring)
        {
            DataTable dt1 = new DataTable();
            string strfilter = string.Empty;
            try
            {
                if (filterstring != "")
                {
                    strfilter = String.Format(" AND {0}", filterstring);
                }
                OleDbDataAdapter mdbadapter = new OleDbDataAdapter(new OleDbCommand(String.Format("SELECT * FROM {0} where [Session Index] = {1} {2}", strTable, sessionNumber, strfilter), mdbcon) { CommandTimeout = 0 });
                mdbadapter.Fill(dt1);
                mdbcon.Close();
            }
            catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", generalexception.Message); }
            return dt1;
        }

        /// <summary>
        /// Maps both the compact enum names and the display strings to one display string. Display
        /// text maps to itself, so normalizing twice changes nothing. Unknown input gives Specific
        /// List Only. Example: Connectedsiteonly gives Specified site only.
        /// </summary>
        private string ConvertReportScopeToNormal()
        {
            switch (reportscope)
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
                case "Connectedsiteonly":
                    return "Specified site only";

                case "Specifiedsiteanditssubsite":
                case "Specified site and its subsite":
                case "Connectedsiteanditssubsite":
                    return "Specified site and its subsite";
            }
            return "Specific List Only";
        }

        /// <summary>
        /// Inserts every row of dt into masterTableName using the active provider. SQL Server and
        /// SQLite build literal INSERT text through ConvertValueToDbType, while OLE DB binds
        /// positional parameters. A failing row is logged and skipped, and the remaining rows are
        /// still written.
        /// </summary>
        private void WritetoDatabase(object con, DataTable dt)
        {
            try
            {
                if (con.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection connection = (SqlConnection)con;
                    try
                    {
                        // Empty cell text is turned into null, which makes ConvertValueToDbType
                        // return a SqlTypes Null whose text is Null, so the column gets the SQL
                        // null keyword. If dt's columns are all strings, as LoadColumnsinTable
                        // creates them, every other value is quoted by the default branch.
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                StringBuilder squeryBuilder = new StringBuilder();
                                squeryBuilder.Append(String.Format("INSERT INTO [{0}] ", masterTableName));
                                squeryBuilder.Append("(");
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    try
                                    {

                                        squeryBuilder.Append(String.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception innerexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", innerexception.Message); }
                                }
                                // Removes the comma from the trailing comma and space, leaving the
                                // space. Example: [a], [b],  followed by a space becomes [a], [b]
                                // and then ) is added.
                                squeryBuilder.Remove(squeryBuilder.Length - 2, 1);
                                squeryBuilder.Append(")");
                                squeryBuilder.Append(" VALUES (");
                                foreach (DataColumn dc in dt.Columns)
                                {

                                    var colvalue = dr[dc.ColumnName].ToString();
                                    if (colvalue == "") colvalue = null;
                                    // The conversion is chosen by the DataColumn's .NET type, not
                                    // by the database column type, so a string-typed column
                                    // holding a number is still sent quoted.
                                    var convertedValue = ConvertValueToDbType(colvalue, dc.DataType.FullName);
                                    squeryBuilder.Append(String.Format("{0}, ", convertedValue));
                                }
                                squeryBuilder.Remove(squeryBuilder.Length - 2, 1);
                          
                                string cmdSQL = squeryBuilder.Append(")").ToString();
                                // Collapses doubled brackets that appear when masterTableName is
                                // already bracketed. Example: [[Inventory_SiteInventory_2]]
                                // becomes [Inventory_SiteInventory_2].
                                if (cmdSQL.ToLower().Contains("[[")) cmdSQL = cmdSQL.Replace("[[", "[");
                                if (cmdSQL.ToLower().Contains("]]")) cmdSQL = cmdSQL.Replace("]]", "]");
                                // Each row runs as its own statement with no transaction, so rows
                                // written before a failing row stay written.
                                new SqlCommand(cmdSQL, connection).ExecuteNonQuery();

                            }
                            catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "writetodatabase", generalexception.Message); }
                        }
                    }
                    catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "writetodatabase", generalexception.Message); }
                }
                else if (con.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection connection = (OleDbConnection)con;
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            // Builds the statement with one ? per column. Example: two columns
                            // give INSERT INTO [T] ([a], [b]) VALUES (?, ?). Doubled brackets are
                            // collapsed here as well.
                            OleDbCommand command = new OleDbCommand(String.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", masterTableName, String.Join(", ", dt.Columns.Cast<DataColumn>().Select(dc => String.Format("[{0}]", dc.ColumnName))), String.Join(", ", dt.Columns.Cast<DataColumn>().Select(dc => "?"))).Replace("[[", "[").Replace("]]", "]"), connection);
                            foreach (DataColumn dc in dt.Columns)
                            {
                                // OLE DB matches parameters by position, so they must be added in
                                // the same column order as the placeholders. Empty text is bound
                                // as DBNull, and other values are bound as the objects stored in
                                // the row.
                                command.Parameters.AddWithValue("?", dr[dc.ColumnName].ToString() == "" ? (object)DBNull.Value : dr[dc.ColumnName]);
                            }
                            command.ExecuteNonQuery();
                        }
                        catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "writetodatabase", generalexception.Message); }
                    }
                }
                else
                {
                    // SQLite writes all rows in one transaction with one reused command, and the
                    // transaction is committed after the loop. A row that fails is logged and
                    // skipped without stopping the commit. If BeginTransaction throws, nothing is
                    // written.
                    SQLiteConnection connection = (SQLiteConnection)con;
                    try
                    {
                        SQLiteCommand command = connection.CreateCommand();
                        SQLiteTransaction transaction = connection.BeginTransaction();
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                StringBuilder squeryBuilder = new StringBuilder();
                                squeryBuilder.Append(String.Format("INSERT INTO [{0}] ", masterTableName));
                                squeryBuilder.Append("(");
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    try
                                    {

                                        squeryBuilder.Append(String.Format("[{0}], ", dc.ColumnName));
                                    }
                                    catch (Exception innerexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", innerexception.Message); }
                                }
                                squeryBuilder.Remove(squeryBuilder.Length - 2, 1);
                                squeryBuilder.Append(")");
                                squeryBuilder.Append(" VALUES (");
                                foreach (DataColumn dc in dt.Columns)
                                {

                                    var colvalue = dr[dc.ColumnName].ToString();
                                    if (colvalue == "") colvalue = null;
                                    var convertedValue = ConvertValueToDbType(colvalue, dc.DataType.FullName);
                                    squeryBuilder.Append(String.Format("{0}, ", convertedValue));
                                }
                                squeryBuilder.Remove(squeryBuilder.Length - 2, 1);

                                string cmdSQL = squeryBuilder.Append(")").ToString();
                                // Doubled brackets are collapsed for the same reason as in the SQL
                                // Server branch.
                                if (cmdSQL.ToLower().Contains("[[")) cmdSQL = cmdSQL.Replace("[[", "[");
                                if (cmdSQL.ToLower().Contains("]]")) cmdSQL = cmdSQL.Replace("]]", "]");
                                command.CommandText = cmdSQL;
                                command.ExecuteNonQuery();

                            }
                            catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "writetodatabase", generalexception.Message); }
                        }
                        // Commit runs only after every row has been tried, so rows inserted
                        // successfully become visible together.
                        transaction.Commit();
                        command.Dispose();
                    }
                    catch (Exception generalexception) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "writetodatabase", generalexception.Message); }
                }
            }
            catch (Exception general) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase",general.Message); }
        }
        /// <summary>
        /// Adds one column per name. DataColumnCollection.Add with only a name creates a string
        /// column, which sends every value through ConvertValueToDbType's default branch when rows
        /// are written. A duplicate name throws, and the single try around the loop means no names
        /// after it are added.
        /// </summary>
        private void LoadColumnsinTable(List<string> columnstring, ref DataTable dt)
        {
            try
            {
                foreach (string columnName in columnstring)
                {
                    dt.Columns.Add(columnName);
                }
            }
            catch (Exception general) { ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "LoadColumnsinTable", general.Message); }
        }
    }
}
