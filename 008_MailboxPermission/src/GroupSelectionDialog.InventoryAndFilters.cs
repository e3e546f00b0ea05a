/*
 * Loads and filters the entries shown in a WPF picker dialog from a local cache database. The
 * database can be SQL Server, OLE DB or SQLite, and the code picks the provider from the runtime
 * type name of the connection object. GetUserAttributeInventory gets a connection from an XML
 * settings file, reads only the newest session of Cache_GroupUsers through one of three
 * GetRecordsFrom* helpers, and adds each row to lstGrps on the UI thread. InitializeTable creates
 * a cache table in the provider's dialect when it is absent, and stores the newest session index
 * and fetch time in the sessionIndex and lastFetchTime fields. Checkbox handlers keep
 * UserCollection, the Select button and the count label in step, and the group-type checkboxes
 * detach each other's Unchecked handlers while resetting so that only one reload runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Exchange.WebServices.Data;
using MailSuite.Support;
using SPOnlineReporter;
using static Pelvera.Office.Application.Logging.ErrorLog;
using UserAttributesDialog = IxneVio.UserAttributeMain;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using ServiceDetails = MailboxPermission.UserPickerWindow.ServiceDetails;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    public partial class GroupSelectionDialog : Window
    {
        /// <summary>
        /// Lists the users of the given object type from the cache database.
        /// <param name="strGroupName">Object type to be searched</param>
        /// </summary>
        private void GetUserAttributeInventory(string strGroupName)
        {
            // Any failure in reading settings, querying or the UI update is logged under
            // GetUsersFromGroups, and the method then returns without reaching the final block
            // that shows the count and hides pbLoading.
            try
            {
                #region Variables
                int intCount = 1;
                string logFOlder = GetInventory.getLogFOlder();
                // The settings file is ServerSettings.XML in a fixed subfolder of the folder
                // returned by GetInventory.getLogFOlder.
                string strServerSettingFilePath = string.Format("{0}\\{1}\\{2}.XML", logFOlder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string serverName = string.Empty;
                DatabaseSettings db1 = new DatabaseSettings();
                string userName = string.Empty;
                string password = string.Empty;
                short dbType = 0;
                short authenticationMode = 0;
                // GetSqlServerSettingsFromXML fills the ref arguments and returns the connection
                // for the tenant in Valuestore.TenantName; the casts below show that its concrete
                // type decides which query helper runs.
                object conn = db1.GetSqlServerSettingsFromXML(strServerSettingFilePath, ref authenticationMode, ref serverName, ref userName, ref password, ref dbType, Valuestore.TenantName);

                DataTable dtbl = new DataTable();
                // Doubling single quotes keeps the literal valid once it is wrapped in quotes
                // below: a value O'Neil ends up as 'O''Neil' in the filter.
                if (!string.IsNullOrEmpty(strGroupName) && strGroupName.ToString().Contains("'"))
                {
                    strGroupName = strGroupName.ToString().Replace("'", "''");
                }
                // The helper appends this condition with AND after its latest-session test, so
                // type X on SQL Server runs "... where [Session Index] in (select MAX ([Session
                // Index]) ...) AND [ObjectType] = 'X'".
                string strfilter = string.Format("[ObjectType] = '{0}'", strGroupName);
                #endregion

                // The default ToString of a connection returns its full type name, lower-cased
                // here, e.g. "system.data.sqlclient.sqlconnection"; the SQLite type name contains
                // "sqliteconnection", which does not match "sqlconnection", so SQLite falls to the
                // last branch.
                if (conn.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection sqlCon = (SqlConnection)conn;
                    // Only the SQL Server query uses the schema-qualified [dbo] name; the OLE DB
                    // and SQLite branches pass the bracketed table name alone.
                    dtbl = GetRecordsFromSql("[dbo].[Cache_GroupUsers]", sqlCon, strfilter);
                }
                    else if (conn.ToString().ToLower().Contains("oledbconnection"))
                    {
                        OleDbConnection mdbCon = (OleDbConnection)conn;
                        dtbl = GetRecordsFromMdb("[Cache_GroupUsers]", mdbCon, strfilter);
                    }
                else
                {
                    SQLiteConnection slqCon = (SQLiteConnection)conn;
                    dtbl = GetRecordsFromSLQ("[Cache_GroupUsers]", slqCon, strfilter);            
                }
                // WPF rejects direct changes to Items while an ItemsSource is bound, so detaching
                // it first is what allows the Items.Add calls below; Dispatcher.Invoke lets this
                // method run on a thread that does not own the controls.
                Dispatcher.Invoke(new Action(() =>
                {
                    lstGrps.ItemsSource = null;
                }));
                if (dtbl.Rows.Count > 0)
                {
                    List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                    // Fields are taken by position in the SELECT * result: column 0 becomes the
                    // name and column 1 the e-mail address.
                    foreach (DataRow dtrow in dtbl.Rows)
                    {
                        // A row that fails is logged and skipped, and the remaining rows are still
                        // added.
                        try
                        {
                            bool lstItem = false;
                            string lstName = dtrow[0].ToString();
                            string lstEmailAddr = dtrow[1].ToString();
                            // The call is synchronous and is made once per row, so the calling
                            // thread waits until each item is in the list before reading the next
                            // row.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                ListviewCol datacollection = new ListviewCol();
                                // Every added row starts with lstItem set to false.
                                datacollection.lstItem = lstItem;
                                datacollection.lstName = lstName;
                                datacollection.lstEmailAddr = lstEmailAddr;
                                lstGrps.Items.Add(datacollection);
                            }));
                            intCount += 1;
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "GetUsersFromGroups", exp.Message);
                        }
                    }
                    
                    Dispatcher.Invoke(new Action(() =>
                    {
                        users.Content = string.Concat(lstGrps.Items.Count, " user(s) found.");
                    }));
                }
                // This block also runs when the query returned no rows, so the label is always
                // made visible, the progress bar hidden, and the count read from lstGrps.Items as
                // it stands.
                Dispatcher.Invoke(new Action(() =>
                {
                    users.Visibility = Visibility.Visible;
                    pbLoading.Visibility = Visibility.Hidden;
                    users.Content = string.Concat(this.lstGrps.Items.Count, " user(s) found.");
                }));
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "GetUsersFromGroups", exp.Message);
            }
        }
        /// <summary>
        /// Resolves the data folder. When settings.xml exists in a fixed subfolder of
        /// CommonApplicationData, the folder is the Location value of its AppdataFolder elements;
        /// otherwise it is a fixed subfolder of CommonDocuments. The result is created if missing
        /// and returned, or an empty string is returned after a logged failure.
        /// </summary>
        public static string getLogFOlder()
        {
            string strtemproFile = string.Empty;
            try
            {
                // The config folder is created on first use; its absence is not treated as an
                // error.
                string loc = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(loc))
                {
                    Directory.CreateDirectory(loc);
                }
                string xmlpath = string.Format(@"{0}\settings.xml", loc);
                if (!File.Exists(xmlpath))
                {
                    strtemproFile = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                else
                {
                    // Every AppdataFolder element is visited and each one overwrites the result,
                    // so with two elements the last Location wins; an element without a Location
                    // child throws, is logged under EvalSiteRead, and leaves the previous value in
                    // place.
                    var content = System.Xml.Linq.XDocument.Load(xmlpath).Descendants("AppdataFolder");
                    foreach (System.Xml.Linq.XElement item in content)
                    {
                        try
                        {
                            strtemproFile = item.Element("Location").Value;
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "EvalSiteRead", exp.Message);
                        }
                    }
                }
                // If no element supplied a value, strtemproFile is still empty,
                // Directory.CreateDirectory throws on the empty path, and the outer catch logs it,
                // so the caller receives an empty string.
                if (!Directory.Exists(strtemproFile))
                {
                    Directory.CreateDirectory(strtemproFile);
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "getlogfolder()", exp.Message);
            }
            return strtemproFile;
        }
        /// <summary>
        /// Uses the shared _objConn to make sure tableName exists, then loads the highest [Session
        /// Index] into sessionIndex and the latest [Current Date] into lastFetchTime and shows that
        /// time in lblsync. Cache_UserAttributeMailbox gets extra user, licence, service, location
        /// and logon columns; every other name gets the shorter layout with [Modified Date].
        /// </summary>
        private void InitializeTable(string tableName)
        {
            try
            {
                // Uses the same type-name test as GetUserAttributeInventory, but checks OLE DB
                // first.
                if (_objConn.ToString().ToLower().Contains("oledbconnection"))
                {
                    OleDbConnection conn = (OleDbConnection)_objConn;
                    try
                    {
                        // Open errors are swallowed, so an already open connection (ADO.NET throws
                        // when Open is called twice) does not stop the method; a connection that
                        // really cannot open fails at the first command and is logged by the outer
                        // catch.
                        conn.Open();
                    }
                    catch
                    {
                    }
                    // For GetSchema("Tables") the fourth restriction is the table type, so only
                    // user tables are listed; in each returned row, item 2 is the table name.
                    string[] restritns = { null, null, null, "TABLE" };
                    List<string> lstTables = new List<string>();
                    foreach (DataRow row in conn.GetSchema("Tables", restritns).Rows)
                    {
                        try
                        {
                            lstTables.Add(row.ItemArray[2].ToString());
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "TableCreate", exp.Message);
                        }
                    }
                    // The OLE DB branch checks the schema list itself before issuing a plain
                    // CREATE TABLE, while the SQL Server and SQLite branches put the existence
                    // test inside the statement.
                    if (!lstTables.Contains(tableName))
                    {
                        if (tableName == "Cache_UserAttributeMailbox")
                        {
                            string strCom3 = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [First Name] LONGTEXT, [Last Name] LONGTEXT, [Department] LONGTEXT, [Title] LONGTEXT, [Is Licensed] LONGTEXT, [Licenses] LONGTEXT, [Service Name] LONGTEXT, [Service Type] LONGTEXT, [Service Status] LONGTEXT, [City] LONGTEXT, [State] LONGTEXT, [Country] LONGTEXT, [Usage Location] LONGTEXT, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] integer, [Current Date] datetime, [Context Login] LONGTEXT)", tableName);
                            using (OleDbCommand cmd = new OleDbCommand(strCom3, conn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            string strCom3 = string.Format("CREATE TABLE [{0}] ([Display Name] LONGTEXT, [E-mail Address] LONGTEXT, [Distinguished Name] LONGTEXT, [Alias] LONGTEXT, [Identity] LONGTEXT, [ObjectType] LONGTEXT, [Recipient Type] LONGTEXT, [Created Date] datetime, [Modified Date] datetime, [Session Index] integer,[Current Date] datetime, [Context Login] LONGTEXT)", tableName);
                            using (OleDbCommand cmd = new OleDbCommand(strCom3, conn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    // MAX over an empty table returns DBNull, the cast then throws, the error is
                    // logged, and sessionIndex keeps the value it held before.
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), conn))
                    {
                        try
                        {
                            sessionIndex = (int)cmd.ExecuteScalar();
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "TableCreate", exp.Message);
                        }
                    }
                    // The same empty-table rule applies here: lastFetchTime stays unchanged when
                    // no [Current Date] exists yet.
                    using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), conn))
                    {
                        try
                        {
                            lastFetchTime = (DateTime)cmd.ExecuteScalar();
                        }
                        catch (Exception exp)
                        {
                            ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "TableCreate", exp.Message);
                        }
                    }
                }
                else if (_objConn.ToString().ToLower().Contains("sqlconnection"))
                {
                    SqlConnection conn = (SqlConnection)_objConn;
                    try
                    {
                        conn.Open();
                    }
                    catch
                    { }
                    string strCom4 = string.Empty;
                    if (tableName == "Cache_UserAttributeMailbox")
                    {
                        // The sysobjects check and CREATE run as one batch; tableName fills both
                        // placeholders, quoted in the test and unquoted in CREATE.
                        strCom4 = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max),  [First Name] nvarchar(max), [Last Name] nvarchar(max), [Department] nvarchar(max), [Title] nvarchar(max), [Is Licensed] nvarchar(max), [Licenses] nvarchar(max), [Service Name] nvarchar(max), [Service Type] nvarchar(max), [Service Status] nvarchar(max), [City] nvarchar(max), [State] nvarchar(max), [Country] nvarchar(max), [Usage Location] nvarchar(max), [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }
                    else
                    {
                        strCom4 = string.Format("If not exists (select name from sysobjects where name = '{0}') CREATE TABLE {1}([Display Name] nvarchar(max),[E-mail Address] nvarchar(max),[Distinguished Name] nvarchar(max),[Alias] nvarchar(max), [Identity] nvarchar(max), [ObjectType] nvarchar(max), [Recipient Type] nvarchar(max), [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar(max))", tableName, tableName);
                    }
                    using (SqlCommand cmd = new SqlCommand(strCom4, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    // In this branch the reads use the [dbo] prefix, and failures, including the
                    // DBNull cast on an empty table, are ignored without logging.
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([Session Index]) FROM [dbo].[{0}]", tableName), conn))
                    {
                        try
                        {
                            sessionIndex = (int)cmd.ExecuteScalar();
                        }
                        catch
                        {
                        }
                    }
                    using (SqlCommand cmd = new SqlCommand(string.Format("SELECT Max([Current Date]) FROM [dbo].[{0}]", tableName), conn))
                    {
                        try
                        {
                            lastFetchTime = (DateTime)cmd.ExecuteScalar();
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                
                    SQLiteConnection conn = (SQLiteConnection)_objConn;
                    try
                    {
                        conn.Open();
                   
                    }
                    catch
                    {
                    }
                    string strCom4 = string.Empty;
                    if (tableName == "Cache_UserAttributeMailbox")
                    {
                        // IF NOT EXISTS is part of the SQLite statement itself; column types such
                        // as nvarchar without a length are accepted by SQLite.
                        strCom4 = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar,  [First Name] nvarchar, [Last Name] nvarchar, [Department] nvarchar, [Title] nvarchar, [Is Licensed] nvarchar, [Licenses] nvarchar, [Service Name] nvarchar, [Service Type] nvarchar, [Service Status] nvarchar, [City] nvarchar, [State] nvarchar, [Country] nvarchar, [Usage Location] nvarchar, [Created Date] datetime, [Last Password Change] datetime, [Last Logon] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }
                    else
                    {
                        strCom4 = string.Format("CREATE TABLE If not exists {1}([Display Name] nvarchar,[E-mail Address] nvarchar,[Distinguished Name] nvarchar,[Alias] nvarchar, [Identity] nvarchar, [ObjectType] nvarchar, [Recipient Type] nvarchar, [Created Date] datetime, [Modified Date] datetime, [Session Index] int, [Current Date] datetime, [Context Login] nvarchar)", tableName, tableName);
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(strCom4, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(String.Format("SELECT Max([Session Index]) FROM [{0}]", tableName), conn))
                    {
                        try
                        {
                            // The value is parsed from its text form instead of cast, so any
                            // numeric or text type the provider returns works; on an empty table
                            // DBNull gives empty text, Parse throws, and the field keeps its
                            // earlier value.
                            sessionIndex = int.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch
                        {
                        }
                    }
                    using (SQLiteCommand cmd = new SQLiteCommand(String.Format("SELECT Max([Current Date]) FROM [{0}]", tableName), conn))
                    {
                        try
                        {
                            lastFetchTime = DateTime.Parse(cmd.ExecuteScalar().ToString());
                        }
                        catch
                        {
                        }
                    }
                }
                // The label shows whatever lastFetchTime holds, which is an earlier value when
                // both reads failed.
                Dispatcher.Invoke(new Action(() =>
                {
                    lblsync.Content = lastFetchTime.ToString();
                }));
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "TableCreate", exp.Message);
            }
        }
        /// <summary>
        /// Returns true only when the default proxy reports an address; when no proxy is set,
        /// Address is null, reading AbsoluteUri throws, and the catch maps that to false.
        /// </summary>
        private bool CheckForProxy()
        {
            bool blchk = false;
            try
            {
                string proxyuri = WebProxy.GetDefaultProxy().Address.AbsoluteUri;
                if (proxyuri != string.Empty)
                {
                    blchk = true;
                }
            }
            catch (System.Exception)
            {
                blchk = false;
            }
            return blchk;
        }
        /// <summary>
        /// Returns every column of the rows carrying the highest [Session Index] in tableName,
        /// optionally narrowed by whereclause; on any error the failure is logged and the table is
        /// returned as far as it was filled.
        /// </summary>
        private DataTable GetRecordsFromSql(string tableName, SqlConnection sqlConnection, string whereclause)
        {
            DataTable dt = new DataTable();
            string strsqlFilter = string.Empty;
            SqlDataAdapter sqlAdpter = null;
            try
            {
                // whereclause must be a bare condition because it is prefixed with AND; an empty
                // string adds no filter, while null also passes this test and produces a trailing
                // " AND ", whose syntax error is caught and logged.
                if (whereclause != "")
                {
                    strsqlFilter = string.Format(" AND {0}", whereclause);
                }
                string strquery = string.Empty;
                // For tableName T and filter F the text is "SELECT * FROM T where [Session Index]
                // in (select MAX ([Session Index]) as 'SessionIndex' FROM T)  AND F"; a
                // CommandTimeout of 0 means ADO.NET waits without limit.
                sqlAdpter = new SqlDataAdapter(new SqlCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, strsqlFilter), sqlConnection)
                {
                    CommandTimeout = 0
                });
                sqlAdpter.Fill(dt);
                // Close runs only after a successful Fill, and it leaves the connection closed
                // even if it was open before the call.
                sqlConnection.Close();
                sqlAdpter.Dispose();
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "getRecordsFromSql", exp.Message);
            }
            return dt;
        }        
        /// <summary>
        /// SQLite counterpart of GetRecordsFromSql with the same query shape, filter rule and
        /// closing behaviour; errors are logged under the same getRecordsFromSql name.
        /// </summary>
        private DataTable GetRecordsFromSLQ(string tableName, SQLiteConnection dbconn, string whereclause)
        {
            DataTable dt = new DataTable();
            string strsqlFilter = string.Empty;
            SQLiteDataAdapter slqAdpter = null;
            try
            {
                if (whereclause != "")
                {
                    strsqlFilter = string.Format(" AND {0}", whereclause);
                }
                string strquery = string.Empty;
                slqAdpter = new SQLiteDataAdapter(new SQLiteCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, strsqlFilter), dbconn)
                {
                    CommandTimeout = 0
                });
                slqAdpter.Fill(dt);
                dbconn.Close();
                slqAdpter.Dispose();
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "getRecordsFromSql", exp.Message);
            }
            return dt;
        }
        /// <summary>
        /// OLE DB counterpart of GetRecordsFromSql with the same query shape and filter rule; the
        /// connection is closed after a successful Fill.
        /// </summary>
        private DataTable GetRecordsFromMdb(string tableName, OleDbConnection mdbConnection, string whereclause)
        {
            DataTable dt = new DataTable();
            string strsqlFilter = string.Empty;
            try
            {
                OleDbDataAdapter mdbcmd1;
                if (whereclause != "")
                {
                    strsqlFilter = string.Format(" AND {0}", whereclause);
                }
                string strquery = string.Empty;
                mdbcmd1 = new OleDbDataAdapter(new OleDbCommand(string.Format("SELECT * FROM {0} where [Session Index] in (select MAX ([Session Index]) as 'SessionIndex' FROM {0}) {1}", tableName, strsqlFilter), mdbConnection)
                {
                    CommandTimeout = 0
                });
                mdbcmd1.Fill(dt);
                mdbConnection.Close();
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "getRecordsFromMdb", exp.Message);
            }
            return dt;
        }
        /// <summary>
        /// Converts a text value for the column type named by strtype, which is a .NET type full
        /// name. Null input gives the matching SqlTypes null marker (TimeSpan gives TimeSpan.Zero).
        /// Other input gives parsed numbers and booleans, unquoted date, DateTimeOffset and Single
        /// text, and single-quoted text for byte arrays, time spans, bytes, GUIDs and every other
        /// type.
        /// </summary>
        private object convertvaluetodbtype_singlequote(string strValue, string strtype)
        {
            object strxValue;            
            try
            {
                // Quotes are doubled only for System.String, so "it's" becomes "it''s" before the
                // default case wraps it as 'it''s'.
                if (((strValue != null) && (strtype == "System.String")) && strValue.ToString().Contains("'"))
                {
                    strValue = strValue.ToString().Replace("'", "''");
                }
            }
            catch (Exception ex)
            { 
                ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "convertvaluetodbtype_singlequote", ex.Message);
            }
                // This escaped text is the fallback result: if a parse below throws, the method
                // returns it, or any value the failing case had already assigned.
                strxValue = strValue;
            try
            {
                switch (strtype)
                {
                    case "System.Int64":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlInt64.Null;
                        }
                        else
                        {
                            // Every ',' and '.' is removed before parsing, e.g. "1,234" becomes
                            // 1234.
                            if (strValue.Contains(","))
                            {
                                strValue = strValue.Replace(",", "");
                            }
                            if (strValue.Contains("."))
                            {
                                strValue = strValue.Replace(".", "");
                            }
                            strxValue = Int64.Parse(strValue);
                        } break;
                    case "System.Byte[]":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlBytes.Null;
                        }
                        else
                        {
                            strxValue = System.Text.ASCIIEncoding.ASCII.GetBytes(strValue);
                            // ASCII bytes are written as hex without dashes and quoted, e.g. "AB"
                            // gives bytes 41 and 42, BitConverter text "41-42", and the result
                            // "'4142'".
                            strxValue = string.Format(@"'{0}'", BitConverter.ToString((byte[])strxValue).Replace("-", ""));
                        } break;
                    case "System.Boolean":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlBoolean.Null;
                        }
                        else
                        {
                            // yes, no, 1 and 0 are mapped first; any other text goes to
                            // Boolean.Parse, which accepts true or false in any letter case and
                            // otherwise throws into the catch below.
                            if (strValue.ToLower() == "yes") { strValue = "true"; }
                            if (strValue.ToLower() == "no") { strValue = "false"; }
                            if (strValue.ToLower() == "1") { strValue = "true"; }
                            if (strValue.ToLower() == "0") { strValue = "false"; }

                            strxValue = Boolean.Parse(strValue);
                        } break;
                    case "System.DateTime":
                        if (strValue != null)
                        {
                            // The value is parsed with the invariant culture and returned as
                            // unquoted "yyyy-MM-dd HH:mm:ss" text.
                            strxValue = Convert.ToDateTime(strValue, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss"); ;
                            strxValue = string.Format(@"{0}", strxValue);
                        }
                        else
                        {
                            strxValue = System.Data.SqlTypes.SqlDateTime.Null;
                        } break;
                    // Uses the SqlDateTime null marker and the same text format as
                    // System.DateTime.
                    case "System.DateTimeOffset":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlDateTime.Null;
                        }
                        else
                        {
                            strxValue = Convert.ToDateTime(strValue, System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            strxValue = string.Format(@"{0}", strxValue);
                        } break;
                    case "System.Decimal":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlDecimal.Null;
                        }
                        else
                        {
                            // Only commas are removed here and '.' stays as the decimal point
                            // under the invariant culture, so "1,234.5" gives 1234.5.
                            if (strValue.Contains(","))
                            {
                                strValue = strValue.Replace(",", "");
                            }
                            strxValue = Decimal.Parse(strValue, System.Globalization.CultureInfo.InvariantCulture);
                        } break;
                    case "System.Double":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlDouble.Null;
                        }
                        else
                        {
                            if (strValue.Contains(","))
                            {
                                strValue = strValue.Replace(",", "");
                            }
                            strxValue = double.Parse(strValue, System.Globalization.CultureInfo.InvariantCulture);
                        } break;
                    case "System.Int32":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlInt32.Null;
                        }
                        else
                        {
                            // Same stripping as Int64; a number too large for the type, e.g.
                            // "40000" for Int16, throws OverflowException, which is caught and
                            // leaves the escaped text as the result.
                            if (strValue.Contains(","))
                            {
                                strValue = strValue.Replace(",", "");
                            }
                            if (strValue.Contains("."))
                            {
                                strValue = strValue.Replace(".", "");
                            }
                            strxValue = Int32.Parse(strValue);
                        } break;
                    case "System.Single":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlSingle.Null;
                        }
                        else
                        {
                            // The number is parsed with the current culture and turned back into
                            // unquoted text.
                            strxValue = Single.Parse(strValue);
                            strxValue = string.Format(@"{0}", strxValue);
                        } break;
                    case "System.Int16":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlInt16.Null;
                        }
                        else
                        {
                            if (strValue.Contains(","))
                            {
                                strValue = strValue.Replace(",", "");
                            }
                            if (strValue.Contains("."))
                            {
                                strValue = strValue.Replace(".", "");
                            }
                            strxValue = Int16.Parse(strValue);
                        } break;
                    case "System.TimeSpan":
                        if (strValue == null)
                        {
                            // A null TimeSpan becomes TimeSpan.Zero rather than a null marker;
                            // otherwise the value is quoted, e.g. "01:30:00" gives "'01:30:00'".
                            strxValue = System.TimeSpan.Zero;
                        }
                        else
                        {
                            strxValue = TimeSpan.Parse(strValue);
                            strxValue = string.Format(@"'{0}'", strxValue);
                        } break;
                    case "System.Byte":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlByte.Null;
                        }
                        else
                        {
                            strxValue = Byte.Parse(strValue);
                            strxValue = string.Format(@"'{0}'", strxValue);
                        } break;
                    case "System.Guid":
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlGuid.Null;
                        }
                        else
                        {
                            strxValue = Guid.Parse(strValue);
                            // Parsing normalises the GUID to its default lower-case hyphenated
                            // form before it is quoted.
                            strxValue = string.Format(@"'{0}'", strxValue);
                        } break;
                    // System.String has no case of its own, so strings and every unlisted type
                    // come here and are single-quoted.
                    default:
                        if (strValue == null)
                        {
                            strxValue = System.Data.SqlTypes.SqlString.Null;
                        }
                        else
                        {
                            strxValue = strValue;
                            strxValue = string.Format(@"'{0}'", strxValue);
                        } break;
                }                    
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "ConvertValueToDbType", ex.Message);
            }
            return strxValue;
        }
        /// <summary>
        /// Rebuilds SelectedGroupColl on each click from UserCollection, keeping only the first
        /// element of each value array, then requests cancellation of background work and closes;
        /// with nothing selected it shows a warning and leaves the dialog open.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            SelectedGroupColl = new Dictionary<string, string[]>();
            if (this.UserCollection.Count > 0)
            {
                foreach (KeyValuePair<string, string[]> item in this.UserCollection)
                {
                    SelectedGroupColl.Add(item.Key, new string[1] { item.Value[0] });
                }
                StopBackgroundProcess();
                Close();
            }
            else
            {
                MessageBox.Show("Select atleast one group to proceed", "Group Picker", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// CancelAsync only requests cancellation; any exception from it is ignored so that closing
        /// still goes ahead.
        /// </summary>
        private void StopBackgroundProcess()
        {
            try
            {
                worker.CancelAsync();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Closes without touching SelectedGroupColl and without calling StopBackgroundProcess.
        /// </summary>
        private void Cnclbtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Matches the checkbox Tag against lstName of the list items and adds each match to
        /// UserCollection, keyed by MBEmailAddress with MBName as the value; Select is then enabled
        /// only while at least one entry exists, and the label reads e.g. "2 selected of 10."
        /// </summary>
        private void checkgrp_Checked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox chkGrp = sender as System.Windows.Controls.CheckBox;
            string Tagval = chkGrp.Tag.ToString();
            // Because the match is on the name, one checkbox selects every row that shares that
            // lstName.
            IEnumerable<ListviewCol> li =  from ListviewCol item in lstGrps.Items where item.lstName == Tagval select item;
            if (li.ToList().Count > 0)
            {
                foreach (ListviewCol Val in li.ToList())
                {
                    this.UserCollection.Add(Val.MBEmailAddress, new string[1] { Val.MBName });
                }
            }
            if (this.UserCollection.Count > 0)
            {
                Select_btn.IsEnabled = true;
            }
            else
            {
                Select_btn.IsEnabled = false;
            }
            users.Content = string.Format("{0} selected of {1}.", this.UserCollection.Count, lstGrps.Items.Count);
        }
        /// <summary>
        /// Mirror of checkgrp_Checked: removes the matching entries by MBEmailAddress and updates
        /// the button and label in the same way.
        /// </summary>
        private void checkgrp_Unchecked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox chkGrp = sender as System.Windows.Controls.CheckBox;
            string Tagval = chkGrp.Tag.ToString();
            IEnumerable<ListviewCol> li =
                    from ListviewCol item in lstGrps.Items
                    where item.lstName == Tagval
                    select item;
            if (li.ToList().Count > 0)
            {
                foreach (ListviewCol Val in li.ToList())
                {
                    this.UserCollection.Remove(Val.MBEmailAddress);
                }
            }
            if (this.UserCollection.Count > 0)
            {
                Select_btn.IsEnabled = true;
            }
            else
            {
                Select_btn.IsEnabled = false;
            }
            users.Content = string.Format("{0} selected of {1}.", this.UserCollection.Count, lstGrps.Items.Count);
        }
        /// <summary>
        /// Each handler is detached before its checkbox is cleared and reattached afterwards, so
        /// chkDisGrp_Unchecked and chkExcludeGrpAttr_Unchecked do not fire and call
        /// fGrpMgmt(string.Empty); only the call below runs.
        /// </summary>
        private void chkActivegroup_Checked(object sender, RoutedEventArgs e)
        {
            txtOU.IsEnabled = false;
            chkDisGrp.Unchecked -= new RoutedEventHandler(chkDisGrp_Unchecked);
            chkDisGrp.IsChecked = false;
            chkDisGrp.Unchecked += new RoutedEventHandler(chkDisGrp_Unchecked);
            ExcludeGrpAttr.Unchecked -= new RoutedEventHandler(chkExcludeGrpAttr_Unchecked);
            ExcludeGrpAttr.IsChecked = false;
            ExcludeGrpAttr.Unchecked += new RoutedEventHandler(chkExcludeGrpAttr_Unchecked);
            fGrpMgmt("MailUniversalSecurityGroup");
        }
        private void chkOU_Unchecked(object sender, RoutedEventArgs e)
        {
            fGrpMgmt(string.Empty);
        }
        /// <summary>
        /// Resets chkOU and ExcludeGrpAttr with their Unchecked handlers detached, so the only
        /// reload is fGrpMgmt with "MailUniversalDistributionGroup".
        /// </summary>
        private void chkActivegroup_Unchecked(object sender, RoutedEventArgs e)
        {
            lstGrps.ItemsSource = null;
            txtOU.IsEnabled = false;
            chkOU.Unchecked -= new RoutedEventHandler(chkOU_Unchecked);
            chkOU.IsChecked = false;
            chkOU.Unchecked += new RoutedEventHandler(chkOU_Unchecked);
            ExcludeGrpAttr.Unchecked -= new RoutedEventHandler(chkExcludeGrpAttr_Unchecked);
            ExcludeGrpAttr.IsChecked = false;
            ExcludeGrpAttr.Unchecked += new RoutedEventHandler(chkExcludeGrpAttr_Unchecked);
            fGrpMgmt("MailUniversalDistributionGroup");
        }
        /// <summary>
        /// Clearing ItemsSource before fGrpMgmt(string.Empty) leaves the list empty while the new
        /// load starts.
        /// </summary>
        private void chkDisGrp_Unchecked(object sender, RoutedEventArgs e)
        {
            lstGrps.ItemsSource = null;
            fGrpMgmt(string.Empty);
        }
        /// <summary>
        /// This path clears the list and the other choices without loading anything. It only
        /// enables txtOU for the next step.
        /// </summary>
        private void chkOU_Checked(object sender, RoutedEventArgs e)
        {
            lstGrps.ItemsSource = null;
            users.Visibility = Visibility.Hidden;
            chkDisGrp.Unchecked -= new RoutedEventHandler(chkDisGrp_Unchecked);
            chkDisGrp.IsChecked = false;
            chkDisGrp.Unchecked += new RoutedEventHandler(chkDisGrp_Unchecked);
            // chkOU is unchecked from inside its own Checked handler with chkOU_Unchecked
            // detached, so fGrpMgmt(string.Empty) is not triggered by it.
            chkOU.Unchecked -= new RoutedEventHandler(chkOU_Unchecked);
            chkOU.IsChecked = false;
            chkOU.Unchecked += new RoutedEventHandler(chkOU_Unchecked);
            txtOU.IsEnabled = true;
        }
        /// <summary>
        /// Any exception from the reset or from fGrpMgmt is logged under
        /// chkExcludeGrpAttr_Unchecked and is not passed on to the caller.
        /// </summary>
        private void chkExcludeGrpAttr_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                lstGrps.ItemsSource = null;
                txtOU.IsEnabled = false;
                fGrpMgmt(string.Empty);
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(GroupSelectionDialog.ModuleName, "chkExcludeGrpAttr_Unchecked", exp.Message);
            }
        }
    }
}
