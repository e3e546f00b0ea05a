/*
 * Builds three top-ten charts from per-run snapshot tables, and enumerates public folders through
 * Exchange Web Services into one of those tables. Each method reads a connection and a dbType from
 * the ServerSettings XML file under the log folder, and dbType 0, 1 and 2 select OleDb, SQL Server
 * and SQLite commands. Every stored row carries a Session Index, and a run's index is the stored
 * MAX plus one. The chart methods clear the shared reportTable field, check or create the table,
 * run the enumeration, select the ten largest rows of one session into reportTable and hand it to
 * DispatchExports under a chart title. Exceptions are written to ErrorLog and not rethrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using Pelvera.Office.Application.Logging;
using System.IO;
using System.Net;
using Microsoft.Exchange.WebServices;
using Microsoft.Exchange.WebServices.Data;
using ExchangeMailExtractor;
using SPOnlineReporter;
using MailSuite.Support;
using System.Globalization;
using System.Management.Automation;

namespace ExchangeReports
{
    partial class BounceMailReader
    {
        /// <summary>
        /// Builds the "Top Users by Mail Count" chart. It reads the next session index, makes
        /// sure the mailbox table exists, runs the enumeration, then loads the ten rows with the
        /// most items for that session and passes them to the exporters. Every exception ends up in
        /// the error log, so a failure at any step means DispatchExports is not called for this
        /// run.
        /// </summary>
        public void FillMailCountChart(ExchgTaskRunner.XmlDetails details,int SessionID)
        {
            try
            {
                // Table that the enumeration writes to and the top-ten query reads from; the MAX
                // lookup, the create statement and the select must all name the same table.
                string h = "GetMailStatus_tbl_1";
                // Only the rows of the shared reportTable are cleared. Columns added by an earlier
                // fill stay, and the adapter adds any columns it finds missing.
                reportTable.Rows.Clear();
                
                DatabaseSettings databaseSettings_1 = new DatabaseSettings();

                string strLogFolderPath_1 = Common.getLogFOlder();
                // Settings path is the log folder plus a fixed settings subfolder and
                // ServerSettings.XML, joined with backslashes.
                string strFile = String.Format(@"{0}\{1}\{2}.XML", strLogFolderPath_1, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string server = string.Empty;
                string dbName = string.Empty;
                string pwd = string.Empty;
                short authentication = 0;

                short dbType = 0;

                // Returns the connection as object and sets dbType through its ref parameter;
                // every later branch casts conn_1 to the provider type that matches dbType.
                object conn_1 = databaseSettings_1.GetSqlServerSettingsFromXML(strFile, ref authentication, ref server, ref dbName, ref pwd, ref dbType, Valuestore.TenantName);

                // Starts as an empty string so that, if ExecuteScalar never runs or throws,
                // ToString gives an empty string and the session falls back to 1.
                object result_2 = "";
                try
                {
                    // This lookup runs before the table is created further down. On the first run
                    // against a new database it throws, the error is logged, and the session
                    // starts at 1.
                    if (dbType == 0)
                    {
                        // The table name is concatenated into the SQL text; it is the fixed string
                        // above, not user input.
                        using (OleDbCommand cmd = new OleDbCommand(@"" + "select MAX([Session Index]) from " + h + "", (OleDbConnection)conn_1))
                        {
                            result_2 = cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        using (SqlCommand cmd = new SqlCommand(@"" + "select MAX([Session Index]) from " + h + "", (SqlConnection)conn_1))
                        {
                            result_2 = cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(@"" + "select MAX([Session Index]) from " + h + "", (SQLiteConnection)conn_1))
                        {
                            result_2 = cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart", ex.Message);
                }
                // The session that EnumerateMailCount below adds: one past the stored maximum, or
                // 1 when MAX gives DBNull on an empty table or the lookup fails.
                SessionID = string.IsNullOrEmpty(result_2.ToString()) ? 1 : int.Parse(result_2.ToString()) + 1;

                // Only SQL Server and SQLite get an existence check and a create statement; with
                // dbType 0 the method skips this, the enumeration still runs, and the later select
                // is skipped too, so the exporters receive the table with no rows.
                if (dbType == 1)
                {
                    SqlConnection conObj = (SqlConnection)conn_1;
                    OleDbConnection oleDbCon = new OleDbConnection();
                    SQLiteConnection sqlLiteCon = new SQLiteConnection();

                    // The check takes one connection of each provider, with dbType choosing the
                    // kind. Here the SQL Server parameter gets the real connection and the other
                    // two get new, unconnected objects.
                    bool tableExist = DoesTableExistInDatabase(h, conObj, oleDbCon, sqlLiteCon, dbType);

                    if (!tableExist)
                    {
                        // Column set has to match what the enumeration writes and what the select
                        // below reads; [Item Count] is int so that the descending sort is numeric.
                        using (SqlCommand cmd = new SqlCommand(string.Format(@"create table [{0}] ([Display Name] nvarchar(max), [User Principal Name] nvarchar(max), [Mailbox Created Date] nvarchar(max), [Last Activity Date] nvarchar(max), [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", new object[] { h }), conObj))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection conObj = new SqlConnection();
                    OleDbConnection oleDbCon = new OleDbConnection();
                    SQLiteConnection sqlLiteCon = (SQLiteConnection)conn_1;

                    bool tableExist = DoesTableExistInDatabase(h, conObj, oleDbCon, sqlLiteCon, dbType);

                    if (!tableExist)
                    {
                        // SQLite accepts nvarchar without a length; the columns and their order
                        // are the same as in the SQL Server statement above.
                        using (SQLiteCommand cmd = new SQLiteCommand(string.Format(@"create table [{0}] ([Display Name] nvarchar, [User Principal Name] nvarchar, [Mailbox Created Date] nvarchar, [Last Activity Date] nvarchar, [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", new object[] { h }), sqlLiteCon))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }


                // SessionID was fixed before this enumeration ran, as the index it adds.
                EnumerateMailCount(Valuestore.UserName, Valuestore.Password , details);

                // SessionID was set above to the stored MAX plus one, so for example a stored
                // maximum of 7 selects the rows tagged 8.
                if (dbType == 1)
                {
                    SqlConnection conObj = (SqlConnection)conn_1;
                    // SQL Server limits the result with Top 10, while the SQLite branch uses limit
                    // 10; both order by [Item Count] descending, so ties at the tenth place are
                    // cut arbitrarily.
                    using (SqlCommand cmd = new SqlCommand(@"" + "select Top 10 [Display Name], [User Principal Name], [Item Count], [Mailbox Created Date], [Last Activity Date],  [Storage Used(MB)] from " + h + " where [Session Index] = " + SessionID + " order by [Item Count] desc" + ""))
                    {
                        cmd.Connection = conObj;
                        using (SqlDataAdapter apdObj = new SqlDataAdapter(cmd))
                        {
                            apdObj.Fill(reportTable);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SQLiteConnection conObj = (SQLiteConnection)conn_1;

                    // Same column list and order as the SQL Server query, so reportTable has the
                    // same layout whichever provider filled it.
                    using (SQLiteCommand cmd = new SQLiteCommand(@"" + "select [Display Name], [User Principal Name], [Item Count], [Mailbox Created Date], [Last Activity Date], [Storage Used(MB)] from " + h + " where [Session Index] = " + SessionID + " order by [Item Count] desc limit 10" + ""))
                    {
                        cmd.Connection = conObj;
                        using (SQLiteDataAdapter apdObj = new SQLiteDataAdapter(cmd))
                        {
                            apdObj.Fill(reportTable);
                        }
                    }
                }

                // Runs only when no step above threw; with fewer than ten users, or none, the
                // exporters get however many rows the session holds.
                DispatchExports(details, "Top Users by Mail Count", reportTable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailCountChart - End", ex.Message);
            }
        }
        /// <summary>
        /// Same steps as FillMailCountChart on the same GetMailStatus_tbl_1 table, but it calls
        /// EnumerateMailSize and ranks the session's rows by [Storage Used(MB)]. The SessionID
        /// argument is replaced by the stored MAX plus one, or by 1 when the table is empty or the
        /// lookup throws.
        /// </summary>
        public void FillMailSizeChart(ExchgTaskRunner.XmlDetails details, int SessionID)
        {
            try
            {
                // Shares its table with FillMailCountChart, so both charts draw their sessions
                // from one MAX sequence.
                string h = "GetMailStatus_tbl_1";
                reportTable.Rows.Clear();
                
                DatabaseSettings databaseSettings_1 = new DatabaseSettings();

                string strLogFolderPath_1 = Common.getLogFOlder();
                string strFile = String.Format(@"{0}\{1}\{2}.XML", strLogFolderPath_1, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string server = string.Empty;
                string dbName = string.Empty;
                string pwd = string.Empty;
                short authentication = 0;

                short dbType = 0;

                object conn_1 = databaseSettings_1.GetSqlServerSettingsFromXML(strFile, ref authentication, ref server, ref dbName, ref pwd, ref dbType, Valuestore.TenantName);

                object result_2 = "";
                // If the table does not exist yet or the lookup fails, the error is logged and the
                // session starts at 1.
                try
                {
                    if (dbType == 0)
                    {
                        using (OleDbCommand cmd = new OleDbCommand(@"" + "select MAX([Session Index]) from " + h + "", (OleDbConnection)conn_1))
                        {
                            result_2 = cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        using (SqlCommand cmd = new SqlCommand(@"" + "select MAX([Session Index]) from " + h + "", (SqlConnection)conn_1))
                        {
                            result_2 = cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(@"" + "select MAX([Session Index]) from " + h + "", (SQLiteConnection)conn_1))
                        {
                            result_2 = cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumerateMailSize", ex.Message);
                }
                // The session that EnumerateMailSize below adds: one past the stored maximum, or 1.
                SessionID = string.IsNullOrEmpty(result_2.ToString()) ? 1 : int.Parse(result_2.ToString()) + 1;

                // As in FillMailCountChart, only dbType 1 and 2 create the table and query it
                // afterwards.
                if (dbType == 1)
                {
                    SqlConnection conObj = (SqlConnection)conn_1;
                    OleDbConnection oleDbCon = new OleDbConnection();
                    SQLiteConnection sqlLiteCon = new SQLiteConnection();

                    bool tableExist = DoesTableExistInDatabase(h, conObj, oleDbCon, sqlLiteCon, dbType);

                    if (!tableExist)
                    {
                        using (SqlCommand cmd = new SqlCommand(string.Format(@"create table [{0}] ([Display Name] nvarchar(max), [User Principal Name] nvarchar(max), [Mailbox Created Date] nvarchar(max), [Last Activity Date] nvarchar(max), [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", new object[] { h }), conObj))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection conObj = new SqlConnection();
                    OleDbConnection oleDbCon = new OleDbConnection();
                    SQLiteConnection sqlLiteCon = (SQLiteConnection)conn_1;

                    bool tableExist = DoesTableExistInDatabase(h, conObj, oleDbCon, sqlLiteCon, dbType);

                    if (!tableExist)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(string.Format(@"create table [{0}] ([Display Name] nvarchar, [User Principal Name] nvarchar, [Mailbox Created Date] nvarchar, [Last Activity Date] nvarchar, [Item Count] int, [Storage Used(MB)] float, [Session Index] int, [Current Date] datetime)", new object[] { h }), sqlLiteCon))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // SessionID was worked out before this call, as the index it adds.
                EnumerateMailSize(Valuestore.UserName, Valuestore.Password, details);

                // With dbType 1 the ten rows with the largest [Storage Used(MB)] in this session
                // are loaded; [Item Count] is still selected, but only as the last column.
                if (dbType == 1)
                {
                    SqlConnection conObj = (SqlConnection)conn_1;
                    // [Storage Used(MB)] is declared float, so the descending order compares
                    // numbers, not text.
                    using (SqlCommand cmd = new SqlCommand(@"" + "select Top 10 [Display Name], [User Principal Name], [Storage Used(MB)], [Mailbox Created Date], [Last Activity Date], [Item Count] from " + h + " where [Session Index] = " + SessionID + " order by [Storage Used(MB)] desc" + ""))
                    {
                        cmd.Connection = conObj;
                        using (SqlDataAdapter apdObj = new SqlDataAdapter(cmd))
                        {
                            apdObj.Fill(reportTable);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SQLiteConnection conObj = (SQLiteConnection)conn_1;
                    // SQLite counterpart of the query above, with limit 10 in place of Top 10.
                    using (SQLiteCommand cmd = new SQLiteCommand(@"" + "select [Display Name], [User Principal Name], [Storage Used(MB)], [Mailbox Created Date], [Last Activity Date], [Item Count] from " + h + " where [Session Index] = " + SessionID + " order by [Storage Used(MB)] desc limit 10" + ""))
                    {
                        cmd.Connection = conObj;
                        using (SQLiteDataAdapter apdObj = new SQLiteDataAdapter(cmd))
                        {
                            apdObj.Fill(reportTable);
                        }
                    }
                }

                // The title passed here is what separates this export from the item-count chart,
                // since both read the same table.
                DispatchExports(details, "Top Users by Mail Size", reportTable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailSizeChart - End", ex.Message);
            }
        }

        /// <summary>
        /// Collects every public folder reachable from the public folders root, reads each folder's
        /// path, item count and size, and appends them to GetPublicFolderV4_tbl_1 as a new session.
        /// The session index is the stored MAX plus one, or 1 when the table has no rows or the
        /// lookup throws. The UserName and Password arguments are not read; credentials come from
        /// ProfileManager for Valuestore.UserName.
        /// </summary>
        public void EnumeratePublicFolder(string UserName, string Password, ExchgTaskRunner.XmlDetails xmlData)
        {
            try
            {
                
                // Session index stamped on every row written by this run.
                int resultTableCount;

                object sessionIndexObj = "";

                // Must match the table that FillPublicFolderChart creates and queries.
                string dtxtfilename = "GetPublicFolderV4_tbl_1";

                DatabaseSettings databaseSettings_1 = new DatabaseSettings();

                string strLogFolderPath_1 = Common.getLogFOlder();
                string strFile = String.Format(@"{0}\{1}\{2}.XML", strLogFolderPath_1, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string server = string.Empty;
                string dbName = string.Empty;
                string pwd = string.Empty;
                short authentication = 0;

                short dbType = 0;

                // Connection and dbType come from the same settings file as the chart methods, so
                // the rows land in the database that the chart reads.
                object conn_1 = databaseSettings_1.GetSqlServerSettingsFromXML(strFile, ref authentication, ref server, ref dbName, ref pwd, ref dbType, Valuestore.TenantName);

                // Taken once, so every row of this run carries the same Current Date.
                DateTime currentTime = DateTime.Now;
                Common.ConvertValueToDbtype(currentTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime", dbType);

                try
                {
                    if (dbType == 0)
                    {
                        using (OleDbCommand cmd = new OleDbCommand(@"" + "select MAX([Session Index]) from " + dtxtfilename + "", (OleDbConnection)conn_1))
                        {
                            sessionIndexObj = cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        using (SqlCommand cmd = new SqlCommand(@"" + "select MAX([Session Index]) from " + dtxtfilename + "", (SqlConnection)conn_1))
                        {
                            sessionIndexObj = cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(@"" + "select MAX([Session Index]) from " + dtxtfilename + "", (SQLiteConnection)conn_1))
                        {
                            sessionIndexObj = cmd.ExecuteScalar();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumeratePublicFolder", ex.Message);
                }

                // DBNull from MAX over an empty table turns into an empty string here and starts
                // the session at 1; a stored maximum of 4 gives 5.
                if (!string.IsNullOrEmpty(sessionIndexObj.ToString()))
                {
                    resultTableCount = int.Parse(sessionIndexObj.ToString());
                    resultTableCount++;
                }
                else
                {
                    resultTableCount = 1;
                }

                try
                {
                     // A failure in the EWS part below is logged by the inner catch, so nothing is
                     // written for this run, and the next chart reads the previous session.
                     ExchangeService exchange = new ExchangeService();
                    ExchangeMail objExchMailbox = new ExchangeMail();
                    // NetworkCredential is cast from whatever ProfileManager returns; its user
                    // name and password feed both the EWS credentials and the ExchangeMail object.
                    NetworkCredential networkCredential = (NetworkCredential)new ProfileManager().GetNetworkCredential(Valuestore.UserName);

                    exchange.Credentials = new WebCredentials(networkCredential.UserName,networkCredential.Password);
                    exchange.WebProxy = GetDefaultWebProxy();
                    exchange.TraceEnabled = true;
                    // Autodiscover through SCP is turned off; the fixed Office 365 EWS endpoint
                    // set below is used instead.
                    exchange.EnableScpLookup = false;

                    exchange.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                    objExchMailbox.Username = networkCredential.UserName;
                    objExchMailbox.Domainname = string.Empty;
                    objExchMailbox.password = networkCredential.Password;
                    objExchMailbox.Servername = string.Empty;

                    // GetInput and Connect run after the ExchangeMail fields are set, and before
                    // any folder call is made on the exchange service.
                    objExchMailbox.GetInput();
                    objExchMailbox.Connect(exchange);

                    // Holds every folder to be reported: the bound root, the top-level folders of
                    // each page, and whatever CollectSubFolders2 adds.
                    Collection<Folder> folders = new Collection<Folder>();

                    // Paging state: a page holds up to 100 folders, and offset moves forward one
                    // page while the server reports more.
                    int offset = 0;
                    int pageSize = 100;
                    bool more = true;
                    FindFoldersResults findFolderResults = null;
                    DataTable dtPublicFolderDetails;

                    // For example, 250 top-level folders are fetched at offsets 0, 100 and 200;
                    // the third result has MoreAvailable false, and the loop stops.
                    while (more)
                    {
                        FolderView view = new FolderView(pageSize, offset);

                        // The root is bound and added on each pass of the loop, so with several
                        // pages it is in the collection once per page.
                        Folder subFolders = (Folder)Folder.Bind(exchange, WellKnownFolderName.PublicFoldersRoot);
                        folders.Add(subFolders);
                        findFolderResults =
                          exchange.FindFolders(
                            WellKnownFolderName.PublicFoldersRoot,
                            view);

                        // A folder that throws is logged and skipped, and the rest of the page is
                        // still processed.
                        foreach (Folder folder in findFolderResults.Folders)
                        {
                            try
                            {
                                folders.Add(folder);
                                // Descends only into folders that report child folders; the same
                                // view, with the current offset, is used for this check.
                                if (folder.FindFolders(view).TotalCount > 0)
                                {
                                    CollectSubFolders2(folder, folders);
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("chartingreportone", "enumeratepublicfolder", ex.Message);
                            }
                        }

                        // Check to see if there are more folders to retrieve.
                        if (!findFolderResults.MoreAvailable)
                        {
                            more = false;
                        }

                        // If there are more folders, set the offset to retrieve the 
                        // next page when you call FindFolders again.
                        if (more)
                        {
                            // Offset only moves on while more pages remain, so the last page
                            // leaves it at that page's start.
                            offset += pageSize;
                        }
                    }


                    // Staging table for this run's rows; it is the data handed to WriteToDatabase.
                    dtPublicFolderDetails = new DataTable();
                    dtPublicFolderDetails.Columns.Add("Folder Name", typeof(String));
                    dtPublicFolderDetails.Columns.Add("Folder Path", typeof(String));
                    dtPublicFolderDetails.Columns.Add("Item Count", typeof(String));
                    dtPublicFolderDetails.Columns.Add("Folder Size(MB)", typeof(String));
                    dtPublicFolderDetails.Columns.Add("Session Index", typeof(int));
                    dtPublicFolderDetails.Columns.Add("Current Date", typeof(DateTime));

                    // Each folder gets its own try block, so a folder whose properties fail to
                    // load is logged and left out without stopping the others.
                    if (folders.Count > 0)
                    {
                        foreach (Folder folder in folders)
                        {
                            try
                            {
                                // Folders named ipm.subtree or ipm_subtree, in any letter case,
                                // are not reported.
                                if (folder.DisplayName.ToLower() != "ipm.subtree" && folder.DisplayName.ToLower() != "ipm_subtree")
                                {
                                    //To get Folder Path
                                    ExtendedPropertyDefinition AdminDisplayFolderPath = new ExtendedPropertyDefinition(26293, MapiPropertyType.String);

                                    PropertySet FolderFilter = new PropertySet(BasePropertySet.FirstClassProperties);
                                    FolderFilter.Add(AdminDisplayFolderPath);
                                    object DisplayFolderPath = null;
                                    // Loads the first-class properties plus the extended property
                                    // defined above; TryGetProperty then reads that value from the
                                    // loaded folder.
                                    folder.Load(FolderFilter);
                                    folder.TryGetProperty(AdminDisplayFolderPath, out DisplayFolderPath);
                                    // If the property is missing, DisplayFolderPath stays null,
                                    // GetBytes throws, and the catch below drops this folder.
                                    byte[] dFPPathByteData = Encoding.Unicode.GetBytes(((string)DisplayFolderPath));
                                    // Gives a dash-separated hex dump of the UTF-16LE bytes; for
                                    // example "AB" becomes 41-00-42-00.
                                    string convert_bytearrayvalue_tostring = BitConverter.ToString(dFPPathByteData);
                                    // Every FE-FF byte pair is swapped for 5C-00, the UTF-16LE
                                    // bytes of a backslash, and then the dashes are removed, so
                                    // 41-00-42-00 turns into 41004200.
                                    convert_bytearrayvalue_tostring = convert_bytearrayvalue_tostring.Replace("FE-FF", "5C-00").Replace("-", "");
                                    // The hex text goes to HexToBytes, and the bytes it returns
                                    // are decoded as UTF-16LE to form the folder path that is
                                    // stored.
                                    DisplayFolderPath = Encoding.Unicode.GetString(HexToBytes(convert_bytearrayvalue_tostring));

                                    //To get Folder Size.
                                    PropertySet AdminDisplayFolderSize = new PropertySet(BasePropertySet.FirstClassProperties);
                                    ExtendedPropertyDefinition FolderSize = new ExtendedPropertyDefinition(3592, MapiPropertyType.Long);
                                    AdminDisplayFolderSize.Add(FolderSize);

                                    // A second Load, this time with a property set that holds the
                                    // size property, which the path set above does not request.
                                    folder.Load(AdminDisplayFolderSize);
                                    long DisplayFolderSize;
                                    // If the size property is not there, TryGetProperty returns
                                    // false and DisplayFolderSize is left at 0.
                                    folder.TryGetProperty(FolderSize, out DisplayFolderSize);
                                    // The string returned by FormatSize is stored as it is in the
                                    // Folder Size(MB) column.
                                    string strFolderSize = FormatSize(DisplayFolderSize, 4);

                                    DataRow drPublicFolderDetails;
                                    // The Item Count is taken from folder.TotalCount as it was
                                    // loaded with the first-class properties.
                                    drPublicFolderDetails = dtPublicFolderDetails.NewRow();
                                    drPublicFolderDetails["Folder Name"] = folder.DisplayName;
                                    drPublicFolderDetails["Folder Path"] = DisplayFolderPath;
                                    drPublicFolderDetails["Item Count"] = folder.TotalCount;
                                    drPublicFolderDetails["Folder Size(MB)"] = strFolderSize;
                                    // Every row of this run gets the same index, which lets
                                    // FillPublicFolderChart select this run alone.
                                    drPublicFolderDetails["Session Index"] = resultTableCount;
                                    drPublicFolderDetails["Current Date"] = currentTime;
                                    dtPublicFolderDetails.Rows.Add(drPublicFolderDetails);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logs under its own source tag, so folder-level failures can be
                                // told apart from failures of the whole enumeration.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "EnumeratePublicFolder_foreach", ex.Message);
                            }
                        }
                    }

                    // With no rows, nothing is written and the stored MAX does not change, so the
                    // next chart shows the previous session again.
                    if (dtPublicFolderDetails.Rows.Count > 0)
                    {
                        // Writes to the table on the connection from the settings file; what
                        // happens on a write error depends on WriteToDatabase.
                        WriteToDatabase(conn_1, dtPublicFolderDetails, dtxtfilename);
                    }

                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratepublicfolder", ex.Message);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "enumeratepublicfolder", ex.Message);
            }
        }

        /// <summary>
        /// Builds the "Top Public Folders by Size" chart. It reads the current MAX session, makes
        /// sure the table exists, runs EnumeratePublicFolder, reads MAX again and loads the ten
        /// largest folders of that session. Unlike the mail charts it does not add one, because the
        /// enumeration computes its own index. If the table is still empty after the run, SessionID
        /// keeps the value the caller passed.
        /// </summary>
        public void FillPublicFolderChart(ExchgTaskRunner.XmlDetails details, int SessionID)
        {
            try
            {
                // Has to be the same table name that EnumeratePublicFolder writes to.
                string h = "GetPublicFolderV4_tbl_1";
                reportTable.Rows.Clear();
                
                DatabaseSettings databaseSettings_1 = new DatabaseSettings();

                string strLogFolderPath_1 = Common.getLogFOlder();
                string strFile = String.Format(@"{0}\{1}\{2}.XML", strLogFolderPath_1, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                string server = string.Empty;
                string dbName = string.Empty;
                string pwd = string.Empty;
                short authentication = 0;

                short dbType = 0;

                object conn_1 = databaseSettings_1.GetSqlServerSettingsFromXML(strFile, ref authentication, ref server, ref dbName, ref pwd, ref dbType, Valuestore.TenantName);

                // Unlike the mail charts, the index here is the current maximum, not the maximum
                // plus one.
                object result_2 = "";
                try
                {
                    if (dbType == 0)
                    {
                        using (OleDbCommand cmd = new OleDbCommand(@"" + "select MAX([Session Index]) from " + h + "", (OleDbConnection)conn_1))
                        {
                            result_2 = cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 1)
                    {
                        using (SqlCommand cmd = new SqlCommand(@"" + "select MAX([Session Index]) from " + h + "", (SqlConnection)conn_1))
                        {
                            result_2 = cmd.ExecuteScalar();
                        }
                    }
                    else if (dbType == 2)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(@"" + "select MAX([Session Index]) from " + h + "", (SQLiteConnection)conn_1))
                        {
                            result_2 = cmd.ExecuteScalar();
                        }
                    }

                    // Parsing is inside the try, so a value that does not parse is logged and the
                    // caller's SessionID stays in place.
                    if (!string.IsNullOrEmpty(result_2.ToString()))
                    {
                        SessionID = int.Parse(result_2.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillPublicFolderChart", ex.Message);
                }

                // As in the mail charts, only SQL Server and SQLite get a create statement; with
                // dbType 0 the select below is skipped too, and the exporters get an empty
                // reportTable.
                if (dbType == 1)
                {
                    SqlConnection conObj = (SqlConnection)conn_1;
                    OleDbConnection oleDbCon = new OleDbConnection();
                    SQLiteConnection sqlLiteCon = new SQLiteConnection();

                    bool tableExist = DoesTableExistInDatabase(h, conObj, oleDbCon, sqlLiteCon, dbType);

                    if (!tableExist)
                    {
                        // Declares [Folder Size(MB)] float and [Item Count] int, so the database
                        // has to convert the string values the enumeration stages.
                        using (SqlCommand cmd = new SqlCommand(string.Format(@"create table [{0}] ([Folder Name] nvarchar(max), [Folder Path] nvarchar(max), [Item Count] int, [Folder Size(MB)] float, [Session Index] int, [Current Date] datetime)", new object[] { h }), conObj))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SqlConnection conObj = new SqlConnection();
                    OleDbConnection oleDbCon = new OleDbConnection();
                    SQLiteConnection sqlLiteCon = (SQLiteConnection)conn_1;

                    bool tableExist = DoesTableExistInDatabase(h, conObj, oleDbCon, sqlLiteCon, dbType);

                    if (!tableExist)
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(string.Format(@"create table [{0}] ([Folder Name] nvarchar, [Folder Path] nvarchar, [Item Count] int, [Folder Size(MB)] float, [Session Index] int, [Current Date] datetime)", new object[] { h }), sqlLiteCon))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }


                // SessionID was read before this run. The enumeration stamps its rows with the
                // stored maximum plus one, so the maximum is read again afterwards and the select
                // below reads the rows of the highest session after this call.
                EnumeratePublicFolder(Valuestore.UserName, Valuestore.Password, details);

                // Same empty-string fallback as before: when MAX is DBNull, SessionID keeps its
                // previous value.
                object result_3 = "";
                // This second lookup is outside the inner try, so a failure here goes to the outer
                // catch and no export is made.
                if (dbType == 1)
                {
                    using (SqlCommand cmd = new SqlCommand(@"" + "select MAX([Session Index]) from " + h + "", (SqlConnection)conn_1))
                    {
                        result_3 = cmd.ExecuteScalar();
                    }
                }
                else if (dbType == 2)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(@"" + "select MAX([Session Index]) from " + h + "", (SQLiteConnection)conn_1))
                    {
                        result_3 = cmd.ExecuteScalar();
                    }
                }
                // For example, if the stored maximum was 4 and the enumeration wrote session 5,
                // the query below selects 5; if it wrote nothing, it selects 4.
                if (!string.IsNullOrEmpty(result_3.ToString()))
                {
                    SessionID = int.Parse(result_3.ToString());
                }

                // Only the folder name, path, item count and size are loaded; Session Index and
                // Current Date stay out of the chart.
                if (dbType == 1)
                {
                    SqlConnection conObj = (SqlConnection)conn_1;
                    // Orders by [Folder Size(MB)] descending, so the biggest folders come first,
                    // and Top 10 caps the result at ten rows.
                    using (SqlCommand cmd = new SqlCommand(@"" + "select Top 10 [Folder Name], [Folder Path], [Item Count], [Folder Size(MB)] from " + h + " where [Session Index] = " + SessionID + " order by [Folder Size(MB)] desc" + ""))
                    {
                        cmd.Connection = conObj;
                        using (SqlDataAdapter apdObj = new SqlDataAdapter(cmd))
                        {
                            apdObj.Fill(reportTable);
                        }
                    }
                }
                else if (dbType == 2)
                {
                    SQLiteConnection conObj = (SQLiteConnection)conn_1;
                    using (SQLiteCommand cmd = new SQLiteCommand(@"" + "select [Folder Name], [Folder Path], [Item Count], [Folder Size(MB)] from " + h + " where [Session Index] = " + SessionID + " order by [Folder Size(MB)] desc limit 10" + ""))
                    {
                        cmd.Connection = conObj;
                        using (SQLiteDataAdapter apdObj = new SQLiteDataAdapter(cmd))
                        {
                            apdObj.Fill(reportTable);
                        }
                    }
                }

                // Runs only when nothing above threw; a session with fewer than ten folders
                // exports all of them.
                DispatchExports(details, "Top Public Folders by Size", reportTable);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, "FillMailSizeChart - End", ex.Message);
            }
        }
    }
}
