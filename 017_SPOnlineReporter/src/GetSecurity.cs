/*
 * Collects SharePoint security reports into a database chosen at run time: an Access file over
 * OleDb, SQL Server, or SQLite. GetSecurityCollection reads the stored database settings, records
 * the requested scope, site and list in fields, and hands off to the collection method for the
 * chosen report kind. Each report kind has a Create…Table method that makes its table if absent,
 * sets the session counter and the latest collection date from that table, and loads the scope,
 * list and site of the last saved session. Data-collection methods then fill a shared DataTable,
 * pass it to WriteToDatabase and clear it, and the GetRecordsFrom… methods read one session back
 * by collection time or session number. Session counters, scope text and the cancel and status
 * flags are static, so every instance and the UI share them.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Data;
using System.Text;
using System.Windows;
using Pelvera.Office;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Globalization;
using Pelvera.Office.Application.Logging;
using System.Data.SQLite;

namespace SPOnlineReporter
{
    public partial class GetSecurity
    {
        #region "private variables"
        /// <summary>
        /// Session number for the user-permission and basic-user-permission tables, kept apart from
        /// sessionIndex. Their Create methods set it, and GetRecordsFromAccessDB reads those two
        /// tables back with it.
        /// </summary>
        int userSessionIndex = 0;
        /// <summary>
        /// Per-web count of lists and direct subwebs that have unique role assignments;
        /// SiteNoUniqueDataCollection resets it to 0 for each web and adds rows only while it stays
        /// 0.
        /// </summary>
        int sessionIndexValue = 0;
        /// <summary>
        /// Copy of the scheduleMode argument. With generate set, every Create method except the two
        /// user-table ones reads the session number from the database when this is true, and adds
        /// one to the static counter when it is false.
        /// </summary>
        bool scheduleModeCurrent = false;
        /// <summary>
        /// Latest [Current Date] found in the table most recently prepared by a Create method; it
        /// keeps its earlier value when that table is empty or the read fails.
        /// </summary>
        private DateTime maxDateOfCollection = DateTime.Now;
        /// <summary>
        /// Login passed in as SPuserName; copied into every row's Context Login column.
        /// </summary>
        string SPUserName = string.Empty;
        /// <summary>
        /// Holds the filterText handed to GetSecurityCollection for the current request.
        /// </summary>
        string permissionCollection = string.Empty;
        /// <summary>
        /// Time stamp shared by every row of this instance's run, fixed when the instance is built.
        /// Rows store it as yyyy-MM-dd HH:mm:ss text, and GetRecordsFromSql and
        /// GetRecordsFromSqlliteDB match on that same text, so it must stay unchanged between
        /// writing and reading a session.
        /// </summary>
        private DateTime datetimeOfCollection = DateTime.Now;
        /// <summary>
        /// Log source name used by the list-no-unique branches and by the diagnostics in the
        /// GetRecordsFrom… methods.
        /// </summary>
        string logname = "SPOnlineReporter_GetSecurity";
        /// <summary>
        /// Shared session counter for every report table except the two user tables. Being static,
        /// it carries over between instances and starts at 0 in a new process; the data-collection
        /// methods here write rows with sessionIndex + 1.
        /// </summary>
        static int sessionIndex = 0;
        /// <summary>
        /// Set from outside to stop a run; the collection loops test it before and between items.
        /// </summary>
        public static bool taskCancelled = false;
        /// <summary>
        /// Progress text for the UI; reset at the start of each request and set to the name of the
        /// item being processed.
        /// </summary>
        public static string taskStatus = "Processing...";
        /// <summary>
        /// lastReportScope, lastReportList and lastReportSite hold the scope, list and site columns
        /// of the newest session in the table a Create method has just prepared, or blanks when
        /// that table has no rows.
        /// </summary>
        static string lastReportScope = string.Empty;
        static string lastReportList = string.Empty;
        /// <summary>
        /// Display form of the requested report scope produced by ConvertValue; the collection
        /// methods pass it through ConvertValue again for each row's Report Scope column.
        /// </summary>
        static string scopeVal = string.Empty;
        /// <summary>
        /// List name from the current request.
        /// </summary>
        static string listnameVal = string.Empty;
        static string lastReportSite = string.Empty;
        /// <summary>
        /// Site from the current request, written to each row's Report Site column.
        /// </summary>
        static string siteVal = string.Empty;
        /// <summary>
        /// Name of the table WriteToDatabase inserts into. It is placed inside square brackets in
        /// the INSERT, so it has to name the table whose columns match the DataTable being written
        /// at that moment.
        /// </summary>
        static string tablenameUserPermissions = string.Empty;
        #endregion

        # region GetSecurityCollection

        /// <summary>
        /// Entry point for one report request. It stores the request values in the fields the
        /// Create and collection methods read, obtains the database connection from the settings
        /// file for tenantName, and calls the collection method that matches securityScope,
        /// returning what that method produced. Any exception is logged and the table created at
        /// the start is returned instead, as it also is for a securityScope with no branch.
        /// userCollection and userOptions reach only the three user-oriented report kinds;
        /// filterText is kept in permissionCollection.
        /// </summary>
        public DataTable GetSecurityCollection(ClientContext context, SecurityEnum securityScope,MainWindow.ReportScope reportScope, string listName, string reportSite, string SPuserName,bool generate, List<string> userCollection, string filterText, List<string> userOptions,string tenantName,bool scheduleMode)
        {
            // Starts with no columns or rows and is passed by ref to the chosen collection method,
            // which builds the report in it.
            DataTable dataReport = new DataTable();
            try
            {
                DatabaseSettings dbsettings = new DatabaseSettings();
                // Has to be set before any Create method runs, since they read it to decide how
                // the session number advances.
                scheduleModeCurrent = scheduleMode;
                // Reset so a status left by an earlier request is not shown during this one.
                taskStatus = "Processing...";
                permissionCollection = filterText;
                //get log folder
                string _logfoldername = GetInventory.getLogFOlder();
                // Path of ServerSettings.XML in a fixed subfolder of the folder returned by
                // GetInventory.getLogFOlder.
                string settingsfile = string.Format("{0}\\{1}\\{2}.XML", _logfoldername, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string serverName = string.Empty;
                // The enum name is stored first and then replaced by ConvertValue's display text:
                // a name of Connectedsiteonly becomes Specified site only, and a name ConvertValue
                // does not know becomes Specific List Only.
                scopeVal = reportScope.ToString();
                scopeVal = ConvertValue();
                // listName is kept in the static field and also passed straight to the collection
                // method below.
                listnameVal = listName;
                siteVal = reportSite;
                SPUserName = SPuserName;
                string userName = string.Empty;
                string password = string.Empty;
                short authenticationMode = 0;
                short dbType = 0;
               
                    // Returns the connection as a plain object; the Create and write methods tell
                    // its kind apart by its type name. The ref arguments receive the stored
                    // settings for tenantName, and dbType is logged right after for diagnosis.
                    object sqlconnection = dbsettings.GetSqlServerSettingsFromXML(settingsfile, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, tenantName);

                   ErrorLog.ActiveErrorLogWriter.WriteToLog("GetSecurity", "Diag - GetSecurityCollection - Dbtype", dbType);
                    
                   // The branches are tested in order and exclude each other. Each one assigns the
                   // method's return value back to dataReport, which that method also receives by
                   // ref; a securityScope with no branch leaves dataReport empty.
                   if (securityScope == SecurityEnum.userperm)
                   {
                       dataReport = UserPermissionCollection(context,sqlconnection,ref dataReport, reportScope, listName, generate);
                    }
                    else if (securityScope == SecurityEnum.listeffectiveperm)
                    {
                        dataReport = ListEffectiveSecurityCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate);
                    }
                    else if (securityScope == SecurityEnum.listitemeffectiveperm)
                    {
                        dataReport = ListItemEffectiveSecurityCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate);
                    }
                    else if (securityScope == SecurityEnum.foldereffectiveperm)
                    {
                        dataReport = FolderEffectiveSecurityCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate);
                    }
                    else if (securityScope == SecurityEnum.listnounnique)
                    {
                        dataReport = ListNoUniqueSecurityCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate);
                    }
                    else if (securityScope == SecurityEnum.sitenounique)
                    {
                        dataReport = SiteNoUniqueSecurityCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate);
                    }
                    else if (securityScope == SecurityEnum.emptyperm)
                    {
                        dataReport = EmptyPermissionsSecurityCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate);
                    }
                    else if (securityScope == SecurityEnum.uniqueancestors)
                    {
                        dataReport = UniqueancestorsSecurityCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate);
                    }
                    else if (securityScope == SecurityEnum.groupowners)
                    {
                        dataReport = GroupOwnersSecurityCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate);
                    }
                    else if (securityScope == SecurityEnum.limitedaccess)
                    {
                        dataReport = LimitedAccessSecurityCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate);
                    }
                    else if (securityScope == SecurityEnum.usereffectiveperm)
                    {
                        // The three user-oriented report kinds also receive the selected users and
                        // the user options.
                        dataReport = UserEffectiveCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate, userCollection, userOptions);
                    }
                    else if (securityScope == SecurityEnum.userbasicperm)
                    {
                        dataReport = UserBasicCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate, userCollection, userOptions);
                    }
                    else if (securityScope == SecurityEnum.consolidatedperm)
                    {
                        dataReport = ConsolidatedCollection(context, sqlconnection, ref dataReport, reportScope, listName, generate, userCollection, userOptions);
                    }
                
            }
            catch (Exception ex)
            {
                // Failures while reading the settings or collecting are logged here, so the caller
                // gets back an empty or partly filled table instead of an exception.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "getsecuritycollection", ex.Message);
            }
            return dataReport;
        }

        #endregion GetSecurityCollection

        #region "Security Methods"

        #region UserPermissionCollection

        #region User Permission Tables Creation Methods

        /// <summary>
        /// Prepares Security_UserPermissions_2 for the connection's database kind: creates it when
        /// missing, sets userSessionIndex and maxDateOfCollection from its data, and loads the last
        /// session's scope, list and site into the static fields. The branch is picked from the
        /// connection's type name: the lowercased full name of an OleDbConnection contains
        /// oledbconnection, that of a SqlConnection contains sqlconnection, and anything else is
        /// cast to SQLiteConnection. An exception outside the inner handlers is logged and ends the
        /// method early, skipping the collection-time update at the end.
        /// </summary>
        private void CreateUserPermissionTable(object sqlconnection, bool generate)
        {
            try
            {
                // Access DDL has no CREATE TABLE IF NOT EXISTS, so the existing table names are
                // read from the schema first and the CREATE runs only when the name is absent.
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    // The four restrictions are catalog, schema, table name and table type; only
                    // the type is fixed, to TABLE, which leaves out views and system tables.
                    string[] restrictions = { null, null, null, "TABLE" };
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            // Column 2 of a Tables schema row is TABLE_NAME; a row that cannot be
                            // read is logged and skipped.
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "userpermissionstablecreate", ex.Message);
                        }
                    }
                    // List.Contains compares strings ordinally, so the check needs the exact name
                    // and case.
                    if (!tableCollection.Contains("Security_UserPermissions_2"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_UserPermissions_2] ([User or Group] LONGTEXT, [E-mail] LONGTEXT, [Web Url] LONGTEXT, [Web Title] LONGTEXT, [Account Type] LONGTEXT, [Permission Inherited From] LONGTEXT, [Permission Levels] LONGTEXT, [Description] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [List Name] LONGTEXT, [Item Url] LONGTEXT, [Item Name] LONGTEXT, [Item Type] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // With generate set, the next session number is one past the stored maximum: a
                    // maximum of 4 gives 5. On an empty table the maximum is DBNull, the int cast
                    // throws, the empty catch keeps the previous value (0 for a new instance), and
                    // the result is 1. Without generate the stored maximum is taken as it is.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_UserPermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                try
                                {
                                    // An Access integer column comes back as Int32, which is why a
                                    // direct cast is enough here.
                                    userSessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                catch
                                {
                                }
                                userSessionIndex = userSessionIndex + 1;
                            }
                            else
                            {
                                // In view mode an empty table makes this cast throw; the catch
                                // below logs it and userSessionIndex stays as it was.
                                userSessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "userpermissionstablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_UserPermissions_2]", _conn))
                    {
                        try
                        {
                            // Casting a DBNull maximum throws, so an empty table leaves
                            // maxDateOfCollection unchanged with only a log entry.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "userpermissionstablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Reads the scope, list and site saved with the highest session number. The
                    // collection methods write the same three values on every row of a session, so
                    // only the first returned row is used.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_UserPermissions_2]"), _conn);
                    // For OleDb a timeout of 0 means the command may run without a time limit.
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    // No rows means nothing has been saved yet; the last-report fields are then
                    // blanked rather than left as another table set them.
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // The sysobjects test lets the CREATE run only when no object of that name
                    // exists, so running the statement on every request leaves an existing table
                    // and its rows untouched.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_UserPermissions_2') CREATE TABLE Security_UserPermissions_2([User or Group] nvarchar(max), [E-mail] nvarchar(max), [Web Url] nvarchar(max),[Web Title] nvarchar(max),[Account Type] nvarchar(max),[Permission Inherited From] nvarchar(max),[Permission Levels] nvarchar(max), [Description] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [List Name] nvarchar(max), [Item Url] nvarchar(max), [Item Name] nvarchar(max), [Item Type] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Same numbering rule as the Access branch. On SQL Server an empty table makes
                    // ExecuteScalar return DBNull, which the int cast rejects.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_UserPermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                try
                                {
                                    userSessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                catch
                                {
                                }
                                userSessionIndex = userSessionIndex + 1;
                            }
                            else
                            {
                                userSessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "userpermissionstablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_UserPermissions_2]", _conn))
                    {
                        try
                        {
                            // An empty table gives DBNull here as well, so the date keeps its
                            // earlier value and the failure is only logged.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "userpermissionstablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Same last-session lookup as the Access branch, written for T-SQL; the
                    // bracketed table name comes in through the format argument.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_UserPermissions_2]"), _conn);
                    // For SqlCommand a timeout of 0 means wait without limit.
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // SQLite accepts IF NOT EXISTS directly, and its loose typing lets plain
                    // nvarchar columns hold text of any length.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_UserPermissions_2([User or Group] nvarchar, [E-mail] nvarchar, [Web Url] nvarchar,[Web Title] nvarchar,[Account Type] nvarchar,[Permission Inherited From] nvarchar,[Permission Levels] nvarchar, [Description] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [List Name] nvarchar, [Item Url] nvarchar, [Item Name] nvarchar, [Item Type] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_UserPermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                try
                                {
                                    // SQLite returns integer results as 64-bit values, so the
                                    // maximum goes through text and int.Parse instead of a cast.
                                    // On an empty table the scalar is DBNull, whose text will not
                                    // parse; the empty catch keeps the previous value before the
                                    // increment.
                                    userSessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                catch
                                {
                                }
                                userSessionIndex = userSessionIndex + 1;
                            }
                            else
                            {
                                // Without generate, a parse failure on an empty table is logged by
                                // the catch below and userSessionIndex keeps its earlier value.
                                userSessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "userpermissionstablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_UserPermissions_2]", _conn))
                    {
                        try
                        {
                            // The scalar is turned into text and parsed with the current culture;
                            // an empty table gives nothing parseable and the resulting
                            // FormatException is only logged.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "userpermissionstablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Identical lookup for SQLite; an empty table returns no rows and the three
                    // fields are cleared below.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_UserPermissions_2]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Publishes this instance's collection time to the report viewer; reached only
                // when nothing escaped the branch above.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "userpermissionstablecreate", ex.Message);
            }
        }

        /// <summary>
        /// Same steps as CreateUserPermissionTable, for Security_BasicUserPermissions, which has
        /// the identical column set. It shares userSessionIndex with that method, so whichever of
        /// the two ran last decides the number GetRecordsFromAccessDB reads with.
        /// </summary>
        private void CreateBasicUserPermissionTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Lists only base tables in the Access file, through the TABLE type
                    // restriction.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "BasicUserPermissionsTableCreate", ex.Message);
                        }
                    }
                    // Creates the table only when its exact name is missing from that list.
                    if (!tableCollection.Contains("Security_BasicUserPermissions"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_BasicUserPermissions] ([User or Group] LONGTEXT, [E-mail] LONGTEXT, [Web Url] LONGTEXT, [Web Title] LONGTEXT, [Account Type] LONGTEXT, [Permission Inherited From] LONGTEXT, [Permission Levels] LONGTEXT, [Description] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [List Name] LONGTEXT, [Item Url] LONGTEXT, [Item Name] LONGTEXT, [Item Type] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // Generate mode: the stored maximum plus one, or 1 on a new, empty table; view
                    // mode: the stored maximum itself.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_BasicUserPermissions]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                try
                                {
                                    // A DBNull maximum makes this cast throw; the empty catch lets
                                    // numbering continue from the current value plus one.
                                    userSessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                catch
                                {
                                }
                                userSessionIndex = userSessionIndex + 1;
                            }
                            else
                            {
                                // In view mode an empty table makes this cast throw; the outer
                                // catch logs it and userSessionIndex stays as it was.
                                userSessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "BasicUserPermissionsTableCreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_BasicUserPermissions]", _conn))
                    {
                        try
                        {
                            // Access datetime values come back as DateTime, so the cast works
                            // whenever the table has at least one row.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "BasicUserPermissionsTableCreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Finds the newest session's scope, list and site in this table.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_BasicUserPermissions]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    // With no saved session the three fields are blanked.
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // Runs CREATE only when sysobjects has no entry of this name.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_BasicUserPermissions') CREATE TABLE Security_BasicUserPermissions([User or Group] nvarchar(max), [E-mail] nvarchar(max), [Web Url] nvarchar(max),[Web Title] nvarchar(max),[Account Type] nvarchar(max),[Permission Inherited From] nvarchar(max),[Permission Levels] nvarchar(max), [Description] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [List Name] nvarchar(max), [Item Url] nvarchar(max), [Item Name] nvarchar(max), [Item Type] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Same maximum-plus-one rule in generate mode, applied to the basic user
                    // table.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_BasicUserPermissions]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                try
                                {
                                    // A DBNull maximum makes the cast throw; the empty catch keeps
                                    // the value before the increment.
                                    userSessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                catch
                                {
                                }
                                userSessionIndex = userSessionIndex + 1;
                            }
                            else
                            {
                                userSessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "BasicUserPermissionsTableCreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_BasicUserPermissions]", _conn))
                    {
                        try
                        {
                            // Left unchanged, with a log entry, when the table holds no rows.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "BasicUserPermissionsTableCreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Reads the scope, list and site saved with the latest basic-user session.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_BasicUserPermissions]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // IF NOT EXISTS leaves an existing table and its rows as they are.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_BasicUserPermissions([User or Group] nvarchar, [E-mail] nvarchar, [Web Url] nvarchar,[Web Title] nvarchar,[Account Type] nvarchar,[Permission Inherited From] nvarchar,[Permission Levels] nvarchar, [Description] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [List Name] nvarchar, [Item Url] nvarchar, [Item Name] nvarchar, [Item Type] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_BasicUserPermissions]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                try
                                {
                                    // int.Parse over the text form copes with SQLite's 64-bit
                                    // integer result.
                                    userSessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                catch
                                {
                                }
                                userSessionIndex = userSessionIndex + 1;
                            }
                            else
                            {
                                userSessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "BasicUserPermissionsTableCreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_BasicUserPermissions]", _conn))
                    {
                        try
                        {
                            // Parsed with the current culture, so stored date text has to be in a
                            // form that culture reads.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "BasicUserPermissionsTableCreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Same last-session lookup against the SQLite table.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_BasicUserPermissions]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Runs only when the branch above finished without an uncaught error.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "BasicUserPermissionsTableCreate", ex.Message);
            }
        }

        /// <summary>
        /// Prepares Security_LimitedAccess_1 like the other Create methods, but numbers sessions
        /// with the static sessionIndex. With generate set, a scheduled run takes the stored
        /// maximum and an interactive run adds one to the in-memory counter without reading the
        /// table; without generate the stored maximum is taken. Since the collection methods here
        /// write sessionIndex + 1, a scheduled run against a stored maximum of 7 writes session 8,
        /// and an interactive run that starts with the counter at 3 leaves it at 4 and writes 5.
        /// </summary>
        private void CreateLimitedAccessTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Base tables only, by the TABLE type restriction; column 2 of each row is the
                    // table name.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "limitedaccesstablecreate", ex.Message);
                        }
                    }
                    // The limited-access table has Object Type and item columns besides the shared
                    // session, date, login and report columns.
                    if (!tableCollection.Contains("Security_LimitedAccess_1"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_LimitedAccess_1] ([Object Type] LONGTEXT, [Web Url] LONGTEXT, [Web Title] LONGTEXT, [List Name] LONGTEXT, [Item Url] LONGTEXT, [Item Name] LONGTEXT, [Item Type] LONGTEXT, [Description] LONGTEXT, [User or Group] LONGTEXT, [Account Type] LONGTEXT, [Permission Inherited From] LONGTEXT, [Permission Levels] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_LimitedAccess_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                // A scheduled run follows what is stored in the table; an
                                // interactive run relies on the static counter, which starts at 0
                                // in a new process and is shared by every report table but the two
                                // user tables.
                                if (scheduleModeCurrent)
                                {
                                    // On an empty table the DBNull cast throws, the catch logs it,
                                    // and sessionIndex keeps its previous value.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Makes no database call: the counter moves on from whatever
                                    // the last Create method in this process left.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // View mode reads the stored maximum; an empty table is logged and
                                // leaves sessionIndex unchanged.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "limitedaccesstablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_LimitedAccess_1]", _conn))
                    {
                        try
                        {
                            // Latest stored collection time for this table; unchanged when the
                            // table is empty.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "limitedaccesstablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Scope, list and site of the newest limited-access session, from its first
                    // row.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_LimitedAccess_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    // Blank fields when no session has been stored.
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }

                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // Created only when sysobjects lists no object of this name.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_LimitedAccess_1') CREATE TABLE Security_LimitedAccess_1([Object Type] nvarchar(max), [Web Url] nvarchar(max), [Web Title] nvarchar(max), [List Name] nvarchar(max), [Item Url] nvarchar(max), [Item Name] nvarchar(max), [Item Type] nvarchar(max), [Description] nvarchar(max), [User or Group] nvarchar(max), [Account Type] nvarchar(max), [Permission Inherited From] nvarchar(max), [Permission Levels] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Same scheduled, interactive and view rules as the Access branch, against the
                    // dbo table.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_LimitedAccess_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // A scheduled run on an empty table hits a DBNull cast, which
                                    // is logged; sessionIndex then keeps its earlier value.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive generate run: in-memory increment only.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "limitedaccesstablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_LimitedAccess_1]", _conn))
                    {
                        try
                        {
                            // DBNull on an empty table makes this cast fail; the value stays as it
                            // was.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "limitedaccesstablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Newest session's scope, list and site for the SQL Server table.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_LimitedAccess_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // Leaves an existing SQLite table and its rows in place.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_LimitedAccess_1([Object Type] nvarchar, [Web Url] nvarchar, [Web Title] nvarchar, [List Name] nvarchar, [Item Url] nvarchar, [Item Name] nvarchar, [Item Type] nvarchar, [Description] nvarchar, [User or Group] nvarchar, [Account Type] nvarchar, [Permission Inherited From] nvarchar, [Permission Levels] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_LimitedAccess_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Parsed from text because SQLite gives the maximum as a
                                    // 64-bit integer.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // In view mode an empty table gives text that cannot be parsed;
                                // the failure is logged.
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "limitedaccesstablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_LimitedAccess_1]", _conn))
                    {
                        try
                        {
                            // Current-culture parse of the stored date text.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "limitedaccesstablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Same last-session lookup for SQLite.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_LimitedAccess_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Hands the collection time to the report viewer after the branch completes.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "limitedaccesstablecreate", ex.Message);
            }
        }

        /// <summary>
        /// Prepares Security_GroupMembership_3, the table GetGroupMembershipDataCollection fills:
        /// one text column per group setting plus the shared session, date, login and report
        /// columns. Steps and session numbering follow CreateLimitedAccessTable; the number left in
        /// sessionIndex here is the one that collection method writes plus one.
        /// </summary>
        private void CreateGroupMembershipTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Table names of the Access file, restricted to base tables.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "getgroupmembershiptablecreate", ex.Message);
                        }
                    }
                    // Only a missing exact name triggers the CREATE.
                    if (!tableCollection.Contains("Security_GroupMembership_3"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_GroupMembership_3] ([Web URL] LONGTEXT, [Web Title] LONGTEXT, [Group Name] LONGTEXT, [Owner Name] LONGTEXT, [Description] LONGTEXT, [Allow Members Edit Membership] LONGTEXT, [Allow Request To Join Leave] LONGTEXT, [Auto Accept Request To Join Leave] LONGTEXT, [Can Current User Edit Membership] LONGTEXT, [Can Current User Manage Group] LONGTEXT, [Can Current User View Membership] LONGTEXT, [Is Hidden] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // Group-membership sessions share the static counter with the other non-user
                    // tables.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_GroupMembership_3]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                // Scheduled run: stored maximum, so the next written session is
                                // one above it.
                                if (scheduleModeCurrent)
                                {
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive run: one more than the counter's current value
                                    // in this process.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "getgroupmembershiptablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_GroupMembership_3]", _conn))
                    {
                        try
                        {
                            // Latest stored collection time for group membership, or the earlier
                            // value when none.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "getgroupmembershiptablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // The newest session's scope, list and site; only the first row is read.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_GroupMembership_3]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }

                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // Idempotent creation guarded by the sysobjects lookup.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_GroupMembership_3') CREATE TABLE Security_GroupMembership_3([Web URL] nvarchar(max), [Web Title] nvarchar(max), [Group Name] nvarchar(max), [Owner Name] nvarchar(max), [Description] nvarchar(max), [Allow Members Edit Membership] nvarchar(max), [Allow Request To Join Leave] nvarchar(max), [Auto Accept Request To Join Leave] nvarchar(max), [Can Current User Edit Membership] nvarchar(max), [Can Current User Manage Group] nvarchar(max), [Can Current User View Membership] nvarchar(max), [Is Hidden] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope]  nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Numbering on SQL Server follows the Access branch.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_GroupMembership_3]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // A DBNull maximum on an empty table throws here and is
                                    // logged.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // View mode: the stored maximum, or unchanged on failure.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "getgroupmembershiptablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_GroupMembership_3]", _conn))
                    {
                        try
                        {
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "getgroupmembershiptablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Last-session lookup in T-SQL for this table.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_GroupMembership_3]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // Creation skipped when the SQLite table already exists.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_GroupMembership_3([Web URL] nvarchar, [Web Title] nvarchar, [Group Name] nvarchar, [Owner Name] nvarchar, [Description] nvarchar, [Allow Members Edit Membership] nvarchar, [Allow Request To Join Leave] nvarchar, [Auto Accept Request To Join Leave] nvarchar, [Can Current User Edit Membership] nvarchar, [Can Current User Manage Group] nvarchar, [Can Current User View Membership] nvarchar, [Is Hidden] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope]  nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_GroupMembership_3]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Text and int.Parse handle SQLite's 64-bit integer result.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "getgroupmembershiptablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_GroupMembership_3]", _conn))
                    {
                        try
                        {
                            // A failed parse on an empty table is logged, leaving the previous
                            // value.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "getgroupmembershiptablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Last-session lookup for SQLite.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_GroupMembership_3]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Publishes the collection time once the table is ready.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "getgroupmembershiptablecreate", ex.Message);
            }
        }

        #endregion User Permission Tables Creation Methods

        #region User Permission Data Collection Methods

        /// <summary>
        /// Adds one row per site group of web to dataReport, writes them with WriteToDatabase and
        /// clears the rows, so dataReport keeps only its columns and can be reused for the next
        /// web. dataReport must already have the Security_GroupMembership_3 columns, and the group
        /// properties must have been loaded through the client context; a property that was not
        /// loaded throws on access, and the per-group catch logs it, dropping just that group.
        /// Scope and site values come from the static fields set by GetSecurityCollection.
        /// </summary>
        private void GetGroupMembershipDataCollection(ClientContext _ctx, Web web, ref DataTable dataReport, MainWindow.ReportScope reportScope, string reportSite, object sqlconnection)
        {
            try
            {
                // A cancelled task skips both collection and writing.
                if (!taskCancelled)
                {
                    GroupCollection _groupCollection = web.SiteGroups;
                    // Tested again before the loop; if cancellation arrived in between, the loop
                    // is skipped but the write below still runs with whatever dataReport holds.
                    if (!taskCancelled)
                    {
                        foreach (Group group in _groupCollection)
                        {
                            try
                            {
                                // Status shown while this group is processed.
                                taskStatus = string.Format("Processing {0}...", group.Title);
                                DataRow _dr = dataReport.NewRow();
                                _dr["Web Title"] = web.Title;
                                _dr["Web URL"] = web.Url;
                                _dr["Group Name"] = group.Title;
                                _dr["Description"] = group.Description;
                                _dr["Owner Name"] = group.OwnerTitle;
                                // The group flags are copied as they are; the database columns
                                // that receive them are text.
                                _dr["Allow Members Edit Membership"] = group.AllowMembersEditMembership;
                                _dr["Allow Request To Join Leave"] = group.AllowRequestToJoinLeave;
                                _dr["Auto Accept Request To Join Leave"] = group.AutoAcceptRequestToJoinLeave;
                                _dr["Can Current User Edit Membership"] = group.CanCurrentUserEditMembership;
                                _dr["Can Current User Manage Group"] = group.CanCurrentUserManageGroup;
                                _dr["Can Current User View Membership"] = group.CanCurrentUserViewMembership;
                                _dr["Is Hidden"] = group.IsHiddenInUI;
                                // One more than the value CreateGroupMembershipTable left,
                                // following the numbering rule described there.
                                _dr["Session Index"] = sessionIndex + 1;
                                _dr["Context Login"] = SPUserName;
                                _dr["Requested User"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                // Round-trips the collection time through MM/dd/yyyy text so that
                                // ConvertValueStringToBasicType returns yyyy-MM-dd HH:mm:ss text
                                // with whole seconds, the exact form the date-matching reads
                                // compare against.
                                _dr["Current Date"] = ConvertValueStringToBasicType(datetimeOfCollection.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                // ConvertValue returns the display form of scopeVal; group rows
                                // belong to no list, so Report List is blank and is stored as
                                // NULL.
                                _dr["Report Scope"] = ConvertValue(); _dr["Report List"] = ""; _dr["Report Site"] = siteVal;

                                // Reached only when every field above was read; otherwise the
                                // catch drops this group's row.
                                dataReport.Rows.Add(_dr);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "groupmembershipdatacollection", ex.Message);
                            }
                        }
                    }

                    // Inserts into the table named by tablenameUserPermissions, which has to name
                    // Security_GroupMembership_3 at this point.
                    WriteToDatabase(sqlconnection, dataReport);
                    // Clearing after the write keeps the next call from inserting these rows
                    // again.
                    dataReport.Rows.Clear();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "groupmembershipdatacollection", ex.Message);
            }
        }

        #endregion User Permission Data Collection Methods

        #endregion UserPermissionCollection

        #region EmptyPermissions
        #region Empty Permission Methods
        /// <summary>
        /// Prepares Security_EmptyPermissions_1 with the same column set and steps as
        /// CreateEmptyPermissionTable; only the log labels differ, and the SQL Server definition
        /// spells the session column type integer, which T-SQL treats as int. Whichever of the two
        /// runs later in a request leaves sessionIndex, maxDateOfCollection and the last-report
        /// fields as it finds them, and in interactive generate mode each call adds one to
        /// sessionIndex.
        /// </summary>
        private void CreateComparePermissionsTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Base-table names of the Access file.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "comparepermissionstablecreate", ex.Message);
                        }
                    }
                    // Checks for the empty-permissions table by its exact name.
                    if (!tableCollection.Contains("Security_EmptyPermissions_1"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_EmptyPermissions_1] ([Object Type] LONGTEXT, [Site Url] LONGTEXT, [Site Title] LONGTEXT, [Site Description] LONGTEXT, [Number Of Subwebs] integer, [Number Of Lists] integer, [List Url] LONGTEXT, [List Name] LONGTEXT, [List Template] LONGTEXT, [List Description] LONGTEXT, [Number Of List Items] integer, [List Item Url] LONGTEXT, [List Item Title] LONGTEXT, [Author] LONGTEXT, [Created Date] datetime, [Editor] LONGTEXT, [Modified Date] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // Numbering with the shared static counter, as in CreateLimitedAccessTable.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // The scheduled path reads the stored maximum; an empty table
                                    // is logged and leaves sessionIndex unchanged.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive path: adds one to the counter in memory.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // View path: the stored maximum.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "comparepermissionstablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            // Latest stored collection time for this table, or the earlier value
                            // when the table is empty.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "comparepermissionstablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // First row of the newest session supplies scope, list and site.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_EmptyPermissions_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    // No stored session: the fields are cleared.
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // Guarded creation through sysobjects; an existing table keeps its rows.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_EmptyPermissions_1') CREATE TABLE Security_EmptyPermissions_1([Object Type] nvarchar(max), [Site Url] nvarchar(max), [Site Title] nvarchar(max), [Site Description] nvarchar(max), [Number Of Subwebs] int, [Number Of Lists] int, [List Url] nvarchar(max), [List Name] nvarchar(max), [List Template] nvarchar(max), [List Description] nvarchar(max), [Number Of List Items] int, [List Item Url] nvarchar(max), [List Item Title] nvarchar(max), [Author] nvarchar(max), [Created Date] datetime, [Editor] nvarchar(max), [Modified Date] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Same session rules on the dbo table.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive generate run: no database read.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "comparepermissionstablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            // DBNull on an empty table makes this cast fail and is logged.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "comparepermissionstablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Last-session lookup in T-SQL.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_EmptyPermissions_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // SQLite creation guarded by IF NOT EXISTS.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_EmptyPermissions_1([Object Type] nvarchar, [Site Url] nvarchar, [Site Title] nvarchar, [Site Description] nvarchar, [Number Of Subwebs] int, [Number Of Lists] int, [List Url] nvarchar, [List Name] nvarchar, [List Template] nvarchar, [List Description] nvarchar, [Number Of List Items] int, [List Item Url] nvarchar, [List Item Title] nvarchar, [Author] nvarchar, [Created Date] datetime, [Editor] nvarchar, [Modified Date] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // SQLite's 64-bit maximum is parsed from text.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "comparepermissionstablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            // Current-culture parse of the stored date text.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "comparepermissionstablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Same lookup for SQLite.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_EmptyPermissions_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Publishes the collection time when the branch finished.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "comparepermissionstablecreate", ex.Message);
            }
        }

        /// <summary>
        /// Prepares Security_EmptyPermissions_1, whose rows describe a site, list or item through
        /// an Object Type column, integer count columns and datetime Created and Modified columns.
        /// Session numbering uses the static sessionIndex and scheduleModeCurrent exactly as in
        /// CreateLimitedAccessTable, and the newest stored session's scope, list and site are
        /// loaded into the static fields.
        /// </summary>
        private void CreateEmptyPermissionTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Base tables only; column 2 of each schema row is the table name.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "emptypermissiontablecreate", ex.Message);
                        }
                    }
                    // The integer and datetime columns in this definition receive the typed values
                    // ConvertValueStringToBasicType produces for counts and dates.
                    if (!tableCollection.Contains("Security_EmptyPermissions_1"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_EmptyPermissions_1] ([Object Type] LONGTEXT, [Site Url] LONGTEXT, [Site Title] LONGTEXT, [Site Description] LONGTEXT, [Number Of Subwebs] integer, [Number Of Lists] integer, [List Url] LONGTEXT, [List Name] LONGTEXT, [List Template] LONGTEXT, [List Description] LONGTEXT, [Number Of List Items] integer, [List Item Url] LONGTEXT, [List Item Title] LONGTEXT, [Author] LONGTEXT, [Created Date] datetime, [Editor] LONGTEXT, [Modified Date] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // Shares sessionIndex with the other non-user tables.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                // Scheduled generate run: stored maximum, so the next written
                                // session is one above it.
                                if (scheduleModeCurrent)
                                {
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive generate run: in-memory increment only.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // View mode: the stored maximum; an empty table is logged and
                                // leaves the counter unchanged.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "emptypermissiontablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            // Left unchanged when the table has no rows.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "emptypermissiontablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Newest session's scope, list and site.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_EmptyPermissions_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    // Blank fields when nothing has been stored.
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // Created only when sysobjects lists no such object.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_EmptyPermissions_1') CREATE TABLE Security_EmptyPermissions_1([Object Type] nvarchar(max), [Site Url] nvarchar(max), [Site Title] nvarchar(max), [Site Description] nvarchar(max), [Number Of Subwebs] int, [Number Of Lists] int, [List Url] nvarchar(max), [List Name] nvarchar(max), [List Template] nvarchar(max), [List Description] nvarchar(max), [Number Of List Items] int, [List Item Url] nvarchar(max), [List Item Title] nvarchar(max), [Author] nvarchar(max), [Created Date] datetime, [Editor] nvarchar(max), [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Numbering as in the Access branch, against the dbo table.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // A DBNull maximum on an empty table throws and is logged.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Counter advanced in memory, without reading the table.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // Stored maximum taken as it is.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "emptypermissiontablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            // Empty table: the cast fails and the previous date stays.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "emptypermissiontablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Last-session lookup in T-SQL.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_EmptyPermissions_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // SQLite keeps an existing table and its rows.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_EmptyPermissions_1([Object Type] nvarchar, [Site Url] nvarchar, [Site Title] nvarchar, [Site Description] nvarchar, [Number Of Subwebs] int, [Number Of Lists] int, [List Url] nvarchar, [List Name] nvarchar, [List Template] nvarchar, [List Description] nvarchar, [Number Of List Items] int, [List Item Url] nvarchar, [List Item Title] nvarchar, [Author] nvarchar, [Created Date] datetime, [Editor] nvarchar, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Maximum parsed from the text of SQLite's 64-bit result.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    // Interactive path, same as the other branches.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "emptypermissiontablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_EmptyPermissions_1]", _conn))
                    {
                        try
                        {
                            // Date text parsed with the current culture.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "emptypermissiontablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Last-session lookup for SQLite.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_EmptyPermissions_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Publishes the collection time after a complete branch.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "emptypermissiontablecreate", ex.Message);
            }
        }
        #endregion Empty Permission Methods
        #endregion

        # region Sitenounique
        #region Site No unique Methods
        /// <summary>
        /// Prepares Security_SiteNoUnique_1, the table SiteNoUniqueDataCollection fills with one
        /// row per role assignment of a web whose lists and subwebs inherit permissions. Creation,
        /// numbering with the static sessionIndex and the last-session lookup follow
        /// CreateLimitedAccessTable.
        /// </summary>
        private void CreateSiteNoUniquePermissionTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Access table names, base tables only.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "sitenouniquetablecreate", ex.Message);
                        }
                    }
                    // Creates the site table with its count, permission type, level and member
                    // columns when the exact name is absent.
                    if (!tableCollection.Contains("Security_SiteNoUnique_1"))
                    { using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_SiteNoUnique_1] ([Site Title] LONGTEXT, [Site Url] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Description] LONGTEXT, [Number Of Columns] integer, [Number Of Subwebs] integer, [Number Of Lists] integer, [Number Of Groups] integer, [Number Of Contenttypes] integer, [Permission Type] LONGTEXT, [Permission Level] LONGTEXT, [Groups or Users] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // Shared static counter, advanced by the same scheduled and interactive rules.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_SiteNoUnique_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Scheduled run on an empty table: the DBNull cast throws and
                                    // is logged.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive run: counter plus one.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // View mode: stored maximum.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "sitenouniquetablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_SiteNoUnique_1]", _conn))
                    {
                        try
                        {
                            // Latest stored collection time, unchanged when none.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "sitenouniquetablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Scope, list and site from the newest session's first row.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_SiteNoUnique_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // One statement guarded by sysobjects, so an existing table is left as is.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_SiteNoUnique_1') CREATE TABLE Security_SiteNoUnique_1([Site Title] nvarchar(max),[Site Url] nvarchar(max),[Created Date] datetime,[Modified Date] datetime,[Description] nvarchar(max),[Number Of Columns] int, [Number Of Subwebs] int, [Number Of Lists] int, [Number Of Groups] int, [Number Of Contenttypes] int, [Permission Type] nvarchar(max), [Permission Level] nvarchar(max), [Groups or Users] nvarchar(max),  [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn)) { _tableCreationcmd.ExecuteNonQuery(); }
                    // Same session rules on the dbo table.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_SiteNoUnique_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // DBNull on an empty table makes this cast throw.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // No database read on the interactive path.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "sitenouniquetablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_SiteNoUnique_1]", _conn))
                    {
                        try
                        {
                            // Empty table: cast fails, previous date kept.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "sitenouniquetablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Last-session lookup in T-SQL.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_SiteNoUnique_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // SQLite creation guarded by IF NOT EXISTS.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_SiteNoUnique_1([Site Title] nvarchar,[Site Url] nvarchar,[Created Date] datetime,[Modified Date] datetime,[Description] nvarchar,[Number Of Columns] int, [Number Of Subwebs] int, [Number Of Lists] int, [Number Of Groups] int, [Number Of Contenttypes] int, [Permission Type] nvarchar, [Permission Level] nvarchar, [Groups or Users] nvarchar,  [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn)) { _tableCreationcmd.ExecuteNonQuery(); }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_SiteNoUnique_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Parsed from text because SQLite returns 64-bit integers.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "sitenouniquetablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_SiteNoUnique_1]", _conn))
                    {
                        try
                        {
                            // Current-culture parse of the stored date.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "sitenouniquetablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Last-session lookup for SQLite.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_SiteNoUnique_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Collection time handed to the report viewer.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "sitenouniquetablecreate", ex.Message);
            }
        }
        /// <summary>
        /// Records web's own role assignments when neither its lists nor its direct subwebs have
        /// unique permissions. It counts lists and subwebs with HasUniqueRoleAssignments into
        /// sessionIndexValue; only when the count is 0 are rows added, one per role assignment, or
        /// a single row without member and level when the web has none. The rows are then written
        /// and cleared. Lists, subwebs, role assignments with their members and bindings, and every
        /// counted property must already be loaded through the client context.
        /// </summary>
        private void SiteNoUniqueDataCollection(ClientContext _ctx, Web web, ref DataTable dataReport, object sqlconnection)
        {
            try
            {
                if (!taskCancelled)
                {
                    // Status names the web being examined.
                    taskStatus = string.Format("Processing {0}...", web.Title);
                    // Reset for each web so a count from an earlier web does not carry over.
                    sessionIndexValue = 0;
                    foreach (List li in web.Lists)
                    {
                        try
                        {
                            // A list whose property cannot be read throws here; the empty catch
                            // treats it as not unique and the loop goes on.
                            if (li.HasUniqueRoleAssignments)
                            {
                                sessionIndexValue = sessionIndexValue + 1;
                            }
                        }
                        catch
                        {
                        }
                    }
                    foreach (Web spWeb in web.Webs)
                    {
                        // Unlike the list loop, this check has no catch of its own: a failure on a
                        // subweb leaves through the outer catch, and nothing is written for this
                        // web.
                        if (spWeb.HasUniqueRoleAssignments)
                        {
                            sessionIndexValue = sessionIndexValue + 1;
                        }
                    }
                    // Any list or subweb with unique permissions means no rows are added for this
                    // web; the write below then has nothing new to insert.
                    if (sessionIndexValue == 0)
                    {
                        if (web.RoleAssignments.Count > 0)
                        {
                            // One row per member holding permissions on the web, repeating the
                            // web's details on each.
                            foreach (RoleAssignment _roleAssignMent in web.RoleAssignments)
                            {
                                // Cancellation stops adding rows, but rows already added are still
                                // written below.
                                if (!taskCancelled)
                                {
                                    DataRow _dr = dataReport.NewRow();
                                    _dr["Site Title"] = web.Title;
                                    _dr["Site Url"] = web.Url;
                                    // Created and last-modified times are converted to local time
                                    // and then normalised to yyyy-MM-dd HH:mm:ss text by
                                    // ConvertValueStringToBasicType.
                                    _dr["Created Date"] = ConvertValueStringToBasicType(web.Created.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    _dr["Modified Date"] = ConvertValueStringToBasicType(web.LastItemModifiedDate.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    // Counts go through ConvertValueStringToBasicType as Int32,
                                    // which returns an int; each Count needs its collection to
                                    // have been loaded.
                                    _dr["Number Of Columns"] = ConvertValueStringToBasicType(web.Fields.Count.ToString(), "System.Int32");
                                    _dr["Number Of Subwebs"] = ConvertValueStringToBasicType(web.Webs.Count.ToString(), "System.Int32");
                                    _dr["Number Of Lists"] = ConvertValueStringToBasicType(web.Lists.Count.ToString(), "System.Int32");
                                    _dr["Number Of Groups"] = ConvertValueStringToBasicType(web.SiteGroups.Count.ToString(), "System.Int32");
                                    _dr["Number Of Contenttypes"] = ConvertValueStringToBasicType(web.ContentTypes.Count.ToString(), "System.Int32");
                                    _dr["Current Date"] = ConvertValueStringToBasicType(datetimeOfCollection.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    // Unique when the web holds its own role assignments,
                                    // Inherited when it takes them from its parent.
                                    if (web.HasUniqueRoleAssignments)
                                    {
                                        _dr["Permission Type"] = "Unique";
                                    }
                                    else
                                    {
                                        _dr["Permission Type"] = "Inherited";
                                    }
                                    // One above the counter left by
                                    // CreateSiteNoUniquePermissionTable.
                                    _dr["Session Index"] = sessionIndex + 1;
                                    // The member's login name identifies the user or group.
                                    _dr["Groups or Users"] = _roleAssignMent.Member.LoginName;
                                    string permissionType = string.Empty;
                                    // Joins the names of every permission level bound to this
                                    // member. Each pass prefixes a comma and space, so levels Read
                                    // and Edit build ", Read, Edit"; TrimStart removes the leading
                                    // comma and Trim the leading space, giving "Read, Edit". With
                                    // no bindings the level stays empty.
                                    foreach (RoleDefinition rName in _roleAssignMent.RoleDefinitionBindings)
                                    {
                                        permissionType = string.Format("{0}, {1}", permissionType, rName.Name);
                                    }

                                    permissionType = permissionType.TrimStart(',');
                                    _dr["Permission Level"] = permissionType.Trim();
                                    _dr["Context Login"] = SPUserName;
                                    _dr["Requested User"] =  Environment.UserDomainName + "\\" + Environment.UserName;
                                    _dr["Report Scope"] = ConvertValue();
                                    _dr["Report List"] = "";
                                    _dr["Report Site"] = siteVal;
                                    dataReport.Rows.Add(_dr);
                                }
                            }
                        }
                        else
                        {
                            // A web with no role assignments still gets one row so it appears in
                            // the report; Groups or Users and Permission Level stay empty, which
                            // WriteToDatabase stores as NULL.
                            DataRow _dr = dataReport.NewRow();
                            _dr["Site Title"] = web.Title;
                            // This row carries the server-relative URL, while the per-assignment
                            // rows above carry the full URL.
                            _dr["Site Url"] = web.ServerRelativeUrl;
                            _dr["Created Date"] = ConvertValueStringToBasicType(web.Created.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            _dr["Modified Date"] = ConvertValueStringToBasicType(web.LastItemModifiedDate.ToLocalTime().ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            _dr["Number Of Columns"] = ConvertValueStringToBasicType(web.Fields.Count.ToString(), "System.Int32");
                            _dr["Number Of Subwebs"] = ConvertValueStringToBasicType(web.Webs.Count.ToString(), "System.Int32");
                            _dr["Number Of Lists"] = ConvertValueStringToBasicType(web.Lists.Count.ToString(), "System.Int32");
                            _dr["Number Of Groups"] = ConvertValueStringToBasicType(web.SiteGroups.Count.ToString(), "System.Int32"); 
                            _dr["Number Of Contenttypes"] = ConvertValueStringToBasicType(web.ContentTypes.Count.ToString(), "System.Int32");
                            _dr["Current Date"] = ConvertValueStringToBasicType(datetimeOfCollection.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            if (web.HasUniqueRoleAssignments)
                            {
                                _dr["Permission Type"] = "Unique";
                            }
                            else
                            {
                                _dr["Permission Type"] = "Inherited";
                            }
                            _dr["Session Index"] = sessionIndex + 1;
                            _dr["Context Login"] = SPUserName;
                            _dr["Requested User"] = Environment.UserDomainName + "\\" + Environment.UserName;
                            _dr["Report Scope"] = ConvertValue();
                            _dr["Report List"] = "";
                            _dr["Report Site"] = siteVal;
                            dataReport.Rows.Add(_dr);
                        }
                    }
                }
                // Runs even when the task was cancelled, inserting whatever dataReport holds.
                WriteToDatabase(sqlconnection, dataReport);
                // Clears the written rows so the next web starts with an empty table.
                dataReport.Rows.Clear();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "sitenouniquedatacollection", ex.Message);
            }
        }
        #endregion Site No unique Methods
        # endregion

        #region ListNoUnique
        #region List No Unique Methods
        /// <summary>
        /// Prepares Security_ListNoUnique_1, with list title, URL, template, base type, item and
        /// column counts and the permission columns. Creation, session numbering and the
        /// last-session lookup follow CreateLimitedAccessTable; the session and date failures are
        /// logged under logname rather than the getsecurity label.
        /// </summary>
        private void CreateListNoUniquePermissionTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Base-table names of the Access file.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            // Unlike the other Create methods, a schema row that fails here is
                            // skipped without a log entry.
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch
                        {
                        }
                    }
                    // CREATE runs only when the exact name is missing.
                    if (!tableCollection.Contains("Security_ListNoUnique_1"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_ListNoUnique_1] ([List Title] LONGTEXT, [List URL] LONGTEXT, [Description] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [List Template] LONGTEXT, [Base Type] LONGTEXT, [Number Of List Items] integer, [Number Of Columns] integer, [Permission Type] LONGTEXT, [Permission Level] LONGTEXT, [Groups or Users] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // Shared static counter, advanced by the scheduled and interactive rules.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_ListNoUnique_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Scheduled run: stored maximum; an empty table fails the cast
                                    // and is logged.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive run: counter plus one, in memory.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // View mode: the stored maximum.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logname, "listnouniquetablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_ListNoUnique_1]", _conn))
                    {
                        try
                        {
                            // Latest stored collection time, unchanged on an empty table.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logname, "listnouniquetablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Scope, list and site of the newest session.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_ListNoUnique_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // Guarded by the sysobjects check, so an existing table keeps its rows.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_ListNoUnique_1') CREATE TABLE Security_ListNoUnique_1([List Title] nvarchar(max),[List URL] nvarchar(max),[Description] nvarchar(max),[Created Date] datetime,[Modified Date] datetime,[List Template] nvarchar(max), [Base Type] nvarchar(max), [Number Of List Items] int, [Number Of Columns] int, [Permission Type] nvarchar(max), [Permission Level] nvarchar(max), [Groups or Users] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Same rules against the dbo table.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_ListNoUnique_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // A DBNull maximum throws and is logged under logname.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logname, "listnouniquetablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_ListNoUnique_1]", _conn))
                    {
                        try
                        {
                            // Empty table: the previous date stays.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logname, "listnouniquetablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Last-session lookup in T-SQL.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_ListNoUnique_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // SQLite creation guarded by IF NOT EXISTS.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_ListNoUnique_1([List Title] nvarchar,[List URL] nvarchar,[Description] nvarchar,[Created Date] datetime,[Modified Date] datetime,[List Template] nvarchar, [Base Type] nvarchar, [Number Of List Items] int, [Number Of Columns] int, [Permission Type] nvarchar, [Permission Level] nvarchar, [Groups or Users] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_ListNoUnique_1]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Parsed from the text of SQLite's 64-bit maximum.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logname, "listnouniquetablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_ListNoUnique_1]", _conn))
                    {
                        try
                        {
                            // Stored date text parsed with the current culture.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logname, "listnouniquetablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Last-session lookup for SQLite.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_ListNoUnique_1]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Collection time published once the branch completed.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "listnouniquetablecreate", ex.Message);
            }
        }
        #endregion List No Unique Methods
        #endregion

        #region ListEffective
        #region List effective pertable
        #region Methods
        /// <summary>
        /// Prepares Security_ListEffectivePermissions_2, holding one row per user or group with its
        /// user type, web, list, inheritance source and permission levels. Creation, static session
        /// numbering and the last-session lookup follow CreateLimitedAccessTable.
        /// </summary>
        private void CreateListEffectiveTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Access base-table names.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelisttablecreate", ex.Message);
                        }
                    }
                    // Creates the list-effective table when its exact name is absent.
                    if (!tableCollection.Contains("Security_ListEffectivePermissions_2"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_ListEffectivePermissions_2] ([User or Group] LONGTEXT, [E-mail] LONGTEXT, [User Type] LONGTEXT, [Web Url] LONGTEXT, [Web Title] LONGTEXT, [List Name] LONGTEXT, [Account Type] LONGTEXT, [Permission Inherited From] LONGTEXT, [Permission Levels] LONGTEXT, [Description] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // Numbering with the shared counter.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_ListEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Scheduled run: stored maximum; an empty table is logged and
                                    // leaves the counter unchanged.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive run: in-memory increment.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // View mode: stored maximum.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelisttablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_ListEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            // Latest stored collection time.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelisttablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Newest session's scope, list and site from its first row.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_ListEffectivePermissions_2]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    // Blanks when no session has been saved.
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // Guarded creation through sysobjects.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_ListEffectivePermissions_2') CREATE TABLE Security_ListEffectivePermissions_2([User or Group] nvarchar(max), [E-mail] nvarchar(max), [User Type] nvarchar(max), [Web Url] nvarchar(max),[Web Title] nvarchar(max), [List Name] nvarchar(max), [Account Type] nvarchar(max),[Permission Inherited From] nvarchar(max),[Permission Levels] nvarchar(max), [Description] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Same session rules on the dbo table.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_ListEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // DBNull on an empty table makes this cast throw.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelisttablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_ListEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            // Previous date kept when the table is empty.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelisttablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Last-session lookup in T-SQL.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_ListEffectivePermissions_2]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // SQLite table kept when it already exists.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_ListEffectivePermissions_2([User or Group] nvarchar, [E-mail] nvarchar, [User Type] nvarchar, [Web Url] nvarchar,[Web Title] nvarchar, [List Name] nvarchar, [Account Type] nvarchar,[Permission Inherited From] nvarchar,[Permission Levels] nvarchar, [Description] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_ListEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Parsed from text, since SQLite returns a 64-bit value.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelisttablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_ListEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            // Current-culture parse of stored date text.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelisttablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Last-session lookup for SQLite.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_ListEffectivePermissions_2]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Report viewer receives the collection time.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelisttablecreate", ex.Message);
            }
        }
        #endregion
        #endregion
        #endregion

        #region ListEffectivePerTable
        #region Methods
        /// <summary>
        /// Prepares Security_SiteEffectivePermissions_2, the site-level counterpart of the
        /// list-effective table without the List Name column. Creation, static session numbering
        /// and the last-session lookup follow CreateLimitedAccessTable.
        /// </summary>
        private void CreateSiteEffectiveTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Base-table names from the Access schema.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "siteeffectivepertablecreate", ex.Message);
                        }
                    }
                    // Creates the site-effective table only when absent.
                    if (!tableCollection.Contains("Security_SiteEffectivePermissions_2"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_SiteEffectivePermissions_2] ([User or Group] LONGTEXT, [E-mail] LONGTEXT, [User Type] LONGTEXT,  [Web Url] LONGTEXT, [Web Title] LONGTEXT, [Account Type] LONGTEXT, [Permission Inherited From] LONGTEXT, [Permission Levels] LONGTEXT, [Description] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // Shared static counter again.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_SiteEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Scheduled run: stored maximum.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive run: one more than the counter.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // View mode: stored maximum, or unchanged with a log entry.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "siteeffectivepertablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_SiteEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            // Latest stored collection time, or the earlier value.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "siteeffectivepertablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Newest session's scope, list and site.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_SiteEffectivePermissions_2]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // Guarded creation on SQL Server.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_SiteEffectivePermissions_2') CREATE TABLE Security_SiteEffectivePermissions_2([User or Group] nvarchar(max), [E-mail] nvarchar(max), [User Type] nvarchar(max), [Web Url] nvarchar(max),[Web Title] nvarchar(max),[Account Type] nvarchar(max),[Permission Inherited From] nvarchar(max),[Permission Levels] nvarchar(max), [Description] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Session rules as in the Access branch.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_SiteEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // A DBNull maximum on an empty table fails here.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "siteeffectivepertablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_SiteEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            // Empty table: previous date kept.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "siteeffectivepertablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // The subquery's alias is never referenced, so its spelling has no effect on
                    // which rows are returned.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'Session Index' FROM {0})", "[Security_SiteEffectivePermissions_2]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // SQLite table kept if present.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_SiteEffectivePermissions_2([User or Group] nvarchar, [E-mail] nvarchar, [User Type] nvarchar, [Web Url] nvarchar,[Web Title] nvarchar,[Account Type] nvarchar,[Permission Inherited From] nvarchar,[Permission Levels] nvarchar, [Description] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_SiteEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Parsed from the text of SQLite's 64-bit maximum.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "siteeffectivepertablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_SiteEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            // Current-culture parse of stored date text.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "siteeffectivepertablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Same lookup for SQLite; the unused alias again has no effect.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'Session Index' FROM {0})", "[Security_SiteEffectivePermissions_2]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Publishes the collection time.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "siteeffectivepertablecreate", ex.Message);
            }
        }
        #endregion

         #endregion

        #region ListItem
        #region Methods
        /// <summary>
        /// Prepares Security_ListItemEffectivePermissions_3, which adds item URL, name and type
        /// columns to the list-effective layout. Creation, static session numbering and the
        /// last-session lookup follow CreateLimitedAccessTable.
        /// </summary>
        private void CreateListItemEffectiveTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Base-table names of the Access file.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelistitemtablecreate", ex.Message);
                        }
                    }
                    // Creates the list-item table when its exact name is missing.
                    if (!tableCollection.Contains("Security_ListItemEffectivePermissions_3"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_ListItemEffectivePermissions_3] ([User or Group] LONGTEXT, [E-mail] LONGTEXT, [User Type] LONGTEXT, [Web Url] LONGTEXT, [Web Title] LONGTEXT, [List Name] LONGTEXT, [Item Url] LONGTEXT, [Item Name] LONGTEXT, [Item Type] LONGTEXT, [Account Type] LONGTEXT, [Permission Inherited From] LONGTEXT, [Permission Levels] LONGTEXT, [Description] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // Numbered with the shared static counter.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_ListItemEffectivePermissions_3]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Scheduled run: stored maximum; a DBNull on an empty table is
                                    // logged.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive run: counter plus one.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // View mode: stored maximum.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelistitemtablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_ListItemEffectivePermissions_3]", _conn))
                    {
                        try
                        {
                            // Latest stored collection time.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelistitemtablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Newest session's scope, list and site.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_ListItemEffectivePermissions_3]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // Guarded creation through sysobjects.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_ListItemEffectivePermissions_3') CREATE TABLE Security_ListItemEffectivePermissions_3([User or Group] nvarchar(max), [E-mail] nvarchar(max), [User Type] nvarchar(max), [Web Url] nvarchar(max),[Web Title] nvarchar(max), [List Name] nvarchar(max), [Item Url] nvarchar(max), [Item Name] nvarchar(max), [Item Type] nvarchar(max), [Account Type] nvarchar(max),[Permission Inherited From] nvarchar(max),[Permission Levels] nvarchar(max), [Description] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Session rules on the dbo table.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_ListItemEffectivePermissions_3]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // An empty table fails this cast and is logged.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelistitemtablecreate - sessionindex", ex.Message);
                        }
                    }

                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_ListItemEffectivePermissions_3]", _conn))
                    {
                        try
                        {
                            // Empty table: previous date stays.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelistitemtablecreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // Last-session lookup in T-SQL.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_ListItemEffectivePermissions_3]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // SQLite creation guarded by IF NOT EXISTS.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_ListItemEffectivePermissions_3([User or Group] nvarchar, [E-mail] nvarchar, [User Type] nvarchar, [Web Url] nvarchar,[Web Title] nvarchar, [List Name] nvarchar, [Item Url] nvarchar, [Item Name] nvarchar, [Item Type] nvarchar, [Account Type] nvarchar,[Permission Inherited From] nvarchar,[Permission Levels] nvarchar, [Description] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_ListItemEffectivePermissions_3]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Text parse of SQLite's 64-bit maximum.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelistitemtablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_ListItemEffectivePermissions_3]", _conn))
                    {
                        try
                        {
                            // Current-culture parse of the stored date.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelistitemtablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Last-session lookup for SQLite.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_ListItemEffectivePermissions_3]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Collection time handed to the viewer.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelistitemtablecreate", ex.Message);
            }
        }
        #endregion


        # endregion

        #region Folder
        #region Methods
        /// <summary>
        /// Prepares Security_FolderEffectivePermissions_2, the folder form of the list-item table,
        /// with item URL and name but no item type. Creation, static session numbering and the
        /// last-session lookup follow CreateLimitedAccessTable.
        /// </summary>
        private void CreateFolderEffectiveTable(object sqlconnection, bool generate)
        {
            try
            {
                if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    string[] restrictions = { null, null, null, "TABLE" };
                    // Base-table names of the Access file.
                    DataRowCollection schemaColl = _conn.GetSchema("Tables", restrictions).Rows;
                    List<string> tableCollection = new List<string>();
                    foreach (DataRow schemaRow in schemaColl)
                    {
                        try
                        {
                            tableCollection.Add(schemaRow.ItemArray[2].ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivefoldertablecreate", ex.Message);
                        }
                    }
                    // Creates the folder table when the exact name is absent.
                    if (!tableCollection.Contains("Security_FolderEffectivePermissions_2"))
                    {
                        using (OleDbCommand _tableCreationcmd = new OleDbCommand("CREATE TABLE [Security_FolderEffectivePermissions_2] ([User or Group] LONGTEXT, [E-mail] LONGTEXT, [User Type] LONGTEXT, [Web Url] LONGTEXT, [Web Title] LONGTEXT, [List Name] LONGTEXT, [Item Url] LONGTEXT, [Item Name] LONGTEXT, [Account Type] LONGTEXT, [Permission Inherited From] LONGTEXT, [Permission Levels] LONGTEXT, [Description] LONGTEXT, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT, [Requested User] LONGTEXT, [Report Scope] LONGTEXT, [Report List] LONGTEXT, [Report Site] LONGTEXT)", _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    // Shared static counter.
                    using (OleDbCommand _maxSessionIndex2 = new OleDbCommand("SELECT Max([Session Index]) FROM [Security_FolderEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Scheduled run: stored maximum.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    // Interactive run: in-memory increment.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                // View mode: stored maximum, or unchanged on an empty table.
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivefoldertablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (OleDbCommand _maxDateTime2 = new OleDbCommand("SELECT Max([Current Date]) FROM [Security_FolderEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            // Latest stored collection time.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivefoldertablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Newest session's scope, list and site.
                    OleDbCommand cmd = new OleDbCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_FolderEffectivePermissions_2]"), _conn);
                    cmd.CommandTimeout = 0;
                    OleDbDataAdapter adapter = new OleDbDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    // Guarded creation on SQL Server.
                    using (SqlCommand _tableCreationcmd = new SqlCommand("If not exists (select name from sysobjects where name = 'Security_FolderEffectivePermissions_2') CREATE TABLE Security_FolderEffectivePermissions_2([User or Group] nvarchar(max), [E-mail] nvarchar(max), [User Type] nvarchar(max), [Web Url] nvarchar(max),[Web Title] nvarchar(max), [List Name] nvarchar(max), [Item Url] nvarchar(max), [Item Name] nvarchar(max), [Account Type] nvarchar(max),[Permission Inherited From] nvarchar(max),[Permission Levels] nvarchar(max), [Description] nvarchar(max), [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report List] nvarchar(max), [Report Site] nvarchar(max))", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // Same rules on the dbo table.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_FolderEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // DBNull on an empty table makes the cast throw.
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivefoldertablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_FolderEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            // Previous date kept when the table is empty.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivefoldertablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Last-session lookup in T-SQL.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_FolderEffectivePermissions_2]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    // SQLite table kept when present.
                    using (SQLiteCommand _tableCreationcmd = new SQLiteCommand("CREATE TABLE If not exists Security_FolderEffectivePermissions_2([User or Group] nvarchar, [E-mail] nvarchar, [User Type] nvarchar, [Web Url] nvarchar,[Web Title] nvarchar, [List Name] nvarchar, [Item Url] nvarchar, [Item Name] nvarchar, [Account Type] nvarchar,[Permission Inherited From] nvarchar,[Permission Levels] nvarchar, [Description] nvarchar, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report List] nvarchar, [Report Site] nvarchar)", _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_FolderEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Parsed from the text of SQLite's 64-bit maximum.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivefoldertablecreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_FolderEffectivePermissions_2]", _conn))
                    {
                        try
                        {
                            // Current-culture parse of the stored date text.
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivefoldertablecreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Last-session lookup for SQLite.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'SessionIndex' FROM {0})", "[Security_FolderEffectivePermissions_2]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                // Publishes the collection time.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "effectivelistitemtablecreate", ex.Message);
            }
        }
        #endregion

        # endregion

        #region ConsolidatedPermissionCollection

        #region "Methods"

        //Site Consolidated
        private void CreateConsolidatedPermissionTable(object sqlconnection, bool generate, ClientContext ctx, RoleDefinitionCollection RoleCollection)
        {
            // Rebuilds Security_ConsolidatedPermissions on every call: the table is dropped, then
            // created with fixed descriptive columns, one column per distinct role definition in
            // RoleCollection, and the shared session, date, login, scope and site columns. Session
            // numbering and the last-session lookup then run against the fresh, empty table. ctx
            // is not read in this method.
            try
            {
                #region MS SQL SERVER
                // Only SQL Server and SQLite are handled; any other connection, an OleDb one
                // included, reaches the SQLiteConnection cast, which throws, and the outer catch
                // logs it without creating a table.
                if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    try
                    {
                        // Dropping first lets the column set follow the current role definitions;
                        // earlier consolidated rows are removed each time. When no table exists
                        // the drop fails and the empty catch moves on.
                        using (SqlCommand dropCmd = new SqlCommand("drop table " + "Security_ConsolidatedPermissions", _conn))
                        {
                            dropCmd.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        
                    }
                    string addColumnsToTable = string.Empty;
                    List<string> roleColl = new List<string>();
                    // RoleCollection and each role's Name must already be loaded. Names are
                    // compared in lower case, so Read and read give one column, and each skipped
                    // duplicate is logged.
                    foreach (RoleDefinition rName in RoleCollection)
                    {
                        if (roleColl.Contains(rName.Name.ToLower()))
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "ConsolidatedTableCreate - same role", rName.Name);
                            continue;
                        }
                        else
                        {
                            roleColl.Add(rName.Name.ToLower());
                        }
                        // Example: roles Full Control, Read and read build ", [Full Control]
                        // nvarchar, [Read] nvarchar", and the trim below turns it into "[Full
                        // Control] nvarchar, [Read] nvarchar".
                        addColumnsToTable = string.Format("{0}, [{1}] nvarchar",addColumnsToTable,rName.Name);
                    }
                    addColumnsToTable = addColumnsToTable.TrimStart(',').Trim();
                    // The role columns sit between the descriptive columns and the session
                    // columns. With no roles the placeholder is blank, leaving two commas in a
                    // row, so CREATE fails and the outer catch ends the method.
                    using (SqlCommand _tableCreationcmd = new SqlCommand(string.Format("CREATE TABLE Security_ConsolidatedPermissions([Type] nvarchar(max), [Name] nvarchar(max), [URL] nvarchar(max), [Item Relative URL] nvarchar(max), [User or Group] nvarchar(max), [Principal Type] nvarchar(max), [Permission Inherited From] nvarchar(max), {0}, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max), [Requested User] nvarchar(max), [Report Scope] nvarchar(max), [Report Site] nvarchar(max))",addColumnsToTable), _conn))
                    {
                        _tableCreationcmd.ExecuteNonQuery();
                    }
                    // The table was just recreated empty, so the scheduled and view paths meet a
                    // DBNull maximum, whose cast throws and is logged, leaving sessionIndex
                    // unchanged; the interactive generate path still adds one.
                    using (SqlCommand _maxSessionIndex2 = new SqlCommand("SELECT Max([Session Index]) FROM [dbo].[Security_ConsolidatedPermissions]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                                }
                                else
                                {
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = (int)_maxSessionIndex2.ExecuteScalar();
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "ConsolidatedTableCreate - sessionindex", ex.Message);
                        }
                    }
                    using (SqlCommand _maxDateTime2 = new SqlCommand("SELECT Max([Current Date]) FROM [dbo].[Security_ConsolidatedPermissions]", _conn))
                    {
                        try
                        {
                            // On the fresh table this cast fails and maxDateOfCollection keeps its
                            // earlier value.
                            maxDateOfCollection = (DateTime)_maxDateTime2.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "ConsolidatedTableCreate - maxdate", ex.Message);
                        }
                    }

                    DataTable dt = new DataTable();
                    // This table has no Report List column, so an empty literal stands in to keep
                    // the three-column shape read below; on the fresh table no rows return and the
                    // fields are blanked.
                    SqlCommand cmd = new SqlCommand(string.Format("SELECT [Report Scope], '' AS [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'Session Index' FROM {0})", "[Security_ConsolidatedPermissions]"), _conn);
                    cmd.CommandTimeout = 0;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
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
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    try
                    {
                        // Same drop and rebuild for SQLite; a failed drop of a missing table is
                        // ignored.
                        using (SQLiteCommand dropCmd = new SQLiteCommand("drop table " + "Security_ConsolidatedPermissions", _conn))
                        {
                            dropCmd.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        
                    }
                    string addColumnsToTable = string.Empty;
                    List<string> roleColl = new List<string>();
                    foreach (RoleDefinition rName in RoleCollection)
                    {
                        
                        // Same lower-case deduplication of role names as the SQL Server branch.
                        if (roleColl.Contains(rName.Name.ToLower()))
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "ConsolidatedTableCreate - same role", rName.Name);
                            continue;
                        }
                        else
                        {
                            roleColl.Add(rName.Name.ToLower());
                        }
                        // Builds the SQLite column list with the same leading-separator pattern,
                        // trimmed below.
                        addColumnsToTable = string.Format("{0}, [{1}] nvarchar", addColumnsToTable, rName.Name);
                    }
                    {
                        addColumnsToTable = addColumnsToTable.TrimStart(',').Trim();
                        // Role columns go between the descriptive and session columns, as on SQL
                        // Server.
                        using (SQLiteCommand _tableCreationcmd = new SQLiteCommand(string.Format("CREATE TABLE Security_ConsolidatedPermissions([Type] nvarchar, [Name] nvarchar, [URL] nvarchar, [Item Relative URL] nvarchar, [User or Group] nvarchar, [Principal Type] nvarchar, [Permission Inherited From] nvarchar, {0}, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar, [Requested User] nvarchar, [Report Scope] nvarchar, [Report Site] nvarchar)", addColumnsToTable), _conn))
                        {
                            _tableCreationcmd.ExecuteNonQuery();
                        }
                    }
                    using (SQLiteCommand _maxSessionIndex2 = new SQLiteCommand("SELECT Max([Session Index]) FROM [Security_ConsolidatedPermissions]", _conn))
                    {
                        try
                        {
                            if (generate)
                            {
                                if (scheduleModeCurrent)
                                {
                                    // Parsed from text; on the freshly created table this fails
                                    // and is logged.
                                    sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                                }
                                else
                                {
                                    // Interactive generate path: the in-memory counter still
                                    // advances.
                                    sessionIndex = sessionIndex + 1;
                                }
                            }
                            else
                            {
                                sessionIndex = int.Parse(_maxSessionIndex2.ExecuteScalar().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "ConsolidatedTableCreate - sessionindex", ex.Message);
                        }
                    }
                    using (SQLiteCommand _maxDateTime2 = new SQLiteCommand("SELECT Max([Current Date]) FROM [Security_ConsolidatedPermissions]", _conn))
                    {
                        try
                        {
                            maxDateOfCollection = DateTime.Parse(_maxDateTime2.ExecuteScalar().ToString());
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "ConsolidatedTableCreate - maxdate", ex.Message);
                        }
                    }
                    DataTable dt = new DataTable();
                    // Empty literal in place of the absent Report List column.
                    SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT [Report Scope], '' AS [Report List], [Report Site] FROM {0} where ([Session Index]) in (select MAX ([Session Index]) as 'Session Index' FROM {0})", "[Security_ConsolidatedPermissions]"), _conn);
                    cmd.CommandTimeout = 0;
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
                    adapter.Fill(dt);
                    adapter.Dispose();
                    if (dt.Rows.Count > 0)
                    {
                        lastReportScope = dt.Rows[0][0].ToString();
                        lastReportList = dt.Rows[0][1].ToString();
                        lastReportSite = dt.Rows[0][2].ToString();
                    }
                    else
                    {
                        lastReportScope = "";
                        lastReportList = "";
                        lastReportSite = "";
                    }
                }
                #endregion
                // Reached only when the rebuild completed without an uncaught error.
                UserControls.ReportViewer.collectionTime = datetimeOfCollection;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "ConsolidatedTableCreate", ex.Message);
            }
        }

        #endregion

        #endregion

        #endregion

        #region Reusable Methods

        /// <summary>
        /// Converts text to a value for the named .NET type. Single quotes are doubled first for
        /// every type; integer, decimal, double and Boolean names return parsed values, DateTime
        /// and DateTimeOffset return yyyy-MM-dd HH:mm:ss text, and Byte[], Single, TimeSpan, Byte,
        /// Guid and unknown names return text wrapped in single quotes. A null value returns the
        /// matching SqlTypes null, or TimeSpan.Zero for TimeSpan. A failed parse is logged and the
        /// quote-doubled input text is returned.
        /// </summary>
        object ConvertValueStringToBasicType(string val, string typeName)
        {
            object converted;

            try
            {
                //Quate all single quotes
                if (val != null && val.Contains("'"))
                {
                    // Example: it's becomes it''s. This runs before any parsing, so a quote inside
                    // a number or date makes that parse fail.
                    val = val.Replace("'", "''");
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("GetConfiguration", "convertvaluetodbtype_singlequote", ex.Message);
            }

            // Fallback result: if a parse below throws, this quote-doubled text is what the method
            // returns.
            converted = val;
            try
            {
                switch (typeName)
                {
                    case "System.Int64":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlInt64.Null;
                            }
                            else
                            {
                                // Separators are removed before parsing, so "1,234" gives 1234;
                                // dots are removed too, so the text must hold a whole number.
                                if (val.Contains(","))
                                {
                                    val = val.Replace(",", "");
                                }
                                if (val.Contains("."))
                                {
                                    val = val.Replace(".", "");
                                }
                                // Int64.Parse reads the text with the current culture.
                                converted = Int64.Parse(val);
                            }
                            break;
                        }
                    case "System.Byte[]":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlBytes.Null;
                            }
                            else
                            {
                                // ASCII bytes written as hexadecimal without dashes and quoted, so
                                // "AB" gives '4142'; characters outside ASCII become question
                                // marks before the conversion.
                                converted = System.Text.Encoding.ASCII.GetBytes(val);
                                converted = string.Format("'{0}'", BitConverter.ToString((byte[])converted).Replace("-", ""));
                            }
                            break;
                        }
                    case "System.Boolean":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlBoolean.Null;
                            }
                            else
                            {
                                // Yes, no, 1 and 0 are turned into the words Boolean.Parse
                                // accepts; the tests ignore case, so YES works too. Any other text
                                // must already read true or false in some casing.
                                if (val.ToLower() == "yes")
                                {
                                    val = "true";
                                }
                                if (val.ToLower() == "no")
                                {
                                    val = "false";
                                }
                                if (val.ToLower() == "1")
                                {
                                    val = "true";
                                }
                                if (val.ToLower() == "0")
                                {
                                    val = "false";
                                }
                                converted = Boolean.Parse(val);
                            }
                            break;
                        }
                    case "System.DateTime":
                        {
                            if (val != null)
                            {
                                // Parsed with the invariant culture, so month-first MM/dd/yyyy
                                // input reads correctly, and returned as sortable yyyy-MM-dd
                                // HH:mm:ss text rather than a DateTime; any fraction of a second
                                // is dropped.
                                converted = Convert.ToDateTime(val, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                                converted = string.Format("{0}", converted);
                            }
                            else
                            {
                                converted = System.Data.SqlTypes.SqlDateTime.Null;
                            }
                            break;
                        }
                    case "System.DateTimeOffset":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlDateTime.Null;
                            }
                            else
                            {
                                // Handled exactly like DateTime, including the SqlDateTime null.
                                converted = Convert.ToDateTime(val, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                                converted = string.Format("{0}", converted);
                            }
                            break;
                        }
                    case "System.Decimal":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlDecimal.Null;
                            }
                            else
                            {
                                // Only commas are removed here; the dot stays as the decimal point
                                // for the invariant-culture parse, so "1,234.5" gives 1234.5.
                                if (val.Contains(","))
                                {
                                    val = val.Replace(",", "");
                                }
                                converted = decimal.Parse(val, CultureInfo.InvariantCulture);
                            }
                            break;
                        }
                    case "System.Double":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlDouble.Null;
                            }
                            else
                            {
                                if (val.Contains(","))
                                {
                                    val = val.Replace(",", "");
                                }
                                // Same handling as Decimal: "2,500.25" gives 2500.25 as a double.
                                converted = double.Parse(val, CultureInfo.InvariantCulture);
                            }
                            break;
                        }
                    case "System.Int32":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlInt32.Null;
                            }
                            else
                            {
                                // Example: "1,024" gives 1024. Counts supplied by the collection
                                // methods come from Count.ToString() and contain no separators.
                                if (val.Contains(","))
                                {
                                    val = val.Replace(",", "");
                                }
                                if (val.Contains("."))
                                {
                                    val = val.Replace(".", "");
                                }
                                converted = int.Parse(val);
                            }
                            break;
                        }
                    case "System.Single":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlSingle.Null;
                            }
                            else
                            {
                                // Parsed with the current culture and returned as quoted text of
                                // the parsed value rather than as a number.
                                converted = Single.Parse(val);
                                converted = string.Format("'{0}'", converted);
                            }
                            break;
                        }
                    case "System.Int16":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlInt16.Null;
                            }
                            else
                            {
                                if (val.Contains(","))
                                {
                                    val = val.Replace(",", "");
                                }
                                if (val.Contains("."))
                                {
                                    val = val.Replace(".", "");
                                }
                                // Int16 follows the Int32 rules; a value outside -32768 to 32767
                                // throws OverflowException, which is logged and leaves the
                                // quote-doubled text as the result.
                                converted = Int16.Parse(val);
                            }
                            break;
                        }
                    case "System.TimeSpan":
                        {
                            if (val == null)
                            {
                                // Unlike the other types, a null TimeSpan gives a zero duration
                                // instead of a SQL null.
                                converted = TimeSpan.Zero;
                            }
                            else
                            {
                                // Parsed, then returned as quoted text in TimeSpan's standard
                                // form, such as '01:30:00'.
                                converted = TimeSpan.Parse(val);
                                converted = string.Format("'{0}'", converted);
                            }
                            break;
                        }
                    case "System.Byte":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlByte.Null;
                            }
                            else
                            {
                                // Accepts 0 to 255 only; the parsed byte is returned as quoted
                                // text.
                                converted = byte.Parse(val);
                                converted = string.Format("'{0}'", converted);
                            }
                            break;
                        }
                    case "System.Guid":
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlGuid.Null;
                            }
                            else
                            {
                                // Guid.Parse accepts the usual layouts; the result is the quoted
                                // hyphenated form.
                                converted = Guid.Parse(val);
                                converted = string.Format("'{0}'", converted);
                            }
                            break;
                        }
                    // Any other type name, System.String included, gives the quote-doubled text
                    // wrapped in single quotes.
                    default:
                        {
                            if (val == null)
                            {
                                converted = System.Data.SqlTypes.SqlString.Null;
                            }
                            else
                            {
                                converted = val;
                                converted = string.Format("'{0}'", converted);
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Logs the failed conversion; the return below then hands back the fallback text.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "convertvalietodbtype", ex.Message);
            }
            return converted;
        }
        /// <summary>
        /// Reads one saved report back from SQL Server. For the listed tables, which must be passed
        /// exactly as written, bracketed and mostly with the dbo prefix, rows are matched on
        /// [Current Date] equal to this instance's collection time to the second; any other name
        /// falls back to matching [Session Index] against sessionIndex. filter, when not empty,
        /// adds one more condition. The connection is closed after the read, so the caller must
        /// reopen it before using it again; failures are logged and an empty table is returned.
        /// </summary>
        private DataTable GetRecordsFromSql(string tableName, SqlConnection sqlConn, string filter)
        {
            DataTable dt = new DataTable();
            string filterCmnd = string.Empty;
            try
            {
                // filter is SQL condition text joined with AND after the date or session
                // condition.
                if (filter != "")
                {
                    filterCmnd = string.Format(" AND {0}", filter);
                }
                string selectCommandString = string.Empty;
                // The user tables and the other listed tables use the same date match; they are
                // tested separately but build the same query.
                if (tableName == "[dbo].[Security_UserPermissions_2]" || tableName == "[dbo].[Security_BasicUserPermissions]")
                {
                    // The date is formatted as ConvertValueStringToBasicType stored it, yyyy-MM-dd
                    // HH:mm:ss, so the comparison finds the rows written in this run.
                    selectCommandString = string.Format("SELECT * FROM {0} where [Current Date] = '{1}' {2}", tableName, datetimeOfCollection.ToString("yyyy-MM-dd HH:mm:ss"), filterCmnd);
                }
                else if(tableName == "[dbo].[Security_FolderEffectivePermissions_2]" || tableName == "[dbo].[Security_SiteEffectivePermissions_2]" || tableName == "[dbo].[Security_ListEffectivePermissions_2]" || tableName == "[dbo].[Security_ListItemEffectivePermissions_3]" || tableName == "[dbo].[Security_ListNoUnique_1]" || tableName == "[dbo].[Security_SiteNoUnique_1]" || tableName == "[dbo].[Security_EmptyPermissions_1]" || tableName == "[dbo].[Security_GroupMembership_3]" || tableName == "[dbo].[Security_LimitedAccess_1]" || tableName == "[Security_ConsolidatedPermissions]")
                {
                    selectCommandString = string.Format("SELECT * FROM {0} where [Current Date] = '{1}' {2}", tableName, datetimeOfCollection.ToString("yyyy-MM-dd HH:mm:ss"), filterCmnd);
                }
                else
                {
                    // Tables outside both lists are matched on the shared session counter instead
                    // of the date.
                    selectCommandString = string.Format("SELECT * FROM {0} where [Session Index] = {1} {2}", tableName, sessionIndex, filterCmnd);
                }
                SqlCommand cmd = new SqlCommand(selectCommandString, sqlConn);
                // No time limit, since a complete report can be large.
                cmd.CommandTimeout = 0;
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    // Fill the DataTable
                    adapter.Fill(dt);
                }
                // Closes the caller's connection.
                sqlConn.Close();

                // Logs the query text and the row count for diagnosis.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logname, "getRecordsFromSql - diag - cmdtext", selectCommandString);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logname, "getRecordsFromSql - diag - recordscount", dt.Rows.Count);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Get Records From Sqlite DB
        /// </summary>
        private DataTable GetRecordsFromSqlliteDB(string tableName, SQLiteConnection ReportSampleConnection, string filter)
        {
            // Stays empty when the read fails or when tableName is none of the names listed below,
            // since no query text is built in that case.
            DataTable dt = new DataTable();
            string filterCmnd = string.Empty;
            try
            {
                if (filter != "")
                {
                    filterCmnd = string.Format(" AND {0}", filter);
                }
                string selectCommandString = string.Empty;
                // Names here carry no dbo prefix, as SQLite has no schemas; every listed table is
                // matched on [Current Date], never on the session number.
                if (tableName == "[Security_UserPermissions_2]" || tableName == "[Security_BasicUserPermissions]")
                {
                    // The same second-level text the rows were written with, so SQLite's text
                    // comparison finds them.
                    selectCommandString = string.Format("SELECT * FROM {0} where [Current Date] = '{1}' {2}", tableName, datetimeOfCollection.ToString("yyyy-MM-dd HH:mm:ss"), filterCmnd);
                }
                else if (tableName == "[Security_FolderEffectivePermissions_2]" || tableName == "[Security_SiteEffectivePermissions_2]" || tableName == "[Security_ListEffectivePermissions_2]" || tableName == "[Security_ListItemEffectivePermissions_3]" || tableName == "[Security_ListNoUnique_1]" || tableName == "[Security_SiteNoUnique_1]" || tableName == "[Security_EmptyPermissions_1]" || tableName == "[Security_GroupMembership_3]" || tableName == "[Security_LimitedAccess_1]" || tableName == "[Security_ConsolidatedPermissions]")
                {
                    selectCommandString = string.Format("SELECT * FROM {0} where [Current Date] = '{1}' {2}", tableName, datetimeOfCollection.ToString("yyyy-MM-dd HH:mm:ss"), filterCmnd);
                }
                SQLiteCommand cmd = new SQLiteCommand(selectCommandString, ReportSampleConnection);
                cmd.CommandTimeout = 0;
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                {
                    // Fill the DataTable
                    adapter.Fill(dt);
                }
                // Closes the caller's connection, as GetRecordsFromSql does.
                ReportSampleConnection.Close();
                // Logs the query text and row count for diagnosis.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logname, "getRecordsFromSqlite - diag - cmdtext", selectCommandString);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logname, "getRecordsFromSqlite - diag - recordscount", dt.Rows.Count);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromSql", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Reads one saved report back from an Access file by session number rather than by date:
        /// the two user tables use userSessionIndex, all others the shared sessionIndex, so the
        /// matching Create method has to have set that counter first. filter adds one condition
        /// when not empty. The connection is closed afterwards; failures are logged and an empty
        /// table is returned.
        /// </summary>
        private DataTable GetRecordsFromAccessDB(string tableName, OleDbConnection acConn, string filter)
        {
            string selectCommandString = string.Empty;
            DataTable dt = new DataTable();
            string filterCmnd = string.Empty;
            try
            {
                if (filter != "")
                {
                    filterCmnd = string.Format(" AND {0}", filter);
                }
                selectCommandString = string.Empty;
                if (tableName == "[Security_UserPermissions_2]" || tableName == "[Security_BasicUserPermissions]")
                {
                    // userSessionIndex is the stored maximum in view mode and one past it in
                    // generate mode, as the user-table Create methods set it.
                    selectCommandString = string.Format("SELECT * FROM {0} where [Session Index] = {1} {2}", tableName, userSessionIndex, filterCmnd);
                }
                else
                {
                    // Uses the shared counter as the Create method for this table left it.
                    selectCommandString = string.Format("SELECT * FROM {0} where [Session Index] = {1} {2}", tableName, sessionIndex, filterCmnd);
                }
                OleDbCommand cmd = new OleDbCommand(selectCommandString, acConn);
                cmd.CommandTimeout = 0;
                using (OleDbDataAdapter adapter = new OleDbDataAdapter(cmd))
                {
                    // Fill the DataTable
                    adapter.Fill(dt);
                }
                // Closes the caller's connection.
                acConn.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getRecordsFromMdb", ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Inserts every row of dataReport into the table named by tablenameUserPermissions, one
        /// INSERT per row with one parameter per column, in the DataTable's column order, so the
        /// column names must exist in that table. A value whose text form is empty is stored as
        /// NULL. A failing row is logged and skipped without stopping the rest. Rows stay in
        /// dataReport; the callers clear them afterwards.
        /// </summary>
        private void WriteToDatabase(Object sqlconnection, DataTable dataReport)
        {
            try
            {
                // Tested in the order SQL Server, Access, then SQLite for anything else; the type
                // names do not overlap, since sqliteconnection does not contain sqlconnection.
                if (sqlconnection.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection _conn = (SqlConnection)sqlconnection;
                    try
                    {
                        foreach (DataRow r in dataReport.Rows)
                        {
                            try
                            {
                                SqlCommand insertCommand = new SqlCommand();
                                StringBuilder builder = new StringBuilder();
                                // A table name that already carries brackets produces doubled
                                // brackets here, which are collapsed below.
                                builder.Append(string.Format("INSERT INTO [{0}] ", tablenameUserPermissions));
                                builder.Append("(");
                                foreach (DataColumn clmn in dataReport.Columns)
                                {
                                    try
                                    {
                                        builder.Append(string.Format("[{0}], ", clmn.ColumnName));
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                    }
                                }
                                // Removes the comma of the last ", " but keeps its space, so
                                // columns A and B read "([A], [B] )"; SQL ignores the extra space.
                                builder.Remove(builder.Length - 2, 1);
                                builder.Append(")");
                                builder.Append(" VALUES (");
                                int parameterIndex = 0;
                                foreach (DataColumn clmn in dataReport.Columns)
                                {
                                    // A value whose text form is empty is sent as NULL; any other
                                    // value is sent with its own type rather than as text.
                                    string columnval = r[clmn.ColumnName].ToString();
                                    if (columnval == "")
                                    {
                                        columnval = null;
                                    }
                                    // Parameter names run @p0, @p1 and so on in column order,
                                    // matching the placeholders appended to the VALUES list.
                                    string parameterName = string.Format("@p{0}", parameterIndex++);
                                    insertCommand.Parameters.AddWithValue(parameterName, columnval == null ? (object)DBNull.Value : r[clmn.ColumnName]);
                                    builder.Append(string.Format("{0}, ", parameterName));
                                }
                                builder.Remove(builder.Length - 2, 1);
                                string commandText = builder.Append(")").ToString();
                                // Collapses doubled brackets: a table name given as [Security_X]
                                // becomes [[Security_X]] above and [Security_X] again here.
                                if (commandText.ToLower().Contains("[["))
                                {
                                    commandText = commandText.Replace("[[", "[");
                                }
                                if (commandText.ToLower().Contains("]]"))
                                {
                                    commandText = commandText.Replace("]]", "]");
                                }
                                insertCommand.CommandText = commandText;
                                insertCommand.Connection = _conn;
                                // Each row runs as its own statement with no transaction, so rows
                                // inserted before a failing one remain.
                                insertCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "writetodatabase", ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "writetodatabase", ex.Message);
                    }
                }
                else if (sqlconnection.ToString().ToLower().Contains("oledbconnection"))
                {
                    // OleDb uses positional ? placeholders, so parameters must be added in exactly
                    // the column order of the column list; the names passed to AddWithValue play
                    // no part.
                    OleDbConnection _conn = (OleDbConnection)sqlconnection;
                    foreach (DataRow r in dataReport.Rows)
                    {
                        try
                        {
                            OleDbCommand insertCommand = new OleDbCommand();
                            StringBuilder builder = new StringBuilder();
                            builder.Append(string.Format("INSERT INTO [{0}] ", tablenameUserPermissions));
                            builder.Append("(");
                            foreach (DataColumn clmn in dataReport.Columns)
                            {
                                builder.Append(string.Format("[{0}], ", clmn.ColumnName));
                            }
                            builder.Remove(builder.Length - 2, 1);
                            builder.Append(")");
                            builder.Append(" VALUES (");
                            foreach (DataColumn clmn in dataReport.Columns)
                            {
                                string columnval = r[clmn.ColumnName].ToString();
                                // Same NULL rule as the SQL Server branch: values with empty text
                                // become DBNull.
                                insertCommand.Parameters.AddWithValue("?", columnval == "" ? (object)DBNull.Value : r[clmn.ColumnName]);
                                builder.Append("?, ");
                            }
                            builder.Remove(builder.Length - 2, 1);
                            string commandText = builder.Append(")").ToString();
                            // Brackets are collapsed unconditionally here; Replace changes nothing
                            // when none are doubled.
                            commandText = commandText.Replace("[[", "[").Replace("]]", "]");
                            insertCommand.CommandText = commandText;
                            insertCommand.Connection = _conn;
                            insertCommand.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "writetodatabase", ex.Message);
                        }
                    }
                }
                else
                {
                    SQLiteConnection _conn = (SQLiteConnection)sqlconnection;
                    try
                    {
                        // One command is reused for every row; its parameters are cleared at the
                        // start of each row.
                        using (SQLiteCommand cmd = _conn.CreateCommand())
                        {
                            // Grouping all inserts in one transaction avoids a separate commit per
                            // row; a row that throws is logged and the others are still committed.
                            using (SQLiteTransaction trans = _conn.BeginTransaction())
                            {
                                foreach (DataRow r in dataReport.Rows)
                                {
                                    try
                                    {
                                        // Without this, parameters from the previous row would
                                        // pile up on the reused command.
                                        cmd.Parameters.Clear();
                                        StringBuilder builder = new StringBuilder();
                                        builder.Append(string.Format("INSERT INTO [{0}] ", tablenameUserPermissions));
                                        builder.Append("(");
                                        foreach (DataColumn clmn in dataReport.Columns)
                                        {
                                            try
                                            {
                                                builder.Append(string.Format("[{0}], ", clmn.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
                                            }
                                        }
                                        builder.Remove(builder.Length - 2, 1);
                                        builder.Append(")");
                                        builder.Append(" VALUES (");
                                        int parameterIndex = 0;
                                        foreach (DataColumn clmn in dataReport.Columns)
                                        {
                                            string columnval = r[clmn.ColumnName].ToString();
                                            if (columnval == "")
                                            {
                                                columnval = null;
                                            }
                                            string parameterName = string.Format("@p{0}", parameterIndex++);
                                            cmd.Parameters.AddWithValue(parameterName, columnval == null ? (object)DBNull.Value : r[clmn.ColumnName]);
                                            builder.Append(string.Format("{0}, ", parameterName));
                                        }
                                        builder.Remove(builder.Length - 2, 1);
                                        {
                                            string commandText = builder.Append(")").ToString();
                                            if (commandText.ToLower().Contains("[["))
                                            {
                                                commandText = commandText.Replace("[[", "[");
                                            }
                                            if (commandText.ToLower().Contains("]]"))
                                            {
                                                commandText = commandText.Replace("]]", "]");
                                            }
                                            cmd.CommandText = commandText;
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "writetodatabase", ex.Message);
                                    }
                                }
                                // Commits every row that succeeded; if the commit fails, the outer
                                // catch logs it and disposing the transaction rolls it back.
                                trans.Commit();
                                cmd.Dispose();
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "writetodatabase", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "WritetoDatabase", ex.Message);
            }
        }

        /// <summary>
        /// Adds one column per name, in list order, to dataReport; a column added by name alone
        /// holds strings. The single try around the loop means a name that cannot be added, such as
        /// a duplicate, is logged and the names after it are not added.
        /// </summary>
        private void LoadColumnsInTable(List<string> columnCollection, ref DataTable dataReport)
        {
            try
            {
                foreach (string cName in columnCollection)
                {
                    dataReport.Columns.Add(cName);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("getsecurity", "LoadColumnsinTable", ex.Message);
            }
        }

        /// <summary>
        /// Lists table names for the database kind given by dbType, using only the connection
        /// argument that matches it, so the others may be null. It returns null when that
        /// connection is missing or not open, when dbType matches none of the three kinds, or when
        /// the query fails before the list is made; a failure while reading returns the names
        /// gathered so far.
        /// </summary>
        private List<string> GetAllTableNamesInDB(SqlConnection sqlconnection, OleDbConnection oleconnection, SQLiteConnection sqliteConnection, short dbType)
        {
            SqlCommand cmd = null;
            SqlDataReader reader = null;
            SQLiteDataReader sReader = null;
            List<string> reportName = null;
            try
            {
                if (dbType == (short)DatabaseType.MSAccess)
                {
                    //MDB
                    if (oleconnection != null && oleconnection.State == ConnectionState.Open)
                    {
                        System.Data.DataTable userTables = null;
                        // With no restrictions the schema holds every object; the loop keeps rows
                        // whose TABLE_TYPE is exactly TABLE, leaving out views and system tables.
                        userTables = oleconnection.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, null);
                        reportName = new List<string>();
                        for (int i = 0; i < userTables.Rows.Count; i++)
                        {
                            // Only return useable "TABLE" entries
                            if (userTables.Rows[i].ItemArray[userTables.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE")
                            {
                                // Column positions are looked up by name, so the schema's column
                                // order does not matter.
                                reportName.Add(userTables.Rows[i].ItemArray[userTables.Columns.IndexOf("TABLE_NAME")].ToString());
                            }
                        }
                    }
                }
                else if (dbType == (short)DatabaseType.MSSqlServer)
                {
                    //SQL Server
                    if (sqlconnection != null && sqlconnection.State == ConnectionState.Open)
                    {
                        // sys.tables lists the user tables of the current database by name,
                        // without their schema.
                        cmd = new SqlCommand("SELECT name FROM SYS.TABLES", sqlconnection);
                        reader = cmd.ExecuteReader();
                        cmd.Dispose();
                        reportName = new List<string>();
                        // Reads every name before the finally block closes the reader.
                        while (reader.Read()) { reportName.Add(reader[0].ToString()); }
                    }
                }
                else if (dbType == (short)DatabaseType.SQLite)
                {
                    //Sqlite
                    if (sqliteConnection != null && sqliteConnection.State == ConnectionState.Open)
                    {
                        // sqlite_master has one row per schema object; type 'table' selects the
                        // tables, ordered by name.
                        SQLiteCommand sqlite_cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY 1", sqliteConnection);
                        sReader = sqlite_cmd.ExecuteReader();
                        sqlite_cmd.Dispose();
                        reportName = new List<string>();
                        while (sReader.Read()) { reportName.Add(sReader[0].ToString()); }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged; reportName is then returned as far as it was filled, or null.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Getsecurity", "GetAllTableNamesinDB()", ex.Message);
            }
            finally
            {
                // Closes the SQL Server reader and disposes its command even when reading threw.
                if (reader != null)
                {
                    {
                        reader.Close();
                        reader = null;
                    }
                }
                if (cmd != null)
                {
                    cmd.Dispose();
                }
            }
            return reportName;
        }

        /// <summary>
        /// Maps the scope text in scopeVal, either a name without spaces or an already displayed
        /// label, to one display label. Each label maps to itself, so calling it again on its own
        /// output gives the same answer; GetSecurityCollection stores its result in scopeVal and
        /// the collection methods call it again for each row. Unknown text, an empty scopeVal
        /// included, yields Specific List Only.
        /// </summary>
        private string ConvertValue()
        {
            switch (scopeVal)
            {

                case "Specific List Only":
                case "Specificlistonly":
                    return "Specific List Only";
                // Connected-site and specified-site wordings share one label:
                // Alllistsintheconnectedsite gives All lists in the specified site.
                case "Alllistsintheconnectedsite":
                case "All lists in the specified site":
                    return "All lists in the specified site";
                case "Alllistsintheconnectedsiteanditssubsite":
                case "All lists in the specified site and its subsite":
                    return "All lists in the specified site and its subsite";
                // Example: Connectedsiteonly and Specifiedsiteonly both give Specified site only.
                case "Specifiedsiteonly":
                case "Specified site only":
                case "Connectedsiteonly":
                    return "Specified site only";
                case "Specifiedsiteanditssubsite":
                case "Specified site and its subsite":
                case "Connectedsiteanditssubsite":
                    return "Specified site and its subsite";
                // Any text not listed above falls back to the single-list label.
                default:
                    return "Specific List Only";
            }
        }

        #endregion Reusable Methods
    }
}
